/*
 * Tracks the repair of one background object: when it started, whether it is still running, and
 * whether it is done. Setting repairStartTime drives the whole flow. Zero removes the object's
 * timer. A nonzero value compares elapsed server time with the target table's upgradeTime, and
 * then either registers a TimerManager timer that ends in FinishRepairNow or completes the repair
 * on the spot. Repair charges one currency and adds the object back to its type count, while
 * CancelRepair refunds half and removes it again. Deserialize restores isRepaired before the start
 * time, so the setter re-evaluates a saved repair against current server time.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using Player.Bg.Interface;
using System.Collections.Generic;
namespace Player.Bg
{
    public class BgRepairableObject : IBgRepairable
    {
        //OptimizationKey 변환 기능이 추가된 모든 클래스의 해당 맴버들에 대해서는 _ 붙은 키 사용과 사용하지 않은 키 사용은 모두 상용한 것으로 처리됨.
        //게임 첫 실행 시 optimizationKeyTable의 초기화 이후 첫 해당 함수 실행에서는 역직렬화가 되지 않으므로 
        //첫 실행 이후의 저장에서는 _ 가 붙은 키를 사용하여 다음 부터는 변환 기능을 사용하게 됨.
        private BgObject _bgObject;
        /// <summary>
        /// The owning BgObject cast to IBgRepairable, or null when the owner does not implement it.
        /// Zero-time repairs and timer completion call FinishRepairNow through this reference
        /// rather than on this instance.
        /// </summary>
        private IBgRepairable _bgRepairable;
        /// <summary>
        /// Server timestamp when the repair began; 0 means no repair is running.
        /// </summary>
        private long _repairStartTime;

        public BgRepairableObject(BgObject bgObject)
        {
            this._bgObject = bgObject;
            this._bgRepairable = bgObject as IBgRepairable;
            // The repair target is the upgrade table that follows the object's current table. It
            // is computed once here and set to null after the repair completes.
            this.nextRepairableBgProductTable = _bgObject.bgData.GetNextUpgradeBgProductTable(_bgObject.bgProductTable);
        }

        public void ArrangeData()
        {
            // An object that is neither under repair nor repaired is taken out of its type count.
            // Repair adds it back with IncreaseBgTypeCount, and CancelRepair removes it again.
            if (!this.isBeingRepaired && !this.isRepaired)
            {
                this._bgObject.bgData.DecreaseBgTypeCount(this._bgObject);
            }
        }

        public void ResetGamePlayData()
        {

        }

        public BgProductTable nextRepairableBgProductTable { get; private set; }

        public bool repairable
        {
            get
            {
               // Repair is possible only while bgData refuses to create another object of this
               // type.
               return !_bgObject.bgData.CanCreateBgObject(_bgObject.bgType);
            }
        }

        public bool isRepaired { get; set; }

        public bool isBeingRepaired { get; private set; }

        public long repairStartTime
        {
            get
            {
                return this._repairStartTime;
            }
            set
            {
                this._repairStartTime = value;

                // Zero ends any running repair: the timer is removed if present and the
                // in-progress flag is cleared, but isRepaired is left as it is.
                if (value == 0)
                {
                    if (TimerManager.instance.IsTimerExist(this.GetTimerID()))
                    {
                        TimerManager.instance.RemoveTimerItem(this.GetTimerID());
                    }

                    this.isBeingRepaired = false;
                }
                else
                {
                    // Elapsed server time is compared with the target duration. For example, with
                    // upgradeTime 600 and a start 250 units ago, 250 < 600, so the repair is
                    // running and a timer for the remaining 350 is added below.
                    this.isBeingRepaired = (JWWW.instance.serverTimestamp.GetDuration(this.repairStartTime) < this.nextRepairableBgProductTable.upgradeTime);

                    if (this.isBeingRepaired)
                    {
                        // Only BUILD and GUILD modes get a timer and a busy builder; other modes
                        // only set the flag.
                        if(Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.GUILD)
                        {
                            // The existence check prevents a second timer when the setter runs
                            // again for a repair that is already tracked, for example Deserialize
                            // after Repair.
                            if (!TimerManager.instance.IsTimerExist(this.GetTimerID()))
                            {
                                long duration = JWWW.instance.serverTimestamp.GetDuration(this.repairStartTime);
                                long remainingTime = this.nextRepairableBgProductTable.upgradeTime - duration;

                                if (remainingTime > 0)
                                {
                                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetTimerID(), this.RepairCompleteCallback, this, remainingTime);
                                    // The builder marked busy here is released by FreeBuilder in
                                    // FinishRepairNow or CancelRepair.
                                    this._bgObject.bgData.WorkBuilder(this._bgObject, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The duration has already passed, for example when loading after time
                        // away. Assigning zero re-enters the setter's zero branch to drop the
                        // timer, and then the table advances and experience is granted without the
                        // game-object rebuild that FinishRepairNow does.
                        this.isRepaired = true;
                        this.repairStartTime = 0;

                        BgProductTable bgProductTable = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);

                        if (bgProductTable != null)
                        {
                            this._bgObject.bgProductTable = bgProductTable;
                            this._bgObject.bgData.playerData.basicData.AddPlayerExp(bgProductTable.gainExp);
                            Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
                            this.nextRepairableBgProductTable = null;

                            IBgUpgradable bgUpgradable = this._bgObject as IBgUpgradable;

                            if (bgUpgradable != null)
                            {
                                // The next upgrade is recomputed from the newly installed table.
                                bgUpgradable.nextLevelBgProductTable
                                    = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);
                            }
                        }
                    }
                }
            }
        }

        public string remainingRepairTimeString
        {
            get
            {
                // Returns "0s" when no repair is running, no timer exists, or the timer has no
                // time left.
                if (this._repairStartTime != 0 && TimerManager.instance.IsTimerExist(GetTimerID()))
                {
                    long remainingTime = TimerManager.instance.GetRemainingTime(GetTimerID());

                    if (remainingTime > 0)
                    {
                        return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                    }
                }

                return "0s";
            }
        }

        public long remainingRepairTime
        {
            get
            {
                if (this._repairStartTime != 0 && TimerManager.instance.IsTimerExist(GetTimerID()))
                {
                    return TimerManager.instance.GetRemainingTime(GetTimerID());
                }

                // -1 separates "no running timer" from a timer at zero.
                return -1;
            }
        }

        public float progressRepair
        {
            get
            {
                if (this._repairStartTime != 0 && TimerManager.instance.IsTimerExist(GetTimerID()))
                {
                    long remainingTime = TimerManager.instance.GetRemainingTime(GetTimerID());
                    long upgradTime = this.nextRepairableBgProductTable.upgradeTime;
                    // This is the elapsed fraction of the repair. For example, upgradeTime 600
                    // with 150 remaining gives 450 / 600 = 0.75.
                    return (float)((upgradTime - remainingTime) / (float)upgradTime);
                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Acts only when no repair has started and the object is not yet repaired; in every other
        /// case it changes nothing. The method returns true on every path.
        /// </summary>
        public bool Repair(long startTime = 0)
        {
            if (repairStartTime == 0 && !isRepaired)                                                      //최초 수리 시작일자 = 0
            {

                BgProductTable currentBgProductTable = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);



                // A zero-duration target finishes at once through the owner. Otherwise startTime 0
                // means "now", and a supplied startTime goes through the setter, which may
                // complete the repair immediately if its time has already passed.
                if (currentBgProductTable != null && currentBgProductTable.upgradeTime == 0)
                {
                    this._bgRepairable.FinishRepairNow();
                }
                else if (startTime == 0)
                {
                    this.repairStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                }
                else
                {
                    this.repairStartTime = startTime;
                }
                // Only one currency is charged, checked in the order nectar, gold, star.
                if(currentBgProductTable.priceNectar > 0)
                {
                    _bgObject.bgData.SpendNectar(currentBgProductTable.priceNectar);
                }
                else if(currentBgProductTable.priceGold > 0)
                {
                    _bgObject.bgData.SpendGold(currentBgProductTable.priceGold);
                }
                else if(currentBgProductTable.priceStar > 0)
                {
                    _bgObject.bgData.playerData.guildData.UseGuildStar(currentBgProductTable.priceStar);
                }

                // Adds the object back to the type count that ArrangeData decreased.
                _bgObject.bgData.IncreaseBgTypeCount(_bgObject);
            }

            return true;
        }

        public void CancelRepair()
        {
            this.isBeingRepaired = false;
            // Assigning zero through the setter removes the running timer.
            this.repairStartTime = 0;

            BgProductTable currentBgProductTable = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);

            if (currentBgProductTable == null)
            {
                return;
            }

            // A builder is freed only for timed repairs, because the setter marks a builder busy
            // only when it adds a timer.
            if (currentBgProductTable.upgradeTime > 0)
            {
                this._bgObject.bgData.FreeBuilder(this._bgObject, false);
            }

            // The refund is read from the repair target table, the one Repair charged.

            int price;
            // The refund is half the price, using integer division: priceGold 125 refunds 62. The
            // currencies are checked in the order gold, nectar, star.
            if (currentBgProductTable.priceGold > 0)
            {
                Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(currentBgProductTable.priceGold / 2, out price);
            }
            else if (currentBgProductTable.priceNectar > 0)
            {
                Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(currentBgProductTable.priceNectar / 2, out price);
            }
            else if(currentBgProductTable.priceStar > 0)
            {
                Main.instance.myPlayerDataManager.playerData.guildData.AddGuildStar(currentBgProductTable.priceStar / 2);
            }
            else
            {

            }

            // Undoes the count increase made by Repair.
            _bgObject.bgData.DecreaseBgTypeCount(_bgObject);
        }

        /// <summary>
        /// Reached directly, from the timer callback, or from Repair when the target has zero
        /// upgradeTime.
        /// </summary>
        public void FinishRepairNow()
        {
            if(Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
            }
            // If the object is selected for moving, popups and windows are closed and move mode
            // ends before its game object is destroyed below.
            if(Main.instance.buildController.selectedMoveBgObject == _bgObject)
            {
                if(PopupManager.instance.IsPopupActive())
                {
                    PopupManager.instance.Clear();
                }
                if(WindowManager.instance.IsWindowActive())
                {
                    WindowManager.instance.PopAllWindow();
                }
                
                Main.instance.buildController.QuitSelectMoveMode();
            }
            this.isRepaired = true;
            // Assigning zero through the setter removes any pending timer.
            this.repairStartTime = 0;

            if(_bgObject is BgCloudAltar) 
            {
                Main.instance.quarterMapSubController.activeCloudGo = false;
                (_bgObject as BgCloudAltar).compBgCloudAltar.activeCloudAltarEffect = true;
            }
            BgProductTable currentBgProductTable = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);

            if (currentBgProductTable != null)
            {
                // The game object is destroyed before the table swap and recreated after
                // ArrangeData, so its visuals match the repaired table.
                this._bgObject.DestroyBgGo();

                this._bgObject.bgProductTable = currentBgProductTable;

                // Experience, achievements, troop capacity and the troop queue are updated only in
                // BUILD mode.
                if (Main.instance.gameMode == Main.GameModeType.BUILD)
                {
                    this._bgObject.bgData.playerData.basicData.AddPlayerExp(currentBgProductTable.gainExp);
                    Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
                    this._bgObject.bgData.UpdateTotalTroopCapacity();
                    Main.instance.myPlayerDataManager.playerData.bgData.RefreshTroopQueue(false, true);
                }

                this.nextRepairableBgProductTable = null;

                IBgUpgradable bgUpgradable = this._bgObject as IBgUpgradable;

                if (bgUpgradable != null)
                {
                    bgUpgradable.nextLevelBgProductTable
                        = this._bgObject.bgData.GetNextUpgradeBgProductTable(this._bgObject.bgProductTable);
                }

                this._bgObject.ArrangeData(this._bgObject.isMine);
                this._bgObject.CreateBgObjectGo();
            }

            // This tests the table that is now current, which is the repaired one whenever a swap
            // happened above.
            if (this._bgObject.bgProductTable.upgradeTime > 0)
            {                

                this._bgObject.bgData.FreeBuilder(this._bgObject, false);
            }
        }

        private void RepairCompleteCallback(object arg)
        {
            _bgRepairable.FinishRepairNow();
        }

        private string GetTimerID()
        {
            // The timer ID includes the object id, so repairs on different objects keep separate
            // timers.
            return "repair" + this._bgObject.id;
        }

        public void Serialize(Dictionary<string, object> bgObjectInfo)
        {
            // The start time is written only while a repair is running; the repaired flag is
            // written every time.
            if (this.repairStartTime != 0)
            {
                bgObjectInfo.Add("REPAIR_START_TIME", this.repairStartTime);
            }
            bgObjectInfo.Add(OptimizationKeyTable.instance.GetReplaceKey("IS_REPAIRED"), this.isRepaired);
        }

        public void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // isRepaired is restored first. The start time then goes through the setter, which may
            // restart the timer or complete the repair if its time has passed.
            if (bgObjectInfo.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("IS_REPAIRED")))
            {
                this.isRepaired = bgObjectInfo.GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_REPAIRED"));
            }

           

            if (bgObjectInfo.ContainsKey("REPAIR_START_TIME"))
            {
                this.repairStartTime = bgObjectInfo.GetLong("REPAIR_START_TIME");
            }
        }
    }
}
