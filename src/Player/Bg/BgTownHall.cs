/*
 * Represents the town hall on the tile grid and hands its behaviours to four helper objects built
 * in Init: one each for destruction, information, upgrading and plundering. Most actions call the
 * helper first. Then, if the attached component implements the matching ICompBg interface, the
 * same action is repeated on the visual. Property members only read and write helper state. Gold,
 * nectar and star are held directly and cannot go below zero on a decrease, while the aether calls
 * change nothing. After deserializing or finishing an upgrade, the owner's town hall level is
 * stored in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using Player.Common;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using Player.Bg.Interface;
using Player.Common.Interface;

namespace Player.Bg
{
    public sealed class BgTownHall : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgPlunderable, IBgResource, IBgUpgradable
    {
        /* ICompBase 관련 구조 설명 */
        // 1. bgTownHall.compBgObject에는 CompBgBase(abstract)를 상속한 클래스로 CompBgTownHall이 할당된다.
        // 2. CompBgTownHall.bgObject에 이 객체가 할당된다.
        // 3. CompBgTownHall.bgBehaviour에는 CompBgTownHallBehaviour가 대입된다.
        // 4. CompBgTownHallBehaviour.bgObject에도 이 객체가 할당되며, CompBgTownHallBehaviour.compBgObject에도 compBgTownHall이 대입된다.

        public CompBgTownHall compBgTownHall = null;

        /// <summary>
        /// The four helpers are null until Init runs. ArrangeData, ResetGamePlayData and every
        /// member that forwards to a helper must therefore be called after Init.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;        
        private BgUpgradableObject _bgUpgradableObject;
        private BgPlunderableObject _bgPlunderableObject;
                        
        public static BgObject CreateBgObject()
        {
            return new BgTownHall();
        }
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            // base.Init runs first so the helpers, which each receive this, are built on an
            // already initialized object.
            base.Init(id, bgProductTable, bgData);
            
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgPlunderableObject = new BgPlunderableObject(this);            
        }

        /// <summary>
        /// ResourceManager에게 데이터 테이블에 엮인 프리팹을 로딩해달라고 부탁한 뒤, 반환된 clone object 조작으로 이 오브젝트의 gameobject를 완성한다.
        /// </summary>
        public override void CreateBgObjectGo()
        {
            //Object Pool에게 물어보고, 새로운 게임 오브젝트를 생성하거나 Pool에 있는 것을 재사용한다. (대신 다른 오브젝트 데이터로 변경하기 위해 component를 재컨펙스한다. 전체 initialize)
            base.CreateBgObjectGo();
            // The actions below read compBgObject rather than this field, so they still reach the
            // component when this cast yields null.
            this.compBgTownHall = this.compBgObject as CompBgTownHall;               
        }

        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;

            // Each helper refreshes its own data, in the same order ResetGamePlayData uses.
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
            _bgPlunderableObject.ArrangeData();
        }
        /// <summary>
        /// 월드 맵을 방문하여 새로 배치된 오브젝트의 데이터를 초기화 한 뒤 다시 돌려놔야할 때 본 함수를 호출한다.
        /// </summary>
        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
            _bgPlunderableObject.ResetGamePlayData();
        }

        /// <summary>
        /// Town Map 데이터 서버에 보내기 위해 어떤 데이터가 존재하는지 확인할 수 있도록 한 오브젝트의 상태를 반환한다.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            // The base output already carries the tile coordinate. Only the upgradable helper adds
            // fields to the same dictionary; the other three helpers write nothing.
            Dictionary<string, object> bgObjectInfo = base.Serialize();
            _bgUpgradableObject.Serialize(bgObjectInfo);
            return bgObjectInfo;
        }

        /// <summary>
        /// 서버에서 받은 유저 데이터를 로컬에 옮겨저장할 때 bgObject를 생성한다.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // The base step claims the tile area through the tile Init, and the upgradable helper
            // then reads its fields. The level is saved last, so PlayerPrefs gets the value as
            // both steps leave it.
            base.Deserialize(bgObjectInfo);            
            _bgUpgradableObject.Deserialize(bgObjectInfo);
            this.SaveMyTownHallLevel();
        }
        #region IDestructible
        // IDestructible
        public int hp
        {
            // None of these IDestructible members hold state here; each reads or writes the
            // BgDestructibleObject built in Init.
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        public float hpBuffRate
        {
            get { return _bgDestructibleObject.hpBuffRate; }
            set { _bgDestructibleObject.hpBuffRate = value; }
        }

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
            set { _bgDestructibleObject.isTargetable = value;}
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

        public OnTargetDamaged onTargetDamaged {
            get { return _bgDestructibleObject.onTargetDamaged;  }
            set { _bgDestructibleObject.onTargetDamaged = value;  }
        }

        public System.Action<int, object> onTargetDamagedReflectSkill
        {
            get { return _bgDestructibleObject.onTargetDamagedReflectSkill;  }
            set { _bgDestructibleObject.onTargetDamagedReflectSkill = value; }   
        }

        public System.Action onTargetDestructed
        {
            get { return _bgDestructibleObject.onTargetDestructed; }
            set { _bgDestructibleObject.onTargetDestructed = value; }
        }

        /// <summary>
        /// hp 값만큼의 데미지를 주고 isAlive를 갱신한다. (isAlive는 이 오브젝트가 파괴되면 false가 된다.)
        /// 이 오브젝트의 bgGO에 ICompBgDestructible 을 구현한 BgGo가 달려 있다면 이 bgGO에 대미지를 주도록 한다.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            // The component is damaged only when the helper reports success, so a hit the helper
            // rejects leaves the visual untouched. The helper's result is returned in either case.
            var isDamagedSuccessfully = _bgDestructibleObject.Damage(damage, attackDirection, attacker);
            if (isDamagedSuccessfully)
            {
                if (compBgObject != null)
                {
                    var destructable = compBgObject as ICompBgDestructible;
                    if (destructable != null)
                    {
                        destructable.Damage(damage, attackDirection);
                    }
                }
            }
            return isDamagedSuccessfully;
        }

        /// <summary>
        /// 강제적으로 파괴한다. (만약 이 오브젝트의 bgGO에 ICompBgDestructible 을 구현한<CompBgComponent<BgType.OBSTACLE>> component 가 달려 있다면
        /// 이 bgGO의 파괴 ani를 플레이한다.)
        /// </summary>
        public void Destruct()
        {
            // Unlike Damage, the visual is always told to destruct once the helper has, with no
            // success check.
            _bgDestructibleObject.Destruct();
            if (compBgObject != null)
            {
                var destructable = compBgObject as ICompBgDestructible;
                if (destructable != null)
                {
                    destructable.Destruct();
                }
            }
        }

        public void OnTargeted()
        {
            // Marks the target in the helper, then calls OnSetTarget on a destructible component.
            _bgDestructibleObject.OnTargeted();
            if (compBgObject != null)
            {
                var destructable = compBgObject as ICompBgDestructible;
                if (destructable != null)
                {
                    destructable.OnSetTarget();
                }
            }
        }
        #endregion

        #region ICompBgInformable
        // ICompBgInformable
        public void Inform()
        {
            // The helper informs first, then an informable component does the same, with no result
            // passed between them.
            _bgInformableObject.Inform();
            if (compBgObject != null)
            {
                var informerObject = compBgObject as ICompBgInformable;
                if (informerObject != null)
                {
                    informerObject.Inform();
                }
            }
        }
        #endregion

        #region ICompBgUpgradable
        // ICompBgUpgradable
        public bool isBeingUpgraded
        {
            // These upgrade properties hold no state here; each forwards to the
            // BgUpgradableObject, which cachedBgUpgradableObject also exposes directly.
            get { return _bgUpgradableObject.isBeingUpgraded; }
        }

        public long upgradeStartTime
        {
            get { return _bgUpgradableObject.upgradeStartTime; }
            set { _bgUpgradableObject.upgradeStartTime = value; }
        }

        public BgProductTable nextLevelBgProductTable
        {
            get
            {                
                return _bgUpgradableObject.nextLevelBgProductTable; 
            }
            set { _bgUpgradableObject.nextLevelBgProductTable = value; }
        }

        public string remainingUpgradeTimeString
        {
            get
            {                
                return _bgUpgradableObject.remainingUpgradeTimeString;                
            }            
        }

        public long remainingUpgradeTime
        {
            get
            {                
                return _bgUpgradableObject.remainingUpgradeTime;                
            }            
        }

        public float progressUpgrade
        {
            get
            {
                return _bgUpgradableObject.progressUpgrade; 
            }            
        }

        public BgUpgradableObject cachedBgUpgradableObject { get{ return _bgUpgradableObject; } }

        // 이 오브젝트의 isUpgradeOnly를 false로 유지할 때 예를 들어 병영의 경우, buildStartTIme은 그 다음 래벨로의 업그레이드가 보장되는 미래의 startTime 값이다.
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false) //isMultiUpgrade는 BgResourceTable에 배정으로 배치된 tile 중 어디서 시작했어도 뒤에 이어서 배치될 수 있도록 하는 기능이다. (esBgResourceTable참고)
        {            
            // The component's argument-free Upgrade runs only when the helper accepts the upgrade.
            // The helper's result is returned unchanged.
            bool result = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
            if (result)
            {
                if (compBgObject != null)
                {
                    var upgradableObject = compBgObject as ICompBgUpgradable;
                    if (upgradableObject != null)
                    {
                        upgradableObject.Upgrade();
                    }
                }
            }
            return result;            
        }

        public void CancelUpgrade()
        {
            // Cancels in the helper first and then on an upgradable component, with no result
            // check.
            _bgUpgradableObject.CancelUpgrade();
            if (compBgObject != null)
            {
                var upgradableObject = compBgObject as ICompBgUpgradable;
                if (upgradableObject != null)
                {
                    upgradableObject.CancelUpgrade();
                }
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {            
            // After the helper completes the upgrade and the component is updated, the level is
            // saved, so PlayerPrefs gets the level as the helper leaves it.
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
            if (compBgObject != null)
            {
                var upgradableObject = compBgObject as ICompBgUpgradable;
                if (upgradableObject != null)
                {
                    upgradableObject.FinishUpgradeNow();
                }
            }
            this.SaveMyTownHallLevel();
        }
        #endregion

        #region IBgPlunderable
        // IBgPlunderable
        public int maxPlunderableNectar
        {
            // The plunder limits, plundered amounts and ratios are all stored in the
            // BgPlunderableObject; these properties only forward to it.
            get { return _bgPlunderableObject.maxPlunderableNectar; }
            set { _bgPlunderableObject.maxPlunderableNectar = value; }
        }

        public int maxPlunderableGold
        {
            get { return _bgPlunderableObject.maxPlunderableGold; }
            set { _bgPlunderableObject.maxPlunderableGold = value; }
        }

        public int maxPlunderableAether
        {
            get { return _bgPlunderableObject.maxPlunderableAether; }
            set { _bgPlunderableObject.maxPlunderableAether = value; }
        }

        public int currentPlunderedNectar
        {
            get { return _bgPlunderableObject.currentPlunderedNectar; }
            set { _bgPlunderableObject.currentPlunderedNectar = value; }
        }

        public int currentPlunderedGold
        {
            get { return _bgPlunderableObject.currentPlunderedGold; }
            set { _bgPlunderableObject.currentPlunderedGold = value; }
        }

        public int currentPlunderedAether
        {
            get { return _bgPlunderableObject.currentPlunderedAether; }
            set { _bgPlunderableObject.currentPlunderedAether = value; }
        }

        public float plunderableRatio
        {
            get { return _bgPlunderableObject.plunderableRatio; }
            set { _bgPlunderableObject.plunderableRatio = value; }
        }

        public float destroyedRatio
        {
            get { return _bgPlunderableObject.destroyedRatio; }
        }

        public void Plunder(float plunderedRatio)
        {
            // The helper records the plundered ratio first. The component then reacts with the
            // same ratio if it implements ICompBgPlunderable.
            _bgPlunderableObject.Plunder(plunderedRatio);            
            if (compBgObject != null)
            {
                var plunderable = compBgObject as ICompBgPlunderable;
                if (plunderable != null)
                {
                    plunderable.Plunder(plunderedRatio);
                }
            }
        }
        #endregion

        #region IBgResource Implementation
        //IBgResource는 생성자 생성 시 다른 곳에 대입되었다가 로드되며 초기화된다. bgData는 이미 참조중이다.
        public int nectar { get; set; }
        public int gold { get; set; }        
        public int star { get; set; }        
        public int aether { get; set; }
        public int getResourcesCnt { get;private set;}
        
        public void SetResources(Player.Social.SocialData socialData)
        {
            // socialData computes its totals before they are copied. Only gold and nectar change;
            // star and aether keep their values.
            socialData.CalculateCompleteGoldNectar();
            this.gold = socialData.totalGold;
            this.nectar = socialData.totalNectar;
        }

        public int IncreaseNectar(int increaseNectar)
        {
            // A negative amount is treated as 0, so an increase never lowers the total. The return
            // value is always 0. The sum is not capped, so a very large total can overflow int.
            if (increaseNectar < 0)
                increaseNectar = 0;

            this.nectar += increaseNectar;
   
            return 0;
        }

        /// <summary>
        /// 최소값 처리는 이 함수에서 한다.
        /// </summary>
        public int DecreaseNectar(int decreaseNectar)
        {
            // A negative input becomes 0. If the balance would go below zero, it is set to 0 and
            // the shortfall is returned. Example: nectar 30, decrease 50 gives -20, so nectar
            // becomes 0 and 20 is returned. Nectar 80, decrease 50 leaves 30 and returns 0.
            if (decreaseNectar < 0)
                decreaseNectar = 0;
            this.nectar -= decreaseNectar;

            if (nectar < 0)
            {
                int deficiency = -nectar;
                nectar = 0;
                return deficiency;
            }
            
            return 0;
        }

        public int IncreaseGold(int increaseGold)
        {
            if (increaseGold < 0)
                increaseGold = 0;

            this.gold += increaseGold;

            return 0;
        }

        /// <summary>
        /// 최소값 처리는 이 함수에서 한다.
        /// </summary>
        public int DecreaseGold(int decreaseGold)
        {
            // Same floor-at-zero rule as DecreaseNectar, applied to gold: the shortfall below zero
            // is returned and gold is left at 0.
            if (decreaseGold < 0)
                decreaseGold = 0;
            this.gold -= decreaseGold;

            if (gold < 0)
            {
                int deficiency = -gold;
                gold = 0;
                return deficiency;
            }

            return 0;
        }

        public int IncreaseStar(int increaseStar)
        {
            // Star increases follow the same rule as the other increases: negatives clamp to 0 and
            // the result is always 0.
            if (increaseStar < 0)
                increaseStar = 0;

            this.star += increaseStar;
            
            return 0;
        }

        /// <summary>
        /// 최소값 처리는 이 함수에서 한다.
        /// </summary>
        public int DecreaseStar(int decreaseStar)
        {
            // Same floor-at-zero rule for star: decreasing star 5 by 8 leaves 0 and returns 3.
            if (decreaseStar < 0)
                decreaseStar = 0;

            this.star -= decreaseStar;
            if (star < 0)
            {
                int deficiency = -star;
                star = 0;
                return deficiency;
            }

            return 0;
        }

        public int IncreaseAether(int increaseAether)
        {
            // Leaves aether unchanged and returns 0 for any input, and DecreaseAether below does
            // the same.
            return 0;
        }

        public int DecreaseAether(int decreaseAether)
        {
            return 0;
        }
        #endregion        

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Reuses a CompBgTownHall already on a pooled GameObject, so a second component is not
            // added.
            var comp = bgGo.GetComponent<CompBgTownHall>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgTownHall>();
            }
            else
            {
                return comp;
            }
        }

        public override void OnDoubleTouched()
        {
            // Opens the friends window with cannotChoiceSocialFriends false and forceFriendListTab
            // true, passing true as the second PushWindow argument.
            FriendsWindow.InitArguments args = new FriendsWindow.InitArguments();
            args.cannotChoiceSocialFriends = false;
            args.forceFriendListTab = true;
            WindowManager.instance.PushWindow<FriendsWindow>(args, true);                        
        }

        #region SERVERSVARIABLE
        /// <summary>
        /// 공격 대상으로서 자기 자신 에게 특정 스킬을 사용하여 서버로 데이터를 보낼 때 한정하여 UNIQUE ID를 참조한다.
        /// </summary>
        string IRecordable.id { get { return id; } }        

        /// <summary>
        /// 공격 대상으로서 자기 자신 에게 특정 스킬을 사용하여 서버로 데이터를 보낼 때 한정하여 타입 이름을 참조한다.
        /// </summary>
        string IRecordable.typeName { get { return typeName; } }

        #endregion

        private void SaveMyTownHallLevel()
        {
            // Only the local player's own town hall writes the level; town halls of other players
            // leave the stored value alone.
            if (bgData.playerData.isMine)
            {
                PlayerPrefs.SetInt("MYTOWNHALLLEVEL", this.bgProductTable.level);
                // PlayerPrefs.Save writes to storage immediately instead of waiting for the
                // application to quit.
                PlayerPrefs.Save();
            }
        }

        public static int LoadMyTownHallLevel()
        {
            // Returns 10 when the key has never been saved. Otherwise it returns whatever level
            // SaveMyTownHallLevel last stored.
            int loadedLevel = PlayerPrefs.GetInt("MYTOWNHALLLEVEL", 10);
            return loadedLevel;
        }
    }
}
