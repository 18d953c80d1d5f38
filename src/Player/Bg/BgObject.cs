/*
 * Builds background objects of many kinds, identified by BgType codes. A static registry maps each
 * code to a parameterless factory, and the new object is then initialised from a product table row
 * and its data. BgObject holds the state every kind shares: identity, the product and resource
 * tables, the owning GameObject and component, a cached attack range, and the dictionary form used
 * for saving and action logs. BgObstacle keeps its removal timer, reward and save fields in a
 * BgRemovableObject built in Init, and it repeats each removal step on its component.
 * BgPhotoStudio is a minimal concrete kind with no game play state. Objects come from Create,
 * which runs Init before anything else, and the BgObstacle members depend on that.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;
using Player;
using Player.Bg.Interface;

namespace Player.Bg
{
    /// <summary>
    /// first create. and set properties. and use
    /// </summary>
    public abstract class BgObject : IBgDoubleTouchable
    {
        #region static
        /// <summary>
        /// Fills the factory table, indexed by the BgType code cast to int, so every code
        /// registered here must be below the array length of 100. Several codes share one factory,
        /// such as the MISSION variants, the fifteen STATUE codes and the GUILDBUFF codes. The
        /// factory alone therefore does not fix the type, and Init copies bgType from the product
        /// table instead. Codes with no line here keep a null slot, and running this again only
        /// overwrites the same slots.
        /// </summary>
        public static void Init()
        {
            _createDelegates[(int)BgType.ARCHERTOWER] = BgArcherTower.CreateBgObject;		                                                   
            _createDelegates[(int)BgType.MISSIONARCHERTOWER] = BgArcherTower.CreateBgObject;
            _createDelegates[(int)BgType.CANNON] = BgCannon.CreateBgObject;		                                                                
            _createDelegates[(int)BgType.MISSIONCANNON] = BgCannon.CreateBgObject;			
            _createDelegates[(int)BgType.WIZARDHAND] = BgWizardHand.CreateBgObject;			
            _createDelegates[(int)BgType.AIRDEFENSE] = BgAirDefense.CreateBgObject;			
            _createDelegates[(int)BgType.MORTAR] = BgMortar.CreateBgObject; 					
            _createDelegates[(int)BgType.TESLA] = BgTesla.CreateBgObject;	 					
            _createDelegates[(int)BgType.FARM] = BgFarm.CreateBgObject;						
            _createDelegates[(int)BgType.GOLDMINE] = BgGoldMine.CreateBgObject; 				
            _createDelegates[(int)BgType.AETHERSPRING] = BgAetherSpring.CreateBgObject;		
            _createDelegates[(int)BgType.BARRACK] = BgBarrack.CreateBgObject;					
            _createDelegates[(int)BgType.LABORATORY] = BgLaboratory.CreateBgObject;
            _createDelegates[(int)BgType.HEROTEMPLE] = BgHeroTemple.CreateBgObject;		 		
            _createDelegates[(int)BgType.MISSIONHEROTEMPLE] = BgHeroTemple.CreateBgObject;			
            _createDelegates[(int)BgType.WALL] = BgWall.CreateBgObject;						
            // 미션성곽
            _createDelegates[(int)BgType.MISSIONWALL] = BgMissionWall.CreateBgObject;
            _createDelegates[(int)BgType.GOLDSTORAGE] = BgGoldStorage.CreateBgObject;			
            _createDelegates[(int)BgType.NECTARSTORAGE] = BgNectarStorage.CreateBgObject;		
            _createDelegates[(int)BgType.AETHERSTORAGE] = BgAetherStorage.CreateBgObject;		
            _createDelegates[(int)BgType.TREE] = BgTree.CreateBgObject;					
            _createDelegates[(int)BgType.MISSIONTREE] = BgTree.CreateBgObject;					
            _createDelegates[(int)BgType.ROCK] = BgRock.CreateBgObject;					
            _createDelegates[(int)BgType.MISSIONROCK] = BgRock.CreateBgObject;					
            _createDelegates[(int)BgType.CHUSEOK] = BgTree.CreateBgObject;					
            _createDelegates[(int)BgType.EVENTOBSTACLE] = BgTree.CreateBgObject;					
            _createDelegates[(int)BgType.ADOBSTACLE] = BgTree.CreateBgObject;					
            _createDelegates[(int)BgType.ARMYSHIP] = BgArmyShip.CreateBgObject;				
            _createDelegates[(int)BgType.TROJANHORSE] = BgTrojanHorse.CreateBgObject;			
            _createDelegates[(int)BgType.HEROALTAR] = BgHeroAltar.CreateBgObject;				
            _createDelegates[(int)BgType.HEROHIGHALTAR] = BgHeroHighAltar.CreateBgObject;			
            _createDelegates[(int)BgType.BUILDERSHUT] = BgBuildersHut.CreateBgObject;
            _createDelegates[(int)BgType.MISSIONBUILDERSHUT] = BgBuildersHut.CreateBgObject;
            _createDelegates[(int)BgType.TOMB] = BgTomb.CreateBgObject;						
            _createDelegates[(int)BgType.TOWNHALL] = BgTownHall.CreateBgObject;
            _createDelegates[(int)BgType.MISSIONTOWNHALL] = BgTownHall.CreateBgObject;			
            _createDelegates[(int)BgType.WATER] = BgWater.CreateBgObject;						
            _createDelegates[(int)BgType.GUILDHALL] = BgGuildHall.CreateBgObject;				
            _createDelegates[(int)BgType.FACE] = BgFace.CreateBgObject;						
            _createDelegates[(int)BgType.CLOUDALTAR] = BgCloudAltar.CreateBgObject;			
            _createDelegates[(int)BgType.TOWER] = BgTower.CreateBgObject;						
            _createDelegates[(int)BgType.PHOTOSTUDIO] = BgPhotoStudio.CreateBgObject;			
            _createDelegates[(int)BgType.HELLGATE] = BgHellGate.CreateBgObject;
            _createDelegates[(int)BgType.NOTICEBOARD] = BgNoticeBoard.CreateBgObject;
            _createDelegates[(int)BgType.HEROSHIP] = BgHeroShip.CreateBgObject;
            _createDelegates[(int)BgType.BOMB] = BgBomb.CreateBgObject;
            _createDelegates[(int)BgType.BIGBOMB] = BgBigBomb.CreateBgObject;
            _createDelegates[(int)BgType.AIRBOMB] = BgAirBomb.CreateBgObject;
            _createDelegates[(int)BgType.AIRBIGBOMB] = BgAirBigBomb.CreateBgObject;
            _createDelegates[(int)BgType.CAMPFIRE] = BgCampfire.CreateBgObject;
            _createDelegates[(int)BgType.FLAGA] = BgFlag.CreateBgObject;
            _createDelegates[(int)BgType.FLAGB] = BgFlag.CreateBgObject;
            _createDelegates[(int)BgType.STATUE1] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE2] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE3] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE4] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE5] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE6] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE7] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE8] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE9] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE10] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE11] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE12] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE13] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE14] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.STATUE15] = BgStatue.CreateBgObject;
            _createDelegates[(int)BgType.GODSTATUE1] = BgGodStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFBARBARIAN] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFARCHER] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFBALLOON] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFGIANT] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFGOBLIN] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFWALLBREAKER] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFFAIRY] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFTROJANHORSE] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFBOMBER] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFGOLEM] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUFFGRIFFIN] = BgGuildBuffStatue.CreateBgObject;
            _createDelegates[(int)BgType.GUILDTOWNHALL] = BgGuildTownHall.CreateBgObject;
            _createDelegates[(int)BgType.GUILDALTAR] = BgGuildAltar.CreateBgObject;
            _createDelegates[(int)BgType.GUILDHIGHALTAR] = BgGuildHighAltar.CreateBgObject;
            _createDelegates[(int)BgType.GUILDSWORD] = BgGuildSword.CreateBgObject;
            _createDelegates[(int)BgType.GUILDBUILDERSHUT] = BgGuildBuildersHut.CreateBgObject;
            _createDelegates[(int)BgType.GUILDARCHERTOWER] = BgGuildArcherTower.CreateBgObject;
            _createDelegates[(int)BgType.GUILDCANNON] = BgGuildCannon.CreateBgObject;
            _createDelegates[(int)BgType.GUILDWIZARDHAND] = BgGuildWizardHand.CreateBgObject;
            _createDelegates[(int)BgType.GUILDAIRDEFENSE] = BgGuildAirDefense.CreateBgObject;
            _createDelegates[(int)BgType.GUILDMORTAR] = BgGuildMortar.CreateBgObject;
            _createDelegates[(int)BgType.GUILDTESLA] = BgGuildTesla.CreateBgObject;
            _createDelegates[(int)BgType.GUILDWALL] = BgGuildWall.CreateBgObject;
            _createDelegates[(int)BgType.GUILDFORT] = BgGuildFort.CreateBgObject;
            _createDelegates[(int)BgType.GUILDHEROTEMPLE] = BgGuildHeroTemple.CreateBgObject;
            _createDelegates[(int)BgType.GUILDWATER] = BgGuildWater.CreateBgObject;
        }
        
        /// <summary>
        /// Signature that each kind's static CreateBgObject matches, such as
        /// BgPhotoStudio.CreateBgObject: no arguments, and it returns a new instance that has not
        /// been through Init yet.
        /// </summary>
        private delegate BgObject CreateDelegate();
        
        /// <summary>
        /// Returns a ready object or null. The registry is filled lazily on the first call. Init
        /// runs outside the try, so if it throws, the exception reaches the caller and _inited
        /// stays false, and the next call tries again. forcedLevelUpToOne is stored only after
        /// Init, so Init overrides see it as false on a fresh object; it only changes what
        /// Serialize writes.
        /// </summary>
        public static BgObject Create(string bgObjectId, BgProductTable bgProductTable, BgData bgData, bool forcedLevelUpToOne = false)
        {
            if (_inited == false)
            {
                Init();
                _inited = true;
            }

            BgObject bgObj = null;
            try
            {
                // A type code that Init never registered leaves a null slot here. Invoking it
                // throws NullReferenceException, which the catch logs, so the caller receives
                // null. If Init throws after construction, the partly set up object is discarded
                // and null is returned.
                bgObj = _createDelegates[(int)bgProductTable.bgType]();
                bgObj.Init(bgObjectId, bgProductTable, bgData);
                bgObj._forcedLevelUpToOne = forcedLevelUpToOne;
            }
            catch (Exception e)
            {
                // Any failure from the factory or from Init is logged with its stack trace and
                // turned into a null result, so callers must check for null.
                Debug.LogException(e);
                bgObj = null;
            }
            return bgObj;
        }


        /// <summary>
        /// One slot per BgType code. Unregistered slots stay null, and a code of 100 or more falls
        /// outside the array; Create's catch turns both cases into a null result.
        /// </summary>
        private static CreateDelegate[] _createDelegates = new CreateDelegate[100];
        /// <summary>
        /// Set only by Create after Init returns. Calling the static Init directly does not mark
        /// the table as filled, so Create will fill it again.
        /// </summary>
        private static bool _inited = false;
        #endregion//static

        
        //non save data ==================================================
        protected BgObject()
        {
        }

        /// <summary>
        /// Copies the id, table and data onto the object and resets the range values. Assigning
        /// bgProductTable must come before the read of bgResourceTable, because the bgProductTable
        /// setter is what fills bgResourceTable. Zeroing attackRangeBuffRate and finalRange clears
        /// the cached range, so the next attackRange read recomputes it from this table.
        /// </summary>
        public virtual void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            this.id = id;
            this.bgData = bgData;
            this.bgProductTable = bgProductTable;
            this.bgType = bgProductTable.bgType;
            _typeName = this.bgType.ToString();
            this.bgTargetCategory = this.bgResourceTable.bgTargetCategoryType;
            this.attackRangeBuffRate = 0f;
            this.finalRange = 0;
        }

        public abstract Vector3 position { get; }
        //always, you create this bgObject, you have to call this
        public abstract void CreateBgObjectGo();
        //set your bg object's globaldata. isMine is when other player is invading that I have to reset this bgObject
        public abstract void ArrangeData(bool isMine);
        //reset data for english battle
        public abstract void ResetGamePlayData();

        //Deserialize me, I need activationTime if building is only restoring time has been passed.
        public abstract void Deserialize(Dictionary<string, object> bgObjectInfo);
        /// <summary>
        /// Each concrete kind returns its own component type for bgGo; BgPhotoStudio's version
        /// reuses one already attached and adds one only when none is found.
        /// </summary>
        protected abstract CompBgObject AddComponent(GameObject bgGo);

        //double touch callback
        public abstract void OnDoubleTouched();
        //-----------------------------------------------------------------
        

        //Normal fields...
        public string id { get; protected set; }
        public BgType bgType { get; protected set; }
        /// <summary>
        /// Filled once in Init from bgType, so reading it does not call ToString again. It is not
        /// refreshed if bgType is set again later.
        /// </summary>
        private string _typeName; public string typeName { get { return _typeName; } }
        public BgTargetCategoryType bgTargetCategory { get; protected set; }
        public BgData bgData { get; protected set; }

        private BgProductTable _bgProductTable; 
        /// <summary>
        /// Setting the table also refreshes bgResourceTable from it, and a null value throws
        /// NullReferenceException on that read. After a later assignment only bgResourceTable
        /// follows; bgType, typeName, bgTargetCategory and the cached attackRange keep what Init
        /// set.
        /// </summary>
        public BgProductTable bgProductTable
        { 
            get
            {
                return _bgProductTable;
            }
            set
            {
                _bgProductTable = value;
                bgResourceTable = _bgProductTable.bgResourceTable;
            }
        }
        public BgResourceTable bgResourceTable { get; protected set; }


        public bool isMine { get; protected set; }
        private bool _forcedLevelUpToOne;
        /// <summary>
        /// Serialize writes this in place of bgProductTable.id when the object was created with
        /// forcedLevelUpToOne. If nothing assigns it, the default -2 is what gets saved.
        /// </summary>
        private int _originalProductTableId = -2;
        public int originalProductTableId
        {
            get
            {
                return _originalProductTableId;
            }
            set
            {
                _originalProductTableId = value;
            }
        }
        public CompBgObject compBgObject { get; protected set; }
        
        //need this when destroy
        public GameObject bgGo { get; set; }
        public bool needDestroy = true;

        public CallbackBgObjectDelegate CallbackWhenDie { get; set; }
        
        /// <summary>
        /// Destroys the GameObject and clears the reference, so a second call does nothing.
        /// </summary>
        public virtual void DestroyBgGo()
        {
            if (bgGo != null)
            {
                UnityEngine.Object.Destroy(bgGo);
                bgGo = null;
            }
        }
        /// <summary>
        /// Only hides the GameObject; bgGo keeps its reference, so DestroyBgGo can still destroy it
        /// later.
        /// </summary>
        public virtual void DeactivateBgGo()
        {
            if (bgGo != null)
            {
                bgGo.SetActive(false);
            }
        }
        public virtual void SetInitialData()
        {
            
        }


        #region AttackRangeBuffRate
        /// <summary>
        /// Cached attack range, where 0 means not computed yet; attackRange fills it on its first
        /// read and Init clears it.
        /// </summary>
        private RenriVo.Base.SecureInt _finalRange = new RenriVo.Base.SecureInt(false);
        protected RenriVo.Base.SecureFloat _attackRangeBuffRate = new RenriVo.Base.SecureFloat(false);

        /// <summary>
        /// Applies attackRangeBuffRate as a percentage of the table range, truncates the result to
        /// int and caps it at 14 tiles.
        /// </summary>
        public int attackRange
        {
            get
            {
                // A positive cached value wins, so changing attackRangeBuffRate after the first
                // read has no effect until finalRange is cleared, which in this class happens only
                // in Init. A result of 0 is never treated as cached and is recomputed on every
                // read.
                if (finalRange > 0)
                    return finalRange;

                // A zero or negative rate falls through to the table range alone, still capped at
                // 14.
                if (attackRangeBuffRate > 0.0f)
                {
                    // Example: a table range of 10 with rate 20 gives buff 10 × 20 × 0.01 = 2, so
                    // (int)12 and min(12, 14) = 12. A range of 12 with rate 30 gives 15.6, which
                    // truncates to 15 and caps to 14.
                    float buff = bgProductTable.attackRange * attackRangeBuffRate * 0.01f;
                    finalRange = Math.Min((int)(bgProductTable.attackRange + buff), 14);
                }
                else
                    finalRange = Math.Min(bgProductTable.attackRange, 14);

                return finalRange;
            }
        }

        private int finalRange
        {
            get
            {
                return _finalRange.value;
            }
            set
            {
                _finalRange.value = value;
            }
        }

        /// <summary>
        /// Percentage bonus to range, so 20 means +20%. Writing it does not clear the cached range.
        /// </summary>
        public float attackRangeBuffRate
        {
            get
            {
                return _attackRangeBuffRate.value;
            }
            set
            {
                _attackRangeBuffRate.value = value;
            }
        }
        #endregion



        //save and load ==========================================================
        public virtual Dictionary<string, object> SerializeActionLog(ActionLogType actionLogType)
        {
            Dictionary<string, object> Object = new Dictionary<string, object>();
            // BUILDING records the id and the product table id. The listed upgrade, repair,
            // cancel, sell, obstacle, rebuild and recharge types record only the id, and any other
            // type returns an empty dictionary.
            switch (actionLogType)
            {
                case ActionLogType.BUILDING:
                    Object.Add("BG_UID", id);
                    Object.Add("BG_PRODUCTTABLE_ID", bgProductTable.id);
                    break;
                case ActionLogType.BUILDING_UPGRADE:
                case ActionLogType.BUILDING_UPGRADE_IMMEDIATE:
                case ActionLogType.BUILDING_UPGRADE_CANCEL:
                case ActionLogType.BUILDING_UPGRADE_AND_FINISH:
                case ActionLogType.BUILDING_REPAIR:
                case ActionLogType.BUILDING_REPAIR_IMMEDIATE:
                case ActionLogType.BUILDING_REPAIR_CANCEL:
                case ActionLogType.BUILDING_CANCEL:
                case ActionLogType.BUILDING_SELL:
                case ActionLogType.BUILDING_OBSTACLE_REMOVE:
                case ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE:
                case ActionLogType.BUILDING_OBSTACLE_REMOVE_CANCEL:
                case ActionLogType.BUILDING_OBSTACLE_REMOVE_COMPLETE:
                case ActionLogType.BUILDING_REBUILD:
                case ActionLogType.BUILDING_REBUILD_IMMEDIATE:
                case ActionLogType.BUILDING_REBUILD_CANCEL:
                case ActionLogType.BUILDING_TRAP_RECHARGE:
                    Object.Add("BG_UID", id);
                    break;
            }
            return Object;
        }

        /// <summary>
        /// Writes the id under "UID". The product table key goes through
        /// OptimizationKeyTable.GetReplaceKey, so the saved key name is whatever that table maps it
        /// to. The overrides below start from base.Serialize() and add their entries to the
        /// dictionary it returns.
        /// </summary>
        public virtual Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> Object = new Dictionary<string, object>();
            Object.Add("UID", id);
            // With forcedLevelUpToOne, originalProductTableId is saved instead of the current
            // table's id.
            if (_forcedLevelUpToOne)
            {
                Object.Add(OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID"), _originalProductTableId);
            }
            else
            {
                Object.Add(OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID"), bgProductTable.id);
            }
            return Object;
        }

        //if object is dummy, (object. has one resource , not be buif building in dedicated building, can not save). return true else return false;
        public virtual bool isDummy()
        {
            return false;
        }
    }

    /// <summary>
    /// Obstacle kinds keep their removal state in a BgRemovableObject and forward each IBgRemovable
    /// member to it. Remove, CancelRemove and FinishRemoveNow then repeat the step on the component
    /// when it implements ICompBgRemovable. The helper is created in Init, so any member below that
    /// is used before Init throws NullReferenceException.
    /// </summary>
    public abstract class BgObstacle : BgTileObject, IBgRemovable
    {
        public CompBgObstacle compBgObstacle;
        private BgRemovableObject _bgRemovableObject;

        public BgObstacle() { }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            // A fresh helper is made on every Init call, so re-initialising drops the removal
            // state the previous helper held.
            _bgRemovableObject = new BgRemovableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            // Null when the component created by the base is not a CompBgObstacle, since the cast
            // uses as.
            compBgObstacle = this.compBgObject as CompBgObstacle;
        }

        #region interface IBgRemovable
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgRemovableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgRemovableObject.ResetGamePlayData();
        }

        public int reward { get { return _bgRemovableObject.reward; } }

        public RemoveRewardType rewardType { get { return _bgRemovableObject.rewardType; } }

        public bool isBeingRemove { get { return _bgRemovableObject.isBeingRemove; } }

        public bool isComplete { get { return _bgRemovableObject.isComplete; } }

        public long removeStartTime { get { return _bgRemovableObject.removeStartTime; } set { _bgRemovableObject.removeStartTime = value; } }

        public string remainingRemoveTimeString { get { return _bgRemovableObject.remainingRemoveTimeString; } }

        public long remainingRemoveTime { get { return _bgRemovableObject.remainingRemoveTime; } }

        public float progressRemove { get { return _bgRemovableObject.progressRemove; } }

        /// <summary>
        /// Starts removal in the helper first, then tells the component. A component that is
        /// missing or does not implement ICompBgRemovable is skipped without error.
        /// </summary>
        public void Remove()
        {
            _bgRemovableObject.Remove();
            if (compBgObject != null)
            {
                ICompBgRemovable compBgRemovable = compBgObject as ICompBgRemovable;
                if (compBgRemovable != null)
                {
                    compBgRemovable.Remove();
                }
            }
        }

        /// <summary>
        /// Unlike the other removal steps, completion is not forwarded to the component here.
        /// </summary>
        public void CompleteRemove(object sender)
        {
           _bgRemovableObject.CompleteRemove(sender);
        }

        public void CancelRemove()
        {
            _bgRemovableObject.CancelRemove();
            if (compBgObject != null)
            {
                ICompBgRemovable compBgRemovable = compBgObject as ICompBgRemovable;
                if (compBgRemovable != null)
                {
                    compBgRemovable.CancelRemove();
                }
            }
        }

        /// <summary>
        /// The helper's result is both returned and passed to the component's FinishRemoveNow, so
        /// the caller and the component see the same value.
        /// </summary>
        public int FinishRemoveNow()
        {
            int ret = _bgRemovableObject.FinishRemoveNow();
            if (compBgObject != null)
            {
                ICompBgRemovable compBgRemovable = compBgObject as ICompBgRemovable;
                if (compBgRemovable != null)
                {
                    compBgRemovable.FinishRemoveNow(ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Does nothing when no timer with the helper's timer id is registered.
        /// </summary>
        public void RemoveTimer()
        {
            if(TimerManager.instance.IsTimerExist(_bgRemovableObject.GetTimerID()))
            {
                TimerManager.instance.RemoveTimerItem(_bgRemovableObject.GetTimerID());
            }
        }
        #endregion

        #region save_and_load

        public override Dictionary<string, object> Serialize()
        {
            // The helper appends its removal fields to the same dictionary the base produced, so
            // its keys sit beside UID and the product table id.
            Dictionary<string, object> serializedObject = base.Serialize();
            _bgRemovableObject.Serialize(serializedObject);
            return serializedObject;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Base fields are read before the helper's, mirroring Serialize.
            base.Deserialize(bgObjectInfo);
            _bgRemovableObject.Deserialize(bgObjectInfo);
        }
        #endregion
    }

    /// <summary>
    /// Concrete kind registered for BgType.PHOTOSTUDIO with no game play state. ArrangeData only
    /// stores ownership, ResetGamePlayData and OnDoubleTouched do nothing, and saving adds nothing
    /// to the base fields.
    /// </summary>
    public sealed class BgPhotoStudio : BgExternalObject
    {
        public CompBgPhotoStudio compBgPhotoStudio;

        public BgPhotoStudio() { }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
        }

        /// <summary>
        /// The factory stored in the registry. It returns a bare instance, which Create then passes
        /// to Init.
        /// </summary>
        public static BgObject CreateBgObject()
        {
            return new BgPhotoStudio();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            // Filled after the base creates the GameObject and component, and null if that
            // component is not a CompBgPhotoStudio.
            compBgPhotoStudio = this.compBgObject as CompBgPhotoStudio;
        }

        //기본 인터페이스 처리.
        #region IBgTileExternalObject_implements
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
        }

        public override void ResetGamePlayData()
        {
        }

        #region IBgCompManager_imple
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Reuses a CompBgPhotoStudio already on bgGo and adds one only when none exists, so
            // repeated calls do not stack components.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgPhotoStudio>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgPhotoStudio>();

            return compBgObject;
        }
        #endregion

        public override void OnDoubleTouched()
        {
        }
        #endregion

        #region save_and_load

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serializedObject = base.Serialize();
            return serializedObject;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
        }
        #endregion

    }
}
