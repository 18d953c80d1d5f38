/*
 * Builds and drives the building upgrade dialog: Init reads the selected building and its
 * next-level product table, works out any discount event, fills the stat bars, cost, time and
 * unlock lists, then waits for the upgrade button. Stat display goes through SetUpgradeGrid,
 * SetBgDefenseDesc and SetupGuildBuffInfo, and the unlock rows through SetUnlockableList.
 * OnClickUpgradeButton re-checks whether the upgrade is allowed and then closes the window and
 * sends a request, or shows the matching shortage message or popup. Guild-mode upgrades finish in
 * ResponseGuildBuildingUpgrade when the server replies, and Update counts down the shown discount
 * event every frame.
 */
namespace RenriVo.GUI.Windows
{
	using GUI.BaseSystem;
	using GUI.Popup;
	using Base;
	using Base.Event;
	using AssistantSystem.J;
	using Controller;
	using Controller.SubController;
	using Manager;
	using Player;
	using Player.Bg;
	using Player.Bg.Interface;
	using Player.Boosting;
	using Player.Inbox;
	using Player.Guild;
	using Player.Troop;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using GUI.BuildingMenu;
	using RenriVo.GUI.Components;
	using LocalizationSystem;
	/// <summary>
	/// Window state is rebuilt on each Init; the prices and event lists it caches are read again by
	/// OnClickUpgradeButton, so Init must run before the button can be used.
	/// </summary>
	public class BgUpgradeWindow : BaseWindow
	{	
		/// <summary>
		/// Passed to Init as its object argument. isUpgradeOnly true means a normal upgrade paid in
		/// the level's own resource with a build time; false means upgrade-and-finish, paid in gems
		/// with no time shown.
		/// </summary>
		public class InitArgument
		{
			public BgObject bgObject;
			public bool isUpgradeOnly = true;
		}

		/// <summary>
		/// Replaced on every SetUpgradeGrid call by the shared table from BgTable, so the starting
		/// empty dictionary is never read for lookups.
		/// </summary>
		private Dictionary<BgType, BgInfoTable> infoTables = new Dictionary<BgType, BgInfoTable>();
		/// <summary>
		/// Reused as the argument when the event-ended popup calls Init again, so the window
		/// reopens for the same building and mode.
		/// </summary>
		private BgUpgradeWindow.InitArgument _initArg = new BgUpgradeWindow.InitArgument();
		/// <summary>
		/// Holds only the town hall and barrack unlock rows; OnDisable destroys these. Cloud altar
		/// rows are not tracked here and are cleared by SetUnlockableList on the next Init.
		/// </summary>
		private List<UnlockComponent> _unlockComponents = new List<UnlockComponent>();

		private BgInfoTable _bgInfoTable;
		private BgObject _currentBgObject;
		/// <summary>
		/// Set in Init with the upgrade-only check and set again on each button press with the
		/// window's real mode, so the banner and the click result can be based on different checks.
		/// </summary>
		private UpgradeResultType _upgradeAllowedResult;
		// for display BgDefenseDesc
		public GameObject bgDefenseDescGo;
		public GameObject bgThumbnailParent;
		public UILabel damageType;
		public UILabel favoriteTarget;
		public UILabel range;
		public UILabel targets;

		// cache max values for display
		int _maxHp = 0;
		/// <summary>
		/// Each maximum is taken from the highest-level product table of the building type and used
		/// as the full length of its progress bar.
		/// </summary>
		int _maxDps = 0;
		int _maxCapacity = 0;
		/// <summary>
		/// Overwritten with the highest level's produceHour when the aether production row is
		/// shown, so its scale differs from gold and nectar.
		/// </summary>
		float _maxProductionRate = 0f;

		public UIGrid infoGrid;
		public GameObject damagePerSecondGo;
		public GameObject damage;
		public GameObject hitpointsGo;
		public GameObject goldProductionRateGo;
		public GameObject nectarProductionRateGo;
		public GameObject aetherProductionRateGo;
		public GameObject goldCapacityGo;
		public GameObject nectarCapacityGo;
		public GameObject aetherCapacityGo;
		public GameObject troopCapacityGo;
		public GameObject guildHallCapacityGo;
		public GameObject slowRateGo;
		public GameObject cloudAltarGo;
		public UILabel[] cloudAltarLabelList;
		public GameObject hellGateGo;
		public UILabel hellGateCapacityLabel;
		public UILabel hellGateRechargeTimeLabel;
		public GameObject heroAltarGo;
		public UILabel heroAltarRechargeTimeLabel;
		public GameObject campfireCapacityGo;
		public UILabel campfireCapacityLabel;
		public GameObject heroShipGo;
		public UILabel heroShipQuestCountLabel;

		public UILabel windowTitle;
		public UILabel upgradeTime;
		public UILabel upgradeCost;
		public UISprite upgradeCostType;
		public GameObject cannotUpgradeGo;
		public UILabel cannotUpgradeLabel;

		public GameObject damageBuffRateGo;
		public GameObject hpBuffRateGo;
		public GameObject attackSpeedBuffRateGo;
		public GameObject moveBuffRateGo;

		public UIAtlas guiAtlas;
		public UILabel unlockLabel;
		public UIGrid unlockComponentGrid;
		public GameObject unlockableItems;
		public GameObject unlockComponentPrefab;

		public UIGrid cloudAltarUnlockComponentGrid;
		public GameObject cloudAltarUnlockableItems;
		public GameObject cloudAltarUnlockComponentPrefab;

		/// <summary>
		/// Discounted price shown in the window; OnClickUpgradeButton reuses it to work out how
		/// much gold, nectar, gem or star is missing.
		/// </summary>
		protected int _upgradePrice;

		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			// An open popup is dequeued before the window fills itself, so that popup is not left
			// sitting on top of this window.
			if (PopupManager.instance.IsPopupActive())
			{
				PopupManager.instance.Dequeue();	
			}
			// CheckList header
			// 1. set args
			if(!(windowInitArg is BgUpgradeWindow.InitArgument)) return;
			// Any other argument type makes Init return at once, so the window keeps whatever it
			// showed before.
			_initArg = windowInitArg as BgUpgradeWindow.InitArgument;
			// 2. declare some variables
			BgObject selectedBuilding = _initArg.bgObject;
			BgProductTable nextProductData = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable;
			// A null next-level table means the building has no higher level, and nothing in the
			// window is filled.
			if(nextProductData == null) return;

			// Cleared first so that Update does not keep counting down an event from an earlier
			// opening.
			eventToDisplay = null;

			// 3. discount rate
			EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, selectedBuilding.bgType.ToString(), 1);
			// Only an upgrade-discount event with a rate above zero is kept in the list; its id is
			// sent with the upgrade-and-finish request.
			_eventList.Clear();
			if (eventInfo.rate > 0) _eventList.Add(eventInfo);
			if (_initArg.isUpgradeOnly)
			{
				// A normal upgrade shows a banner only for the upgrade-discount event; the event
				// object is looked up by id in buildModeEvent.
				if (eventInfo.eventId != null)
				{
					discountEvent = (EventManager.instance.buildModeEvent[eventInfo.eventId] as Base.Event.DiscountBgUpgrade);
					eventToDisplay = discountEvent;
					discountEventGo.SetActive(true);
					discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), eventInfo.rate);
				}
				else
				{
					discountEvent = null;
					discountEventGo.SetActive(false);
				}
			}
			else
			{
				// The instant-complete discount is added when it has an id, even when its rate is
				// zero.
				EventManager.appliedEventInfo discountInstantEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, selectedBuilding.bgType.ToString(), 1);
				if (discountInstantEventInfo.eventId != null) _eventList.Add(discountInstantEventInfo);
				
				if (_eventList.Count > 0)
				{
					// Sorts from lowest to highest rate, so element 0 has the smallest rate; with
					// two events at 10 and 20, the banner shows 10. Equal rates give -1.
					_eventList.Sort((EventManager.appliedEventInfo cmp1, EventManager.appliedEventInfo cmp2) =>
					{
						if (cmp2.rate == cmp1.rate) return -1;
						return cmp1.rate.CompareTo(cmp2.rate);
					});
					eventToDisplay = EventManager.instance.buildModeEvent[_eventList[0].eventId];
					discountEventGo.SetActive(true);
					discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _eventList.ElementAt(0).rate);
				}
				else
				{
					discountEvent = null;
					discountEventGo.SetActive(false);
				}
			}
			// On both paths the price discount comes from the upgrade-discount event, not from the
			// instant-complete one.
			_discountRate = eventInfo.rate;
			long nextProductUpgradeTime = nextProductData.upgradeTime;
			_currentBgObject = selectedBuilding;
			SetUpgradeGrid(selectedBuilding);
			windowTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_Title), nextProductData.name, nextProductData.level.ToString());
			// A build time is shown only for a normal upgrade whose next level takes time; the
			// upgrade-and-finish path always shows the no-time text.
			if (_initArg.isUpgradeOnly && nextProductUpgradeTime > 0)
			{
				upgradeTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(nextProductUpgradeTime);
			}
			else
			{
				upgradeTime.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoTime);
			}
			// Range, damage type and target panel appear only for buildings whose target category
			// is defense.
			if (selectedBuilding.bgTargetCategory == BgTargetCategoryType.DEFENSE)
			{
				bgDefenseDescGo.SetActive(true);
				SetBgDefenseDesc(selectedBuilding);
			}
			else
			{
				bgDefenseDescGo.SetActive(false);
			}
			// Checked here with the upgrade-only flag set to true whatever the window's mode; it
			// drives only the town hall level banner below.
			_upgradeAllowedResult = _currentBgObject.bgData.IsUpgradeAllowed(_currentBgObject, true);

			// Earlier thumbnails are removed first so that opening the window again does not stack
			// models under the same parent.
			RenriVoUtility.DeleteChildObject(bgThumbnailParent, true);
			GameObject thumbnailGo = Instantiate(nextProductData.thumbnailPrefab) as GameObject;
			thumbnailGo.transform.parent = bgThumbnailParent.transform;
			thumbnailGo.transform.localPosition = Vector3.zero;
			thumbnailGo.transform.localScale = Vector3.one;
			if (_initArg.isUpgradeOnly)
			{
				// The cost type is worked out from the next level's product table, and each branch
				// pairs the price with the stock it is checked against and an icon.
				NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg((selectedBuilding as IBgUpgradable).nextLevelBgProductTable);
				_upgradePrice = 0;
				if (costType == NguiController.CostType.GOLD)
				{
					_upgradePrice = EventManager.instance.CalcDiscountedValue(nextProductData.priceGold, _discountRate);
					// The price turns red when the player's stock is below it; for example a
					// discounted price of 1200 against 1000 gold shows red. Nothing here blocks
					// the click.
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold) ? Color.white : Color.red;
					upgradeCostType.spriteName = "CommonIcon_Resource_Gold";
				}
				else if (costType == NguiController.CostType.NECTAR)
				{
					_upgradePrice = EventManager.instance.CalcDiscountedValue(nextProductData.priceNectar, _discountRate);
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) ? Color.white : Color.red;
					upgradeCostType.spriteName = "CommonIcon_Resource_Nectar";
				}
				else if (costType == NguiController.CostType.GEM)
				{
					_upgradePrice = EventManager.instance.CalcDiscountedValue(nextProductData.priceGem, _discountRate);
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.GetGem()) ? Color.white : Color.red;
					// In guild town and guild fort modes the gem price shows the guild gem icon
					// instead of the player gem icon.
					if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
						upgradeCostType.spriteName = "CommonIcon_Resource_Guildgem";
					else
						upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
				}
				else if (costType == NguiController.CostType.STAR)
				{
					// Star prices are not passed through the discount calculation and are checked
					// against the guild's star count.
					_upgradePrice = nextProductData.priceStar;
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.guildDataManager.myGuildData.guildStar) ? Color.white : Color.red;
					upgradeCostType.spriteName = "CommonIcon_Resource_Medal3";
				}
                else if (costType == NguiController.CostType.AETHER)
                {
                    _upgradePrice = EventManager.instance.CalcDiscountedValue(nextProductData.priceGold, _discountRate);
                    upgradeCost.color = (_upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether) ? Color.white : Color.red;
                    upgradeCostType.spriteName = "CommonIcon_Resource_Aether";
				}
				else
				{
					// NOT OPEN
				}

				upgradeCost.text = _upgradePrice.ToString();
			}
			else
			{
				// The instant price comes from player data's GetUpgradeAndFinishCost, always shown
				// with the gem icon.
				_upgradePrice = Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost(_initArg.bgObject);
				upgradeCost.text = _upgradePrice.ToString();
				upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
				// In build mode the player's own gems are checked, in guild modes the guild's
				// gems, and in any other mode the price stays white.
				if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem) ? Color.white : Color.red;
				else if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
					upgradeCost.color = (_upgradePrice <= Controller.Main.instance.guildDataManager.myGuildData.guildGem) ? Color.white : Color.red;
				else
					upgradeCost.color = Color.white;
			}
			// Only a too-low town hall level shows the banner; missing builders or resources show
			// nothing until the button is pressed.
			cannotUpgradeGo.SetActive(_upgradeAllowedResult == UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL);
			if (cannotUpgradeGo.activeSelf)
			{
				string cannotUpgradeReasonDesc = string.Empty; 
				// Guild modes use the guild-town-level text; the required level from the next
				// table fills the placeholder.
				if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
					cannotUpgradeReasonDesc = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_NeedGuildTownLevel);
				else
					cannotUpgradeReasonDesc = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_NeedTownHall);
				cannotUpgradeLabel.text = string.Format(cannotUpgradeReasonDesc, nextProductData.townhallLevel);
			}
			// Runs last, after _currentBgObject and the stat grid are set.
			SetUnlockableList(selectedBuilding);
		}

		public override void Close ()
		{
			base.Close ();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Walks the list backwards and destroys each row's GameObject before clearing the
			// list, so a disabled window holds no stale unlock rows.
			for(int i = _unlockComponents.Count - 1; i >= 0; i--)
			{
				Destroy(_unlockComponents[i].gameObject);			
			}
			_unlockComponents.Clear();
		}
		//=============================================================================================
		// Discount Event
		//=============================================================================================
		public GameObject discountEventGo;
		public UILabel discountEventLabel;
		public UILabel discountRemainingTimeLabel;

		protected Base.Event.DiscountBgUpgrade discountEvent;
		protected BaseEvent eventToDisplay;

		protected int _discountRate = 0;
		/// <summary>
		/// Starts at -1 so the first Update with a real remaining time always writes the label.
		/// </summary>
		private long _oldDiscountRemainingTime = -1L;

		protected List<EventManager.appliedEventInfo> _eventList = new List<EventManager.appliedEventInfo>();
		/// <summary>
		/// Runs each frame while the discount banner is shown. It hides the banner once the event's
		/// end time passes and otherwise rewrites the countdown only when the remaining time
		/// changes.
		/// </summary>
		protected override void Update()
		{
			if (discountEventGo.activeSelf == false) return;
			if (eventToDisplay == null) return;
			long remaining = JWWW.instance.serverTimestamp.GetRemainingTime(eventToDisplay.endTime);
			if (remaining <= 0L)
			{
				discountEventGo.SetActive(false);
			}
			else
			{
				if (_oldDiscountRemainingTime != remaining)
				{
					_oldDiscountRemainingTime = remaining;
					discountRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
				}
			}
		}

		//====================
		// upgrade grid
		//====================
		private void SetUpgradeGrid(BgObject selectedBuilding)
		{
			// Compares the building's current level with the next, one progress bar per stat that
			// the type's info table allows to be shown.
			BgProductTable currentLevelProduct = selectedBuilding.bgProductTable;
			BgProductTable nextLevelProduct = (selectedBuilding as IBgUpgradable).nextLevelBgProductTable;
			// get bgInfoTable
			infoTables = Player.Bg.BgTable.instance.bgInfoTables;
			_bgInfoTable = infoTables[selectedBuilding.bgType];

			// declare sub list
			List<BgProductTable> bgProductTables = new List<BgProductTable>(Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);

			bgProductTables.Sort((BgProductTable cmp1, BgProductTable cmp2) =>
			                     {
				return cmp1.level.CompareTo(cmp2.level);
			});
			// The last entry after the ascending sort is the highest level. DPS is damage over
			// attack interval rounded to an int; for example 100 damage at interval 3 gives 33.33,
			// shown as 33.
			_maxDps = Mathf.RoundToInt((float)bgProductTables[bgProductTables.Count - 1].attackDamage / (float)bgProductTables[bgProductTables.Count - 1].attackInterval);
			_maxHp = bgProductTables[bgProductTables.Count - 1].hp;
			_maxCapacity = bgProductTables[bgProductTables.Count - 1].capacity;
			_maxProductionRate = (float)bgProductTables[bgProductTables.Count - 1].produce;

			// hitpoints
			hitpointsGo.SetActive(_bgInfoTable.showHitpoints);
			if (_bgInfoTable.showHitpoints)
			{
				// Each bar is given current value, next value and the type's maximum; hidden rows
				// are switched off and not filled.
				hitpointsGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.hp, nextLevelProduct.hp, _maxHp);
			}

			// damage per second
			damagePerSecondGo.SetActive(_bgInfoTable.showDamagePerSecond);
			if (_bgInfoTable.showDamagePerSecond)
			{
				damagePerSecondGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(Mathf.RoundToInt((float)currentLevelProduct.attackDamage / (float)currentLevelProduct.attackInterval), Mathf.RoundToInt((float)nextLevelProduct.attackDamage / (float)nextLevelProduct.attackInterval), _maxDps);
			}

			// damage
			damage.SetActive(_bgInfoTable.showDamage);
			if (_bgInfoTable.showDamage)
			{
				damage.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.attackDamage, nextLevelProduct.attackDamage, bgProductTables[bgProductTables.Count - 1].attackDamage);
			}

			// capacity
			goldCapacityGo.SetActive(_bgInfoTable.showGoldCapacity);
			if (_bgInfoTable.showGoldCapacity)
			{
				goldCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.capacity, nextLevelProduct.capacity, _maxCapacity);
			}

			nectarCapacityGo.SetActive(_bgInfoTable.showNectarCapacity);
			if (_bgInfoTable.showNectarCapacity)
			{
				nectarCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.capacity, nextLevelProduct.capacity, _maxCapacity);
			}

            // The aether rows, guild hall, campfire and buff rows are checked for null before use,
            // so a window prefab without them still works.
            if (aetherCapacityGo != null)
            {
				aetherCapacityGo.SetActive(_bgInfoTable.showAetherCapacity);
	            if (_bgInfoTable.showAetherCapacity)
	            {
	                aetherCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.capacity, nextLevelProduct.capacity, _maxCapacity);
	            }
            }

            // Guild halls show capacity on their own row, campfires as a plain "current -> next"
            // text, and every other type on the troop capacity row; the other two rows are hidden
            // in each case.
            if (currentLevelProduct.bgType == Player.Bg.BgType.GUILDHALL)
			{
				if(campfireCapacityGo != null)
					campfireCapacityGo.SetActive(false);

				if(guildHallCapacityGo != null)
				{
					guildHallCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);
					troopCapacityGo.SetActive(false);
					if (_bgInfoTable.showTroopCapacity)
					{
						guildHallCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.capacity, nextLevelProduct.capacity, _maxCapacity);
					}
				}
			}
			else if(selectedBuilding.bgType == Player.Bg.BgType.CAMPFIRE && campfireCapacityGo != null)
			{
				troopCapacityGo.SetActive(false);
				if(guildHallCapacityGo != null)
					guildHallCapacityGo.SetActive(false);
				campfireCapacityGo.SetActive(true);

				// For example capacity 20 at this level and 25 at the next shows "20 -> 25".
				campfireCapacityLabel.text = string.Format("{0} -> {1}", currentLevelProduct.capacity, nextLevelProduct.capacity);
			}
			else
			{
				troopCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);
				if(guildHallCapacityGo != null)
					guildHallCapacityGo.SetActive(false);
				if(campfireCapacityGo != null)
					campfireCapacityGo.SetActive(false);

				if (_bgInfoTable.showTroopCapacity)
				{
					troopCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.capacity, nextLevelProduct.capacity, _maxCapacity);
				}
			}

			// production rate
			goldProductionRateGo.SetActive(_bgInfoTable.showGoldProductionRate);
			if (_bgInfoTable.showGoldProductionRate)
			{
				goldProductionRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.produce, nextLevelProduct.produce, _maxProductionRate);
			}

			nectarProductionRateGo.SetActive(_bgInfoTable.showNectarProductionRate);
			if (_bgInfoTable.showNectarProductionRate)
			{
				nectarProductionRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.produce, nextLevelProduct.produce, _maxProductionRate);
			}

            if (aetherProductionRateGo != null)
            {
				aetherProductionRateGo.SetActive(_bgInfoTable.showAetherProductionRate);
	            if (_bgInfoTable.showAetherProductionRate)
	            {
	                // The aether bar uses hourly production, so its maximum is taken from
	                // produceHour rather than produce.
	                _maxProductionRate = bgProductTables[bgProductTables.Count - 1].produceHour;
	                aetherProductionRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.produceHour, nextLevelProduct.produceHour, _maxProductionRate);
	            }
            }

			// other infos
			slowRateGo.SetActive(_bgInfoTable.showSlowRate);
			if (_bgInfoTable.showSlowRate)
			{
				slowRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelProduct.pathPenalty, nextLevelProduct.pathPenalty, bgProductTables[bgProductTables.Count - 1].pathPenalty);
			}

			// guild buff info

			//guild
			if(damageBuffRateGo != null)
				damageBuffRateGo.SetActive(false);
			if(attackSpeedBuffRateGo != null)
				attackSpeedBuffRateGo.SetActive(false);
			if(moveBuffRateGo != null)
				moveBuffRateGo.SetActive(false);
			if(hpBuffRateGo != null)
				hpBuffRateGo.SetActive(false);
			if(nextLevelProduct.guildBufftable != null && currentLevelProduct.guildBufftable != null)
				SetupGuildBuffInfo(currentLevelProduct.guildBufftable, nextLevelProduct.guildBufftable);

			// Asks the grid to lay its children out again, since rows were just shown or hidden.
			infoGrid.repositionNow = true;

			//==================================================================================
			// hell gate - cloud altar
			//==================================================================================

			// hell gate
			if(hellGateGo != null)
			{
				hellGateGo.SetActive(_currentBgObject is BgHellGate);
				if(hellGateGo.activeSelf)
				{
					hellGateCapacityLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgUpgradeWindow_HellportalDesc), currentLevelProduct.capacity, nextLevelProduct.capacity);
					// Both produce values are divided by 60 for the recharge text; 3600 and 4800
					// would show as 60 and 80.
					hellGateRechargeTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_ColudAltarTime), currentLevelProduct.produce / 60, nextLevelProduct.produce / 60);
				}
			}

			// hero altar
			if (heroAltarGo != null)
			{
				heroAltarGo.SetActive(_currentBgObject is BgHeroAltar);
				if(heroAltarGo.activeSelf)
				{
					heroAltarRechargeTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_ColudAltarTime), currentLevelProduct.produce / 60, nextLevelProduct.produce / 60);
				}
			}

			// hero ship
			if (heroShipGo != null)
			{
				heroShipGo.SetActive(_currentBgObject is BgHeroShip);
				if(heroShipGo.activeSelf)
				{
					// Shows the current quest count plus the gain; 3 at this level and 5 at the
					// next shows "3 + 2".
					heroShipQuestCountLabel.text = string.Format("{0} + {1}", currentLevelProduct.capacity, nextLevelProduct.capacity - currentLevelProduct.capacity);
				}
			}
		}

		/// <summary>
		/// Shows the damage, attack speed, HP and move buff bars for the troop type of the
		/// next-level buff. A row appears only when the info table allows it and the next value is
		/// above zero.
		/// </summary>
		private void SetupGuildBuffInfo(GuildBuffTable currentLevelGuildBUffTable, GuildBuffTable nextLevelGuildBuffTable)
		{
			if(currentLevelGuildBUffTable == null)
				return;
			if(nextLevelGuildBuffTable == null)
				return;

			if(nextLevelGuildBuffTable != null)
			{
				// All buff tables for that troop type are scanned for each stat, and the largest
				// value becomes that bar's maximum; with values 5, 10 and 15 the maximum is 15.
				List<GuildBuffTable> table = GuildTable.instance.GetBuffTablesFromTroopType(nextLevelGuildBuffTable.troopType);

				//damage
				if(_bgInfoTable.showDamageIncreaseRate && nextLevelGuildBuffTable.damage > 0)
				{
					damageBuffRateGo.SetActive(true);
					int maxValue = 0;
					foreach(GuildBuffTable info in table)
					{
						if(info.damage > maxValue)
							maxValue = info.damage;
					}
					damageBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.damage, nextLevelGuildBuffTable.damage, maxValue);
				}
				else
				{
					damageBuffRateGo.SetActive(false);
				}

				//attack speed
				if(_bgInfoTable.showAttackSpeedIncreaseRate && nextLevelGuildBuffTable.attackSpeed > 0)
				{
					attackSpeedBuffRateGo.SetActive(true);
					int maxValue = 0;
					foreach(GuildBuffTable info in table)
					{
						if(info.attackSpeed > maxValue)
							maxValue = info.attackSpeed;
					}
					attackSpeedBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.attackSpeed, nextLevelGuildBuffTable.attackSpeed, maxValue);
				}
				else
				{
					attackSpeedBuffRateGo.SetActive(false);
				}

				//hp
				if(_bgInfoTable.showHPIncreaseRate && nextLevelGuildBuffTable.hp > 0)
				{
					hpBuffRateGo.SetActive(true);
					int maxValue = 0;
					foreach(GuildBuffTable info in table)
					{
						if(info.hp > maxValue)
							maxValue = info.hp;
					}
					hpBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.hp, nextLevelGuildBuffTable.hp, maxValue);
				}
				else
				{
					hpBuffRateGo.SetActive(false);
				}

				//move speed
				if(_bgInfoTable.showMoveIncreaseRate && nextLevelGuildBuffTable.move > 0)
				{
					moveBuffRateGo.SetActive(true);
					int maxValue = 0;
					foreach(GuildBuffTable info in table)
					{
						if(info.move > maxValue)
							maxValue = info.move;
					}
					moveBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.move, nextLevelGuildBuffTable.move, maxValue);
				}
				else
				{
					moveBuffRateGo.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Reads the current level's table. A splash range of 0 means single-target; a building
		/// that hits air and ground shows both, air only shows air, and anything else shows ground.
		/// </summary>
		private void SetBgDefenseDesc(BgObject selectedBuilding)
		{
			range.text = (selectedBuilding.bgProductTable.attackRange).ToString();
			
			damageType.text =
			(
				selectedBuilding.bgProductTable.splashRange == 0 ?
					LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle) :
					LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash)
			);

			targets.text =
			(
				selectedBuilding.bgProductTable.isAttackAir ?
					(
						selectedBuilding.bgProductTable.isAttackGround ?
							LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeBoth) :
							LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAir)
					) :
					LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeGround)
			);
			// The favorite target text is always the "any" string.
			favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAny);
		}

		//====================
		// unlockable
		//====================
		private void SetUnlockableList(BgObject selectedBuilding)
		{
			// Old rows are cleared before the type check, so types without unlock lists still
			// start from an empty grid and a hidden cloud altar panel.
			_unlockComponents.Clear();
			RenriVoUtility.DeleteChildObject(unlockComponentGrid.gameObject, false);
			if (cloudAltarUnlockComponentGrid != null) RenriVoUtility.DeleteChildObject(cloudAltarUnlockComponentGrid.gameObject, true);
			if (cloudAltarGo != null)
				cloudAltarGo.SetActive(false);

			// Only the town hall, barrack and cloud altar have unlock lists; every other type
			// hides both panels and returns.
			if (selectedBuilding.bgType != BgType.TOWNHALL && selectedBuilding.bgType != BgType.BARRACK && selectedBuilding.bgType != BgType.CLOUDALTAR)
			{
				if (unlockableItems.activeSelf) unlockableItems.SetActive(false);

				if (cloudAltarUnlockableItems != null)cloudAltarUnlockableItems.SetActive(false);

				return;
			}

			// set components
			int currentLevel = selectedBuilding.bgProductTable.level;
			// townhall
			if (selectedBuilding.bgType == BgType.TOWNHALL)
			{
				unlockableItems.SetActive(true);
				if (cloudAltarUnlockableItems != null) cloudAltarUnlockableItems.SetActive(false);

				// Lists the buildings unlocked at the next town hall level from the current one; a
				// null result returns with the panel shown but the grid left empty.
				List<BgProductTable> unlockableBgTables = Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetNextLevelUnlockBgObjects(currentLevel);
				unlockLabel.text = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_UnlockBuildingsDesc);
				if (unlockableBgTables != null)
				{
					for (int i = 0; i < unlockableBgTables.Count; i++)
					{
						GameObject go = Instantiate(unlockComponentPrefab) as GameObject;
						UnlockComponent unlockComponent = go.GetComponent<UnlockComponent>();
						unlockComponent.transform.parent = unlockComponentGrid.transform;
						unlockComponent.transform.localScale = Vector3.one;
						unlockComponent.transform.localPosition = Vector3.zero;
						unlockComponent.Init();
						unlockComponent.SetUnlockItemImage(unlockableBgTables[i].thumbnailPrefab);
						// The count label shows how many more of that building type can be placed,
						// such as "x2".
						string text = string.Format("x{0}", Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetIncreasedBgObjectMaxCount(unlockableBgTables[i].bgType));
						unlockComponent.SetUnlockItemCount(text);
						_unlockComponents.Add(unlockComponent);
					}
					unlockComponentGrid.repositionNow = true;
					// Resets the scroll panel holding the grid to its start so the first new row
					// is in view.
					unlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
				}
				else
				{
					return;
				}
			}

			// barrack
			else if (selectedBuilding.bgType == BgType.BARRACK)
			{
				unlockableItems.SetActive(true);
				if (cloudAltarUnlockableItems != null)cloudAltarUnlockableItems.SetActive(false);

				List<TroopProductTable> unlockableTroopTable = Controller.Main.instance.myPlayerDataManager.playerData.troopData.GetNextUnlockTroopList(currentLevel);
				unlockLabel.text = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_UnlockTroopsDesc);
				if (unlockableTroopTable != null)
				{
					for (int i = 0; i < unlockableTroopTable.Count; i++)
					{
						GameObject go = Instantiate(unlockComponentPrefab) as GameObject;
						UnlockComponent unlockComponent = go.GetComponent<UnlockComponent>();
						unlockComponent.transform.parent = unlockComponentGrid.transform;
						unlockComponent.transform.localScale = Vector3.one;
						unlockComponent.transform.localPosition = Vector3.zero;
						string troopTypeString = unlockableTroopTable[i].troopResourceTable.troopType.ToString().ToLower();
						unlockComponent.Init();
						// The icon sprite name is built from the troop type in lower case, inside
						// a fixed prefix and suffix in the GUI atlas.
						unlockComponent.SetUnlockItemImage(guiAtlas, string.Format("TroopCircleButton_{0}Small", troopTypeString));
						unlockComponent.SetUnlockItemCount(string.Empty);
						_unlockComponents.Add(unlockComponent);
					}
					unlockComponentGrid.repositionNow = true;
					unlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
				}
				else
				{
					return;
				}
			}

			// cloud altar
			else if (selectedBuilding.bgType == BgType.CLOUDALTAR)
			{
				unlockableItems.SetActive(false);
				if (cloudAltarUnlockableItems != null)cloudAltarUnlockableItems.SetActive(true);
				int currentBgLevel = selectedBuilding.bgProductTable.level;
				BgCloudAltarTable currentCloudAltarTable = null;
				BgCloudAltarTable nextCloudAltarTable = null;
				// Cloud altar tables are keyed by building level; when either the current or the
				// next level is missing, the right-side panel and item list stay hidden.
				if (BgTable.instance.bgCloudAltarTables.ContainsKey(currentBgLevel))
				{
					currentCloudAltarTable = BgTable.instance.bgCloudAltarTables[currentBgLevel];
				}
				if (BgTable.instance.bgCloudAltarTables.ContainsKey(currentBgLevel + 1))
				{
					nextCloudAltarTable = BgTable.instance.bgCloudAltarTables[currentBgLevel + 1];
				}
				// set right side UI
				if (currentCloudAltarTable != null && nextCloudAltarTable != null)
				{
					if (cloudAltarGo != null) cloudAltarGo.SetActive(true);
					if (cloudAltarLabelList != null)
					{
						// Each label shows the current value plus the gain. The cooldown is
						// divided by 3,600,000 (ms per hour), so 7,200,000 shows as 2.
						cloudAltarLabelList[0].text = string.Format("{0} + {1}", currentCloudAltarTable.summonCount, nextCloudAltarTable.summonCount - currentCloudAltarTable.summonCount);
						cloudAltarLabelList[1].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_ColudAltarTime), currentCloudAltarTable.summonCooltime / (1000L * 60L * 60L), nextCloudAltarTable.summonCooltime / (1000L * 60L * 60L));
						cloudAltarLabelList[2].text = string.Format("{0} + {1}", currentCloudAltarTable.requiredNectar, nextCloudAltarTable.requiredNectar - currentCloudAltarTable.requiredNectar);
					}
					if (nextCloudAltarTable != null)
					{
						List<BgCloudAltarItemListTable> nextUnlockableItemList = BgTable.instance.GetCloudAltarItemListTableList(currentBgLevel + 1);
						int iterator = 1;
						GameObject go = null;
						CloudAltarUnlockComponent unlockComponent = null;
						foreach (BgCloudAltarItemListTable cloudAltarItemListTable in nextUnlockableItemList)
						{
							// Items with zero weight are left out of the list, and aether items
							// are also left out when the player has no aether storage.
							if (cloudAltarItemListTable.weight == 0) continue;
							// if player can't have aether storage, do not display aether.
							if ((cloudAltarItemListTable.itemType == InboxItemType.AETHER) &&
							    !(Controller.Main.instance.buildController.myPlayerData.bgData.IsExistAetherStorage()))
								continue;

							go = Instantiate(cloudAltarUnlockComponentPrefab) as GameObject;
							unlockComponent = go.GetComponent<CloudAltarUnlockComponent>();
							unlockComponent.Init(cloudAltarItemListTable);
							unlockComponent.transform.parent = cloudAltarUnlockComponentGrid.gameObject.transform;
							unlockComponent.transform.localScale = Vector3.one;
							unlockComponent.transform.localPosition = Vector3.zero;
							// Rows are named 01, 02 and so on in the order they were created.
							unlockComponent.name = iterator.ToString("00");
							++iterator;
						}
					}
					cloudAltarUnlockComponentGrid.repositionNow = true;
					cloudAltarUnlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
				}
			}
		}

		/// <summary>
		/// Removes the unlock grid's children but does not clear _unlockComponents.
		/// </summary>
		private void DestroyUnlockList()
		{
			RenriVoUtility.DeleteChildObject(unlockComponentGrid.gameObject, false);
		}

		//=============================================================================================
		// Upgrade Events
		//=============================================================================================
		[Beebyte.Obfuscator.SkipRename()]
		protected virtual void OnClickUpgradeButton()
		{
			//=====================================================
			// Mission Shop Upgrade
			//=====================================================
			if (Base.Settings.instance.renriVoSettings.showMissionShop)
			{
				// When the mission shop setting is on, the cost and permission checks below are
				// skipped: the window and menu close and Upgrade is called at once with a start
				// time of 0.
				IBgUpgradable targetBgU = _currentBgObject as IBgUpgradable;
				if (targetBgU == null) return;
				if (targetBgU.nextLevelBgProductTable != null)
				{
					if (_currentBgObject is BgResource)
					{
						_currentBgObject.compBgObject.RunTouchAction();
					}
					if (_currentBgObject is BgTrojanHorse && Controller.Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace != 0)
					{
						Controller.Main.instance.myPlayerDataManager.playerData.troopData.MoveAllTrojanHorseToArmyShip();
					}
					
					WindowManager.instance.PopWindow();
					Controller.Main.instance.buildController.QuitSelectMoveMode();
					NguiController.instance.bgMenuUi.CloseBgMenu();
					
					targetBgU.Upgrade(0L, true);
				}
				return;
			}
			//=====================================================
			// Event Check (Upgrade)
			//=====================================================
			if (discountEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > discountEvent.endTime)
			{
				OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
				args.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
				args.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
				args.resourceType = BasePopup.ResourceType.NONE;
				args.buttonClickHandler = new OneButtonPopup.OneButtonClickDelegate(Init);
				args.buttonArg = _initArg;
				args.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<OneButtonPopup>(args, BasePopup.PopupType.NORMAL);
				return;
			}
			if ((_currentBgObject as IBgUpgradable).nextLevelBgProductTable != null)
			{
				// Permission is checked again on each press with the window's real mode, and the
				// raw next-level prices are read for the shortage checks below.
				_upgradeAllowedResult = _currentBgObject.bgData.IsUpgradeAllowed(_currentBgObject, _initArg.isUpgradeOnly);
				int gold = (_currentBgObject as IBgUpgradable).nextLevelBgProductTable.priceGold;
				int nectar = (_currentBgObject as IBgUpgradable).nextLevelBgProductTable.priceNectar;
				int gem = (_currentBgObject as IBgUpgradable).nextLevelBgProductTable.priceGem;
				int star = (_currentBgObject as IBgUpgradable).nextLevelBgProductTable.priceStar;
				switch (_upgradeAllowedResult)
				{
					case UpgradeResultType.SUCCESS:
						// Resource buildings run their touch action, and a trojan horse holding
						// troops moves them all to the army ship, before the upgrade request goes
						// out.
						if (_currentBgObject is BgResource)
						{
							_currentBgObject.compBgObject.RunTouchAction();
						}
						if (_currentBgObject is BgTrojanHorse && Controller.Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace != 0)
						{
							Controller.Main.instance.myPlayerDataManager.playerData.troopData.MoveAllTrojanHorseToArmyShip();
						}
						Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
						if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
						{
							// In build mode, each bundle offer that is active now is queued as a
							// popup only if the player's level, gem, trophy and town hall level
							// fall inside its ranges, their best hero grade is below its maximum,
							// and its start list has ALL or this building type.
							foreach (KeyValuePair<string, BaseEvent> kvp in EventManager.instance.specialOffer)
							{
								if (
									(kvp.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH) &&
									(kvp.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) &&
									(kvp.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()))
								{
									if (
										(kvp.Value.placement.minLevel > playerData.basicData.level) ||
										(kvp.Value.placement.maxLevel < playerData.basicData.level) ||
										(kvp.Value.placement.minGem > playerData.basicData.gem) ||
										(kvp.Value.placement.maxGem < playerData.basicData.gem) ||
										(kvp.Value.placement.minTrophy > playerData.basicData.trophy) ||
										(kvp.Value.placement.maxTrophy < playerData.basicData.trophy) ||
										(kvp.Value.placement.minTownhall > playerData.bgData.GetTownHallLevel()) ||
										(kvp.Value.placement.maxTownhall < playerData.bgData.GetTownHallLevel()) ||
										(kvp.Value.placement.maxHeroGrade <= playerData.heroData.GetMaxGradeInHeroObjects()) ||
										(!
											(
												kvp.Value.placement.startUpgrade.Contains(BgType.ALL) ||
												kvp.Value.placement.startUpgrade.Contains(_currentBgObject.bgType)
											)
										)
										)
										continue;
									EventManager.instance.SetSpecialOfferPopup(kvp.Value as Base.Event.SpecialOfferBundleCash);
								}
							}
						}
						WindowManager.instance.PopWindow();
						Controller.Main.instance.currentController.QuitSelectMoveMode();
						// When the player option is on, the camera tweens to the building over 0.5
						// seconds at its current zoom.
						if (Controller.Main.instance.myPlayerDataManager.isCameraMoveBgUpgrade)
						{
							Vector3 targetUpgradePosition = _currentBgObject.compBgObject.centerPoint;
							// External objects are placed by a ray from the camera through their
							// screen position onto the hit layer, and the hit point is used as the
							// target when the ray hits.
							if (_currentBgObject is BgExternalObject)
							{
								Vector3 screenPos = JGUI.instance.RaycastCamera.WorldToScreenPoint(targetUpgradePosition);
								Ray ray = JGUI.instance.RaycastCamera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
								RaycastHit hit;
								if (Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << JGUI.instance.rayHitLayer)))
								{
									targetUpgradePosition = new Vector3(hit.point.x, 0f, hit.point.z);
								}
							}
							targetUpgradePosition.y = 0f;
							Controller.Main.instance.quarterMapSubController.TweenZoom(targetUpgradePosition, Controller.Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize, 0.5f, null, false);
						}
					
					if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
					{
						// Guild upgrades are sent to the server and finished in
						// ResponseGuildBuildingUpgrade; star use is then tracked for the guild
						// town or for fort A, B or C.
						NetworkManager.instance.RequestGuildBuildingUpgrade(_currentBgObject.id, ResponseGuildBuildingUpgrade, Controller.Main.instance.guildController.townType, _initArg.isUpgradeOnly);	
						// track star use
						if(Controller.Main.instance.gameMode == Main.GameModeType.GUILD)
							FiveRocksManager.instance.TrackUseStarInGuildTown((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
						else if(Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
						{
							switch(Controller.Main.instance.guildController.townType)
							{
							case GuildTownType.FORT_A: 	FiveRocksManager.instance.TrackUseStarInGuildFortA((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable); break;
							case GuildTownType.FORT_B: 	FiveRocksManager.instance.TrackUseStarInGuildFortB((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable); break;
							case GuildTownType.FORT_C: 	FiveRocksManager.instance.TrackUseStarInGuildFortC((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable); break;
							}
						}
					}
					else
					{
						// Ids of every event kept by Init are collected for the upgrade-and-finish
						// log; an empty list is sent as null.
						List<string> eventIds = new List<string>();
						for (int i = 0; i < _eventList.Count; i++)
						{
							eventIds.Add(_eventList[i].eventId);
						}
						if (_initArg.isUpgradeOnly)
						{
							// A normal upgrade logs only the upgrade-discount event id, or null
							// when there is none.
							NetworkManager.instance.RequestBuildingActionLog(_currentBgObject, ActionLogType.BUILDING_UPGRADE, discountEvent != null ? discountEvent.id : null, null, BoostingCouponType.NONE);
							// 작업소 업그레이드
							if (_currentBgObject.bgType == BgType.TOWNHALL)
							{
								FiveRocksManager.instance.TrackArmyshipLevelOnTownhallUpgrade();
							}
						}
						else
						{
							// The gem cost here is read again from the building's data at click
							// time, for tracking only.
							int discountedGem = _currentBgObject.bgData.GetUpgradeAndFinishCost(_currentBgObject);
							NetworkManager.instance.RequestBuildingActionLog(_currentBgObject, ActionLogType.BUILDING_UPGRADE_AND_FINISH, null, (eventIds.Count > 0 ? eventIds : null), BoostingCouponType.NONE);
							FiveRocksManager.instance.TrackBulidingUpgradeAndFinish(_currentBgObject.bgType, discountedGem, _currentBgObject.bgProductTable.level, Controller.Main.instance.myPlayerDataManager.playerData.basicData.level, 1);
						}
					}
						break;
					case UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL:
						string cannotUpgradeReasonDesc = string.Empty;
						
						if(Controller.Main.instance.gameMode == Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
							cannotUpgradeReasonDesc = LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedGuildTownHallLevel);
						else
							cannotUpgradeReasonDesc = LocalizationTable.instance.GetString(LocalizationType.SystemMessage_LowTHWLV);
								
								// The needed town hall level comes from the next product table
								// after the current one, and the message stays for 5 seconds.
								NguiController.instance.SystemMessage(string.Format(cannotUpgradeReasonDesc, (_currentBgObject.bgData.GetNextUpgradeBgProductTable(_currentBgObject.bgProductTable)).townhallLevel), 5f);
							break;
					case UpgradeResultType.INSUFFICIENT_BUILDERS:
						// The builder popup gets this method as its callback, so the upgrade can
						// be tried again from there.
						PopupHelper.instance.NeedBuilderPopup(OnClickUpgradeButton);
							break;
					case UpgradeResultType.INSUFFICIENT_RESOURCE:
						
						// On the upgrade-and-finish path, a gold price above total gold capacity
						// or a nectar price above total nectar capacity gives a message; otherwise
						// the gem popup is shown.
						if (!_initArg.isUpgradeOnly)
						{
								if (gold > _currentBgObject.bgData.totalGoldCapacity)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
								}
							else
							{
								if (nectar > _currentBgObject.bgData.totalNectarCapacity)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
								}
								else
								{
									PopupHelper.instance.NeedGemPopup();
								}
							}
						}
							else if (gem > 0)
						{
							if((Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD))
							{
								if (_upgradePrice > Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
								{
									PopupHelper.instance.NeedGemPopup();
								}
							}
							else if((Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD) || (Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT))
							{
								if (_upgradePrice > Controller.Main.instance.guildDataManager.myGuildData.guildGem)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
								}	
							}
						}
						else if (gold > 0)
						{
							// A price above storage capacity can never be paid, so only a message
							// is shown; otherwise the popup offers the shortfall, e.g. price 5000
							// with 3200 gold asks for 1800.
							if (_upgradePrice > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
								break;
							}
							else
							{
								PopupHelper.instance.NeedResourcePopup(_upgradePrice - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickUpgradeButton);
							}
						}
						else if (nectar > 0)
						{
							if (_upgradePrice > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
								break;
							}
							else
							{
								PopupHelper.instance.NeedResourcePopup(_upgradePrice - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickUpgradeButton);
							}
						}
						else if ((star > 0) && (_upgradePrice > Controller.Main.instance.guildDataManager.myGuildData.guildStar))
						{
							PopupHelper.instance.NeedResourcePopup(_upgradePrice - Controller.Main.instance.guildDataManager.myGuildData.guildStar, NguiController.CostType.STAR, OnClickUpgradeButton);
						}
						else
						{
							// NOT OPEN
						}
						break;
					// A failed check and any other result do nothing.
					case UpgradeResultType.FAILED:
					default:
						break;
				}
			}
		}
		
		// 길드 기지 최초 업그레이드는 길드버프 기능 때문에 서버에서 진행한다. 업그레이드 완료를 동기화해야 한다.
		private void ResponseGuildBuildingUpgrade(ServerErrorType errorType, Dictionary<string, object> data)
		{
			// A server error shows the matching system message and the building is left unchanged.
			if(errorType != ServerErrorType.NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			if(data == null)
				return;
			
			// The building is found by the uid the server returns; an unknown uid or missing key
			// changes nothing.
			if(data.ContainsKey("bg_uid"))
			{
				string bgUid = data.GetString("bg_uid");
				BgObject bgObject = Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);
				if(bgObject != null)
				{
					bool isInstant = false;
					if(data.ContainsKey("is_instant"))
						isInstant = data.GetBool("is_instant");
					// For an instant upgrade, the gem cost is taken locally, and the building is
					// upgraded and finished only if UseGem succeeds. Upgrade's last argument keeps it
					// from taking the cost a second time.
					if(isInstant)
					{
						if(Controller.Main.instance.myPlayerDataManager.playerData.UseGem(bgObject.bgData.GetUpgradeAndFinishCost(bgObject)))
						{
							(bgObject as IBgUpgradable).Upgrade(0, _initArg.isUpgradeOnly, true);
							(bgObject as IBgUpgradable).FinishUpgradeNow(_initArg.isUpgradeOnly);			
						}
					}
					else
					{
						// A timed upgrade starts at the server's upgrade start time; without that
						// key no upgrade is started.
						if(data.ContainsKey("upgrade_start_time"))
						{
							long upgradeStartTime = data.GetLong("upgrade_start_time");
							(bgObject as IBgUpgradable).Upgrade(upgradeStartTime, _initArg.isUpgradeOnly, false);		
						}	
					}
				}
			}
		}
		
		/// <summary>
		/// Closes the window by popping it from the window manager's stack.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}
	}
}
