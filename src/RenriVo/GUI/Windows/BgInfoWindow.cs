/*
 * Fills an information window for one selected building and keeps its stored-resource readout
 * current. OnEnable takes the selected building from the visit or build controller, depending on
 * game mode, and resets the refresh state. SetBgInfoWindow then sets the title and the defense and
 * common descriptions, and calls SetInfoGrid to build the stat rows. SetInfoGrid shows or hides
 * each row from flags in the building type's info table and compares current-level values against
 * the highest level's values. When a production-rate row is shown, it switches on polling, and
 * Update then redraws the capacity row of a gold mine, farm or aether spring once per second when
 * the stored amount changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BuildingMenu;
using LocalizationSystem;
using Player.Bg;
using Player.Guild;
using Player.Troop;
using Player.Vip;
using Player.Bg.Interface;

namespace RenriVo.GUI.Windows {
    public class BgInfoWindow : BaseWindow {

        /// <summary>
        /// Starts as an empty dictionary and is replaced by the shared BgTable info tables on every
        /// SetInfoGrid call.
        /// </summary>
        private IDictionary<BgType, BgInfoTable> _infoTables = new Dictionary<BgType, BgInfoTable>();
        /// <summary>
        /// Building whose stored amount Update polls; it is set in OnEnable and again at the end of
        /// SetInfoGrid.
        /// </summary>
        private BgObject _currentBgObject;
        private BgInfoTable _bgInfoTable;

        /// <summary>
        /// Seconds that must accumulate in _lastUpdatedTime before Update re-reads the stored
        /// amount.
        /// </summary>
        private const float UPDATE_TICK = 1f;
        public GameObject bgDefenseDescGo;
        public GameObject bgThumbnailParent;
        public UILabel bgCommonDesc;
        public UILabel damageType;
        public UILabel favoriteTarget;
        public UILabel range;
        public UILabel targets;
            
        public GameObject cloudAltarGo;
        /// <summary>
        /// Needs at least three labels: index 0 gets the summon count, 1 the formatted cooldown and
        /// 2 the required nectar.
        /// </summary>
        public UILabel[] cloudAltarLabelList;

        public GameObject hellgateGo;
        /// <summary>
        /// Needs at least two labels: index 0 gets the key count and 1 the formatted time.
        /// </summary>
        public UILabel[] hellgateLabelList;

        public GameObject heroAltarGo;
        public UILabel heroAltarRechargeTimeLabel;
        public UILabel heroAltarVipBenefitLabel;

        public GameObject campfireCapacityGo;
        public UILabel campfireCapacityLabel;

        public GameObject heroShipGo;
        public UILabel heroShipQuestCountLabel;

        public UIGrid grid;
        public GameObject damagePerSecondGo;
        public GameObject damage;
        public GameObject hitpointsGo;
        public GameObject goldProductionRateGo;
        public GameObject nectarProductionRateGo;
        public GameObject goldCapacityGo;
        public GameObject nectarCapacityGo;
        public GameObject starCapacityGo;
        public GameObject troopCapacityGo;
        public GameObject trojanRebuildGo;
        public GameObject slowLateGo;
        public GameObject gemProduceGo;

        public GameObject damageBuffRateGo;
        public GameObject hpBuffRateGo;
        public GameObject attackSpeedBuffRateGo;
        public GameObject moveBuffRateGo;

        public GameObject aetherCapacityGo;
        public GameObject aetherProductionRateGo;

        public GameObject vipHavestBonusDescGo;

        public UILabel gemProduceLabel;
        public UILabel windowTitle;
        public UILabel rebuildTime;
        public UILabel vipHavestBonusDesc;
        
        /// <summary>
        /// These three maxima come from the highest-level product table and serve as the full value
        /// of each comparison bar.
        /// </summary>
        private int _maxHp;
        private int _maxDps;
        /// <summary>
        /// Holds the highest produce value, but SetInfoGrid overwrites it with the highest
        /// produceHour when the aether rate row is shown.
        /// </summary>
        private int _maxProductionRate;
        
        /// <summary>
        /// _isUpdate gates all polling in Update; _currentProduction and _oldProduction hold the
        /// amount just read and the amount last drawn, so a row is redrawn only on change.
        /// </summary>
        private float _lastUpdatedTime;
        private bool _isUpdate;
        private int _currentProduction;
        private int _oldProduction;
        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);
        }
        
        public override void Close() {
            base.Close();
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Visit mode and normal build mode keep their selection in different controllers, so
            // the source is chosen by mode.
            if (Main.instance.gameMode == Main.GameModeType.VISIT) {
                _currentBgObject = Main.instance.visitController.selectedMoveBgObject;
            }
            else {
                _currentBgObject = Main.instance.buildController.selectedMoveBgObject;
            }

            // Resets the polling state so nothing from a previously shown building carries over.
            // Polling stays off until SetInfoGrid shows a production-rate row.
            _lastUpdatedTime = 0f;
            _currentProduction = 0;
            _oldProduction = 0;
            _isUpdate = false;
        }

        protected override void Update() {
            // A tick fires once the frame times add up to a second. For example, with 0.4-second
            // frames the running total goes 0.4, 0.8, 1.2, it fires on the third frame, and the
            // 0.2 remainder is dropped by the reset to 0.
            if (_isUpdate) {
                _lastUpdatedTime += Time.deltaTime;
                if (_lastUpdatedTime >= UPDATE_TICK) {
                    _lastUpdatedTime = 0f;
                    // Only gold mines, farms and aether springs are polled, and each is cast to
                    // BgResource to read its stored amount. Because SetInfoGrid writes only
                    // _currentProduction, _oldProduction is still 0 after OnEnable, so the first
                    // tick redraws whenever the amount is nonzero.
                    if (_currentBgObject is BgGoldMine) {
                        _currentProduction = (_currentBgObject as BgResource).gold;
                        if (_currentProduction != _oldProduction) {
                            goldCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, _currentBgObject.bgProductTable.capacity);
                            _oldProduction = _currentProduction;
                        }
                    }
                    else if (_currentBgObject is BgFarm) {
                        _currentProduction = (_currentBgObject as BgResource).nectar;
                        if (_currentProduction != _oldProduction) {
                            nectarCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, _currentBgObject.bgProductTable.capacity);
                            _oldProduction = _currentProduction;
                        }
                    }
                    else if (_currentBgObject is BgAetherSpring) {
                        _currentProduction = (_currentBgObject as BgResource).aether;
                        if (_currentProduction != _oldProduction) {
                            aetherCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, _currentBgObject.bgProductTable.capacity);
                            _oldProduction = _currentProduction;
                        }
                    }
                }
            }
        }

        public void SetBgInfoWindow(BgObject selectedBuilding) {
            // A building at level 0 or below is described using the level-1 data, and its title
            // shows level 1.
            if (selectedBuilding.bgProductTable.level <= 0) {
                SetInfoGrid(selectedBuilding, false);
                windowTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Title_NameLevel), selectedBuilding.bgProductTable.name, 1);
            }
            else {
                SetInfoGrid(selectedBuilding);
                // The level appears in the title only when a next upgrade table exists; when
                // GetNextUpgradeBgProductTable returns null, the title is just the name.
                if(Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(selectedBuilding.bgProductTable) != null)
                    windowTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Title_NameLevel), selectedBuilding.bgProductTable.name, selectedBuilding.bgProductTable.level);
                else
                    windowTitle.text = selectedBuilding.bgProductTable.name;
            }

            // The range, damage type and targets section appears only for buildings in the defense
            // category.
            if(selectedBuilding.bgTargetCategory == BgTargetCategoryType.DEFENSE) {
                bgDefenseDescGo.SetActive(true);
                SetBgDefenseDesc(selectedBuilding);
            }
            else {
                bgDefenseDescGo.SetActive(false);
            }
            bgCommonDesc.text = selectedBuilding.bgProductTable.desc;
        }

        private void SetInfoGrid(BgObject selectedBuilding, bool isNotZeroLevel=true) {
            BgProductTable currentProduct;
            // For level-zero buildings, this takes the first level-1 row of the type's product
            // tables. ElementAt(0) throws if the type has no level-1 row.
            if (isNotZeroLevel) {
                currentProduct = selectedBuilding.bgProductTable;
            }
            else {
                currentProduct = BgTable.instance
                    .bgProductTablesForSearch[selectedBuilding.bgType]
                    .Where(productTable => productTable.level == 1).ElementAt(0);
            }

            // Removes the previous thumbnail before instantiating the new one, so the parent keeps
            // a single preview.
            RenriVoUtility.DeleteChildObject(bgThumbnailParent, true);
            GameObject thumbnailGo = GameObject.Instantiate(currentProduct.thumbnailPrefab) as GameObject;
            thumbnailGo.transform.parent = bgThumbnailParent.transform;
            thumbnailGo.transform.localPosition = Vector3.zero;
            thumbnailGo.transform.localScale = Vector3.one;

            _infoTables = BgTable.instance.bgInfoTables;
            _bgInfoTable = _infoTables[selectedBuilding.bgType];

            // Sorts a copy so the shared search list in BgTable keeps its order. After sorting by
            // level ascending, the last entry is the highest level.
            List<BgProductTable> bgProductTables = new List<BgProductTable>(BgTable.instance.bgProductTablesForSearch[selectedBuilding.bgType]);
            bgProductTables.Sort(delegate(BgProductTable cmp1, BgProductTable cmp2) {
                return cmp1.level.CompareTo(cmp2.level);
            });
            
            // Example: attackDamage 120 with attackInterval 2 gives a maximum DPS of 60.
            _maxDps = Mathf.RoundToInt(bgProductTables[bgProductTables.Count - 1].attackDamage / bgProductTables[bgProductTables.Count - 1].attackInterval);
            _maxHp = bgProductTables[bgProductTables.Count - 1].hp;
            _maxProductionRate = bgProductTables[bgProductTables.Count - 1].produce;
            
            // The VIP grade drives the harvest bonus on production rows, the next-grade
            // description and the hero altar recharge time.
            int vipGrade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
            float bonusPercent = VipTable.instance.GetHavestBonusPercent(vipGrade);

            // The VIP description is hidden up front and shown again only by the gold or nectar
            // production-rate rows.
            SetVipHarvestBonusDesc(false, 0);
            
            hitpointsGo.SetActive(_bgInfoTable.showHitpoints);
            if (_bgInfoTable.showHitpoints) {
                // The Trojan horse shows troop hit points, not building hit points. Its level
                // comes from the selected Trojan horse and is clamped to at least 1 for the
                // troop lookup.
                if (currentProduct.bgType == BgType.TROJANHORSE) {
                    int trojanHourseLevel = currentProduct.level;
                    if (trojanHourseLevel < 1)
                        trojanHourseLevel = 1;

                    // The current level's troop hit points are compared against the troop's
                    // maximum-level hit points.
                    var curLevelTroopProductTable = TroopTable.instance.GetTroopProductTable(TroopType.TROJANHORSE, trojanHourseLevel);
                    var maxLevelTrojanTroopProductTable = TroopTable.instance.GetTroopProductTable(TroopType.TROJANHORSE, TroopTable.instance.GetMaxLevel(TroopType.TROJANHORSE));
                    hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(curLevelTroopProductTable.hp, maxLevelTrojanTroopProductTable.hp);
                }
                else {
                    hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentProduct.hp, _maxHp);
                }
            }
            
            // DPS is computed the same way as _maxDps, from the current level's damage and
            // interval.
            damagePerSecondGo.SetActive(_bgInfoTable.showDamagePerSecond);
            if (_bgInfoTable.showDamagePerSecond) {
                damagePerSecondGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(Mathf.RoundToInt(currentProduct.attackDamage / currentProduct.attackInterval), _maxDps);
            }

            damage.SetActive(_bgInfoTable.showDamage);
            if (_bgInfoTable.showDamage) {
                // Raw damage is compared against the highest level's attackDamage.
                damage.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentProduct.attackDamage, bgProductTables[bgProductTables.Count - 1].attackDamage);
            }

            // The capacity rows cast the building to IBgResource, so their flags must be set only
            // for types that implement it; otherwise the as-cast yields null. _currentProduction
            // keeps the last amount shown.
            goldCapacityGo.SetActive(_bgInfoTable.showGoldCapacity);
            if (_bgInfoTable.showGoldCapacity) {
                _currentProduction = (selectedBuilding as IBgResource).gold;
                goldCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, currentProduct.capacity);
            }
            
            nectarCapacityGo.SetActive(_bgInfoTable.showNectarCapacity);
            if (_bgInfoTable.showNectarCapacity) {
                _currentProduction = (selectedBuilding as IBgResource).nectar;
                nectarCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, currentProduct.capacity);
            }

            aetherCapacityGo.SetActive(_bgInfoTable.showAetherCapacity);
            if (_bgInfoTable.showAetherCapacity) {
                _currentProduction = (selectedBuilding as IBgResource).aether;
                aetherCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, currentProduct.capacity);
            }
            
            starCapacityGo.SetActive(_bgInfoTable.showStarCapacity);
            if (_bgInfoTable.showStarCapacity) {
                _currentProduction = (selectedBuilding as IBgResource).star;
                starCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(_currentProduction, currentProduct.capacity);
            }

            // Gold and nectar rates pass the VIP bonus percent to the row. They also switch on
            // polling in Update.
            goldProductionRateGo.SetActive(_bgInfoTable.showGoldProductionRate);
            if (_bgInfoTable.showGoldProductionRate) {
                goldProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent_HavestBonus(currentProduct.produce, _maxProductionRate, bonusPercent);
                SetVipHarvestBonusDesc(true, vipGrade);
                _isUpdate = true;
            }

            nectarProductionRateGo.SetActive(_bgInfoTable.showNectarProductionRate);
            if (_bgInfoTable.showNectarProductionRate) {
                nectarProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent_HavestBonus(currentProduct.produce, _maxProductionRate, bonusPercent);
                SetVipHarvestBonusDesc(true, vipGrade);
                _isUpdate = true;
            }

            // Aether uses the hourly produceHour field and no VIP bonus. Its maximum replaces
            // _maxProductionRate.
            aetherProductionRateGo.SetActive(_bgInfoTable.showAetherProductionRate);
            if (_bgInfoTable.showAetherProductionRate) {
                _maxProductionRate = bgProductTables[bgProductTables.Count - 1].produceHour;
                aetherProductionRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentProduct.produceHour, _maxProductionRate);
                _isUpdate = true;
            }

            troopCapacityGo.SetActive(_bgInfoTable.showTroopCapacity);

            // The rebuild time shows only for a repaired Trojan horse. An unrepaired one leaves
            // the row's active state unchanged, and any other building hides it.
            if(selectedBuilding is BgTrojanHorse) {
                if((selectedBuilding as IBgRepairable).isRepaired) {
                    trojanRebuildGo.SetActive(_bgInfoTable.showTroopCapacity);
                    if (_bgInfoTable.showTroopCapacity) {
                        // Clamps the level to at least 1, the same way as the hit-point lookup,
                        // before reading the troop's train time.
                        var troopProductTable = TroopTable.instance.GetTroopProductTable(TroopType.TROJANHORSE, Mathf.Max(1, currentProduct.level));
                        if (troopProductTable != null) {
                            rebuildTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(troopProductTable.trainTime, false);
                        }
                    }
                }
            }
            else {
                trojanRebuildGo.SetActive(false);
            }

            // The cloud altar data is looked up by the building's current level. If no entry
            // exists for that level, cloudAltarGo keeps its previous active state.
            if (selectedBuilding.bgType == BgType.CLOUDALTAR) {
                int level = selectedBuilding.bgProductTable.level;

                BgCloudAltarTable bgCloudAltarTable = null;
                if (BgTable.instance.bgCloudAltarTables.ContainsKey(level)) {
                    bgCloudAltarTable = BgTable.instance.bgCloudAltarTables[level];
                }
                
                if (bgCloudAltarTable != null) {
                    cloudAltarGo.SetActive(true);
                    cloudAltarLabelList[0].text = string.Format("{0}", bgCloudAltarTable.summonCount);
                    // summonCooltime is divided by 3600000 before it is inserted into the
                    // localized time format.
                    cloudAltarLabelList[1].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.CloudAltarInfoWindow_Time), bgCloudAltarTable.summonCooltime / 3600000);
                    cloudAltarLabelList[2].text = string.Format("{0}", bgCloudAltarTable.requiredNectar);
                }
            }
            else {
                cloudAltarGo.SetActive(false);
            }
            
            // 지옥의 문
            if (selectedBuilding.bgType == BgType.HELLGATE) {
                // The key count comes from capacity and the time from produce divided by 60. For
                // example, produce 90 gives 1.5.
                hellgateGo.SetActive(true);
                hellgateLabelList[0].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfoWindow_KeyCount), selectedBuilding.bgProductTable.capacity);
                hellgateLabelList[1].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.CloudAltarInfoWindow_Time), selectedBuilding.bgProductTable.produce / 60f);
            }
            else {
                hellgateGo.SetActive(false);
            }
            
            // 영웅의 판테온
            if (selectedBuilding.bgType == BgType.HEROALTAR) {
                // Passing false with a null building only hides the hero altar section.
                SetHeroAltarInfo(true, selectedBuilding, vipGrade);
            }
            else {
                SetHeroAltarInfo(false, null, 0);    
            }
            
            // 영웅의 배
            heroShipGo.SetActive(selectedBuilding.bgType == BgType.HEROSHIP);
            if (heroShipGo.activeSelf) {
                // The hero ship's quest count is read from the product table's capacity.
                heroShipQuestCountLabel.text = selectedBuilding.bgProductTable.capacity.ToString();
            }
            
            // 캠프파이어 캐파
            campfireCapacityGo.SetActive(false);
            // A campfire replaces the troop-capacity bar with a plain capacity label. Any other
            // building with the flag shows the Trojan horse housing space against the current
            // capacity.
            if (_bgInfoTable.showTroopCapacity) {
                if (selectedBuilding.bgType == BgType.CAMPFIRE && campfireCapacityGo != null) {
                    troopCapacityGo.SetActive(false);
                    campfireCapacityGo.SetActive(true);
                    campfireCapacityLabel.text = selectedBuilding.bgProductTable.capacity.ToString();
                }else {
                    troopCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(Controller.Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace, currentProduct.capacity);
                }
            }
          
            slowLateGo.SetActive(_bgInfoTable.showSlowRate);
            if (_bgInfoTable.showSlowRate) {
                // The slow rate compares the current pathPenalty against the highest level's
                // pathPenalty.
                slowLateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentProduct.pathPenalty, bgProductTables[bgProductTables.Count - 1].pathPenalty);
            }
            
            gemProduceGo.SetActive(selectedBuilding is BgGodStatue);
            if (gemProduceGo.activeSelf) {
                // The gem range comes from the config low and high values, not from the building's
                // product table.
                gemProduceLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BgInfo_GodStatueGem), ConfigDataTable.instance.godStatueGemLow, ConfigDataTable.instance.godStatueGemHigh);
            }
             
            // All four guild buff rows are hidden first; SetupGuildBuffInfo re-shows only those
            // that apply.
            if(damageBuffRateGo != null)
                damageBuffRateGo.SetActive(false);

            if(attackSpeedBuffRateGo != null)
                attackSpeedBuffRateGo.SetActive(false);

            if(moveBuffRateGo != null)
                moveBuffRateGo.SetActive(false);

            if(hpBuffRateGo != null)
                hpBuffRateGo.SetActive(false);

            if (currentProduct.guildBufftable != null) {
                SetupGuildBuffInfo(currentProduct.guildBufftable);
            }
            // Stores the building for Update to poll. The grid is then asked to re-lay out its
            // children, since many rows were just shown or hidden.
            _currentBgObject = selectedBuilding;
            grid.repositionNow = true;
        }
        
        /// <summary>
        /// Each of the four buff rows is shown only when its info-table flag is set and the current
        /// value is above 0. The bar's maximum is the largest value for that stat among all guild
        /// buff tables of the same troop type, starting from 0. Example: damages of 5, 10 and 15
        /// with a current value of 10 show 10 out of 15.
        /// </summary>
        private void SetupGuildBuffInfo(GuildBuffTable currentLevelGuildBuffTable) {
            if(currentLevelGuildBuffTable != null) {
                List<GuildBuffTable> guildBuffTables = GuildTable.instance.GetBuffTablesFromTroopType(currentLevelGuildBuffTable.troopType);

                if (_bgInfoTable.showDamageIncreaseRate && currentLevelGuildBuffTable.damage > 0) {
                    damageBuffRateGo.SetActive(true);
                    int damageMax = 0;
                    foreach (GuildBuffTable loopGuildBuffTable in guildBuffTables) {
                        if(loopGuildBuffTable.damage > damageMax)
                            damageMax = loopGuildBuffTable.damage;
                    }
                    damageBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentLevelGuildBuffTable.damage, damageMax);
                }
                else {
                    damageBuffRateGo.SetActive(false);
                }

                if (_bgInfoTable.showAttackSpeedIncreaseRate && currentLevelGuildBuffTable.attackSpeed > 0) {
                    attackSpeedBuffRateGo.SetActive(true);
                    int attackSpeedMax = 0;
                    foreach (GuildBuffTable loopGuildBuffTable in guildBuffTables) {
                        if(loopGuildBuffTable.attackSpeed > attackSpeedMax)
                            attackSpeedMax = loopGuildBuffTable.attackSpeed;
                    }
                    attackSpeedBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentLevelGuildBuffTable.attackSpeed, attackSpeedMax);
                }
                else {
                    attackSpeedBuffRateGo.SetActive(false);
                }

                if (_bgInfoTable.showHPIncreaseRate && currentLevelGuildBuffTable.hp > 0) {
                    hpBuffRateGo.SetActive(true);
                    int hpMax = 0;
                    foreach (GuildBuffTable loopGuildBuffTable in guildBuffTables) {
                        if(loopGuildBuffTable.hp > hpMax)
                            hpMax = loopGuildBuffTable.hp;
                    }
                    hpBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentLevelGuildBuffTable.hp, hpMax);
                }
                else {
                    hpBuffRateGo.SetActive(false);
                }

                if (_bgInfoTable.showMoveIncreaseRate && currentLevelGuildBuffTable.move > 0) {
                    moveBuffRateGo.SetActive(true);
                    int moveMax = 0;
                    foreach (GuildBuffTable loopGuildBuffTable in guildBuffTables) {
                        if(loopGuildBuffTable.move > moveMax)
                            moveMax = loopGuildBuffTable.move;
                    }
                    moveBuffRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(currentLevelGuildBuffTable.move, moveMax);
                }
                else {
                    moveBuffRateGo.SetActive(false);
                }
            }
        }

        private void SetBgDefenseDesc(BgObject selectedBuilding) {
            BgProductTable currentProduct;
            // Uses the same level-1 fallback as SetInfoGrid for buildings below level 1.
            if (selectedBuilding.bgProductTable.level < 1) {
                currentProduct = BgTable.instance
                    .bgProductTablesForSearch[selectedBuilding.bgType]
                    .Where(productTable => productTable.level == 1).ElementAt(0);
            }
            else {
                currentProduct = selectedBuilding.bgProductTable;
            }

            range.text = currentProduct.attackRange.ToString();
            // A splashRange of exactly 0 counts as single-target; any other value counts as
            // splash.
            damageType.text = currentProduct.splashRange == 0 ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash);
            // Air plus ground shows "both" and air alone shows "air". Every other case, including
            // neither flag, shows "ground".
            targets.text = currentProduct.isAttackAir ? currentProduct.isAttackGround ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeBoth) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAir) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeGround);
            // The favorite target is always the localized "any" text, whatever the building.
            favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAny);
        }

        /// <summary>
        /// Close button handler that pops a window from WindowManager with a null argument.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton() {
            WindowManager.instance.PopWindow(null);
        }

        private void SetVipHarvestBonusDesc(bool bShow, int vipGrade) {
            if (!bShow) {
                vipHavestBonusDescGo.SetActive(false);
                return;
            }

            // 최대 등급이면,
            if (VipTable.instance.IsMaxGrade(vipGrade)) {
                vipHavestBonusDescGo.SetActive(false);
                return;
            }

            // 1단계 상지 등급에 대한 설명을 보여준다.
            int targetVipGrade = vipGrade + 1;
            // The bonus is a fraction, scaled by 100 for display. For example, 0.15 for the next
            // grade is shown as 15.
            float targetBonusPercent = VipTable.instance.GetHavestBonusPercent(targetVipGrade);
            string vipLevelDescription = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Harvest_Bonus_Desc), targetVipGrade, targetBonusPercent * 100f);
            vipHavestBonusDesc.text = vipLevelDescription;
            
            vipHavestBonusDescGo.SetActive(true);
        }

        private void SetHeroAltarInfo(bool bShow, BgObject selectedBuilding, int vipGrade) {
            if (!bShow) {
                heroAltarGo.SetActive(false);
                return;
            }

            // produce is divided by 60 and truncated to whole minutes. For example, produce 1530
            // gives 25.5, which becomes 25.
            int minuteRechargeTime = (int)(selectedBuilding.bgProductTable.produce / (60f));
            heroAltarGo.SetActive(true);
            // At VIP grade 3 or above, the shown time is 2 less (25 becomes 23) and the grade-3
            // benefit text is used; lower grades get the unreduced time and the other text.
            if (vipGrade >= 3) {
                int rechargeTime = minuteRechargeTime - 2;
                heroAltarRechargeTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.CloudAltarInfoWindow_Time), rechargeTime);
                heroAltarVipBenefitLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroAltar_Desc_Vip3);
            }
            else {
                heroAltarRechargeTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.CloudAltarInfoWindow_Time), minuteRechargeTime);
                heroAltarVipBenefitLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroAltar_Desc_Not_Vip3);
            }
        }
    }
}
