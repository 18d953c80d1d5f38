/*
 * Drives the pop-up action menu shown over a selected building. OpenBgMenu chooses which buttons
 * to switch on from the building's type and state and counts them in _bgButtonCount;
 * RefreshBgMenuButton then centres the grid for that count and plays the opening animation. While
 * a timed job is running, Update reprices the finish-now cost every frame and counts down any
 * visible discount or boosting badge. The OnClick handlers act on selectedBuilding, mostly through
 * a confirmation popup whose handler spends resources or gems and sends a request or action log
 * through NetworkManager. _closeBgMenu pairs each OpenBgMenu with one CloseBgMenu, and buttons
 * switched on stay on until DisableGameObject deactivates every child of the button parent.
 */
using System.Collections.Generic;
using UnityEngine;
using LocalizationSystem;

/// <summary>
/// Lives on the menu root and expects a CallbackInterval component on the same GameObject, which
/// OpenBgMenu and CloseBgMenu both use.
/// </summary>
public class BuildingMenuUi : MonoBehaviour
{
	private delegate void BgMenuCallback();

	/// <summary>
	/// Set by OpenBgMenu when the building is mid-upgrade, repair, rebuild, removal or hero sleep.
	/// While it is true, Update recomputes the matching finish-now gem price each frame. Update
	/// clears it once none of those states holds, and CloseBgMenu clears it as well.
	/// </summary>
	private bool _needUpdate;

	// variables for discount event (bg upgrade, bg instant complete, troop instant complete)
	#region #discount event
	private int _bgUpgradeDiscountRate;
	/// <summary>
	/// Rates copied from EventManager's applied events when the menu is built. OpenBgMenu resets
	/// the two building rates to 0 on every opening, so a rate found for one building never prices
	/// the next one.
	/// </summary>
	private int _bgInstantCompleteDiscountRate;
	private int _troopInstantCompleteDiscountRate;
	#endregion


	/// <summary>
	/// Width of one menu icon. ChangeGridPosition moves the grid left by half of it for each button
	/// beyond the first, which centres the row.
	/// </summary>
	public float hudIconWidth = 170f;

	private BgMenuCallback _bgMenuCallback;
	/// <summary>
	/// Every child of the info button's parent, gathered once in Init. DisableGameObject
	/// deactivates all of them, so the next opening starts with no buttons visible.
	/// </summary>
	private List<GameObject> _menuButtons;
	public UnityEngine.Animator infoAni;
	/// <summary>
	/// Animators found under buttonParent by the latest RefreshBgMenuButton; CloseBgMenu reuses
	/// this array to play their closing state.
	/// </summary>
	private UnityEngine.Animator[] _animators;
	/// <summary>
	/// Costs worked out while the menu is built and reused by OnClickRefill and OnClickRefillAll,
	/// so a click charges the amount the menu displayed.
	/// </summary>
	private int _refillCost;
	private int _refillAllCost;
	/// <summary>
	/// True while the menu is closed. OpenBgMenu proceeds only when it is true and clears it;
	/// CloseBgMenu proceeds only when it is false and sets it. A second open or a second close is
	/// therefore ignored. CheckHeroTemple and the screenshot menus set it by hand to get around
	/// this.
	/// </summary>
	private bool _closeBgMenu = true;

	public GameObject buttonParent;
	public GameObject offset;

	// UI State 0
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
	public GameObject bgResearchButton;
	public GameObject bgHeroSummonButton;
	public GameObject bgShippingButton;
	public GameObject bgRefillButton;
	public GameObject bgRefillAllButton;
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

	//buildersHut
	public GameObject editModeButton;

	//cloudAltar
	public GameObject cloudAltarButton;

	public GameObject guildTownInfoButton;

	//photostudio
	public GameObject screenShotModeButton;

	public GameObject everyplayModeButton;

	//ScreenShotTrap
	public GameObject screenshotButton1;

	public GameObject screenShotButton2;
	public GameObject postButton;
	public GameObject comebackButton;

	//HellGate
	public GameObject hellgateButton;

	//DailyMission
	public GameObject dailyMissionButton;

	public GameObject heroEnhanceButton;

	public UITexture placedHeroImage;
	public UILabel expStoneCountLabel;
	public UIGrid bgButtonGrid;

	// Upgrade
	public UILabel upgradeCost;

	public UISprite upgradeType;
	public UILabel upgradeAndFinishCostLabel;
	public UISprite upgradeAndFinishType;
	public UILabel upgradeFinishCost;

	// Remove
	public UILabel removeCost;

	public UISprite removeType;
	public UILabel removeFinishCost;

	//Refill
	public UILabel refillCost;

	public UISprite refillType;
	public UILabel refillAllCost;
	public UISprite refillAllType;

	public UILabel repairCost;
	public UISprite repairType;
	public UILabel repairFinishCost;

	public UILabel rebuildCost;
	public UISprite rebuildType;
	public UILabel rebuildFinishCost;

	//sleep
	public UILabel finishSleepCost;

	public UILabel trainingCost;
	public UISprite trainingCostType;

	/// <summary>
	/// Finish-now gem prices, refreshed by Update from the remaining time of the running job. The
	/// confirm handlers spend these values, so the amount charged is the last one shown on the
	/// button.
	/// </summary>
	private int _rebuildFinishGem;
	private int _repairFinishGem;
	private int _removeFinishGem;
	private int _upgradeFinishGem;
	private int _sleepFinishGem;

	// events
	#region #event (heroEnhance bgUpgrade bgUpgradeAndFinish bgInstantComplete heroSummon troopResearch troopInstantComplete bgBoosting troopBoosting)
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
	public UILabel heroSummonEventLabel;

	public GameObject troopResearchEventGo;
	public UILabel troopResearchEventLabel;

	public GameObject troopInstantCompleteEventGo;
	public UILabel troopInstantCompleteEventLabel;
	public UILabel troopIntantCompleteRemainingTimeLabel;

	// event object
	private DiscountBgUpgrade _discountBgUpgradeEvent;
	/// <summary>
	/// Event whose end time drives the upgrade-and-finish badge countdown in Update;
	/// CheckAvailableBgMenu picks it as the lowest-rate entry of _upgradeAndFinishEventInfoList.
	/// </summary>
	private BaseEvent _upgradeAndFinishEvent;
	private DiscountBgInstantComplete _discountBgInstantCompleteEvent;
	private DiscountTroopUpgrade _discountTroopUpgradeEvent;
	private DiscountTroopInstantComplete _discountTroopInstantComplete;
	/// <summary>
	/// Upgrade and instant-complete events that apply to the selected wall. The list is recreated
	/// each time the single-building upgrade button is set up, so stale entries never survive
	/// between openings.
	/// </summary>
	private List<EventManager.appliedEventInfo> _upgradeAndFinishEventInfoList = new List<EventManager.appliedEventInfo>();

	public GameObject bgBoostingGo;
	public UILabel bgBoostingLabel;
	public UILabel bgBoostingRemainingTimeLabel;
	public GameObject troopBoostingGo;
	public UILabel troopBoostingLabel;
	public UILabel troopBoostingRemainingTimeLabel;

	// time check
	private long _oldBgBoostingRemainingTime;
	private long _oldTroopBoostingRemainingTime;
	/// <summary>
	/// Last remaining time written to each countdown label; Update rewrites a label only when this
	/// value changes. Starting at -1 makes the first positive reading always differ, so the label
	/// is filled on the first frame.
	/// </summary>
	private long _oldBgUpgradeRemainingTime = -1;
	private long _oldBgInstantCompleteRemainingTime = -1;
	private long _oldTroopInstantCompleteRemainingTime = -1;
	private long _oldUpgradeAndFinishEventRemainingTime = -1;
	#endregion

	/// <summary>
	/// Guards Init so the offset move, the rest-position capture and the button collection each
	/// happen once.
	/// </summary>
	private bool initComplete;
	public UILabel buildingLabel;

	/// <summary>
	/// Rest position of the button grid. Init captures it; ChangeGridPosition then overwrites it
	/// with the centred position for the current count, and RefreshBgMenuButton tweens upward from
	/// there.
	/// </summary>
	private Vector3 _orgPos;

	//common
	public Player.Bg.BgObject selectedBuilding;

	private int _bgButtonCount;
	/// <summary>
	/// Half of the next level's price, set when an upgrade or repair cancel popup opens;
	/// InitRefundCost puts it back to 0.
	/// </summary>
	public int refundCost;
	private int _sellPriceNectar;
	private int _sellPriceGold;


	/// <summary>
	/// Read through Main on every access, so it always follows the player data the manager
	/// currently holds rather than a copy taken earlier.
	/// </summary>
	public Player.PlayerData myPlayerData
	{
		get { return Main.instance.myPlayerDataManager.playerData; }
	}

	public Player.Bg.BgData bgData
	{
		get { return Main.instance.myPlayerDataManager.playerData.bgData; }
	}

	/// <summary>
	/// Runs once, from the first OpenBgMenu. It moves the offset node when the UI root is taller
	/// than 720, records the grid's rest position, and collects the buttons that DisableGameObject
	/// later hides.
	/// </summary>
	private void Init()
	{
		if(initComplete) return;

		// 요소들 원점을 어디에 할지 몰라서 일단 이렇게 방법을 선택했다. 
		// 버튼부모, 인포버튼, 버튼그리드 순서로 그 상단에 해당 한다.
		// 모두 같이 움직인다. 
		int manualWidth = NguiController.instance.GetComponent<UIRoot>().manualHeight;
		if(manualWidth > 720)
		{
			offset.transform.localPosition = new Vector3(offset.transform.localPosition.x, offset.transform.parent.localPosition.y - (manualWidth - 720) / 2f, offset.transform.localPosition.z);
			offset.transform.localPosition = new Vector3(offset.transform.localPosition.x, 0, offset.transform.localPosition.z);
		}

		_orgPos = bgButtonGrid.transform.localPosition;

		//setting menu
		_menuButtons = new List<GameObject>();
		// Every sibling of the info button counts as a menu button. A new button has to sit under
		// the same parent, or it will stay visible after the menu closes.
		for (int tmpCount = 0; tmpCount < bgInfoButton.transform.parent.childCount; tmpCount++)
		{
			_menuButtons.Add(bgInfoButton.transform.parent.GetChild(tmpCount).gameObject);
		}

		initComplete = true;
	}

	/// <summary>
	/// Has two parts. The first, gated by _needUpdate, reprices the finish-now cost of the selected
	/// building. The second counts down each visible discount or boosting badge and hides a badge
	/// once its remaining time reaches 0.
	/// </summary>
	private void Update()
	{
		if (_needUpdate)
		{
			// The states are tested in the order rebuild, repair, removal, upgrade, hero sleep,
			// and only the first match is priced. When none matches, the building has left every
			// timed state and _needUpdate is cleared, which ends the per-frame work.
			if (selectedBuilding is Player.Bg.Interface.IBgRebuildable && (selectedBuilding as Player.Bg.Interface.IBgRebuildable).isRebuilding)
			{
				_rebuildFinishGem = myPlayerData.basicData.CalculateGemByTime(((Player.Bg.Interface.IBgRebuildable)selectedBuilding).remainingBuildTime);
				rebuildFinishCost.text = _rebuildFinishGem.ToString();

				// The price turns red when it is above the gem balance; for example 120 gems
				// needed with 100 held shows red, while 100 needed with 100 held stays white.
				if (_rebuildFinishGem > myPlayerData.GetGem())
				{
					rebuildFinishCost.color = Color.red;
				}
				else
				{
					rebuildFinishCost.color = Color.white;
				}
			}
			else if (selectedBuilding is Player.Bg.Interface.IBgRepairable && (selectedBuilding as Player.Bg.Interface.IBgRepairable).isBeingRepaired)
			{
				_repairFinishGem = myPlayerData.basicData.CalculateGemByTime(((Player.Bg.Interface.IBgRepairable)selectedBuilding).remainingRepairTime);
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
			else if (selectedBuilding is Player.Bg.Interface.IBgRemovable && (selectedBuilding as Player.Bg.Interface.IBgRemovable).isBeingRemove)
			{
				_removeFinishGem = myPlayerData.basicData.CalculateGemByTime(((Player.Bg.Interface.IBgRemovable)selectedBuilding).remainingRemoveTime);
				removeFinishCost.text = _removeFinishGem.ToString();

				if (_removeFinishGem > myPlayerData.GetGem())
				{
					removeFinishCost.color = Color.red;
				}
				else
				{
					removeFinishCost.color = Color.white;
				}
			}
			else if (selectedBuilding is Player.Bg.Interface.IBgUpgradable && (selectedBuilding as Player.Bg.Interface.IBgUpgradable).isBeingUpgraded)
			{
				_upgradeFinishGem = myPlayerData.basicData.CalculateGemByTime(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).remainingUpgradeTime);
				// The upgrade finish price is then reduced by the building type's instant-complete
				// discount rate through CalcDiscountedValue. The rebuild, repair, removal and
				// sleep prices are not discounted here.
				_upgradeFinishGem = EventManager.instance.CalcDiscountedValue(_upgradeFinishGem, EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, selectedBuilding.bgType.ToString()).rate);

				upgradeFinishCost.text = _upgradeFinishGem.ToString();

				if (_upgradeFinishGem > myPlayerData.GetGem())
				{
					upgradeFinishCost.color = Color.red;
				}
				else
				{
					upgradeFinishCost.color = Color.white;
				}
			}
			else if (selectedBuilding is Player.Bg.BgHeroTemple &&
				Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id) != null &&
				Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id).sleepStartTime != 0)
			{
				// The temple's hero counts as sleeping when its sleepStartTime is non-zero. Its
				// price follows the remaining time of the hero's sleep timer held by TimerManager.
				long sleepTime =
					TimerManager.instance.GetRemainingTime(
						Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id).GetSleepTimerID());
				_sleepFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(sleepTime);

				finishSleepCost.text = _sleepFinishGem.ToString();

				if (_sleepFinishGem > myPlayerData.GetGem())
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
				_needUpdate = false;
			}
		}

		// The remaining time is measured against the server timestamp. The localized label is
		// reformatted only when the number changes, which keeps string formatting off most frames.
		if (bgBoostingGo.activeInHierarchy)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(myPlayerData.boostingData.bgBoostingData.expiredTime);
			if (remainingTime > 0)
			{
				if (_oldBgBoostingRemainingTime != remainingTime)
				{
					_oldBgBoostingRemainingTime = remainingTime;
					bgBoostingRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgBoostingRemainingTime));
				}
			}
			else
			{
				// Once the time is up the badge is hidden, and it stays hidden until the menu is
				// built again.
				bgBoostingGo.SetActive(false);
			}
		}

		if (troopBoostingGo.activeInHierarchy)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(myPlayerData.boostingData.troopBoostingData.expiredTime);
			if (remainingTime > 0)
			{
				if (_oldTroopBoostingRemainingTime != remainingTime)
				{
					_oldTroopBoostingRemainingTime = remainingTime;
					troopBoostingRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldTroopBoostingRemainingTime));
				}
			} 
			else
			{
				troopBoostingGo.SetActive(false);
			}
		}

		// The discount badges also need their event object; a badge switched on without one is
		// never counted down or hidden here.
		if (_discountBgUpgradeEvent != null && bgUpgradeEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountBgUpgradeEvent.endTime);
			if (remainingTime > 0)
			{
				if (_oldBgUpgradeRemainingTime != remainingTime)
				{
					_oldBgUpgradeRemainingTime = remainingTime;
					bgUpgradeRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgUpgradeRemainingTime));
				}
			}
			else
			{
				bgUpgradeEventGo.SetActive(false);
			}
		}

		if (_discountBgInstantCompleteEvent != null && bgInstantCompleteEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountBgInstantCompleteEvent.endTime);
			if (remainingTime > 0)
			{
				if (_oldBgInstantCompleteRemainingTime != remainingTime)
				{
					_oldBgInstantCompleteRemainingTime = remainingTime;
					bgInstantCompleteRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgInstantCompleteRemainingTime));
				}
			}
			else
			{
				bgInstantCompleteEventGo.SetActive(false);
			}
		}

		if (_discountTroopInstantComplete != null && troopInstantCompleteEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountTroopInstantComplete.endTime);
			if (remainingTime > 0)
			{
				if (_oldTroopInstantCompleteRemainingTime != remainingTime)
				{
					_oldTroopInstantCompleteRemainingTime = remainingTime;
					troopIntantCompleteRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldTroopInstantCompleteRemainingTime));
				}
			}
			else
			{
				troopInstantCompleteEventGo.SetActive(false);
			}
		}

		if (_upgradeAndFinishEvent != null && bgUpgradeAndFinishEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_upgradeAndFinishEvent.endTime);
			if (remainingTime > 0)
			{
				if (_oldUpgradeAndFinishEventRemainingTime != remainingTime)
				{
					_oldUpgradeAndFinishEventRemainingTime = remainingTime;
					bgUpgradeAndFinishRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
						JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldUpgradeAndFinishEventRemainingTime));
				}
			}
			else
			{
				bgUpgradeAndFinishEventGo.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Builds the menu for currentBuilding and is ignored while a menu is already open or when the
	/// building is null. A building in the middle of an upgrade, repair, rebuild or removal gets a
	/// fixed set of info, cancel and finish buttons. Any other building goes through
	/// CheckAvailableBgMenu. Afterwards the grid is laid out, or a description message is shown
	/// when no button applies.
	/// </summary>
	public void OpenBgMenu(Player.Bg.BgObject currentBuilding, bool disableInformationUiInstantly = false)
	{
		if (!_closeBgMenu || currentBuilding == null)
			return;

		_closeBgMenu = false;

		if (!initComplete)
		{
			Init();
		}

		// Stops any coroutines the CallbackInterval component is running for DisableGameObject, so
		// a hide still pending from an earlier close cannot take down the menu now being opened.
		GetComponent<CallbackInterval>().StopActivatedCoroutines(DisableGameObject);

		// Discount state from the previous building is cleared before this building's events are
		// looked up again.
		_bgUpgradeDiscountRate = 0;
		_bgInstantCompleteDiscountRate = 0;
		_discountBgUpgradeEvent = null;

		selectedBuilding = currentBuilding;

		// Unbuilt buildings, at level 0 or below, are labelled as level 1. Among built ones, a
		// type that cannot be upgraded, or a level 1 building with no next level, shows only its
		// name. Every other building shows its name and level through the BuildHud_NameLevel
		// format.
		if (currentBuilding.bgProductTable.level <= 0)
		{
			buildingLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_NameLevel), currentBuilding.bgProductTable.name, 1);
		}
		else
		{
			if (currentBuilding.bgProductTable.level == 0 || (currentBuilding is Player.Bg.Interface.IBgUpgradable) == false ||
				currentBuilding.bgProductTable.level == 1 && (currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable == null)
			{
				buildingLabel.text = selectedBuilding.bgProductTable.name;
			}
			else
			{
				buildingLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_NameLevel), selectedBuilding.bgProductTable.name, selectedBuilding.bgProductTable.level);
			}
		}

		Player.Bg.Interface.IBgUpgradable upgradable = currentBuilding as Player.Bg.Interface.IBgUpgradable;
		Player.Bg.Interface.IBgRepairable repairable = currentBuilding as Player.Bg.Interface.IBgRepairable;
		Player.Bg.Interface.IBgRebuildable rebuildable = currentBuilding as Player.Bg.Interface.IBgRebuildable;
		Player.Bg.Interface.IBgRemovable removable = currentBuilding as Player.Bg.Interface.IBgRemovable;


		// When visiting another village, only the info button can appear, and only for buildings
		// that are informable.
		if (Main.instance.gameMode == Main.GameModeType.VISIT)
		{
			bool isInformable = currentBuilding is Player.Bg.Interface.IBgInformable;

			if (isInformable)
			{
				_bgButtonCount = 1;
				bgInfoButton.SetActive(isInformable);
			}
		}
		else
		{
			// Becomes false for players who are not master in guild modes. It hides the cancel and
			// finish buttons below and lowers the count to the buttons that stay visible.
			bool allowUpgrade = true;
			// 건설중,수리중,해체중일때 마스터만 사용 가능한부분 보완했습니다. 기존에는 공유권한이 있으면 사용이가능했으나.
			// 생각해보니 이런 기능들은 isMaster를 나타내는 알림을 줘야할것 같습니다. -> 같은 error id
			if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				// 마스터만 취소,즉시완료등의 기능에 접근할수 있음.
				if (!myPlayerData.basicData.isMaster)
				{
					allowUpgrade = false;
				}
			}

			// Info plus cancel plus finish gives 3 buttons. A player who may not act keeps only
			// info, so the count is 1; for removal there is no info button, so the counts are 2
			// and 0.
			if (upgradable != null && upgradable.isBeingUpgraded)
			{
				bgInfoButton.SetActive(true);
				bgUpgradeCancelButton.SetActive(allowUpgrade);
				bgUpgradeFinishButton.SetActive(allowUpgrade);

				_bgButtonCount = 3;

				if (!allowUpgrade)
					_bgButtonCount = 1;

				// Turns on the per-frame finish-price refresh in Update for as long as the menu
				// stays open.
				_needUpdate = true;

				bool isTownHall = currentBuilding is Player.Bg.BgTownHall;

				if (isTownHall)
				{
					_bgButtonCount++;

					socialResourceButton.SetActive(isTownHall);
				}

				// A laboratory above level 0 also offers training. The training price is shown in
				// nectar and equals the town hall's capacity value from its product table.
				bool isTraining = currentBuilding is Player.Bg.BgLaboratory && currentBuilding.bgProductTable.level > 0;

				if (isTraining)
				{
					_bgButtonCount++;

					trainingButton.SetActive(isTraining);

					// check cost type
					SetCostUi(currentBuilding.bgData.cachedBgTownHall.bgProductTable.capacity, NguiController.CostType.NECTAR, trainingCostType, trainingCost);
				}


				//trojanHorse
				bool isDonationOpen = currentBuilding is Player.Bg.BgArmy;

				// The shipping button is offered only when the army building has been repaired.
				if (isDonationOpen && (currentBuilding as Player.Bg.BgArmy).isRepaired)
				{
					_bgButtonCount++;

					bgShippingButton.SetActive(isDonationOpen);
				}

				bool isGuildHall = currentBuilding is Player.Bg.BgGuildHall;

				// A repaired guild hall counts one slot, shown either as the donation button or as
				// its dimmed copy. Which one appears depends on guildUid being above 0.
				if (isGuildHall && (currentBuilding as Player.Bg.BgGuildHall).isRepaired)
				{
					_bgButtonCount++;
					// 길드가입되있는 유저만 버튼활성화
					if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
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

				// discount event (bg upgrade, bg instant complete, troop instant complete)
				#region #DiscountEvent
				EventManager.appliedEventInfo tmpEventInfo;

				// Applied instant-complete info for this building type. A boostingType shows the
				// boosting badge, an eventId shows the event badge, and the rate is kept. The
				// event object is taken only when buildModeEvent holds the id, and only that case
				// arms the countdown in Update and the expiry check in the finish handlers.
				tmpEventInfo =
					EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, currentBuilding.bgType.ToString());
				bgBoostingGo.SetActive(tmpEventInfo.boostingType != null);
				bgInstantCompleteEventGo.SetActive(tmpEventInfo.eventId != null);
				_bgInstantCompleteDiscountRate = tmpEventInfo.rate;

				if (tmpEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(tmpEventInfo.eventId))
				{
					_discountBgInstantCompleteEvent = EventManager.instance.buildModeEvent[tmpEventInfo.eventId] as DiscountBgInstantComplete;
					bgInstantCompleteEventLabel.text =
						string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), tmpEventInfo.rate);
				}
				else if (tmpEventInfo.boostingType != null)
				{
					bgBoostingLabel.text =
						string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), tmpEventInfo.rate);
				}
				#endregion
			}
			else if (repairable != null && repairable.isBeingRepaired)
			{
				bgInfoButton.SetActive(true);
				bgRepairCancelButton.SetActive(allowUpgrade);
				bgRepairFinishButton.SetActive(allowUpgrade);

				_bgButtonCount = 3;

				if (!allowUpgrade)
					_bgButtonCount = 1;

				_needUpdate = true;
			}
			else if (rebuildable != null && rebuildable.isRebuilding)
			{
				bgInfoButton.SetActive(true);
				bgRebuildCancelButton.SetActive(allowUpgrade);
				bgRebuildFinishButton.SetActive(allowUpgrade);

				_bgButtonCount = 3;

				if (!allowUpgrade)
					_bgButtonCount = 1;

				_needUpdate = true;
			}
			else if (removable != null && removable.isBeingRemove)
			{
				bgRemoveCancelButton.SetActive(allowUpgrade);
				bgRemoveFinishButton.SetActive(allowUpgrade);

				_bgButtonCount = 2;

				if (!allowUpgrade)
					_bgButtonCount = 0;

				_needUpdate = true;
			}
			else
			{
				CheckAvailableBgMenu(currentBuilding);
			}
		}

		// The count drives the grid layout. A count of 0 means nothing can be shown, so in BUILD
		// and GUILD modes the building's description appears as a system message for 5 seconds and
		// selection ends.
		if (_bgButtonCount > 0)
		{
			buildingLabel.gameObject.SetActive(true);

			RefreshBgMenuButton();

			if(Main.instance.gameMode != Main.GameModeType.VISIT) //방문일때는 deployable 갱신 하지 않도록 수정
			{
				// These two settings are reversed by CloseBgMenu, which sets hideMode back to true
				// and calls UpdateCanDeployArea(false).
				TileRefreshManager.instance.hideMode = false;
				Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(true);
			}
		}
		else
		{
			//no button can display

			//장애물메뉴 판단
			if ((Main.instance.gameMode == Main.GameModeType.BUILD) || (Main.instance.gameMode == Main.GameModeType.GUILD))
			{
				NguiController.instance.SystemMessage(currentBuilding.bgProductTable.desc, 5f);
				Main.instance.currentController.QuitSelectMoveMode();
			}
		}

		// Faces and towers leave the build HUD as it is; every other type hides it until
		// CloseBgMenu clears hideBuildHudAll.
		if (currentBuilding.bgType != Player.Bg.BgType.FACE && currentBuilding.bgType != Player.Bg.BgType.TOWER)
		{
			NguiController.instance.hideBuildHudAll = true;
		}
	}

	/// <summary>
	/// Centres the grid for _bgButtonCount, activates the menu, snaps every button animator to its
	/// Default state, and replays the grid's rise of 200 units from the centred position.
	/// </summary>
	private void RefreshBgMenuButton()
	{
		ChangeGridPosition(_bgButtonCount);

		transform.gameObject.SetActive(true);

		_animators = buttonParent.GetComponentsInChildren<UnityEngine.Animator>();

		foreach (UnityEngine.Animator tmpObj in _animators)
		{
			tmpObj.Play("Default");
			// Update with a delta of 0 applies the Default state within this frame, instead of
			// waiting for the animator's next tick.
			tmpObj.Update(0f);
		}
		// The tween is reset before from and to are set, so each opening starts over from the
		// newly centred position.
		bgButtonGrid.GetComponent<TweenPosition>().Reset();
		bgButtonGrid.GetComponent<TweenPosition>().from = _orgPos;
		bgButtonGrid.GetComponent<TweenPosition>().to = new Vector3(_orgPos.x, _orgPos.y + 200, _orgPos.z);
		bgButtonGrid.GetComponent<TweenPosition>().Play(true);
	}

	//menu position adjust
	private void CheckAvailableBgMenu(Player.Bg.BgObject currentBuilding)
	{
		// Switches on each button that fits an idle building and adds one to _bgButtonCount per
		// button. The grid first goes back to its rest position. costType starts as the building's
		// own cost type and is replaced wherever a button is priced in another currency.
		bgButtonGrid.transform.localPosition = new Vector3(_orgPos.x, _orgPos.y, _orgPos.z);

		NguiController.CostType costType;

		costType = NguiController.instance.CheckCostTypeByBg(currentBuilding.bgProductTable);

		_bgButtonCount = 0;

		// Same master rule as in OpenBgMenu: outside the master role in guild modes, only
		// non-changing buttons such as info appear.
		bool allowUpgrade = true;

		if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
		{
			// 마스터만 취소,즉시완료등의 기능에 접근할수 있음.
			if (!myPlayerData.basicData.isMaster)
			{
				allowUpgrade = false;
			}
		}

		// isActiveMultiSelect 여러개 선택시 최상위 팝업 활성화
		if (currentBuilding is Player.Bg.Interface.IBgMultiSelectable)
		{
			bool isActiveMultiSelect = (currentBuilding as Player.Bg.BgTileObject).bgMultiSelectableObject.isActiveMultiSelect;

			//멀티 무브중인지 체크해서 위 버튼을 보이게 세팅
			bool isMoving = Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE
				|| Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG;

			// In GUILD_FORT, multi-select is dropped when the upgrade check reports
			// INSUFFICIENT_TOWNHALL_LEVEL or the player is not master. Such buildings then fall
			// through to the normal single-building menu.
			if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				// 내가 원수성벽을 가지고있는지 // 원수성의 납품이 완료됬는지 체크
				if ((currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable != null)
				{
					Player.Bg.Interface.UpgradeResultType tmpType = currentBuilding.bgData.IsUpgradeAllowed(currentBuilding, true);
					if (tmpType == Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)
					{
						isActiveMultiSelect = false;
					}
				}

				// 마스터가 아니면 멀티 무브 버튼 체크 안함
				if (!myPlayerData.basicData.isMaster)
				{
					isActiveMultiSelect = false;
				}
			}

			// A multi-select move in progress replaces the whole normal menu. Only the rotate and
			// group-upgrade buttons are considered, and the method returns after this branch even
			// when no button was turned on.
			if (isActiveMultiSelect && isMoving)
			{
				//guild could have rotate button
				if (allowUpgrade)
				{
					// Rotation is not offered in GUILD_FORT.
					if (Main.instance.gameMode != Main.GameModeType.GUILD_FORT)
					{
						_bgButtonCount++;
						bgRotateButton.SetActive(isMoving);	
					}

					// event
					bgUpgradeEventGo.SetActive(false);
					bgUpgradeAndFinishEventGo.SetActive(false);

					// An upgrade discount shows both badges at the upgrade rate. Without one, an
					// instant-complete event or a boosting shows only the upgrade-and-finish
					// badge, at the instant-complete rate.
					EventManager.appliedEventInfo eventInfo =
						EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, currentBuilding.bgType.ToString());

					if (eventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(eventInfo.eventId))
					{
						_discountBgUpgradeEvent = EventManager.instance.buildModeEvent[eventInfo.eventId] as DiscountBgUpgrade;
						_bgUpgradeDiscountRate = eventInfo.rate;
						bgUpgradeEventGo.SetActive(true);
						bgUpgradeEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
						bgUpgradeAndFinishEventGo.SetActive(true);
						bgUpgradeAndFinishEventLabel.text =
							string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
					}
					else
					{
						eventInfo =
							EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, currentBuilding.bgType.ToString());

						if (eventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(eventInfo.eventId))
						{
							bgUpgradeAndFinishEventGo.SetActive(true);
							_discountBgInstantCompleteEvent = EventManager.instance.buildModeEvent[eventInfo.eventId] as DiscountBgInstantComplete;
							bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
						}
						else if (eventInfo.boostingType != null)
						{
							bgUpgradeAndFinishEventGo.SetActive(true);
							bgUpgradeAndFinishEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
						}
					}

					// The group result covers every upgradable selected object. CostType.NONE
					// means nothing in the group can be upgraded, so no upgrade button appears.
					// The shown cost is reduced by _bgUpgradeDiscountRate, which stays 0 unless
					// the upgrade event above was found.
					Player.Bg.BgMultiSelectableObject.MultiSelectionResourceInfo multiResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
					if (multiResourceInfo.costType != NguiController.CostType.NONE)
					{
						_bgButtonCount++;
						SetCostUiForMulti(EventManager.instance.CalcDiscountedValue(multiResourceInfo.costValue, _bgUpgradeDiscountRate),
							multiResourceInfo.costType, upgradeType, upgradeCost);
						bgUpgradeButton.SetActive(isMoving);

						// 이거를 여기에 넣은 이유는 담장이 portal의 이미지중앙에서 벗어난 위치에 존재하고, 그위치가 upgrade버튼과 겹쳐서 눌러지지 않는 현상을 보완.
						// 골드성벽도 넥타성벽도 아니면 즉시 health bar가 켜짐

						if (multiResourceInfo.costType != NguiController.CostType.GEM && selectedBuilding.bgType == Player.Bg.BgType.WALL || selectedBuilding.bgType == Player.Bg.BgType.GUILDWALL)
						{
							_bgButtonCount++;
							SetCostUiForMulti(bgData.GetUpgradeAndFinishCost(multiResourceInfo), NguiController.CostType.GEM, upgradeAndFinishType, upgradeAndFinishCostLabel);
							bgUpgradeAndFinishButton.SetActive(isMoving);
						}
					}
				}

				return; //이것은 무조건 return
			}
		}


		//info button //NONE
		bool isInformable = currentBuilding is Player.Bg.Interface.IBgInformable;
		// Info, builder's hut edit mode and guild town info are added before the repair check, so
		// they stay in the menu even when repair ends it early.
		if (isInformable)
		{
			_bgButtonCount++;
			bgInfoButton.SetActive(isInformable);
		}

		bool isBuildersHut = currentBuilding is Player.Bg.BgBuildersHut;
		if (isBuildersHut && allowUpgrade)
		{
			_bgButtonCount++;
			editModeButton.SetActive(isBuildersHut);
		}

		// 길드 건물 정보 버튼
		bool isGuildTownHall = currentBuilding is Player.Bg.BgGuildTownHall;
		if (isGuildTownHall)
		{
			_bgButtonCount++;
			guildTownInfoButton.SetActive(isGuildTownHall);
		}

		//repair(do not available) //반드시 NONE 위로 올라와 있어야함
		if (currentBuilding is Player.Bg.Interface.IBgRepairable)
		{
			// A building that needs repair, and may be changed, gets the repair button after
			// whatever was already counted. The early return then skips removal, sale, refill,
			// upgrade and every later button.
			bool isNeedRepair = !((Player.Bg.Interface.IBgRepairable)currentBuilding).isRepaired;

			if (isNeedRepair && allowUpgrade)
			{
				_bgButtonCount++;
				bgRepairButton.SetActive(isNeedRepair);

				Player.Bg.BgProductTable productTable = bgData.GetNextUpgradeBgProductTable(currentBuilding.bgProductTable);

				// selectedBuilding에서 currentBuilding.bgProductTable으로 바꾼 이유는 건물을 배치한직후에 짓고있는 상태면 cachedBgProductTable.Level이 0을 가지게 되어 제대로된 비용정보를 받을수 없는 어렄니이 존재함
				costType = NguiController.instance.CheckCostTypeByBg(productTable);

				int costValue = GetRepairPrice(productTable);

				SetCostUi(costValue, costType, repairType, repairCost);
				return;
			}
		}

		//remove //reposition
		bool isRemovable = (currentBuilding is Player.Bg.Interface.IBgRemovable)
			&& Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;

		// Removal is never offered in guild modes. Its price is the larger of the gold and nectar
		// prices, shown in the building's own cost type; for example 0 gold and 250 nectar shows
		// 250.
		if (isRemovable && allowUpgrade)
		{
			_bgButtonCount++;

			int costValue = Mathf.Max(currentBuilding.bgProductTable.priceGold, currentBuilding.bgProductTable.priceNectar);
			SetCostUi(costValue, costType, removeType, removeCost);

			bgRemoveButton.SetActive(isRemovable);
		}

		//sell
		bool isSellable = currentBuilding is Player.Bg.Interface.IBgSellable;
		// Selling needs the sellable interface and permission. The price is not shown here;
		// SellInit asks the building for it when clicked.
		if (isSellable && allowUpgrade)
		{
			_bgButtonCount++;
			bgSellButton.SetActive(isSellable);
		}

		// recharge
		bool isRechargeable = currentBuilding is Player.Bg.Interface.IBgRechargeable;
		if (isRechargeable && allowUpgrade)
		{
			Player.Bg.Interface.IBgRechargeable refillTrap = currentBuilding as Player.Bg.Interface.IBgRechargeable;
			// An uncharged building gets its own refill button, priced by GetRechargeCost in its
			// recharge currency.
			if (refillTrap.isCharged == false)
			{
				_bgButtonCount++;
				_refillCost = refillTrap.GetRechargeCost();
				costType = NguiController.instance.CheckRechargeCostTypeByBg(currentBuilding.bgProductTable);

				SetCostUi(_refillCost, costType, refillType, refillCost);
				bgRefillButton.SetActive(!refillTrap.isCharged);
			}
			// Refill-all appears whenever the selected building is rechargeable and any building
			// in the village still needs recharging. Its total is always shown in gold.
			if (myPlayerData.bgData.IsRechargeRequiredBgExist() == true)
			{
				_bgButtonCount++;
				bgRefillAllButton.SetActive(true);
				int totalCost;
				myPlayerData.bgData.GetCostToRechargeAll(out totalCost);
				_refillAllCost = totalCost;

				costType = NguiController.CostType.GOLD;

				SetCostUi(_refillAllCost, costType, refillAllType, refillAllCost);
			}
		}

		// Upgrade(allowed)
		bool isUpgradable = currentBuilding is Player.Bg.Interface.IBgUpgradable;

		// In GUILD_FORT, a next level blocked by INSUFFICIENT_TOWNHALL_LEVEL removes the upgrade
		// button.
		if (isUpgradable && Main.instance.gameMode == Main.GameModeType.GUILD_FORT && 
			(currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable != null)
		{
			// 내가 원수성벽을 가지고있는지 // 원수성의 납품이 완료됬는지 체크
			Player.Bg.Interface.UpgradeResultType tmpType = currentBuilding.bgData.IsUpgradeAllowed(currentBuilding, true);
			if (tmpType == Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)
			{
				isUpgradable = false;
			}
		}

		// The upgrade button needs a next level in the product tables and permission. The event
		// list is recreated and both badges are hidden before this building's events are applied.
		if (isUpgradable && bgData.GetNextUpgradeBgProductTable(currentBuilding.bgProductTable) != null && allowUpgrade)
		{
			_upgradeAndFinishEventInfoList = new List<EventManager.appliedEventInfo>();

			bgUpgradeEventGo.SetActive(false);
			bgUpgradeAndFinishEventGo.SetActive(false);

			_bgButtonCount++;

			// The price comes from GetDiscountedUpgradePrice, while the currency is taken from the
			// next level's table.
			int costValue = bgData.GetDiscountedUpgradePrice(selectedBuilding);

			// selectedBuilding에서 currentBuilding.bgProductTable으로 바꾼 이유는 건물을 배치하고 업그레이드를 누르는 과정에서 selectedBuilding의 cachedBgProductTable의 Level 값이 0일때 값을 제대로 받을 수 없기 때문
			Player.Bg.BgProductTable productTable = (currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable;
			
			if (productTable != null)
				costType = NguiController.instance.CheckCostTypeByBg(productTable);

			// 나머지 골드코인 넥타, 통일 시킴.
			// cost판단하여 제거하고 출력하는 로직
			SetCostUi(costValue, costType, upgradeType, upgradeCost);
			bgUpgradeButton.SetActive(isUpgradable);

			// event
			EventManager.appliedEventInfo tmpEventInfo =
				EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, currentBuilding.bgType.ToString());

			// Only an event present in buildModeEvent is recorded. It then arms the upgrade
			// countdown and the expiry check, and joins the candidates for the upgrade-and-finish
			// badge.
			if (tmpEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(tmpEventInfo.eventId))
			{
				_upgradeAndFinishEventInfoList.Add(tmpEventInfo);
				_discountBgUpgradeEvent = EventManager.instance.buildModeEvent[tmpEventInfo.eventId] as DiscountBgUpgrade;
				_bgUpgradeDiscountRate = tmpEventInfo.rate;
				bgUpgradeEventGo.SetActive(true);
				bgUpgradeEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _bgUpgradeDiscountRate);
			}

			// 돈이 아닌경우 즉시 체력바 띄워주는 로직
			if (costType != NguiController.CostType.GEM && selectedBuilding.bgType == Player.Bg.BgType.WALL || selectedBuilding.bgType == Player.Bg.BgType.GUILDWALL)
			{
				// Same precedence as in the multi-select case: a GUILDWALL always qualifies, and a
				// WALL qualifies only when its upgrade is not priced in gems. The finish price is
				// always shown in gems.
				_bgButtonCount++;
				//update해주면서 비용 증가, 실제 골드성벽이 건축될때의 금액을 가져와야함
				SetCostUi(bgData.GetUpgradeAndFinishCost(selectedBuilding), NguiController.CostType.GEM, upgradeAndFinishType, upgradeAndFinishCostLabel);

				bgUpgradeAndFinishButton.SetActive(isUpgradable);

				// Only BUILD mode adds the instant-complete event and sets a badge for
				// upgrade-and-finish.
				if (Main.instance.gameMode == Main.GameModeType.BUILD)
				{
					tmpEventInfo =
						EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, currentBuilding.bgType.ToString());

					if (tmpEventInfo.eventId != null)
					{
						_upgradeAndFinishEventInfoList.Add(tmpEventInfo);
					}

					if (_upgradeAndFinishEventInfoList.Count > 0)
					{
						// Sorted by ascending rate, so element 0 holds the smallest rate and
						// drives the badge text and its countdown. With rates 10 and 20 the badge
						// shows 10.
						_upgradeAndFinishEventInfoList.Sort((cmp1, cmp2) =>
						{
							if (cmp2.rate == cmp1.rate)
							{
								return -1;
							}

							return cmp1.rate.CompareTo(cmp2.rate);
						});

						_upgradeAndFinishEvent =
							EventManager.instance.buildModeEvent[_upgradeAndFinishEventInfoList[0].eventId];

						if (_upgradeAndFinishEventInfoList.Count > 0)
						{
							bgUpgradeAndFinishEventGo.SetActive(true);
							bgUpgradeAndFinishEventLabel.text =
								string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem),
									_upgradeAndFinishEventInfoList[0].rate);
						}
					}
				}
			}
		}

		// 길드 건물 버튼 1개
		bool isGuildHall = currentBuilding is Player.Bg.BgGuildHall;
		// Counts two slots: guild info, and either the donation button or its dimmed copy
		// depending on guild membership.
		if (isGuildHall)
		{
			_bgButtonCount++;
			guildInfoButton.SetActive(isGuildHall);

			// 도네이터 버튼 추가
			_bgButtonCount++; //0.05[버그] 길드 생성 되어 있지 않을때 버튼 그리드 정렬 오류 때문에 다시 살림
			// 길드가입되있는 유저만 버튼활성화
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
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

		//collect resource
		bool isResource = currentBuilding is Player.Bg.BgResource;

		if (isResource)
		{
			Player.Bg.BgResource resource = currentBuilding as Player.Bg.BgResource;

			// Each resource with a non-zero capacity gets its own collect button, so a building
			// holding both gold and nectar adds two.
			bool isGoldResource = resource.goldCapacity != 0;
			if (isGoldResource)
			{
				_bgButtonCount++;
				bgCollectGoldButton.SetActive(isGoldResource);
			}

			bool isNectarResource = resource.nectarCapacity != 0;

			if (isNectarResource)
			{
				_bgButtonCount++;
				bgCollectNectarButton.SetActive(isNectarResource);
			}
		}

		//collect gem
		bool isGodStatue = currentBuilding is Player.Bg.BgGodStatue;
		if (isGodStatue)
		{
			_bgButtonCount++;
			bgCollectGemButton.SetActive(isGodStatue);
		}

		//collect trojancar
		bool isDonator = currentBuilding is Player.Bg.BgArmy;
		if (isDonator)
		{
			_bgButtonCount++;
			bgShippingButton.SetActive(isDonator);
		}

		//heroAltar
		bool isHeroAltar = currentBuilding is Player.Bg.BgHeroAltar;

		if (isHeroAltar)
		{
			_bgButtonCount++;
			bgHeroSummonButton.SetActive(isHeroAltar);

			heroSummonEventGo.SetActive(false);

			// The summon badge appears if any hero event is running now, strictly between its
			// start and end, and is a summon probability or summon discount event. The loop stops
			// at the first match.
			if (EventManager.instance.heroEvent.Count > 0)
			{
				foreach (KeyValuePair<string, BaseEvent> tmpKMA in EventManager.instance.heroEvent)
				{
					if (tmpKMA.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
						tmpKMA.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if (tmpKMA.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON ||
							tmpKMA.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON)
						{
							heroSummonEventGo.SetActive(true);

							break;
						}
					}
				}
			}
		}

		bool isHeroHighAltar = currentBuilding is Player.Bg.BgHeroHighAltar;

		if (isHeroHighAltar)
		{
			_bgButtonCount++;
			heroCollectionButton.SetActive(isHeroHighAltar);
		}

		// rebuild
		Player.Bg.Interface.IBgRebuildable rebuildableBg = currentBuilding as Player.Bg.Interface.IBgRebuildable;
		// The rebuild price is the troop's nectar training cost, always shown with the nectar
		// icon.
		if (rebuildableBg != null && rebuildableBg.isRebuilt == false)
		{
			rebuildCost.text = rebuildableBg.GetTroopProductTableForRebuild().trainNectar.ToString();
			rebuildType.spriteName = "CommonIcon_Resource_Nectar";

			bgRebuildButton.SetActive(!rebuildableBg.isRebuilt);
			bgShippingButton.SetActive(rebuildableBg.isRebuilt);
		}

		//train //trainLabel - troopCount
		bool isTrainable = currentBuilding is Player.Bg.Interface.IBgTrainable;
		if (isTrainable)
		{
			_bgButtonCount++;

			bgTrainTroopButton.SetActive(isTrainable);

			// discount event (bg upgrade, bg instant complete, troop instant complete)
			#region #DiscountEvent
			EventManager.appliedEventInfo tmpEventInfo =
				EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE, null);
			// Troop instant-complete events are looked up without a building type. The badge,
			// boosting display and countdown work as they do for buildings in OpenBgMenu.
			troopBoostingGo.SetActive(tmpEventInfo.boostingType != null);
			troopInstantCompleteEventGo.SetActive(tmpEventInfo.eventId != null);
			_troopInstantCompleteDiscountRate = tmpEventInfo.rate;

			if (tmpEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(tmpEventInfo.eventId))
			{
				_discountTroopInstantComplete = EventManager.instance.buildModeEvent[tmpEventInfo.eventId] as DiscountTroopInstantComplete;
				troopInstantCompleteEventLabel.text =
					string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), _troopInstantCompleteDiscountRate);
			}
			else if (tmpEventInfo.boostingType != null)
			{
				troopBoostingLabel.text =
					string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), _troopInstantCompleteDiscountRate);
			}
			#endregion
		}

		//research
		bool isResearchable = currentBuilding is Player.Bg.Interface.IBgResearchable;
		if (isResearchable)
		{
			_bgButtonCount++;
			bgResearchButton.SetActive(isResearchable);

			EventManager.appliedEventInfo tmpEventInfo =
				EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPUPGRADE,
					null);
			// The research badge shows the troop upgrade discount. Its text uses the rate from the
			// event object instead of the applied info.
			troopResearchEventGo.SetActive(tmpEventInfo.eventId != null);

			if (tmpEventInfo.eventId != null && EventManager.instance.buildModeEvent.ContainsKey(tmpEventInfo.eventId))
			{
				_discountTroopUpgradeEvent = EventManager.instance.buildModeEvent[tmpEventInfo.eventId] as DiscountTroopUpgrade;
				troopResearchEventLabel.text =
					string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount),
						_discountTroopUpgradeEvent.rate);
			}
		}

		//placeHero
		bool isHeroTemple = currentBuilding is Player.Bg.BgHeroTemple;
		if (isHeroTemple)
		{
			_bgButtonCount++;
			placeHeroButton.SetActive(isHeroTemple);
		}

		// The temple's hero is found in the temp hero list by building id. A non-zero
		// sleepStartTime adds the finish-sleep button and turns on the per-frame price refresh.
		Player.Hero.HeroObject tmpHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(currentBuilding.id);

		bool isAvailableFinishSleep = currentBuilding is Player.Bg.BgHeroTemple
				&& tmpHeroObject != null
				&& tmpHeroObject.sleepStartTime != 0;

		if (isAvailableFinishSleep)
		{
			_bgButtonCount++;
			finishSleepButton.SetActive(isAvailableFinishSleep);
			_needUpdate = true;
		}

		// 3rd
		//trojanHorse
		bool trojanHorseOpen = currentBuilding is Player.Bg.BgTownHall;

		if (trojanHorseOpen)
		{
			_bgButtonCount++;

			socialResourceButton.SetActive(trojanHorseOpen);
		}


		bool isTraining = currentBuilding is Player.Bg.BgLaboratory && currentBuilding.bgProductTable.level > 0;
		if (isTraining)
		{
			_bgButtonCount++;

			trainingButton.SetActive(isTraining);

			// check cost type
			SetCostUi(currentBuilding.bgData.cachedBgTownHall.bgProductTable.capacity, NguiController.CostType.NECTAR, trainingCostType, trainingCost);

		}


		//CloudAltar
		bool isCloudAltar = currentBuilding is Player.Bg.BgCloudAltar;
		if (isCloudAltar)
		{
			_bgButtonCount++;
			cloudAltarButton.SetActive(isCloudAltar);
		}

		//photostudio
		if (currentBuilding is Player.Bg.BgPhotoStudio)
		{
			// The count is overwritten, not added to. After this block the photo studio has a
			// count of 1, with the screenshot-mode button visible and the Everyplay button hidden.
			_bgButtonCount = 2;

			screenShotModeButton.SetActive(true);

			everyplayModeButton.SetActive(true);
			_bgButtonCount = 1;

			everyplayModeButton.SetActive(false);
		}


		//hellgate
		if (currentBuilding is Player.Bg.BgHellGate)
		{
			_bgButtonCount++;
			hellgateButton.SetActive(true);
		}

		//dailyMission
		if (currentBuilding is Player.Bg.BgNoticeBoard)
		{
			_bgButtonCount++;
			dailyMissionButton.SetActive(true);
		}

		// 4쩨줄
		//heroEnhance
		bool isHeroEnhance = currentBuilding is Player.Bg.BgHeroTemple;

		// Enhancement needs a hero placed in the temple. The badge shows when a hero-enchant bonus
		// event applies, and the hero's face texture is shown.
		if (isHeroEnhance && (currentBuilding as Player.Bg.BgHeroTemple).currentHero != null)
		{
			_bgButtonCount++;
			heroEnhanceButton.SetActive(true);
			EventManager.appliedEventInfo tmpEventInfo =
				EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, null);

			heroEnhanceEventGo.SetActive(tmpEventInfo.eventId != null);

			Player.Hero.HeroObject heroObject = (currentBuilding as Player.Bg.BgHeroTemple).currentHero;

			if (heroObject != null)
			{
				placedHeroImage.mainTexture = (currentBuilding as Player.Bg.BgHeroTemple).currentHero.heroResourceTable.heroFaceTexture;
			}
			else
			{
				placedHeroImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/HeroNoItem");
			}

			// exp stone
			Player.ExpStones.ExpStonesData expStonesData = Main.instance.myPlayerDataManager.playerData.expStonesData;
			int stoneCount = 0;
			// Six exp stone grades, numbered 1 to 6, are summed. The label is clamped to 0 to 99,
			// so 40 and 70 stones show x99.
			for (int tmpCount = 0; tmpCount < 6; tmpCount++)
			{
				stoneCount += expStonesData.GetExpStonesCount(tmpCount + 1);
			}
			expStoneCountLabel.text = string.Format("x{0}", Mathf.Clamp(stoneCount, 0, 99)); //보유량 자체는 999999개 까지 보유 가능, UI상으로 숫자가 안늘어나도록 설정.
		}
	}

	/// <summary>
	/// Returns the first positive price in the order gold, nectar, star, or 0 when none is set.
	/// With priceGold 0 and priceNectar 300 it returns 300.
	/// </summary>
	private int GetRepairPrice(Player.Bg.BgProductTable productTable)
	{
		if (productTable.priceGold > 0)
			return productTable.priceGold;
		else if (productTable.priceNectar > 0)
			return productTable.priceNectar;
		else if (productTable.priceStar > 0)
			return productTable.priceStar;

		return 0;
	}

	/// <summary>
	/// Places the grid so a row of count icons is centred: x equals -(count - 1) * hudIconWidth /
	/// 2. With 3 buttons and a width of 170 the grid sits at -170; a single button sits at 0. The
	/// result becomes the new _orgPos, which the opening tween starts from.
	/// </summary>
	private void ChangeGridPosition(int count)
	{
		//offset 300 > 170

		bgButtonGrid.transform.localPosition = new Vector3(-((count - 1) * (hudIconWidth / 2)), _orgPos.y, _orgPos.z);
		// Asks the grid to lay out its active children again on its next update.
		bgButtonGrid.repositionNow = true;

		_orgPos = bgButtonGrid.transform.localPosition;
	}

	public void CloseBgMenu(object arg = null)
	{
		//CloseBgMenu는 최초 한번만 호출되도록 설계됨.
		//_closeBgMenu의 초기값이 true이기 때문에 최초 한번 호출되는 CloseBgMenu는 패스하며, 이후부터 다시 false기 때문에 CloseBgMenu가 무조건 호출됨.
		if (_closeBgMenu)
		{
			return;
		}

		// The menu counts as closed from here on, and the price refresh stops even if the object
		// is already inactive.
		_closeBgMenu = true;

		_needUpdate = false;

		if (!gameObject.activeSelf)
			return;

		NguiController.instance.hideBuildHudAll = false;

		// Triggers the CallbackInterval component; OpenBgMenu's StopActivatedCoroutines call
		// targets this same component with DisableGameObject.
		if(gameObject.activeSelf)
			GetComponent<CallbackInterval>().Send();


		// Every button plays its NotUse state at once, the counterpart of Default in
		// RefreshBgMenuButton.
		foreach (UnityEngine.Animator tmpObj in _animators)
		{
			tmpObj.Play("NotUse");
			tmpObj.Update(0f);
		}

		// Outside VISIT mode, this returns the deploy-area display to the hidden state that
		// OpenBgMenu turned off.
		if (Main.instance.gameMode != Main.GameModeType.VISIT)
		{
			//1. deployable 상태 초기화
			//2. 업클릭한 Bg의 데이터만 갱신하여 설치 가능 범위 갱신
			TileRefreshManager.instance.hideMode = true;
			myPlayerData.bgData.UpdateCanDeployArea(false);
		}
	}

	/// <summary>
	/// Deactivates every collected menu button and then the menu itself. OpenBgMenu only switches
	/// buttons on, so this is what clears the previous building's buttons.
	/// </summary>
	public void DisableGameObject()
	{
		foreach (GameObject tmpObj in _menuButtons)
		{
			tmpObj.SetActive(false);
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Turns touch and mouse input back on for the UI camera.
	/// </summary>
	public void EnableTouch()
	{
		NguiController.instance.uiCamera.useTouch = true;
		NguiController.instance.uiCamera.useMouse = true;
	}

	/// <summary>
	/// Writes the price, sets the currency icon, and turns the label red when the matching balance
	/// is below the price. Gold and sell-gold share the gold icon, nectar and sell-nectar share the
	/// nectar icon, and star is checked against the guild's stars. Any other type leaves an empty
	/// label and the previous icon.
	/// </summary>
	private void SetCostUi(int price, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
	{
		string costString = string.Empty;
		costLabel.color = Color.white;

		switch (costType)
		{
			case NguiController.CostType.GOLD:
			case NguiController.CostType.SELLGOLD:
				costString = price.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gold";
				// The label is red when the balance is below the price; with 500 gold held, a
				// price of 600 is red and a price of 500 is white.
				if (myPlayerData.bgData.totalGold < price)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.NECTAR:
			case NguiController.CostType.SELLNECTAR:
				costString = price.ToString();
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				if (myPlayerData.bgData.totalNectar < price)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.GEM:
				costString = price.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gem";
				if (myPlayerData.GetGem() < price)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.STAR:
				costString = price.ToString();
				costImage.spriteName = "CommonIcon_Resource_Medal3";
				if (Main.instance.guildDataManager.myGuildData.guildStar < price)
				{
					costLabel.color = Color.red;
				}
				break;
			default:
				break;
		}

		costLabel.text = costString;
	}

	/// <summary>
	/// Same currency mapping as SetCostUi, with each case written out. The multi-select path uses
	/// it for the group upgrade cost.
	/// </summary>
	private void SetCostUiForMulti(int costValue, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
	{
		string costString = string.Empty;
		costLabel.color = Color.white;
		switch (costType)
		{
			case NguiController.CostType.SELLGOLD:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gold";
				if (myPlayerData.bgData.totalGold < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.SELLNECTAR:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				if (myPlayerData.bgData.totalNectar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.GOLD:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gold";
				if (myPlayerData.bgData.totalGold < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.NECTAR:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				if (myPlayerData.bgData.totalNectar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.GEM:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Gem";
				if (myPlayerData.GetGem() < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			case NguiController.CostType.STAR:
				costString = costValue.ToString();
				costImage.spriteName = "CommonIcon_Resource_Medal3";
				if (Main.instance.guildDataManager.myGuildData.guildStar < costValue)
				{
					costLabel.color = Color.red;
				}
				break;
			default:
				break;
		}

		costLabel.text = costString;
	}

	/// <summary>
	/// Passed as the callback of the place-hero and hero-enhance windows. Forcing _closeBgMenu to
	/// true lets OpenBgMenu pass its guard while the menu is still open, so the temple's buttons
	/// are rebuilt after the hero changes.
	/// </summary>
	public void CheckHeroTemple()           //returnParameterIsHeroTemple
	{
		_closeBgMenu = true;

		OpenBgMenu(selectedBuilding, true);
	}

	//button evnet

	private void OnClickInfoButton()
	{
		// 원수성의 인포는 추가
		if (selectedBuilding is Player.Bg.BgArmyShip)
		{
			// Army ships open their own info window without a building set; guild halls and every
			// other building get the building passed in.
			WindowManager.instance.PushWindow<BgInfoArmyShipWindow>();
		}
		// 길드홀 정보창
		else if (selectedBuilding is Player.Bg.BgGuildHall)
		{
			BgInfoGuildHallWindow tmpWindow = WindowManager.instance.PushWindow<BgInfoGuildHallWindow>();
			tmpWindow.SetBgInfoWindow(selectedBuilding);
		}
		else
		{
			BgInfoWindow tmpWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			tmpWindow.SetBgInfoWindow(selectedBuilding);
		}
	}

	private void OnClickGuildInfoButton()
	{
		// Does nothing without a cached guild hall. An unrepaired hall opens the unrepaired
		// window. Members open the join-user window on their own info tab, and non-members lose
		// the guild info and war effect before the guest window opens.
		if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
		{
			// 길드 홀이 선택되지 않음 
			return;
		}

		if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
		{
			// 길드 준비 중 
			WindowManager.instance.PushWindow<GuildUnrepairedWindow>();
		}
		else
		{
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				// 길드 마이 정보
				GuildJoinUserWindow.InitArguments tmpArg = new GuildJoinUserWindow.InitArguments();
				tmpArg.isNew = false;
				tmpArg.setFirstTab = false;
				WindowManager.instance.PushWindow<GuildJoinUserWindow>(tmpArg);
			}
			else
			{
				// 길드 비 가입자 상태 
				NguiController.instance.RemoveUIGuildInfo();
				NguiController.instance.RemoveGuildWarEffect();
				WindowManager.instance.PushWindow<GuildGuestWindow>();
			}
		}
	}

	private void OnClickDonationButton()
	{
		if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
		{
			// 길드 홀이 선택되지 않음 
			return;
		}

		// Membership is read from guildUid being above 0; non-members get a system message instead
		// of the donation window.
		if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
		{
			// 도네이션 
			WindowManager.instance.PushWindow<DonationWindow>();
		}
		else
		{
			// 길드 비 가입자 상태
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5f);
		}
	}

	private void OnClickGuildTownInfoButton()
	{
		// Selection ends before the guild window opens on the player's own info.
		Main.instance.currentController.QuitSelectMoveMode();
		
		GuildJoinUserWindow.InitArguments tmpArg = new GuildJoinUserWindow.InitArguments();
		// 길드 가입 처리 이후 진입
		tmpArg.isNew = false;
		// 마이정보로 초기화
		tmpArg.setFirstTab = false;
		WindowManager.instance.PushWindow<GuildJoinUserWindow>(tmpArg);
	}

	/// <summary>
	/// First checks whether the upgrade discount seen when the menu opened has since ended. If so,
	/// a popup explains, and its confirm closes the menu so a reopened menu shows current prices.
	/// Otherwise a multi-select move opens the group window for the first upgradable object, a
	/// single building with a next level opens the upgrade window, and a maxed building gets a
	/// message.
	/// </summary>
	private void OnClickUpgradeButton()
	{
		// discount event 사용기간이 끝나면 throw popup (bg upgrade)
		if (_discountBgUpgradeEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgUpgradeEvent.endTime)
		{
			OneButtonPopup.InitArguments tmpInitArg = new OneButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
			tmpInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
			tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
			tmpInitArg.buttonClickHandler = DequeuePopup;
			tmpInitArg.buttonArg = selectedBuilding;
			tmpInitArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			PopupManager.instance.Enqueue<OneButtonPopup>(tmpInitArg);
			return;
		}


		// The rotate state counts as moving here as well, unlike the move check in
		// CheckAvailableBgMenu.
		bool isMoving = Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE
		                || Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG
		                || Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_ROTATE;

		if (isMoving == true)
		{
			//자유로운 이동이 불가능한 배치를 하고 있었을때
			if (Main.instance.currentController.multiSelectableObjectGroup.isPlaceableInTempMoving == false)
			{
				// A group left where it cannot be placed is rolled back before the upgrade window
				// opens.
				Main.instance.currentController.RollbackMultipleObject();
			}

			Player.Bg.BgMultiSelectableObject.MultiSelectionResourceInfo multiResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
			BgUpgradeWindow.InitArgument tmpArg = new BgUpgradeWindow.InitArgument();
			tmpArg.bgObject = multiResourceInfo.bgObjectList[0];

			WindowManager.instance.PushWindow<MultiBgUpgradeWindow>(tmpArg);
		}
		else if (selectedBuilding.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
		{
			BgUpgradeWindow.InitArgument tmpArg = new BgUpgradeWindow.InitArgument();
			tmpArg.bgObject = selectedBuilding;
			tmpArg.isUpgradeOnly = true;

			WindowManager.instance.PushWindow<BgUpgradeWindow>(tmpArg);
		}
		else
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum), 5f); 
		}
	}

	/// <summary>
	/// Same flow as OnClickUpgradeButton with isUpgradeOnly false. Expiry is checked against both
	/// the upgrade discount and the instant-complete discount, since both can price this action.
	/// </summary>
	private void OnClickUpgradeAndFinishButton()
	{
		// discount event 사용기간이 끝나면 throw popup (bg upgrade, bg instant complete)
		if ((_discountBgUpgradeEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgUpgradeEvent.endTime) ||
			(_discountBgInstantCompleteEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgInstantCompleteEvent.endTime))
		{
			OneButtonPopup.InitArguments tmpInitArg = new OneButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
			tmpInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
			tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
			tmpInitArg.buttonClickHandler = DequeuePopup;
			tmpInitArg.buttonArg = selectedBuilding;
			tmpInitArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			PopupManager.instance.Enqueue<OneButtonPopup>(tmpInitArg);
			return;
		}


		bool isMoving = Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE
		                || Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG
		                || Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_ROTATE;

		if (isMoving == true)
		{
			//자유로운 이동이 불가능한 배치를 하고 있었을때
			if (Main.instance.currentController.multiSelectableObjectGroup.isPlaceableInTempMoving == false)
			{
				Main.instance.currentController.RollbackMultipleObject();
			}

			Player.Bg.BgMultiSelectableObject.MultiSelectionResourceInfo multiResourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();
			BgUpgradeWindow.InitArgument tmpArg = new BgUpgradeWindow.InitArgument();
			tmpArg.bgObject = multiResourceInfo.bgObjectList[0];
			tmpArg.isUpgradeOnly = false;

			WindowManager.instance.PushWindow<MultiBgUpgradeWindow>(tmpArg);
		}
		else if (selectedBuilding.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
		{
			BgUpgradeWindow.InitArgument tmpArg = new BgUpgradeWindow.InitArgument();
			tmpArg.bgObject = selectedBuilding;
			tmpArg.isUpgradeOnly = false;

			WindowManager.instance.PushWindow<BgUpgradeWindow>(tmpArg);
		}
		else
		{
			// 개발완료 
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum), 5f); 
		}
	}

	/// <summary>
	/// Confirm handler of the event-ended popups. It removes the popup if one is showing and then
	/// closes the menu.
	/// </summary>
	private void DequeuePopup(object arg)
	{
		if (PopupManager.instance.IsPopupActive())
		{
			PopupManager.instance.Dequeue();
		}

		CloseBgMenu();
	}

	/// <summary>
	/// Expired instant-complete discounts get the event-ended popup. Otherwise the price held in
	/// _upgradeFinishGem is confirmed in a two-button popup. Before the tutorial is complete the
	/// popup is skipped and FinishNow runs at once.
	/// </summary>
	private void OnClickFinishUpgradeButton()
	{
		// discount event 사용기간이 끝나면 throw popup (bg instant complete)
		if (_discountBgInstantCompleteEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountBgInstantCompleteEvent.endTime)
		{
			OneButtonPopup.InitArguments tmpInitArg = new OneButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
			tmpInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
			tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
			tmpInitArg.buttonClickHandler = DequeuePopup;
			tmpInitArg.buttonArg = selectedBuilding;
			tmpInitArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			PopupManager.instance.Enqueue<OneButtonPopup>(tmpInitArg);
			return;
		}


		//debug steal문제 
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickFinishUpgradeButton: selected building is null");
		}

		string message = _upgradeFinishGem.ToString();

		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);

			// A level above 0 words the popup as an upgrade, and level 0 words it as construction.
			if (selectedBuilding.bgProductTable.level > 0)
			{
				tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
				                                    LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade),
				                                    selectedBuilding.bgProductTable.name,
				                                    _upgradeFinishGem);
			}
			else
			{
				tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
				                                    LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuBuild),
				                                    selectedBuilding.bgProductTable.name,
				                                    _upgradeFinishGem);
			}

			// The [FF0000] prefix colours the button text red when the balance cannot cover the
			// price.
			if (_upgradeFinishGem > myPlayerData.GetGem())
			{
				message = "[FF0000]" + message;
			}

			tmpInitArg.resourceType = BasePopup.ResourceType.GEM;
			tmpInitArg.firstButtonText = message;
			tmpInitArg.firstButtonClickHandler = FinishNow;
			tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			tmpInitArg.secondButtonClickHandler = FinishCancel;
			PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
		}
		else
		{
			FinishNow(null);
		}
	}

	/// <summary>
	/// In BUILD mode gems are spent locally first, then the action is logged. In guild modes only
	/// the balance is checked here, and ResponseGuildBuildingFinishUpgradeNow spends the gems after
	/// the server answers.
	/// </summary>
	private void FinishNow(object arg)
	{
		PopupManager.instance.Dequeue();

		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if (Main.instance.myPlayerDataManager.playerData.UseGem(_upgradeFinishGem))
			{
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.UPGRADE_BUILDING_FINISH_NOW, _upgradeFinishGem, null);

				// remainingUpgradeTime is scaled by 0.001 and then divided by 60, giving whole
				// minutes after truncation; 90000 gives 1.
				int time =
					(int)((((Player.Bg.Interface.IBgUpgradable)selectedBuilding).remainingUpgradeTime * 0.001f) / 60);
				FiveRocksManager.instance.TrackUpgradeBuildingRightNow((int)_upgradeFinishGem, selectedBuilding.bgType, time);

				Main.instance.currentController.QuitSelectMoveMode();

				// The log carries the instant-complete event id and boosting type, so the server
				// sees which discount applied.
				EventManager.appliedEventInfo tmpEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, selectedBuilding.bgType.ToString());
				NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_UPGRADE_IMMEDIATE, tmpEventInfo.eventId, null, tmpEventInfo.boostingType);
			}
			else
			{
				Main.instance.currentController.QuitSelectMoveMode();

				// When gems are short, selection ends and the shop opens on its gem page.
				WindowManager.instance.PushWindow<ShopWindow>();
				
				WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
			}
		}
		else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
		{
			if (Main.instance.myPlayerDataManager.playerData.GetGem() >= _upgradeFinishGem)
			{
				Main.instance.currentController.QuitSelectMoveMode();

				NetworkManager.instance.RequestGuildBuildingFinishUpgradeNow(selectedBuilding.id, ResponseGuildBuildingFinishUpgradeNow,
				                                                             Main.instance.guildController.townType);
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
			}
		}
	}

	/// <summary>
	/// On success, the building named by bg_uid is looked up in local data. The upgrade is finished
	/// only when both the lookup and the gem spend succeed. A server error shows its message, while
	/// null data or a missing id does nothing.
	/// </summary>
	private void ResponseGuildBuildingFinishUpgradeNow(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}

		if (data == null)
		{
			return;
		}

		if (data.ContainsKey("bg_uid") == true)
		{
			string bgUid = data.GetString("bg_uid");

			Player.Bg.BgObject myBgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);

			if (myBgObject != null)
			{
				if (Main.instance.myPlayerDataManager.playerData.UseGem(_upgradeFinishGem))
				{
					(myBgObject as Player.Bg.Interface.IBgUpgradable).FinishUpgradeNow(true);
				}
			}
		}
	}

	private void FinishCancel(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Sets refundCost to half of the next level's price in that level's currency, truncated, so
	/// 1001 gold gives 500. Other currencies leave refundCost unchanged. The popup then offers
	/// confirm, handled by CancelUpgrade, or cancel, handled by InitRefundCost.
	/// </summary>
	private void OnClickCancelUpgradeButton()
	{
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickFinishUpgradeButton: selected building is null");
		}

		NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable));

		switch (costType)
		{
			case NguiController.CostType.GOLD:
				refundCost = (int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceGold * 0.5);
				break;
			case NguiController.CostType.NECTAR:
				refundCost = (int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceNectar * 0.5);
				break;
			case NguiController.CostType.STAR:
				refundCost = (int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceStar * 0.5);
				break;
			default:
				break;
		}

		// A level above 0 words the popup as an upgrade cancel, and level 0 as a construction
		// cancel.
		TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();

		if (selectedBuilding.bgProductTable.level > 0)
		{
			tmpInitArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title),
			                                     LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade).ToString());
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Upgrade),
			                                    selectedBuilding.bgProductTable.name);
		}
		else
		{
			tmpInitArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title),
			                                     LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuBuild).ToString());
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Build),
			                                    selectedBuilding.bgProductTable.name);
		}

		tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
		tmpInitArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
		tmpInitArg.firstButtonClickHandler = CancelUpgrade;
		tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		tmpInitArg.secondButtonClickHandler = InitRefundCost;

		PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
	}

	/// <summary>
	/// Level 0 means the building was never finished, so cancelling logs the cancel and deletes the
	/// building. Otherwise guild modes ask the server and apply the cancel in the response, while
	/// other modes log the cancel and refresh the deploy area at once.
	/// </summary>
	private void CancelUpgrade(object arg)      //upgradeCancelButtonSecondButton
	{
		PopupManager.instance.Dequeue();

		if (selectedBuilding.bgProductTable.level == 0)
		{
			// level 0일때 취소 로그
			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_CANCEL, null, null, null);
			// Building switch
			Main.instance.buildController.DeleteSelectedBgObject();
		}
		else
		{
			if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				NetworkManager.instance.RequestGuildBuildingCancelUpgrade(selectedBuilding.id, ResponseGuildBuildingCancelUpgrade,
				                                                          Main.instance.guildController.townType);
			}
			else
			{
				NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_UPGRADE_CANCEL, null, null, null);
				InitRefundCost(null);
				TileRefreshManager.instance.hideMode = true;
				// hideMode true with UpdateCanDeployArea(false) matches the state CloseBgMenu
				// leaves behind.
				myPlayerData.bgData.RefreshDeployable();
				myPlayerData.bgData.UpdateCanDeployArea(false);
			}
		}
	}

	private void ResponseGuildBuildingCancelUpgrade(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}

		if (data == null)
		{
			return;
		}

		if (data.ContainsKey("bg_uid") == true)
		{
			string bgUid = data.GetString("bg_uid");

			Player.Bg.BgObject myBgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);

			if (myBgObject != null)
			{
				(myBgObject as Player.Bg.Interface.IBgUpgradable).CancelUpgrade();
				InitRefundCost(null);
				TileRefreshManager.instance.hideMode = true;
				myPlayerData.bgData.RefreshDeployable();
				myPlayerData.bgData.UpdateCanDeployArea(false);					
			}
		}
	}

	/// <summary>
	/// Clears refundCost, removes the popup and ends selection. It serves as the popup's cancel
	/// handler and also finishes a completed upgrade cancel.
	/// </summary>
	private void InitRefundCost(object arg)     //upgradeCancelButtonFirstButton
	{
		refundCost = 0;
		PopupManager.instance.Dequeue();
		Main.instance.currentController.QuitSelectMoveMode();
	}

	/// <summary>
	/// Rotation applies only while a multi-select move or rotate is in progress; in any other state
	/// the click does nothing.
	/// </summary>
	private void OnClickRotateButton()      //rotateButton
	{
		bool isMoving = Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE
			|| Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG
			|| Main.instance.currentController.state == BaseController.StateType.SELECT_MULTI_ROTATE;

		if (isMoving == true)
		{
			Main.instance.currentController.RotateMultipleObject(false);
		}
	}


	//CloudAltar
	private void OnClickCloudAltar()
	{
		WindowManager.instance.PushWindow<CloudAltarWindow>();
	}

	//BuildersHut Change Mode
	private void OnClickEditMode()
	{
		Main.instance.buildController.EnterEditMode();
	}

	/// <summary>
	/// Training goes through the building as a BgBarrack once it is known to be trainable.
	/// </summary>
	private void OnClickTrainTroop()
	{
		if (selectedBuilding != null && selectedBuilding is Player.Bg.Interface.IBgTrainable)
		{
			(selectedBuilding as Player.Bg.BgBarrack).Train();
		}
	}

	/// <summary>
	/// Collects through the building component's RunTouchAction.
	/// </summary>
	private void OnClickCollect()
	{
		selectedBuilding.compBgObject.RunTouchAction();
	}

	private void OnClickHeroSummon()
	{
		WindowManager.instance.PushWindow<HeroSummonWindow>();
	}

	private void OnClickHeroManage()
	{
		HeroManageWindow.InitArguments tmpInitArg = new HeroManageWindow.InitArguments();
		tmpInitArg.selectedHeroObjectId = null;
		tmpInitArg.isWindowWithList = true;
		WindowManager.instance.PushWindow<HeroManageWindow>(tmpInitArg);
	}

	/// <summary>
	/// The place-hero window gets the temple and CheckHeroTemple, so the menu is rebuilt once a
	/// hero is placed.
	/// </summary>
	private void OnClickPlaceHero()
	{
		PlaceHeroWindow.InitArguments tmpInitArg = new PlaceHeroWindow.InitArguments();
		tmpInitArg.selectedBgObject = selectedBuilding;
        tmpInitArg.callbackObject = CheckHeroTemple;
		WindowManager.instance.PushWindow<PlaceHeroWindow>(tmpInitArg);
	}

	private void OnClickHeroShop()
	{
		WindowManager.instance.PushWindow<HeroShopWindow>();

		Main.instance.buildController.QuitSelectMoveMode();
	}

	/// <summary>
	/// Stops if the hero is no longer sleeping. The price last computed by Update is staged in
	/// basicData.tempGem and shown on the confirm button.
	/// </summary>
	private void OnClickFinishSleep()
	{
		Player.Hero.HeroObject selectHero = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id);

		if (selectHero.sleepStartTime == 0)
		{
			return;
		}

		Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _sleepFinishGem;

		TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
		tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep);
		tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep_Desc),
		                                    selectHero.heroProductTable.name);
		tmpInitArg.resourceType = BasePopup.ResourceType.GEM;
		tmpInitArg.firstButtonText = _sleepFinishGem.ToString();
		tmpInitArg.firstButtonClickHandler = FinishSleep;
		tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		tmpInitArg.secondButtonClickHandler = FinishCancel;
		PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
	}

	/// <summary>
	/// Sleep is checked again after the popup closes, because the timer may have run out while the
	/// popup was open. Gems are spent with the price held in _sleepFinishGem. On success the action
	/// is logged; on a shortage the gem shop opens.
	/// </summary>
	private void FinishSleep(object arg)
	{
		Player.Hero.HeroObject selectHero = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(selectedBuilding.id);

		PopupManager.instance.Dequeue();

		if (selectHero.sleepStartTime == 0)
		{
			return;
		}

		if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_sleepFinishGem))
		{
			Main.instance.buildController.QuitSelectMoveMode();

			NetworkManager.instance.RequestActionLogHero(selectHero, ActionLogType.HERO_COOLTIME_IMMEDIATE);
		}
		else
		{
			Main.instance.buildController.QuitSelectMoveMode();
	
			WindowManager.instance.PushWindow<ShopWindow>();
			
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}
	}

	private void OnClickHeroInventory()
	{
		WindowManager.instance.PushWindow<HeroInventoryWindow>();
	}

	private void OnClickHeroCollection()
	{
		WindowManager.instance.PushWindow<HeroCollectionWindow>();
	}

	/// <summary>
	/// A hero at max level gets a message instead of the window. The window's callback rebuilds the
	/// temple menu through CheckHeroTemple.
	/// </summary>
	private void OnClickHeroEnhanceButton()
	{
		HeroEnhanceWindow.InitArguments tmpInitArg = new HeroEnhanceWindow.InitArguments();

		Player.Hero.HeroObject placedHero = (selectedBuilding as Player.Bg.BgHeroTemple).currentHero;

		if (placedHero != null)
		{
			if (placedHero.isMaxLevel)
			{
				// 최대 레벨
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotEnhance), 5f);
				return;
			}

			tmpInitArg.targetHeroObjectId = (selectedBuilding as Player.Bg.BgHeroTemple).currentHero.id;
			tmpInitArg.callbackObject = CheckHeroTemple;
			WindowManager.instance.PushWindow<HeroEnhanceWindow>(tmpInitArg);
		}
	}

	/// <summary>
	/// Research needs at least one barrack; without one, a message asks the player to build it.
	/// </summary>
	private void OnClickResearch()
	{
		if ((Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks.Count == 0))
		{
			// 군대 미설치되어있음 
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_BuildBarrack), 5f);
		}
		else
		{
			WindowManager.instance.PushWindow<LaboratoryWindow>(selectedBuilding);
		}
	}

	/// <summary>
	/// Opens the donation window on its shipping tab, and only when a Trojan horse building is
	/// cached.
	/// </summary>
	private void OnClickShipping()
	{
		if (myPlayerData.bgData.cachedTrojanHorse != null)
		{
			DonationWindow.InitArguments tmpArg = new DonationWindow.InitArguments();
			tmpArg.trojanHorse = myPlayerData.bgData.cachedTrojanHorse;
			tmpArg.startWithShippingWindowTab = true;
			WindowManager.instance.PushWindow<DonationWindow>(tmpArg);
		}
	}

	/// <summary>
	/// If the gold balance covers _refillCost, the trap recharges and the action is logged.
	/// Otherwise the need-resource popup offers the shortfall and retries this method; with a cost
	/// of 300 and 120 gold held, the shortfall is 180.
	/// </summary>
	private void OnClickRefill()        //fillingCost
	{
		if (_refillCost <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
		{
			(selectedBuilding as Player.Bg.Interface.IBgRechargeable).Recharge();

			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_TRAP_RECHARGE, null, null, null);

			Main.instance.buildController.QuitSelectMoveMode();
		}
		else
		{
			PopupHelper.instance.NeedResourcePopup(_refillCost - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickRefill
			                                       );
		}
	}

	/// <summary>
	/// Same flow as OnClickRefill for every building that needs recharging, using the total
	/// computed when the menu was built.
	/// </summary>
	private void OnClickRefillAll() //fillingCostAll
	{
		if (_refillAllCost <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
		{
			bgData.RechargeAll();

			NetworkManager.instance.RequestBuildingActionLog(null, ActionLogType.BUILDING_TRAP_RECHARGE_ALL, null, null, null);

			Main.instance.buildController.QuitSelectMoveMode();
		}
		else
		{
			// A total above the gold storage capacity can never be paid, so only a message is
			// shown instead of the purchase popup.
			if (_refillAllCost > myPlayerData.bgData.totalGoldCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
			}
			else
			{
				PopupHelper.instance.NeedResourcePopup(_refillAllCost - Main.instance.myPlayerDataManager.playerData.bgData.totalGold,
					NguiController.CostType.GOLD, OnClickRefillAll);
			}
		}
	}

	/// <summary>
	/// Opens the friends window forced onto its friend list tab.
	/// </summary>
	private void OnClickSocialResourceButton()
	{
		//friendlist window
		FriendsWindow.InitArguments tmpArg = new FriendsWindow.InitArguments();
		tmpArg.cannotChoiceFacebookorKakaoFriends = false;
		tmpArg.forceFriendListTab = true;
		WindowManager.instance.PushWindow<FriendsWindow>(tmpArg);
	}

	/// <summary>
	/// Training battles require the tutorial to be complete; before that a message is shown.
	/// </summary>
	private void OnClickTrainingButton()
	{
		//선제조건 -> 자체전을 하지 않았다면 return
		if (Main.instance.myPlayerDataManager.isTutorialComplete == false)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SelfAttackCheck), 5f);
			return;
		}

		WindowManager.instance.PushWindow<TrainingBattleWindow>(0L);
	}

	private void OnClickRepair()
	{
		WindowManager.instance.PushWindow<BgRepairWindow>(selectedBuilding);
	}

	/// <summary>
	/// Sets refundCost to half of the next level's price. The currency is read from the current
	/// level's table instead of the next level's. The popup then offers confirm, handled by
	/// CancelRepair, or cancel, handled by InitRefundCost.
	/// </summary>
	private void OnClickRepairCancel()
	{
		//debug steal문제 
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickRepairCancel: selected building is null");
		}

		//수리취서의 경우에는 isUpgraded를 통해
		//이미 업그레이드된 상황이기 때문에 NextProductTable 맞습니다.
		NguiController.CostType costType =
			NguiController.instance.CheckCostTypeByBg(selectedBuilding.bgProductTable);

		switch (costType)
		{
			case NguiController.CostType.GOLD:
				refundCost =
					(int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceGold *
					      0.5);
				break;
			case NguiController.CostType.NECTAR:
				refundCost =
					(int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceNectar *
					      0.5);
				break;
			case NguiController.CostType.STAR:
				refundCost =
					(int)(((Player.Bg.Interface.IBgUpgradable)selectedBuilding).nextLevelBgProductTable.priceStar *
					      0.5);
				break;
			default:
				break;
		}

		TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
		tmpInitArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Title),
		                                     LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRepair));
		tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.CancelPopup_Desc_Repair),
		                                    selectedBuilding.bgProductTable.name);
		tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
		tmpInitArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
		tmpInitArg.firstButtonClickHandler = CancelRepair;
		tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		tmpInitArg.secondButtonClickHandler = InitRefundCost;
		PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
	}

	/// <summary>
	/// Selection ends first. BUILD mode logs the cancel, and guild modes ask the server and apply
	/// the cancel in ResponseGuildBuildingCancelRepair.
	/// </summary>
	private void CancelRepair(object arg)
	{
		PopupManager.instance.Dequeue();

		Main.instance.currentController.QuitSelectMoveMode();

		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REPAIR_CANCEL, null, null, null);
		}
		else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
		{
			NetworkManager.instance.RequestGuildBuildingCancelRepair(selectedBuilding.id,
			                                                         ResponseGuildBuildingCancelRepair,
			                                                         Main.instance.guildController.townType);
		}
	}

	/// <summary>
	/// Same response pattern as the upgrade handlers: a server error shows its message, and
	/// otherwise the building named by bg_uid cancels its repair.
	/// </summary>
	private void ResponseGuildBuildingCancelRepair(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}

		if (data == null)
		{
			return;
		}

		if (data.ContainsKey("bg_uid") == true)
		{
			string bgUid = data.GetString("bg_uid");

			Player.Bg.BgObject myBgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);

			if (myBgObject != null)
			{
				(myBgObject as Player.Bg.Interface.IBgRepairable).CancelRepair();
			}
		}
	}

	/// <summary>
	/// Confirms _repairFinishGem in a two-button popup. Unlike the other finish handlers, it shows
	/// the popup whether or not the tutorial is complete.
	/// </summary>
	private void OnClickRepairFinish()
	{
		//debug steal문제 
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickRepairFinish: selected building is null");
		}

		string message = _repairFinishGem.ToString();

		TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
		tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
		tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
		                                    LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRepair),
		                                    selectedBuilding.bgProductTable.name,
		                                    _repairFinishGem);
		tmpInitArg.resourceType = BasePopup.ResourceType.GEM;

		if (_repairFinishGem > myPlayerData.GetGem())
		{
			message = "[FF0000]" + message;
		}

		tmpInitArg.firstButtonText = message;
		tmpInitArg.firstButtonClickHandler = ConfirmFinishRepair;
		tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		tmpInitArg.secondButtonClickHandler = ClosePopup;
		PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
	}

	/// <summary>
	/// In BUILD mode gems are spent locally, and a shortage opens the need-gem popup. In guild
	/// modes only the balance is checked, and the gems are spent in
	/// ResponseGuildBuildingFinishRepairNow.
	/// </summary>
	private void ConfirmFinishRepair(object arg)
	{
		PopupManager.instance.Dequeue();

		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if (Main.instance.myPlayerDataManager.playerData.UseGem(_repairFinishGem))
			{
				Main.instance.currentController.QuitSelectMoveMode();
				
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REPAIR_BUILDING_FINISH_NOW, _repairFinishGem, null);
				
				NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REPAIR_IMMEDIATE, null, null, null);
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

				NetworkManager.instance.RequestGuildBuildingFinishRepairNow(selectedBuilding.id,
				                                                            ResponseGuildBuildingFinishRepairNow,
				                                                            Main.instance.guildController.townType);
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
			}
		}
	}

	/// <summary>
	/// The repair is finished only when the building is found and the gem spend succeeds.
	/// </summary>
	private void ResponseGuildBuildingFinishRepairNow(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}

		if (data == null)
		{
			return;
		}

		if (data.ContainsKey("bg_uid") == true)
		{
			string bgUid = data.GetString("bg_uid");

			Player.Bg.BgObject myBgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);

			if (myBgObject != null)
			{
				if (Main.instance.myPlayerDataManager.playerData.UseGem(_repairFinishGem))
				{
					(myBgObject as Player.Bg.Interface.IBgRepairable).FinishRepairNow();
				}
			}
		}
	}

	private void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	//buildingRepair
	private void OnClickRebuild()
	{
		// A nectar price above storage capacity can never be paid, so only a message is shown. A
		// price above the balance offers the shortfall and retries this method. Otherwise
		// selection ends and the rebuild is logged.
		Player.Bg.Interface.IBgRebuildable rebuildableBg = selectedBuilding as Player.Bg.Interface.IBgRebuildable;
		Player.Troop.TroopProductTable productTable = rebuildableBg.GetTroopProductTableForRebuild();

		if (productTable.trainNectar > myPlayerData.bgData.totalNectarCapacity)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
		}
		else if (productTable.trainNectar > selectedBuilding.bgData.totalNectar)
		{
			PopupHelper.instance.NeedResourcePopup(productTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
				NguiController.CostType.NECTAR, OnClickRebuild);
		}
		else
		{
			Main.instance.buildController.QuitSelectMoveMode();

			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD, null, null, null);
		}
	}

	private void OnClickRebuildCancel()
	{
		Main.instance.buildController.QuitSelectMoveMode();

		NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD_CANCEL, null, null, null);
	}

	/// <summary>
	/// Stages _rebuildFinishGem in basicData.tempGem. After the tutorial a confirm popup is shown;
	/// before it, RebuildFinishNow runs at once.
	/// </summary>
	private void OnClickRebuildFinish()
	{
		//debug steal문제 
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickRebuildFinish: selected building is null");
		}

		Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _rebuildFinishGem;

		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
			                                    LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRebuild),
			                                    selectedBuilding.bgProductTable.name,
			                                    _rebuildFinishGem.ToString());
			tmpInitArg.resourceType = BasePopup.ResourceType.GEM;

			string message = _rebuildFinishGem.ToString();
			if (_rebuildFinishGem > myPlayerData.GetGem())
			{
				message = "[FF0000]" + message;
			}

			tmpInitArg.firstButtonText = message;
			tmpInitArg.firstButtonClickHandler = RebuildFinishNow;
			tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			tmpInitArg.secondButtonClickHandler = ClosePopup;
			PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
		}
		else
		{
			RebuildFinishNow(null);
		}
	}

	/// <summary>
	/// Spends through the parameterless basicData.UseGem, after OnClickRebuildFinish has staged the
	/// price in tempGem. On success the action is tracked and logged; otherwise the gem shop opens.
	/// </summary>
	public void RebuildFinishNow(object arg)
	{
		PopupManager.instance.Dequeue();

		if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
		{
			FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REBUILD_BUILDING_FINISH_NOW, _rebuildFinishGem, null);
			
			Main.instance.buildController.QuitSelectMoveMode();

			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_REBUILD_IMMEDIATE, null, null, null);
		}
		else
		{
			WindowManager.instance.PushWindow<ShopWindow>();
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}
	}

	/// <summary>
	/// Asks the sellable building for its nectar and gold prices. When both are 0 nothing is
	/// offered. When both are positive, the gold text replaces the nectar text, and Sell likewise
	/// stores only gold.
	/// </summary>
	private void SellInit()
	{
		Player.Bg.Interface.IBgSellable sellable = selectedBuilding as Player.Bg.Interface.IBgSellable;
		sellable.Sell(out _sellPriceNectar, out _sellPriceGold );

		if (_sellPriceGold == 0 && _sellPriceNectar == 0)
		{
			InitSellValue(null);
			return;
		}

		TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
		tmpInitArg.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Sell_Title), selectedBuilding.bgProductTable.name);

		if (_sellPriceNectar > 0)
		{
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SellPopup_Desc),
				string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_NectarCount), _sellPriceNectar.ToString()));
		}
		if (_sellPriceGold > 0)
		{
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SellPopup_Desc),
			                                    string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_GoldCount), _sellPriceGold.ToString()));
		}

		tmpInitArg.resourceType = BasePopup.ResourceType.NONE;
		tmpInitArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
		tmpInitArg.firstButtonClickHandler = Sell;
		tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		tmpInitArg.secondButtonClickHandler = InitSellValue;
		PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
	}

	/// <summary>
	/// Removes the popup and clears both sale prices; also used as the popup's cancel handler.
	/// </summary>
	public void InitSellValue(object arg)
	{
		PopupManager.instance.Dequeue();
		_sellPriceGold = _sellPriceNectar = 0;
	}

	/// <summary>
	/// Refuses the sale when the returned resource would overflow storage; with 900 gold, a
	/// capacity of 1000 and a sale of 200, the total of 1100 is refused. A refusal clears the
	/// prices, shows a message and ends selection.
	/// </summary>
	private void Sell(object arg)
	{
		if (_sellPriceGold > 0 && myPlayerData.bgData.totalGold + _sellPriceGold > myPlayerData.bgData.totalGoldCapacity)
		{
			InitSellValue(null);
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SellFullGoldStorage), 5f);
			Main.instance.buildController.QuitSelectMoveMode();
			return;
		}
		else if (_sellPriceNectar > 0 && myPlayerData.bgData.totalNectar + _sellPriceNectar > myPlayerData.bgData.totalNectarCapacity)
		{
			InitSellValue(null);
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SellNeedNectarStorage), 5f);
			Main.instance.buildController.QuitSelectMoveMode();
			return;
		}

		PopupManager.instance.Dequeue();

		Player.Bg.Interface.IBgSellable sellable = selectedBuilding as Player.Bg.Interface.IBgSellable;

		if (sellable == null)
		{
			return;
		}

		// Gold is stored if its price is positive, otherwise nectar. Only after storing is the
		// building deleted locally and the sale logged.
		int storedResource = 0;
		if (_sellPriceGold > 0)
		{
			Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_sellPriceGold, out storedResource);
		}
		else if (_sellPriceNectar > 0)
		{
			Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(_sellPriceNectar, out storedResource);
		}
		else
		{
			return;
		}
		
		Main.instance.buildController.QuitSelectMoveMode();

		Main.instance.myPlayerDataManager.playerData.bgData.DeleteBgObject(selectedBuilding);

		NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_SELL, null, null, null);

		InitSellValue(null);
		TileRefreshManager.instance.hideMode = true;		
		Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);		
	}

	/// <summary>
	/// A busy builder opens the builder popup, which retries this method.
	/// </summary>
	private void OnClickRemove()
	{
		if (false == Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(selectedBuilding.bgProductTable))
		{
			PopupHelper.instance.NeedBuilderPopup(OnClickRemove);
			return;
		}
		// Capacity is checked before balance: a price above storage capacity can never be paid, so
		// only a message is shown.
		if (selectedBuilding.bgProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
		}
		else if (selectedBuilding.bgProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
		}
		else if (selectedBuilding.bgProductTable.priceGold > selectedBuilding.bgData.totalGold)
		{
			// A price above the balance offers the shortfall and retries; a price of 500 with 320
			// held asks for 180.
			PopupHelper.instance.NeedResourcePopup(selectedBuilding.bgProductTable.priceGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold,
			                                       NguiController.CostType.GOLD, OnClickRemove);
		}
		else if (selectedBuilding.bgProductTable.priceNectar > selectedBuilding.bgData.totalNectar)
		{
			PopupHelper.instance.NeedResourcePopup(selectedBuilding.bgProductTable.priceNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
				NguiController.CostType.NECTAR, OnClickRemove);
		}
		else
		{
			Main.instance.buildController.QuitSelectMoveMode();

			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE, null, null, null);
		}
	}

	/// <summary>
	/// Selection ends and the removal cancel is logged.
	/// </summary>
	private void OnClickRemoveCancel()
	{
		Main.instance.buildController.QuitSelectMoveMode();

		NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE_CANCEL, null, null, null);
	}

	/// <summary>
	/// Stages _removeFinishGem in basicData.tempGem. After the tutorial a confirm popup is shown;
	/// before it, RemoveFinishNow runs at once.
	/// </summary>
	private void OnClickRemoveFinish()
	{
		//debug steal문제 
		if (selectedBuilding == null)
		{
			Debug.LogAssertion("OnClickRemoveFinish: selected building is null");
		}

		Main.instance.myPlayerDataManager.playerData.basicData.tempGem = _removeFinishGem;

		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			TwoButtonPopup.InitArguments tmpInitArg = new TwoButtonPopup.InitArguments();
			tmpInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
			tmpInitArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc),
			                                    LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRemove),
			                                    selectedBuilding.bgProductTable.name,
			                                    _removeFinishGem.ToString());
			tmpInitArg.resourceType = BasePopup.ResourceType.GEM;

			string message = _removeFinishGem.ToString();
			if (_removeFinishGem > myPlayerData.GetGem())
			{
				message = "[FF0000]" + message;
			}

			tmpInitArg.firstButtonText = message;
			tmpInitArg.firstButtonClickHandler = RemoveFinishNow;
			tmpInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			tmpInitArg.secondButtonClickHandler = ClosePopup;
			PopupManager.instance.Enqueue<TwoButtonPopup>(tmpInitArg);
		}
		else
		{
			RemoveFinishNow(null);
		}
	}

	/// <summary>
	/// Spends through the parameterless basicData.UseGem after OnClickRemoveFinish has staged the
	/// price. On success the action is tracked and logged; otherwise the gem shop opens.
	/// </summary>
	private void RemoveFinishNow(object arg)
	{
		PopupManager.instance.Dequeue();

		if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
		{
			FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REMOVE_OBSTACLE_FINISH_NOW, _removeFinishGem, null);
			
			Main.instance.buildController.QuitSelectMoveMode();

			NetworkManager.instance.RequestBuildingActionLog(selectedBuilding, ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE, null, null, null);
		}
		else
		{
			WindowManager.instance.PushWindow<ShopWindow>();
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}
	}

	//buildingInitialAction
	private void OnClickClear()
	{
		// Deletes the building locally, with no price and no action log.
		Main.instance.buildController.QuitSelectMoveMode();

		Main.instance.myPlayerDataManager.playerData.bgData.DeleteBgObject(selectedBuilding);
	}

	//screenShot
	public void OnClickScreenShot1()
	{
		// Closes the menu and prepares the screen for capture. TakeScreenshot later calls
		// CompleteScreenshot, which restores the UI and shows the post-screenshot buttons.
		CloseBgMenu();

		NguiController.instance.ReadyScreenshot(true);

		Main.instance.TakeScreenshot(CompleteScreenshot);
	}

	public void OnClickScreenShot2()
	{
		CloseBgMenu();

		NguiController.instance.ReadyScreenshot(true);

		Main.instance.TakeScreenshot(CompleteScreenshot);
	}

	/// <summary>
	/// Undoes ReadyScreenshot before the follow-up menu is built.
	/// </summary>
	private void CompleteScreenshot()
	{
		NguiController.instance.ReadyScreenshot(false);
		CreateScreenshotMenu();
	}

	/// <summary>
	/// Shows the second screenshot, post and comeback buttons as a three-button menu without going
	/// through OpenBgMenu.
	/// </summary>
	private void CreateScreenshotMenu()
	{
		screenShotButton2.SetActive(true);
		postButton.SetActive(true);
		comebackButton.SetActive(true);

		// Cleared by hand because OpenBgMenu is bypassed, so the next CloseBgMenu still runs.
		_closeBgMenu = false;
		_bgButtonCount = 3;

		RefreshBgMenuButton();
	}

	/// <summary>
	/// ScreenShot Post
	/// </summary>
	public void OnClickPost()
	{
		// Builds the village message from the player's nickname.
		string message =
			string.Format(LocalizationTable.instance.GetString(LocalizationType.FacebookScreenShot_VillageMessage), 
				Main.instance.myPlayerDataManager.playerData.basicData.nickname);

		// The coroutine runs on this component, so Unity stops it if this GameObject is
		// deactivated.
		StartCoroutine(Main.instance.FacebookPost());
	}

	/// <summary>
	/// Releases the screenshot texture and leaves screenshot mode.
	/// </summary>
	public void OnClickComeback()
	{
		UnityPluginManager.instance.DestroyScreenshotTexture();

		Main.instance.screenshotMode = false;
	}

	//photostudio
	public void OnClickScreenShotMode()
	{
		// Enters screenshot mode and swaps the mode buttons for the first screenshot button and
		// comeback. It then clears _closeBgMenu by hand and lays out two buttons.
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
	/// Closes the menu, starts recording mode and switches the build HUD to its recording UI.
	/// </summary>
	public void OnClickEveryPlayMode()
	{
		CloseBgMenu();

		EveryPlayManager.instance.SetRecordingMode(true);
		NguiController.instance.buildHud.GetComponent<BuildHud>().SetEveryPlayUI();
	}

	/// <summary>
	/// Hands the special-defense action to the build HUD component.
	/// </summary>
	private void OnClickHellGateButton()
	{
		NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickSpecialDefense();
	}

	/// <summary>
	/// Opens the daily mission window.
	/// </summary>
	private void OnClickDailyMissionButton()
	{
		WindowManager.instance.PushWindow<DailyMissionWindow>();
	}
}
