/*
 * Drives the multi-search research panel of a laboratory: it shows two research slots, nine
 * research rows and an optional discount-event banner. Init reads the laboratory's multi-search
 * state, sets each slot's on, off or locked view, and rebuilds the rows; it runs again after a
 * research is finished or a slot is bought. Update refreshes slot countdowns, gem finish costs and
 * the event countdown, and writes a label only when its value changes. The finish-now and add-slot
 * actions open two-button popups whose confirm handlers change the laboratory state and dequeue
 * the popup.
 */
using System;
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
using UnityEngine;

namespace RenriVo.GUI
{
	public class MultiSearchResearchInfo : LaboratoryResearchInfo
	{
		public GameObject discountResearchEventGo;

		public UILabel discountResearchEventLabel;

		public UILabel eventRemainingTimeLabel;

		/// <summary>
		/// Rows built by InitResearchButtons, kept so SetButtonState can refresh each one without
		/// searching the grid.
		/// </summary>
		private List<MultiSearchResearchListComponent> MultiSearchResearchListComponents = new List<MultiSearchResearchListComponent>();

		/// <summary>
		/// Discount percentage from the applied event; 0 means no event, which hides the banner and
		/// stops Update from checking it.
		/// </summary>
		private int _discountRate;

		private long _discountEndTime;

		private string _discountEventId;

		/// <summary>
		/// Last event remaining time written to the label, so the text is formatted only when the
		/// value changes.
		/// </summary>
		private long _oldRemainingTime;

		private BgResearchableMultiSearchObject _bgResearchableMultiSearchObject;

		public override void Init(object Argument)
		{
			BgObject bgObject = Argument as BgObject;
			_bgLaboratory = (bgObject as BgLaboratory);
			// Any argument that is not a BgLaboratory leaves the panel untouched, and
			// _bgResearchableMultiSearchObject stays null, so Update also does nothing.
			if (_bgLaboratory == null)
			{
				return;
			}
			_bgResearchableMultiSearchObject = _bgLaboratory.bgResearchableMultiSearchObject;
			// Hidden first and shown again only when at least one slot is running research.
			researchingLabelsGo.SetActive(false);
			// Old rows are destroyed here because InitResearchButtons always creates nine new
			// ones, and Init runs repeatedly.
			RenriVoUtility.DeleteChildObject(researchGrid.gameObject, true);
			// A main research time above zero marks slot 1 as busy; at zero the idle view is shown
			// instead.
			slot_1_OnGo.SetActive(_bgResearchableMultiSearchObject.mainResearchTime > 0);
			slot_1_OffGo.SetActive(_bgResearchableMultiSearchObject.mainResearchTime == 0);
			if (slot_1_OnGo.activeSelf)
			{
				researchingLabelsGo.SetActive(true);
				SetResearchingStatus(1, _bgResearchableMultiSearchObject.mainResearchingItemType);
			}
			// Slot 2 unlocks only at two research slots; for example, researchSlot = 1 shows the
			// lock and hides both the on and off views.
			slot_2_LockGo.SetActive(_bgResearchableMultiSearchObject.researchSlot < 2);
			if (slot_2_LockGo.activeSelf)
			{
				slot_2_OffGo.SetActive(false);
				slot_2_OnGo.SetActive(false);
			}
			else
			{
				slot_2_OnGo.SetActive(_bgResearchableMultiSearchObject.subResearchTime > 0);
				slot_2_OffGo.SetActive(_bgResearchableMultiSearchObject.subResearchTime == 0);
				if (slot_2_OnGo.activeSelf)
				{
					researchingLabelsGo.SetActive(true);
					SetResearchingStatus(2, _bgResearchableMultiSearchObject.subResearchingItemType);
				}
			}
			MultiSearchResearchListComponents.Clear();
			_discountRate = 0;
			_discountEndTime = 0L;
			_discountEventId = string.Empty;
			discountResearchEventGo.SetActive(false);
			// The applied event's rate decides everything; for example, a rate of 20 shows the
			// banner with 20 formatted into the localized discount text.
			EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE);
			_discountRate = appliedEvent.rate;
			if (_discountRate > 0)
			{
				// The event id from the applied-event info looks up the event object to read its
				// end time for the countdown.
				DiscountMultiSearchUpgrade discountMultiSearchUpgrade = EventManager.instance.buildModeEvent[appliedEvent.eventId] as DiscountMultiSearchUpgrade;
				_discountEndTime = discountMultiSearchUpgrade.endTime;
				discountResearchEventGo.SetActive(true);
				discountResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountRate);
			}
			// Rows must exist before SetButtonState runs, or that call would refresh an empty
			// list.
			InitResearchButtons();
			SetButtonState();
		}

		protected void Update()
		{
			if (_bgResearchableMultiSearchObject == null)
			{
				return;
			}
			if (_bgResearchableMultiSearchObject.isResearching)
			{
				if (_bgResearchableMultiSearchObject.mainResearchTime > 0)
				{
					// The timer manager supplies the live countdown; the cached _oldMainTime means
					// labels change at most once per new value.
					_remainingMainResearchTime = TimerManager.instance.GetRemainingTime(_bgResearchableMultiSearchObject.GetMainTimerID());
					if (_remainingMainResearchTime > 0 && _oldMainTime != _remainingMainResearchTime)
					{
						SetResearcingText(slot_1_RemainingTimeLabel, slot_1_FinishCostLabel, _remainingMainResearchTime);
						_oldMainTime = _remainingMainResearchTime;
					}
				}
				if (_bgResearchableMultiSearchObject.subResearchTime > 0)
				{
					_remainingSubResearchTime = TimerManager.instance.GetRemainingTime(_bgResearchableMultiSearchObject.GetSubTimerID());
					if (_remainingSubResearchTime > 0 && _oldSubTime != _remainingSubResearchTime)
					{
						SetResearcingText(slot_2_RemainingTimeLabel, slot_2_FinishCostLabel, _remainingSubResearchTime);
						_oldSubTime = _remainingSubResearchTime;
					}
				}
			}
			// The activeSelf check means that once the event expires and the banner is hidden,
			// this block stops running until Init shows it again.
			if (_discountRate > 0 && discountResearchEventGo.activeSelf)
			{
				// Remaining time is measured against the server timestamp, not the device clock.
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_discountEndTime);
				if (remainingTime > 0)
				{
					if (_oldRemainingTime != remainingTime)
					{
						_oldRemainingTime = remainingTime;
						eventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
					}
				}
				else
				{
					discountResearchEventGo.SetActive(false);
				}
			}
		}

		public void OnClickResearchButton(MultiSearchResearchType multiSearchResearchType)
		{
			// A null next-level table means the research is already at its top level, which goes
			// to the fully-developed message.
			BgMultiSearchTable nextUpgradeMultiSearchTable = _bgLaboratory.researchData.GetNextUpgradeMultiSearchTable(multiSearchResearchType);
			if (nextUpgradeMultiSearchTable != null)
			{
				// For example, a required level of 5 against laboratory level 4 shows the
				// required-level message, and no window opens.
				if (nextUpgradeMultiSearchTable.upgradeRequiredLaboratoryLevel > _bgLaboratory.bgProductTable.level)
				{
					NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequiredLevel), nextUpgradeMultiSearchTable.upgradeRequiredLaboratoryLevel));
				}
				else
				{
					// The laboratory and type value are stored as the current container's argument
					// before the research window is pushed with the chosen research type.
					LaboratoryWindow.InitArguments initArguments = new LaboratoryWindow.InitArguments();
					initArguments.bgObject = _bgLaboratory;
					initArguments.laboratoryType = 2;
					WindowManager.instance.SetCurrentWindowContainerArgument(initArguments);
					WindowManager.instance.PushWindow<MultiSearchResearchWindow>(multiSearchResearchType);
				}
			}
			else
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum)));
			}
		}

		public void SetResearchingStatus(int researchingSlot, MultiSearchResearchType type)
		{
			UILabel uILabel = null;
			UISprite uISprite = null;
			// Any slot number other than 1 is treated as slot 2.
			if (researchingSlot == 1)
			{
				uILabel = slot_1_TypeLabel;
				uISprite = slot_1_Thumbnail;
			}
			else
			{
				uILabel = slot_2_TypeLabel;
				uISprite = slot_2_Thumbnail;
			}
			string researchingItemImage = _bgResearchableMultiSearchObject.GetResearchingItemImage(type);
			uISprite.spriteName = researchingItemImage + "Small";
			// The displayed level is the stored level plus one; for example, a stored level of 2
			// shows as level 3, the level being researched.
			uILabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Title_NameLevel), _bgLaboratory.researchData.GetCurrentLevelMultiSearchTable(type).name, _bgResearchableMultiSearchObject.levelList[type] + 1);
			// Marks the object as researching so Update starts polling the slot timers, then
			// refreshes the row buttons.
			_bgResearchableMultiSearchObject.isResearching = true;
			SetButtonState();
		}

		public void FinishMultiSearchResearch()
		{
			// Re-runs the whole setup with the same laboratory so both slots, the banner and all
			// rows reflect the finished research.
			Init(_bgLaboratory);
		}

		private void SetResearcingText(UILabel remainingTimeLabel, UILabel finishCostLabel, long remainTime)
		{
			remainingTimeLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
			// The gem cost is recomputed from the remaining time each time the countdown label
			// changes, so the shown cost falls as the timer runs down.
			finishCostLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainTime).ToString();
		}

		[SkipRename]
		private void FinishMainSlot()
		{
			// The cost is computed from the object's stored remaining time, which can differ from
			// the countdown shown by Update.
			_mainResearchFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_bgResearchableMultiSearchObject.mainRemainingResearchTime);
			FinishNowPopup(_mainResearchFinishGem, 1);
		}

		[SkipRename]
		private void FinishSubSlot()
		{
			_subResearchFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_bgResearchableMultiSearchObject.subRemainingResearchTime);
			FinishNowPopup(_subResearchFinishGem, 2);
		}

		[SkipRename]
		private void AddResearchSlot()
		{
			// Popup only if the player can afford the slot; otherwise a message plus the need-gem
			// popup appear and nothing is bought.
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
			// Init and the laboratory are passed as the callback and its argument, so the panel
			// re-initializes when the slot purchase completes.
			_bgLaboratory.AddResearchSlot(ResearchType.MULTISEARCH, Init, _bgLaboratory);
		}

		private void InitResearchButtons()
		{
			MultiSearchResearchListComponents.Clear();
			// Creates nine rows; each index is cast directly to a MultiSearchResearchType, so the
			// enum values 0 to 8 map to row order.
			for (int i = 0; i < 9; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(researchListPrefab);
				MultiSearchResearchListComponent component = gameObject.GetComponent<MultiSearchResearchListComponent>();
				component.transform.parent = researchGrid.transform;
				component.transform.localPosition = Vector3.zero;
				component.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				// Names the row after the current table's resource id; if the lookup throws or
				// returns null, the row keeps its instantiated name and is still initialized
				// below.
				try
				{
					BgMultiSearchTable currentLevelMultiSearchTable = _bgLaboratory.researchData.GetCurrentLevelMultiSearchTable((MultiSearchResearchType)i);
					if (currentLevelMultiSearchTable != null)
					{
						component.gameObject.name = currentLevelMultiSearchTable.resourceId.ToString();
					}
				}
				catch (Exception)
				{
				}
				component.Init((MultiSearchResearchType)i, _bgLaboratory, this);
				MultiSearchResearchListComponents.Add(component);
			}
			// Asks the grid to lay out the new children, since each was placed at the local
			// origin.
			researchGrid.repositionNow = true;
		}

		private void SetButtonState()
		{
			for (int i = 0; i < MultiSearchResearchListComponents.Count; i++)
			{
				MultiSearchResearchListComponents[i].SetButtonState();
			}
			researchGrid.repositionNow = true;
			// Refreshes the panel so changed button states are drawn right away.
			uiPanel.Refresh();
		}

		private void FinishNowPopup(int costGem, int slotNum)
		{
			// Affordability is checked before the popup; if the player is short, only the need-gem
			// popup appears.
			bool flag = Main.instance.myPlayerDataManager.playerData.basicData.gem >= costGem;
			if (flag)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				// The description uses the label of the slot being finished: slot 1 when slotNum
				// is 1, otherwise slot 2.
				initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuMultiAttackResearch), (slotNum != 1) ? slot_2_TypeLabel.text : slot_1_TypeLabel.text, costGem);
				initArguments.resourceType = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText = costGem.ToString();
				initArguments.firstButtonClickHandler = FinishNowInPopup;
				initArguments.firstButtonArg = slotNum;
				initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler = ClosePopup;
				// The cost is kept in tempGem so the confirm handler later reports the same amount
				// that was shown in the popup.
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
			// The confirm works only while research is running; the slot number comes from the
			// popup's first-button argument.
			if (_bgResearchableMultiSearchObject.isResearching)
			{
				int slotNum = (int)arg;
				// The immediate-finish action is logged before the laboratory finishes the chosen
				// slot.
				NetworkManager.instance.RequestActionLogMultiSearchResearchImmediate(slotNum);
				if (slotNum == 1)
				{
					_bgLaboratory.FinishMainSlotResearch(ResearchType.MULTISEARCH);
				}
				else
				{
					_bgLaboratory.FinishSubSlotResearch(ResearchType.MULTISEARCH);
				}
				// Gem usage is reported with the stored tempGem amount, and an event id is added
				// when one is set.
				if (string.IsNullOrEmpty(_discountEventId))
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.MULTISEARCH_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
				}
				else
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.MULTISEARCH_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem, _discountEventId);
				}
				// Spends the gems only after the slot is finished and the usage reported, then
				// closes the popup.
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
				PopupManager.instance.Dequeue();
			}
		}

		private void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
