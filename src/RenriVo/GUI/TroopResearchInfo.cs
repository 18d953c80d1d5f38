/*
 * Shows troop research for one laboratory. Init takes the BgLaboratory and reads its researchable
 * troop object. It sets the on, off and lock objects of the two slots from the main and sub
 * research times and the bought slot count, shows the discount banner when a DISCOUNT_TROOPUPGRADE
 * discount applies, and then builds one list entry per troop. Update redraws the slot timers,
 * finish costs and banner countdown only when a value changes. Finish-now and add-slot taps ask
 * through a TwoButtonPopup, and basicData.tempGem holds the finish cost between opening that popup
 * and confirming it. Init runs again after a slot purchase and from FinishTroopResearch, so it
 * rebuilds the panel from scratch each time.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Boosting;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI
{
	/// <summary>
	/// Laboratory panel for the troop research line: two research slots, one entry for each troop
	/// the player has a level for, a buyable second slot and an optional upgrade-discount banner.
	/// The troop counterpart of MultiSearchResearchInfo; slot fields and labels come from the base
	/// class.
	/// </summary>
	public class TroopResearchInfo : LaboratoryResearchInfo
	{
		/// <summary>
		/// Root of the discount banner; Update counts the discount down only while this object is
		/// active.
		/// </summary>
		public GameObject discountResearchEventGo;

		public UILabel discountResearchEventLabel;

		public UILabel eventRemainingTimeLabel;

		/// <summary>
		/// Entries made by InitResearchButtons; the list is cleared and refilled on every Init,
		/// together with the grid children deleted there.
		/// </summary>
		private List<TroopResearchListComponent> _troopResearchListComponents = new List<TroopResearchListComponent>();

		/// <summary>
		/// Rate of the applied discount, passed to the banner text; 0 means there is no discount
		/// and the banner stays hidden.
		/// </summary>
		private int _discountRate;

		/// <summary>
		/// Server timestamp at which the discount ends, taken either from the coupon expiry or from
		/// the event's endTime.
		/// </summary>
		private long _discountEndTime;

		/// <summary>
		/// Stays empty when the discount comes from the research coupon, and FinishNowInPopup then
		/// tracks the gem use without an event id.
		/// </summary>
		private string _discountEventId;

		/// <summary>
		/// Last countdown value written to the banner, so the label string is built once per change
		/// and not every frame.
		/// </summary>
		private long _oldRemainingTime;

		/// <summary>
		/// Set on each valid Init and null before the first one, which Update checks.
		/// </summary>
		private BgResearchableTroopObject _bgResearchableTroopObject;

		/// <summary>
		/// Argument must be the laboratory; anything else leaves the panel untouched. Runs again
		/// after a slot is bought or a research ends, so it rebuilds everything from the research
		/// object.
		/// </summary>
		public override void Init(object Argument)
		{
			_bgLaboratory = Argument as BgLaboratory;
			if (_bgLaboratory == null)
			{
				return;
			}
			_bgResearchableTroopObject = _bgLaboratory.bgResearchableTroopObject;
			// Hidden first, then turned on only if a slot turns out to be researching.
			researchingLabelsGo.SetActive(false);
			// Removes the entries of an earlier Init so a rerun does not duplicate them.
			RenriVoUtility.DeleteChildObject(researchGrid.gameObject, true);

			// Slot 1 counts as busy while mainResearchTime is above zero and as idle when it is
			// exactly zero.
			slot_1_OnGo.SetActive(_bgResearchableTroopObject.mainResearchTime > 0);
			slot_1_OffGo.SetActive(_bgResearchableTroopObject.mainResearchTime == 0);
			if (slot_1_OnGo.activeSelf)
			{
				researchingLabelsGo.SetActive(true);
				SetResearchingStatus(1, _bgResearchableTroopObject.mainResearchingItemType);
			}
			// A researchSlot value below 2 means the second slot is not bought, so only the lock
			// shows for it.
			slot_2_LockGo.SetActive(_bgResearchableTroopObject.researchSlot < 2);
			if (slot_2_LockGo.activeSelf)
			{
				slot_2_OffGo.SetActive(false);
				slot_2_OnGo.SetActive(false);
			}
			else
			{
				slot_2_OnGo.SetActive(_bgResearchableTroopObject.subResearchTime > 0);
				slot_2_OffGo.SetActive(_bgResearchableTroopObject.subResearchTime == 0);
				if (slot_2_OnGo.activeSelf)
				{
					researchingLabelsGo.SetActive(true);
					SetResearchingStatus(2, _bgResearchableTroopObject.subResearchingItemType);
				}
			}

			// The end time comes from the research coupon when the discount is one, else from
			// the build-mode event, as in TroopResearchWindow.
			_discountRate = 0;
			_discountEndTime = 0L;
			_discountEventId = string.Empty;
			discountResearchEventGo.SetActive(false);
			EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPUPGRADE);
			_discountRate = appliedEvent.rate;
			// A rate above zero is what turns the banner on.
			if (_discountRate > 0)
			{
				if (appliedEvent.boostingType == BoostingCouponType.RESEARCH_DC)
				{
					_discountEndTime = Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostInfo(BoostingCouponType.RESEARCH_DC).expiredTime;
				}
				else
				{
					_discountEventId = appliedEvent.eventId;
					_discountEndTime = (EventManager.instance.buildModeEvent[appliedEvent.eventId] as DiscountTroopUpgrade).endTime;
				}
				discountResearchEventGo.SetActive(true);
				discountResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountRate);
			}
			// SetButtonState walks the entry list, so it has to run after the entries are built.
			InitResearchButtons();
			SetButtonState();
		}

		protected void Update()
		{
			// Does nothing until Init has received a laboratory.
			if (_bgResearchableTroopObject == null)
			{
				return;
			}
			if (_bgResearchableTroopObject.isResearching)
			{
				if (_bgResearchableTroopObject.mainResearchTime > 0)
				{
					_remainingMainResearchTime = TimerManager.instance.GetRemainingTime(_bgResearchableTroopObject.GetMainTimerID());
					// Redraws only on a new positive value; once the timer reaches zero the last
					// text stays until Init runs again.
					if (_remainingMainResearchTime > 0 && _oldMainTime != _remainingMainResearchTime)
					{
						SetResearcingText(slot_1_RemainingTimeLabel, slot_1_FinishCostLabel, _remainingMainResearchTime);
						_oldMainTime = _remainingMainResearchTime;
					}
				}
				if (_bgResearchableTroopObject.subResearchTime > 0)
				{
					_remainingSubResearchTime = TimerManager.instance.GetRemainingTime(_bgResearchableTroopObject.GetSubTimerID());
					if (_remainingSubResearchTime > 0 && _oldSubTime != _remainingSubResearchTime)
					{
						SetResearcingText(slot_2_RemainingTimeLabel, slot_2_FinishCostLabel, _remainingSubResearchTime);
						_oldSubTime = _remainingSubResearchTime;
					}
				}
			}
			if (_discountRate > 0 && discountResearchEventGo.activeSelf)
			{
				// When the end time is reached the banner is hidden, and the activeSelf check
				// above then skips this block on later frames.
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEndTime);
				if (remainingTime > 0)
				{
					if (_oldRemainingTime != remainingTime)
					{
						_oldRemainingTime = remainingTime;
						eventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
					}
				}
				else
				{
					discountResearchEventGo.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Opens the research window for the troop when its next level exists and both the
		/// laboratory and the highest barrack are high enough; otherwise tells which is missing.
		/// </summary>
		public void OnClickTroopButton(TroopType troopType)
		{
			// A null next-level table means the troop is already at its top level.
			TroopProductTable nextUpgradeTable = _bgLaboratory.troopData.GetNextUpgradeTroopProductTable(troopType);
			if (nextUpgradeTable == null)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum), 5f);
				return;
			}
			List<BgBarrack> barracks = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
			// Sorts the shared cached list in place by level, ascending, so the last element is
			// the highest barrack; for levels 3, 7 and 5 the order becomes 3, 5, 7 and
			// barrackLevel is 7. The list needs at least one barrack.
			barracks.Sort((cmp1, cmp2) => cmp1.bgProductTable.level.CompareTo(cmp2.bgProductTable.level));
			int barrackLevel = barracks[barracks.Count - 1].bgProductTable.level;

			// The laboratory level is checked first, so when both levels are too low only the
			// laboratory message appears.
			if (nextUpgradeTable.upgradeRequiredLaboratoryLevel > _bgLaboratory.bgProductTable.level)
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequiredLevel), nextUpgradeTable.upgradeRequiredLaboratoryLevel), 5f);
			}
			else if (barrackLevel < nextUpgradeTable.requiredBarrackLevel)
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequiredBarrackLevel), nextUpgradeTable.requiredBarrackLevel), 5f);
			}
			else
			{
				LaboratoryWindow.InitArguments initArguments = new LaboratoryWindow.InitArguments();
				initArguments.bgObject = _bgLaboratory;
				// laboratoryType 1 selects the troop tab when the laboratory window comes back.
				initArguments.laboratoryType = 1;
				// Stores the container argument before the push, so the laboratory window can be
				// rebuilt with it when the research window closes.
				WindowManager.instance.SetCurrentWindowContainerArgument(initArguments);
				WindowManager.instance.PushWindow<TroopResearchWindow>(troopType);
			}
		}

		/// <summary>
		/// researchingSlot 1 is the main slot; any other value is slot 2. The label shows the
		/// level being researched, one above the current one.
		/// </summary>
		public void SetResearchingStatus(int researchingSlot, TroopType troopType)
		{
			UILabel typeLabel = researchingSlot == 1 ? slot_1_TypeLabel : slot_2_TypeLabel;
			UISprite thumbnail = researchingSlot == 1 ? slot_1_Thumbnail : slot_2_Thumbnail;

			// Uses the small variant of the item image, whose sprite name ends in "Small".
			thumbnail.spriteName = _bgResearchableTroopObject.GetResearchingItemImage(troopType) + "Small";
			typeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Title_NameLevel), _bgLaboratory.troopData.GetCurrentLevelTroopProductTable(troopType).name, _bgResearchableTroopObject.levelList[troopType] + 1);
			// Setting this flag is what makes Update start refreshing the slot timers.
			_bgResearchableTroopObject.isResearching = true;
			SetButtonState();
		}

		public void FinishTroopResearch()
		{
			Init(_bgLaboratory);
		}

		private void SetResearcingText(UILabel remainingTimeLabel, UILabel finishCostLabel, long remainTime)
		{
			remainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
			// The finish cost is worked out again from the same remaining time on every redraw, so
			// the cost shown follows the timer.
			finishCostLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainTime).ToString();
		}

		[SkipRename]
		private void FinishMainSlot()
		{
			// The cost comes from the remaining time at the moment of the tap and is stored in the
			// field before it is shown in the popup.
			_mainResearchFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_bgResearchableTroopObject.mainRemainingResearchTime);
			FinishNowPopup(_mainResearchFinishGem, 1);
		}

		[SkipRename]
		private void FinishSubSlot()
		{
			_subResearchFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_bgResearchableTroopObject.subRemainingResearchTime);
			FinishNowPopup(_subResearchFinishGem, 2);
		}

		[SkipRename]
		private void AddResearchSlot()
		{
			// The gem check happens before any confirmation; the config price appears both in the
			// description and on the first button.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= ConfigDataTable.instance.laboratorySlotPrice)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_ConfirmTitle);
				initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_ConfirmDesc), ConfigDataTable.instance.laboratorySlotPrice);
				initArguments.resourceType = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText = ConfigDataTable.instance.laboratorySlotPrice.ToString();
				initArguments.firstButtonClickHandler = ConfirmAddSlot;
				initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler = ClosePopup;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
				PopupHelper.instance.NeedGemPopup();
			}
		}

		private void ConfirmAddSlot(object arg)
		{
			PopupManager.instance.Dequeue();
			// Passes Init with the laboratory as its callback, so the panel is rebuilt with the
			// unlocked slot once the purchase completes.
			_bgLaboratory.AddResearchSlot(ResearchType.TROOP, Init, _bgLaboratory);
		}

		/// <summary>
		/// One entry for each troop that has a level and a current-level table, in TroopType order.
		/// </summary>
		private void InitResearchButtons()
		{
			_troopResearchListComponents.Clear();
			// The keys are copied and sorted, so entries appear in TroopType order whatever order
			// the dictionary holds them in.
			List<TroopType> troopTypes = new List<TroopType>(_bgResearchableTroopObject.levelList.Keys);
			troopTypes.Sort();
			foreach (TroopType troopType in troopTypes)
			{
				// A troop without a current-level table gets no entry.
				if (_bgLaboratory.troopData.GetCurrentLevelTroopProductTable(troopType) == null)
				{
					continue;
				}
				GameObject go = UnityEngine.Object.Instantiate(researchListPrefab);
				TroopResearchListComponent component = go.GetComponent<TroopResearchListComponent>();
				// Parenting under the grid at position zero lets the grid's reposition place the
				// entry.
				component.transform.parent = researchGrid.transform;
				component.transform.localPosition = Vector3.zero;
				component.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				component.gameObject.name = troopType.ToString();
				component.Init(troopType, _bgLaboratory, this);
				_troopResearchListComponents.Add(component);
			}
			// The grid lays its children out on its next update, not right away.
			researchGrid.repositionNow = true;
		}

		private void SetButtonState()
		{
			for (int i = 0; i < _troopResearchListComponents.Count; i++)
			{
				_troopResearchListComponents[i].SetButtonState();
			}
			researchGrid.repositionNow = true;
			// Refreshes the panel so it shows the new button states.
			uiPanel.Refresh();
		}

		private void FinishNowPopup(int costGem, int slotNum)
		{
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= costGem)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				// The description receives the research menu name, the slot's type label (slot 2
				// for any slotNum other than 1) and the gem cost.
				initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuResearch), (slotNum != 1) ? slot_2_TypeLabel.text : slot_1_TypeLabel.text, costGem);
				initArguments.resourceType = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText = costGem.ToString();
				initArguments.firstButtonClickHandler = FinishNowInPopup;
				initArguments.firstButtonArg = slotNum;
				initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler = ClosePopup;
				// Holds the cost until the confirm handler reports it to tracking.
				Main.instance.myPlayerDataManager.playerData.basicData.tempGem = costGem;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
			}
			else
			{
				PopupHelper.instance.NeedGemPopup();
			}
		}

		private void FinishNowInPopup(object arg)
		{
			// Confirming only has an effect while a research is running.
			if (_bgResearchableTroopObject.isResearching)
			{
				int slotNum = (int)arg;
				// Logs the instant finish to the server, then finishes the chosen slot on the
				// laboratory.
				NetworkManager.instance.RequestActionLogTroopResearchImmediate(slotNum);
				if (slotNum == 1)
				{
					_bgLaboratory.FinishMainSlotResearch(ResearchType.TROOP);
				}
				else
				{
					_bgLaboratory.FinishSubSlotResearch(ResearchType.TROOP);
				}
				// An empty event id means the discount, if any, came from the coupon, so the gem
				// use is tracked without an event id.
				if (string.IsNullOrEmpty(_discountEventId))
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
				}
				else
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem, _discountEventId);
				}
				// Spends the gems and then closes the confirmation popup.
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
				PopupManager.instance.Dequeue();
			}
		}

		/// <summary>
		/// Cancel handler shared by both confirmation popups.
		/// </summary>
		private void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
