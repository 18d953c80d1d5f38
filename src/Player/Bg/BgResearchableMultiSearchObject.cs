/*
 * Runs multi-search research in a main slot and an optional sub slot, each holding an item type
 * and a start server timestamp. Assigning mainResearchTime or subResearchTime does the work. Zero
 * removes that slot's timer. A nonzero value compares elapsed time with the next table's
 * upgradeTime and either adds a TimerManager timer in BUILD mode or, if the time has already
 * passed, raises that type's level in levelList. Research picks a free slot, stamps it with the
 * current time and spends discounted nectar and aether, and the timer callbacks finish each slot.
 * The item type must be set before the timestamp, because the setters look up the table by type.
 */
using System.Collections.Generic;
using System;
using Player;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using Player.Bg.Interface;
using RenriVo.Base.Event;
using LocalizationSystem;

namespace Player.Bg
{
	public class BgResearchableMultiSearchObject : IBgResearchable
	{
		private BgObject _bgObject;

		/// <summary>
		/// Taken from the owner's player data; it supplies the upgrade tables and
		/// CheckResearchable.
		/// </summary>
		public ResearchData researchData;

		/// <summary>
		/// Level counter per item type, incremented on completion. It must already hold the type's
		/// key, since ++ reads the indexer first and a missing key throws KeyNotFoundException.
		/// </summary>
		public Dictionary<MultiSearchResearchType, int> levelList;

        [NonSerialized]
		public MultiSearchResearchType mainResearchingItemType = MultiSearchResearchType.NONE; // 실제 연구 중인 품목

        [NonSerialized]
		public MultiSearchResearchType subResearchingItemType = MultiSearchResearchType.NONE; // 실제 연구 중인 품목

		private bool _isResearchable = true;
		public ResearchType researchType = ResearchType.NONE;

		/// <summary>
		/// Start timestamps for the two slots; 0 means the slot is idle.
		/// </summary>
		private long _mainResearchTime;
		private long _subResearchTime;

		/// <summary>
		/// Number of unlocked slots, starting at 1. The sub slot is used only when this is above 1.
		/// </summary>
		private int _researchSlot = 1;

		public BgResearchableMultiSearchObject(BgObject bgObject)
		{
			this._bgObject = bgObject;
            researchData = _bgObject.bgData.playerData.researchData;
		}

		public bool isResearching { get; set; }

		public string GetResearchingItemImage(MultiSearchResearchType multiSearchResearchType)
		{
			// The thumbnail comes from the type's current-level table, not the level being
			// researched.
			BgMultiSearchTable currentBgMultiSearchTable = this.researchData.GetCurrentLevelMultiSearchTable(multiSearchResearchType);
			string thumbnailName = currentBgMultiSearchTable.thumbnailName;

			return thumbnailName;
		}

		public bool isResearchable
		{
			get
			{
				return this._isResearchable;
			}
			set
			{
				this._isResearchable = value;
			}
		}

		public void ArrangeData()
		{

		}

		public void ResetGamePlayData()
		{

		}

		public int researchSlot
		{
			get
			{
				return this._researchSlot;
			}
			set
			{
				this._researchSlot = value;
			}
		}

		public string remainingResearchTimeString
		{
			get
			{
				if (this._mainResearchTime != 0)
				{
					// Shows whichever slot finishes sooner. For example, with main at 120 and sub
					// at 300, the main timer is shown; the sub branch below covers the opposite
					// case.
					if(this.subRemainingResearchTime ==0 || this.mainRemainingResearchTime<this.subRemainingResearchTime)
                    {
						long remainingTime = TimerManager.instance.GetRemainingTime(GetMainTimerID());

						if (remainingTime > 0)
						{
							return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
						}
					}
				}

				if (this._subResearchTime != 0)
				{
					if(this.mainRemainingResearchTime == 0 || mainRemainingResearchTime > subRemainingResearchTime)
                    {
						long remainingTime = TimerManager.instance.GetRemainingTime(GetSubTimerID());

						if (remainingTime > 0)
						{
							return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
						}
					}
				}

				return "0s";
			}
		}

		public float progressResearch
		{
			get
			{
				if (this._mainResearchTime != 0)
				{
					if (this.subRemainingResearchTime == 0 || mainRemainingResearchTime < subRemainingResearchTime)
					{
						long remainingTime = TimerManager.instance.GetRemainingTime(GetMainTimerID());
						long upgradTime = this.researchData.GetNextUpgradeMultiSearchTable(this.mainResearchingItemType).upgradeTime;

						// Fraction of the main slot that is done. For example, upgradeTime 1000
						// with 250 remaining gives 0.75.
						return (float)(upgradTime - remainingTime) / (float)upgradTime;
					}
				}
				if (this._subResearchTime != 0)
				{
					if (this.mainRemainingResearchTime == 0 || mainRemainingResearchTime > subRemainingResearchTime)
					{
						long remainingTime = TimerManager.instance.GetRemainingTime(GetSubTimerID());
						long upgradTime = this.researchData.GetNextUpgradeMultiSearchTable(this.subResearchingItemType).upgradeTime;

						return (float)(upgradTime - remainingTime) / (float)upgradTime;
					}
				}

				return 0.0f;
			}
		}

		public long mainResearchTime
		{
			get
			{
				return this._mainResearchTime;
			}
			set
			{
				// The value is stored before branching, so other getters already see it during the
				// branch.
				this._mainResearchTime = value;

				if (value == 0)
				{
					if (TimerManager.instance.IsTimerExist(this.GetMainTimerID()))
					{
						TimerManager.instance.RemoveTimerItem(this.GetMainTimerID());
					}
					// isResearching is shared by both slots, so it is cleared only when the other
					// slot is idle too.
					if(subResearchTime == 0)
                    {
						isResearching = false;
					}
				}
				else
				{
					// The table is found by mainResearchingItemType. A null table, meaning no
					// further level, leaves remainingTime at 0, which is treated as finished.
					long duration = JWWW.instance.serverTimestamp.GetDuration(this._mainResearchTime);
					long remainingTime = 0;

					BgMultiSearchTable table = this.researchData.GetNextUpgradeMultiSearchTable(this.mainResearchingItemType);
					if(table!=null)
                    {
						remainingTime = table.upgradeTime - duration;
					}
					
					

					// For example, upgradeTime 900 with a start 300 units ago leaves 600, so a
					// 600-unit timer is added in BUILD mode.
					this.isResearching = (remainingTime > 0 ? true : false);

					if (this.isResearching)
					{
						if (Main.instance.gameMode == Main.GameModeType.BUILD)
						{
							if (!TimerManager.instance.IsTimerExist(this.GetMainTimerID()))
							{
								// ResearchType.MULTISEARCH is the timer argument; the callback
								// casts it back to ResearchType.
								TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetMainTimerID(), this.ResearchMainSlotCompleteCallback, ResearchType.MULTISEARCH, remainingTime);
							}
						}
					}
					else
					{
						// The duration has already passed. The field is zeroed directly, bypassing
						// the setter, and the level rises, but mainResearchingItemType is left
						// set.
						this._mainResearchTime = 0;
						this.isResearching = this._subResearchTime != 0;

						levelList[mainResearchingItemType]++;
					}
				}
			}
		}

		public long mainRemainingResearchTime
		{
			get
			{
				// Returns 0 for an idle slot or one without a timer.
				if (this._mainResearchTime != 0 && TimerManager.instance.IsTimerExist(GetMainTimerID()))
				{
					return TimerManager.instance.GetRemainingTime(GetMainTimerID());
				}

				return 0;
			}
		}

		public long subResearchTime
		{
			get
			{
				return this._subResearchTime;
			}
			set
			{
				this._subResearchTime = value;

				if (value == 0)
				{
					if (TimerManager.instance.IsTimerExist(this.GetSubTimerID()))
					{
						TimerManager.instance.RemoveTimerItem(this.GetSubTimerID());

					}
					if(mainResearchTime==0)
                    {
						isResearching = false;
					}
				}
				else
				{
					long duration = JWWW.instance.serverTimestamp.GetDuration(this._subResearchTime);
					long remainingTime = 0;

					BgMultiSearchTable table = this.researchData.GetNextUpgradeMultiSearchTable(this.subResearchingItemType);
					if (table != null)
					{
						remainingTime = table.upgradeTime - duration;
					}

					this.isResearching = (remainingTime > 0 ? true : false);

					if (this.isResearching)
					{
						if (Main.instance.gameMode == Main.GameModeType.BUILD)
						{
							if (!TimerManager.instance.IsTimerExist(this.GetSubTimerID()))
							{
								TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetSubTimerID(), this.ResearchSubSlotCompleteCallback, ResearchType.MULTISEARCH, remainingTime);
							}
						}
					}
					else
					{
						this._subResearchTime = 0;
						// The shared flag stays true only if the main slot is still running.
						this.isResearching = this._mainResearchTime != 0;

						levelList[subResearchingItemType]++;
					}
				}
			}
		}

		public long subRemainingResearchTime
		{
			get
			{
				if (this._subResearchTime != 0 && TimerManager.instance.IsTimerExist(GetSubTimerID()))
				{
					return TimerManager.instance.GetRemainingTime(GetSubTimerID());
				}

				return 0;
			}
		}

		public long remainingResearchTimeMin
		{
			get
			{
				// Returns the smaller positive remaining time of the two slots, or 0 when neither
				// has time left.
				if (this.mainRemainingResearchTime > 0 && this.subRemainingResearchTime > 0)
				{
					if (this.mainRemainingResearchTime < this.subRemainingResearchTime)
					{
						return this.mainRemainingResearchTime;
					}
					else
					{
						return this.subRemainingResearchTime;
					}
				}
				else if (this.mainRemainingResearchTime > 0)
				{
					return this.mainRemainingResearchTime;
				}
				else if (this.subRemainingResearchTime > 0)
				{
					return this.subRemainingResearchTime;
				}

				return 0;
			}
		}

		/// <summary>
		/// Fills the main slot first, then the sub slot if it is unlocked. The table is looked up
		/// first, so a maxed-out type returns false without starting the slot.
		/// </summary>
		public bool Research(ResearchType researchType)
		{
            // The discount event is read on each call. Its rate reduces both costs and its id goes
            // into the start action log.
            int eventUpgradeRate = 0;
            string eventId = null;
            EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE);
            eventUpgradeRate = eventInfo.rate;
            eventId = eventInfo.eventId;

            BgMultiSearchTable currentBgMultiSearchTable = null;
			// The main slot is tried first, then the sub slot only if it is unlocked and idle;
			// otherwise the method returns false without charging.
			if (this._mainResearchTime == 0)
			{
				currentBgMultiSearchTable = this.researchData.GetNextUpgradeMultiSearchTable(this.mainResearchingItemType);
				if (currentBgMultiSearchTable != null)
				{
                // Stamping with the current time runs the setter, which starts the timer for this
                // slot's type.
                this.mainResearchTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

                RenriVo.Manager.NetworkManager.instance.RequestActionLogMultiSearchResearchStart(this.mainResearchingItemType, eventId);
				}

            }
			else if (this.researchSlot > 1 && this._subResearchTime == 0)
			{
				currentBgMultiSearchTable = this.researchData.GetNextUpgradeMultiSearchTable(this.subResearchingItemType);
				if (currentBgMultiSearchTable != null)
				{
                this.subResearchTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

				RenriVo.Manager.NetworkManager.instance.RequestActionLogMultiSearchResearchStart(this.subResearchingItemType, eventId);
				}

			}
			else
			{
				return false;
			}

            // Costs are charged once, for whichever slot started. A null table means the type is
            // at its top level: a system message shows for 5 seconds and the method returns false.
            if (currentBgMultiSearchTable!=null)
            {
				Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(EventManager.instance.CalcDiscountedValue(currentBgMultiSearchTable.upgradeNectar, eventUpgradeRate));
				Main.instance.myPlayerDataManager.playerData.bgData.SpendAether(EventManager.instance.CalcDiscountedValue(currentBgMultiSearchTable.upgradeAether, eventUpgradeRate));
			}
            else
            {
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum), 5.0f);

				return false;
            }

			return true;
		}

        /// <summary>
        /// Each removed timer's start time is shifted forward by delayTime so the paused span is
        /// not counted. For example, a start of 1000 with delay 60 becomes 1060, and the setter
        /// then recomputes the remaining time and, in BUILD mode, adds a new timer.
        /// </summary>
        public void StopResearch(int delayTime)
        {
            if (isResearching)
            {
                if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetMainTimerID()))
                {
                    RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetMainTimerID());
                    this.mainResearchTime += delayTime;
                }
                if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetSubTimerID()))
                {
                    RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetSubTimerID());
                    this.subResearchTime += delayTime;
                }
            }
        }

        /// <summary>
        /// Same shift as StopResearch, but without the isResearching check; only slots with a live
        /// timer are adjusted.
        /// </summary>
        public void RestartResearch(long adjustingTime)
        {
            if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetMainTimerID()))
            {
                TimerManager.instance.RemoveTimerItem(GetMainTimerID());

                this.mainResearchTime += adjustingTime;
            }
            if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetSubTimerID()))
            {
                TimerManager.instance.RemoveTimerItem(GetSubTimerID());

                this.subResearchTime += adjustingTime;
            }
        }

        public void ResearchMainSlotCompleteCallback(object sender)
		{
			this.FinishMainSlotResearch((ResearchType)sender);
		}

		public void ResearchSubSlotCompleteCallback(object sender)
		{
			this.FinishSubSlotResearch((ResearchType)sender);
		}

		/// <summary>
		/// The level rises for the current type before the type is reset to NONE, because levelList
		/// is indexed by it. Zeroing through the setter clears the timer and may clear
		/// isResearching.
		/// </summary>
		public void FinishMainSlotResearch(ResearchType researchType)
		{
			levelList[mainResearchingItemType]++;
			
			mainResearchTime = 0;

			TimerManager.instance.RemoveTimerItem(GetMainTimerID());

			researchData.CheckResearchable();

			mainResearchingItemType = MultiSearchResearchType.NONE;
		}
		public void FinishSubSlotResearch(ResearchType researchType)
		{
			// Same order as the main slot: the level rises before the type is cleared.
			levelList[subResearchingItemType]++;

			subResearchTime = 0;

			TimerManager.instance.RemoveTimerItem(GetSubTimerID());

			researchData.CheckResearchable();

			subResearchingItemType = MultiSearchResearchType.NONE;
		}

		public void AddResearchSlot(CallbackBgObjectDelegate callback, BgObject callbackBgObject)
		{
			// A slot is added only below the configured count and only when the gem spend
			// succeeds. The callback runs only after a successful purchase.
			if (this.researchSlot < ConfigDataTable.instance.laboratorySlotCount)
			{
				if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.laboratorySlotPrice))
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.ADD_MULTISEARCH_RESEARCH_SLOT, ConfigDataTable.instance.laboratorySlotPrice);

                    RenriVo.Manager.NetworkManager.instance.RequestActionLogMultiSearchResearchSlotAdd();

					this.researchSlot++;
				}
                else
                {
					return;
				}
			}
            else
            {
                return;
            }

			if (callback != null)
			{
				callback(callbackBgObject);
			}
		}

		/// <summary>
		/// Fixed timer IDs that do not include an object id.
		/// </summary>
		public string GetMainTimerID()
		{
			return "LaboratoryMain_MultiSearchResearch";
		}

		public string GetSubTimerID()
		{
			return "LaboratorySub_MultiSearchResearch";
		}


        /// <summary>
        /// Writes SLOT plus a LIST keyed "1" for main and "2" for sub. An idle slot writes null
        /// TYPE and START_TS.
        /// </summary>
        public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> jsonInfo = new Dictionary<string, object>();
        jsonInfo.Add("SLOT", researchSlot);

        Dictionary<string, object> jsonListInfo = new Dictionary<string, object>();

        Dictionary<string, object> jsonListMainInfo = new Dictionary<string, object>();

        if (_mainResearchTime != 0)
        {
            jsonListMainInfo.Add("TYPE", mainResearchingItemType.ToString());
            jsonListMainInfo.Add("START_TS", _mainResearchTime);
        }
        else
        {
            jsonListMainInfo.Add("TYPE", null);
            jsonListMainInfo.Add("START_TS", null);
        }

        jsonListInfo.Add("1", jsonListMainInfo);

        Dictionary<string, object> jsonListSubInfo = new Dictionary<string, object>();

        if (_subResearchTime != 0)
        {
            jsonListSubInfo.Add("TYPE", subResearchingItemType.ToString());
            jsonListSubInfo.Add("START_TS", _subResearchTime);
        }
        else
        {
            jsonListSubInfo.Add("TYPE", null);
            jsonListSubInfo.Add("START_TS", null);
        }

        jsonListInfo.Add("2", jsonListSubInfo);

        jsonInfo.Add("LIST", jsonListInfo);

        return jsonInfo;
    }

    public void Deserialize(Dictionary<string, object> bgObjectInfo)
    {
            // A missing SLOT resets to a single slot.
            if (bgObjectInfo.ContainsKey("SLOT"))
        {
            researchSlot = bgObjectInfo.GetInt("SLOT");
           
        }
            else
            {
                researchSlot = 1;
            }
        if (bgObjectInfo.ContainsKey("LIST"))
        {
            Dictionary<string, object> researchInfo = bgObjectInfo["LIST"] as Dictionary<string, object>;

            if (researchInfo.ContainsKey("1"))
            {
                Dictionary<string, object> mainData = researchInfo["1"] as Dictionary<string, object>;
                    string value = mainData.GetString("TYPE");

                    if (!string.IsNullOrEmpty(value))
                    {
                        // The type is parsed before the time is set so the setter finds the right
                        // table; Enum.Parse throws on an unknown name.
                        mainResearchingItemType = (MultiSearchResearchType)Enum.Parse(typeof(MultiSearchResearchType), value);

                        // The setter may restart the timer or, if the duration has passed,
                        // complete the slot and raise its level.
                        mainResearchTime = mainData.GetLong("START_TS");
                    }
                }
                else
                {
                    // A missing "1" entry resets the main slot. An entry whose TYPE is empty
                    // leaves the current values untouched.
                    mainResearchTime = 0;
                    mainResearchingItemType = MultiSearchResearchType.NONE;
                }

                if (researchInfo.ContainsKey("2"))
                {
                    Dictionary<string, object> subData = researchInfo["2"] as Dictionary<string, object>;
                    string value = subData.GetString("TYPE");

                    if (!string.IsNullOrEmpty(value))
                    {
                        subResearchingItemType = (MultiSearchResearchType)Enum.Parse(typeof(MultiSearchResearchType), value);

                        // Same restore as the main slot: the setter resumes the timer or completes
                        // the research.
                        subResearchTime = subData.GetLong("START_TS");
                    }
                }
                else
                {
                    subResearchTime = 0;

                    subResearchingItemType = MultiSearchResearchType.NONE;
                }
            }
    }
}
}
