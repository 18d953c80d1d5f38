using System;
using System.Collections.Generic;
using System.Linq;
using Player.Bg;
using Player.Component.Utilities;
using Player.Troop;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BuildingMenu;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.Shop;
using RenriVo.GUI.Components.TryActionOnBg;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Build mode: a building placed from the shop, collected from, upgraded and the upgrade finished with gems.
    /// </summary>
    [Collection("Engine")]
    public class JobsBuildTests : IDisposable
    {
        public JobsBuildTests() { JobsVillage.AddPrefabs(); }

        public void Dispose() { JobsVillage.RemovePrefabs(); }

        [Fact]
        public void Build_PlaceFromShopCollectUpgradeAndFinishWithGems()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                int since = village.Server.Requests().Count;
                // The upgrade window's rows a gold mine shows hold their progress bars.
                JobsHost.AddWindow<BgUpgradeWindow>("GUIPrefabs/Windows/BgUpgradeWindow", w =>
                {
                    foreach (GameObject row in new[] { w.hitpointsGo, w.goldCapacityGo, w.goldProductionRateGo })
                        StartScene.FillReferences(row.AddComponent<UpgradeProgressBarSetting>());
                });
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                BgData bg = JobsVillage.MyBg;
                BuildController build = Main.instance.buildController;
                int nectar = bg.totalNectar, gold = bg.totalGold, gem = Main.instance.myPlayerDataManager.playerData.GetGem();

                // The build HUD's shop button counts the buildings the town hall allows more of that the shop sells:
                // two gold mines and a builder's hut.
                BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
                Assert.Equal("3", buildHud.newBgCountLabel.text);

                // The shop's card of the gold mine (its five front labels and its face) shows the price and the count;
                // its button, tapped, puts the guide where the camera looks.
                ShopBgProductItem card = new GameObject("ShopBgProductItem").AddComponent<ShopBgProductItem>();
                StartScene.FillReferences(card);
                card.productFrontLabels = Enumerable.Range(0, 5).Select(i => new GameObject("Label" + i).AddComponent<UILabel>()).ToArray();
                card.buttonComponents = new[] { new GameObject("Front") };
                card.Init(ShopTable.instance.shopItems["BG_GOLDMINE"], true);
                Assert.Equal("150", card.productFrontLabels[2].text);
                Assert.Equal("0 / 2", card.productFrontLabels[4].text);
                Assert.Equal("Mines gold over time. Collect it into your storages.", card.backDesc.text);
                card.productButton.gameObject.SendMessage("OnClickShopProductButton");
                Assert.Equal(BaseController.StateType.TRY_PRODUCT, build.state);
                NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.BUILD].gameObject.SendMessage("OnClickBuyProductButton");

                BgGoldMine mine = Assert.Single(bg.GetBgObjectsByBgType(BgType.GOLDMINE).Cast<BgGoldMine>());
                Assert.Equal(BaseController.StateType.NORMAL, build.state);
                Assert.Equal("10", mine.id);
                Assert.Equal(1, mine.bgProductTable.level);
                Assert.Equal(nectar - 150, bg.totalNectar);
                Assert.Same(mine, bg.GetTile(mine.tileCoord.x + 2, mine.tileCoord.y + 2));
                JobsVillage.Frames(1);
                Assert.Equal("2", buildHud.newBgCountLabel.text);

                // The mine produces with the frames' time; its menu's collect moves the gold to the storage.
                Assert.True(JobsHost.StepUntil(() => mine.gold > 0, 900));
                build.OpenBgMenu(mine);
                Assert.True(menu.bgCollectGoldButton.activeSelf);
                int mined = mine.gold;
                menu.gameObject.SendMessage("OnClickCollect");
                Assert.Equal(0, mine.gold);
                Assert.Equal(gold + mined, bg.totalGold);

                // Upgrade from the menu's window: the next level's nectar is spent and the builder goes to work.
                build.OpenBgMenu(mine);
                menu.gameObject.SendMessage("OnClickUpgradeButton");
                BgUpgradeWindow window = Assert.IsType<BgUpgradeWindow>(WindowManager.instance.curWindow);
                Assert.Equal("300", window.upgradeCost.text);
                window.gameObject.SendMessage("OnClickUpgradeButton");
                Assert.True(mine.isBeingUpgraded);
                Assert.Equal(nectar - 150 - 300, bg.totalNectar);
                Assert.Equal(0, bg.totalFreeBuilders);

                // A second mine from the card now needs a builder: the builder popup's shop button opens the shop's
                // builder tab, which sells the builder's hut for gems; the hut needs no builder, so its card's build tap
                // places it, its gems paid, and its builder is free.
                JobsHost.AddPopup<BuilderPopup>("GUIPrefabs/Popups/BuilderPopup");
                JobsHost.AddWindow<ShopWindow>("GUIPrefabs/Windows/ShopWindow", w =>
                {
                    JobsShopTests.Shop(w);
                    w.shopBgGridContentPrefab = JobsHost.Prefab<ShopBgProductItem>(null, c =>
                    {
                        c.productFrontLabels = JobsHost.Many<UILabel>(c.gameObject, "Label", 5);
                        c.buttonComponents = JobsHost.Objects(c.gameObject, "Front", 1);
                    });
                });
                card.productButton.gameObject.SendMessage("OnClickShopProductButton");
                NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.BUILD].gameObject.SendMessage("OnClickBuyProductButton");
                Assert.IsType<BuilderPopup>(PopupManager.instance.curPopup).gameObject.SendMessage("OnClickBuilderShopButton");
                ShopWindow shop = Assert.IsType<ShopWindow>(WindowManager.instance.curWindow);
                ShopBgProductItem hutCard = Assert.Single(shop.productGrid.GetComponentsInChildren<ShopBgProductItem>());
                Assert.Equal(BgType.BUILDERSHUT, hutCard.bgProductTable.bgType);
                int hutPrice = hutCard.bgProductTable.priceGem;
                Assert.True(hutPrice > 0);
                Assert.Equal(hutPrice.ToString(), hutCard.productFrontLabels[2].text);
                hutCard.productButton.gameObject.SendMessage("OnClickShopProductButton");
                NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.BUILD].gameObject.SendMessage("OnClickBuyProductButton");
                Assert.Equal(BaseController.StateType.NORMAL, build.state);
                Assert.Equal(2, bg.GetBgTypeCount(BgType.BUILDERSHUT));
                Assert.Equal(gem - hutPrice, Main.instance.myPlayerDataManager.playerData.GetGem());
                Assert.Equal(1, bg.totalFreeBuilders);

                // The shop's resource and army tabs sell only tile buildings, which the build tap places.
                NguiController.instance.buildHud.SendMessage("OnClickShopButton");
                shop = Assert.IsType<ShopWindow>(WindowManager.instance.curWindow);
                foreach (string tab in new[] { "OnClickResource", "OnClickArmy" })
                {
                    shop.gameObject.SendMessage(tab);
                    JobsVillage.Frames(1);
                    Assert.All(shop.productGrid.GetComponentsInChildren<ShopBgProductItem>(), c => Assert.IsAssignableFrom<BgTileObject>(BgObject.Create("0", c.bgProductTable, bg)));
                }
                shop.gameObject.SendMessage("OnClickCloseButton");

                // Finish now (priced by the menu each frame): the menu asks for the gems in a popup; its first button
                // pays them.
                build.OpenBgMenu(mine);
                Assert.True(menu.bgUpgradeFinishButton.activeSelf);
                JobsVillage.Frames(2);
                menu.gameObject.SendMessage("OnClickFinishUpgradeButton");
                TwoButtonPopup popup = Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup);
                int price = int.Parse(popup.firstButtonLabelForPrice.text);
                Assert.True(price > 0);
                Assert.Equal("Finish Gold mine (Upgrade) now for " + price + " gems?", popup.descLabel.text);
                popup.gameObject.SendMessage("OnClickFirstButton");
                Assert.False(mine.isBeingUpgraded);
                Assert.Equal(2, mine.bgProductTable.level);
                Assert.Equal(gem - hutPrice - price, Main.instance.myPlayerDataManager.playerData.GetGem());
                Assert.Equal(2, bg.totalFreeBuilders);

                // The periodic sync sends the action logs.
                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Any(l => JobsVillage.Code(l) == 4102), 1200));
                List<Dictionary<string, object>> logs = JobsVillage.Logs(village, since);
                // Two buildings placed: the mine, then the builder's hut.
                List<Dictionary<string, object>> built = logs.Where(l => JobsVillage.Code(l) == 4001).Select(JobsVillage.Data).ToList();
                Assert.Equal(new[] { 801L, 501L }, built.Select(d => Convert.ToInt64(d["BG_PRODUCTTABLE_ID"])));
                Dictionary<string, object> placed = built[0];
                Assert.Equal(mine.id, placed["BG_UID"]);
                Assert.Equal(new[] { mine.tileCoord.x, mine.tileCoord.y }, ((List<object>)placed["TC"]).Select(Convert.ToInt32));
                Dictionary<string, object> harvest = JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 4201));
                Assert.Equal(mined, Convert.ToInt32(harvest["HARVESTED_GOLD"]));
                Assert.Equal(mine.id, JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 4101))["BG_UID"]);
                Assert.Equal(mine.id, JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 4102))["BG_UID"]);
            }
        }

        // Screenshot mode taken while the undeployable area still fades out after the zoom-in, and left:
        // the area fades out again instead of staying over the village.
        [Fact]
        public void Build_ScreenshotModeDuringTheDeployAreaFade_AreaFadesOutAfterComeback()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                // The frame the screenshot HUD's prefab holds, which the mode shows.
                Transform shutter = new GameObject("Shutter").transform;
                shutter.parent = NguiController.instance.transform.Find("Screenshot");
                new GameObject("Frame").transform.parent = shutter;
                GameObject area = UndeployableArea.instance.gameObject;
                Assert.True(area.activeSelf);
                Main.instance.buildController.OpenBgMenu(JobsVillage.MyBg.cachedBgTownHall);
                menu.gameObject.SendMessage("OnClickScreenShotMode");
                Assert.False(area.activeSelf);
                menu.gameObject.SendMessage("OnClickComeback");
                Assert.True(area.activeSelf);
                Assert.True(JobsHost.StepUntil(() => !area.activeSelf, 90));
            }
        }
    }

    /// <summary>
    /// The town layout: edit mode entered from the builder's hut, a building moved, the layout saved.
    /// </summary>
    [Collection("Engine")]
    public class JobsEditTests : IDisposable
    {
        public JobsEditTests() { JobsVillage.AddPrefabs(); }

        public void Dispose() { JobsVillage.RemovePrefabs(); }

        [Fact]
        public void Edit_MoveABuildingAndSaveTheLayout()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                int since = village.Server.Requests().Count;
                EditHud hud = GiveEditMode();
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                BgObject hut = JobsVillage.MyBg.GetBgObjectsByBgType(BgType.BUILDERSHUT).First();

                // The builder's hut's menu opens edit mode: the presets are asked for (none yet), so the layout
                // starts empty, every building in the inventory.
                Main.instance.buildController.OpenBgMenu(hut);
                Assert.True(menu.editModeButton.activeSelf);
                menu.gameObject.SendMessage("OnClickEditMode");
                EditController edit = Main.instance.townEditController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.EDIT && edit.enabled));
                Assert.Contains(village.Server.Requests(), r => r.path == "/game/preset/load");
                Assert.True(hud.gameObject.activeInHierarchy);
                Assert.False(edit.IsInventoryEmpty());
                Assert.NotEmpty(hud.bgDraggableGrid.GetComponentsInChildren<BgListComponent>());

                // Load the village's own layout, then take the gold storage off the map with the eraser and put
                // it back from the inventory: it stands where the camera looks.
                hud.gameObject.SendMessage("OnClickLoadButton");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                Assert.True(edit.IsInventoryEmpty());
                Assert.Empty(hud.bgDraggableGrid.GetComponentsInChildren<BgListComponent>());
                BgTileObject storage = JobsVillage.MyBg.GetBgObjectsByBgType(BgType.GOLDSTORAGE).Cast<BgTileObject>().Single();
                Assert.Equal(new IntVector2(15, 20), storage.tileCoord);
                hud.removeModeCheckbox.isChecked = true;
                hud.gameObject.SendMessage("OnClickRemoveModeButton");
                edit.OpenBgMenu(storage);
                hud.bgDraggableGrid.GetComponentInChildren<BgListComponent>().gameObject.SendMessage("OnClickBgListComponent");
                storage = JobsVillage.MyBg.GetBgObjectsByBgType(BgType.GOLDSTORAGE).Cast<BgTileObject>().Single();
                IntVector2 moved = storage.tileCoord;
                Assert.NotEqual(new IntVector2(15, 20), moved);
                Assert.True(edit.IsInventoryEmpty());

                // Apply, then leave: the move goes to the server as an action log, the presets are saved, and
                // the village comes back with the storage where it was put.
                hud.gameObject.SendMessage("OnClickApplyButton");
                hud.gameObject.SendMessage("OnClickExitButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE));
                Assert.Equal(Main.GameModeType.BUILD, Main.instance.gameMode);
                Assert.Equal(moved, JobsVillage.MyBg.GetBgObjectsByBgType(BgType.GOLDSTORAGE).Cast<BgTileObject>().Single().tileCoord);
                List<Dictionary<string, object>> logs = JobsVillage.Logs(village, since);
                Dictionary<string, object> placed = (Dictionary<string, object>)JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 4005))["PLACED_STATE"];
                Assert.Equal(new[] { moved.x, moved.y }, ((List<object>)Assert.Single(placed, p => p.Key == storage.id).Value).Select(Convert.ToInt32));
                Assert.Equal(0, Convert.ToInt32(JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 4501))["PRESET_NUM"]));
                GameServer.Server.Received save = Assert.Single(village.Server.Requests(), r => r.path == "/game/preset/save");
                Assert.Equal(1L, Convert.ToInt64(save.data["ver"]));
                // The server keeps the presets it was sent, to give them back on the next entry.
                Dictionary<string, object> kept = (Dictionary<string, object>)((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["standIn"])["preset"];
                Assert.Equal(1L, Convert.ToInt64(kept["ver"]));
                Assert.Equal(save.data["preset"], kept["preset"]);
            }
        }

        // When the server refuses the presets on leaving, the village still comes back.
        [Fact]
        public void Edit_PresetSaveFails_VillageComesBack()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                EditHud hud = GiveEditMode();
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                village.Server.testAnswer = (r, p) => r.path == "/game/preset/save"
                    ? new KeyValuePair<int, Dictionary<string, object>>(1, null) : (KeyValuePair<int, Dictionary<string, object>>?)null;
                Main.instance.buildController.OpenBgMenu(JobsVillage.MyBg.GetBgObjectsByBgType(BgType.BUILDERSHUT).First());
                menu.gameObject.SendMessage("OnClickEditMode");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.EDIT && Main.instance.townEditController.enabled));
                hud.gameObject.SendMessage("OnClickLoadButton");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                hud.gameObject.SendMessage("OnClickExitButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE), Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Contains(village.Server.Requests(), r => r.path == "/game/preset/save");
            }
        }

        // What edit mode reads that the start leaves blank: the edit controller's resources as the Main prefab holds
        // them (the build mode's), and the edit HUD with its three preset slots and the prefab of its inventory's
        // entries (the build loading screens are JobsHost.ModeScreens', given with the build HUDs).
        static EditHud GiveEditMode()
        {
            BuildController build = Main.instance.buildController;
            EditController edit = Main.instance.townEditController;
            edit.sceneryResourcePath = build.sceneryResourcePath;
            edit.bgIslandCoverCloudNormalResourcePath = build.bgIslandCoverCloudNormalResourcePath;
            edit.jEffectResourcePath = build.jEffectResourcePath;
            edit.audioResourcePath = build.audioResourcePath;
            EditHud hud = JobsHost.AddHud<EditHud>("EditHud");
            hud.presetCheckboxList = Enumerable.Range(0, 3).Select(i => new GameObject("Preset" + i).AddComponent<UICheckbox>()).ToList();
            hud.bgListComponentPrefab = JobsHost.Prefab<BgListComponent>();
            return hud;
        }
    }

    /// <summary>
    /// Troops: trained in the barrack's window and one cancelled; a troop researched from the laboratory's window.
    /// </summary>
    [Collection("Engine")]
    public class JobsTroopTests : IDisposable
    {
        public JobsTroopTests() { JobsVillage.AddPrefabs(); }

        public void Dispose() { JobsVillage.RemovePrefabs(); }

        [Fact]
        public void Troops_TrainTwoBarbariansAndCancelOne()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                int since = village.Server.Requests().Count;
                // The barrack window's train buttons and queue buttons are made from their prefabs.
                JobsHost.AddWindow<BarrackWindow>("GUIPrefabs/Windows/BarrackWindow", w =>
                {
                    w.TroopTrainComponentPrefab = JobsHost.Prefab<TroopTrainComponent>();
                    w.queueComponentPrefab = JobsHost.Prefab<BarrackQueueButton>();
                    w.queueGridGo.AddComponent<UIGrid>();
                });
                BgData bg = JobsVillage.MyBg;
                BgBarrack barrack = bg.GetBgObjectsByBgType(BgType.BARRACK).Cast<BgBarrack>().Single();
                int nectar = bg.totalNectar;
                // An army one short of its room (as readall brings it): the two barbarians queued below would overfill it.
                JobsHeroTests.Give(village, "troopData", Main.instance.myPlayerDataManager.playerData.troopData.Deserialize, "TROOP_LEVEL_LIST", JobsHeroTests.Dict("BARBARIAN", 1L),
                    "TROOPOBJECTS", JobsHeroTests.Dict("BARBARIAN", (long)bg.totalTroopCapacity - 1), "TROOPOBJECTS_IN_TROJANHORSE", JobsHeroTests.Dict());

                Main.instance.buildController.OpenBgMenu(barrack);
                Assert.True(menu.bgTrainTroopButton.activeSelf);
                menu.gameObject.SendMessage("OnClickTrainTroop");
                BarrackWindow window = Assert.IsType<BarrackWindow>(WindowManager.instance.curWindow);
                TroopTrainComponent train = window.trainButtonGrid.GetComponentsInChildren<TroopTrainComponent>().Single(b => b.troopType == TroopType.BARBARIAN);
                Assert.Equal("25", train.trainCostLabel.text);

                // Two taps queue two barbarians and spend their nectar; the queue's button takes one back.
                train.gameObject.SendMessage("OnClickTrainButton");
                train.gameObject.SendMessage("OnClickTrainButton");
                JobsVillage.Frames(2);
                Assert.Equal(2, barrack.totalTrainingTroopCount);
                Assert.Equal(nectar - 50, bg.totalNectar);
                Assert.True(barrack.isTraining);
                Assert.Equal("2x", train.troopCountLabel.text);
                BarrackQueueButton queued = window.queueButtons[TroopType.BARBARIAN].GetComponent<BarrackQueueButton>();
                Assert.Equal("x2", queued.troopCountLabel.text);
                // Finishing both at once would overfill the army: refused, saying why, no gems spent.
                int gems = Main.instance.myPlayerDataManager.playerData.basicData.gem;
                window.gameObject.SendMessage("FinishAllTraining");
                Assert.Contains(NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>(), m => m.label.text == "Training has stopped, or there is not enough room in the army ships.");
                Assert.Equal(gems, Main.instance.myPlayerDataManager.playerData.basicData.gem);
                queued.gameObject.SendMessage("OnClickTroopButton");
                JobsVillage.Frames(2);
                Assert.Equal(1, barrack.totalTrainingTroopCount);
                Assert.Equal(nectar - 25, bg.totalNectar);
                Assert.Equal("x1", queued.troopCountLabel.text);

                // Closing the window logs the barrack's queue; the periodic sync sends it.
                window.gameObject.SendMessage("OnClickCloseButton");
                Assert.Null(WindowManager.instance.curWindow);
                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Any(l => JobsVillage.Code(l) == 2001), 1200));
                Dictionary<string, object> state = JobsVillage.Data(JobsVillage.Logs(village, since).Last(l => JobsVillage.Code(l) == 2001));
                Dictionary<string, object> trainState = (Dictionary<string, object>)((Dictionary<string, object>)state["TRAIN_STATE"])[barrack.id];
                List<object> queue = (List<object>)trainState["TROOP_QUEUE"];
                Assert.Equal("BARBARIAN 1", string.Join(" ", ((List<object>)Assert.Single(queue)).Select(Convert.ToString)));
            }
        }

        [Fact]
        public void Troops_ResearchTheBarbarianAndFinishWithGems()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                int since = village.Server.Requests().Count;
                // The laboratory window's troop tab lists its troops from their prefab; the research window shows
                // the troop's bars.
                JobsHost.AddWindow<LaboratoryWindow>("GUIPrefabs/Windows/LaboratoryWindow", w =>
                {
                    StartScene.FillReferences(w.troopResearchInfo);
                    w.troopResearchInfo.researchListPrefab = JobsHost.Prefab<TroopResearchListComponent>();
                    w.troopResearchInfo.researchListPrefab.AddComponent<UIImageButton>();
                });
                JobsHost.AddWindow<TroopResearchWindow>("GUIPrefabs/Windows/TroopResearchWindow", w =>
                {
                    foreach (GameObject row in new[] { w.dpsGo, w.hpGo, w.trainingCostGo })
                        StartScene.FillReferences(row.AddComponent<UpgradeProgressBarSetting>());
                    StartScene.FillReferences(w.researchButton);
                });
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                BgData bg = JobsVillage.MyBg;
                BgLaboratory lab = bg.GetBgObjectsByBgType(BgType.LABORATORY).Cast<BgLaboratory>().Single();
                int nectar = bg.totalNectar, gem = Main.instance.myPlayerDataManager.playerData.GetGem();

                Main.instance.buildController.OpenBgMenu(lab);
                Assert.True(menu.troopResearchButton.activeSelf);
                menu.gameObject.SendMessage("OnClickResearch");
                LaboratoryWindow laboratory = Assert.IsType<LaboratoryWindow>(WindowManager.instance.curWindow);
                TroopResearchListComponent barbarian = laboratory.troopResearchInfo.researchGrid.GetComponentsInChildren<TroopResearchListComponent>().Single(c => c.name == "BARBARIAN");
                Assert.Equal("500", barbarian.researchCostLabel.text);
                barbarian.gameObject.SendMessage("OnClickResearchButton");
                TroopResearchWindow research = Assert.IsType<TroopResearchWindow>(WindowManager.instance.curWindow);

                // Research: the nectar is spent, the laboratory window comes back with its first slot at work.
                research.gameObject.SendMessage("Research");
                Assert.Same(laboratory, WindowManager.instance.curWindow);
                Assert.Equal(nectar - 500, bg.totalNectar);
                Assert.True(lab.isResearching);
                Assert.True(laboratory.troopResearchInfo.slot_1_OnGo.activeSelf);
                Assert.Equal(1, Main.instance.myPlayerDataManager.playerData.troopData.troopLevels[TroopType.BARBARIAN]);

                // Finish now: the slot's button asks for the gems; paying them raises the barbarian's level.
                laboratory.troopResearchInfo.gameObject.SendMessage("FinishMainSlot");
                TwoButtonPopup popup = Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup);
                int price = int.Parse(popup.firstButtonLabelForPrice.text);
                Assert.True(price > 0);
                popup.gameObject.SendMessage("OnClickFirstButton");
                Assert.Equal(2, Main.instance.myPlayerDataManager.playerData.troopData.troopLevels[TroopType.BARBARIAN]);
                Assert.False(lab.isResearching);
                Assert.Equal(gem - price, Main.instance.myPlayerDataManager.playerData.GetGem());

                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Any(l => JobsVillage.Code(l) == 2102), 1200));
                List<Dictionary<string, object>> logs = JobsVillage.Logs(village, since);
                Assert.Equal("BARBARIAN", Convert.ToString(JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 2101))["TROOPTYPE"]));
                Assert.Equal(1, Convert.ToInt32(JobsVillage.Data(logs.Single(l => JobsVillage.Code(l) == 2102))["SLOT_NO"]));

                // The archer's research comes next (its window names its favourite target): the nectar left falls
                // short of it, and the popup's first button buys the rest with gems and starts it.
                TroopResearchListComponent archer = laboratory.troopResearchInfo.researchGrid.GetComponentsInChildren<TroopResearchListComponent>().Single(c => c.name == "ARCHER");
                Assert.Equal("800", archer.researchCostLabel.text);
                archer.gameObject.SendMessage("OnClickResearchButton");
                research = Assert.IsType<TroopResearchWindow>(WindowManager.instance.curWindow);
                Assert.Equal("Any", research.favoriteTarget.text);
                research.gameObject.SendMessage("Research");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                Assert.Equal(TroopType.ARCHER, lab.bgResearchableTroopObject.mainResearchingItemType);
                Assert.Equal(0, bg.totalNectar);
            }
        }

        // A multi-search research started while its discount event runs, the second slot locked: the laboratory's
        // multi-search tab counts the event down.
        [Fact]
        public void Troops_MultiSearchResearchUnderADiscount_BannerCountsDown()
        {
            using (var village = new StartTitleTests.Village())
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                JobsHost.AddWindow<LaboratoryWindow>("GUIPrefabs/Windows/LaboratoryWindow", w =>
                {
                    StartScene.FillReferences(w.troopResearchInfo);
                    w.troopResearchInfo.researchListPrefab = JobsHost.Prefab<TroopResearchListComponent>();
                    w.troopResearchInfo.researchListPrefab.AddComponent<UIImageButton>();
                    StartScene.FillReferences(w.multiSearchResearchInfo);
                    w.multiSearchResearchInfo.researchListPrefab = JobsHost.Prefab<MultiSearchResearchListComponent>();
                    w.multiSearchResearchInfo.researchListPrefab.AddComponent<UIImageButton>();
                });
                JobsHost.AddWindow<MultiSearchResearchWindow>("GUIPrefabs/Windows/MultiSearchResearchWindow", w => StartScene.FillReferences(w.researchButton));
                long now = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                RenriVo.Manager.EventManager.instance.SetEventList(JWWW.ServerErrorType.NONE, new Dictionary<string, object> { { "events", new List<object> {
                    new Dictionary<string, object> { { "_id", "research" }, { "category", "discount" }, { "subCategory", "multisearchupgrade" },
                        { "startTime", now - 3600000L }, { "endTime", now + 3600000L }, { "rate", 20 } } } } });
                BgLaboratory lab = JobsVillage.MyBg.GetBgObjectsByBgType(BgType.LABORATORY).Cast<BgLaboratory>().Single();
                // The shipped table holds no multi-search research: each topic's first two levels, as its rows would.
                foreach (Player.MultiSearchResearchType type in Enumerable.Range(0, 9).Cast<Player.MultiSearchResearchType>())
                    BgTable.instance.bgMultiSearchTable[type] = new List<BgMultiSearchTable> { new BgMultiSearchTable { type = type, level = 1, thumbnailName = "lab01" },
                        new BgMultiSearchTable { type = type, level = 2, thumbnailName = "lab01", upgradeRequiredLaboratoryLevel = 1, upgradeNectar = 100, upgradeTime = 3600000L } };

                Main.instance.buildController.OpenBgMenu(lab);
                menu.gameObject.SendMessage("OnClickResearch");
                LaboratoryWindow laboratory = Assert.IsType<LaboratoryWindow>(WindowManager.instance.curWindow);
                laboratory.gameObject.SendMessage("OnClickMultiSearchResearchTabButton");
                MultiSearchResearchInfo info = laboratory.multiSearchResearchInfo;
                info.researchGrid.GetComponentsInChildren<MultiSearchResearchListComponent>().First().gameObject.SendMessage("OnClickResearchButton");
                MultiSearchResearchWindow research = Assert.IsType<MultiSearchResearchWindow>(WindowManager.instance.curWindow);
                research.gameObject.SendMessage("Research");
                Assert.Same(laboratory, WindowManager.instance.curWindow);
                Assert.True(info.slot_1_OnGo.activeSelf);
                Assert.True(info.slot_2_LockGo.activeSelf);
                Assert.True(info.discountResearchEventGo.activeSelf);

                JobsVillage.Frames(2);
                Assert.Matches(@"^59m \d+s left$", info.eventRemainingTimeLabel.text);
            }
        }
    }

    /// <summary>
    /// What the village jobs share: the prefabs and HUD parts their paths read, as the prefabs hold them, and the
    /// action logs the server got.
    /// </summary>
    static class JobsVillage
    {
        // Prefabs on the build paths that the start leaves blank, by path: the 3x3 and 2x2 tile guides with their colour
        // pulse.
        static readonly Dictionary<string, Func<GameObject>> Prefabs = new[] { "3x3", "2x2" }.ToDictionary(
            size => "System/Bg/GUITileGuide/GUITileGuide_" + size + "_Prefab", size => (Func<GameObject>)(() =>
            {
                GameObject go = new GameObject("GUITileGuide_" + size + "_Prefab");
                GameObject plane = new GameObject("Plane");
                plane.transform.SetParent(go.transform, false);
                plane.AddComponent<JMaterialColorSinAnimation>();
                return go;
            }));

        // Registers the prefabs.
        public static void AddPrefabs()
        {
            foreach (var prefab in Prefabs)
            {
                Resources.UnloadAsset(Resources.Load(prefab.Key, typeof(GameObject)));
                Resources.AddAsset(prefab.Key, EngineLoop.MakeAsset(prefab.Value));
            }
        }

        // Takes them back: later tests get the blank prefabs again.
        public static void RemovePrefabs()
        {
            foreach (string path in Prefabs.Keys)
            {
                Resources.UnloadAsset(Resources.Load(path, typeof(GameObject)));
                Resources.AddAsset(path, null);
            }
        }

        // Steps n frames: the windows and the menu show a change in their Update.
        public static void Frames(int n) { JobsHost.StepUntil(() => false, n); }

        public static BgData MyBg { get { return Main.instance.myPlayerDataManager.playerData.bgData; } }

        /// <summary>
        /// The parts of the NguiHud scene the build paths read that the start leaves blank: the try-action buttons'
        /// scripts, what a change of mode shows (JobsHost.ModeScreens: the building menu HUD, the loading screens), the
        /// scene root's UIRoot, and the building menu's grid slide tween and its delayed close.
        /// </summary>
        public static BuildingMenuUi GiveBuildHuds()
        {
            NguiController ngui = NguiController.instance;
            foreach (Transform t in ngui.tryActionButtons.Values)
            {
                TryProductBgButton b = t.gameObject.AddComponent<TryProductBgButton>();
                b.uiImageButton = t.gameObject.AddComponent<UIImageButton>();
                b.uiImageButton.target = t.gameObject.AddComponent<UISprite>();
            }
            JobsHost.ModeScreens();
            ngui.gameObject.AddComponent<UIRoot>();
            BuildingMenuUi menu = JobsHost.MenuHud();
            menu.gameObject.SetActive(false);
            menu.bgButtonGrid.gameObject.AddComponent<TweenPosition>();
            CallbackInterval close = menu.gameObject.AddComponent<CallbackInterval>();
            close.target = menu.gameObject;
            close.functionName = "DisableGameObject";
            return menu;
        }

        // The action logs the server got in its syncs after its first since requests, oldest first (the start sends
        // the logs an earlier run left on the device).
        public static List<Dictionary<string, object>> Logs(StartTitleTests.Village village, int since)
        {
            return village.Server.Requests().Skip(since).Where(r => r.path == "/sync/sync_gamedata")
                .SelectMany(r => (r.data.TryGetValue("action_logs", out object l) ? l as List<object> : null) ?? new List<object>())
                .Cast<Dictionary<string, object>>().ToList();
        }

        public static int Code(Dictionary<string, object> log) { return Convert.ToInt32(log["logcode"]); }

        public static Dictionary<string, object> Data(Dictionary<string, object> log) { return (Dictionary<string, object>)log["data"]; }
    }
}
