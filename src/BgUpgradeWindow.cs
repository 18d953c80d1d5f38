/*
 * Fills an upgrade window for one building and starts the upgrade from it. Init reads the building
 * from an InitArgument and picks which discount to show. It then calls SetUpgradeGrid (which calls
 * SetupGuildBuffInfo), SetBgDefenseDesc and SetUnlockableList, and between these fills the title,
 * time, price, price color and the town-hall notice. Update counts down the shown discount and
 * hides it when it runs out. OnClickUpgradeButton reads _currentBgObject, _initArg, _upgradePrice,
 * discountEvent and _eventList, which Init set, so Init has to run before a click; it then either
 * sends the upgrade or shows the popup or message that fits the refusal. In guild modes the server
 * reply comes back to ResponseGuildBuildingUpgrade, which applies the upgrade to the local
 * building.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;
using Player.Guild;
using System.Linq;

/// <summary>
/// Public fields are scene references. Those checked for null before use (the guild hall, campfire,
/// hell gate, buff and cloud altar parts) are treated as optional; the rest are used directly.
/// </summary>
public class BgUpgradeWindow : BaseWindow
{
	/// <summary>
	/// Init casts bgObject to IBgUpgradable to read its next-level table. isUpgradeOnly true means
	/// a plain upgrade, priced from the next-level table in one of four currencies. False means
	/// upgrade and finish at once, priced in gems by GetUpgradeAndFinishCost.
	/// </summary>
	public class InitArgument
	{
		public BgObject bgObject = null;
		public bool isUpgradeOnly = true;
	}

	/// <summary>
	/// Replaced by BgTable.instance.bgInfoTables on every SetUpgradeGrid call, so the empty
	/// dictionary here only lasts until the first call.
	/// </summary>
	private Dictionary<BgType, BgInfoTable> infoTables = new Dictionary<BgType, BgInfoTable>();
	/// <summary>
	/// Holds the show flags for the selected building's type. SetUpgradeGrid sets it before it
	/// calls SetupGuildBuffInfo, which reads the buff flags from it.
	/// </summary>
	private BgInfoTable _bgInfoTable = null;
	/// <summary>
	/// Keeps its default until Init gets a valid argument. The discount-expired popup passes this
	/// same object back into Init.
	/// </summary>
	private BgUpgradeWindow.InitArgument _initArg = new BgUpgradeWindow.InitArgument();
	private BgObject _currentBgObject = null;
	/// <summary>
	/// Init fills this with a plain-upgrade check (true), only to decide whether the town-hall
	/// notice shows. The click handler checks again using the real isUpgradeOnly.
	/// </summary>
	private Player.Bg.Interface.UpgradeResultType _upgradeAllowedResult;

	public GameObject bgDefenseDescGo;
	public GameObject bgThumbnailParent;
	public UILabel damageType;
	public UILabel favoriteTarget;
	public UILabel range;
	public UILabel targets;

	/// <summary>
	/// These four maxima come from the highest-level product table of the building type. They are
	/// the full-scale value of the matching progress bars.
	/// </summary>
	private int _maxHp = 0;
	private int _maxDps = 0;
	private int _maxCapacity = 0;
	private float _maxProductionRate = 0f;

	public UIGrid infoGrid;
	public GameObject damagePerSecondGo;
	public GameObject damage;
	public GameObject hitpointsGo;
	public GameObject goldProductionRateGo;
	public GameObject nectarProductionRateGo;
	public GameObject goldCapacityGo;
	public GameObject nectarCapacityGo;
	public GameObject troopCapacityGo;
	public GameObject guildHallCapacityGo; // 군주의벽
	public GameObject slowRateGo;

	public GameObject cloudAltarGo; // 구름제단전용
	public UILabel[] cloudAltarLabelList; // 구름제단전용

	public GameObject hellGateGo;
	public UILabel hellGateCapacityLabel;
	public UILabel hellGateRechargeTimeLabel;

	public GameObject campfireCapacityGo;
	public UILabel campfireCapacityLabel;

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

	public UIGrid cloudAltarUnlockComponentGrid; // 구름제단전용
	public GameObject cloudAltarUnlockableItems; // 구름제단전용
	public GameObject cloudAltarUnlockComponentPrefab; // 구름제단전용
	private List<UnlockComponent> _unlockComponents = new List<UnlockComponent>();

	/// <summary>
	/// The price shown on screen: the discounted gold, nectar or gem price, the star price, or the
	/// gem price for upgrade and finish. The click handler uses it to work out how much the player
	/// is short.
	/// </summary>
	protected int _upgradePrice = 0;
	public GameObject discountEventGo;
	public UILabel discountEventLabel;
	public UILabel discountRemainingTimeLabel;
	/// <summary>
	/// Set only on the plain-upgrade path. The click handler compares its endTime with server time
	/// to catch a discount that ran out while the window was open.
	/// </summary>
	protected DiscountBgUpgrade discountEvent;
	/// <summary>
	/// Drives the countdown in Update. It is set in both paths whenever a discount row is shown.
	/// </summary>
	protected BaseEvent eventToDisplay;
	/// <summary>
	/// Always the rate from the DISCOUNT_BGUPGRADE lookup, even on the instant path. On the plain
	/// path it goes to CalcDiscountedValue for gold, nectar and gems.
	/// </summary>
	protected int _discountRate;
	/// <summary>
	/// Starts at -1, so the first positive remaining time always differs from it and writes the
	/// label.
	/// </summary>
	private long _oldDiscountRemainingTime = -1;

	/// <summary>
	/// Fills the whole window for the building in the argument. It returns early, with the earlier
	/// state kept, when the argument has the wrong type or the building has no next-level table.
	/// </summary>
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Removes a popup that is still active before the window fills itself in.
		if (PopupManager.instance.IsPopupActive())
		{
			PopupManager.instance.Dequeue();
		}

		// Any other argument type stops here. base.Init and the popup removal have already run.
		if (windowInitArg is InitArgument == false)
		{
			return;
		}

		_initArg = windowInitArg as InitArgument;

		var currentBuilding = _initArg.bgObject;
		// A null next-level table stops Init before any discount, price or widget is touched.
		var nextLvBgProductTable = (currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable;

		if (nextLvBgProductTable == null)
		{
			return;
		}

		eventToDisplay = null;
		// Looks up the upgrade discount using the event type and the building type's name as key.
		EventManager.appliedEventInfo applied = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, currentBuilding.bgType.ToString());
		// A discount counts only when its rate is above zero. _eventList is cleared here, so
		// only entries from this Init call are shown and sent with the action log.
		_eventList.Clear();
		if (applied.rate > 0)
		{
			_eventList.Add(applied);
		}
		// On the plain path the discount row shows whenever an event id is found, even if its rate
		// is not above zero and so was kept out of _eventList.
		if (_initArg.isUpgradeOnly == true)
		{
			if (applied.eventId != null)
			{
				discountEvent = EventManager.instance.buildModeEvent[applied.eventId] as DiscountBgUpgrade;
				eventToDisplay = discountEvent;
				discountEventGo.SetActive(true);
				discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), applied.rate);
			}
			else
			{
				discountEvent = null;
				discountEventGo.SetActive(false);
			}			
		}
		else
		{
			// On the instant path the instant-complete discount is also looked up. It is added to
			// _eventList whenever it has an event id, whatever its rate.
			EventManager.appliedEventInfo appliedInstant = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, currentBuilding.bgType.ToString());
			if (appliedInstant.eventId != null)
			{
				_eventList.Add(appliedInstant);
			}
			if (_eventList.Count > 0)
			{
				// Sorts by rate from low to high, so entry 0, whose event and rate are shown, has
				// the lowest rate. Example: rates 30 and 10 put the rate-10 event first. When two
				// rates are equal the comparer returns -1.
				_eventList.Sort(delegate(EventManager.appliedEventInfo cmp1, EventManager.appliedEventInfo cmp2)
				{
					if (cmp2.rate == cmp1.rate)
					{
						return -1;
					}
					return cmp1.rate.CompareTo(cmp2.rate);
				});
				eventToDisplay  = EventManager.instance.buildModeEvent[_eventList[0].eventId];
				discountEventGo.SetActive(true);
				discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _eventList.ElementAt(0).rate);
			}
			else
			{
				discountEvent = null;
				discountEventGo.SetActive(false);
			}			
		}
		// Set from the upgrade lookup even when the instant path showed a different event's rate.
		// The instant price below does not use it.
		_discountRate = applied.rate;

		long upgradeTimeValue = nextLvBgProductTable.upgradeTime;
		// Must be set before SetUpgradeGrid, which reads it to decide whether the hell gate
		// section shows.
		_currentBgObject = currentBuilding;
		SetUpgradeGrid(currentBuilding);

		windowTitle.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_Title), nextLvBgProductTable.name, nextLvBgProductTable.level.ToString());

		// A duration shows only for plain upgrades with a positive time. Instant upgrades and
		// zero-time upgrades show the no-time text instead.
		if (_initArg.isUpgradeOnly == true && upgradeTimeValue > 0)
		{
			upgradeTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(upgradeTimeValue);
		}
		else
		{
			upgradeTime.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_NoTime);
		}

		if (currentBuilding.bgTargetCategory == BgTargetCategoryType.DEFENSE)
		{
			bgDefenseDescGo.SetActive(true);
			SetBgDefenseDesc(currentBuilding);
		}
		else
		{
			bgDefenseDescGo.SetActive(false);
		}
		
		// Passes true whatever the mode, so only the plain-upgrade rules decide the town-hall
		// notice below.
		_upgradeAllowedResult = _currentBgObject.bgData.IsUpgradeAllowed(_currentBgObject, true);

		// Deletes the old thumbnail before making the new one. The new one is then placed at the
		// parent's origin at unit scale.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(bgThumbnailParent, true);
		var thumbnail = Instantiate(nextLvBgProductTable.thumbnailPrefab) as GameObject;
		thumbnail.transform.parent = bgThumbnailParent.transform;
		thumbnail.transform.localPosition = Vector3.zero;
		thumbnail.transform.localScale = Vector3.one;

		// For a plain upgrade, CheckCostTypeByBg picks the currency. Gold, nectar and gem prices
		// go through the discount; the star price does not. If the cost type is none of the four,
		// the price stays 0.
		if(_initArg.isUpgradeOnly == true)
		{
			NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg((currentBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
			_upgradePrice = 0;

			if (costType == NguiController.CostType.GOLD)
			{
				_upgradePrice = EventManager.instance.CalcDiscountedValue(nextLvBgProductTable.priceGold, _discountRate);
				// The price turns red only when it is more than the player's total gold. A price
				// equal to the balance stays white.
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold ? Color.white : Color.red;
				upgradeCostType.spriteName = "CommonIcon_Resource_Gold";
			}
			else if (costType == NguiController.CostType.NECTAR)
			{
				_upgradePrice = EventManager.instance.CalcDiscountedValue(nextLvBgProductTable.priceNectar, _discountRate);
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;
				upgradeCostType.spriteName = "CommonIcon_Resource_Nectar";
			}
			else if (costType == NguiController.CostType.GEM)
			{
				_upgradePrice = EventManager.instance.CalcDiscountedValue(nextLvBgProductTable.priceGem, _discountRate);
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.GetGem() ? Color.white : Color.red;
				upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
			}
			else if (costType == NguiController.CostType.STAR)
			{
				_upgradePrice = nextLvBgProductTable.priceStar;
				// The star price is checked against the guild's stars, not the player's.
				upgradeCost.color = _upgradePrice <= Main.instance.guildDataManager.myGuildData.guildStar ? Color.white : Color.red;
				upgradeCostType.spriteName = "CommonIcon_Resource_Medal3";
			}

			upgradeCost.text = _upgradePrice.ToString();
		}
		else
		{
			// For upgrade and finish, the price is the gem cost of the building. It is checked
			// against the player's gems in BUILD mode and the guild's gems in the two guild modes.
			// In any other mode it stays white.
			_upgradePrice = Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost(_initArg.bgObject);
			upgradeCost.text = _upgradePrice.ToString();
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem ? Color.white : Color.red;
			}
			else if (Main.instance.gameMode == Main.GameModeType.GUILD
				|| Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				upgradeCost.color = _upgradePrice <= Main.instance.guildDataManager.myGuildData.guildGem ? Color.white : Color.red;
			}
			else
			{
				upgradeCost.color = Color.white;
			}
			upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
		}

		// Only INSUFFICIENT_TOWNHALL_LEVEL shows this notice. Other refusals come up only when the
		// button is clicked.
		cannotUpgradeGo.SetActive(_upgradeAllowedResult == Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL ? true : false);

		if (cannotUpgradeGo.activeSelf == true)
		{
			var texttype = string.Empty;
			// Both guild modes use the guild-town text. Every other mode uses the town hall text.
			if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				texttype = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedGuildTownLevel);
			}
			else
			{
				texttype = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedTownHall);
			}
			// The format gets the town hall level that the next-level table requires.
			cannotUpgradeLabel.text = string.Format(texttype, nextLvBgProductTable.townhallLevel);
		}

		// Rebuilds the unlock list. It deletes the children of both unlock grids before adding new
		// ones.
		SetUnlockableList(currentBuilding);
	}

	public override void Close()
	{
		base.Close();
	}

	/// <summary>
	/// Destroys the town hall and barrack unlock items that SetUnlockableList made and empties the
	/// list, so the next Init starts with none. Cloud altar items are not in the list; they are
	/// deleted the next time SetUnlockableList runs.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		// Goes backwards by index, so each stored component is destroyed exactly once before the
		// list is cleared.
		for (int i = _unlockComponents.Count - 1; i >= 0; --i)
		{
			Destroy(_unlockComponents[i].gameObject);
		}

		_unlockComponents.Clear();
	}

	/// <summary>
	/// Each frame while a discount is shown, it rewrites the remaining-time label only when the
	/// value has changed. When the time reaches zero or less it hides the row, and then the check
	/// stops running. Hiding the row does not change the price already shown.
	/// </summary>
	private void Update()
	{
		if (discountEventGo.activeSelf && eventToDisplay != null)
		{
			long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(eventToDisplay.endTime);
			if (remainTime > 0)
			{
				if (_oldDiscountRemainingTime != remainTime)
				{
					_oldDiscountRemainingTime = remainTime;
					discountRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
				}
			}
			else
			{
				discountEventGo.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turns each stat row on or off using the type's info flags. A row that is on gets the current
	/// value, next-level value and maximum. It then sets the capacity row by building type, resets
	/// the guild buff rows, shows the hell gate section when it applies, and asks the grid to lay
	/// out again.
	/// </summary>
	private void SetUpgradeGrid(BgObject selectedBuilding)
	{
		BgProductTable currentLvBgProductTable = selectedBuilding.bgProductTable;
		BgProductTable nextLvBgProductTable = (selectedBuilding as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable;

		infoTables = BgTable.instance.bgInfoTables;
		_bgInfoTable = infoTables[selectedBuilding.bgType];

		// Works on a copy of the type's product tables, so sorting by level does not change the
		// order of the shared list. The last entry is then the highest level. This needs at least
		// one table for the type.
		List<BgProductTable> bgProductTables = new List<BgProductTable>(BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);
		bgProductTables.Sort(delegate(BgProductTable cmp1, BgProductTable cmp2)
		{
			return cmp1.level.CompareTo(cmp2.level);
		});

		// The maximum DPS is damage divided by attack interval, rounded. Example: damage 50 and
		// interval 2.0 give 25. The current and next-level DPS below are worked out the same way.
		_maxDps = Mathf.RoundToInt(bgProductTables[bgProductTables.Count - 1].attackDamage / bgProductTables[bgProductTables.Count - 1].attackInterval);
		_maxHp = bgProductTables[bgProductTables.Count - 1].hp;
		_maxCapacity = bgProductTables[bgProductTables.Count - 1].capacity;
		_maxProductionRate = bgProductTables[bgProductTables.Count - 1].produce;

		hitpointsGo.SetActive(_bgInfoTable.showHitpoints);
		if (_bgInfoTable.showHitpoints)
			hitpointsGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.hp, nextLvBgProductTable.hp, _maxHp);

		damagePerSecondGo.SetActive(_bgInfoTable.showDamagePerSecond);
		if (_bgInfoTable.showDamagePerSecond)
			damagePerSecondGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(
			Mathf.RoundToInt(currentLvBgProductTable.attackDamage / currentLvBgProductTable.attackInterval),
			Mathf.RoundToInt(nextLvBgProductTable.attackDamage / nextLvBgProductTable.attackInterval),
			_maxDps);

		damage.SetActive(_bgInfoTable.showDamage);
		if (_bgInfoTable.showDamage)
			damage.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.attackDamage, nextLvBgProductTable.attackDamage, bgProductTables[bgProductTables.Count - 1].attackDamage);


		goldCapacityGo.SetActive(_bgInfoTable.showGoldCapacity);
		if (_bgInfoTable.showGoldCapacity)
			goldCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.capacity, nextLvBgProductTable.capacity, _maxCapacity);

		nectarCapacityGo.SetActive(_bgInfoTable.showNectarCapacity);
		if (_bgInfoTable.showNectarCapacity)
			nectarCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.capacity, nextLvBgProductTable.capacity, _maxCapacity);

		// Three ways to show capacity. A guild hall uses its own bar. A campfire uses a plain
		// "current -> next" label, for example "20 -> 25". Every other type uses the troop
		// capacity bar. The guild hall test reads the type from the current product table; the
		// campfire test reads it from the building.
		if (currentLvBgProductTable.bgType == BgType.GUILDHALL)
		{
			if (campfireCapacityGo != null)
			{
				campfireCapacityGo.SetActive(false);
			}
			if (guildHallCapacityGo != null)
			{
				guildHallCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);
				troopCapacityGo.SetActive(false);
				if (_bgInfoTable.showTroopCapacity)
				{
					guildHallCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.capacity, nextLvBgProductTable.capacity, _maxCapacity);
				}
			}
		}
		else if (selectedBuilding.bgType == BgType.CAMPFIRE && campfireCapacityGo != null)
		{
			troopCapacityGo.SetActive(false);
			guildHallCapacityGo.SetActive(false);
			campfireCapacityGo.SetActive(true);
			campfireCapacityLabel.text = string.Format("{0} -> {1}", currentLvBgProductTable.capacity, nextLvBgProductTable.capacity);
		}
		else
		{
			troopCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);
			if (guildHallCapacityGo != null)
			{
				guildHallCapacityGo.SetActive(false);
			}
			if (campfireCapacityGo != null)
			{
				campfireCapacityGo.SetActive(false);
			}
			if (_bgInfoTable.showTroopCapacity)
			{
				troopCapacityGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.capacity, nextLvBgProductTable.capacity, _maxCapacity);
			}
		}

		goldProductionRateGo.SetActive(_bgInfoTable.showGoldProductionRate);
		if (_bgInfoTable.showGoldProductionRate)
			goldProductionRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.produce, nextLvBgProductTable.produce, _maxProductionRate);

		nectarProductionRateGo.SetActive(_bgInfoTable.showNectarProductionRate);
		if (_bgInfoTable.showNectarProductionRate)
			nectarProductionRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.produce, nextLvBgProductTable.produce, _maxProductionRate);

		slowRateGo.SetActive(_bgInfoTable.showSlowRate);
		if (_bgInfoTable.showSlowRate)
			slowRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLvBgProductTable.pathPenalty, nextLvBgProductTable.pathPenalty, bgProductTables[bgProductTables.Count - 1].pathPenalty);

		// All four buff rows are hidden first. Only SetupGuildBuffInfo turns them back on, and it
		// runs only when both the current and the next level have a guild buff table.
		if (damageBuffRateGo != null)
		{
			damageBuffRateGo.SetActive(false);
		}
		if (attackSpeedBuffRateGo != null)
		{
			attackSpeedBuffRateGo.SetActive(false);
		}
		if (moveBuffRateGo != null)
		{
			moveBuffRateGo.SetActive(false);
		}
		if (hpBuffRateGo != null)
		{
			hpBuffRateGo.SetActive(false);
		}
		if (nextLvBgProductTable.guildBufftable != null && currentLvBgProductTable.guildBufftable != null)
		{
			SetupGuildBuffInfo(currentLvBgProductTable.guildBufftable, nextLvBgProductTable.guildBufftable);
		}

		// Asks the grid to lay out its children again, since their active states changed above.
		infoGrid.repositionNow = true;

		if (hellGateGo != null)
		{
			// The section shows only when the selected building is a BgHellGate.
			hellGateGo.SetActive(_currentBgObject is BgHellGate == true);

			if (hellGateGo.activeSelf == true)
			{
				hellGateCapacityLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BgUpgradeWindow_HellportalDesc), currentLvBgProductTable.capacity, nextLvBgProductTable.capacity);
				// The recharge values are produce divided by 60. Example: 300 and 600 show as 5
				// and 10.
				hellGateRechargeTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_ColudAltarTime), currentLvBgProductTable.produce/60, nextLvBgProductTable.produce/60);
			}
		}
	}

	/// <summary>
	/// For each of the four buffs, the bar shows when its show flag is on and the next level's
	/// value is above zero; otherwise it is hidden. The bar's maximum is the largest value of that
	/// buff across all buff tables of the next level's troop type.
	/// </summary>
	private void SetupGuildBuffInfo(GuildBuffTable currentLevelGuildBUffTable, GuildBuffTable nextLevelGuildBuffTable)
	{
		if (currentLevelGuildBUffTable == null || nextLevelGuildBuffTable == null)
		{
			return;
		}

		if (nextLevelGuildBuffTable != null)
		{
			List<GuildBuffTable> buffList = GuildTable.instance.GetBuffTablesFromTroopType(nextLevelGuildBuffTable.troopType);

			if (_bgInfoTable.showDamageIncreaseRate && nextLevelGuildBuffTable.damage > 0)
			{
				damageBuffRateGo.SetActive(true);
				// The search starts from 0, so if no table has a positive value the maximum passed
				// on is 0.
				int max = 0;
				foreach (GuildBuffTable buffTable in buffList)
				{
					if (buffTable.damage > max)
						max = buffTable.damage;
				}
				damageBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.damage,
					                                                                              nextLevelGuildBuffTable.damage,
					                                                                      max);

			}
			else
			{
				damageBuffRateGo.SetActive(false);
			}

			if (_bgInfoTable.showAttackSpeedIncreaseRate && nextLevelGuildBuffTable.attackSpeed > 0)
			{
				attackSpeedBuffRateGo.SetActive(true);
				int max = 0;
				foreach (GuildBuffTable buffTable in buffList)
				{
					if (buffTable.attackSpeed > max)
						max = buffTable.attackSpeed;
				}
				attackSpeedBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.attackSpeed,
					                                                                                    nextLevelGuildBuffTable.attackSpeed,
					                                                                            max);
			}
			else
			{
				attackSpeedBuffRateGo.SetActive(false);
			}

			if (_bgInfoTable.showHPIncreaseRate && nextLevelGuildBuffTable.hp > 0)
			{
				hpBuffRateGo.SetActive(true);
				int max = 0;
				foreach (GuildBuffTable buffTable in buffList)
				{
					if (buffTable.hp > max)
						max = buffTable.hp;
				}
				hpBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentLevelGuildBUffTable.hp,
					                                                                              nextLevelGuildBuffTable.hp,
					                                                                      max);
			}
			else
			{
				hpBuffRateGo.SetActive(false);
			}

			if (_bgInfoTable.showMoveIncreaseRate && nextLevelGuildBuffTable.move > 0)
			{
				moveBuffRateGo.SetActive(true);
				int max = 0;
				foreach (GuildBuffTable buffTable in buffList)
				{
					if (buffTable.move > max)
						max = buffTable.move;
				}
				moveBuffRateGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(
					currentLevelGuildBUffTable.move,
					nextLevelGuildBuffTable.move,
					max);
			}
			else
			{
				moveBuffRateGo.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Fills the defense details from the current level's table, not the next level's.
	/// </summary>
	private void SetBgDefenseDesc(BgObject selectedBuilding)
	{
		range.text = selectedBuilding.bgProductTable.attackRange.ToString();
		// A splash range of exactly 0 shows as single target. Any other value shows as splash.
		damageType.text = selectedBuilding.bgProductTable.splashRange == 0f ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash);
		// Air and ground gives "both", air only gives "air", and anything without air gives
		// "ground".
		targets.text = selectedBuilding.bgProductTable.isAttackAir == true
						? selectedBuilding.bgProductTable.isAttackGround == true
						? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeBoth)
						: LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAir)
						: LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeGround);
		// The favorite-target label always gets the "any" text, whatever the building.
		favoriteTarget.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAny);
	}

	/// <summary>
	/// Only town halls, barracks and cloud altars show an unlock list. Every other type hides both
	/// unlock sections and returns. _unlockComponents is cleared without destroying anything,
	/// because the grid's children are deleted on the next line.
	/// </summary>
	private void SetUnlockableList(BgObject selectedBuilding)
	{
		_unlockComponents.Clear();
		RenriVo.Base.RenriVoUtility.DeleteChildObject(unlockComponentGrid.gameObject, false);
		if (cloudAltarUnlockComponentGrid != null)
		{
			RenriVo.Base.RenriVoUtility.DeleteChildObject(cloudAltarUnlockComponentGrid.gameObject, true);
		}
		if (cloudAltarGo != null)
		{
			cloudAltarGo.SetActive(false);
		}
		if (selectedBuilding.bgType != BgType.TOWNHALL
			&& selectedBuilding.bgType != BgType.BARRACK
			&& selectedBuilding.bgType != BgType.CLOUDALTAR)
		{
			if (unlockableItems.activeSelf == true)
			{
				unlockableItems.SetActive(false);
			}
			if (cloudAltarUnlockableItems != null)
			{
				cloudAltarUnlockableItems.SetActive(false);
			}
			return;
		}

		// Passes the current level to the lookups below.
		int cmp = selectedBuilding.bgProductTable.level;
		if (selectedBuilding.bgType == BgType.TOWNHALL)
		{
			unlockableItems.SetActive(true);

			if (cloudAltarUnlockableItems != null)
			{
				cloudAltarUnlockableItems.SetActive(false);
			}
			List<BgProductTable> productTableList = Main.instance.myPlayerDataManager.playerData.bgData.GetNextLevelUnlockBgObjects(cmp);

			unlockLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_UnlockBuildingsDesc);

			// A null list returns without the grid layout or drag reset that a non-null list gets.
			if (productTableList != null)
			{
				for (int i = 0; i < productTableList.Count; ++i)
				{
					GameObject newUnlockComponentGo = Instantiate(unlockComponentPrefab) as GameObject;
					UnlockComponent uc = newUnlockComponentGo.GetComponent<UnlockComponent>();
					uc.transform.parent = unlockComponentGrid.transform;
					uc.transform.localScale = Vector3.one;
					uc.transform.localPosition = Vector3.zero;
					uc.Init();
					uc.SetUnlockItemImage(productTableList[i].thumbnailPrefab);

					// The count label is "x" plus the increased maximum count for that type.
					// Example: a count of 2 shows "x2".
					string countValue = string.Format("x{0}", Main.instance.myPlayerDataManager.playerData.bgData.GetIncreasedBgObjectMaxCount(productTableList[i].bgType));

					uc.SetUnlockItemCount(countValue);

					_unlockComponents.Add(uc);
				}

				unlockComponentGrid.repositionNow = true;
				// Resets the scroll panel that holds the grid so the list starts at its origin.
				unlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
			}
			else
			{
				return;
			}
		}
		else if (selectedBuilding.bgType == BgType.BARRACK)
		{
			unlockableItems.SetActive(true);

			if (cloudAltarUnlockableItems != null)
			{
				cloudAltarUnlockableItems.SetActive(false);
			}
			List<Player.Troop.TroopProductTable> troopTableList = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUnlockTroopList(cmp);

			unlockLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_UnlockTroopsDesc);

			if (troopTableList != null)
			{
				for (int i = 0; i < troopTableList.Count; ++i)
				{
					GameObject newUnlockComponentGo = Instantiate(unlockComponentPrefab) as GameObject;
					UnlockComponent uc = newUnlockComponentGo.GetComponent<UnlockComponent>();
					uc.transform.parent = unlockComponentGrid.transform;
					uc.transform.localScale = Vector3.one;
					uc.transform.localPosition = Vector3.zero;

					// The sprite name is built from the troop type's name in lower case. Example:
					// a type named KNIGHT gives "TroopCircleButton_knightSmall".
					string typeValue = troopTableList[i].troopResourceTable.troopType.ToString().ToLower();
					uc.Init();
					uc.SetUnlockItemImage(guiAtlas, string.Format("TroopCircleButton_{0}Small", typeValue));
					uc.SetUnlockItemCount(string.Empty);

					_unlockComponents.Add(uc);
				}

				unlockComponentGrid.repositionNow = true;
				unlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
			}
			else
			{
				return;
			}
		}
		else if (selectedBuilding.bgType == BgType.CLOUDALTAR)
		{
			unlockableItems.SetActive(false);

			if (cloudAltarUnlockableItems != null)
			{
				cloudAltarUnlockableItems.SetActive(true);
			}

			int currentLevel = selectedBuilding.bgProductTable.level;

			// 현재 레벨에 대한 테이블

			BgCloudAltarTable currentTable = null;
			BgCloudAltarTable nextTable = null;

			// The altar section needs tables for both the current level and the level after it. If
			// either is missing, the section stays hidden and no items are listed.
			if (BgTable.instance.bgCloudAltarTables.ContainsKey(currentLevel))
			{
				currentTable = BgTable.instance.bgCloudAltarTables[currentLevel];
			}

			if (BgTable.instance.bgCloudAltarTables.ContainsKey(currentLevel + 1))
			{
				nextTable = BgTable.instance.bgCloudAltarTables[currentLevel + 1];
			}	

			if (currentTable != null && nextTable != null)
			{
				if (cloudAltarGo != null)
				{
					cloudAltarGo.SetActive(true);
				}

				if (cloudAltarLabelList != null)
				{
					// Each label shows the current value plus the increase. Example: summon counts
					// 3 and 5 show "3 + 2". The cooltime uses whole-number division by 3600000, so
					// 7200000 and 3600000 show as 2 and 1. The code assumes at least three labels.
					cloudAltarLabelList[0].text = string.Format("{0} + {1}", currentTable.summonCount, nextTable.summonCount - currentTable.summonCount);
					cloudAltarLabelList[1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_ColudAltarTime), currentTable.summonCooltime / 3600000, nextTable.summonCooltime / 3600000);
					cloudAltarLabelList[2].text = string.Format("{0} + {1}", currentTable.requiredNectar, nextTable.requiredNectar - currentTable.requiredNectar);
				}

				if (nextTable != null)
				{
					// Lists the item tables of the next level, one grid item each.
					List<BgCloudAltarItemListTable> itemTableList = BgTable.instance.GetCloudAltarItemListTableList(currentLevel+1);

					int namenum = 1;
					foreach (BgCloudAltarItemListTable table in itemTableList)
					{
						GameObject newUnlockComponentGo = Instantiate(cloudAltarUnlockComponentPrefab) as GameObject;

						CloudAltarUnlockComponent uc = newUnlockComponentGo.GetComponent<CloudAltarUnlockComponent>();
						uc.Init(table.id);
						uc.transform.parent = cloudAltarUnlockComponentGrid.gameObject.transform;
						uc.transform.localScale = Vector3.one;
						uc.transform.localPosition = Vector3.zero;
						// Names the items 01, 02 and so on in table order. The two digits keep 10
						// after 09 when the names are compared as text.
						uc.name = namenum.ToString("00");
						++namenum;
					}
				}

				cloudAltarUnlockComponentGrid.repositionNow = true;
				cloudAltarUnlockComponentGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
			}
		}
	}

	/// <summary>
	/// Deletes the unlock grid's children but does not touch _unlockComponents.
	/// </summary>
	private void DestroyUnlockList()
	{
		RenriVo.Base.RenriVoUtility.DeleteChildObject(unlockComponentGrid.gameObject, false);
	}

	/// <summary>
	/// When showMissionShop is on, the price, discount and permission checks are all skipped and
	/// Upgrade(0, true) runs at once. Otherwise an expired discount reopens the window's data, and
	/// the upgrade-allowed result decides between sending the upgrade and showing what is missing.
	/// </summary>
	protected virtual void OnClickUpgradeButton()
	{
		if (Settings.instance.renriVoSettings.showMissionShop)
		{
			if ((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable != null)
			{
				// Resource buildings run their touch action before the upgrade starts.
				if (_currentBgObject is Player.Bg.BgResource)
				{
					_currentBgObject.compBgObject.RunTouchAction();
				}

				// When the trojan horse holds troops, they are moved to the army ship before the
				// upgrade.
				if (_currentBgObject is Player.Bg.BgTrojanHorse)
				{
					if (Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace != 0)
					{
						for (int i = 0; i < Main.instance.myPlayerDataManager.playerData.troopData.troopObjectsInTrojanHorse.Count(); ++i)
						{
							Main.instance.myPlayerDataManager.playerData.troopData.MoveAllTrojanHorseToArmyShip();
						}
					}
				}

				WindowManager.instance.PopWindow(null);
				Main.instance.buildController.QuitSelectMoveMode();
				NguiController.instance.bgMenuUi.CloseBgMenu(null);
				(_currentBgObject as Player.Bg.Interface.IBgUpgradable).Upgrade(0, true);
			}

			return;
		}

		// If the discount shown has run out, this shows a popup whose button calls Init again with
		// the same argument, which reprices the window without the discount. Nothing is upgraded
		// on this click.
		if (discountEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > discountEvent.endTime)
		{
			var initArg = new OneButtonPopup.InitArguments();
			initArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Title);
			initArg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Desc);
			initArg.resourceType = BasePopup.ResourceType.NONE;
			initArg.buttonClickHandler = Init;
			initArg.buttonArg = _initArg;
			initArg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			PopupManager.instance.Enqueue<OneButtonPopup>(initArg);

			return;
		}

		if ((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable != null)
		{
			// Checks again with the real isUpgradeOnly. The four prices below are the raw
			// next-level prices, before any discount.
			_upgradeAllowedResult = _currentBgObject.bgData.IsUpgradeAllowed(_currentBgObject, _initArg.isUpgradeOnly);
			int requiredGold = (_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable.priceGold;
			int requiredNectar = (_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable.priceNectar;
			int requiredGem = (_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable.priceGem;
			int requiredStar = (_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable.priceStar;

			switch (_upgradeAllowedResult)
			{
				case Player.Bg.Interface.UpgradeResultType.SUCCESS:
					if (_currentBgObject is Player.Bg.BgResource)
					{
						_currentBgObject.compBgObject.RunTouchAction();
					}

					if (_currentBgObject is Player.Bg.BgTrojanHorse)
					{
						if (Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace != 0)
						{
							for (int i = 0; i < Main.instance.myPlayerDataManager.playerData.troopData.troopObjectsInTrojanHorse.Count(); ++i)
							{
								Main.instance.myPlayerDataManager.playerData.troopData.MoveAllTrojanHorseToArmyShip();
							}
						}
					}

					var playerData = Main.instance.myPlayerDataManager.playerData;
					// In BUILD mode, each cash-bundle offer that is running now is tested against
					// the player. Level, gems, trophies and town hall level must all fall in its
					// inclusive ranges, and the highest hero grade must be below maxHeroGrade. The
					// offer popup is then set if the offer lists ALL or this building's type.
					// Example: with a level range of 5 to 10, level 10 passes and level 11 is
					// skipped.
					if (Main.instance.gameMode == Main.GameModeType.BUILD)
					{
						foreach (var item in EventManager.instance.specialOffer)
						{
							if (item.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH && item.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
								&& item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
							{
								if (item.Value.placement.minLevel > playerData.basicData.level || item.Value.placement.maxLevel < playerData.basicData.level)
								{
									continue;
								}
								if (item.Value.placement.minGem > playerData.basicData.gem || item.Value.placement.maxGem < playerData.basicData.gem)
								{
									continue;
								}
								if (item.Value.placement.minTrophy > playerData.basicData.trophy || item.Value.placement.maxTrophy < playerData.basicData.trophy)
								{
									continue;
								}
								if (item.Value.placement.minTownhall > playerData.bgData.GetTownHallLevel() || item.Value.placement.maxTownhall < playerData.bgData.GetTownHallLevel())
								{
									continue;
								}
								if (item.Value.placement.maxHeroGrade <= playerData.heroData.GetMaxGradeInHeroObjects())
								{
									continue;
								}
								if (item.Value.placement.startUpgrade.Contains(BgType.ALL) || item.Value.placement.startUpgrade.Contains(_currentBgObject.bgType))
								{
									EventManager.instance.SetSpecialOfferPopup(item.Value as SpecialOfferBundleCash);
								}
							}
						}
					}

					// The window closes before the request goes out, so any popup that follows
					// does not depend on this window.
					WindowManager.instance.PopWindow(null);
					Main.instance.currentController.QuitSelectMoveMode();

					if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						// Guild upgrades go to the server. ResponseGuildBuildingUpgrade applies
						// the result, using the guild controller's town type and the upgrade mode.
						NetworkManager.instance.RequestGuildBuildingUpgrade(_currentBgObject.id, ResponseGuildBuildingUpgrade,
							Main.instance.guildController.townType, _initArg.isUpgradeOnly);

						if (Main.instance.gameMode == Main.GameModeType.GUILD)
						{
							FiveRocksManager.instance.TrackUseStarInGuildTown((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
						}
						else if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
						{
							Player.Guild.GuildTownType type = Main.instance.guildController.townType;

							switch (type)
							{
								case Player.Guild.GuildTownType.FORT_A:
									FiveRocksManager.instance.TrackUseStarInGuildFortA((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
									break;

								case Player.Guild.GuildTownType.FORT_B:
									FiveRocksManager.instance.TrackUseStarInGuildFortB((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
									break;

								case Player.Guild.GuildTownType.FORT_C:
									FiveRocksManager.instance.TrackUseStarInGuildFortC((_currentBgObject as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable);
									break;
							}
						}
					}
					else
					{
						// Log
						var appliedIds = new List<string>();
						for (int i = 0; i < _eventList.Count; ++i)
						{
							appliedIds.Add(_eventList[i].eventId);
						}

						if (_initArg.isUpgradeOnly == true)
						{
							// In the other modes this branch only sends an action log. A plain
							// upgrade's log carries the discount event id when there is one.
							NetworkManager.instance.RequestBuildingActionLog((_currentBgObject as BgObject), ActionLogType.BUILDING_UPGRADE, discountEvent != null ? discountEvent.id : null);
						}
						else
						{
							int upgradeAndFinishCost = _currentBgObject.bgData.GetUpgradeAndFinishCost(_currentBgObject);
							// An upgrade-and-finish log carries the ids collected in _eventList,
							// or null when there are none.
							NetworkManager.instance.RequestBuildingActionLog((_currentBgObject as BgObject), ActionLogType.BUILDING_UPGRADE_AND_FINISH, null, appliedIds.Count > 0 ? appliedIds : null);
							FiveRocksManager.instance.TrackBulidingUpgradeAndFinish(upgradeAndFinishCost);
						}
					}
					break;
					
				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL:
					string localText = string.Empty;
					if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						localText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedGuildTownHallLevel);
					}
					else
					{
						localText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_LowTHWLV);
					}
					// The message gets the town hall level that the next upgrade table requires.
					NguiController.instance.SystemMessage(System.String.Format(localText, _currentBgObject.bgData.GetNextUpgradeBgProductTable(_currentBgObject.bgProductTable).townhallLevel));
					break;

				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_BUILDERS:
					// The builder popup gets this handler as its callback, so the same click can
					// run again.
					PopupHelper.instance.NeedBuilderPopup(OnClickUpgradeButton);

					break;

				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_RESOURCE:
					// For upgrade and finish, gold or nectar needs above storage capacity each
					// give a message; otherwise the gem popup shows. For a plain upgrade the first
					// non-zero price decides the check, in the order gem, gold, nectar, star.
					if (_initArg.isUpgradeOnly == false)
					{
						if (requiredGold > _currentBgObject.bgData.totalGoldCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold));
							break;
						}

						if (requiredNectar > _currentBgObject.bgData.totalNectarCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar));
							break;
						}

						PopupHelper.instance.NeedGemPopup();
					}
					else if (requiredGem > 0)
					{
						if (Main.instance.gameMode == Main.GameModeType.BUILD)
						{
							// The gem popup shows only when the discounted price is more than the
							// player's gems. In guild modes the guild's gems are checked and a
							// message is shown instead.
							if (_upgradePrice > Main.instance.myPlayerDataManager.playerData.basicData.gem)
							{
								PopupHelper.instance.NeedGemPopup();
							}
						}
						else if (Main.instance.gameMode == Main.GameModeType.GUILD
								|| Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
						{
							if (_upgradePrice > Main.instance.guildDataManager.myGuildData.guildGem)
							{
								NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem));
							}
						}
					}
					else if (requiredGold > 0)
					{
						// A price above total gold capacity can never be stored, so a message
						// shows. Otherwise the popup offers the shortfall. Example: price 1200
						// with 1000 gold offers 200.
						if (_upgradePrice > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold));
							break;
						}

						PopupHelper.instance.NeedResourcePopup(_upgradePrice - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickUpgradeButton);
					}
					else if (requiredNectar > 0)
					{
						if (_upgradePrice > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar));
							break;
						}

						PopupHelper.instance.NeedResourcePopup(_upgradePrice - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickUpgradeButton);
					}
					else if (requiredStar > 0)
					{
						// A star shortfall shows a popup only when the price is more than the
						// guild's stars.
						if (_upgradePrice > Main.instance.guildDataManager.myGuildData.guildStar)
						{
							PopupHelper.instance.NeedResourcePopup(_upgradePrice - Main.instance.guildDataManager.myGuildData.guildStar, NguiController.CostType.STAR, OnClickUpgradeButton);
						}
					}

					break;

				case Player.Bg.Interface.UpgradeResultType.FAILED:
					break;
			}
		}
	}

	/// <summary>
	/// Handles the guild upgrade reply. A server error shows its message, and null data does
	/// nothing. The building is found by bg_uid in the player's building data. is_instant set to
	/// true finishes the upgrade at once. Otherwise upgrade_start_time starts a timed upgrade. With
	/// neither key, nothing changes. _initArg is read when the reply arrives, not when the request
	/// was sent.
	/// </summary>
	private void ResponseGuildBuildingUpgrade(ServerErrorType errorType, Dictionary<string, object> data)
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

		if (data.ContainsKey("bg_uid"))
		{
			string bgUid = data.GetString("bg_uid");
			BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);

			if (bgObject != null)
			{
				bool isInstant = false;
				if (data.ContainsKey("is_instant"))
				{
					isInstant = data.GetBool("is_instant");
				}

				if (isInstant == true)
				{
					// Gems are deducted locally before the upgrade is applied. If UseGem returns
					// false, the building is left unchanged. Upgrade's last argument keeps it from
					// taking the gems a second time.
					if (Main.instance.myPlayerDataManager.playerData.UseGem(bgObject.bgData.GetUpgradeAndFinishCost(bgObject)) == true)
					{
						(bgObject as Player.Bg.Interface.IBgUpgradable).Upgrade(0, _initArg.isUpgradeOnly, true);
						(bgObject as Player.Bg.Interface.IBgUpgradable).FinishUpgradeNow(_initArg.isUpgradeOnly);
					}
				}
				else if (data.ContainsKey("upgrade_start_time"))
				{
					long upgradeStartTime = data.GetLong("upgrade_start_time");
					(bgObject as Player.Bg.Interface.IBgUpgradable).Upgrade(upgradeStartTime, _initArg.isUpgradeOnly);
				}
			}
		}
	}

	/// <summary>
	/// Closes the window through the window manager.
	/// </summary>
	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	/// <summary>
	/// Holds the discount entries collected by the last Init. On the instant path they are sorted
	/// by rate from low to high. Their ids go into the upgrade-and-finish action log.
	/// </summary>
	protected List<EventManager.appliedEventInfo> _eventList = new List<EventManager.appliedEventInfo>();
}
