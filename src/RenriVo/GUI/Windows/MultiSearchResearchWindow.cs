/*
 * Shows the next level of one multi-search research item from the laboratory and starts that
 * research when the player can pay. Init takes a MultiSearchResearchType and picks up an active
 * DISCOUNT_MULTISEARCHUPGRADE rate. It also finds the player's laboratory and its multi-search
 * object, greys the research button when this item or the slots are busy, and fills the labels
 * through SetResearchInfoData. Update counts down the discount banner. Research checks the
 * discount end, busy slots, laboratory level and balance again before starting. Close restores the
 * button sprites that Init replaced, and ConfirmAddSlot buys a slot and then runs Research again.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Base;
using Player;
using Player.Bg;
using RenriVo.GUI.BaseSystem;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.Base.Event;
using System.Linq;
using RenriVo.GUI.Popup;
using RenriVo.Controller;

namespace RenriVo.GUI.Windows
{
	public class MultiSearchResearchWindow : BaseWindow
	{
		/// <summary>
		/// Keys of _researchButtonSpriteNameBackupDic, one for each button state whose sprite Init
		/// replaces.
		/// </summary>
		private const string NORMAL_SPRITE = "normalSprite";
		private const string HOVER_SPRITE = "hoverSprite";
		private const string PRESSED_SPRITE = "pressedSprite";

		public UILabel researchInfoTitle;
		public UITexture researchImage;
		public UILabel researchTimeLabel;
		public UILabel researchCostLabel;
		public UISprite researchCostType;
		public UIImageButton researchButton;
		public UILabel descLabel;
		public UILabel resultValueLabel;

		private ResearchData _researchData;
		private MultiSearchResearchType _researchItemType;

		private Player.Bg.BgLaboratory _bgLaboratory;
		private Player.Bg.BgResearchableMultiSearchObject _bgResearchableMultiSearchObject;

		public GameObject discountResearchEventGo;
		public UILabel discountResearchEventLabel;
		public UILabel eventRemainingTimeLabel;

		/// <summary>
		/// A value of 0 means no discount. Init and Research compare the end time, a server
		/// timestamp, with the server clock.
		/// </summary>
		private int _discountRate;
		private long _discountEndTime;
		/// <summary>
		/// The last countdown value shown, so that Update reformats the label only when the value
		/// changes.
		/// </summary>
		private long _oldRemainingTime;

		/// <summary>
		/// Filled only when Init greys the button, and emptied by Close after the sprites are
		/// restored.
		/// </summary>
		private Dictionary<string, string> _researchButtonSpriteNameBackupDic = new Dictionary<string, string>();

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			// Any other argument returns before anything is reset, so the discount and button
			// state from an earlier Init remain.
			if(!(windowInitArg is MultiSearchResearchType))
				return;
			
			this._discountRate = 0;
			this._discountEndTime = 0;
	
			this.discountResearchEventGo.SetActive(false);

			// The applied event is fetched without a period check. An expired discount is dropped
			// below, and one that ends while the window is open is caught in Update and in Research.
			EventManager.appliedEventInfo eventInfo = EventManager.instance
				.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE, checkValidPeriod: false);

			// A rate of 0 or less leaves the discount off and the banner hidden.
			this._discountRate = eventInfo.rate;

			if(this._discountRate > 0)
			{
				// The event is looked up in buildModeEvent by the id from eventInfo to read its
				// end time.
				DiscountMultiSearchUpgrade discountResearchEvent =
					EventManager.instance.buildModeEvent[eventInfo.eventId] as DiscountMultiSearchUpgrade;

				this._discountEndTime = discountResearchEvent.endTime;

				// An event already past its end time is treated as no discount, and the banner
				// stays hidden.
				if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > this._discountEndTime)
				{
					this._discountRate = 0;
					this._discountEndTime = 0;
				}
				else
				{
					this.discountResearchEventGo.SetActive(true);
					this.discountResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount),
						this._discountRate);
				}
			}

			MultiSearchResearchType researchType = (MultiSearchResearchType) windowInitArg;

			// The first laboratory found is used. ElementAt(0) throws if the player has none.
			this._bgLaboratory =
				Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType (Player.Bg.BgType.LABORATORY).ElementAt (0) as
					Player.Bg.BgLaboratory;

			this._bgResearchableMultiSearchObject = this._bgLaboratory.bgResearchableMultiSearchObject;

			this._researchData = this._bgLaboratory.researchData;
			this._researchItemType = researchType;

			// The button is re-enabled on every Init. Greying below only swaps sprites, so clicks
			// still reach Research, which reports the reason.
			if (this.researchButton != null)
				this.researchButton.isEnabled = true;
			

			// The button is greyed when this item already holds the main or sub slot, when the
			// single slot is busy (researchSlot 1 and mainResearchTime above 0), or when main time
			// and sub remaining time are both above 0.
			if ((this._bgResearchableMultiSearchObject != null) &&
			    (this.researchButton != null) &&
			    (this._bgResearchableMultiSearchObject.mainResearchingItemType == this._researchItemType ||
			     this._bgResearchableMultiSearchObject.subResearchingItemType == this._researchItemType ||
			     (this._bgResearchableMultiSearchObject.researchSlot == 1 &&
			     this._bgResearchableMultiSearchObject.mainResearchTime > 0) ||
			     (this._bgResearchableMultiSearchObject.mainResearchTime > 0 &&
			     this._bgResearchableMultiSearchObject.subRemainingResearchTime > 0)))
			{
				// Cleared first because Dictionary.Add throws on a duplicate key if Init runs
				// again before Close.
				this._researchButtonSpriteNameBackupDic.Clear();

				this._researchButtonSpriteNameBackupDic.Add(MultiSearchResearchWindow.NORMAL_SPRITE, this.researchButton.normalSprite);
				this._researchButtonSpriteNameBackupDic.Add(MultiSearchResearchWindow.HOVER_SPRITE, this.researchButton.hoverSprite);
				this._researchButtonSpriteNameBackupDic.Add(MultiSearchResearchWindow.PRESSED_SPRITE, this.researchButton.pressedSprite);

				this.researchButton.normalSprite = this.researchButton.disabledSprite;
				this.researchButton.hoverSprite = this.researchButton.disabledSprite;
				this.researchButton.pressedSprite = this.researchButton.disabledSprite;
				this.researchButton.target.spriteName = this.researchButton.disabledSprite;
				this.researchButton.target.MakePixelPerfect();
			}

			SetResearchInfoData();
		}

		public override void Close()
		{
			base.Close();

			// The sprites are put back only if Init saved them, so a button that was never greyed
			// is left alone.
			if ((this.researchButton != null) &&
				(this._researchButtonSpriteNameBackupDic.Count > 0))
			{
				if(_researchButtonSpriteNameBackupDic.ContainsKey (MultiSearchResearchWindow.NORMAL_SPRITE))
				{
					this.researchButton.normalSprite = this._researchButtonSpriteNameBackupDic[MultiSearchResearchWindow.NORMAL_SPRITE];
				}

				if(_researchButtonSpriteNameBackupDic.ContainsKey (MultiSearchResearchWindow.HOVER_SPRITE))
				{
					this.researchButton.hoverSprite = this._researchButtonSpriteNameBackupDic[MultiSearchResearchWindow.HOVER_SPRITE];
				}

				if(_researchButtonSpriteNameBackupDic.ContainsKey (MultiSearchResearchWindow.PRESSED_SPRITE))
				{
					this.researchButton.pressedSprite = this._researchButtonSpriteNameBackupDic[MultiSearchResearchWindow.PRESSED_SPRITE];
				}

				this._researchButtonSpriteNameBackupDic.Clear();
			}
		}

		protected override void Update()
		{
			base.Update();

			// The countdown runs only while a discount is active and its banner is visible.
			if(this._discountRate > 0)
			{
				if(this.discountResearchEventGo.activeSelf)
				{
					long remainingTime =
						JWWW.instance.serverTimestamp.GetRemainingTime(_discountEndTime);

					if(remainingTime > 0)
					{
						if(this._oldRemainingTime != remainingTime)
						{
							this._oldRemainingTime = remainingTime;
							this.eventRemainingTimeLabel.text =
								string.Format(LocalizationTable.instance.GetString (LocalizationType.Event_Remain),
									JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._oldRemainingTime, false));
						}
					}
					else
					{
						// Hiding the banner leaves _discountRate above 0, so Research still
						// notices that the discount expired and shows the event-end popup.
						this.discountResearchEventGo.SetActive(false);
					}
				}

			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		/// <summary>
		/// Fills the cost, description, image, title and time for the next level. It returns early
		/// at max level, when there is no next table, and leaves the labels as they were.
		/// </summary>
		private void SetResearchInfoData()
		{
			int researchCost;
			bool isAether;

			BgMultiSearchTable currentBgMultiSearchTable = 
				this._researchData.GetCurrentLevelMultiSearchTable(this._researchItemType);

			BgMultiSearchTable nextBgMultiSearchTable = 
				this._researchData.GetNextUpgradeMultiSearchTable(this._researchItemType);

			if(nextBgMultiSearchTable == null)
				return;

			// The nectar cost is used whenever it is non-zero, otherwise the aether cost. Research
			// checks the aether cost first.
			if(nextBgMultiSearchTable.upgradeNectar != 0)
			{
				researchCost = nextBgMultiSearchTable.upgradeNectar;
				this.researchCostType.spriteName = "CommonIcon_Resource_Nectar";
				isAether = false;
			}
			else
			{
				researchCost = nextBgMultiSearchTable.upgradeAether;
				this.researchCostType.spriteName = "CommonIcon_Resource_Aether";
				isAether = true;
			}

			if(this._discountRate > 0)
			{
				researchCost =
					EventManager.instance.CalcDiscountedValue(researchCost, this._discountRate);
			}

			this.researchCostLabel.text = researchCost.ToString();

			this.descLabel.text = nextBgMultiSearchTable.desc;
			this.resultValueLabel.text = nextBgMultiSearchTable.resultDesc;

			this.researchImage.mainTexture = nextBgMultiSearchTable.thumbnailLarge;

			// The title format receives the item name, the current level and the next level.
			researchInfoTitle.text = 
				string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_TroopTitle),
					currentBgMultiSearchTable.name, currentBgMultiSearchTable.level, nextBgMultiSearchTable.level);	

			long researchtime = nextBgMultiSearchTable.upgradeTime;
			researchTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(researchtime, false);

			if(isAether)
			{
				researchCostLabel.color = 
					researchCost <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether ? Color.white : Color.red;
			}
			else
			{
				researchCostLabel.color = 
					researchCost <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;
			}
		}

		/// <summary>
		/// Entry point for the research button, also passed as the retry callback to
		/// NeedResourcePopup and called again from ConfirmAddSlot.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		public void Research()
		{
			if(this._discountRate > 0)
			{
				long currentTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

				// When the discount has ended, a popup's confirm button dequeues the popup and
				// runs Init again with this item type. That drops the discount and reprices;
				// nothing is started.
				if(currentTimestamp > this._discountEndTime)
				{
					OneButtonPopup.InitArguments popupInitArg = new OneButtonPopup.InitArguments ();
					popupInitArg.titleText = LocalizationTable.instance.GetString (LocalizationType.EventEndPopup_Title);
					popupInitArg.descText =  LocalizationTable.instance.GetString (LocalizationType.EventEndPopup_Desc);
					popupInitArg.resourceType = BasePopup.ResourceType.NONE;
					popupInitArg.buttonClickHandler = delegate(System.Object arg) {
						PopupManager.instance.Dequeue();
						this.Init(arg);
					};
					popupInitArg.buttonArg = this._researchItemType;
					popupInitArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);

					PopupManager.instance.Enqueue<OneButtonPopup>(popupInitArg, BasePopup.PopupType.NORMAL);
					return;
				}
			}

			BgMultiSearchTable nextBgMultiSearchTable = this._researchData.GetNextUpgradeMultiSearchTable(this._researchItemType);

			if(nextBgMultiSearchTable == null)
				return;

			bool isAether;
			int researchCost;
			if(nextBgMultiSearchTable.upgradeAether > 0)
			{
				researchCost = nextBgMultiSearchTable.upgradeAether;
				isAether = true;
			}
			else
			{
				researchCost = nextBgMultiSearchTable.upgradeNectar;
				isAether = false;
			}

			if(this._discountRate > 0)
			{
				researchCost =
					EventManager.instance.CalcDiscountedValue(researchCost, this._discountRate);
			}

			// This item already holds the main or sub slot.
			if (this._bgResearchableMultiSearchObject.mainResearchingItemType == this._researchItemType
				|| this._bgResearchableMultiSearchObject.subResearchingItemType == this._researchItemType)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Researching), 5.0f);
			}
			else if(nextBgMultiSearchTable.upgradeRequiredLaboratoryLevel <= this._bgLaboratory.bgProductTable.level)
			{
				if (researchCost <=
				    (isAether ? 
						Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether : 
						Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar))
				{
					// The only slot is busy, so the player is offered a second slot for
					// laboratorySlotPrice gems.
					if (this._bgResearchableMultiSearchObject.researchSlot == 1 &&
					    this._bgResearchableMultiSearchObject.mainResearchTime != 0)
					{
						TwoButtonPopup.InitArguments twoButtonInitArgument = new TwoButtonPopup.InitArguments();

						twoButtonInitArgument.titleText =
							LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_ConfirmTitle);

						twoButtonInitArgument.descText = LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequestAddSlotDesc);

						twoButtonInitArgument.resourceType = BasePopup.ResourceType.GEM;
						twoButtonInitArgument.firstButtonText = ConfigDataTable.instance.laboratorySlotPrice.ToString();
						twoButtonInitArgument.firstButtonClickHandler = ConfirmAddSlot;
						twoButtonInitArgument.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
						twoButtonInitArgument.secondButtonClickHandler = ClosePopup;

						PopupManager.instance.Enqueue<TwoButtonPopup>(twoButtonInitArgument, BasePopup.PopupType.NORMAL);
					}
					else if (this._bgResearchableMultiSearchObject.mainResearchTime == 0 ||
					    (this._bgResearchableMultiSearchObject.researchSlot > 1 &&
					    this._bgResearchableMultiSearchObject.subResearchTime == 0))
					{
						if (this._bgResearchableMultiSearchObject.mainResearchTime == 0)
						{
							this._bgResearchableMultiSearchObject.mainResearchingItemType = this._researchItemType;
						}
						else if(this._bgResearchableMultiSearchObject.researchSlot == 2 &&
							this._bgResearchableMultiSearchObject.subResearchTime == 0)
						{
							this._bgResearchableMultiSearchObject.subResearchingItemType = this._researchItemType;
						}
						else
						{
							return;
						}

						// If the laboratory starts the research, this window is popped and
						// LaboratoryWindow is set up again on the multi-search tab. If it does
						// not, the window stays open with no message.
						if (this._bgLaboratory.Research(ResearchType.MULTISEARCH))
						{
							WindowManager.instance.PopWindow();

							LaboratoryWindow.InitArguments initArg = new LaboratoryWindow.InitArguments();
							initArg.bgObject = this._bgLaboratory;

							initArg.laboratoryType = (int) LaboratoryWindow.LaboratoryPopType.MULTI_SEARCH;
							WindowManager.instance.GetWindow<LaboratoryWindow>().Init(initArg);

							NguiController.instance.SystemMessage(
								string.Format(LocalizationTable.instance.GetString(
									LocalizationType.SystemMessage_Research), 
									nextBgMultiSearchTable.name),
								5.0f);
						}
						else
						{
							return;
						}
					}
					else
					{
						// Every slot is busy with other items.
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Researching), 5.0f);
					}
				}
				else if (!isAether && researchCost > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
				}
				else if (isAether && researchCost > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughAetherCapacity), 5.0f);
				}
				else if(isAether)
				{
					int needResource = researchCost - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
					PopupHelper.instance.NeedResourcePopup(needResource, NguiController.CostType.AETHER, this.Research);
				}
				else 
				{
					int needResource = researchCost - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
					PopupHelper.instance.NeedResourcePopup(needResource, NguiController.CostType.NECTAR, this.Research);
				}
			}
			else
			{
				NguiController.instance.SystemMessage(
					string.Format(LocalizationTable.instance.GetString(
						LocalizationType.SystemMessage_UpgradeLaboratory), 
						nextBgMultiSearchTable.upgradeRequiredLaboratoryLevel),
					5.0f);
			}
		}

		/// <summary>
		/// Handler for the add-slot popup's gem button. The popup is removed first. Without enough
		/// gems, a message and a gem popup are shown. With enough, a slot is added and Research
		/// runs again so that the item can take it.
		/// </summary>
		void ConfirmAddSlot(object arg)
		{
			PopupManager.instance.Dequeue();

			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < ConfigDataTable.instance.laboratorySlotPrice)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
				PopupHelper.instance.NeedGemPopup();
			}
			else
			{
				this._bgResearchableMultiSearchObject.AddResearchSlot(null, null);
				Research();
			}
		}


		/// <summary>
		/// Cancel handler; it only removes the popup.
		/// </summary>
		void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
