/*
 * Runs a building's upgrade for its owning BgObject. Upgrade charges the price and records a
 * server-time start stamp, and completion comes from a TimerManager callback, from an immediate
 * finish, or from the setter finding the time already passed. The upgradeStartTime setter is the
 * hub. Setting 0 removes the timer. Setting a running stamp registers a timer keyed by the
 * object's id in build and guild modes, and setting an overdue stamp applies the next level in
 * place. FinishUpgradeNow swaps the level table, rebuilds the game object and refreshes per-type
 * state. Only the start stamp is serialized, so Deserialize goes back through the setter to resume
 * or complete the upgrade.
 */
namespace Player.Bg
{
    public class BgUpgradableObject : Bg.Interface.IBgUpgradable
    {
        BgObject _bgObject;
        /// <summary>
        /// The owning object seen through IBgUpgradable. Zero-time upgrades and the timer callback
        /// call FinishUpgradeNow through this reference, not on this instance directly.
        /// </summary>
        Bg.Interface.IBgUpgradable _bgUpgradable;
        /// <summary>
        /// Backing field for upgradeStartTime. The overdue-completion branch writes it directly so
        /// it can clear the stamp without re-entering the setter.
        /// </summary>
        long _upgradeStartTime;

        public BgUpgradableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            _bgUpgradable = bgObject as Bg.Interface.IBgUpgradable;

            // GetNextUpgradeBgProductTable returns null once there is no further level, and
            // Upgrade shows the maximum-level message in that case.
            nextLevelBgProductTable = _bgObject.bgData.GetNextUpgradeBgProductTable(_bgObject.bgProductTable);

            // In EDIT and EDIT_GUILD a maxed building gets its current table as the next one, so
            // nextLevelBgProductTable is never null in those modes.
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.EDIT || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.EDIT_GUILD)
            {
                if (nextLevelBgProductTable == null)
                {
                    nextLevelBgProductTable = _bgObject.bgProductTable;
                }
            }
        }

        public void ArrangeData()
        {
        }

        public void ResetGamePlayData()
        {
        }

        public BgUpgradableObject cachedBgUpgradableObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Set only by the upgradeStartTime setter. It is true while a nonzero stamp has not yet
        /// covered the next level's upgradeTime, except that GUILD_ATTACK and REPLAY force it false
        /// for buildings at level 1 or higher.
        /// </summary>
        public bool isBeingUpgraded
        {
            get;
            private set;
        }

        public long upgradeStartTime
        {
            get
            {
				return this._upgradeStartTime;
            }
            set
            {
				this._upgradeStartTime = value;

                // Zero means no upgrade is running. Any pending completion timer for this object
                // is dropped so it cannot fire later.
                if (value == 0)
                {
                    if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()))
                    {
                        RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetTimerID());
                    }

                    isBeingUpgraded = false;
                }
                else
                {
                    // GetDuration is used here as the time elapsed since the stamp, so a negative
                    // result means the upgrade is still running. Example: upgradeTime 600 and
                    // elapsed 200 give -400, so it is upgrading. A nonzero stamp requires
                    // nextLevelBgProductTable to be non-null.
                    long remainingTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(_upgradeStartTime) - nextLevelBgProductTable.upgradeTime;

                    isBeingUpgraded = remainingTime < 0;

                    if (isBeingUpgraded == true)
                    {
                        // Timers and builders are only managed in BUILD, GUILD and GUILD_FORT. The
                        // existence check keeps repeated assignments of the same stamp from
                        // registering a second timer under the same id.
                        if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
                        {
                            if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == false)
                            {
                                long upgradeTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(_upgradeStartTime);

                                // Time left until completion. Example: 600 minus 200 elapsed
                                // leaves 400, which becomes the timer's duration.
                                long remain = nextLevelBgProductTable.upgradeTime - upgradeTime;

                                if (remain > 0)
                                {
                                    // A barrack stops training for the length of the upgrade.
                                    // CheckStopBgObject restarts it once the upgrade ends or is
                                    // cancelled.
                                    if (_bgObject is BgBarrack)
                                    {
                                        (_bgObject as BgBarrack).StopTrain();
                                    }

                                    RenriVo.Base.TimerManager.instance.AddTimerItem(RenriVo.Base.TimerManager.TimerType.ServerTime, GetTimerID(), UpgradeCompleteCallback, this, remain);

                                    // Pairs with the FreeBuilder calls in CancelUpgrade and
                                    // FinishUpgradeNow.
                                    _bgObject.bgData.WorkBuilder(_bgObject, false);
                                }
                            }
                        }
                        else if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
                        {
                            // Only a level 0 building keeps the upgrading flag in these modes.
                            if (_bgObject.bgProductTable.level >= 1)
                            {
                                isBeingUpgraded = false;
                            }
                        }
                    }
                    else
                    {
                        // The stamp has already run past upgradeTime, so the level is applied here
                        // without FinishUpgradeNow. That means no game-object rebuild, no builder
                        // release and no capacity refresh. Example: start 1000 plus upgradeTime
                        // 600 gives a completeTime of 1600.
                        long completeTime = _upgradeStartTime + nextLevelBgProductTable.upgradeTime;

                        // Cleared through the field, not the property, so the setter does not
                        // recurse.
                        _upgradeStartTime = 0;
                        _bgObject.bgProductTable = nextLevelBgProductTable;
                        // Advances to the following level's table, which is null once the top
                        // level is reached.
                        nextLevelBgProductTable = _bgObject.bgData.GetNextUpgradeBgProductTable(nextLevelBgProductTable);

                        // Experience is granted in every mode on this path, whereas
                        // FinishUpgradeNow grants it only in BUILD.
                        _bgObject.bgData.playerData.basicData.AddPlayerExp(_bgObject.bgProductTable.gainExp);
                        RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();

                        // Restarts barrack training and resource harvesting from the moment the
                        // upgrade ended, not from now.
                        CheckStopBgObject(completeTime);

                        if (_bgObject.bgType == BgType.TOWNHALL)
                        {
                            RenriVo.Manager.FiveRocksManager.instance.TrackUpgradeTownhall(_bgObject.bgData.GetTownHallLevel());
                            CheckSpeciallOfferByTownhall(_bgObject.bgData.GetTownHallLevel());
                        }
                    }
                }
            }
        }

        public string remainingUpgradeTimeString
        {
            get
            {
                // Returns "0s" when there is no stamp, when no timer exists (for example in modes
                // that never register one), or when the timer has reached zero.
                if (upgradeStartTime != 0 && RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
                {
                    long remaining = RenriVo.Base.TimerManager.instance.GetRemainingTime(GetTimerID());

                    if (remaining > 0)
                    {
                        return RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remaining);
                    }
                }

                return "0s";
            }
        }

        public long remainingUpgradeTime
        {
            get
            {
                // Returns 0 under the same conditions as remainingUpgradeTimeString, and otherwise
                // the timer's own remaining value.
                if (upgradeStartTime != 0 && RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
                {
                    return RenriVo.Base.TimerManager.instance.GetRemainingTime(GetTimerID());
                }

                return 0;
            }
        }

        public float progressUpgrade
        {
            get
            {
                // Progress is elapsed over total, taken from the timer. Example: total 600 and
                // remaining 150 give 450 / 600 = 0.75.
                if ((upgradeStartTime != 0) && (nextLevelBgProductTable != null))
                {
                    long remaining = RenriVo.Base.TimerManager.instance.GetRemainingTime(GetTimerID());
                    long total = nextLevelBgProductTable.upgradeTime;

                    return (float)(total - remaining) / total;
                }

                return 0;
            }
        }

        /// <summary>
        /// Table for the next level. It is advanced after every completion and is null at the top
        /// level outside the editor modes.
        /// </summary>
        public BgProductTable nextLevelBgProductTable
        {
            get;
            set;
        }

        /// <summary>
        /// With isUpgradeOnly true, this charges each currency the next table prices and then
        /// starts the upgrade. With isUpgradeOnly false and isMultiUpgrade false, it charges only
        /// the combined upgrade-and-finish gem cost. On the false path no start stamp is set and no
        /// level is applied here. It returns false on a failed gold or nectar spend, or at the top
        /// level.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            if (nextLevelBgProductTable != null)
            {
                if (isUpgradeOnly == true)
                {
                    // Gold and nectar are both charged the discounted upgrade price, and a failed
                    // spend stops the upgrade with false. The gem charge is not checked for
                    // success.
                    if (nextLevelBgProductTable.priceGold > 0)
                    {
                        if (_bgObject.bgData.SpendGold(_bgObject.bgData.GetDiscountedUpgradePrice(_bgObject)) == false)
                        {
                            return false;
                        }
                    }
                    if (nextLevelBgProductTable.priceNectar > 0)
                    {
                        if (_bgObject.bgData.SpendNectar(_bgObject.bgData.GetDiscountedUpgradePrice(_bgObject)) == false)
                        {
                            return false;
                        }
                    }
                    if (nextLevelBgProductTable.priceGem > 0)
                    {
                        int upgradeGemCost = _bgObject.bgData.GetDiscountedUpgradePrice(_bgObject);
                        _bgObject.bgData.playerData.basicData.UseGem(upgradeGemCost);

                        RenriVo.Manager.FiveRocksManager.instance.TrackBulidingUpgradeAndFinish(
                            _bgObject.bgType,
                            upgradeGemCost,
                            _bgObject.bgProductTable.level,
                            _bgObject.bgData.playerData.basicData.level,
                            1
                        );
                    }
                    if (nextLevelBgProductTable.priceStar > 0)
                    {
                        // Guild stars are charged the table's priceStar as is, not a discounted
                        // price.
                        _bgObject.bgData.playerData.guildData.UseGuildStar(nextLevelBgProductTable.priceStar);
                    }
                }
                else if (isMultiUpgrade == false)
                {
                    _bgObject.bgData.playerData.UseGem(_bgObject.bgData.GetUpgradeAndFinishCost(_bgObject));
                }
            }

            // Starting only happens when no upgrade is in progress. Otherwise the method falls
            // through to the list refresh and returns true.
            if (isUpgradeOnly == true && upgradeStartTime == 0)
            {
                if (nextLevelBgProductTable != null)
                {
                    // A zero-duration upgrade completes at once. It never sets a stamp or takes a
                    // builder, which is why FinishUpgradeNow frees a builder only for timed
                    // upgrades.
                    if (nextLevelBgProductTable.upgradeTime == 0)
                    {
                        _bgUpgradable.FinishUpgradeNow(isUpgradeOnly);
                    }
                    else
                    {
                        // A positive startTime lets the caller supply the stamp. Otherwise the
                        // current server time is used. Either way, assigning the property runs the
                        // setter, which registers the timer and assigns a builder.
                        if (startTime > 0)
                        {
                            upgradeStartTime = startTime;
                        }
                        else
                        {
                            upgradeStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                        }

                        // A laboratory pauses its research for the upgrade. If it still reports
                        // researching afterwards, a pending-research notice is shown.
                        if (_bgObject is BgLaboratory)
                        {
                            (_bgObject as BgLaboratory).StopResearch((int)nextLevelBgProductTable.upgradeTime);

                            if ((_bgObject as BgLaboratory).isResearching == true)
                            {
                                RenriVo.GUI.BaseSystem.PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationType.ResearchPendingNoticePopup_Title, LocalizationSystem.LocalizationType.ResearchPendingNoticePopup_Desc, null);
                            }
                        }
                    }
                }
                else
                {
                    // With no next level, the maximum-level message is shown. Nothing has been
                    // charged on this path, because the charging block also requires a next table.
                    RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DevelopedToTheMaximum), 5.0f);
                    return false;
                }
            }

            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetLinkedList();

            return true;
        }

        /// <summary>
        /// Refunds the amount held in the building menu's refundCost. Because of the else-if chain,
        /// only the first priced currency is refunded: gold before nectar before stars. Gems are
        /// never refunded here. Requires nextLevelBgProductTable to be non-null.
        /// </summary>
        public void CancelUpgrade()
        {
            int freeGoldStorage = 0;
            int freeNectarStorage = 0;

            if (nextLevelBgProductTable.priceGold > 0)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(RenriVo.GUI.NguiController.instance.bgMenuUi.refundCost, out freeGoldStorage);
            }
            else if (nextLevelBgProductTable.priceNectar > 0)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(RenriVo.GUI.NguiController.instance.bgMenuUi.refundCost, out freeNectarStorage);
            }
            else if (nextLevelBgProductTable.priceStar > 0)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.guildData.AddGuildStar(RenriVo.GUI.NguiController.instance.bgMenuUi.refundCost);
            }

            _bgObject.bgData.FreeBuilder(_bgObject, false);

            if (_bgObject is BgLaboratory)
            {
                BgLaboratory bgLaboratory = _bgObject as BgLaboratory;
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.CheckResearchable();

                // This runs before the stamp is cleared below, because it reads upgradeStartTime.
                // Research restarts with the negated time left until the scheduled end. Example:
                // an end 300 away gives RestartResearch(-300), and an end already passed gives
                // RestartResearch(0).
                if (bgLaboratory.isResearching == true)
                {
                    long upgradeTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(upgradeStartTime + nextLevelBgProductTable.upgradeTime);

                    if (upgradeTime > 0)
                    {
                        bgLaboratory.RestartResearch(-upgradeTime);
                    }
                    else
                    {
                        bgLaboratory.RestartResearch(0);
                    }
                }
            }

            // Goes through the setter, which removes the timer and clears isBeingUpgraded.
            upgradeStartTime = 0;

            // A cancelled upgrade resumes barrack training and harvesting from now.
            CheckStopBgObject(RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetLinkedList();
        }

        /// <summary>
        /// Only in BUILD does a stopped barrack restart, with adjustingStartTime set to the time
        /// elapsed since upgradeEndTime. Example: end 1600 and now 1900 give 300. The harvest stamp
        /// of a resource building is reset in every mode.
        /// </summary>
        public void CheckStopBgObject(long upgradeEndTime)
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
            {
                if (_bgObject is BgBarrack)
                {
                    BgBarrack barrack = _bgObject as BgBarrack;
                    if (barrack.isStoped == true)
                    {
                        barrack.adjustingStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(upgradeEndTime);
                        barrack.StartTrain();
                    }
                }
            }

            if (_bgObject is BgResource)
            {
                BgResource resource = _bgObject as BgResource;
                resource.lastTimeHarvest = upgradeEndTime;
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
            }

            // A building being moved leaves move mode, and open popups and windows are closed,
            // before its game object is destroyed and recreated below.
            if (RenriVo.Controller.Main.instance.currentController.selectedMoveBgObject == _bgObject)
            {
                RenriVo.Controller.Main.instance.currentController.QuitSelectMoveMode();

                if (RenriVo.GUI.BaseSystem.PopupManager.instance.IsPopupActive())
                {
                    RenriVo.GUI.BaseSystem.PopupManager.instance.Clear();
                }

                if (RenriVo.GUI.BaseSystem.WindowManager.instance.IsWindowActive())
                {
                    RenriVo.GUI.BaseSystem.WindowManager.instance.PopAllWindow();
                }
            }

            // Computed before the stamp is cleared. The Min caps it at now for early finishes.
            // Example: start 1000 and upgradeTime 600 give 1300 if now is 1300, and 1600 if now is
            // 2000.
            long completeTime = System.Math.Min(upgradeStartTime + nextLevelBgProductTable.upgradeTime, RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            if (isUpgradeOnly == true)
            {
                // Only timed upgrades assigned a builder through the setter, so only they release
                // one.
                if (nextLevelBgProductTable.upgradeTime != 0)
                {
                    _bgObject.bgData.FreeBuilder(_bgObject, false);
                }
            }

            _bgObject.DestroyBgGo();

            // The new level becomes current. From here on, nextLevelBgProductTable still refers to
            // that same table until it is recomputed below.
            _bgObject.bgProductTable = nextLevelBgProductTable;

            if (nextLevelBgProductTable != null)
            {
                if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                {
                    _bgObject.bgData.playerData.basicData.AddPlayerExp(nextLevelBgProductTable.gainExp);
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
                }
            }

            // Completing an upgrade zeroes these buildings' base-time fields in player data.
            if (_bgObject is BgCloudAltar)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime = 0;
            }

            if (_bgObject is BgHellGate)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.specialMissionData.ticketBaseTime = 0;
            }

            if (_bgObject is BgHeroAltar)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.summonBaseTime = 0;
            }

            if (_bgObject is BgLaboratory)
            {
                BgLaboratory bgLaboratory = _bgObject as BgLaboratory;
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.CheckResearchable();

                // Same restart rule as in CancelUpgrade. It has to run before upgradeStartTime is
                // zeroed further down.
                if (bgLaboratory.isResearching == true)
                {
                    long upgradeTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(upgradeStartTime + nextLevelBgProductTable.upgradeTime);

                    if (upgradeTime > 0)
                    {
                        bgLaboratory.RestartResearch(-upgradeTime);
                    }
                    else
                    {
                        bgLaboratory.RestartResearch(0);
                    }
                }
            }

            if (_bgObject is BgHeroShip)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.heroQuestListConnectedTime = 0;
            }

            // The setter removes the completion timer, including one that has just fired, and
            // clears the upgrading flag.
            upgradeStartTime = 0;
            nextLevelBgProductTable = _bgObject.bgData.GetNextUpgradeBgProductTable(_bgObject.bgProductTable);

            // DestroyBgGo above runs in every mode, but the game object is only rebuilt in BUILD,
            // GUILD and GUILD_FORT.
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
            {
                _bgObject.ArrangeData(_bgObject.isMine);
                _bgObject.CreateBgObjectGo();
            }


            if (_bgObject.bgType == BgType.TOWNHALL)
            {
                _bgObject.bgData.ProcessTownHallUgradeComplete();

                RenriVo.Manager.FiveRocksManager.instance.SetTownHallLevel(_bgObject.bgData.GetTownHallLevel());
                RenriVo.Manager.FiveRocksManager.instance.TrackUpgradeTownhall(_bgObject.bgData.GetTownHallLevel());

                CheckSpeciallOfferByTownhall(_bgObject.bgData.GetTownHallLevel());
            }
            else if (_bgObject.bgType == BgType.GUILDTOWNHALL)
            {
                // Mirrors the new level into guild data so other guild code sees it.
                _bgObject.bgData.playerData.guildData.guildTownhallLevel = _bgObject.bgProductTable.level;
            }

            if (_bgObject is BgStorage)
            {
                _bgObject.bgData.UpdateTotalNectarCapacity();
                _bgObject.bgData.UpdateTotalGoldCapacity();
                _bgObject.bgData.UpdateTotalAetherCapacity();
            }

            if (_bgObject is BgArmy)
            {
                _bgObject.bgData.UpdateTotalTroopCapacity();

                if (_bgObject is BgTrojanHorse)
                {
                    // Each completed Trojan horse upgrade also raises that troop's level by one.
                    _bgObject.bgData.playerData.troopData.troopLevels[Player.Troop.TroopType.TROJANHORSE] += 1;
                }

                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.RefreshTroopQueue(false, true);
            }

            // A timed completion backdates barrack and harvest restarts to completeTime. The
            // instant-finish path uses now.
            if (isUpgradeOnly == true)
            {
                CheckStopBgObject(completeTime);
            }
            else
            {
                CheckStopBgObject(RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
            }

            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SetLinkedList();

            // Rearranges the neighbours around the tile of multi-selectable tile objects after the
            // rebuild.
            if (_bgObject is Player.Bg.Interface.IBgMultiSelectable && _bgObject is BgTileObject)
            {
                BgTileObject bgTileObject = _bgObject as BgTileObject;
                RenriVo.Controller.Main.instance.currentController.ArrangeAroundGo(new RenriVo.AssistantSystem.J.IntVector2[] { bgTileObject.tileCoord });
            }
        }

        /// <summary>
        /// Among the offers active right now (strictly after the start and before the end), shows
        /// the first bundle whose placement lists this town hall level. Every offer is treated as a
        /// SpecialOfferBundleCash.
        /// </summary>
        private void CheckSpeciallOfferByTownhall(int townhallLevel)
        {
            foreach (var specialOffer in RenriVo.Manager.EventManager.instance.specialOffer)
            {
                if (specialOffer.Value.startTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
                    && specialOffer.Value.endTime > RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    if (((specialOffer.Value as RenriVo.Base.Event.SpecialOfferBundleCash).placement.townhallLevels).Contains(townhallLevel) == true)
                    {
                        RenriVo.Manager.EventManager.instance.SetSpecialOfferPopup(specialOffer.Value as RenriVo.Base.Event.SpecialOfferBundleCash);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The timer argument is ignored, and completion goes through the owner's interface as a
        /// timed upgrade.
        /// </summary>
        private void UpgradeCompleteCallback(object arg)
        {
            _bgUpgradable.FinishUpgradeNow(true);
        }

        /// <summary>
        /// The timer key shared by the setter and all readers. For example, id 42 gives
        /// "upgrade42". Uniqueness depends on object ids being unique.
        /// </summary>
        private string GetTimerID()
        {
            return "upgrade" + _bgObject.id;
        }

        public void Serialize(System.Collections.Generic.Dictionary<string, object> bgObjectInfo)
        {
            // Writes nothing when idle, so a missing key means no upgrade.
            if (upgradeStartTime != 0)
            {
                bgObjectInfo.Add("UPGRADE_START_TIME", upgradeStartTime);
            }
        }

        public void Deserialize(System.Collections.Generic.Dictionary<string, object> bgObjectInfo)
        {
            if (bgObjectInfo.ContainsKey("UPGRADE_START_TIME"))
            {
                // Assigning through the property resumes the timer or completes an overdue upgrade
                // while loading. Without the key, the stamp stays 0.
                upgradeStartTime = bgObjectInfo.GetLong("UPGRADE_START_TIME");
            }
        }
    }
}
