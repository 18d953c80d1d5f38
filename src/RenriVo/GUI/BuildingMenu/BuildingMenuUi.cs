/*
 * Drives the action menu that pops up over a selected building. OpenBgMenu decides which buttons
 * to show from the building's type, its state and the game mode, and counts them in
 * _bgButtonCount. It prices them through SetCostUi, then centres the button grid and slides it
 * into view. While the menu is open, Update recomputes the gem price of each finish-now action
 * every frame and keeps discount-event and boosting-coupon markers in step with server time. Each
 * click handler opens a window or a confirmation popup, spends resources, reports the action to
 * the server, and most end by quitting select-move mode. OpenBgMenu switches buttons on but almost
 * never off, so a button stays active until DisableGameObject turns them all off again; the
 * _closeBgMenu flag pairs each open with one close.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Troop;
using Player.Vip;
using Player.Boosting;
using Player.ExpStones;
using Player.HeroQuest;
using Player.DailyMission;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using Hero = Player.Hero;
using LocalizationSystem;

namespace RenriVo.GUI.BuildingMenu
{
	public class BuildingMenuUi: MonoBehaviour {
		/// <summary>
		/// Set by OpenBgMenu when the building is mid rebuild, repair, removal or upgrade, or holds
		/// a sleeping hero. While it is true, Update recomputes the finish-now gem price every
		/// frame. Update clears it itself once none of those states holds any longer.
		/// </summary>
		private bool _needUpdate;
		/// <summary>
		/// True while the menu is closed. OpenBgMenu returns at once unless it is true and then
		/// clears it; CloseBgMenu does the reverse, so a second open or a second close in a row
		/// does nothing. CheckHeroTemple and the screenshot menus write it directly to force a
		/// rebuild or to keep the menu counted as open.
		/// </summary>
		private bool _closeBgMenu = true;
		/// <summary>
		/// Rate of the building-upgrade discount event found for the selected building. It
		/// discounts the multi-selection upgrade total and is shown on the upgrade markers;
		/// OpenBgMenu resets it to 0 before each lookup.
		/// </summary>
		private int _bgUpgradeDiscountRate;
		/// <summary>
		/// Rate of the instant-complete discount event, read while the building is upgrading;
		/// OpenBgMenu resets it to 0 on each open.
		/// </summary>
		private int _bgInstantCompleteDiscountRate;
		/// <summary>
		/// Rate of the troop instant-complete discount event, shown on the train-troop marker.
		/// </summary>
		private int _troopInstantCompleteDiscountRate;
        private BgMenuCallback _bgMenuCallback; 	
		/// <summary>
		/// Every child of the transform that holds bgInfoButton, gathered once in Init;
		/// DisableGameObject deactivates each entry.
		/// </summary>
		private List<GameObject> _menuButtons;
		/// <summary>
		/// Price of refilling the selected rechargeable, kept from menu build time so OnClickRefill
		/// can compare it with stored gold.
		/// </summary>
		private int _refillCost;
		/// <summary>
		/// Gold price of recharging every building that needs it, cached from GetCostToRechargeAll
		/// for OnClickRefillAll.
		/// </summary>
		private int _refillAllCost;
        /// <summary>
        /// Horizontal space given to one button when ChangeGridPosition centres the grid; changing
        /// it shifts every centred layout.
        /// </summary>
        public float hudIconWidth = 170.0f;

		#region Game Object
		
		public Animator infoAni;
		/// <summary>
		/// Every Animator under buttonParent, inactive ones included, gathered once in Init.
		/// Opening the menu plays Default on the active ones and closing plays NotUse.
		/// </summary>
		private Animator[] _animators;
		public GameObject buttonParent;
        public GameObject offset;
		public GameObject bgInfoButton;
		public GameObject bgRemoveButton;  
		public GameObject bgSellButton;
		public GameObject bgUpgradeButton; 		
		public GameObject bgUpgradeAndFinishButton;
		public GameObject bgUpgradeCancelButton;
		public GameObject bgUpgradeFinishButton;
		public GameObject bgCollectGoldButton;
		public GameObject bgCollectNectarButton;
		public GameObject bgCollectGemButton;
		public GameObject bgTrainTroopButton;
		public GameObject troopResearchButton;  
		public GameObject bgHeroSummonButton; 
		public GameObject bgShippingButton;  
		public GameObject bgRefillButton;   
		public GameObject bgRefillAllButton;
        public GameObject bgBuyAutoRefillButton;
        public GameObject bgExtendAutoRefillButton;
		public GameObject bgClearButton;   
		public GameObject bgRepairButton;
		public GameObject bgRepairCancelButton;
		public GameObject bgRepairFinishButton;
		public GameObject bgRebuildButton;
		public GameObject bgRebuildCancelButton;
		public GameObject bgRebuildFinishButton;
		public GameObject bgHeroManageButton;
		public GameObject placeHeroButton;
		public GameObject bgRemoveCancelButton;
		public GameObject bgRemoveFinishButton;
		public GameObject finishSleepButton;
		public GameObject heroInventoryButton;
		public GameObject heroCollectionButton;
		public GameObject socialResourceButton;
		public GameObject trainingButton;
		public GameObject bgRotateButton;
		public GameObject guildInfoButton;
		public GameObject donationButton;
		public GameObject donationDimButton;	
		public GameObject editModeButton;
		public GameObject cloudAltarButton;
		public GameObject guildTownInfoButton;
		public GameObject screenShotModeButton;
		public GameObject everyplayModeButton;
		public GameObject screenshotButton1;
		public GameObject screenShotButton2;
		public GameObject postButton;
		public GameObject comebackButton;
		public GameObject hellgateButton;
		public GameObject dailyMissionButton;
		public GameObject heroEnhanceButton;
		public GameObject heroEquipmentManageButton;
		public GameObject aetherCollectionButton;
		public GameObject termHeroInfoButton;
		public GameObject termGrowthHeroInfoButton;
		public GameObject heroShipButton;
		public GameObject multiSummonButton;
		public GameObject guildHeroPurchaseButton;
		public GameObject guildHeroManageButton;
		public GameObject multiSearchResearchButton;
		public GameObject summonDragonButton;
		public GameObject summonDragonEventGo;		
		public UITexture placedHeroImage;
		public UILabel expStoneCountLabel;
		public UIGrid bgButtonGrid;   
		public UILabel upgradeCost;
		public UISprite upgradeType;
		public UILabel upgradeAndFinishCostLabel;
		public UISprite upgradeAndFinishType;
		public UISprite upgradeFinishIcon;
		public UILabel upgradeFinishCost;
		public UISprite upgradeFinishCostType;
		public UILabel removeCost;
		public UISprite removeType;	
		public UILabel removeFinishCost;
		public UILabel refillCost;   
		public UISprite refillType;
		public UILabel refillAllCost;
		public UISprite refillAllType;
		public UILabel repairCost;
		public UISprite repairType;	
		public UILabel repairFinishCost;
		public UISprite repairFinishIcon;
		public UISprite repairFinishCostType;
		public UILabel rebuildCost;
		public UISprite rebuildType;	
		public UILabel rebuildFinishCost;
		public UILabel finishSleepCost;	
		public UILabel trainingCost;
		public UISprite trainingCostType;
		public UILabel multiSummonCostLabel;
		public UISprite multiSummonCostTypeSprite;

		#endregion
		#region Price of quick complete
		/// <summary>
		/// Gem prices to finish each timed action now. Update refreshes them every frame while
		/// _needUpdate holds, and the finish popups and their confirm handlers spend whichever
		/// value was computed last.
		/// </summary>
		private int _rebuildFinishGem;
		private int _repairFinishGem;
		private int _removeFinishGem;
		private int _upgradeFinishGem;
		private int _sleepFinishGem;
		#endregion
		
		
		public GameObject heroEnhanceEventGo;
		public GameObject bgUpgradeEventGo;
		public UILabel bgUpgradeEventLabel;
		public UILabel bgUpgradeRemainingTimeLabel;
		public GameObject bgUpgradeAndFinishEventGo;
		public UILabel bgUpgradeAndFinishEventLabel;
		public UILabel bgUpgradeAndFinishRemainingTimeLabel;
		public GameObject bgInstantCompleteEventGo;
		public UILabel bgInstantCompleteEventLabel;
		public UILabel bgInstantCompleteRemainingTimeLabel;
		public GameObject heroSummonEventGo;
		public GameObject heroMultiSummonEventGo;
		public GameObject heroMultiSummonVip3MarkGo;
		public GameObject troopResearchEventGo;
		public UILabel troopResearchEventLabel;
		public GameObject multiSearchResearchEventGo;
		public UILabel multiSearchResearchEventLabel;
		public GameObject troopInstantCompleteEventGo;
		public UILabel troopInstantCompleteEventLabel;
		public UILabel troopIntantCompleteRemainingTimeLabel;
		public GameObject expStoneGo;
		public UILabel levelUpLabel;
		/// <summary>
		/// Event objects cached when the menu is built. Update counts down to their endTime, and
		/// the upgrade and finish click handlers refuse to proceed once that time has passed.
		/// </summary>
		private DiscountBgUpgrade _discountBgUpgradeEvent;
		private BaseEvent _upgradeAndFinishEvent;
		private DiscountBgInstantComplete _discountBgInstantCompleteEvent;
		private DiscountTroopUpgrade _discountTroopUpgradeEvent;
		private DiscountTroopInstantComplete _discountTroopInstantComplete;
		/// <summary>
		/// Candidate discount events for the wall upgrade-and-finish button. CheckAvailableBgMenu
		/// rebuilds the list, sorts it by rate and keeps its first entry as _upgradeAndFinishEvent.
		/// </summary>
		private List<EventManager.appliedEventInfo> _upgradeAndFinishEventInfoList = new List<EventManager.appliedEventInfo>();
		#region BoostingCoupon Control
		public GameObject bgBoostingGo;
		public UILabel bgBoostingLabel;
		public UILabel bgBoostingRemainingTimeLabel;
		public GameObject troopBoostingGo;
		public UILabel troopBoostingLabel;
		public UILabel troopBoostingRemainingTimeLabel;
		/// <summary>
		/// Last remaining time written into each countdown label, so Update rewrites a label only
		/// when the value changes. The -1 start differs from any positive remaining time, so the
		/// first frame always writes.
		/// </summary>
		private long _oldBgUpgradeRemainingTime = -1;
		private long _oldBgInstantCompleteRemainingTime = -1;
		private long _oldTroopInstantCompleteRemainingTime = -1;
		/// <summary>
		/// Same caches for the two boosting-coupon timers. These start at 0, and only the building
		/// one is written to a label.
		/// </summary>
		private long _oldBgBoostingRemainingTime;
		private long _oldTroopBoostingRemainingTime;
		private long _oldUpgradeAndFinishEventRemainingTime = -1;
		public GameObject heroMultiSummonCouponGo;
		public GameObject heroSummonCouponEventGo;		
		public GameObject hellGateKeyCouponGo;
		public GameObject troopResearchSaleCouponGo;
		#endregion

        /// <summary>
        /// Guards Init so its setup runs once per component.
        /// </summary>
        private bool initComplete = false;

		public UILabel buildingLabel;
		/// <summary>
		/// Local position of the button grid. ChangeGridPosition moves the grid to the centred
		/// position and stores that value back here, so it is also the start point of the slide-up
		/// tween.
		/// </summary>
		private Vector3 _orgPos;
		/// <summary>
		/// Building the menu was last opened for. Every click handler and every per-frame price
		/// acts on it.
		/// </summary>
		public BgObject selectedBuilding;
		/// <summary>
		/// Number of buttons switched on for the current menu. ChangeGridPosition centres the grid
		/// from it, and 0 after a build means no menu is shown.
		/// </summary>
		private int _bgButtonCount;
		/// <summary>
		/// Half the next-level price, set when an upgrade or repair cancel popup opens;
		/// InitRefundCost resets it to 0.
		/// </summary>
		public int refundCost;
		/// <summary>
		/// Filled by the sellable building's Sell call in SellInit and read again by Sell after the
		/// player confirms; InitSellValue zeroes both.
		/// </summary>
		private int _sellPriceNectar;
		private int _sellPriceGold;

		/// <summary>
		/// Shortcut to the local player's data. It reads through Main on each access and caches
		/// nothing, so it always follows the current player data object.
		/// </summary>
		public PlayerData myPlayerData
		{
			get { return Main.instance.myPlayerDataManager.playerData; }
		}
		
		/// <summary>
		/// Building data of the local player, read through Main on each access like myPlayerData.
		/// </summary>
		public BgData bgData
		{
			get { return Main.instance.myPlayerDataManager.playerData.bgData; }
		}
		
		/// <summary>
		/// Lazy one-time setup, run from the first OpenBgMenu. It moves the middle offset on tall
		/// UI roots, records the grid's start position, and gathers the buttons and animators that
		/// later methods loop over.
		/// </summary>
		private void Init()
		{
		    if ( !initComplete )
            {
                // manualHeight of the NGUI root; the offset is moved only when this is above 720.
                int uiHeight = NguiController.instance.GetComponent<UIRoot>().manualHeight;

                // check device resolution for middle ui offset
                if (uiHeight > 720)
                {
                    offset.transform.localPosition = new Vector3(offset.transform.localPosition.x, offset.transform.parent.localPosition.y - (uiHeight - 720) / 2f, offset.transform.localPosition.z);
                    offset.transform.localPosition = new Vector3(offset.transform.localPosition.x, 0, offset.transform.localPosition.z);
                }

                // Captured before any ChangeGridPosition call, so it holds the grid position as
                // laid out in the scene.
                _orgPos = bgButtonGrid.transform.localPosition;

                _menuButtons = new List<GameObject>();

                // The parent of bgInfoButton is taken as the container of all menu buttons. A
                // button kept under another parent is not collected, so DisableGameObject would
                // not turn it off.
                for (int i = 0; i < bgInfoButton.transform.parent.childCount; i++)
                {
                    _menuButtons.Add(bgInfoButton.transform.parent.GetChild(i).gameObject);
                }

                // The true argument includes inactive children; most buttons are inactive at this
                // point and would otherwise be missed.
                _animators = buttonParent.GetComponentsInChildren<Animator>(true);

                initComplete = true;
            }
		}
		
		/// <summary>
		/// Unity calls this every frame while the menu object is active. The first block reprices
		/// the finish-now action, checking rebuild, repair, removal, upgrade and hero sleep in that
		/// order, so a building in several states is priced for the first match. The rest keeps
		/// coupon and event markers in line with server time.
		/// </summary>
		private void Update()
		{
			if (_needUpdate)
			{
				if (selectedBuilding is IBgRebuildable && (selectedBuilding as IBgRebuildable).isRebuilding)
				{
					// CalculateGemByTime turns the remaining time into a gem price. The label
					// turns red while the player holds fewer gems than that price and white once
					// they hold enough.
					_rebuildFinishGem = myPlayerData.basicData.CalculateGemByTime((selectedBuilding as IBgRebuildable).remainingBuildTime);
					rebuildFinishCost.text = _rebuildFinishGem.ToString();
					if(_rebuildFinishGem > myPlayerData.GetGem())
					{
						rebuildFinishCost.color = Color.red;
					}
					else
					{
					    rebuildFinishCost.color = Color.white;
					}
				}
				else if (selectedBuilding is IBgRepairable && (selectedBuilding as IBgRepairable).isBeingRepaired)
				{
					// In guild town and guild fort the price is in guild gems. The number is
					// computed the same way, and only the two icons change.
					_repairFinishGem =
						myPlayerData.basicData.CalculateGemByTime((selectedBuilding as IBgRepairable).remainingRepairTime);
					if (Main.instance.gameMode == Main.GameModeType.GUILD ||
					    Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						repairFinishIcon.spriteName = "HudBgMenuIcon_guildGem";
						repairFinishCostType.spriteName = "CommonIcon_Resource_Guildgem";
					}
					else
					{
						repairFinishIcon.spriteName = "HudBgMenuIcon_Gem";
						repairFinishCostType.spriteName = "CommonIcon_Resource_Gem";
					}
					repairFinishCost.text = _repairFinishGem.ToString();
					if (_repairFinishGem > myPlayerData.GetGem())
					{
						repairFinishCost.color = Color.red;
					}
					else
					{
					    repairFinishCost.color = Color.white;
					}
				}
				else if (selectedBuilding is IBgRemovable && (selectedBuilding as IBgRemovable).isBeingRemove)
				{
					_removeFinishGem = myPlayerData.basicData.CalculateGemByTime((selectedBuilding as IBgRemovable).remainingRemoveTime);
					removeFinishCost.text = _removeFinishGem.ToString();
					if(_removeFinishGem > myPlayerData.GetGem())
					{
						removeFinishCost.color = Color.red;
					}
					else
					{
					    removeFinishCost.color = Color.white;
					}
				}
				else if (selectedBuilding is IBgUpgradable && (selectedBuilding as IBgUpgradable).isBeingUpgraded)
				{
					// The time-based price is cut below by the instant-complete discount rate for
					// this building type. GetAppliedEvent is queried every frame, so an event that
					// starts or ends while the menu is open changes the shown price at once.
					_upgradeFinishGem = myPlayerData.basicData.CalculateGemByTime((selectedBuilding as IBgUpgradable).remainingUpgradeTime);

					// Bg InstantComplete Event Discount
					_upgradeFinishGem = EventManager.instance.CalcDiscountedValue(_upgradeFinishGem, EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, selectedBuilding.bgType.ToString()).rate);

					upgradeFinishCost.text = _upgradeFinishGem.ToString();
					if (Main.instance.gameMode == Main.GameModeType.GUILD ||
					    Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						upgradeFinishIcon.spriteName = "HudBgMenuIcon_guildGem";
						upgradeFinishCostType.spriteName = "CommonIcon_Resource_Guildgem";
					}
					else
					{
						upgradeFinishIcon.spriteName = "HudBgMenuIcon_Gem";
						upgradeFinishCostType.spriteName = "CommonIcon_Resource_Gem";
					}
					if (_upgradeFinishGem > myPlayerData.GetGem())
					{
						upgradeFinishCost.color = Color.red;
					}
					else
					{
					    upgradeFinishCost.color = Color.white;
					}
				}
				else if (selectedBuilding is BgHeroTemple && myPlayerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id) != null &&
                         myPlayerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id).sleepStartTime != 0)
				{
					long remainingTime = TimerManager.instance.GetRemainingTime(
						Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(
							selectedBuilding.id).GetSleepTimerID());
					_sleepFinishGem =
						Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainingTime);
					finishSleepCost.text = _sleepFinishGem.ToString();
					if(_sleepFinishGem > myPlayerData.GetGem())
					{
						finishSleepCost.color = Color.red;
					}
					else
					{
					    finishSleepCost.color = Color.white;
					}
				}
				else
				{
					// None of the timed states holds any more, so per-frame pricing stops until
					// the next OpenBgMenu sets the flag again.
					_needUpdate = false;
				}
			}
			
			// Boosting Coupon Control			
			// BG GemSave
			if (bgBoostingGo.activeInHierarchy)
				if(myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BG_QC))
				{
					long boostingCouponRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(
						myPlayerData.boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.BG_QC));
					if(boostingCouponRemainingTime > 0)
					{
						if(_oldBgBoostingRemainingTime != boostingCouponRemainingTime)
						{
							_oldBgBoostingRemainingTime = boostingCouponRemainingTime;
							bgBoostingRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgBoostingRemainingTime));
						}
					}
					else
					{
						bgBoostingGo.SetActive(false);	
					}
			}
			
			// UNIT GemSave
			if (troopBoostingGo.activeInHierarchy)
				if(myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.TROOP_QC))
				{
					long boostingCouponRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(
						myPlayerData.boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.TROOP_QC));
					if(boostingCouponRemainingTime <= 0)
					{
						troopBoostingGo.SetActive(false);	
					}
			}
			
			// ProbabilitySummon Boosting Coupon
			if (heroSummonCouponEventGo.activeInHierarchy || heroMultiSummonCouponGo.activeInHierarchy)
			{
				if(myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.HERO_SUMMON_UP))
				{
					long boostingCouponRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(
						myPlayerData.boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.HERO_SUMMON_UP));
					if(boostingCouponRemainingTime <= 0)
					{
						heroSummonCouponEventGo.SetActive(false);
						heroMultiSummonCouponGo.SetActive(false);
					}
				}
			}
			
			// HELLGATE_KEY_DC
			if (hellGateKeyCouponGo.activeInHierarchy)
				if (myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.HELLGATE_KEY_DC))
				{
					long boostingCouponRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(
						myPlayerData.boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.HELLGATE_KEY_DC));
					if(boostingCouponRemainingTime <= 0)
					{
						hellGateKeyCouponGo.SetActive(false);
					}
				}
			
			// RESEARCH_DC
			if (troopResearchSaleCouponGo.activeInHierarchy)
				if(myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.RESEARCH_DC))
				{
					long boostingCouponRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(
						myPlayerData.boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.RESEARCH_DC));
					if(boostingCouponRemainingTime <= 0)
					{
						troopResearchSaleCouponGo.SetActive(false);
					}
				}
			
			// Events 
			if (_discountBgUpgradeEvent != null && bgUpgradeEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountBgUpgradeEvent.endTime);
				if (remainingTime > 0)
				{
					if (_oldBgUpgradeRemainingTime != remainingTime)
					{
						_oldBgUpgradeRemainingTime = remainingTime;
						bgUpgradeRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgUpgradeRemainingTime));
					}
				}
				else
				{
					bgUpgradeEventGo.SetActive(false);	// Refresh on next call.
				}
			}
			// Instant-complete event countdown, cached while the building is upgrading.
			if (_discountBgInstantCompleteEvent != null && bgInstantCompleteEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountBgInstantCompleteEvent.endTime);
				if(remainingTime > 0)
				{
					if (_oldBgInstantCompleteRemainingTime != remainingTime)
					{
						_oldBgInstantCompleteRemainingTime = remainingTime;
						bgInstantCompleteRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgInstantCompleteRemainingTime));
					}
				}
				else
				{
					bgInstantCompleteEventGo.SetActive(false);	// Refresh on next call.
				}
			}
			// Troop instant-complete event countdown on the train-troop button.
			if (_discountTroopInstantComplete != null && troopInstantCompleteEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountTroopInstantComplete.endTime);
				if(remainingTime > 0)
				{
					if (_oldTroopInstantCompleteRemainingTime != remainingTime)
					{
						_oldTroopInstantCompleteRemainingTime = remainingTime;
						troopIntantCompleteRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldTroopInstantCompleteRemainingTime));
					}
				}
				else
				{
					troopInstantCompleteEventGo.SetActive(false);	// Refresh on next call.
				}
			}	
			// Countdown for the lowest-rate event that CheckAvailableBgMenu picked for the wall
			// upgrade-and-finish button.
			if (_upgradeAndFinishEvent != null && bgUpgradeAndFinishEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_upgradeAndFinishEvent.endTime);
				if(remainingTime > 0)
				{
					if (_oldUpgradeAndFinishEventRemainingTime != remainingTime)
					{
						_oldUpgradeAndFinishEventRemainingTime = remainingTime;
						bgUpgradeAndFinishRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldUpgradeAndFinishEventRemainingTime));
					}
				}
				else
				{
					bgUpgradeAndFinishEventGo.SetActive(false);	// Refresh on next call.
				}
			}
		}
		
		/// <summary>
		/// Builds the menu for currentBuilding. A busy building (upgrading, repairing, rebuilding
		/// or being removed) gets a short fixed button set and starts per-frame pricing; any other
		/// building goes through CheckAvailableBgMenu. The disableInformationUiInstantly argument
		/// is not read here.
		/// </summary>
		public void OpenBgMenu(BgObject currentBuilding, bool disableInformationUiInstantly = false)
		{
			// Ignored while the menu is already open or when no building is given; CheckHeroTemple
			// sets _closeBgMenu first to force a rebuild for the same building.
			if (!_closeBgMenu || currentBuilding == null)
				return;
			_closeBgMenu = false;
			
            if ( !initComplete )
			    Init();
			
			// StopActivatedCoroutines is handed DisableGameObject, so a run of it that would
			// switch every button and this object off is stopped before new buttons are switched
			// on.
			GetComponent<CallbackInterval>().StopActivatedCoroutines(DisableGameObject);
			
			// Discount state from the previously shown building is cleared before this building's
			// events are looked up.
			_bgUpgradeDiscountRate = 0;
			_bgInstantCompleteDiscountRate = 0;
			_discountBgUpgradeEvent = null;
			
			selectedBuilding = currentBuilding;
			    
			// Level 0 or below is shown as level 1, for a building still in first construction. A
			// building that is not upgradable, or a level-1 one with no next level, shows its name
			// alone. Anything else shows name and level; for example, level 4 fills
			// BuildHud_NameLevel with 4.
			if (currentBuilding.bgProductTable.level <= 0)
				buildingLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_NameLevel), currentBuilding.bgProductTable.name, 1);
			else if (currentBuilding.bgProductTable.level == 0 || !(currentBuilding is IBgUpgradable) ||
			         currentBuilding.bgProductTable.level == 1 && (currentBuilding as IBgUpgradable).nextLevelBgProductTable == null)
				buildingLabel.text = selectedBuilding.bgProductTable.name;
			else
				buildingLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_NameLevel), selectedBuilding.bgProductTable.name, selectedBuilding.bgProductTable.level);
			
			// Each as-cast is null when the building lacks that interface, and the branches below
			// test for null before reading state.
			IBgUpgradable buildingInfoUpgradable = currentBuilding as IBgUpgradable;
			IBgRepairable buildingInfoRepairable = currentBuilding as IBgRepairable;
			IBgRebuildable buildingInfoRebuildable = currentBuilding as IBgRebuildable;
		    IBgRemovable buildingInfoRemovable = currentBuilding as IBgRemovable;
			
			// When visiting another player, only an information button can appear, and only for an
			// informable building.
			if (Main.instance.gameMode == Main.GameModeType.VISIT)
			{
				bool isBgInfoButtonActive = currentBuilding is IBgInformable;
				if (isBgInfoButtonActive)
				{
					_bgButtonCount = 1;
					bgInfoButton.SetActive(isBgInfoButtonActive);
				}
			}
			else
			{
				// In guild town and guild fort only the guild master may act on buildings. Other
				// members get view-only button sets with smaller counts.
				bool isAvailable = true;
				if (Main.instance.gameMode == Main.GameModeType.GUILD || 
				    Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
				{
					if(!myPlayerData.basicData.isMaster)
						isAvailable = false;
				}
				
				// Upgrade in progress: info, cancel and finish make 3 buttons, or info alone for a
				// non-master. Further buttons are added for building types whose function stays
				// usable while upgrading.
				if (buildingInfoUpgradable != null && buildingInfoUpgradable.isBeingUpgraded)
				{
					bgInfoButton.SetActive(true);
					bgUpgradeCancelButton.SetActive(isAvailable);
					bgUpgradeFinishButton.SetActive(isAvailable);
					_bgButtonCount = 3;
					if(!isAvailable)
						_bgButtonCount = 1;
					
					// Turns on Update's per-frame finish price for the upgrade.
					_needUpdate = true;
					bool isShowButtonSocialResource = currentBuilding is BgTownHall;
					if( isShowButtonSocialResource)
					{
						++_bgButtonCount;
						socialResourceButton.SetActive(isShowButtonSocialResource);
					}
					bool isShowButtonTraining = currentBuilding is BgLaboratory && currentBuilding.bgProductTable.level > 0;
					if (isShowButtonTraining)
					{
						++_bgButtonCount;
						trainingButton.SetActive(isShowButtonTraining);
						// The training button shows the town hall's capacity as a nectar cost.
						SetCostUi(currentBuilding.bgData.cachedBgTownHall.bgProductTable.capacity, NguiController.CostType.NECTAR, trainingCostType, trainingCost);
					}
					
					bool isShowbgShippingButton = currentBuilding is BgArmy;
					if( isShowbgShippingButton && (currentBuilding as BgArmy).isRepaired)
					{
                        ++_bgButtonCount;
						bgShippingButton.SetActive(isShowbgShippingButton);
					}
					
					// Only one button is counted here, although either the donation button or its
					// dimmed version is switched on. A player whose guildUid is not above 0 gets
					// the dimmed one.
					bool isShowGuildInfo = currentBuilding is BgGuildHall;
					if( isShowGuildInfo && (currentBuilding as BgGuildHall).isRepaired)
					{
						++_bgButtonCount;
						
						if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)			
						{
							donationButton.SetActive(true);
							donationDimButton.SetActive(false);
						}
						else
						{
							donationButton.SetActive(false);
							donationDimButton.SetActive(true);
						}	
					}
					
					// Instant-complete discount for this building type. A boosting coupon turns on
					// bgBoostingGo and an event turns on bgInstantCompleteEventGo. When both
					// apply, only the event label gets text, because of the else-if.
					EventManager.appliedEventInfo upgradeFtEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, currentBuilding.bgType.ToString());
					bgBoostingGo.SetActive(!(upgradeFtEventInfo.boostingType == BoostingCouponType.NONE));
					bgInstantCompleteEventGo.SetActive(!(upgradeFtEventInfo.eventId == null));
					_bgInstantCompleteDiscountRate = upgradeFtEventInfo.rate;
					if (upgradeFtEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(upgradeFtEventInfo.eventId))
					{
						// Cached so Update can count down to its end and
						// OnClickFinishUpgradeButton can block the finish once the event has
						// ended.
						_discountBgInstantCompleteEvent = EventManager.instance.buildModeEvent[upgradeFtEventInfo.eventId] as DiscountBgInstantComplete;
						bgInstantCompleteEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), upgradeFtEventInfo.rate);
					}
					else if (upgradeFtEventInfo.boostingType != BoostingCouponType.NONE)
					{
						bgBoostingLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), upgradeFtEventInfo.rate);
					}
				}
				else if (buildingInfoRepairable != null && buildingInfoRepairable.isBeingRepaired)
				{
					bgInfoButton.SetActive(true);
					bgRepairCancelButton.SetActive(isAvailable);
					bgRepairFinishButton.SetActive(isAvailable);
                    _bgButtonCount = 3;
					if(!isAvailable)
						_bgButtonCount = 1;
					
					_needUpdate = true;
				}
				else if (buildingInfoRebuildable != null && buildingInfoRebuildable.isRebuilding)
				{
					bgInfoButton.SetActive(true);
					bgRebuildCancelButton.SetActive(isAvailable);
					bgRebuildFinishButton.SetActive(isAvailable);
                    _bgButtonCount = 3;
					if(!isAvailable)
						_bgButtonCount = 1;
					
					_needUpdate = true;
				}	
				else if(buildingInfoRemovable != null && buildingInfoRemovable.isBeingRemove)
				{
					bgRemoveCancelButton.SetActive(isAvailable);
					bgRemoveFinishButton.SetActive(isAvailable);
                    _bgButtonCount = 2;
					if (currentBuilding is BgObstacle)
					{
						BgObstacle bgObstacle = currentBuilding as BgObstacle;
						if (bgObstacle.bgType == BgType.ADOBSTACLE)
						{
							bgRemoveCancelButton.SetActive(false);
							_bgButtonCount = 1;
						}
					}
					if(!isAvailable)
						_bgButtonCount = 0;
					
					_needUpdate = true;
				}
                else
                {
                    // An idle building gets its full per-type button set there, and that method
                    // also recounts _bgButtonCount from 0.
                    CheckAvailableBgMenu(currentBuilding);
                }
			}
			
			// The menu is shown only when at least one button is on. Outside visits, the tile
			// overlay is unhidden and the deployable area refreshed for the selection.
			if (_bgButtonCount > 0)
			{
				buildingLabel.gameObject.SetActive(true);
                RefreshBgMenuButton();
				
				if (Main.instance.gameMode != Main.GameModeType.VISIT)
				{
					TileRefreshManager.instance.hideMode = false;
					Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(true);
				}
			}
			else if (Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.GUILD)
			{
				NguiController.instance.SystemMessage(currentBuilding.bgProductTable.desc);
				Main.instance.currentController.QuitSelectMoveMode();
			}
			
			// Faces and towers leave the build HUD visible; any other building hides it while the
			// menu is up, and CloseBgMenu shows it again.
			if (currentBuilding.bgType != BgType.FACE && currentBuilding.bgType != BgType.TOWER)
			{
				NguiController.instance.hideBuildHudAll = true;
			}
		}

        /// <summary>
        /// Shows the menu in its current layout. It centres the grid for _bgButtonCount, snaps each
        /// active button animator to Default, then replays the tween that slides the grid 200 units
        /// up from its centred position.
        /// </summary>
        private void RefreshBgMenuButton()
        {
            ChangeGridPosition(_bgButtonCount);
            gameObject.SetActive(true);

            foreach (var animator in _animators)
            {
                if ( animator.gameObject.activeInHierarchy )
                {
                    // Play followed by Update with the frame delta applies the Default state right
                    // away, not on the animator's next tick.
                    animator.Play( "Default" );
                    animator.Update( Time.deltaTime );
                }
            }

            // ChangeGridPosition has just stored the centred position in _orgPos, so the tween
            // runs from there to 200 units above it.
            bgButtonGrid.GetComponent<TweenPosition>().Reset();
            bgButtonGrid.GetComponent<TweenPosition>().from = _orgPos;
            bgButtonGrid.GetComponent<TweenPosition>().to = new Vector3(_orgPos.x, _orgPos.y + 200.0f, _orgPos.z);
            bgButtonGrid.GetComponent<TweenPosition>().Play();
        }

        /// <summary>
        /// Chooses buttons for a building that is not busy. A multi-selection in multi-move mode
        /// gets only rotate and upgrade buttons and returns early, and an unrepaired building stops
        /// after its repair button. Otherwise each check below adds one building type's buttons and
        /// increments _bgButtonCount per button, so several checks can add to the same building.
        /// </summary>
        private void CheckAvailableBgMenu(BgObject currentBuilding)
        {
            // The grid goes back to its stored position before the button count is rebuilt from 0.
            bgButtonGrid.transform.localPosition = new Vector3(_orgPos.x, _orgPos.y, _orgPos.z);
            // Default cost type, taken from the current level's table. Later branches replace it
            // with the repair, recharge or next-level type before pricing their own buttons.
            NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(currentBuilding.bgProductTable);
            _bgButtonCount = 0;
            bool isAvailable = true;
            if (Main.instance.gameMode == Main.GameModeType.GUILD ||
                Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                if (!myPlayerData.basicData.isMaster)
                    isAvailable = false;
            }
            // Multi selectable objects check
            if (currentBuilding is BgTileObject && currentBuilding is IBgMultiSelectable)
            {
                bool isActiveMultiSelect = (currentBuilding as BgTileObject).bgMultiSelectableObject.isActiveMultiSelect;
                bool isMultiMode = Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE ||
                                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE_DRAG;
                // In guild fort, multi-selection buttons are dropped when an upgrade would need a
                // higher town hall level, or when the player is not the master.
                if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
                {
                    IBgUpgradable bgUpgradable = currentBuilding as IBgUpgradable;
                    if (bgUpgradable != null && bgUpgradable.nextLevelBgProductTable != null)
                    {
                        UpgradeResultType isUpgradeAble = currentBuilding.bgData.IsUpgradeAllowed(currentBuilding, true);
                        if (isUpgradeAble == UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)
                        {
                            isActiveMultiSelect = false;
                        }
                    }

                    if (!myPlayerData.basicData.isMaster)
                        isActiveMultiSelect = false;
                }

                // Used only while multi-selection is active and the controller is in a multi-move
                // or multi-drag state. Otherwise the single-building buttons below are used.
                if ( isActiveMultiSelect && isMultiMode )
                {
                    if (isAvailable)
                    {
                        // Rotation is offered in every mode except guild fort.
                        if (Main.instance.gameMode != Main.GameModeType.GUILD_FORT)
                        {
                            ++_bgButtonCount;
                            bgRotateButton.SetActive(isMultiMode);
                        }
                        bgUpgradeEventGo.SetActive(false);
                        bgUpgradeAndFinishEventGo.SetActive(false);
                        // An upgrade discount event marks both upgrade buttons with its rate.
                        // Without one, an instant-complete event or coupon marks only the
                        // upgrade-and-finish button.
                        EventManager.appliedEventInfo upgradeEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, currentBuilding.bgType.ToString());
                        if (upgradeEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(upgradeEventInfo.eventId))
                        {
                            _discountBgUpgradeEvent = EventManager.instance.buildModeEvent[upgradeEventInfo.eventId] as DiscountBgUpgrade;
                            _bgUpgradeDiscountRate = upgradeEventInfo.rate;
                            bgUpgradeEventGo.SetActive(true);
                            bgUpgradeEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
                            bgUpgradeAndFinishEventGo.SetActive(true);
                            bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
                        }
                        else
                        {
                            upgradeEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, currentBuilding.bgType.ToString());
                            if (upgradeEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(upgradeEventInfo.eventId))
                            {
                                bgUpgradeAndFinishEventGo.SetActive(true);
                                _discountBgInstantCompleteEvent = EventManager.instance.buildModeEvent[upgradeEventInfo.eventId] as DiscountBgInstantComplete;
                                bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), upgradeEventInfo.rate);
                            }
                            else if (upgradeEventInfo.boostingType != BoostingCouponType.NONE)
                            {
                                bgUpgradeAndFinishEventGo.SetActive(true);
                                bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), upgradeEventInfo.rate);
                            }
                        }

                        // Totals the upgrade cost over the selected group. A CostType of NONE
                        // means nothing in the group can be upgraded, so no upgrade button
                        // appears.
                        BgMultiSelectableObject.MultiSelectionResourceInfo multiSelectionResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
                        if (multiSelectionResourceInfo.costType != NguiController.CostType.NONE)
                        {
                            ++_bgButtonCount;
                            // The group total is cut by the upgrade discount rate found above, or
                            // by 0 when no event applies.
                            SetCostUiForMulti(EventManager.instance.CalcDiscountedValue(multiSelectionResourceInfo.costValue, _bgUpgradeDiscountRate), multiSelectionResourceInfo.costType, upgradeType, upgradeCost);
                            bgUpgradeButton.SetActive(isMultiMode);

                            // 성벽의 경우 업글 + 중복건축 활성화
                            if (multiSelectionResourceInfo.costType != NguiController.CostType.GEM &&
                                selectedBuilding.bgType == Player.Bg.BgType.WALL || selectedBuilding.bgType == Player.Bg.BgType.GUILDWALL)
                            {
                                ++_bgButtonCount;
                                SetCostUiForMulti(bgData.GetUpgradeAndFinishCost(multiSelectionResourceInfo.costType,multiSelectionResourceInfo.bgObjectList),
                                    NguiController.CostType.GEM, upgradeAndFinishType, upgradeAndFinishCostLabel);
                                bgUpgradeAndFinishButton.SetActive(isMultiMode);
                            }
                        }
                    }
                    // The multi-selection menu is complete here; none of the single-building
                    // buttons below are added.
                    return;
                }

            }

			// Informable buildings always get the info button, whatever the player's role.
			bool isBgInfoButtonActive = currentBuilding is IBgInformable;
			if (isBgInfoButtonActive)
			{
				++_bgButtonCount;
				bgInfoButton.SetActive(isBgInfoButtonActive);
			}
			
			// The builder's hut gives access to edit mode, and only to an acting player.
			bool isBgEditModeButtonActive = currentBuilding is BgBuildersHut;
			if (isBgEditModeButtonActive)
			{
				if (isAvailable) {
					++_bgButtonCount;
					editModeButton.SetActive(isBgEditModeButtonActive);
				}
			}
			
			bool isBgGuildInfoButtonActive = currentBuilding is BgGuildTownHall;
			if (isBgGuildInfoButtonActive)
			{
				++_bgButtonCount;
				guildTownInfoButton.SetActive(isBgGuildInfoButtonActive);
			}
			
			// An unrepaired building offers repair and nothing after it. The return skips removal,
			// selling, upgrades and every per-type button, so only the info, edit-mode and guild
			// town info buttons above can join it.
			IBgRepairable buildingRepairable = currentBuilding as IBgRepairable;
			if (buildingRepairable != null)
			{
				bool bgRepairButtonActive = false == buildingRepairable.isRepaired;
				
				if (bgRepairButtonActive && isAvailable) 
				{
					++_bgButtonCount;
					bgRepairButton.SetActive(bgRepairButtonActive);
					
					// Repair is priced from the table of the next level after the current one;
					// GetRepairPrice takes its first positive price among gold, nectar and star.
					BgProductTable repairTable = bgData.GetNextUpgradeBgProductTable(currentBuilding.bgProductTable);
					costType = NguiController.instance.CheckCostTypeByBg(repairTable);
					int price = GetRepairPrice(repairTable);
					
					SetCostUi(price, costType, repairType, this.repairCost);
					return;
				}
			}
			
			// Removal is never offered in guild modes.
			bool isBgRemoveButtonActive = currentBuilding is IBgRemovable &&
				!(Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT);
			
			if (isBgRemoveButtonActive && isAvailable)
			{
				++_bgButtonCount;
				// Removal shows the larger of the gold and nectar prices, with the current level's
				// cost type. For example, priceGold 0 and priceNectar 300 give 300.
				int rebuildPrice = Mathf.Max(currentBuilding.bgProductTable.priceGold,
					currentBuilding.bgProductTable.priceNectar);
				
				SetCostUi(rebuildPrice, costType, removeType, removeCost);
				bgRemoveButton.SetActive(isBgRemoveButtonActive);
			}	
			
			bool isBgSellButtonActive = currentBuilding is IBgSellable;
			if (isBgSellButtonActive && isAvailable)
			{
				++_bgButtonCount;
				bgSellButton.SetActive(isBgSellButtonActive);
			}		
			
			// Refill : IBgRechargable Objects (BgTrap)
			if (IsShowRechargeButton(currentBuilding) && isAvailable)
			{
				var currentRechagable = currentBuilding as IBgRechargeable;
				
				if (!currentRechagable.isCharged)
				{
					++_bgButtonCount;
					_refillCost = currentRechagable.GetRechargeCost();
					costType = NguiController.instance.CheckRechargeCostTypeByBg(currentBuilding.bgProductTable);
					
					SetCostUi(_refillCost, costType, refillType, refillCost);
					bgRefillButton.SetActive(!currentRechagable.isCharged);
				}
				
				if (myPlayerData.bgData.IsRechargeRequiredBgExist())
				{
					++_bgButtonCount;
					bgRefillAllButton.SetActive(true);
					
					int rechargeAllCost;
					myPlayerData.bgData.GetCostToRechargeAll(out rechargeAllCost);
					
					_refillAllCost = rechargeAllCost;
					costType = NguiController.CostType.GOLD;
					
					SetCostUi(_refillAllCost, costType, refillAllType, refillAllCost);
				}
			}
			
			// For a rechargeable building, exactly one of buy and extend shows: buy while auto
			// recharge is off and extend while it is on. The manual refill buttons above appear
			// only in the first case.
			if (IsShowBuyAutoRechargeButton(currentBuilding))
			{
				++_bgButtonCount;
				bgBuyAutoRefillButton.SetActive(true);
			}
			
			if (IsShowExtendAutoRechargeButton(currentBuilding))
			{
				++_bgButtonCount;
				bgExtendAutoRefillButton.SetActive(true);
			}
			
			bool buildingUpgradable = currentBuilding is IBgUpgradable;
			// In guild fort, upgrading is hidden when the town hall level is too low for the next
			// level.
			if (buildingUpgradable && Main.instance.gameMode == Main.GameModeType.GUILD_FORT && (currentBuilding as IBgUpgradable).nextLevelBgProductTable != null)
			{
				UpgradeResultType isUpgradeAble = currentBuilding.bgData.IsUpgradeAllowed(currentBuilding, true);
				if (isUpgradeAble == UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)
				{
					buildingUpgradable = false;
				}
			}
			// The upgrade button needs an upgradable building with a next-level table and an
			// acting player.
			if (buildingUpgradable && bgData.GetNextUpgradeBgProductTable(currentBuilding.bgProductTable) != null && isAvailable )
			{
				// A fresh list for each build, so event candidates from a previously shown
				// building do not carry over.
				_upgradeAndFinishEventInfoList = new List<EventManager.appliedEventInfo>();
				bgUpgradeEventGo.SetActive(false);
				bgUpgradeAndFinishEventGo.SetActive(false);
				++_bgButtonCount;
				// GetDiscountedUpgradePrice returns the price already discounted, and the shown
				// cost type comes from the next level's table.
				int discountedUpgradePrice = bgData.GetDiscountedUpgradePrice(selectedBuilding);
				BgProductTable nextLevelBgProductTable = (currentBuilding as IBgUpgradable).nextLevelBgProductTable;
				if (nextLevelBgProductTable != null)
					costType = NguiController.instance.CheckCostTypeByBg(nextLevelBgProductTable);
				SetCostUi(discountedUpgradePrice, costType, upgradeType, upgradeCost);
				bgUpgradeButton.SetActive(buildingUpgradable);
				
				// An upgrade discount event is cached for the countdown and the expiry check. It
				// is also a candidate for the upgrade-and-finish marker.
				EventManager.appliedEventInfo upgradeEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, currentBuilding.bgType.ToString());
				if (upgradeEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(upgradeEventInfo.eventId))
				{
					_upgradeAndFinishEventInfoList.Add(upgradeEventInfo);
					_discountBgUpgradeEvent = EventManager.instance.buildModeEvent[upgradeEventInfo.eventId] as DiscountBgUpgrade;
					_bgUpgradeDiscountRate = upgradeEventInfo.rate;
					bgUpgradeEventGo.SetActive(true);
					bgUpgradeEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
				}
				
				// Upgrade + InstantComplete for walls
				if (costType != NguiController.CostType.GEM && 
				    selectedBuilding.bgType == BgType.WALL || selectedBuilding.bgType == BgType.GUILDWALL)
				{
					++_bgButtonCount;
					SetCostUi(bgData.GetUpgradeAndFinishCost(selectedBuilding), NguiController.CostType.GEM, upgradeAndFinishType, upgradeAndFinishCostLabel);
					bgUpgradeAndFinishButton.SetActive(buildingUpgradable);
					
					// Only build mode looks for an instant-complete event for the combined button.
					if (Main.instance.gameMode == Main.GameModeType.BUILD)
					{
						upgradeEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, currentBuilding.bgType.ToString());
						if (upgradeEventInfo.eventId != null)
						{
							_upgradeAndFinishEventInfoList.Add(upgradeEventInfo);
						}
						// Sort Ascending
						if (_upgradeAndFinishEventInfoList.Count > 0)
						{
							_upgradeAndFinishEventInfoList.Sort((cmp1, cmp2) =>
							{
							    if (cmp2.rate == cmp1.rate)
							        return -1;
							    return cmp1.rate.CompareTo(cmp2.rate);
							});
							_upgradeAndFinishEvent = EventManager.instance.buildModeEvent[_upgradeAndFinishEventInfoList[0].eventId];
							if (_upgradeAndFinishEventInfoList.Count > 0)
							{
								bgUpgradeAndFinishEventGo.SetActive(true);
								bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), _upgradeAndFinishEventInfoList[0].rate);
							}
						}
					}
				}
			}
			// Two buttons are counted: guild info, and either the donation button or its dimmed
			// version depending on guild membership.
			BgGuildHall buildingGuildHall = currentBuilding as BgGuildHall;
			if (buildingGuildHall != null)
			{
				++_bgButtonCount;
				guildInfoButton.SetActive(true);
				++_bgButtonCount;
				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)			
				{
					donationButton.SetActive(true);
					donationDimButton.SetActive(false);
				}
				else
				{
					donationButton.SetActive(false);
					donationDimButton.SetActive(true);
				}		
			}
			
			// A resource building gets one collect button for each of gold, nectar and aether
			// whose capacity is not 0.
			BgResource buildingResource = currentBuilding as BgResource;
			if (buildingResource != null)
			{
				bool isGoldCollectingButtonActive = 0 != buildingResource.goldCapacity;
				if(isGoldCollectingButtonActive)
				{
					++_bgButtonCount;
					bgCollectGoldButton.SetActive(isGoldCollectingButtonActive);
				}
				
				bool isNectarCollectingButtonActive = 0 != buildingResource.nectarCapacity;
				if(isNectarCollectingButtonActive)
				{
					++_bgButtonCount;
					bgCollectNectarButton.SetActive(isNectarCollectingButtonActive);
				}
				
				bool isAetherCollectingButtonActive = 0 != buildingResource.aetherCapacity;
				if(isAetherCollectingButtonActive)
				{
					++_bgButtonCount;
					aetherCollectionButton.SetActive(isAetherCollectingButtonActive);
				}
			}
			
			// The god statue collects gems through the same collect handler.
			bool isWingedAltarCollectingButtonActive = currentBuilding is BgGodStatue;
			if (isWingedAltarCollectingButtonActive)
			{
				++_bgButtonCount;
				bgCollectGemButton.SetActive(isWingedAltarCollectingButtonActive);
			}
			
			// Army buildings get the shipping button; the rebuild check below may hide it again.
			bool isShippingButtonActive = currentBuilding is BgArmy;
			if(isShippingButtonActive)
			{
				++_bgButtonCount;
				bgShippingButton.SetActive(isShippingButtonActive);
			}
			
			// On the hero altar, an active summon coupon takes priority over events. Otherwise the
			// first hero event running now (started before and ending after server time) of the
			// probability or discount type shows the event marker.
			bool isHeroAltarActive = currentBuilding is BgHeroAltar;
			if (isHeroAltarActive)
			{
				++_bgButtonCount;
				bgHeroSummonButton.SetActive(isHeroAltarActive);
				heroSummonEventGo.SetActive(false);
                heroSummonCouponEventGo.SetActive(false);
				if(Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.HERO_SUMMON_UP))
				{
					heroSummonCouponEventGo.SetActive(true);
				} 
				else if (EventManager.instance.heroEvent.Count > 0)
				{
				    foreach (KeyValuePair<string, BaseEvent> eventItem in EventManager.instance.heroEvent)
				    {
				        if (eventItem.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
				            eventItem.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				        {
				            if (eventItem.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
				            {
				                heroSummonEventGo.SetActive(true);
				                break;
				            }
				            else if (eventItem.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON)
				            {
				                heroSummonEventGo.SetActive(true);
				                break;
				            }
				        }
				    }
				}
			}

			// On the guild altar the master gets the hero purchase button and every other member
			// the guardian management button.
			var isMaster = myPlayerData.basicData.isMaster;
			bool isGuildSummonMasterActive = currentBuilding is BgGuildAltar && isMaster;
			if (isGuildSummonMasterActive)
			{
				++_bgButtonCount;
				guildHeroPurchaseButton.SetActive(isGuildSummonMasterActive);
			}
			
			bool isGuildSummonButtonActive = currentBuilding is BgGuildAltar && !isMaster;
			if (isGuildSummonButtonActive)
			{
				++_bgButtonCount;
				guildHeroManageButton.SetActive(isGuildSummonButtonActive);
			}
			
			bool isHeroSmithActive = currentBuilding is BgHeroHighAltar;
			if (isHeroSmithActive)
			{
				++_bgButtonCount;
				heroCollectionButton.SetActive(isHeroSmithActive);
			}
			
			// A building not yet rebuilt shows the rebuild button, priced in nectar from its troop
			// table, and its shipping button is turned off.
			IBgRebuildable buildingRebuildable = currentBuilding as IBgRebuildable;
			if (buildingRebuildable != null && !buildingRebuildable.isRebuilt)
			{
				rebuildCost.text = buildingRebuildable.GetTroopProductTableForRebuild().trainNectar.ToString();
				rebuildType.spriteName = "CommonIcon_Resource_Nectar";
				
				bgRebuildButton.SetActive(!buildingRebuildable.isRebuilt);
				bgShippingButton.SetActive(buildingRebuildable.isRebuilt);
			}
			
			bool isBarracksActive = currentBuilding is IBgTrainable;
			if (isBarracksActive)
			{
				++_bgButtonCount;
				bgTrainTroopButton.SetActive(isBarracksActive);
				
				// The troop instant-complete event is looked up without a building type. Its
				// coupon and event markers follow the same rule as the building instant-complete
				// markers.
				EventManager.appliedEventInfo troopInstantCompleteEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE, false);
				troopBoostingGo.SetActive(!(troopInstantCompleteEventInfo.boostingType == BoostingCouponType.NONE));
				troopInstantCompleteEventGo.SetActive(!(troopInstantCompleteEventInfo.eventId == null));
				_troopInstantCompleteDiscountRate = troopInstantCompleteEventInfo.rate;
				if (troopInstantCompleteEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(troopInstantCompleteEventInfo.eventId))
				{
					_discountTroopInstantComplete = EventManager.instance.buildModeEvent[troopInstantCompleteEventInfo.eventId] as DiscountTroopInstantComplete;
					troopInstantCompleteEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), _troopInstantCompleteDiscountRate);
				}
			}
			
			// The laboratory counts two buttons, research and multi-search. A research coupon
			// hides the research event marker, and the multi-search event marker is set on its
			// own.
			bool isLaboratoryActive = currentBuilding is BgLaboratory;
			if (isLaboratoryActive)
			{
				++_bgButtonCount;
				troopResearchButton.SetActive(true);
				++_bgButtonCount;
				multiSearchResearchButton.SetActive(true);
				troopResearchSaleCouponGo.SetActive(false);
				troopResearchEventGo.SetActive(false);
				if (Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.RESEARCH_DC))
				{
					troopResearchSaleCouponGo.SetActive(true);
				}
				else
				{
					EventManager.appliedEventInfo troopResearchEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPUPGRADE, false);
					troopResearchEventGo.SetActive(!(troopResearchEventInfo.eventId == null));
					if (troopResearchEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(troopResearchEventInfo.eventId))
					{
						_discountTroopUpgradeEvent = EventManager.instance.buildModeEvent[troopResearchEventInfo.eventId] as DiscountTroopUpgrade;
						troopResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountTroopUpgradeEvent.rate);
					}
				}
				multiSearchResearchEventGo.SetActive(false);
				EventManager.appliedEventInfo multiSearchResearchInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE, false);
				multiSearchResearchEventGo.SetActive(!(multiSearchResearchInfo.eventId == null));
				if (multiSearchResearchInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(multiSearchResearchInfo.eventId))
				{
					var _discountMultiSearchUpgradeEvent = EventManager.instance.buildModeEvent[multiSearchResearchInfo.eventId] as DiscountMultiSearchUpgrade;
					multiSearchResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountMultiSearchUpgradeEvent.rate);
				}
			}
			
			bool isBgHeroTempleActive = currentBuilding is BgHeroTemple || currentBuilding is BgGuildHeroTemple;
			if (isBgHeroTempleActive)
			{
				++_bgButtonCount;
				placeHeroButton.SetActive(isBgHeroTempleActive);
			}
			
			// The hero placed in this building is checked against null. A non-zero sleepStartTime
			// marks it as asleep, which adds the finish-sleep button and starts Update's sleep
			// pricing.
			HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(currentBuilding.id);
			bool isFinishSleepButtonActive = currentBuilding is BgHeroTemple && heroObject != null && heroObject.sleepStartTime != 0;
			if (isFinishSleepButtonActive)
			{
				++_bgButtonCount;
				finishSleepButton.SetActive(isFinishSleepButtonActive);
				_needUpdate = true;
			}
			
			// The town hall and the level-1-and-up laboratory get the social resource and training
			// buttons here, as they do in the upgrading branch of OpenBgMenu.
			bool isShowButtonSocialResource = currentBuilding is BgTownHall;
			if( isShowButtonSocialResource)
			{
				++_bgButtonCount;
				socialResourceButton.SetActive(isShowButtonSocialResource);
			}
			bool isShowButtonTraining = currentBuilding is BgLaboratory && currentBuilding.bgProductTable.level > 0;
			if(isShowButtonTraining)
			{
				++_bgButtonCount;
				trainingButton.SetActive(isShowButtonTraining);
				SetCostUi(currentBuilding.bgData.cachedBgTownHall.bgProductTable.capacity, NguiController.CostType.NECTAR, trainingCostType, trainingCost);
			}
			
			// 클라우드병원
			bool isShowCloudAltarButton = currentBuilding is BgCloudAltar;
			if( isShowCloudAltarButton)
			{
				++_bgButtonCount;
				cloudAltarButton.SetActive(isShowCloudAltarButton);
			}

			// photostudio
			if (currentBuilding is BgPhotoStudio) 
			{
				_bgButtonCount = 1;
				screenShotModeButton.SetActive(true);
				everyplayModeButton.SetActive(false);
				
				if (EveryPlayManager.instance.IsSupported() && JWWW.instance.serverMessage.useVideoRecordFlag)
				{
					_bgButtonCount = 2;
					everyplayModeButton.SetActive(true);
				}
			}
			
			//지옥문
			if(currentBuilding is BgHellGate)
			{
				++_bgButtonCount;
				hellgateButton.SetActive(true);
				hellGateKeyCouponGo.SetActive(false);
				if (Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.HELLGATE_KEY_DC))
				{
					hellGateKeyCouponGo.SetActive(true);
				}
				++_bgButtonCount;
				summonDragonButton.SetActive(true);
				summonDragonEventGo.SetActive(EventManager.instance.CheckDragonWakeEvent());
			}
			
			// 광장
			if(currentBuilding is BgNoticeBoard)
			{
				++_bgButtonCount;
				dailyMissionButton.SetActive(true);
			}
			
			// Enhancement needs a placed hero that is neither limited nor of TERM type. Two
			// buttons, enhance and equipment management, are counted.
			bool isShowButtonHeroEnhance = currentBuilding is BgHeroTemple;
			if(isShowButtonHeroEnhance && (currentBuilding as BgHeroTemple).currentHero != null && !(currentBuilding as BgHeroTemple).currentHero.isLimited && (currentBuilding as BgHeroTemple).currentHero.termHeroType != TermHeroType.TERM)
			{
				++_bgButtonCount;
				heroEnhanceButton.SetActive(isShowButtonHeroEnhance);
				expStoneGo.SetActive(true);
				EventManager.appliedEventInfo heroEnhanceEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, false);
				heroEnhanceEventGo.SetActive(!(heroEnhanceEventInfo.eventId == null));

				HeroObject currentHeroObject = (currentBuilding as BgHeroTemple).currentHero;
				if (currentHeroObject != null)
				{
					placedHeroImage.mainTexture = (currentBuilding as BgHeroTemple).currentHero.heroResourceTable
						.heroFaceTexture;
				}
				else
				{
					placedHeroImage.mainTexture =
						ResourceManager.instance.LoadResource<Texture2D>("Icon/HeroNoItem");
				}
				// Exp stones are summed over GetExpStonesCount(1) to (6) and shown capped at 99.
				// For example, 40 + 50 + 20 = 110 shows "x99".
				ExpStonesData expStonesData = Main.instance.myPlayerDataManager.playerData.expStonesData;
				int count1 = 0;
				for (int i = 0; i < 6; i++)
				{
					count1 += expStonesData.GetExpStonesCount(i + 1);
				}
				expStoneCountLabel.text = string.Format("x{0}", Mathf.Clamp(count1, 0, 99));
				++_bgButtonCount;
				heroEquipmentManageButton.SetActive(true);
				levelUpLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_LevelUp);
				// When the hero can transcend, the enhance button becomes a transcend button: the
				// stone count and the enchant bonus marker hide, and the label switches to the
				// transcend title.
				if (Player.Hero.HeroTranscend.CanTranscendHero(currentHeroObject))
				{
					expStoneGo.SetActive(false);
					heroEnhanceEventGo.SetActive(false);
					levelUpLabel.text = LocalizationTable.instance.GetString(LocalizationType.Transcend_Title);
				}
			}
			// A term hero gets one info button, chosen by its termHeroType.
			bool isShowTermHeroInfoButton = currentBuilding is BgHeroTemple;
			if (isShowTermHeroInfoButton && (currentBuilding as BgHeroTemple).currentHero != null)
			{
				var heroObject2 = (currentBuilding as BgHeroTemple).currentHero;
				if (heroObject2.isTermHeroType)
				{
					++_bgButtonCount;
					switch (heroObject2.termHeroType)
					{
						case TermHeroType.TERM:
							termHeroInfoButton.SetActive(true);
							break;
						case TermHeroType.TERM_GROWTH:
							termGrowthHeroInfoButton.SetActive(true);
							break;
					}
				}
			}

			bool isShowHeroShipButton = currentBuilding is BgHeroShip;
			if (isShowHeroShipButton)
			{
				++_bgButtonCount;
				heroShipButton.SetActive(isShowHeroShipButton);
			}

			// Multi summon price is CalcDiscountedValue(premium10Price minus the VIP
			// multiSummonDiscount, hero summon discount rate). OnClickMultiPremiumHeroSummonButton
			// repeats the same formula to check the player's gems, so both places must change
			// together.
			if (currentBuilding is BgHeroAltar)
			{
				++_bgButtonCount;
				multiSummonButton.SetActive(true);
				
				// Reset cost and discount event for multi summon
				VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
				int discount = 0;
				if (vipData.cachedCurrentVipRewardTable != null)
				{
					discount = vipData.cachedCurrentVipRewardTable.multiSummonDiscount;
				}
				int premium10Price = EventManager.instance.CalcDiscountedValue(
					ConfigDataTable.instance.premium10Price - discount,
					EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false).rate);
				SetCostUi(premium10Price, NguiController.CostType.GEM, multiSummonCostTypeSprite, multiSummonCostLabel);

				heroMultiSummonEventGo.SetActive(false);
				heroMultiSummonCouponGo.SetActive(false);
				if(Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.HERO_SUMMON_UP))
				{
					heroMultiSummonCouponGo.SetActive(true);
				}
				else if (EventManager.instance.heroEvent.Count > 0)
				{
					foreach (KeyValuePair<string, BaseEvent> eventItem in EventManager.instance.heroEvent)
					{
						if (eventItem.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
							eventItem.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							if (eventItem.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
							{
								heroMultiSummonEventGo.SetActive(true);
								break;
							}
							else if (eventItem.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON)
							{
								heroMultiSummonEventGo.SetActive(true);
								break;
							}
						}
					}
				}
				
				// The VIP mark shows from grade 3 upward, the same threshold that changes the
				// summon confirmation text.
				bool isVip3 = vipData.grade >= 3;
				heroMultiSummonVip3MarkGo.SetActive(isVip3);
			}
		}
		
		/// <summary>
		/// Returns the first positive price in the order gold, nectar, star, or 0. For example,
		/// priceGold 0 and priceNectar 500 give 500.
		/// </summary>
		private int GetRepairPrice(BgProductTable productTable)
		{
			if (productTable.priceGold > 0)
			{
				return productTable.priceGold;
			}
			else if (productTable.priceNectar > 0)
			{
				return productTable.priceNectar;
			}
			else if (productTable.priceStar > 0)
			{
				return productTable.priceStar;
			}
			else
			{
				return 0;
			}
		}
		
		#region Hero temple position adjust
		/// <summary>
		/// 영웅신전 등록 후 아이콘 보여주기. 
		/// 버튼 수가 다른 경우 다른 버튼의 local position을 변경된 grid 영역에 맞게 변경.
		/// </summary>
		public void CheckHeroTemple()
		{
			// Clearing the closed flag lets OpenBgMenu run again for the same building, so buttons
			// that depend on the placed hero are re-evaluated. PlaceHeroWindow and
			// HeroEnhanceWindow receive this method as their callback.
			_closeBgMenu = true;
			OpenBgMenu(selectedBuilding, true);
		}
		#endregion
		
		#region Change _grid position
		/// <summary>
		/// Centres count buttons of width hudIconWidth around x 0 using x = -(count-1)*width/2. For
		/// example, 3 buttons at 170 give -170 and 1 button gives 0. y and z keep the stored
		/// values, and the result becomes the new _orgPos.
		/// </summary>
		private void ChangeGridPosition(int count)
		{
			bgButtonGrid.transform.localPosition = new Vector3(-((count - 1) * (hudIconWidth / 2.0f)),
				_orgPos.y, _orgPos.z);
            // repositionNow asks the NGUI grid to lay out its active children again after the
            // buttons changed.
            bgButtonGrid.repositionNow = true;
			_orgPos = bgButtonGrid.transform.localPosition;
		}
		#endregion
		
		/// <summary>
		/// Closes the menu: flags it closed and stops per-frame pricing. If the object is active,
		/// it also restores the build HUD, signals CallbackInterval, plays NotUse on the active
		/// button animators and, outside visits, hides the tile overlay and deployable area.
		/// </summary>
		public void CloseBgMenu()
		{
			if (_closeBgMenu)
				return;
			_closeBgMenu = true;
			
			_needUpdate = false;
			// If the object is not active, only the two flags change.
			if (!gameObject.activeSelf)
				return;
				
			NguiController.instance.hideBuildHudAll = false;
			if (gameObject.activeSelf)
				GetComponent<CallbackInterval>().Send();
			
			foreach (var animator in _animators)
			{
				if ( animator.gameObject.activeInHierarchy )
				{
					animator.Play( "NotUse" );
					animator.Update( Time.deltaTime );
				}
			}
			
			if (Main.instance.gameMode != Main.GameModeType.VISIT)
			{		
	            TileRefreshManager.instance.hideMode = true;
				myPlayerData.bgData.UpdateCanDeployArea(false);
			}
		}
		


		/// <summary>
		/// Deactivates every button gathered in Init and then this object, so the next OpenBgMenu
		/// starts from all buttons off and only the ones it switches on are seen.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void DisableGameObject()
		{
			foreach (GameObject gameObject in _menuButtons)
			{
				gameObject.SetActive(false);
			}

			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Turns UI camera touch and mouse input back on; ShowAD does the same after the pause that
		/// follows obstacle removal.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void EnableTouch()
		{
			NguiController.instance.uiCamera.useTouch = true;
			NguiController.instance.uiCamera.useMouse = true;
		}
		
		#region Common cost func
		/// <summary>
		/// Writes price into costLabel with the icon for costType and turns it red when the player
		/// holds less of that resource. Gold and sell gold are checked against totalGold, nectar
		/// and sell nectar against totalNectar, gems against GetGem, and stars against the guild's
		/// guildStar. For example, GOLD 5000 with 3000 stored shows 5000 in red. Any other type,
		/// NONE included, leaves the label empty and white.
		/// </summary>
		private void SetCostUi(int price, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
		{
			string strPrice = string.Empty;
			costLabel.color = Color.white;
			
			switch(costType)
			{
			case NguiController.CostType.GOLD:
				{
					strPrice = price.ToString();
					costImage.spriteName = "CommonIcon_Resource_Gold";
					if (myPlayerData.bgData.totalGold < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			case NguiController.CostType.SELLGOLD:
				{
					strPrice = price.ToString();
					costImage.spriteName = "CommonIcon_Resource_Gold";
					if (myPlayerData.bgData.totalGold < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			case NguiController.CostType.NECTAR:
				{
					strPrice = price.ToString();
					costImage.spriteName = "CommonIcon_Resource_Nectar";
					if (myPlayerData.bgData.totalNectar < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			case NguiController.CostType.SELLNECTAR:
				{
					strPrice = price.ToString();
					costImage.spriteName = "CommonIcon_Resource_Nectar";
					if (myPlayerData.bgData.totalNectar < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			case NguiController.CostType.GEM:
				{
					// In guild modes the gem price is shown with the guild gem icon, but it is
					// still checked against GetGem.
					if (Main.instance.gameMode == Main.GameModeType.GUILD || 
					    Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						costImage.spriteName = "CommonIcon_Resource_Guildgem";
					}
					else
					{
						costImage.spriteName = "CommonIcon_Resource_Gem";
					}
					strPrice = price.ToString();
					if (myPlayerData.GetGem() < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			case NguiController.CostType.STAR:
				{
					strPrice = price.ToString();
					costImage.spriteName = "CommonIcon_Resource_Medal3";
					if (Main.instance.guildDataManager.myGuildData.guildStar < price)
					{
						costLabel.color = Color.red;
					}
					break;
				}
			default:
				break;
			}
			costLabel.text = strPrice;
		}

		/// <summary>
		/// Applies the same icon and affordability rules as SetCostUi, for the multi-selection
		/// totals.
		/// </summary>
		private void SetCostUiForMulti(int costValue, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
		{
			string strPrice = string.Empty;
			costLabel.color = Color.white;
			
			switch(costType)
			{
			case NguiController.CostType.SELLGOLD:
			{
				strPrice = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gold";
				if (myPlayerData.bgData.totalGold < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			case NguiController.CostType.SELLNECTAR:
			{
				strPrice = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				if (myPlayerData.bgData.totalNectar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			case NguiController.CostType.GOLD:
			{
				strPrice = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gold";
				if (myPlayerData.bgData.totalGold < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			case NguiController.CostType.NECTAR:
			{
				strPrice = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				if (myPlayerData.bgData.totalNectar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			case NguiController.CostType.GEM:
			{
				if (Main.instance.gameMode == Main.GameModeType.GUILD ||
				    Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
				{
					costImage.spriteName = "CommonIcon_Resource_Guildgem";
				}
				else
				{
					costImage.spriteName = "CommonIcon_Resource_Gem";
				}
				strPrice = costValue.ToString();
				if (myPlayerData.GetGem() < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			case NguiController.CostType.STAR:
			{
				strPrice = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Medal3";
				if (Main.instance.guildDataManager.myGuildData.guildStar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			}
			default:
				break;
			}
			costLabel.text = strPrice;
		}

		#endregion
		#region Info
		/// <summary>
		/// Opens the army ship or guild hall information window for those types, and the general
		/// building information window for every other building.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickInfoButton()
		{
		    if (selectedBuilding is BgArmyShip)
		    {
		        WindowManager.instance.PushWindow<BgInfoArmyShipWindow>(null, true);
		    }
		    else if (selectedBuilding is BgGuildHall)
		    {
		        BgInfoGuildHallWindow window = WindowManager.instance.PushWindow<BgInfoGuildHallWindow>(null, true);
		        window.SetBgInfoWindow(selectedBuilding);
		    }
		    else
		    {
		        BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
				window.SetBgInfoWindow(selectedBuilding);
		    }
		}

		/// <summary>
		/// Nothing happens without a cached guild hall. An unrepaired hall opens the unrepaired
		/// notice, a guild member opens the guild window, and a player without a guild has guild
		/// info and war effects removed before the guest window opens.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickGuildInfoButton()
		{
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
            {
                return;
            }
			var myPlayerData = Main.instance.myPlayerDataManager.playerData;
			if (!myPlayerData.bgData.cachedGuildHall.isRepaired)
			{
				WindowManager.instance.PushWindow<GuildUnrepairedWindow>(null, true);
			}
			else if (myPlayerData.basicData.guildUid > 0)
			{
				GuildJoinUserWindow.InitArguments args = new GuildJoinUserWindow.InitArguments();
				args.isNew = false;
				args.setFirstTab = false;

			    WindowManager.instance.PushWindow<GuildJoinUserWindow>(args, true);
            }
            else
            {
                NguiController.instance.RemoveUIGuildInfo();
                NguiController.instance.RemoveGuildWarEffect();
				WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
            }
		}

		/// <summary>
		/// Donation needs a cached guild hall and guild membership; without membership only a
		/// system message appears.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickDonationButton()
		{
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
            {
                return;
            }
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				WindowManager.instance.PushWindow<DonationWindow>(null, true);
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild));
			}
		}
		
		/// <summary>
		/// Drops the selection first, then opens the guild window without the new-guild flag and
		/// without forcing its first tab.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickGuildTownInfoButton()
		{
			Main.instance.currentController.QuitSelectMoveMode();
			GuildJoinUserWindow.InitArguments args = new GuildJoinUserWindow.InitArguments();
			args.isNew = false;
			args.setFirstTab = false;

            WindowManager.instance.PushWindow<GuildJoinUserWindow>(args, true);
        }
		#endregion
		#region Upgrade
		/// <summary>
		/// Opens the upgrade window for the selection, or for the multi-selection group. A
		/// max-level building gets a system message instead.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickUpgradeButton()
		{
			// Bg Upgrade Event check
			if (_discountBgUpgradeEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgUpgradeEvent.endTime)
			{
				OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
				popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
				popupArg.resourceType = BasePopup.ResourceType.NONE;
				popupArg.buttonClickHandler = DequeuePopup;
				popupArg.buttonArg = selectedBuilding;
				popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<OneButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
				return;
			}
			// Multi-rotate counts as multi mode here, while CheckAvailableBgMenu counts only the
			// move states.
			bool isMultiMode = Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE_DRAG ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_ROTATE;
			if (isMultiMode)
			{
				// A group left where it cannot be placed is put back before the window opens.
				if (!Main.instance.currentController.multiSelectableObjectGroup.isPlaceableInTempMoving)
				{
					Main.instance.currentController.RollbackMultipleObject();
				}
				BgMultiSelectableObject.MultiSelectionResourceInfo multiSelectionResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
				BgUpgradeWindow.InitArgument initArgs = new BgUpgradeWindow.InitArgument();
				// The window is seeded with the first entry of the group's upgradable list.
				initArgs.bgObject = multiSelectionResourceInfo.bgObjectList[0];
                WindowManager.instance.PushWindow<MultiBgUpgradeWindow>(initArgs, true);
			}
			else if(selectedBuilding.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
			{
				BgUpgradeWindow.InitArgument initArgs = new BgUpgradeWindow.InitArgument();
				initArgs.bgObject = this.selectedBuilding;
				initArgs.isUpgradeOnly = true;        
                WindowManager.instance.PushWindow<BgUpgradeWindow>(initArgs, true);
		    }
		    else
		    {
		        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum));
		    }
		}
		
		/// <summary>
		/// Same flow as OnClickUpgradeButton, but with isUpgradeOnly false. An expired upgrade
		/// event or an expired instant-complete event blocks it.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickUpgradeAndFinishButton()
		{
			// Bg Upgrade Event check
			if (_discountBgUpgradeEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgUpgradeEvent.endTime ||
				_discountBgInstantCompleteEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgInstantCompleteEvent.endTime)
			{
				OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
				popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
				popupArg.resourceType = BasePopup.ResourceType.NONE;
				popupArg.buttonClickHandler = DequeuePopup;
				popupArg.buttonArg = selectedBuilding;
				popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<OneButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
				return;
			}
			bool isMultiMode = Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE_DRAG ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_ROTATE;
			if (isMultiMode)
			{
				if (!Main.instance.currentController.multiSelectableObjectGroup.isPlaceableInTempMoving)
				{
					Main.instance.currentController.RollbackMultipleObject();
				}
				BgMultiSelectableObject.MultiSelectionResourceInfo multiSelectionResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
				BgUpgradeWindow.InitArgument initArgs = new BgUpgradeWindow.InitArgument();
				initArgs.bgObject = multiSelectionResourceInfo.bgObjectList[0];
				initArgs.isUpgradeOnly = false;
                WindowManager.instance.PushWindow<MultiBgUpgradeWindow>(initArgs, true);
			}
			else if(selectedBuilding.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
			{
				BgUpgradeWindow.InitArgument initArgs = new BgUpgradeWindow.InitArgument();
				initArgs.bgObject = this.selectedBuilding;
				initArgs.isUpgradeOnly = false;			
                WindowManager.instance.PushWindow<BgUpgradeWindow>(initArgs, true);
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum));
            }
        }

        /// <summary>
        /// Closes the event-ended popup if one is showing, then closes the menu so it can be
        /// rebuilt with fresh event data.
        /// </summary>
        private void DequeuePopup(object arg)
		{
			if (PopupManager.instance.IsPopupActive())
				PopupManager.instance.Dequeue();
			CloseBgMenu();
		}

		/// <summary>
		/// Asks to confirm finishing the upgrade now. An expired instant-complete event leads to
		/// the event-ended popup instead.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickFinishUpgradeButton()
		{
			// Bg InstantComplete Event check
			if (_discountBgInstantCompleteEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgInstantCompleteEvent.endTime)
			{
				OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
				popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
				popupArg.resourceType = BasePopup.ResourceType.NONE;
				popupArg.buttonClickHandler = DequeuePopup;
				popupArg.buttonArg = selectedBuilding;
				popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<OneButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
				return;
			}

			// The price is the value Update computed last, already discounted by any
			// instant-complete event.
			string price = _upgradeFinishGem.ToString();
			// Before the tutorial is complete, the upgrade finishes without a confirmation popup.
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				if (selectedBuilding.bgProductTable.level > 0)
					popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade), selectedBuilding.bgProductTable.name, price);
				else
					popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuBuild), selectedBuilding.bgProductTable.name, price);
				if (_upgradeFinishGem > myPlayerData.GetGem())
				{
					// The NGUI colour tag makes the button's price show in red when the player
					// cannot afford it; the popup still opens.
					price = "[FF0000]" + price;
				}
				popupArg.resourceType = BasePopup.ResourceType.GEM;
				popupArg.firstButtonText = price;
				popupArg.firstButtonClickHandler = FinishNow;
				popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				popupArg.secondButtonClickHandler = FinishCancel;
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
			}
			else
			{
				FinishNow(null);
			}
		}

        /// <summary>
        /// Build mode spends gems locally first and reports to the server only on success, passing
        /// the event id and boosting type that applied; a failed spend opens the gem shop. Guild
        /// modes only check the balance here and spend after the server answers in
        /// ResponseGuildBuildingFinishUpgradeNow.
        /// </summary>
        private void FinishNow(object arg)
		{
			PopupManager.instance.Dequeue();
			
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				if (Main.instance.myPlayerDataManager.playerData.UseGem(_upgradeFinishGem))
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.UPGRADE_BUILDING_FINISH_NOW,
						_upgradeFinishGem);
					// remainingUpgradeTime in milliseconds is truncated to whole minutes for
					// tracking; for example, 150000 ms gives 2.
					int upgradeMinute =
						(int) ((selectedBuilding as IBgUpgradable).remainingUpgradeTime/1000f/60f);
					FiveRocksManager.instance.TrackUpgradeBuildingRightNow(_upgradeFinishGem,
						selectedBuilding.bgType, upgradeMinute);

					Main.instance.currentController.QuitSelectMoveMode();
					
					// Request Bg InstantComplete event info
                    EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, selectedBuilding.bgType.ToString());
					NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_UPGRADE_IMMEDIATE, eventInfo.eventId, null, eventInfo.boostingType);
				}
				else
				{
					Main.instance.currentController.QuitSelectMoveMode();
                    WindowManager.instance.PushWindow<ShopWindow>(null, true);
                    WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
                }
			}
			else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				if (Main.instance.myPlayerDataManager.playerData.GetGem() >= _upgradeFinishGem)
				{
					Main.instance.currentController.QuitSelectMoveMode();
					NetworkManager.instance.RequestGuildBuildingFinishUpgradeNow(selectedBuilding.id, ResponseGuildBuildingFinishUpgradeNow, Main.instance.guildController.townType);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
				}
			}
		}
		
		/// <summary>
		/// On success, the building named by bg_uid spends the last computed price locally and
		/// finishes its upgrade. Errors show a server message, and a missing building or a failed
		/// spend leaves the state unchanged.
		/// </summary>
		private void ResponseGuildBuildingFinishUpgradeNow(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			if (data == null)
			{
				return;
			}
			
			// Calc GemUsed On BgServer and Finish Upgrade After this.
			if (data.ContainsKey("bg_uid"))
			{
				string id = data.GetString("bg_uid");
				BgObject bg = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(id);
				if (bg != null && Main.instance.myPlayerDataManager.playerData.UseGem(_upgradeFinishGem))
				{
					(bg as IBgUpgradable).FinishUpgradeNow(true);
				}
			}
		}
		
		/// <summary>
		/// Closes the confirmation popup without spending anything.
		/// </summary>
		private void FinishCancel(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Sets refundCost to half of the next level's price in the cost type of that level, with
		/// integer division; for example, 1001 gold gives 500. It then asks to confirm, with
		/// wording that differs for a first build and for an upgrade.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCancelUpgradeButton()
		{
			NguiController.CostType costType =
				NguiController.instance.CheckCostTypeByBg(
					Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable));
			switch (costType)
			{
				case NguiController.CostType.GOLD:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceGold / 2;
					break;
				case NguiController.CostType.NECTAR:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceNectar / 2;
					break;
				case NguiController.CostType.STAR:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceStar / 2;
					break;
				default:
					break;
			}

			TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
			if (selectedBuilding.bgProductTable.level > 0)
			{
				popupArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade).ToString());
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Upgrade), selectedBuilding.bgProductTable.name);
			}
			else
			{
				popupArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuBuild).ToString());
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Build), selectedBuilding.bgProductTable.name);
			}
			popupArg.resourceType = BasePopup.ResourceType.NONE;
			popupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			popupArg.firstButtonClickHandler = CancelUpgrade;
			popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			popupArg.secondButtonClickHandler = InitRefundCost;
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Carries out the confirmed cancel in three cases, described below.
		/// </summary>
		private void CancelUpgrade(object arg)
		{
			PopupManager.instance.Dequeue();
			// A level-0 building is still in first construction, so cancelling logs it and deletes
			// the object outright.
			if (selectedBuilding.bgProductTable.level == 0)
			{
				NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_CANCEL);
				Main.instance.buildController.DeleteSelectedBgObject();
			}
			else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				NetworkManager.instance.RequestGuildBuildingCancelUpgrade(selectedBuilding.id, ResponseGuildBuildingCancelUpgrade, Main.instance.guildController.townType);
			}
			else
			{
				// Otherwise the action is logged, then the refund is reset, the selection dropped
				// and the deployable area refreshed with the tile overlay hidden.
				NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_UPGRADE_CANCEL);
				InitRefundCost(null);
				TileRefreshManager.instance.hideMode = true;
	            myPlayerData.bgData.RefreshDeployable();
				Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);
			}
		}
		
		/// <summary>
		/// On success, the building named by bg_uid cancels its upgrade locally, and the same reset
		/// and tile refresh as in the build-mode cancel follow.
		/// </summary>
		private void ResponseGuildBuildingCancelUpgrade(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			if (data == null)
			{
				return;
			}
			
			// Cancel upgrade from ResponseMessage
			if (data.ContainsKey("bg_uid"))
			{
				string id = data.GetString("bg_uid");
				BgObject bg = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(id);
				if (bg != null)
				{
					(bg as IBgUpgradable).CancelUpgrade();
					InitRefundCost(null);
					TileRefreshManager.instance.hideMode = true;
		            myPlayerData.bgData.RefreshDeployable();
					Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);
				}
			}
		}
		
		/// <summary>
		/// Resets refundCost to 0, closes the popup and drops the selection; it is also the popup's
		/// cancel handler.
		/// </summary>
		private void InitRefundCost(object arg)
		{
			refundCost = 0;
			PopupManager.instance.Dequeue();
			Main.instance.currentController.QuitSelectMoveMode();
		}
		#endregion
		#region Rotate
		/// <summary>
		/// Rotates the multi-selected group; it does nothing outside the multi-selection states.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRotateButton()
		{
			bool isMultiMode = Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_MOVE_DRAG ||
			                   Main.instance.currentController.state == RenriVo.Controller.MainController.BaseController.StateType.SELECT_MULTI_ROTATE;
			if (isMultiMode)
			{
				Main.instance.currentController.RotateMultipleObject(false);
			}
		}
		#endregion
		#region CloudAltar
		/// <summary>
		/// Opens the cloud altar window; the button appears only for a BgCloudAltar.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloudAltar()
		{
			WindowManager.instance.PushWindow<CloudAltarWindow>(null, true);
		}
		#endregion
		#region EditMode
		/// <summary>
		/// Hands control to the build controller's edit mode.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickEditMode()
		{
			Main.instance.buildController.EnterEditMode();
		}
		#endregion
		#region Troop Train
		/// <summary>
		/// The IBgTrainable check guards the call, then training runs through BgBarrack.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickTrainTroop()
		{
			var bgObjectForTrain = selectedBuilding as IBgTrainable;
			if (selectedBuilding != null && bgObjectForTrain != null)
			{
				((BgBarrack)selectedBuilding).Train();
			}
		}

		/// <summary>
		/// Runs the same action as touching the building, through its component; it serves all the
		/// collect buttons.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCollect()
		{
			selectedBuilding.compBgObject.RunTouchAction();
		}
		#endregion
		#region Hero Summon
		/// <summary>
		/// Opens the hero summon window; the multi-summon button has its own handler.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroSummon()
		{
            WindowManager.instance.PushWindow<HeroSummonWindow>(null, true);
        }
		#endregion
		#region Hero Management
		/// <summary>
		/// Opens hero management with its list shown and no hero preselected.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroManage()
		{
			HeroManageWindow.InitArguments initArgs = new HeroManageWindow.InitArguments();
			initArgs.selectedHeroObjectId = null;
			initArgs.isWindowWithList = true;

            WindowManager.instance.PushWindow<HeroManageWindow>(initArgs, true);
		}
		
		/// <summary>
		/// A hero temple opens the placement window with CheckHeroTemple as its callback, so the
		/// menu is rebuilt after placing. A guild hero temple opens guardian placement for the
		/// current guild town type.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickPlaceHero()
		{
			if (selectedBuilding is BgHeroTemple)
			{
				PlaceHeroWindow.InitArguments initArgs = new PlaceHeroWindow.InitArguments();
				initArgs.selectedBgObject = selectedBuilding;
				initArgs.callbackObject = CheckHeroTemple;

                WindowManager.instance.PushWindow<PlaceHeroWindow>(initArgs, true);
            }
            else if (selectedBuilding is BgGuildHeroTemple)
			{
				GuardianHeroPlaceWindow.InitArguments initArgs = new GuardianHeroPlaceWindow.InitArguments();
				initArgs.selectedBgObject = selectedBuilding;
				initArgs.guildTownType = Main.instance.guildController.townType;

                WindowManager.instance.PushWindow<GuardianHeroPlaceWindow>(initArgs, true);
			}
		}
		#endregion
        #region Hero Shop
        /// <summary>
        /// Opens the hero shop window, then drops the building selection.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroShop()
        {
			WindowManager.instance.PushWindow<HeroShopWindow>(null, true);
			Main.instance.buildController.QuitSelectMoveMode();
        }

		#endregion
		#region Finish Sleep
		/// <summary>
		/// Does nothing if the hero is no longer asleep. Otherwise it stores the last computed
		/// price in tempGem and asks to confirm spending it.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickFinishSleep()
		{	
			HeroObject selectedHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id);
			if (selectedHeroObject.sleepStartTime == 0)
				return;
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _sleepFinishGem;
			
			TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
			popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep);
			popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep_Desc),
				selectedHeroObject.heroName);			
			popupArg.resourceType = BasePopup.ResourceType.GEM;
			popupArg.firstButtonText = _sleepFinishGem.ToString();
			popupArg.firstButtonClickHandler = FinishSleep;
			popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			popupArg.secondButtonClickHandler = FinishCancel;
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}
		
		/// <summary>
		/// Looks the hero up again after the popup; if it has woken meanwhile, nothing is spent. A
		/// failed spend opens the gem shop.
		/// </summary>
		private void FinishSleep(object arg)
		{
			HeroObject selectedHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id);
			PopupManager.instance.Dequeue();
			if (selectedHeroObject.sleepStartTime == 0)
				return;

			if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_sleepFinishGem))
			{
				Main.instance.buildController.QuitSelectMoveMode();
				NetworkManager.instance.RequestActionLogHero(selectedHeroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW,
                    _sleepFinishGem);
            }
            else
			{
				Main.instance.buildController.QuitSelectMoveMode();
                WindowManager.instance.PushWindow<ShopWindow>(null, true);
                WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
		#endregion
		#region Hero Equipment
		/// <summary>
		/// Joker heroes cannot be equipped and get a warning instead of the equipment window.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroEquipmentManage()
		{
			HeroObject currentHero = ((BgHeroTemple) selectedBuilding).currentHero;
			if (currentHero != null)
			{
				if (currentHero.heroProductTable.heroTypeInfoTable.isJoker)
				{
					NguiController.instance.SystemMessage(
						LocalizationTable.instance.GetString(LocalizationType.JokerHero_WarningEquip));
				}
				else
				{
                    WindowManager.instance.PushWindow<HeroEquipmentManageWindow>(currentHero, true);
                }
			}
		}
		#endregion
		#region Hero Inventory
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroInventory()
		{	
			WindowManager.instance.PushWindow<HeroInventoryWindow>(null, true);
		}
		#endregion
		#region Hero Collection
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroCollection()
		{
			WindowManager.instance.PushWindow<HeroCollectionWindow>(null, true);
		}
		#endregion
		#region Hero Enhance
		/// <summary>
		/// A hero that can transcend opens the transcend window. A max-level hero gets a message,
		/// and any other hero opens the enhance window with CheckHeroTemple as callback.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHeroEnhanceButton()
		{
			HeroObject currentHero = ((BgHeroTemple)selectedBuilding).currentHero;
			if (currentHero != null)
			{
				if (HeroTranscend.CanTranscendHero(currentHero))
				{
					HeroTranscendWindow.InitArguments initArgs = new HeroTranscendWindow.InitArguments();
					initArgs.selectedHero = currentHero;
					WindowManager.instance.PushWindow<HeroTranscendWindow>(initArgs, true);
				}
				else
				{
                    if (currentHero.isMaxLevel)
                    {
                        NguiController.instance.SystemMessage(
                            LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotEnhance));
                    }
                    else
                    {

                        HeroEnhanceWindow.InitArguments initArgs = new HeroEnhanceWindow.InitArguments();
                        initArgs.targetHeroObjectId = ((BgHeroTemple)selectedBuilding).currentHero.id;
                        initArgs.callbackObject = CheckHeroTemple;
                        WindowManager.instance.PushWindow<HeroEnhanceWindow>(initArgs, true);
                    }
				}
			}
		}
		#endregion
		#region GuardianHero

		/// <summary>
		/// Shows the term hero popup with the placed hero's id and term type.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickTermHeroInfo()
		{
			HeroObject currentHero = ((BgHeroTemple) selectedBuilding).currentHero;
			if (currentHero != null)
			{
				TermHeroInfoPopup.InitArgument initArgs = new TermHeroInfoPopup.InitArgument();				
				initArgs.heroObjectId = ((BgHeroTemple)selectedBuilding).currentHero.id;
				initArgs.termHeroType = ((BgHeroTemple)selectedBuilding).currentHero.termHeroType;
				PopupManager.instance.Enqueue<TermHeroInfoPopup>(initArgs, BasePopup.PopupType.NORMAL);
			}
		}

		#endregion


		#region HeroShip
		/// <summary>
		/// Opens the hero ship window only after the quest list refresh calls back, so the window
		/// opens with the refreshed list.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickHeroShipButton()
		{
            Main.instance.myPlayerDataManager.playerData.heroQuestData.RefreshHeroQuestList(this.DidRefreshList);
        }

        private void DidRefreshList()
        {
			WindowManager.instance.PushWindow<HeroShipWindow>(selectedBuilding, true);
		}
        #endregion

        #region ProbabilitySummon
        /// <summary>
        /// Summoning needs 11 free hero slots. If free plus expandable slots are under 11, the
        /// player is warned to buy slots. With 11 or more free, the gem price is checked; otherwise
        /// the not-enough-slot popup asks for the difference and retries through this method.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickMultiPremiumHeroSummonButton()
		{
            PlayerData myPlayerData = Main.instance.myPlayerDataManager.playerData;
            if (myPlayerData.heroData.availableSpace + myPlayerData.heroData.expandableHeroSlotCount < 11)
            {
				NguiController.instance.SystemMessage(
					LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning));
			}
			else if (myPlayerData.heroData.availableSpace >= 11)
			{
				int discount = 0;
				VipRewardTable vipRewardTable = myPlayerData.vipData.cachedCurrentVipRewardTable;
				if (vipRewardTable != null)
				{
					discount = vipRewardTable.multiSummonDiscount;
				}

				// The gem check repeats the price formula used when the menu was built, and
				// compares it with basicData.gem.
				if (myPlayerData.basicData.gem >=
					EventManager.instance.CalcDiscountedValue(ConfigDataTable.instance.premium10Price - discount,
						EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false).rate))
				{
					TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
					initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Title);
					string desc = string.Empty;
					// VIP grade 3 and above gets the short description; lower grades also get the
					// VIP ten-plus-one line.
					if (myPlayerData.vipData.grade >= 3)
					{
						StringBuilder descBuilder = new StringBuilder();
						descBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Desc));
						descBuilder.Append("\n");
						descBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = descBuilder.ToString();
					}
					else
					{
						StringBuilder descBuilder = new StringBuilder();
						descBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Desc));
						descBuilder.Append("\n\n");
						descBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_TenPlusOneVip));
						descBuilder.Append("\n");
						descBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = descBuilder.ToString();
					}
					initArgs.descText = desc;
					initArgs.resourceType = BasePopup.ResourceType.NONE;
					initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					initArgs.firstButtonClickHandler = ProceedMultiPremiumSummon;
					initArgs.firstButtonArg = null;
					initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArgs.secondButtonClickHandler = ClosePopup;
					initArgs.secondButtonArg = null;
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
				}
				else
				{
					NguiController.instance.SystemMessage(
						LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
					PopupHelper.instance.NeedGemPopup();
				}
			}
			else
			{
				// For example, 8 free slots with 5 expandable passes the first test (13), fails
				// the second (8), and asks for 3 more slots.
				int warningCount = 11 - myPlayerData.heroData.availableSpace;
				NguiController.instance.ShowNotEnoughHeroSlotPopup(warningCount,
					OnClickMultiPremiumHeroSummonButton);
			}
		}

		/// <summary>
		/// Closes the popup and summons, passing the id of the hero summon discount event that
		/// applies, if any.
		/// </summary>
		void ProceedMultiPremiumSummon(object arg)
		{
			PopupManager.instance.Dequeue();
			var eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false);
			Main.instance.myPlayerDataManager.playerData.heroData.SummonMultiPremiumHero(HeroMultiSummonCallback, eventInfo.eventId);
		}

		/// <summary>
		/// A null list means the summon did not complete, so no result window opens.
		/// </summary>
		private void HeroMultiSummonCallback(List<HeroObject> summonedHeroObjects)
		{
			if(summonedHeroObjects == null)
				return;				
			
			HeroSummonWindow.SummonType heroSummonType = HeroSummonWindow.SummonType.PREMIUM10;
            HeroMultiSummonResultWindow.InitArguments initArgs = new HeroMultiSummonResultWindow.InitArguments();
			initArgs.heroSummonType = heroSummonType;
			initArgs.summonedHeroList = summonedHeroObjects;
            WindowManager.instance.PushWindow<HeroMultiSummonResultWindow>(initArgs, true);
        }
        #endregion
        #region GuildHeroSummon
        /// <summary>
        /// Opens the guild hero window on its purchase page; this button appears only for the guild
        /// master.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickGuildHeroPurchaseButton()
        {
            WindowManager.instance.PushWindow<GuildHeroWindow>(GuildHeroWindow.WindowType.HERO_PURCHASE, true);
        }

        /// <summary>
        /// Opens guardian hero management with no guardian preselected; this button appears for
        /// members who are not master.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickGuildHeroManageButton()
		{
            GuardianHeroManageWindow.InitArgument initArgs = new GuardianHeroManageWindow.InitArgument();
            initArgs.selectedGuardianObjectId = null;

            WindowManager.instance.PushWindow<GuardianHeroManageWindow>(initArgs, true);
        }
        #endregion

		#region Research
		/// <summary>
		/// Research needs at least one barracks. Otherwise the laboratory window opens on its
		/// research page for the selected building.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickResearch()
		{
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks.Count == 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_BuildBarrack));
            }
            else
            {
                LaboratoryWindow.InitArguments initArgs = new LaboratoryWindow.InitArguments();
                initArgs.bgObject = this.selectedBuilding;
                initArgs.laboratoryType = (int)LaboratoryWindow.LaboratoryPopType.RESEARCH;
                WindowManager.instance.PushWindow<LaboratoryWindow>(initArgs, true);
            }
		}

		/// <summary>
		/// Same barracks check as OnClickResearch, opening the laboratory on its multi-search page.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickFindResearch()
		{
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks.Count == 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_BuildBarrack));
            }
            else
            {
                LaboratoryWindow.InitArguments initArgs = new LaboratoryWindow.InitArguments();
                initArgs.bgObject = this.selectedBuilding;
                initArgs.laboratoryType = (int)LaboratoryWindow.LaboratoryPopType.MULTI_SEARCH;
                WindowManager.instance.PushWindow<LaboratoryWindow>(initArgs, true);
            }
		}
		#endregion
		#region Shipping

		/// <summary>
		/// Opens the donation window on its shipping tab, and only when a trojan horse is cached.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickShipping()
		{
            if (myPlayerData.bgData.cachedTrojanHorse != null)
            {
                DonationWindow.InitArguments args = new DonationWindow.InitArguments();
                args.trojanHorse = myPlayerData.bgData.cachedTrojanHorse;
                args.startWithShippingWindowTab = true;
                WindowManager.instance.PushWindow<DonationWindow>(args, true);
            }
		}
		#endregion
		#region Refill

		/// <summary>
		/// Recharges and logs when stored gold covers the cached price. Otherwise NeedResourcePopup
		/// gets the shortfall and this method to retry; for example, a price of 800 with 500 gold
		/// asks for 300.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRefill()
		{
			if (_refillCost <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
			{
				(selectedBuilding as IBgRechargeable).Recharge();
                NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_TRAP_RECHARGE);
                Main.instance.buildController.QuitSelectMoveMode();
            }
            else
            {
				PopupHelper.instance.NeedResourcePopup(_refillCost - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, 
					NguiController.CostType.GOLD, OnClickRefill);
			}
        }

		/// <summary>
		/// A price above total gold capacity can never be met, so only a message shows. A price
		/// within capacity but above stored gold opens the resource popup for the shortfall, with
		/// this method as retry.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRefillAll()
		{
			if (_refillAllCost <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
			{
				bgData.RechargeAll();
                NetworkManager.instance.RequestBuildingActionLog(null, ActionLogType.BUILDING_TRAP_RECHARGE_ALL);
                Main.instance.buildController.QuitSelectMoveMode();
            }
			else if (_refillAllCost > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold));
			}
			else
			{
				PopupHelper.instance.NeedResourcePopup(_refillAllCost - Main.instance.myPlayerDataManager.playerData.bgData.totalGold,
					NguiController.CostType.GOLD, OnClickRefillAll);
			}
		}

        /// <summary>
        /// Buying and extending auto refill open the same popup; which button shows was decided by
        /// IsAutoRechargeOn.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickBuyAutoRefill()
        {
            NguiController.instance.ShowTrapAutoRefillPopup(OnTrapAutoRefillDone);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickExtendAutoRefill()
        {
            NguiController.instance.ShowTrapAutoRefillPopup(OnTrapAutoRefillDone);
        }

        /// <summary>
        /// Drops the selection when a controller exists, and closes the menu directly otherwise.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnTrapAutoRefillDone()
        {
            if (Main.instance.currentController != null)
            {
                Main.instance.currentController.QuitSelectMoveMode();
            }
            else
            {
                CloseBgMenu();
            }
        }
        #endregion
        #region SocialResource

        /// <summary>
        /// Opens the friends window on its friend list tab.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickSocialResourceButton()
		{
            FriendsWindow.InitArguments initArgs = new FriendsWindow.InitArguments();
            initArgs.cannotChoiceSocialFriends = false;
            initArgs.forceFriendListTab = true;
            WindowManager.instance.PushWindow<FriendsWindow>(initArgs, true);
		}
		#endregion
		#region Training
		/// <summary>
		/// Self-attack training is refused before the tutorial is complete. Otherwise guild info is
		/// fetched first, and the window opens in its callback.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickTrainingButton()
		{
			if (Main.instance.myPlayerDataManager.isTutorialComplete == false)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SelfAttackCheck));
			}
			else
			{
                Main.instance.guildDataManager.GetGuildInfo(ShowTrainingBattleWindow);
			}
		}
		
		/// <summary>
		/// Opens training as a self attack with target 0 and no enemy data.
		/// </summary>
		private void ShowTrainingBattleWindow()
		{
			TrainingBattleWindow.InitArguments initArgs = new TrainingBattleWindow.InitArguments();
			initArgs.targetUID = 0;
			initArgs.trainingType = TrainingBattleWindow.TrainingType.SELF_ATTACK;
			initArgs.enemyDataDic = null;
            WindowManager.instance.PushWindow<TrainingBattleWindow>(initArgs, true);
		}
		#endregion
		#region Repair
		/// <summary>
		/// Opens the repair window for the selected building.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRepair()
		{
            WindowManager.instance.PushWindow<BgRepairWindow>(selectedBuilding, true);
        }

		/// <summary>
		/// The refund is read from the next level's table through IBgUpgradable, with the cost type
		/// of the current level and integer halving, as in the upgrade cancel.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRepairCancel()
		{
			NguiController.CostType costType =
				NguiController.instance.CheckCostTypeByBg(selectedBuilding.bgProductTable);

			switch (costType)
			{
				case NguiController.CostType.GOLD:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceGold / 2;
					break;
				case NguiController.CostType.NECTAR:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceNectar / 2;
					break;
				case NguiController.CostType.STAR:
					refundCost = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable.priceStar / 2;
					break;
				default:
					break;
			}

			TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
            popupArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRepair));
            popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Repair), selectedBuilding.bgProductTable.name);
			popupArg.resourceType = BasePopup.ResourceType.NONE;
			popupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			popupArg.firstButtonClickHandler = CancelRepair;
			popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			popupArg.secondButtonClickHandler = InitRefundCost;
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Build mode only logs the cancel to the server. Guild modes send a cancel request and
		/// undo the repair locally in ResponseGuildBuildingCancelRepair.
		/// </summary>
		private void CancelRepair(object arg)
		{
			PopupManager.instance.Dequeue();
			Main.instance.currentController.QuitSelectMoveMode();
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
                NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REPAIR_CANCEL);
            }
			else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				NetworkManager.instance.RequestGuildBuildingCancelRepair(selectedBuilding.id, ResponseGuildBuildingCancelRepair, Main.instance.guildController.townType);
            }
		}
		
		/// <summary>
		/// On success, the building named by bg_uid cancels its repair locally; errors show the
		/// server message.
		/// </summary>
		private void ResponseGuildBuildingCancelRepair(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			if (data == null)
			{
				return;
			}
			
			// Cancel repair from ResponseMessage
			if (data.ContainsKey("bg_uid"))
			{
				string id = data.GetString("bg_uid");
				BgObject bg = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(id);
				if (bg != null)
				{
					(bg as IBgRepairable).CancelRepair();
				}
			}
		}

		/// <summary>
		/// Asks to confirm finishing the repair now at the last computed price, shown in red when
		/// unaffordable.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRepairFinish()
		{
			string price = _repairFinishGem.ToString();
			TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
			popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
			popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRepair), selectedBuilding.bgProductTable.name, price);
			popupArg.resourceType = BasePopup.ResourceType.GEM;
			if (_repairFinishGem > myPlayerData.GetGem())
			{
				price = "[FF0000]" + price;
			}
			popupArg.firstButtonText = price;
			popupArg.firstButtonClickHandler = ConfirmFinishRepair;
			popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            popupArg.secondButtonClickHandler = ClosePopup;
            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Follows the same split as FinishNow. Build mode spends locally and then logs, or shows
		/// the need-gem popup. Guild modes check the balance and spend only in the server response.
		/// </summary>
		private void ConfirmFinishRepair(object arg)
		{
			PopupManager.instance.Dequeue();
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				if (Main.instance.myPlayerDataManager.playerData.UseGem(_repairFinishGem))
				{
					Main.instance.currentController.QuitSelectMoveMode();
	                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REPAIR_BUILDING_FINISH_NOW, _repairFinishGem);
					NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REPAIR_IMMEDIATE);
                }
				else
				{
					PopupHelper.instance.NeedGemPopup();
                }
			}
			else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				if (Main.instance.myPlayerDataManager.playerData.GetGem() >= _repairFinishGem)
				{
					Main.instance.currentController.QuitSelectMoveMode();
					NetworkManager.instance.RequestGuildBuildingFinishRepairNow(selectedBuilding.id, ResponseGuildBuildingFinishRepairNow, Main.instance.guildController.townType);
                }
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
                }
			}
		}

        /// <summary>
        /// On success, the building named by bg_uid spends the last repair price locally and
        /// finishes its repair.
        /// </summary>
        private void ResponseGuildBuildingFinishRepairNow(ServerErrorType errorType, Dictionary<string, object> data)
        {
            if (errorType != ServerErrorType.SUCCESS)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType);
                return;
            }
            if (data == null)
            {
                return;
            }

            // Calc GemUsed On BgServer and Finish Repair After this.
            if (data.ContainsKey("bg_uid"))
            {
                string id = data.GetString("bg_uid");
                BgObject bg = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(id);
                if (bg != null && Main.instance.myPlayerDataManager.playerData.UseGem(_repairFinishGem))
                {
                    (bg as IBgRepairable).FinishRepairNow();
                }
            }
        }

		/// <summary>
		/// Closes the top popup without acting.
		/// </summary>
		private void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }
		#endregion
		#region Rebuild
		/// <summary>
		/// The nectar cost comes from the building's troop table. A cost above nectar capacity can
		/// never be met and only shows a message; a cost above stored nectar opens the resource
		/// popup with this method as retry.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRebuild()
		{
			IBgRebuildable buildingRebuildable = selectedBuilding as IBgRebuildable;
			TroopProductTable productTable = buildingRebuildable.GetTroopProductTableForRebuild();
			if (productTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar));
			}
			else if (productTable.trainNectar > selectedBuilding.bgData.totalNectar)
			{
				PopupHelper.instance.NeedResourcePopup(productTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
					NguiController.CostType.NECTAR, OnClickRebuild);
			}
			else
			{
				Main.instance.buildController.QuitSelectMoveMode();
                NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD);
            }
		}
		
		/// <summary>
		/// Drops the selection and logs the rebuild cancel to the server.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRebuildCancel()
		{
			Main.instance.buildController.QuitSelectMoveMode();
            NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD_CANCEL);
        }
		
		/// <summary>
		/// Stores the last computed price in tempGem before asking to confirm. Before the tutorial
		/// is complete, it finishes at once.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRebuildFinish()
		{
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _rebuildFinishGem;
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRebuild), this.selectedBuilding.bgProductTable.name, _rebuildFinishGem.ToString());
				popupArg.resourceType = BasePopup.ResourceType.GEM;
				string price = _rebuildFinishGem.ToString();
				if (_rebuildFinishGem > myPlayerData.GetGem())
				{
					price = "[FF0000]" + price;
				}
				popupArg.firstButtonText = price;
				popupArg.firstButtonClickHandler = RebuildFinishNow;
				popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				popupArg.secondButtonClickHandler = this.ClosePopup;
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
			}
			else
			{
				RebuildFinishNow(null);
			}
		}

		/// <summary>
		/// The parameterless UseGem call comes after OnClickRebuildFinish stored the price in
		/// tempGem. On success the action is tracked and logged; otherwise the gem shop opens.
		/// </summary>
		public void RebuildFinishNow(object arg)
		{
			PopupManager.instance.Dequeue();
			if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
			{
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REBUILD_BUILDING_FINISH_NOW, _rebuildFinishGem);
				Main.instance.buildController.QuitSelectMoveMode();
                NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD_IMMEDIATE);
            }
			else
			{
                WindowManager.instance.PushWindow<ShopWindow>(null, true);
                WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
			#endregion
		#region Sell Building
		/// <summary>
		/// Reads the sale price through the building's Sell call. A building that sells for nothing
		/// is cleared without a popup. When both prices are positive, the gold text replaces the
		/// nectar text in the description.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void SellInit()
		{
			IBgSellable useSellableObject = selectedBuilding as IBgSellable;
			useSellableObject.Sell(out _sellPriceNectar, out _sellPriceGold);
			if (_sellPriceGold == 0 && _sellPriceNectar == 0)
			{
				InitSellValue(null);
				return;
			}
			TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
			popupArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Sell_Title), selectedBuilding.bgProductTable.name);
			if (_sellPriceNectar > 0)
			{
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SellPopup_Desc), string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_NectarCount), _sellPriceNectar.ToString()));
			}
			if (_sellPriceGold > 0)
			{
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SellPopup_Desc), string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_GoldCount), _sellPriceGold.ToString()));
			}
			popupArg.resourceType = BasePopup.ResourceType.NONE;
			popupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			popupArg.firstButtonClickHandler = this.Sell;
			popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			popupArg.secondButtonClickHandler = this.InitSellValue;
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Closes the popup and zeroes both sale prices; Sell calls it on each of its exits.
		/// </summary>
		public void InitSellValue(object arg)
		{
			PopupManager.instance.Dequeue();
			_sellPriceGold = _sellPriceNectar = 0;
		}

		/// <summary>
		/// Refuses the sale when the proceeds would overflow storage. For example, 9000 gold stored
		/// with capacity 10000 and a 2000 sale is refused. Otherwise it stores the proceeds,
		/// deletes the building, logs the sale and refreshes the deployable area.
		/// </summary>
		private void Sell(object arg)
		{
			if (_sellPriceGold > 0 && myPlayerData.bgData.totalGold + _sellPriceGold > myPlayerData.bgData.totalGoldCapacity)
			{
				InitSellValue(null);
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SellFullGoldStorage));
				Main.instance.buildController.QuitSelectMoveMode();
				return;
			}
			if (_sellPriceNectar > 0 && myPlayerData.bgData.totalNectar + _sellPriceNectar > myPlayerData.bgData.totalNectarCapacity)
			{
				InitSellValue(null);
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SellNeedNectarStorage));
				Main.instance.buildController.QuitSelectMoveMode();
				return;
			}
			PopupManager.instance.Dequeue();
			IBgSellable buildingSellable = selectedBuilding as IBgSellable;
			if (buildingSellable == null)
				return;
			int totalAmount;
			
			// Only one resource is stored: gold when positive, otherwise nectar. With neither, the
			// method returns before deleting the building.
			if (_sellPriceGold > 0)
			{
				Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_sellPriceGold, out totalAmount);
			}
			else if (_sellPriceNectar > 0)
			{
				Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(_sellPriceNectar, out totalAmount);
			}
			else
			{
				return;
			}
			
			Main.instance.buildController.QuitSelectMoveMode();
			Main.instance.myPlayerDataManager.playerData.bgData.DeleteBgObject(selectedBuilding);
            NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_SELL);
            InitSellValue(null);
			TileRefreshManager.instance.hideMode = true;
			Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);
        }
		#endregion
		#region Remove
		/// <summary>
		/// Checks run in order: a free builder, then the price against storage capacity (never
		/// payable), then against stored amounts (payable after a top-up). Each top-up popup
		/// retries this method with the shortfall.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRemove()
		{
			if (!Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(selectedBuilding.bgProductTable))
			{
				PopupHelper.instance.NeedBuilderPopup(OnClickRemove);
			}
			else if (selectedBuilding.bgProductTable.priceGold >
			         Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
			{
				NguiController.instance.SystemMessage(
					LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold));
			}
			else if (selectedBuilding.bgProductTable.priceNectar >
			         Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
			{
				NguiController.instance.SystemMessage(
					LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar));
			}
			else if (selectedBuilding.bgProductTable.priceGold > selectedBuilding.bgData.totalGold)
			{
				PopupHelper.instance.NeedResourcePopup(
					selectedBuilding.bgProductTable.priceGold -
					Main.instance.myPlayerDataManager.playerData.bgData.totalGold,
					NguiController.CostType.GOLD, OnClickRemove);
			}
			else if (selectedBuilding.bgProductTable.priceNectar > selectedBuilding.bgData.totalNectar)
			{
				PopupHelper.instance.NeedResourcePopup(
					selectedBuilding.bgProductTable.priceNectar -
					Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
					NguiController.CostType.NECTAR, OnClickRemove);
			}
			else
			{
				Main.instance.buildController.QuitSelectMoveMode();
				// An ADOBSTACLE first shows its reward: gold, else nectar, else gem, by the first
				// positive sell price. With no reward the method returns after the selection has
				// already been dropped.
				if (selectedBuilding.bgProductTable.bgType == BgType.ADOBSTACLE)
				{
					string rewardDesc =
						LocalizationTable.instance.GetString(LocalizationType.GoldTree_RewardPopupDesc);
					if (selectedBuilding.bgProductTable.sellPriceGold > 0)
					{
						rewardDesc = string.Format(rewardDesc,
							LocalizationTable.instance.GetString(LocalizationType.Resource_Gold),
							selectedBuilding.bgProductTable.sellPriceGold);
					}
					else if (selectedBuilding.bgProductTable.sellPriceNectar > 0)
					{
						rewardDesc = string.Format(rewardDesc,
							LocalizationTable.instance.GetString(LocalizationType.Resource_Nectar),
							selectedBuilding.bgProductTable.sellPriceNectar);
					}
					else if (selectedBuilding.bgProductTable.sellPriceGem > 0)
					{
						rewardDesc = string.Format(rewardDesc,
							LocalizationTable.instance.GetString(LocalizationType.Resource_Gem),
							selectedBuilding.bgProductTable.sellPriceGem);
					}
					else
					{
						return;
					}

					OneButtonPopup.InitArguments initOneButtonArgs = new OneButtonPopup.InitArguments();
					initOneButtonArgs.titleText =
						LocalizationTable.instance.GetString(LocalizationType.GoldTree_RewardPopupTitle);
					initOneButtonArgs.descText = rewardDesc;
					initOneButtonArgs.disableClose = true;
					initOneButtonArgs.resourceType = BasePopup.ResourceType.NONE;
					initOneButtonArgs.buttonClickHandler = ProceedRemoveObstacle;
					initOneButtonArgs.buttonArg = null;
					initOneButtonArgs.buttonText =
						LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);

					PopupManager.instance.Enqueue<OneButtonPopup>(initOneButtonArgs, BasePopup.PopupType.NORMAL);
				}
				else
				{
				    NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE);
                }
			}
		}

		/// <summary>
		/// Logs the removal, and removes at once when the table's upgradeTime is 0. It then tracks
		/// the reward and locks input for a second before the ad.
		/// </summary>
		private void ProceedRemoveObstacle(object arg)
		{
            NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE);
            if (selectedBuilding.bgProductTable.upgradeTime == 0)
            {
                (selectedBuilding as BgObstacle).CompleteRemove(null);
            }

            PopupManager.instance.Dequeue();

            if (selectedBuilding != null)
            {
                // The tracked reward checks gem first, then nectar, then gold, the reverse of the
                // order used for the reward popup text.
                NguiController.CostType costType = NguiController.CostType.NONE;
                int costValue = 0;
                if (selectedBuilding.bgProductTable.sellPriceGem > 0)
                {
                    costType = NguiController.CostType.GEM;
                    costValue = selectedBuilding.bgProductTable.sellPriceGem;
                }
                else if (selectedBuilding.bgProductTable.sellPriceNectar > 0)
                {
                    costType = NguiController.CostType.NECTAR;
                    costValue = selectedBuilding.bgProductTable.sellPriceNectar;
                }
                else if (selectedBuilding.bgProductTable.sellPriceGold > 0)
                {
                    costType = NguiController.CostType.GOLD;
                    costValue = selectedBuilding.bgProductTable.sellPriceGold;
                }
                FiveRocksManager.instance.TrackRemoveAdObstacle(costType, costValue, AdMobManager.instance.IsInterstitialAdAvailable(AdMobManager.InterstitialType.GOLDTREE_OBSTACLE));
            }
            
            // Game and UI input stay off until ShowAD turns them back on.
            JGUI.instance.isGameInputAllowed = false;
            NguiController.instance.uiCamera.useTouch = false;
            NguiController.instance.uiCamera.useMouse = false;

            // Invoke finds ShowAD by its name string, so renaming that method breaks the delayed
            // call.
            Invoke("ShowAD", 1.0f);
        }

		/// <summary>
		/// Restores game and UI input, then shows the interstitial for the obstacle removal.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
        public void ShowAD()
        {
            JGUI.instance.isGameInputAllowed = true;
            NguiController.instance.uiCamera.useTouch = true;
            NguiController.instance.uiCamera.useMouse = true;
            
            AdMobManager.instance.ShowInterstitial(AdMobManager.InterstitialType.GOLDTREE_OBSTACLE);
        }

		/// <summary>
		/// Drops the selection and logs the removal cancel.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRemoveCancel()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE_CANCEL);
        }
		
		/// <summary>
		/// Stores the last removal price in tempGem before confirming; before the tutorial is
		/// complete it finishes at once.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRemoveFinish()
		{
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _removeFinishGem;
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
				popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
				popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRemove), this.selectedBuilding.bgProductTable.name, _removeFinishGem.ToString());
				popupArg.resourceType = BasePopup.ResourceType.GEM;
				string price = _removeFinishGem.ToString();
				if (_removeFinishGem > myPlayerData.GetGem())
				{
					price = "[FF0000]" + price;
				}
				popupArg.firstButtonText = price;
				popupArg.firstButtonClickHandler = RemoveFinishNow;
				popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				popupArg.secondButtonClickHandler = this.ClosePopup;
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
			}
			else
			{
				RemoveFinishNow(null);
			}
		}
		
		/// <summary>
		/// Spends with the parameterless UseGem after tempGem was set. On success it tracks and
		/// logs; otherwise the gem shop opens.
		/// </summary>
		private void RemoveFinishNow(object arg)
		{
			PopupManager.instance.Dequeue();
			if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
			{
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REMOVE_OBSTACLE_FINISH_NOW, _removeFinishGem);
                Main.instance.buildController.QuitSelectMoveMode();
                NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE);
            }
			else
			{
                WindowManager.instance.PushWindow<ShopWindow>(null, true);
                WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
		#endregion
		#region Clear
        /// <summary>
        /// Deletes the selected object locally with no cost and no server log from here.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickClear()
		{
			Main.instance.buildController.QuitSelectMoveMode();
            Main.instance.myPlayerDataManager.playerData.bgData.DeleteBgObject(selectedBuilding);
		}
		#endregion
		#region BG_SS
		
		/// <summary>
		/// Closes the menu, prepares the HUD for capture and takes the screenshot;
		/// CompleteScreenshot runs when it is done.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickScreenShot1()
		{
			CloseBgMenu();
			NguiController.instance.ReadyScreenshot(true, true);
            Main.instance.TakeScreenshot(CompleteScreenshot);
		}

		/// <summary>
		/// Same capture as OnClickScreenShot1, for the second screenshot button.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickScreenShot2()
		{
			CloseBgMenu();
			NguiController.instance.ReadyScreenshot(true, true);
            Main.instance.TakeScreenshot(CompleteScreenshot);
		}		

        /// <summary>
        /// Restores the HUD after capture and shows the three-button post-capture menu.
        /// </summary>
        private void CompleteScreenshot()
		{
			NguiController.instance.ReadyScreenshot(false, true);
			this.CreateScreenshotMenu();
		}
		
		/// <summary>
		/// Builds the menu without OpenBgMenu. It clears _closeBgMenu itself so that CloseBgMenu
		/// still works, and sets the count to 3 for centring.
		/// </summary>
		private void CreateScreenshotMenu()
		{
			screenShotButton2.SetActive(true);
			postButton.SetActive(true);
			comebackButton.SetActive(true);
		    _closeBgMenu = false;			
			_bgButtonCount = 3;

            RefreshBgMenuButton();
		}
		
		/// <summary>
		/// Starts Main's posting coroutine; the message built above is not passed to it.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickPost()
		{
		    string message = string.Format(
		        LocalizationTable.instance.GetString(LocalizationType.FacebookScreenShot_VillageMessage),
		        Main.instance.myPlayerDataManager.playerData.basicData.nickname);
            StartCoroutine(Main.instance.FacebookPost());
        }

		/// <summary>
		/// Drops the captured texture and leaves screenshot mode.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickComeback()
		{
			UnityPluginManager.instance.DestroyScreenshotTexture();
            Main.instance.screenshotMode = false;
        }
		
		/// <summary>
		/// Replaces the studio buttons with capture and back. It keeps the menu counted as open and
		/// re-centres for 2 buttons.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickScreenShotMode()
		{
			Main.instance.screenshotMode = true;
			screenShotModeButton.SetActive(false);
			everyplayModeButton.SetActive(false);
			screenshotButton1.SetActive(true);
			comebackButton.SetActive(true);
		    _closeBgMenu = false;
			_bgButtonCount = 2;

            RefreshBgMenuButton();
		}

		/// <summary>
		/// Closes the menu, turns recording mode on and lets the build HUD show its recording
		/// controls.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickEveryPlayMode()
		{
			CloseBgMenu();
			EveryPlayManager.instance.SetRecordingMode(true);
			NguiController.instance.buildHud.GetComponent<BuildHud>().SetEveryPlayUI();
		}
		#endregion
		#region HellGate
		/// <summary>
		/// Hands the hell gate action to the build HUD.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickHellGateButton()
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickSpecialDefense();
		}
		#endregion
		#region DailyMission
		/// <summary>
		/// When the daily missions need renewing today, they are requested first and the window
		/// opens in the callback; otherwise the window opens at once.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickDailyMissionButton()
		{
			DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
			if(dailyMissionData.IsRenewDailyMissionToday())
			{
                dailyMissionData.RequestDailyMissionToday(() =>
                {
                    WindowManager.instance.PushWindow<DailyMissionWindow>(null, true);
                });
            }
            else
            {
                WindowManager.instance.PushWindow<DailyMissionWindow>(null, true);
            }
            
        }
		
		#endregion
		#region HeroSummonDragon
		/// <summary>
		/// Refused once the dragon summon count reaches the configured maximum. Otherwise the
		/// current window is popped before the dragon summon window is pushed.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickSummonDragonButton()
		{
			if (ConfigDataTable.instance.dragonMaxSummonCount <=
				Main.instance.myPlayerDataManager.playerData.heroData.dragonSummonCount)
			{
                NguiController.instance.SystemMessage(
                    LocalizationTable.instance.GetString(LocalizationType.DragonWake_Limit));
            }
            else
			{
				WindowManager.instance.PopWindow(null);
                HeroSummonDragonWindow.InitArgs summonDragonArgs = new HeroSummonDragonWindow.InitArgs();
                WindowManager.instance.PushWindow<HeroSummonDragonWindow>(summonDragonArgs, true);
            }
		}
		#endregion

		#region Help funcs
		/// <summary>
		/// True only for a rechargeable building whose auto recharge is off; manual refill buttons
		/// are hidden while auto recharge runs.
		/// </summary>
		private bool IsShowRechargeButton(BgObject bg)
		{
			if (bg != null && bg is IBgRechargeable)
			{
				IBgRechargeable recharge = bg as IBgRechargeable;
				if (recharge.IsAutoRechargeOn())
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Same condition as IsShowRechargeButton: buying auto refill is offered only while it is
        /// off.
        /// </summary>
        private bool IsShowBuyAutoRechargeButton(BgObject bg)
        {
            if (bg != null && bg is IBgRechargeable &&
                (bg as IBgRechargeable).IsAutoRechargeOn() == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Extending is offered only while auto recharge is on, so for a rechargeable building this
        /// and the buy check never both hold.
        /// </summary>
        private bool IsShowExtendAutoRechargeButton(BgObject bg)
        {
            if (bg != null && bg is IBgRechargeable)
            {
                return (bg as IBgRechargeable).IsAutoRechargeOn();
            }
            else
            {
                return false;
            }
        }
		#endregion

        private delegate void BgMenuCallback();
    }
}
