/*
 * Shows the detail panel for a selected building. SetBgInfoWindow sets the title, the defense
 * panel and the common description, and calls SetInfoGrid. SetInfoGrid rebuilds the thumbnail and
 * turns each stat row on or off from the building type's info table, scaling bars against the
 * highest-level product table. OnEnable takes the selected building from the visit or build
 * controller and clears the polling state. SetInfoGrid then replaces that building and turns
 * polling on when a production-rate row is shown, after which Update re-reads the stored gold,
 * nectar or aether about once a second. Guild buff rows are filled by SetupGuildBuffInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using Player.Hero;
using Player.Bg;

public class BgInfoWindow : BaseWindow
{
    /// <summary>
    /// This is the building whose stored resource Update polls; it is set in OnEnable and replaced
    /// at the end of SetInfoGrid.
    /// </summary>
    private BgObject _currentBgObject = null;
	private Player.Bg.BgInfoTable _bgInfoTable;
    /// <summary>
    /// Starts as an empty dictionary and is replaced by BgTable's info table dictionary on each
    /// SetInfoGrid call.
    /// </summary>
    private Dictionary<BgType, Player.Bg.BgInfoTable> _infoTables = new Dictionary<BgType,BgInfoTable>();

	public GameObject bgDefenseDescGo = null;
	public GameObject bgThumbnailParent = null;
	public UILabel bgCommonDesc = null;

	public UILabel damageType = null;
	public UILabel favoriteTarget = null;
	public UILabel range = null;
	public UILabel targets = null;

	public GameObject cloudAltarGo = null;
    public UILabel[] cloudAltarLabelList = null;

    public GameObject hellgateGo = null;
    public UILabel[] hellgateLabelList = null;

    public GameObject campfireCapacityGo = null;
	public UILabel campfireCapacityLabel = null;

	public UIGrid grid = null;
	public GameObject damagePerSecondGo = null;
	public GameObject damage = null;
	public GameObject hitpointsGo = null;
	public GameObject goldProductionRateGo = null;
	public GameObject nectarProductionRateGo = null;
	public GameObject goldCapacityGo = null;
	public GameObject nectarCapacityGo = null;
	public GameObject starCapacityGo = null;
	public GameObject troopCapacityGo = null;
	public GameObject trojanRebuildGo = null;
	public GameObject slowLateGo = null;
	public GameObject gemProduceGo = null;
	public GameObject damageBuffRateGo = null;
	public GameObject hpBuffRateGo = null;
	public GameObject attackSpeedBuffRateGo = null;
	public GameObject moveBuffRateGo = null;
    public GameObject aetherCapacityGo = null;
    public GameObject aetherProductionRateGo = null;

	public UILabel gemProduceLabel = null;
	public UILabel windowTitle = null;
	public UILabel rebuildTime = null;

	/// <summary>
	/// Bar maxima are taken from the highest-level product table. _maxProductionRate switches to
	/// the per-hour figure when the aether production row is shown.
	/// </summary>
	private int _maxHp = 0;
	private int _maxDps = 0;
	private int _maxProductionRate = 0;

    /// <summary>
    /// Seconds accumulated since the last poll in Update.
    /// </summary>
    private float _lastUpdatedTime = 0;
    /// <summary>
    /// Turned on only by SetInfoGrid when a gold, nectar or aether production-rate row is shown,
    /// and turned off again in OnEnable.
    /// </summary>
    private bool _isUpdate = false;

    /// <summary>
    /// Hold the last amount read and the last amount drawn; a capacity bar is redrawn only when
    /// these differ.
    /// </summary>
    private int _currentProduction = 0;
    private int _oldProduction = 0;

	public override void Init(object windowInitArg)
    {
		base.Init(windowInitArg);
	}

    public override void Close()
    {
		base.Close();
	}

    protected override void OnEnable()
    {
        base.OnEnable();

        // In visit mode the selection comes from the visit controller, otherwise from the build
        // controller.
        if (Main.instance.gameMode == Main.GameModeType.VISIT) this._currentBgObject = Main.instance.visitController.selectedMoveBgObject;
        else this._currentBgObject = Main.instance.buildController.selectedMoveBgObject;

        this._lastUpdatedTime = 0;
        this._currentProduction = 0;
        this._oldProduction = 0;
        // Because this clears polling, SetBgInfoWindow has to run after the window is enabled; a
        // call made while disabled would lose its polling flag on the next enable.
        this._isUpdate = false;
    }

    private void Update()
    {
        if (this._isUpdate)
        {
            this._lastUpdatedTime += Time.deltaTime;

            // The timer is set back to zero rather than reduced by one second, so any overshoot is
            // dropped. With 0.3-second frames it reads 0.3, 0.6, 0.9, 1.2, polls on the fourth
            // frame and restarts from 0.
            if (this._lastUpdatedTime >= 1.0f)
            {
                // The checks run in the order gold mine, farm, aether spring; any other building
                // type is not refreshed here even while polling is on.
                this._lastUpdatedTime = 0;

                // Gold Mine.
                if (this._currentBgObject is BgGoldMine)
                {
                    // _oldProduction starts at 0 after OnEnable, so the first poll that reads a
                    // non-zero amount redraws once, even if SetInfoGrid already drew the same
                    // value.
                    this._currentProduction = ((BgGoldMine)this._currentBgObject).gold;
                    if (this._currentProduction != this._oldProduction)
                    {
                        this.goldCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                            (
                                                                                this._currentProduction, 
                                                                                this._currentBgObject.bgProductTable.capacity
                                                                            );
                        this._oldProduction = this._currentProduction;
                    }
                }
                //farm
                else if (this._currentBgObject is BgFarm)
                {
                    this._currentProduction = ((BgFarm)this._currentBgObject).nectar;
                    if (this._currentProduction != this._oldProduction)
                    {
                        this.nectarCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                            (
                                                                                this._currentProduction, 
                                                                                this._currentBgObject.bgProductTable.capacity
                                                                            );
                        this._oldProduction = this._currentProduction;
                    }
                }
                // AetherSpring
                else if (this._currentBgObject is BgAetherSpring)
                {
                    this._currentProduction = ((BgAetherSpring)this._currentBgObject).aether;
                    if (this._currentProduction != this._oldProduction)
                    {
                        this.aetherCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                            (
                                                                                this._currentProduction, 
                                                                                this._currentBgObject.bgProductTable.capacity
                                                                            );
                        this._oldProduction = this._currentProduction;
                    }
                }
            }
        }
    }

    public void SetBgInfoWindow(BgObject selectedBuilding)
    {
        // A level of zero or below shows the level-1 stats and titles the window as level 1.
        if (selectedBuilding.bgProductTable.level <= 0)
        {
            this.SetInfoGrid(selectedBuilding, false);
            this.windowTitle.text = string.Format
                                        (
                                            LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel),
                                            selectedBuilding.bgProductTable.name,
                                            1
                                        );
        }
        else
        {
            this.SetInfoGrid(selectedBuilding, true);
            // With no next upgrade table the building is at its top level, so the title drops the
            // level number.
            if (Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
            {
                this.windowTitle.text = string.Format
                                            (
                                                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel),
                                                selectedBuilding.bgProductTable.name,
                                                selectedBuilding.bgProductTable.level
                                            );
            }
            else
            {
                this.windowTitle.text = selectedBuilding.bgProductTable.name;
            }
        }

        // Only defense buildings show the range, damage type, targets and favourite target panel.
        if (selectedBuilding.bgTargetCategory == BgTargetCategoryType.DEFENSE)
        {
            this.bgDefenseDescGo.SetActive(true);
            this.SetBgDefenseDesc(selectedBuilding);
        }
        else
        {
            this.bgDefenseDescGo.SetActive(false);
        }

        this.bgCommonDesc.text = selectedBuilding.bgProductTable.desc;
    }

    private void SetInfoGrid(BgObject selectedBuilding, bool isNotZeroLevel = true)
    {
        BgProductTable currentBgProductTable;

		// Falls back to the first product table of this type at exactly level 1; ElementAt(0)
		// throws if none exists.
		if(isNotZeroLevel) currentBgProductTable = selectedBuilding.bgProductTable;
		else currentBgProductTable = Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType].Where((productTable) => productTable.level == 1).ElementAt(0);

		// Clearing old children keeps one thumbnail under the parent across calls; the new
		// instance is placed at the parent's origin at unit scale.
		RenriVoUtility.DeleteChildObject(this.bgThumbnailParent, true);
        GameObject bgThumbnailGo = Instantiate(currentBgProductTable.thumbnailPrefab) as GameObject;
        bgThumbnailGo.transform.parent = this.bgThumbnailParent.transform;
        bgThumbnailGo.transform.localPosition = Vector3.zero;
        bgThumbnailGo.transform.localScale = Vector3.one;

        this._infoTables = BgTable.instance.bgInfoTables;
		this._bgInfoTable = this._infoTables[selectedBuilding.bgType];
		// The list is copied and then sorted by ascending level, so the last element is the
		// highest level; for example, levels 2, 3, 1 become 1, 2, 3. At least one product table is
		// required, since an empty list would be indexed at -1.
		List<BgProductTable> sortedTable = new List<BgProductTable>(BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);
        sortedTable.Sort
        (
            delegate(BgProductTable cmp1, BgProductTable cmp2)
            {
                return cmp1.level.CompareTo(cmp2.level);
            }
        );
        // Top-level damage per second is the attack damage divided by the attack interval, rounded
        // to an int; damage 50 with interval 2 gives 25.
        this._maxDps = Mathf.RoundToInt(sortedTable[sortedTable.Count - 1].attackDamage / sortedTable[sortedTable.Count - 1].attackInterval);
        this._maxHp = sortedTable[sortedTable.Count - 1].hp;
        this._maxProductionRate = sortedTable[sortedTable.Count - 1].produce;

        // Each stat row below follows one pattern: its visibility follows the info table flag, and
        // it is filled only when shown.
        this.hitpointsGo.SetActive(this._bgInfoTable.showHitpoints);
        if (this._bgInfoTable.showHitpoints)
        {
            // Trojanhorse's hp is variable by trojanhorse's level.
            if (currentBgProductTable.bgType == BgType.TROJANHORSE)
            {
                // The trojan horse bar uses the troop table for the selected trojan horse's level,
                // with level raised to at least 1 because troop tables start at level 1.
                int trojanhorseLevel = currentBgProductTable.level;
                if (trojanhorseLevel < 1) trojanhorseLevel = 1;

                Player.Troop.TroopProductTable troopProductTable = Player.Troop.TroopTable.instance.GetTroopProductTable(Player.Troop.TroopType.TROJANHORSE, trojanhorseLevel);
                // The bar maximum is the trojan horse troop hp at the troop table's highest level,
                // not a value from the building product tables.
                Player.Troop.TroopProductTable maxTroopProductTable = Player.Troop.TroopTable.instance.GetTroopProductTable(Player.Troop.TroopType.TROJANHORSE, Player.Troop.TroopTable.instance.GetMaxLevel(Player.Troop.TroopType.TROJANHORSE));

                this.hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                (
                                                                    troopProductTable.hp,
                                                                    maxTroopProductTable.hp
                                                                );
            }
            else
            {
                this.hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                (
                                                                    currentBgProductTable.hp,
                                                                    this._maxHp
                                                                );
            }
        }

        this.damagePerSecondGo.SetActive(this._bgInfoTable.showDamagePerSecond);
        if (this._bgInfoTable.showDamagePerSecond)
        {
            // Current damage per second uses the same formula as _maxDps, so a building at its top
            // level fills the bar.
            this.damagePerSecondGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                (
                                                                    Mathf.RoundToInt(currentBgProductTable.attackDamage / currentBgProductTable.attackInterval),
                                                                    this._maxDps
                                                                );
        }

        this.damage.SetActive(this._bgInfoTable.showDamage);
        if (this._bgInfoTable.showDamage)
        {
            this.damage.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                        (
                                                            currentBgProductTable.attackDamage,
                                                            sortedTable[sortedTable.Count - 1].attackDamage
                                                        );
        }

        this.goldCapacityGo.SetActive(this._bgInfoTable.showGoldCapacity);
        if (this._bgInfoTable.showGoldCapacity)
        {
            // The cast requires every building whose info table enables a capacity row to
            // implement IBgResource, otherwise it throws. Each shown capacity row overwrites
            // _currentProduction, so the last one shown sets the starting value.
            this._currentProduction = ((Player.Bg.Interface.IBgResource)selectedBuilding).gold;
            this.goldCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                (
                                                                    this._currentProduction,
                                                                    currentBgProductTable.capacity
                                                                );
        }

        this.nectarCapacityGo.SetActive(this._bgInfoTable.showNectarCapacity);
        if (this._bgInfoTable.showNectarCapacity)
        {
            this._currentProduction = ((Player.Bg.Interface.IBgResource)selectedBuilding).nectar;
            this.nectarCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                (
                                                                    this._currentProduction,
                                                                    currentBgProductTable.capacity
                                                                );
        }

        this.aetherCapacityGo.SetActive(this._bgInfoTable.showAetherCapacity);
        if (this._bgInfoTable.showAetherCapacity)
        {
            this._currentProduction = ((Player.Bg.Interface.IBgResource)selectedBuilding).aether;
            this.aetherCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                (
                                                                    this._currentProduction,
                                                                    currentBgProductTable.capacity
                                                                );
        }

        this.starCapacityGo.SetActive(this._bgInfoTable.showStarCapacity);
        if (this._bgInfoTable.showStarCapacity)
        {
            this._currentProduction = ((Player.Bg.Interface.IBgResource)selectedBuilding).star;
            this.starCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
                                                                (
                                                                    this._currentProduction,
                                                                    currentBgProductTable.capacity
                                                                );
        }

        this.goldProductionRateGo.SetActive(this._bgInfoTable.showGoldProductionRate);
        if (this._bgInfoTable.showGoldProductionRate)
        {
            this.goldProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                    (
                                                                        currentBgProductTable.produce,
                                                                        this._maxProductionRate
                                                                    );
            // Turning polling on here lets Update keep the stored-amount bar current while the
            // window stays open.
            this._isUpdate = true;
        }

        this.nectarProductionRateGo.SetActive(this._bgInfoTable.showNectarProductionRate);
        if (this._bgInfoTable.showNectarProductionRate)
        {
            this.nectarProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                    (
                                                                        currentBgProductTable.produce,
                                                                        this._maxProductionRate
                                                                    );
            this._isUpdate = true;
        }

        this.aetherProductionRateGo.SetActive(this._bgInfoTable.showAetherProductionRate);
        if (this._bgInfoTable.showAetherProductionRate)
        {
            // The aether row is measured per hour, so the maximum is replaced with the top level's
            // produceHour. This runs after the gold and nectar rows, which have already used the
            // produce-based maximum.
            this._maxProductionRate = sortedTable[sortedTable.Count - 1].produceHour;
            this.aetherProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                                    (
                                                                        currentBgProductTable.produceHour,
                                                                        this._maxProductionRate
                                                                    );
            this._isUpdate = true;
        }

        this.troopCapacityGo.SetActive(this._bgInfoTable.showTroopCapacity);
        // The rebuild row is only for trojan horses, and it is shown only when the horse is
        // repaired and the troop capacity flag is on.
        if (selectedBuilding is BgTrojanHorse)
        {
            if (((Player.Bg.Interface.IBgRepairable)selectedBuilding).isRepaired)
            {
                this.trojanRebuildGo.SetActive(this._bgInfoTable.showTroopCapacity);
                if (this._bgInfoTable.showTroopCapacity)
                {
                    // The level is raised to at least 1 to match the troop tables; if no troop
                    // table is found, the rebuild time text keeps its previous value.
                    Player.Troop.TroopProductTable troopProductTable = Player.Troop.TroopTable.instance.GetTroopProductTable(Player.Troop.TroopType.TROJANHORSE, Mathf.Max(1, currentBgProductTable.level));

                    if (troopProductTable != null)
                    {
                        // The troop's train time is turned into a remaining-time string by the
                        // server timestamp helper.
                        this.rebuildTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(troopProductTable.trainTime);
                    }
                }
            }
        }
        else
        {
            this.trojanRebuildGo.SetActive(false);
        }

        if (selectedBuilding.bgType == BgType.CLOUDALTAR)
        {
            // Cloud altar data is looked up by the building's own level, with no level-1 fallback;
            // when there is no entry, the altar panel is left untouched.
            int level = selectedBuilding.bgProductTable.level;
            BgCloudAltarTable bgCloudAltarTable = null;

            if (BgTable.instance.bgCloudAltarTables.ContainsKey(level)) bgCloudAltarTable = BgTable.instance.bgCloudAltarTables[level];

            if (bgCloudAltarTable != null)
            {
                this.cloudAltarGo.SetActive(true);
                this.cloudAltarLabelList[0].text = string.Format("{0}", bgCloudAltarTable.summonCount);
                // The cooldown is divided by 3,600,000, the number of milliseconds in an hour,
                // before it fills the time format string.
                this.cloudAltarLabelList[1].text = string.Format
                                                        (
                                                            LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CloudAltarInfoWindow_Time),
                                                            bgCloudAltarTable.summonCooltime / 3600000
                                                        );
                this.cloudAltarLabelList[2].text = string.Format("{0}", bgCloudAltarTable.requiredNectar);
            }
        }
        else
        {
            this.cloudAltarGo.SetActive(false);
        }

        if (selectedBuilding.bgType == BgType.HELLGATE)
        {
            this.hellgateGo.SetActive(true);
            // Capacity fills the key count string, and produce divided by 60 fills the time
            // string; for example, produce 90 shows 1.5.
            this.hellgateLabelList[0].text = string.Format
                                                (
                                                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BgInfoWindow_KeyCount),
                                                    selectedBuilding.bgProductTable.capacity
                                                );
            this.hellgateLabelList[1].text = string.Format
                                                (
                                                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CloudAltarInfoWindow_Time),
                                                    selectedBuilding.bgProductTable.produce / 60.0f
                                                );
        }
        else
        {
            this.hellgateGo.SetActive(false);
        }

		// The campfire label is hidden first. It is shown again only for a campfire with the troop
		// capacity flag on, and then it takes the place of the troop capacity bar.
		this.campfireCapacityGo.SetActive(false);
		if(this._bgInfoTable.showTroopCapacity)
		{
			if(selectedBuilding.bgType == BgType.CAMPFIRE && campfireCapacityGo != null)
			{
				this.troopCapacityGo.SetActive(false);
				this.campfireCapacityGo.SetActive(true);
				campfireCapacityLabel.text = selectedBuilding.bgProductTable.capacity.ToString();
			}
			else
			{
				// Any other building with the flag shows the player's trojan horse housing space
				// against this table's capacity.
				this.troopCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent
				(
					Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace,
					currentBgProductTable.capacity
				);
			}
		}

        this.slowLateGo.SetActive(this._bgInfoTable.showSlowRate);
        if (this._bgInfoTable.showSlowRate)
        {
            // The slow rate bar shows pathPenalty against the top level's pathPenalty.
            this.slowLateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
                                                            (
                                                                currentBgProductTable.pathPenalty,
                                                                sortedTable[sortedTable.Count - 1].pathPenalty
                                                            );
        }

        // The gem row appears only for god statues and shows the low and high gem amounts from the
        // config table.
        this.gemProduceGo.SetActive(selectedBuilding is Player.Bg.BgGodStatue);
		if(gemProduceGo.activeSelf)
		{
			gemProduceLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BgInfo_GodStatueGem), ConfigDataTable.instance.godStatueGemLow, ConfigDataTable.instance.godStatueGemHigh);
		}

		// All four buff rows are hidden first so that none stay visible from a previous building;
		// SetupGuildBuffInfo turns on only those that apply.
		if(damageBuffRateGo != null) damageBuffRateGo.SetActive(false);
		if(attackSpeedBuffRateGo != null) attackSpeedBuffRateGo.SetActive(false);
		if(moveBuffRateGo != null) moveBuffRateGo.SetActive(false);
		if(hpBuffRateGo != null) hpBuffRateGo.SetActive(false);

		if(currentBgProductTable.guildBufftable != null)
        {
			SetupGuildBuffInfo(currentBgProductTable.guildBufftable);
		}
        // This replaces the building chosen in OnEnable, so Update polls the building that was
        // just shown.
        _currentBgObject = selectedBuilding;

		// Rows were toggled above, so the grid is asked to lay itself out again.
		grid.repositionNow = true;
	}

	private void SetupGuildBuffInfo(Player.Guild.GuildBuffTable currentLevelGuildBuffTable)
	{
		if(currentLevelGuildBuffTable != null)
		{
			// Every buff table for the same troop type is read, so each bar can be scaled against
			// the largest value among them.
			List<Player.Guild.GuildBuffTable> guildBuffTableList = Player.Guild.GuildTable.instance.GetBuffTablesFromTroopType(currentLevelGuildBuffTable.troopType);

			// A buff row is shown only when the info table enables it and the current value is
			// positive. For example, damage values of 5, 10 and 15 across the tables with a
			// current 10 give a bar of 10 out of 15.
			if(this._bgInfoTable.showDamageIncreaseRate && currentLevelGuildBuffTable.damage > 0)
			{
				damageBuffRateGo.SetActive(true);
				
				int maxDamageValue = 0;
				// The scan starts from 0, so the maximum is never below 0 even if every table
				// holds a negative value.
				foreach(Player.Guild.GuildBuffTable buffTable in guildBuffTableList)
				{
					if(buffTable.damage > maxDamageValue) maxDamageValue = buffTable.damage;
				}
				
				damageBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
				(
					currentLevelGuildBuffTable.damage,
					maxDamageValue
				);
			}
			else
			{
				damageBuffRateGo.SetActive(false);
			}

			if(this._bgInfoTable.showAttackSpeedIncreaseRate && currentLevelGuildBuffTable.attackSpeed > 0)
			{
				attackSpeedBuffRateGo.SetActive(true);

				int maxAttackSpeedValue = 0;
				foreach(Player.Guild.GuildBuffTable buffTable in guildBuffTableList)
				{
					if(buffTable.attackSpeed > maxAttackSpeedValue) maxAttackSpeedValue = buffTable.attackSpeed;
				}

				attackSpeedBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
				(
					currentLevelGuildBuffTable.attackSpeed,
					maxAttackSpeedValue
				);
			}
			else
			{
				attackSpeedBuffRateGo.SetActive(false);
			}

			if(this._bgInfoTable.showHPIncreaseRate && currentLevelGuildBuffTable.hp > 0)
			{
				hpBuffRateGo.SetActive(true);

				int maxHpValue = 0;
				foreach(Player.Guild.GuildBuffTable buffTable in guildBuffTableList)
				{
					if(buffTable.hp > maxHpValue) maxHpValue = buffTable.hp;
				}

				hpBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
				(
					currentLevelGuildBuffTable.hp,
					maxHpValue
				);
			}
			else
			{
				hpBuffRateGo.SetActive(false);
			}

			if(this._bgInfoTable.showMoveIncreaseRate && currentLevelGuildBuffTable.move > 0)
			{
				moveBuffRateGo.SetActive(true);
				
				int maxMoveValue = 0;
				foreach(Player.Guild.GuildBuffTable buffTable in guildBuffTableList)
				{
					if(buffTable.move > maxMoveValue) maxMoveValue = buffTable.move;
				}

				moveBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent
				(
					currentLevelGuildBuffTable.move,
					maxMoveValue
				);
			}
			else
			{
				moveBuffRateGo.SetActive(false);
			}
		}
	}

    private void SetBgDefenseDesc(BgObject selectedBuilding)
    {
        BgProductTable defenseTable;
        // A level below 1 shows the level-1 defense stats, matching the fallback in SetInfoGrid.
        if (selectedBuilding.bgProductTable.level < 1)
        {
            defenseTable = Player.Bg.BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType].Where((productTable) => productTable.level == 1).ElementAt(0);
		}
        else
        {
            defenseTable = selectedBuilding.bgProductTable;
        }

        this.range.text = defenseTable.attackRange.ToString();
        // Only a splash range of exactly 0 counts as single-target; any other value shows splash.
        this.damageType.text = defenseTable.splashRange == 0.0f ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash);
        // Air and ground together give Both, air alone gives Air, and anything else, including
        // neither, shows Ground.
        this.targets.text = defenseTable.isAttackAir ? (defenseTable.isAttackGround ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeBoth) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAir)) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeGround);
        // The favourite target always shows the Any text, whatever the table holds.
        this.favoriteTarget.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAny);
    }

    private void OnClickCloseButton()
    {
		WindowManager.instance.PopWindow(null);
    }
}
