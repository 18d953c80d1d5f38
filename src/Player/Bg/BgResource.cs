/*
 * Abstract base for tile objects that build up resources over time: it works out how much has
 * accrued since the last harvest and leaves the harvest itself, the capacities and the stored
 * amounts to subclasses. Health, info display, plunder and upgrade state live in four helper
 * objects built in Init, and most members here simply forward to one of them. Each action (damage,
 * destruct, target, inform, plunder, upgrade) first updates its helper. Then, when compBgObject is
 * set and implements the matching ICompBg interface, it repeats the call on that scene component
 * so the visuals follow the data. Init must run before any forwarding member is touched, and
 * CreateBgObjectGo must run before the component calls have anything to reach.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using Player.Bg.Interface;
using Player.Common.Interface;
using UnityEngine;

namespace Player.Bg
{
    public abstract class BgResource : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgPlunderable, IBgResource, IBgUpgradable
    {
        /// <summary>
        /// Backing field for lastTimeHarvest; CalculateProduction measures the elapsed span from
        /// this value.
        /// </summary>
        private long _lastTimeHarvest;
        /// <summary>
        /// Production is counted from this value, so whatever collects the accrued amount needs to
        /// move it forward, otherwise the next CalculateProduction counts the same span again.
        /// </summary>
        public long lastTimeHarvest { get { return _lastTimeHarvest; } set { _lastTimeHarvest = value; } }

        /// <summary>
        /// Typed view of compBgObject, assigned in CreateBgObjectGo; it stays null before that, and
        /// also when the component is not a CompBgResource.
        /// </summary>
        public CompBgResource compBgResource;

        /// <summary>
        /// Created in Init with this object as owner; they hold the real state behind the
        /// forwarding members below, so using those members before Init throws a
        /// NullReferenceException.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;
        private BgPlunderableObject _bgPlunderableObject;
        /// <summary>
        /// Protected, unlike the other three helpers, so subclasses can reach the upgrade helper
        /// directly; cachedBgUpgradableObject returns this same field publicly.
        /// </summary>
        protected BgUpgradableObject _bgUpgradableObject;

        /// <summary>
        /// End time that CalculateProduction uses only in REPLAY mode, in place of the live server
        /// clock, so a replay computes the amount accrued up to a fixed moment.
        /// </summary>
        public long specificTimeForProductCalculation { get; set; }

        /// <summary>
        /// Runs the base setup first, then builds new helpers; calling it again replaces them and
        /// drops whatever state the earlier helpers held.
        /// </summary>
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
            _bgPlunderableObject = new BgPlunderableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgResource = compBgObject as CompBgResource;
        }

        /// <summary>
        /// isMine is assigned before the helpers arrange their data, so any helper that reads it
        /// through its owner sees the new value.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;

            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgPlunderableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
        }

        /// <summary>
        /// Resets only the four helpers' gameplay data; lastTimeHarvest is not touched here.
        /// </summary>
        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgPlunderableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
        }

        public override void SetInitialData()
        {
            base.SetInitialData();

            // Starts the accrual clock at the current server time, so a newly set-up resource
            // begins from zero production.
            this.lastTimeHarvest = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        }

        /// <summary>
        /// Capacities are supplied by each concrete resource type.
        /// </summary>
        public abstract int nectarCapacity { get; }
        public abstract int goldCapacity { get; }
        public abstract int aetherCapacity { get; }

        /// <summary>
        /// Accrued amount is bgProductTable.produce times the elapsed span divided by 60000,
        /// truncated to int. It is virtual, so a subclass can replace the rule.
        /// </summary>
        public virtual int CalculateProduction()
        {
            // In REPLAY mode the span ends at specificTimeForProductCalculation instead of at the
            // live server clock.
            if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                // An end time at or before the last harvest, including the default 0, yields 0
                // rather than a negative amount.
                if (specificTimeForProductCalculation > lastTimeHarvest)
                {
                    long timestamp = specificTimeForProductCalculation - lastTimeHarvest;
                    // Widening produce to long before multiplying keeps the product from
                    // overflowing int. Example: produce 30 over a span of 150000 gives 30 × 150000
                    // / 60000 = 75, and over 90000 gives 45 after truncation.
                    return (int)((long)bgProductTable.produce * timestamp / 60000L);
                }
                else
                    return 0;
            }
            else
            {
                int result = (int)((long)bgProductTable.produce * JWWW.instance.serverTimestamp.GetDuration(lastTimeHarvest) / 60000L);
                return result;
            }
        }

        /// <summary>
        /// Returns a list of BgStorage; how it is filled is left to each subclass.
        /// </summary>
        public abstract List<BgStorage> Harvest();
        

        /// <summary>
        /// The setters are protected, so only this class and its subclasses can write these values;
        /// nothing in this base class assigns them.
        /// </summary>
        public int resourcesCnt { get; protected set; }
        public int resourcesBonus { get; protected set; }



        /// <summary>
        /// Stored amounts are left to subclasses.
        /// </summary>
        public abstract int nectar { get; set; }
        public abstract int gold { get; set; }
        public abstract int star { get; set; }
        public abstract int aether { get; set; }

        public int IncreaseNectar(int targetNectar)
        {
            
            return 0;
        }

        public int DecreaseNectar(int targetNectar)
        {
            return 0;
        }

        public int IncreaseGold(int targetGold)
        {
            return 0;
        }

        public int DecreaseGold(int targetGold)
        {
            return 0;
        }

        public int IncreaseStar(int targetStar)
        {
            return 0;
        }

        public int DecreaseStar(int targetStar)
        {
            return 0;
        }

        public int IncreaseAether(int targetAether)
        {
            return 0;
        }

        public int DecreaseAether(int targetAether)
        {
            return 0;
        }

        /// <summary>
        /// 현재 HitPoint
        /// </summary>
        public int hp
        {
            // Reads and writes go straight to the destructible helper; this object keeps no copy
            // of the health state.
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        /// <summary>
        /// 히트포인트 증가 또는 감소율.
        /// 영웅의 경우는 무조건 1이어야 하며, 몬스터나 몬스터 건물에만 적용이 된다.
        /// </summary>
        public float hpBuffRate
        {
            get{ return _bgDestructibleObject.hpBuffRate; }
            set{ _bgDestructibleObject.hpBuffRate = value; }
        }

        /// <summary>
        /// 최대 HitPoint
        /// 버프 Type에 따라 증폭된 값으로 리턴
        /// </summary>
        public int maxHp
        {
            get { return _bgDestructibleObject.maxHp; }
        }

        public bool isAlive
        {
            get { return _bgDestructibleObject.isAlive; }
            set { _bgDestructibleObject.isAlive = value; }
        }

        public bool isTargetable
        {
            get { return _bgDestructibleObject.isTargetable; }
            set { _bgDestructibleObject.isTargetable = value; }
        }

        public float progressHP
        {
            get { return _bgDestructibleObject.progressHP; }
        }

        public bool isGroundType
        {
            get { return _bgDestructibleObject.isGroundType; }
        }

        public Vector3 attackablePosition
        {
            get { return _bgDestructibleObject.attackablePosition; }
        }

        /// <summary>
        /// The delegate is stored on the helper. Assigning through the property replaces it, while
        /// += through the property combines with the existing delegate.
        /// </summary>
        public Common.Interface.OnTargetDamaged onTargetDamaged
        {
            get { return _bgDestructibleObject.onTargetDamaged; }
            set { _bgDestructibleObject.onTargetDamaged = value; }
        }

        public System.Action<int, object> onTargetDamagedReflectSkill
        {
            get { return _bgDestructibleObject.onTargetDamagedReflectSkill; }
            set { _bgDestructibleObject.onTargetDamagedReflectSkill = value; }
        }

        public System.Action onTargetDestructed
        {
            get { return _bgDestructibleObject.onTargetDestructed; }
            set { _bgDestructibleObject.onTargetDestructed = value; }
        }

        /// <summary>
        /// Damage goes to the helper first. The scene component gets the same damage and direction
        /// only when the helper's Damage returns true, and that same result is returned.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            bool isDestruct = _bgDestructibleObject.Damage(damage, attackDirection, attacker);

            // compBgObject is null before CreateBgObjectGo, and the as-cast yields null for a
            // component without ICompBgDestructible; either case skips the visual call.
            if (isDestruct && compBgObject != null)
            {
                var compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.Damage(damage, attackDirection);
                }
            }

            return isDestruct;
        }

        /// <summary>
        /// Unlike Damage, the component is notified here without any condition once the helper has
        /// destructed.
        /// </summary>
        public void Destruct()
        {
            _bgDestructibleObject.Destruct();

            if (compBgObject != null)
            {
                var compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.Destruct();
                }
            }
        }

        /// <summary>
        /// The helper is marked first; the component is told through OnSetTarget if it supports
        /// destructible visuals.
        /// </summary>
        public void OnTargeted()
        {
            _bgDestructibleObject.OnTargeted();

            if (compBgObject != null)
            {
                var compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.OnSetTarget();
                }
            }
        }

        public void Inform()
        {
            _bgInformableObject.Inform();

            if (compBgObject != null)
            {
                var compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                {
                    compBgInformable.Inform();
                }
            }
        }

        /// <summary>
        /// 공격 시 플레이어의 자원을 획득할 수 있는 최대 양 (식량)
        /// </summary>
        public int maxPlunderableNectar 
        {
            get { return _bgPlunderableObject.maxPlunderableNectar; }
            set { _bgPlunderableObject.maxPlunderableNectar = value; }
        }

        /// <summary>
        /// 공격 시 플레이어의 자원을 획득할 수 있는 최대 양 (골드)
        /// </summary>
        public int maxPlunderableGold 
        {
            get { return _bgPlunderableObject.maxPlunderableGold; }
            set { _bgPlunderableObject.maxPlunderableGold = value; }
        }

        /// <summary>
        /// 공격 시 플레이어의 자원을 획득할 수 있는 최대 양 (에테르)
        /// </summary>
        public int maxPlunderableAether 
        {
            get { return _bgPlunderableObject.maxPlunderableAether; }
            set { _bgPlunderableObject.maxPlunderableAether = value; }
        }

        /// <summary>
        /// 약탈당한 식량 (보유식량 - 약탈당한 식량 = 건물에 저장된 식량)
        /// </summary>
        public int currentPlunderedNectar 
        {
            get { return _bgPlunderableObject.currentPlunderedNectar; }
            set { _bgPlunderableObject.currentPlunderedNectar = value; }
        }

        /// <summary>
        /// 약탈당한 골드 (보유골드 - 약탈당한 골드 = 건물에 저장된 골드)
        /// </summary>
        public int currentPlunderedGold 
        {
            get { return _bgPlunderableObject.currentPlunderedGold; }
            set { _bgPlunderableObject.currentPlunderedGold = value; }
        }

        /// <summary>
        /// 약탈당한 에테르 (보유에테르 - 약탈당한 에테르 = 건물에 저장된 에테르)
        /// </summary>
        public int currentPlunderedAether 
        {
            get { return _bgPlunderableObject.currentPlunderedAether; }
            set { _bgPlunderableObject.currentPlunderedAether = value; }
        }


        /// <summary>
        /// (실제 보유량/약탈 최대량) %
        /// </summary>
        public float plunderableRatio 
        {
            get { return _bgPlunderableObject.plunderableRatio; }
            set { _bgPlunderableObject.plunderableRatio = value; }
        }

        /// <summary>
        /// 현재 파괴된 비율(1f - plunderableRatio)
        /// </summary>
        public float destroyedRatio 
        {
            get { return _bgPlunderableObject.destroyedRatio; }
        }

        /// <summary>
        /// plunderedRatio is passed unchanged first to the helper and then to the component; its
        /// meaning and range are defined by the helper.
        /// </summary>
        public void Plunder(float plunderedRatio)
        {
            _bgPlunderableObject.Plunder(plunderedRatio);

            if (compBgObject != null)
            {
                var compBgPlunderable = compBgObject as ICompBgPlunderable;
                if (compBgPlunderable != null)
                {
                    compBgPlunderable.Plunder(plunderedRatio);
                }
            }
        }

        /// <summary>
        /// 현재 건물이 업그레이드 중인지 여부.
        /// </summary>
        public bool isBeingUpgraded
        {
            get { return _bgUpgradableObject.isBeingUpgraded; }
        }

        public long upgradeStartTime
        {
            get { return _bgUpgradableObject.upgradeStartTime; }
            set { _bgUpgradableObject.upgradeStartTime = value; }
        }

        public BgProductTable nextLevelBgProductTable
        {
            get { return _bgUpgradableObject.nextLevelBgProductTable; }
            set { _bgUpgradableObject.nextLevelBgProductTable = value; }
        }

        public string remainingUpgradeTimeString
        {
            get { return _bgUpgradableObject.remainingUpgradeTimeString; }
        }

        public long remainingUpgradeTime
        {
            get { return _bgUpgradableObject.remainingUpgradeTime; }
        }

        public float progressUpgrade
        {
            get { return _bgUpgradableObject.progressUpgrade; }
        }

        public BgUpgradableObject cachedBgUpgradableObject
        {
            get { return _bgUpgradableObject; }
        }

        /// <summary>
        /// The component's Upgrade runs only if the helper accepts the upgrade and returns true;
        /// that result is passed back to the caller.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            bool isUpgrade = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

            if (isUpgrade && compBgObject != null)
            {
                var compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                {
                    compBgUpgradable.Upgrade();
                }
            }

            return isUpgrade;
        }

        /// <summary>
        /// Cancel and FinishUpgradeNow both notify the component without any condition, after the
        /// helper has changed its state.
        /// </summary>
        public void CancelUpgrade()
        {
            _bgUpgradableObject.CancelUpgrade();

            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                {
                    compBgUpgradable.CancelUpgrade();
                }
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);

            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                {
                    compBgUpgradable.FinishUpgradeNow();
                }
            }
        }

        /// <summary>
        /// Explicit IRecordable members map to the inherited id and typeName, and are reachable
        /// only through an IRecordable reference.
        /// </summary>
        string IRecordable.id { get { return id; } }
        string IRecordable.typeName { get { return typeName; } }
    }



}
