/*
 * Tracks troop upgrade research for a building with up to two slots, main and sub, each described
 * by a troop type and the server timestamp its research began (0 when idle). Writing a start time
 * runs the core logic: the setter works out the remaining time from the next-level upgrade time
 * and registers a server-time timer in build mode, or, if that time has already passed, levels the
 * troop up at once and clears the slot. Research spends the discounted costs and fills the main
 * slot first, then the sub slot once a second slot has been bought through AddResearchSlot. Timer
 * callbacks finish a slot by raising the level and updating troop visuals, while Serialize and
 * Deserialize save and restore the slot count and both slots.
 */
namespace Player.Bg {
    using RenriVo;
    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Base.Event;
    using RenriVo.Controller;
    using RenriVo.GUI;
    using RenriVo.Manager;
    using LocalizationSystem;
    using Player;
    using Player.Bg.Interface;
    using Player.Troop;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class BgResearchableTroopObject : IBgResearchable {
        /// <summary>
        /// Troop type in the main slot; it must be set before a start time is written, because the
        /// setter looks up the next-level table by it, and finishing by timer resets it to NONE.
        /// </summary>
        public TroopType mainResearchingItemType = TroopType.NONE;
        /// <summary>
        /// Level per troop type, raised by one each time a slot finishes; it is not created here,
        /// and the researched type needs a key, since ++ on a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<TroopType, int> levelList;
        /// <summary>
        /// Server timestamp at which main research began; 0 marks the slot as idle throughout this
        /// class.
        /// </summary>
        private long _mainResearchTime = 0L;
        private BgObject _bgObject = null;
        public TroopType subResearchingItemType = TroopType.NONE;
        private long _subResearchTime = 0L;
        public TroopData troopData = null;

        private bool _isResearchable = true;
        public ResearchType researchType = ResearchType.NONE;
        /// <summary>
        /// Count of unlocked research slots, starting at 1; the sub slot can only be used once it
        /// exceeds 1.
        /// </summary>
        private int _researchSlot = 0x1;

        /// <summary>
        /// Caches the player's troop data, so the BgObject must already carry its bgData and
        /// playerData.
        /// </summary>
        public BgResearchableTroopObject(BgObject bgObject) {
            this._bgObject = bgObject;
            this.troopData = this._bgObject.bgData.playerData.troopData;
        }

        /// <summary>
        /// True while at least one slot's research is still running; the two start-time setters
        /// keep it up to date.
        /// </summary>
        public bool isResearching { get; set; }

        public bool isResearchable {
            get {
                return this._isResearchable;
            }
            set {
                this._isResearchable = value;
            }
        }

        public string GetResearchingItemImage(TroopType troopType) {
            // Thumbnail of the troop's current level, taken from its resource table.
            string thumnailName = this.troopData.GetCurrentLevelTroopProductTable(troopType).troopResourceTable.thumnailName;
            return thumnailName;
        }

        public void ArrangeData() {
        }

        public void ResetGamePlayData() {
        }

        public int researchSlot {
            get {
                return this._researchSlot;
            }
            set {
                this._researchSlot = value;
            }
        }

        public string remainingResearchTimeString {
            get {
                // Shows the slot that finishes first. Example: main has 120 left and sub 300, so
                // main's time is formatted; with the sub slot idle, main is used whenever it is
                // active.
                if ((this.mainResearchTime != 0L) && ((this.subRemainingResearchTime == 0L) || (this.mainRemainingResearchTime < this.subRemainingResearchTime))) {
                    long remainingTime = TimerManager.instance.GetRemainingTime(this.GetMainTimerID());
                    if (remainingTime > 0L) {
                        return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                    }
                }
                if ((this.subResearchTime != 0L) && ((this.mainRemainingResearchTime == 0L) || (this.mainRemainingResearchTime > this.subRemainingResearchTime))) {
                    long remainingTime = TimerManager.instance.GetRemainingTime(this.GetSubTimerID());
                    if (remainingTime > 0L) {
                        return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
                    }
                }
                // Fallback text when neither branch above finds a running timer with time left.
                return "0s";
            }
        }

        public float progressResearch {
            get {
                // Picks the slot the same way as remainingResearchTimeString and returns the
                // fraction done. Example: upgradeTime 600 with 150 remaining gives (600 - 150) /
                // 600 = 0.75; the float cast keeps the division from truncating to 0.
                if ((this.mainResearchTime != 0L) && ((this.subRemainingResearchTime == 0L) || (this.mainRemainingResearchTime < this.subRemainingResearchTime))) {
                    long remainingTime = TimerManager.instance.GetRemainingTime(this.GetMainTimerID());
                    long upgradeTime = this.troopData.GetNextUpgradeTroopProductTable(this.mainResearchingItemType).upgradeTime;
                    return ((upgradeTime - remainingTime) / ((float) upgradeTime));
                }
                if ((this.subResearchTime != 0L) && ((this.mainRemainingResearchTime == 0L) || (this.mainRemainingResearchTime > this.subRemainingResearchTime))) {
                    long remainingTime = TimerManager.instance.GetRemainingTime(this.GetSubTimerID());
                    long upgradeTime = this.troopData.GetNextUpgradeTroopProductTable(this.subResearchingItemType).upgradeTime;
                    return ((upgradeTime - remainingTime) / ((float) upgradeTime));
                }
                return 0f;
            }
        }

        public long mainResearchTime {
            get {
                return this._mainResearchTime;
            }
            set {
                this._mainResearchTime = value;
                // Clearing the start time removes the slot's timer; the building stays busy while
                // the sub slot still runs.
                if (value == 0L) {
                    if (TimerManager.instance.IsTimerExist(this.GetMainTimerID())) {
                        TimerManager.instance.RemoveTimerItem(this.GetMainTimerID());
                    }
                    if (this.subResearchTime == 0L) {
                        this.isResearching = false;
                    }
                } else {
                    // Elapsed time since the stored start, measured against server time, so this
                    // works both for a fresh start and for a start restored from save.
                    long duration = JWWW.instance.serverTimestamp.GetDuration(this._mainResearchTime);
                    TroopProductTable table = this.troopData.GetNextUpgradeTroopProductTable(this.mainResearchingItemType);
                    // Remaining time is the upgrade time minus the time elapsed since the start.
                    // For example, 600 minus 650 elapsed gives -50, which means the research is
                    // finished. When there is no next-level table, the remaining time is treated
                    // as 0 and the slot is cleared without a level-up.
                    long remainingTime = (table != null) ? (table.upgradeTime - duration) : 0L;
                    this.isResearching = (remainingTime > 0L) ? true : false;
                    if (this.isResearching) {
                        // Timers are only registered in build mode and never twice for one slot;
                        // outside build mode mainRemainingResearchTime reports 0 even while a
                        // start time is set.
                        if ((Main.instance.gameMode == Main.GameModeType.BUILD) && !TimerManager.instance.IsTimerExist(this.GetMainTimerID())) {
                            TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, this.GetMainTimerID(), new TimerManager.InvokeDelegate(this.ResearchMainSlotCompleteCallback), Player.ResearchType.TROOP, remainingTime);
                        }
                    } else {
                        // Already finished: the field is cleared directly rather than through the
                        // setter, so no timer lookup runs, and the level is raised here instead of
                        // in FinishMainSlotResearch. The troop type is left as it was.
                        this._mainResearchTime = 0L;
                        this.isResearching = (this.subResearchTime != 0L);
                        if (table != null) {
                            this.levelList[this.mainResearchingItemType]++;
                        }
                    }
                }
            }
        }

        public long mainRemainingResearchTime {
            get {
                // Returns 0 when the slot is idle or has no registered timer.
                if ((this.mainResearchTime != 0L) && TimerManager.instance.IsTimerExist(this.GetMainTimerID())) {
                    return TimerManager.instance.GetRemainingTime(this.GetMainTimerID());
                }
                return 0L;
            }
        }

        public long subResearchTime {
            get {
                return this._subResearchTime;
            }
            set {
                // Mirrors mainResearchTime for the sub slot, with its own timer ID and callback.
                this._subResearchTime = value;
                if (value == 0L) {
                    if (TimerManager.instance.IsTimerExist(this.GetSubTimerID())) {
                        TimerManager.instance.RemoveTimerItem(this.GetSubTimerID());
                    }
                    if (this.mainResearchTime == 0L) {
                        this.isResearching = false;
                    }
                } else {
                    long duration = JWWW.instance.serverTimestamp.GetDuration(this._subResearchTime);
                    TroopProductTable table = this.troopData.GetNextUpgradeTroopProductTable(this.subResearchingItemType);
                    long remainingTime = (table != null) ? (table.upgradeTime - duration) : 0L;
                    this.isResearching = (remainingTime > 0L) ? true : false;
                    if (this.isResearching) {
                        if ((Main.instance.gameMode == Main.GameModeType.BUILD) && !TimerManager.instance.IsTimerExist(this.GetSubTimerID())) {
                            TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, this.GetSubTimerID(), new TimerManager.InvokeDelegate(this.ResearchSubSlotCompleteCallback), Player.ResearchType.TROOP, remainingTime);
                        }
                    } else {
                        this._subResearchTime = 0L;
                        this.isResearching = (this.mainResearchTime != 0L);
                        if (table != null) {
                            this.levelList[this.subResearchingItemType]++;
                        }
                    }
                }
            }
        }

        public long subRemainingResearchTime {
            get {
                if ((this.subResearchTime != 0L) && TimerManager.instance.IsTimerExist(this.GetSubTimerID())) {
                    return TimerManager.instance.GetRemainingTime(this.GetSubTimerID());
                }
                return 0L;
            }
        }

        public long remainingResearchTimeMin {
            get {
                // Smallest positive remaining time of the two slots. Example: main 0 and sub 40
                // gives 40; main 90 and sub 40 gives 40; both 0 gives 0.
                if ((this.mainRemainingResearchTime > 0L) && (this.subRemainingResearchTime > 0L)) {
                    if (this.mainRemainingResearchTime < this.subRemainingResearchTime) {
                        return this.mainRemainingResearchTime;
                    }
                    return this.subRemainingResearchTime;
                }
                if (this.mainRemainingResearchTime > 0L) {
                    return this.mainRemainingResearchTime;
                }
                if (this.subRemainingResearchTime > 0L) {
                    return this.subRemainingResearchTime;
                }
                return 0L;
            }
        }

        public bool Research(ResearchType researchType) {
            TroopProductTable table;
            int rate = 0;
            string eventId = null;
            // Discount rate and event ID of an active troop-upgrade discount event; the ID is
            // passed along with the start log.
            EventManager.appliedEventInfo info = EventManager.instance.GetAppliedEvent(global::RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_TROOPUPGRADE, false, null, 1);
            rate = info.rate;
            eventId = info.eventId;
            // The caller sets mainResearchingItemType or subResearchingItemType before calling,
            // because assigning the start time immediately reads that type's next-level table and
            // schedules its timer.
            if (this.mainResearchTime == 0L) {
                this.mainResearchTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                table = this.troopData.GetNextUpgradeTroopProductTable(this.mainResearchingItemType);
                if (table != null) {
                    NetworkManager.instance.RequestActionLogTroopResearchStart(this.mainResearchingItemType, eventId);
                }
            } else {
                // The sub slot needs a purchased second slot and must be idle; otherwise nothing
                // starts and false is returned.
                if ((this.researchSlot <= 1) || (this.subResearchTime != 0L)) {
                    return false;
                }
                this.subResearchTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                table = this.troopData.GetNextUpgradeTroopProductTable(this.subResearchingItemType);
                if (table != null) {
                    NetworkManager.instance.RequestActionLogTroopResearchStart(this.subResearchingItemType, eventId);
                }
            }
            if (table != null) {
                // Both costs are spent after the discount is applied. If there is no next level,
                // nothing is spent or logged, and the setter has already cleared the slot.
                Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(EventManager.instance.CalcDiscountedValue(table.upgradeNectar, rate));
                Main.instance.myPlayerDataManager.playerData.bgData.SpendAether(EventManager.instance.CalcDiscountedValue(table.upgradeAether, rate));
            } else {
                // The maximum-level message is shown for five seconds and the call reports
                // failure.
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum), 5f);
                return false;
            }
            return true;
        }

        public void StopResearch(int delayTime) {
            // Removing the timer before shifting the start time matters: the setter only adds a
            // timer when none exists, so it then registers a fresh one with the longer remaining
            // time. Example: start 1000 and delay 30 give start 1030, so 30 more units remain.
            if (this.isResearching) {
                if (TimerManager.instance.IsTimerExist(this.GetMainTimerID())) {
                    TimerManager.instance.RemoveTimerItem(this.GetMainTimerID());
                    this.mainResearchTime += delayTime;
                }
                if (TimerManager.instance.IsTimerExist(this.GetSubTimerID())) {
                    TimerManager.instance.RemoveTimerItem(this.GetSubTimerID());
                    this.subResearchTime += delayTime;
                }
            }
        }

        /// <summary>
        /// Same shift as StopResearch, without the isResearching check and with a long offset; a
        /// negative value moves the finish earlier and, if it is then already past, the setter
        /// levels up at once.
        /// </summary>
        public void RestartResearch(long adjustingTime) {
            if (TimerManager.instance.IsTimerExist(this.GetMainTimerID())) {
                TimerManager.instance.RemoveTimerItem(this.GetMainTimerID());
                this.mainResearchTime += adjustingTime;
            }
            if (TimerManager.instance.IsTimerExist(this.GetSubTimerID())) {
                TimerManager.instance.RemoveTimerItem(this.GetSubTimerID());
                this.subResearchTime += adjustingTime;
            }
        }

        public void ResearchMainSlotCompleteCallback(object sender) {
            // The sender is unboxed as int and converted to ResearchType; timers for this class
            // are added with ResearchType.TROOP as their argument.
            this.FinishMainSlotResearch((ResearchType) ((int) sender));
        }

        public void ResearchSubSlotCompleteCallback(object sender) {
            this.FinishSubSlotResearch((ResearchType) ((int) sender));
        }

        public void FinishMainSlotResearch(ResearchType researchType) {
            // Order matters: the level and slot are cleared first, then troop objects of the
            // finished type get the current-level resource table, and the type is reset to NONE
            // last because every step before it reads it.
            this.levelList[this.mainResearchingItemType]++;
            this.mainResearchTime = 0L;
            TimerManager.instance.RemoveTimerItem(this.GetMainTimerID());
            this.troopData.CheckResearchable();
            TroopProductTable table = this.troopData.GetCurrentLevelTroopProductTable(this.mainResearchingItemType);
            List<TroopObject> list = this.troopData.GetTroopObjectsByTroopType(this.mainResearchingItemType);
            if (list != null) {
                foreach (TroopObject troopObject in list) {
                    troopObject.ChangeTroopResource(table.troopResourceTable);
                }
            }
            this.mainResearchingItemType = TroopType.NONE;
        }

        public void FinishSubSlotResearch(ResearchType researchType) {
            // Same steps as FinishMainSlotResearch, applied to the sub slot.
            this.levelList[this.subResearchingItemType]++;
            this.subResearchTime = 0L;
            TimerManager.instance.RemoveTimerItem(this.GetSubTimerID());
            this.troopData.CheckResearchable();
            TroopProductTable table = this.troopData.GetCurrentLevelTroopProductTable(this.subResearchingItemType);
            List<TroopObject> list = this.troopData.GetTroopObjectsByTroopType(this.subResearchingItemType);
            if (list != null) {
                foreach (TroopObject troopObject in list) {
                    troopObject.ChangeTroopResource(table.troopResourceTable);
                }
            }
            this.subResearchingItemType = TroopType.NONE;
        }

        public void AddResearchSlot(CallbackBgObjectDelegate callback, BgObject callbackBgObject) {
            // Nothing changes when the slot cap is reached or the gem payment fails; tracking,
            // logging, the new slot and the callback follow only a successful payment.
            if (this.researchSlot >= ConfigDataTable.instance.laboratorySlotCount) {
                return;
            }
            if (!Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.laboratorySlotPrice)) {
                return;
            }
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.ADD_RESEARCH_SLOT, ConfigDataTable.instance.laboratorySlotPrice, null);
            NetworkManager.instance.RequestActionLogTroopResearchSlotAdd();
            this.researchSlot++;
            if (callback != null) {
                callback(callbackBgObject);
            }
        }

        /// <summary>
        /// Fixed IDs, one per slot, under which TimerManager keeps the running timers; the setters
        /// check them to avoid duplicate timers.
        /// </summary>
        public string GetMainTimerID() {
            return "LaboratoryMain_TroopResearch";
        }

        public string GetSubTimerID() {
            return "LaboratorySub_TroopResearch";
        }

        public Dictionary<string, object> Serialize() {
            // Shape: SLOT holds the slot count, and LIST maps key 1 (main) and key 2 (sub) to TYPE
            // and START_TS, both null for an idle slot.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("SLOT", this.researchSlot);
            Dictionary<string, object> serializingValue = new Dictionary<string, object>();
            Dictionary<string, object> mainSlotValue = new Dictionary<string, object>();
            if (this.mainResearchTime != 0L) {
                mainSlotValue.Add("TYPE", this.mainResearchingItemType.ToString());
                mainSlotValue.Add("START_TS", this.mainResearchTime);
            } else {
                mainSlotValue.Add("TYPE", null);
                mainSlotValue.Add("START_TS", null);
            }
            serializingValue.Add("1", mainSlotValue);
            Dictionary<string, object> subSlotValue = new Dictionary<string, object>();
            if (this.subResearchTime != 0L) {
                subSlotValue.Add("TYPE", this.subResearchingItemType.ToString());
                subSlotValue.Add("START_TS", this.subResearchTime);
            } else {
                subSlotValue.Add("TYPE", null);
                subSlotValue.Add("START_TS", null);
            }
            serializingValue.Add("2", subSlotValue);
            dictionary.Add("LIST", serializingValue);
            return dictionary;
        }

        public void Deserialize(Dictionary<string, object> bgObjectInfo) {
            // A missing SLOT defaults to one slot.
            if (bgObjectInfo.ContainsKey("SLOT")) {
                this.researchSlot = bgObjectInfo.GetInt("SLOT");
            } else {
                this.researchSlot = 1;
            }
            // Without LIST both slots keep their current values.
            if (bgObjectInfo.ContainsKey("LIST")) {
                Dictionary<string, object> dictionary = bgObjectInfo["LIST"] as Dictionary<string, object>;
                string troopTypeText;
                if (dictionary.ContainsKey("1")) {
                    Dictionary<string, object> mainSlotValue = dictionary["1"] as Dictionary<string, object>;
                    troopTypeText = mainSlotValue.GetString("TYPE");
                    if (!string.IsNullOrEmpty(troopTypeText)) {
                        // The type is set before the start time because the setter needs it; a
                        // start that finished while away levels up here. An entry with an empty
                        // TYPE leaves the slot as it was, and an unknown name makes Enum.Parse
                        // throw.
                        this.mainResearchingItemType = (TroopType) Enum.Parse(typeof(TroopType), troopTypeText);
                        this.mainResearchTime = mainSlotValue.GetLong("START_TS");
                    }
                } else {
                    this.mainResearchTime = 0L;
                    this.mainResearchingItemType = TroopType.NONE;
                }
                if (dictionary.ContainsKey("2")) {
                    Dictionary<string, object> subSlotValue = dictionary["2"] as Dictionary<string, object>;
                    troopTypeText = subSlotValue.GetString("TYPE");
                    if (!string.IsNullOrEmpty(troopTypeText)) {
                        this.subResearchingItemType = (TroopType) Enum.Parse(typeof(TroopType), troopTypeText);
                        this.subResearchTime = subSlotValue.GetLong("START_TS");
                    }
                } else {
                    this.subResearchTime = 0L;
                    this.subResearchingItemType = TroopType.NONE;
                }
            }
        }
    }
}
