/*
 * Abstract base for buildings that hold nectar, gold, star and aether up to capacities set by
 * subclasses. Stored amounts are plain auto-properties, and the Increase and Decrease methods keep
 * them between zero and capacity, handing back whatever did not fit or was missing. Serialize and
 * Deserialize carry nectar, gold and aether together with the upgrade state. ArrangeData asks
 * bgData to recompute its totals after arranging the helpers. As in BgResource, health, info,
 * plunder and upgrade behavior goes through four helpers built in Init, and each action then
 * reaches the scene component if it implements the matching interface.
 */
using System.Collections.Generic;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Bg.Interface;
using Player.Common.Interface;

namespace Player.Bg
{
    /// <summary>
    /// 식량 창고
    /// </summary>
    public abstract class BgStorage : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgPlunderable, IBgResource, IBgUpgradable
    {
        /// <summary>
        /// Typed view of compBgObject, assigned in CreateBgObjectGo; it is null before that, and
        /// also when the component is of another type.
        /// </summary>
        public CompBgStorage compBgStorage;

        /// <summary>
        /// Created in Init; every forwarding member below dereferences these, so Init has to come
        /// first.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;
        private BgPlunderableObject _bgPlunderableObject;
        private BgUpgradableObject _bgUpgradableObject;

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

            compBgStorage = compBgObject as CompBgStorage;
        }

        /// <summary>
        /// Arranges the helpers the same way as BgResource, then has bgData refresh its nectar,
        /// gold and aether totals once isMine and the helpers are set.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;

            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgPlunderableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();

            bgData.UpdateTotalNectar();
            bgData.UpdateTotalGold();
            bgData.UpdateTotalAether();
        }

        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgPlunderableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
        }

        /// <summary>
        /// Base fields are written first, then the upgrade helper writes into the same dictionary,
        /// then the three amounts. Dictionary.Add throws ArgumentException if any of these keys is
        /// already present.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> bgObjectInfo = base.Serialize();

            _bgUpgradableObject.Serialize(bgObjectInfo);
            bgObjectInfo.Add( "NECTAR", nectar );
            bgObjectInfo.Add( "GOLD", gold );
            bgObjectInfo.Add("AETHER", aether);

            return bgObjectInfo;
        }

        /// <summary>
        /// Reads in the order base, amounts, then upgrade helper; the amount setters take the
        /// stored values as they are, without clamping to capacity.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);

            // NECTAR and GOLD are read without a ContainsKey check, unlike AETHER below.
            nectar = bgObjectInfo.GetInt( "NECTAR" );
            gold = bgObjectInfo.GetInt( "GOLD" );

            // AETHER may be absent from stored data; in that case it is set to 0 instead of
            // keeping the previous value.
            if (bgObjectInfo.ContainsKey("AETHER"))
            {
                aether = bgObjectInfo.GetInt("AETHER");
            }
            else
            {
                aether = 0;
            }

            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        
        /// <summary>
        /// Plain stored amounts; assigning them directly bypasses the clamping done by the Increase
        /// and Decrease methods.
        /// </summary>
        public int nectar { get; set; }
        public int gold { get; set; }
        public int star { get; set; }
        public int aether { get; set; }

        /// <summary>
        /// 식량창고 공간 여유
        /// </summary>
        public int remainingNectarSpace { get { return nectarCapacity - nectar; } }

        /// <summary>
        /// 식량창고가 빽빽이 찼는지 여부
        /// </summary>
        public bool isNectarFull { get { return nectar == nectarCapacity; } }

        /// <summary>
        /// 금고 공간 여유
        /// </summary>
        public int remainingGoldSpace { get { return goldCapacity - gold; } }

        /// <summary>
        /// 금고가 빽빽이 찼는지 여부
        /// </summary>
        public bool isGoldFull { get { return gold == goldCapacity; } }

        /// <summary>
        /// 별 여유량
        /// </summary>
        public int remainingStarSpace { get { return starCapacity - star; } }

        /// <summary>
        /// 별이 가득 찬 상태 여부
        /// </summary>
        public bool isStarFull { get { return star == starCapacity; } }

        /// <summary>
        /// Like the other remaining-space properties, this is negative if the amount was assigned
        /// above capacity directly.
        /// </summary>
        public int remainingAetherSpace { get { return aetherCapacity - aether; } }

        /// <summary>
        /// Exact equality: the Increase methods clamp to capacity and so land on it exactly, but an
        /// amount set above capacity directly reads as not full.
        /// </summary>
        public bool isAetherFull { get { return aether == aetherCapacity; } }

        /// <summary>
        /// 저장률
        /// </summary>
        public float storeRate { get {
            // Total stored over total capacity across all four kinds. Example: 300 nectar, 500
            // gold, 0 star and 200 aether with 1000 capacity each gives 1000 / 4000 = 0.25. This
            // is float division, so zero total capacity gives NaN, or Infinity if anything is
            // stored.
            return (float)(gold + nectar + star + aether) / (float)(goldCapacity + nectarCapacity + starCapacity + aetherCapacity);
        } }

        /// <summary>
        /// Capacities come from each concrete storage; the clamps, spaces and storeRate read them
        /// on every call.
        /// </summary>
        public abstract int nectarCapacity { get; }
        public abstract int goldCapacity { get; }
        public abstract int starCapacity { get; }
        public abstract int aetherCapacity { get; }

        /// <summary>
        /// Negative input counts as 0. The amount is added, and anything above nectarCapacity is
        /// cut off and returned. Example: capacity 1000, nectar 900, adding 250 gives 1150, so
        /// nectar becomes 1000 and 150 is returned; a return of 0 means everything fit.
        /// </summary>
        public int IncreaseNectar(int increaseNectar)
        {
            if (increaseNectar < 0)
            {
                increaseNectar = 0;
            }

            nectar += increaseNectar;

            if (nectar > nectarCapacity)
            {
                int result = nectar - nectarCapacity;
                nectar = nectarCapacity;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Negative input counts as 0. Any shortfall below zero is returned and nectar stops at 0.
        /// Example: nectar 100 minus 130 gives -30, so nectar becomes 0 and 30 is returned.
        /// </summary>
        public int DecreaseNectar(int decreaseNectar)
        {
            if (decreaseNectar < 0)
            {
                decreaseNectar = 0;
            }

            nectar -= decreaseNectar;

            if (nectar < 0)
            {
                int result = -nectar;
                nectar = 0;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same clamp-and-return-overflow rule as IncreaseNectar, checked against goldCapacity.
        /// </summary>
        public int IncreaseGold(int increaseGold)
        {
            if (increaseGold < 0)
            {
                increaseGold = 0;
            }

            gold += increaseGold;

            if (gold > goldCapacity)
            {
                int result = gold - goldCapacity;
                gold = goldCapacity;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same as DecreaseNectar: it returns the part that could not be taken and leaves gold at
        /// 0.
        /// </summary>
        public int DecreaseGold(int decreaseGold)
        {
            if (decreaseGold < 0)
            {
                decreaseGold = 0;
            }

            gold -= decreaseGold;

            if (gold < 0)
            {
                int result = -gold;
                gold = 0;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same overflow rule, checked against starCapacity.
        /// </summary>
        public int IncreaseStar(int increaseStar)
        {
            if (increaseStar < 0)
            {
                increaseStar = 0;
            }

            star += increaseStar;

            if (star > starCapacity)
            {
                int result = star - starCapacity;
                star = starCapacity;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same shortfall rule; star never ends below 0.
        /// </summary>
        public int DecreaseStar(int decreaseStar)
        {
            if (decreaseStar < 0)
            {
                decreaseStar = 0;
            }

            star -= decreaseStar;

            if (star < 0)
            {
                int result = -star;
                star = 0;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same overflow rule, checked against aetherCapacity.
        /// </summary>
        public int IncreaseAether(int increaseAether)
        {
            if (increaseAether < 0)
            {
                increaseAether = 0;
            }

            aether += increaseAether;

            if (aether > aetherCapacity)
            {
                int result = aether - aetherCapacity;
                aether = aetherCapacity;

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Same shortfall rule; aether never ends below 0.
        /// </summary>
        public int DecreaseAether(int decreaseAether)
        {
            if (decreaseAether < 0)
            {
                decreaseAether = 0;
            }

            aether -= decreaseAether;

            if (aether < 0)
            {
                int result = -aether;
                aether = 0;

                return result;
            }

            return 0;
        }


        /// <summary>
        /// 현재 HitPoint
        /// </summary>
        public int hp
        {
            // Forwarded to the destructible helper; this class keeps no copy of the health state.
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        /// <summary>
        /// 히트포인트 증가 또는 감소율.
        /// 영웅의 경우는 무조건 1이어야 하며, 몬스터나 몬스터 건물에만 적용이 된다.
        /// </summary>
        public float hpBuffRate
        {
            get { return _bgDestructibleObject.hpBuffRate; }
            set { _bgDestructibleObject.hpBuffRate = value; }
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

        public UnityEngine.Vector3 attackablePosition
        {
            get { return _bgDestructibleObject.attackablePosition; }
        }

        /// <summary>
        /// The delegate is stored on the helper. Assignment replaces it, while += through the
        /// property combines with it.
        /// </summary>
        public OnTargetDamaged onTargetDamaged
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
        /// The scene component is damaged only when the helper returns true, and that result is
        /// passed back to the caller.
        /// </summary>
        public bool Damage(int damage, UnityEngine.Vector3 attackDirection, object attacker)
        {
            bool isDestruct = _bgDestructibleObject.Damage(damage, attackDirection, attacker);

            // Skipped when there is no component yet, or when it lacks ICompBgDestructible.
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
        /// Helper first, then the component, without the condition that Damage applies.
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
        /// The component is told through OnSetTarget after the helper records the targeting.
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
        /// 약탈당한 에테르 (보유 에테르 - 약탈당한 에테르 = 건물에 저장된 에테르)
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
        /// The same ratio goes to the helper and then to the component.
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
        /// The component's Upgrade follows only a successful helper upgrade.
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
        /// The helper's state changes first, then the component is told without any condition;
        /// FinishUpgradeNow below follows the same order.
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
        /// Explicit IRecordable members backed by the inherited id and typeName.
        /// </summary>
        string IRecordable.id { get { return id; } }
        string IRecordable.typeName { get { return typeName; } }
    }
}
