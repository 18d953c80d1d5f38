using System;
using System.Collections.Generic;
using GameServer;
using Player;
using Player.Bg;
using Player.Guild;
using Player.Hero;
using Player.Inbox;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Achievement;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.GUI.BuildingMenu;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Components.Shop;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Heroes: summon, enhance, equip an item, place a guardian, each from the button of its window
    /// in the village the start brings up, through the program's hero data, NetworkManager and the
    /// game-server stand-in.
    /// </summary>
    [Collection("Engine")]
    public class JobsHeroTests
    {
        internal static PlayerData Player { get { return Main.instance.myPlayerDataManager.playerData; } }

        // A summon is the server's draw: the stand-in draws a hero of the premium kind (3 to 6 stars)
        // from the shipped tables. The confirm popup's first button sends it; the hero joins the
        // player's heroes (here and on the server), the program's price of a first premium summon is
        // spent and the result window shows the hero.
        [Fact]
        public void PremiumSummon_DrawnHeroJoinsAndResultWindowShowsIt()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                HeroSummonWindow window = Open<HeroSummonWindow>(null, w => JobsHost.Objects(w.optainedCardGrid.gameObject, "Card", 3));
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                JobsHost.AddWindow<HeroSummonResultWindow>("GUIPrefabs/Windows/HeroSummonResultWindow");
                int gems = Player.basicData.gem;
                int price = Player.heroData.GetHeroSummonCost(true, 0);

                window.gameObject.SendMessage("OnClickPremiumHeroSummonButton");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                Assert.True(JobsHost.StepUntil(() => WindowManager.instance.curWindow is HeroSummonResultWindow));

                Server.Received sent = village.Server.Requests().FindLast(r => r.path == "/hero/summon_premium_hero");
                Assert.Equal(true, sent.data["reset"]);
                HeroObject hero = Assert.Single(Player.heroData.heroObjects);
                Assert.InRange(hero.heroProductTable.grade, 3, 6);
                Dictionary<string, object> kept = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)
                    village.Server.GetPlayer(JWWW.instance.uid).state["heroData"])["HERO_INFO_LIST"])[hero.id];
                Assert.Equal(hero.heroProductTable.id, kept["HERO_PRODUCTTABLE_ID"]);
                Assert.True(price > 0);
                Assert.Equal(gems - price, Player.basicData.gem);
                Assert.Equal(hero.heroName, WindowManager.instance.GetWindow<HeroSummonResultWindow>().heroNameLabel.text);
                // Beside the retry's price, the next summon's saving on the first's price: none with one price tier.
                Assert.Equal("Next summon: 0 gems off", WindowManager.instance.GetWindow<HeroSummonResultWindow>().discountRateLabel.text);
            }
        }

        // A knight's evolution tree: the shipped table lists one weapon for the knight, so its weapon
        // slot stays hidden (no third-grade weapon to show) and the window still opens.
        [Fact]
        public void EvolutionTree_KnightWithOneWeaponOpens()
        {
            using (var village = new StartTitleTests.Village())
            {
                GiveHeroes(village, ("h1", "knight_man_1", 0));
                HeroEvolutionTreeWindow window = Open<HeroEvolutionTreeWindow>(Player.heroData.GetHeroObjectByHeroID("h1"), w =>
                {
                    w.heroListComponentPrefab = HeroListPrefab();
                    w.heroListComponentPrefab.GetComponent<HeroListComponent>().imageButtonGo.AddComponent<UIButtonMessage>();
                    GameObject panel = new GameObject("HeroListPanel");
                    panel.AddComponent<UIPanel>();
                    panel.AddComponent<UIDraggablePanel>();
                    panel.transform.SetParent(w.transform, false);
                    w.heroListGrid.transform.SetParent(panel.transform, false);
                });
                Assert.False(window.weaponGo.activeSelf);
                Assert.True(window.weaponDefault.gameObject.activeSelf);
            }
        }

        // Two knights: the target's enhance window lists the other as material. Its checkbox picks
        // it, the normal enhance button sends the request; the material hero is used up (here and
        // on the server), the nectar the window priced is spent and the result window shows the
        // target hero.
        [Fact]
        public void Enhance_MaterialUsedUpNectarSpentResultShown()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                GiveHeroes(village, ("h1", "knight_man_1", 0), ("h2", "knight_man_1", 100));
                JobsHost.AddWindow<HeroEnhanceResultWindow>("GUIPrefabs/Windows/HeroEnhanceResultWindow", w => JobsHost.Many<AnimationIcon>(w.enhanceAnimationGroupGo, "AnimationIcon", HeroEnhanceWindow.MAX_COUNT));
                HeroEnhanceWindow window = Open<HeroEnhanceWindow>(new HeroEnhanceWindow.InitArguments { targetHeroObjectId = "h1" }, w =>
                {
                    w.availableHeroListComponentPrefab = HeroListPrefab();
                    w.selectedHeroListComponentPrefab = HeroListPrefab();
                });
                int nectar = Player.bgData.totalNectar;

                HeroEnhanceMaterial material = window.bottomHeroEnhanceMaterialGrid.GetComponentInChildren<HeroEnhanceMaterial>();
                Assert.Equal("h2", ((HeroObject)material.heroEnhanceMaterial).id);
                material.heroListComponent.checkboxGo.SendMessage("OnClick");
                int cost = int.Parse(window.normalPriceLabel.text);
                window.gameObject.SendMessage("OnClickNormalEnhanceButton");
                Assert.True(JobsHost.StepUntil(() => WindowManager.instance.curWindow is HeroEnhanceResultWindow));

                Server.Received sent = village.Server.Requests().FindLast(r => r.path == "/hero/enchant_hero");
                Assert.Equal("h1", sent.data["target_hero_uid"]);
                Assert.Equal(new List<object> { "h2" }, sent.data["sources"]);
                Assert.Equal(false, sent.data["is_premium"]);
                Assert.True(cost > 0);
                Assert.Equal(nectar - cost, Player.bgData.totalNectar);
                Assert.Null(Player.heroData.GetHeroObjectByHeroID("h2"));
                Assert.Equal("[FFAA00]Lv1[-]", WindowManager.instance.GetWindow<HeroEnhanceResultWindow>().afterLevelLabel.text);
                Dictionary<string, object> kept = (Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["heroData"];
                Assert.Equal(new[] { "h1" }, ((Dictionary<string, object>)kept["HERO_INFO_LIST"]).Keys);
            }
        }

        // Two equal swords in the inventory: the first row's equip button puts its sword on the knight
        // woman (the weapon slot shows its damage bonus), it leaves the inventory, and the equip is
        // sent in the next action-log sync with the item's uid. The shop tab then shows her sword's row
        // (worn: no buy button) and her armour's; the armour's purchase button and the popup's OK buy
        // it: its 20 gems are spent, the armour is on her, the buy is sent in the next sync and the
        // rebuilt shop list shows both rows. The inventory tab shows the other sword's row again; its
        // equip button asks first, the hand being held: it would replace the sword worn.
        [Fact]
        public void EquipItem_SwordFromInventoryOnTheHeroAndSynced()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                GiveHeroes(village, ("h1", "knight_woman_1", 0));
                Give(village, "inventoryData", Player.inventoryData.Deserialize, "VER", 100L, "INVENTORY_EQUIPMENT_ITEMS",
                    Dict("i1", Dict("UID", "i1", "PID", "knight_woman_sword_1", "TYPE", "EQUIPMENT"), "i2", Dict("UID", "i2", "PID", "knight_woman_sword_1", "TYPE", "EQUIPMENT")));
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                HeroObject knight = Player.heroData.GetHeroObjectByHeroID("h1");
                HeroEquipmentManageWindow window = Open<HeroEquipmentManageWindow>(knight, w =>
                {
                    w.heroEquipmentPrefab = EquipmentRowPrefab();
                    w.heroEquipmentShopPrefab = EquipmentRowPrefab();
                    w.itemListGrid.gameObject.AddComponent<UIPanel>().clipRange = new Vector4(0f, -100f, 400f, 400f); // two cells
                    w.equippedList = new GameObject[5];
                    for (int i = 0; i < 5; i++)
                    {
                        w.equippedList[i] = new GameObject("Slot" + i);
                        w.equippedList[i].transform.SetParent(w.transform, false);
                        JobsHost.Fill(w.equippedList[i].AddComponent<UITexture>());
                        w.equippedList[i].AddComponent<UISprite>();
                    }
                });

                HeroEquipmentComponent row = window.itemListGrid.GetComponentInChildren<HeroEquipmentComponent>();
                Assert.Equal("knight_woman_sword_1", row.name);
                row.equipButton.SendMessage("OnClick");

                Assert.Equal("knight_woman_sword_1", knight.slotEquipmentList[HeroEquipSlotType.HANDITEM].heroEquipmentProductTable.id);
                Assert.Equal(1, Player.inventoryData.count);
                Assert.Equal("+5", window.weaponBonus.text);
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/sync/sync_gamedata"
                    && ((List<object>)r.data["action_logs"]).Exists(log => Equals(Data(log).GetValueOrDefault("INVENTORY_EQUIP_UID"), "i1"))), 1500));

                int gems = Player.basicData.gem;
                window.gameObject.SendMessage("OnClickShopTab");
                EngineLoop.Step(); // the old rows are destroyed as the frame ends
                HeroEquipmentComponent[] shop = window.itemListGrid.GetComponentsInChildren<HeroEquipmentComponent>();
                Assert.Equal(new[] { "knight_woman_sword_1", "knight_woman_armor_1" }, Array.ConvertAll(shop, r => r.name));
                Assert.Equal(new[] { false, true }, Array.ConvertAll(shop, r => r.buyButton.activeSelf));
                shop[1].buyButton.SendMessage("OnClick");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                Assert.Equal(gems - 20, Player.basicData.gem);
                Assert.Equal("knight_woman_armor_1", knight.slotEquipmentList[HeroEquipSlotType.UPPER].heroEquipmentProductTable.id);
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/sync/sync_gamedata"
                    && ((List<object>)r.data["action_logs"]).Exists(log => Equals(Data(log).GetValueOrDefault("EQUIP_PRODUCTTABLE_ID"), "knight_woman_armor_1"))), 1500));
                Assert.Equal(2, window.itemListGrid.GetComponentsInChildren<HeroEquipmentComponent>().Length);
                window.gameObject.SendMessage("OnClickInventoryTab");
                EngineLoop.Step();
                Assert.Single(window.itemListGrid.GetComponentsInChildren<HeroEquipmentComponent>()).equipButton.SendMessage("OnClick");
                Assert.Equal("This replaces the equipped item.", Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup).descLabel.text);
            }
        }

        // A guild master whose guild hired a golem guardian, at a fort's hero temple (reached from
        // the guild war's forts, which this host cannot bring up: the guild state a fort's read
        // gives is read in by the program's own readers, as GuildController does). The temple's
        // window lists the golem; tapping it puts it in the first slot, which shows its name. Tapped
        // again with the second slot chosen, it asks and yes moves it there; closing the window sends
        // the placement; once the server has it, it is the saved one.
        [Fact]
        public void PlaceGuardian_InTheFortTemplesFirstSlotMovedToTheSecondAndSent()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                Player.guildData.DeserializeGuildInfo(Dict("uid", 5L, "name", "Wolves", "guildtown", Dict("guardianData", Dict(
                    "LIST", Dict("g1", Dict("UID", "g1", "PID", "golem_giant_1", "EXP", 0L, "HP", 800L)), "PLACED", Dict()))));
                foreach (GuildData.GuardianInfo hired in Player.guildData.guardianList.Values)
                    Player.heroData.AddGuardianHeroById(hired.uid, hired.pid, hired.exp, hired.hp);
                Player.basicData.isMaster = true;
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                GuardianHeroPlaceWindow window = Open<GuardianHeroPlaceWindow>(new GuardianHeroPlaceWindow.InitArguments { guildTownType = GuildTownType.FORT_A }, w =>
                {
                    w.heroListComponentPrefab = HeroListPrefab();
                    w.queueButtons = new List<UICheckbox>();
                    w.queueNameLabels = new List<UILabel>();
                    for (int i = 0; i < 3; i++)
                    {
                        w.queueButtons.Add(new GameObject("Queue" + i).AddComponent<UICheckbox>());
                        w.queueNameLabels.Add(new GameObject("QueueName" + i).AddComponent<UILabel>());
                        w.queueButtons[i].transform.SetParent(w.transform, false);
                        w.queueNameLabels[i].transform.SetParent(w.transform, false);
                    }
                });

                PlaceListButtonMsgHandler golem = window.circularGrid.GetComponentInChildren<PlaceListButtonMsgHandler>();
                Assert.Equal("g1", golem.buttonHeroObject.id);
                golem.heroListComponent.checkboxGo.SendMessage("OnClick");
                Assert.Equal(golem.buttonHeroObject.heroName, window.queueNameLabels[0].text);
                Assert.Equal("g1", Player.guildData.GetGuardianPlaceInfo("1", "1"));
                window.gameObject.SendMessage("OnClickSecondQueueButton");
                golem.heroListComponent.checkboxGo.SendMessage("OnClick");
                TwoButtonPopup move = Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup);
                Assert.Equal("This guardian is placed elsewhere. Move it here?", move.descLabel.text);
                move.gameObject.SendMessage("OnClickFirstButton");
                Assert.Equal(new[] { "Empty", golem.buttonHeroObject.heroName }, new[] { window.queueNameLabels[0].text, window.queueNameLabels[1].text });
                window.gameObject.SendMessage("OnClickCloseButton");
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/guild/town/guardian/place_to")));

                Dictionary<string, object> placed = (Dictionary<string, object>)village.Server.Requests().Find(r => r.path == "/guild/town/guardian/place_to").data["placed_state"];
                Assert.Equal("g1", ((Dictionary<string, object>)placed["1"])["2"]);
                Assert.Null(WindowManager.instance.curWindow);
                Assert.True(JobsHost.StepUntil(() => !Player.guildData.isPlacedInfoChanged));
            }
        }

        // A village whose hero temple the knight guards: a premium summon (the stand-in's draw) gives
        // knight_woman; the temple's menu opens the place-hero window, a tap on her row places her in
        // the knight's stead. The temple holds her, the placement goes out in the next sync, and the
        // server keeps her in that temple and the knight in none, as its next read gives them back.
        [Fact]
        public void PlaceHero_SummonedHeroPlacedInTheTempleFromItsMenuAndKept()
        {
            Dictionary<string, object> newPlayer = (Dictionary<string, object>)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "NewPlayer.json")));
            Dictionary<string, object> bg = (Dictionary<string, object>)newPlayer["bgData"];
            bg["CREATED_BGOBJECT_COUNT"] = 10L;
            ((Dictionary<string, object>)bg["BGOBJECTS"])["10"] = Dict("UID", "10", "PID", 1101L, "TC", new List<object> { 26L, 14L });
            newPlayer["heroData"] = Dict("CREATED_HERO_COUNT", 1L, "HERO_INFO_LIST", Dict("1", Dict("HERO_ID", "1", "HERO_PRODUCTTABLE_ID", "knight_man_1", "HERO_EXP", 0L, "MY_BGHEROTEMPLE_ID", "10")));
            using (var village = new StartTitleTests.Village(MiniJSON.Json.Serialize(newPlayer)))
            {
                Assert.True(StartScene.VillageUp);
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                JobsHost.AddWindow<PlaceHeroWindow>("GUIPrefabs/Windows/PlaceHeroWindow", w =>
                {
                    w.heroListComponentPrefab = HeroListPrefab();
                    w.gameObject.AddComponent<ControlModel>();
                    HeroEquipmentListInfo slots = w.heroEquipmentListInfo;
                    slots.equippedList = JobsHost.Objects(slots.gameObject, "Slot", 5);
                    slots.equipmentTextureList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UITexture>());
                    slots.equipmentSpriteBgList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UISprite>());
                    slots.equipmentLevelList = JobsHost.Many<HeroEquipmentLevelInfo>(slots.gameObject, "Level", 5);
                    slots.equipmentDefaultSpriteList = Array.ConvertAll(JobsHost.Objects(slots.gameObject, "Locked", 5), slot => slot.AddComponent<UISprite>());
                });
                HeroObject summoned = null;
                Assert.True(Player.heroData.SummonHero(true, hero => summoned = hero, true));
                Assert.True(JobsHost.StepUntil(() => summoned != null, 300));
                BgHeroTemple temple = (BgHeroTemple)Player.bgData.GetBgObject("10");
                int since = village.Server.Requests().Count;

                Main.instance.buildController.OpenBgMenu(temple);
                menu.gameObject.SendMessage("OnClickPlaceHero");
                PlaceHeroWindow window = Assert.IsType<PlaceHeroWindow>(WindowManager.instance.curWindow);
                PlaceListButtonMsgHandler row = Array.Find(window.heroListGrid.GetComponentsInChildren<PlaceListButtonMsgHandler>(), b => b.buttonHeroObject.id == summoned.id);
                row.heroListComponent.checkboxGo.SendMessage("OnClick");

                Assert.Same(summoned, temple.currentHero);
                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Exists(l => JobsVillage.Code(l) == 1041), 1500));
                Dictionary<string, object> placed = (Dictionary<string, object>)JobsVillage.Data(JobsVillage.Logs(village, since).FindLast(l => JobsVillage.Code(l) == 1041))["PLACED_STATE"];
                Assert.Equal(summoned.id, placed["10"]);
                Dictionary<string, object> kept = (Dictionary<string, object>)((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["heroData"])["HERO_INFO_LIST"];
                Assert.Equal("10", ((Dictionary<string, object>)kept[summoned.id])["MY_BGHEROTEMPLE_ID"]);
                Assert.False(((Dictionary<string, object>)kept["1"]).ContainsKey("MY_BGHEROTEMPLE_ID"));
            }
        }

        // The place-hero window open on the knight's temple, a hero summoned meanwhile: refreshing the
        // window lists her first, as a new hero, with the move buttons now that the two heroes fill
        // more rows than the list's panel shows; the knight stays the temple's chosen hero.
        [Fact]
        public void PlaceHero_RefreshedWindowListsAHeroSummonedWhileItIsOpen()
        {
            Dictionary<string, object> newPlayer = (Dictionary<string, object>)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "NewPlayer.json")));
            Dictionary<string, object> bg = (Dictionary<string, object>)newPlayer["bgData"];
            bg["CREATED_BGOBJECT_COUNT"] = 10L;
            ((Dictionary<string, object>)bg["BGOBJECTS"])["10"] = Dict("UID", "10", "PID", 1101L, "TC", new List<object> { 26L, 14L });
            newPlayer["heroData"] = Dict("CREATED_HERO_COUNT", 1L, "HERO_INFO_LIST", Dict("1", Dict("HERO_ID", "1", "HERO_PRODUCTTABLE_ID", "knight_man_1", "HERO_EXP", 0L, "MY_BGHEROTEMPLE_ID", "10")));
            using (var village = new StartTitleTests.Village(MiniJSON.Json.Serialize(newPlayer)))
            {
                BuildingMenuUi menu = JobsVillage.GiveBuildHuds();
                JobsHost.AddWindow<PlaceHeroWindow>("GUIPrefabs/Windows/PlaceHeroWindow", w =>
                {
                    w.heroListComponentPrefab = HeroListPrefab();
                    w.gameObject.AddComponent<ControlModel>();
                    HeroEquipmentListInfo slots = w.heroEquipmentListInfo;
                    slots.equippedList = JobsHost.Objects(slots.gameObject, "Slot", 5);
                    slots.equipmentTextureList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UITexture>());
                    slots.equipmentSpriteBgList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UISprite>());
                    slots.equipmentLevelList = JobsHost.Many<HeroEquipmentLevelInfo>(slots.gameObject, "Level", 5);
                    slots.equipmentDefaultSpriteList = Array.ConvertAll(JobsHost.Objects(slots.gameObject, "Locked", 5), slot => slot.AddComponent<UISprite>());
                });
                Main.instance.buildController.OpenBgMenu(Player.bgData.GetBgObject("10"));
                menu.gameObject.SendMessage("OnClickPlaceHero");
                PlaceHeroWindow window = Assert.IsType<PlaceHeroWindow>(WindowManager.instance.curWindow);
                Func<string[]> listed = () => Array.ConvertAll(window.heroListGrid.GetComponentsInChildren<PlaceListButtonMsgHandler>(), b => b.buttonHeroObject.id);
                Assert.Equal(new[] { "1" }, listed());
                Assert.False(window.moveButtons.activeSelf);
                HeroObject summoned = null;
                Assert.True(Player.heroData.SummonHero(true, hero => summoned = hero, true));
                Assert.True(JobsHost.StepUntil(() => summoned != null, 300));

                window.RefreshWindow();

                Assert.Equal(new[] { summoned.id }, listed());
                Assert.True(window.moveButtons.activeSelf);
                Assert.Equal("1", window.selectedHero.id);
            }
        }

        // The battle window opened on the village whose temple the knight guards: the slot showing him opens the
        // place-hero window on his temple, with him its chosen hero.
        [Fact]
        public void PlaceHero_BattleWindowSlotOpensTheWindowOnItsHerosTemple()
        {
            Dictionary<string, object> newPlayer = (Dictionary<string, object>)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "NewPlayer.json")));
            Dictionary<string, object> bg = (Dictionary<string, object>)newPlayer["bgData"];
            bg["CREATED_BGOBJECT_COUNT"] = 10L;
            ((Dictionary<string, object>)bg["BGOBJECTS"])["10"] = Dict("UID", "10", "PID", 1101L, "TC", new List<object> { 26L, 14L });
            newPlayer["heroData"] = Dict("CREATED_HERO_COUNT", 1L, "HERO_INFO_LIST", Dict("1", Dict("HERO_ID", "1", "HERO_PRODUCTTABLE_ID", "knight_man_1", "HERO_EXP", 0L, "MY_BGHEROTEMPLE_ID", "10")));
            using (var village = new StartTitleTests.Village(MiniJSON.Json.Serialize(newPlayer)))
            {
                JobsHost.AddWindow<PlaceHeroWindow>("GUIPrefabs/Windows/PlaceHeroWindow", w =>
                {
                    w.heroListComponentPrefab = HeroListPrefab();
                    w.gameObject.AddComponent<ControlModel>();
                    HeroEquipmentListInfo slots = w.heroEquipmentListInfo;
                    slots.equippedList = JobsHost.Objects(slots.gameObject, "Slot", 5);
                    slots.equipmentTextureList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UITexture>());
                    slots.equipmentSpriteBgList = Array.ConvertAll(slots.equippedList, slot => slot.AddComponent<UISprite>());
                    slots.equipmentLevelList = JobsHost.Many<HeroEquipmentLevelInfo>(slots.gameObject, "Level", 5);
                    slots.equipmentDefaultSpriteList = Array.ConvertAll(JobsHost.Objects(slots.gameObject, "Locked", 5), slot => slot.AddComponent<UISprite>());
                });
                JobsHost.AddWindow<BattleWindow>("GUIPrefabs/Windows/BattleWindow", w =>
                {
                    w.battleWindowHeroComponents = JobsHost.Many<BattleWindowHeroComponent>(w.gameObject, "HeroSlot", 3);
                    foreach (BattleWindowHeroComponent slot in w.battleWindowHeroComponents)
                    {
                        slot.equipList = JobsHost.Objects(slot.gameObject, "Equip", 4);
                        slot.equipUITextureList = JobsHost.Many<UITexture>(slot.gameObject, "EquipTexture", 4);
                        slot.equipBackgroundList = JobsHost.Many<UISprite>(slot.gameObject, "EquipBackground", 4);
                        slot.equipItemLevelList = JobsHost.Many<UILabel>(slot.gameObject, "EquipLevel", 4);
                    }
                    w.troopGrid.transform.SetParent(w.troopPanel.transform, false);
                    w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow");
                });
                NguiController.instance.buildHud.SendMessage("OnClickBattleWindowButton");
                BattleWindow battle = Assert.IsType<BattleWindow>(WindowManager.instance.curWindow);
                Assert.Equal("1", battle.battleWindowHeroComponents[0].heroObject.id);

                battle.battleWindowHeroComponents[0].gameObject.SendMessage("OnClickPlaceHeroButton");
                PlaceHeroWindow window = Assert.IsType<PlaceHeroWindow>(WindowManager.instance.curWindow);
                Assert.Same(Player.bgData.GetBgObject("10"), window.heroTemple);
                Assert.Equal("1", window.selectedHero.id);
            }
        }

        // A damage-over-time skill cast in an attack, its spots made as the skill's prefab holds them:
        // one over the builder's hut with no effects, one over the town hall with two, several hits
        // allowed. Its one tick in its life hits each building once, whatever its spot's effects.
        [Fact]
        public void HeroSkill_DotDamageHitsEachBuildingOncePerTickWhateverItsSpotsEffects()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsAttackTests.EnterAttack(village);
                BgObject hut = Player.enemyPlayerData.bgData.GetBgObject("2"), hall = Player.enemyPlayerData.bgData.GetBgObject("1");
                int hutHp = ((global::Player.Common.Interface.IDestructible)hut).hp, hallHp = ((global::Player.Common.Interface.IDestructible)hall).hp;
                GameObject go = new GameObject("skill_dot");
                go.SetActive(false);
                var skill = go.AddComponent<global::Player.Skill.CompSkillDotDamageOnEffect>();
                skill.allowMultipleDamage = true;
                skill.inheritRotation = false;
                foreach (var (at, effects) in new[] { (hut, 0), (hall, 2) })
                {
                    Transform spot = new GameObject("spot").transform;
                    spot.position = at.compBgObject.centerPoint;
                    spot.localScale = Vector3.one * 0.5f;
                    var spotEffects = new List<global::Player.Skill.CompSkillDotDamageOnEffect.SpotEffect>();
                    for (int i = 0; i < effects; i++)
                        spotEffects.Add(new global::Player.Skill.CompSkillDotDamageOnEffect.SpotEffect { goEffect = new GameObject("effect") });
                    skill.listSpot.Add(new global::Player.Skill.CompSkillDotDamageOnEffect.Spot { trPosition = spot, actionTime = 0, spotEffect = spotEffects });
                }
                var table = new global::Player.Skill.SkillDotDamageOnEffectTable { skillType = global::Player.Skill.SkillType.DOTDAMAGEONEFFECT, damage = 10, interval = 0.5f, lifeTime = 0.8f };
                skill.Init(Player.heroData.GetHeroObjectByHeroID("1"), table);
                skill.Arrange();

                skill.UseSkill(hut.compBgObject.centerPoint);
                Assert.True(JobsHost.StepUntil(() => !go.activeSelf, 60));

                Assert.Equal(hutHp - 10, ((global::Player.Common.Interface.IDestructible)hut).hp);
                Assert.Equal(hallHp - 10, ((global::Player.Common.Interface.IDestructible)hall).hp);
            }
        }

        // Two knights to combine, the server refusing the combine (not enough gems): the combine's
        // caller (the combine window's button) is told it failed, with no hero, and both knights stay.
        [Fact]
        public void Combine_RefusedByTheServerTellsTheCallerNoHero()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                GiveHeroes(village, ("h1", "knight_man_1", 0), ("h2", "knight_man_1", 0));
                village.Server.testAnswer = (r, p) => r.path == "/hero/combine_hero"
                    ? new KeyValuePair<int, Dictionary<string, object>>((int)JWWW.ServerErrorType.NotEnoughGem, new Dictionary<string, object>())
                    : (KeyValuePair<int, Dictionary<string, object>>?)null;
                bool told = false;
                HeroObject combined = null;

                Assert.True(Player.heroData.CombineHero(Player.heroData.GetHeroObjectByHeroID("h1"), Player.heroData.GetHeroObjectByHeroID("h2"), hero => { told = true; combined = hero; }));
                Assert.True(JobsHost.StepUntil(() => told));

                Assert.True(village.Server.Requests().Exists(r => r.path == "/hero/combine_hero"));
                Assert.Null(combined);
                Assert.NotNull(Player.heroData.GetHeroObjectByHeroID("h1"));
                Assert.NotNull(Player.heroData.GetHeroObjectByHeroID("h2"));
            }
        }

        // The knight's sword and the knight woman's in the inventory: the building menu's inventory
        // button opens the inventory window, whose grid holds a cell for each, the grade-3 hero's
        // sword first; the sort button's reverse rebuilds the cells, the knight's sword first.
        [Fact]
        public void Inventory_ACellForEachItemRebuiltInTheReversedOrder()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                Give(village, "inventoryData", Player.inventoryData.Deserialize, "VER", 100L, "INVENTORY_EQUIPMENT_ITEMS",
                    Dict("i1", Dict("UID", "i1", "PID", "knight_man_sword_1", "TYPE", "EQUIPMENT"), "i2", Dict("UID", "i2", "PID", "knight_woman_sword_1", "TYPE", "EQUIPMENT")));
                JobsHost.AddWindow<HeroInventoryWindow>("GUIPrefabs/Windows/HeroInventoryWindow", w => w.inventoryGridContentPrefab = JobsHost.Prefab<InventoryGridContent>());

                JobsHost.MenuHud().gameObject.SendMessage("OnClickHeroInventory");
                HeroInventoryWindow window = Assert.IsType<HeroInventoryWindow>(WindowManager.instance.curWindow);
                Assert.Equal(new[] { "i2", "i1" }, Array.ConvertAll(window.inventoryGrid.GetComponentsInChildren<InventoryGridContent>(), c => c.itemData.uid));
                window.gameObject.SendMessage("ReverseSortingType");
                EngineLoop.Step();
                Assert.Equal(new[] { "i1", "i2" }, Array.ConvertAll(window.inventoryGrid.GetComponentsInChildren<InventoryGridContent>(), c => c.itemData.uid));
            }
        }

        // ---- helpers (shared by the classes of this file) ----

        internal static Dictionary<string, object> Dict(params object[] keysAndValues)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2) data[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return data;
        }

        // An action log's data as the server got it.
        internal static Dictionary<string, object> Data(object log)
        {
            return ((Dictionary<string, object>)log).GetValueOrDefault("data") as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        // A part of the player's data the new player's village lacks, given as readall brings it:
        // kept in the server's state of the player, and read into the running village by the
        // program's own reader of that part.
        internal static void Give(StartTitleTests.Village village, string part, Action<Dictionary<string, object>> read, params object[] keysAndValues)
        {
            Dictionary<string, object> data = Dict(keysAndValues);
            string json = MiniJSON.Json.Serialize(data);
            village.Server.GetPlayer(JWWW.instance.uid).state[part] = data;
            read((Dictionary<string, object>)MiniJSON.Json.Deserialize(json));
        }

        // Heroes (id, product, exp) given the same way.
        internal static void GiveHeroes(StartTitleTests.Village village, params (string id, string product, int exp)[] given)
        {
            Dictionary<string, object> heroes = new Dictionary<string, object>();
            foreach (var hero in given)
                heroes[hero.id] = Dict("HERO_ID", hero.id, "HERO_PRODUCTTABLE_ID", hero.product, "HERO_EXP", (long)hero.exp);
            Give(village, "heroData", Player.heroData.Deserialize, "CREATED_HERO_COUNT", (long)heroes.Count, "HERO_INFO_LIST", heroes);
        }

        // An equipment row's prefab (HeroEquipmentComponent): a tap on the row previews the item, its
        // equip button sends OnClickEquipItem to the row, its buy button OnClickPurchaseButton.
        internal static GameObject EquipmentRowPrefab()
        {
            return EngineLoop.MakeAsset(() =>
            {
                HeroEquipmentComponent row = new GameObject("HeroEquipmentComponent").AddComponent<HeroEquipmentComponent>();
                row.gameObject.AddComponent<UIButtonMessage>();
                JobsHost.Fill(row);
                row.equipButton.AddComponent<BoxCollider>();
                UIButtonMessage equip = row.equipButton.AddComponent<UIButtonMessage>();
                equip.target = row.gameObject;
                equip.functionName = "OnClickEquipItem";
                UIButtonMessage buy = row.buyButton.AddComponent<UIButtonMessage>();
                buy.target = row.gameObject;
                buy.functionName = "OnClickPurchaseButton";
                new GameObject("Label").AddComponent<UILabel>().transform.SetParent(row.equipButton.transform, false);
                Button(row.upgradeButton);
                row.equippedLabel.AddComponent<UILabel>();
                return row.gameObject;
            });
        }

        // A hero list row's prefab (HeroListComponent): the checkbox sends its click to the row, the
        // image button repeats it.
        internal static GameObject HeroListPrefab()
        {
            return EngineLoop.MakeAsset(() =>
            {
                HeroListComponent row = new GameObject("HeroListComponent").AddComponent<HeroListComponent>();
                JobsHost.Fill(row);
                row.checkboxGo.AddComponent<UICheckbox>();
                row.checkboxGo.AddComponent<UIButtonMessage>();
                new GameObject("Tribe").AddComponent<UISprite>().transform.SetParent(row.checkboxGo.transform, false);
                new GameObject("Base").AddComponent<UISprite>().transform.SetParent(row.checkboxGo.transform, false);
                Button(row.imageButtonGo);
                row.imageButtonGo.AddComponent<UIButtonRepeatMessage>();
                return row.gameObject;
            });
        }

        // A window's prefab registered as start/ registers its own, then opened as its button opens it.
        internal static T Open<T>(object arg, Action<T> fill = null) where T : BaseWindow
        {
            JobsHost.AddWindow<T>("GUIPrefabs/Windows/" + typeof(T).Name, fill);
            return WindowManager.instance.PushWindow<T>(arg, true);
        }

        // An image button of a prefab: its sprite as a child.
        internal static UIImageButton Button(GameObject go)
        {
            GameObject background = new GameObject("Background");
            background.transform.SetParent(go.transform, false);
            UIImageButton button = go.AddComponent<UIImageButton>();
            button.target = background.AddComponent<UISprite>();
            return button;
        }
    }

    /// <summary>
    /// The shop: a shield bought with gems, and a store purchase of gems, each from its button in
    /// the shop window the build HUD opens.
    /// </summary>
    [Collection("Engine")]
    public class JobsShopTests
    {
        static PlayerData Player { get { return JobsHeroTests.Player; } }

        // The build HUD's shield button opens the shop at its shields; the shield's button asks to
        // pay its 100 gems and the popup's first button buys it: the server is asked, the gems are
        // spent, the shield runs for its day and the HUD shows its time left.
        [Fact]
        public void Shield_BoughtWithGemsFromTheHudsShieldShop()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                JobsHost.AddWindow<ShopWindow>("GUIPrefabs/Windows/ShopWindow", w =>
                {
                    Shop(w);
                    w.shopShieldGridContentPrefab = ShieldItemPrefab();
                });
                int gems = Player.basicData.gem;

                NguiController.instance.buildHud.SendMessage("OnClickShieldShop");
                ShopShieldProductItem item = WindowManager.instance.GetWindow<ShopWindow>().productGrid.GetComponentInChildren<ShopShieldProductItem>();
                Assert.Equal("100", item.productFrontLabels[1].text);
                Assert.Equal("Cooldown 2d 0h", item.productFrontLabels[2].text); // no cooldown running: its full length
                Assert.Equal("Keeps attackers off your village for a day.", item.backDesc.text);
                item.productButton.gameObject.SendMessage("OnClickShopProductButton");
                PopupManager.instance.curPopup.gameObject.SendMessage("OnClickFirstButton");
                Assert.True(JobsHost.StepUntil(() => Player.basicData.gem != gems));

                Server.Received sent = village.Server.Requests().FindLast(r => r.path == "/shop/purchase/shield");
                Assert.Equal("2001", sent.data["productId"]);
                Assert.Equal(gems - 100, Player.basicData.gem);
                long left = Player.basicData.shieldEndTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                Assert.InRange(left, JWWW.TIME_VALUE_MILLISECOND_DAY - 60000, JWWW.TIME_VALUE_MILLISECOND_DAY);
                Assert.Equal(JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(left, false),
                    NguiController.instance.buildHud.GetComponent<BuildHud>().remainShieldTime.text);
            }
        }

        // A store purchase, started by the gem pack's button in the shop the HUD's gem button opens:
        // IAPManager asks the server for a transaction and, with the shipped settings' market (the
        // editor's: no store on this host), sends the purchase without a store receipt. The server
        // takes it as unpaid: no gems or VIP points are granted, the purchase error is shown and
        // the kept pending purchase is dropped.
        [Fact]
        public void StorePurchase_UnpaidGrantsNothing()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                Assert.Equal(JWWW.MyIni.MarketType.EDITOR, JWWW.instance.myIni.marketType);
                JobsHost.AddPopup<SystemOneButtonPopup>("GUIPrefabs/Popups/SystemOneButtonPopup");
                JobsHost.AddWindow<ShopWindow>("GUIPrefabs/Windows/ShopWindow", w =>
                {
                    Shop(w);
                    w.shopGemGridContentPrefab = GemItemPrefab();
                });
                int gems = Player.basicData.gem;
                long vip = Player.vipData.vipPointAdded;

                NguiController.instance.buildHud.SendMessage("OnClickGemStore", null, SendMessageOptions.RequireReceiver);
                ShopGemProductItem item = WindowManager.instance.GetWindow<ShopWindow>().productGrid.GetComponentInChildren<ShopGemProductItem>();
                Assert.Equal("100", item.productFrontLabels[2].text);
                item.productButton.gameObject.SendMessage("OnClickShopProductButton");
                Assert.True(JobsHost.StepUntil(() => PopupManager.instance.IsPopupActive()));

                List<Server.Received> sent = village.Server.Requests();
                Server.Received log = sent.Find(r => r.path == "/shop/purchase/log");
                Server.Received purchase = sent.Find(r => r.path == "/shop/purchase/gem");
                Assert.Equal(1001L, Convert.ToInt64(log.data["productId"]));
                Assert.Equal(1001L, Convert.ToInt64(purchase.data["productId"]));
                Assert.StartsWith(JWWW.instance.uid + "-", (string)purchase.data["tid"]);
                Assert.Equal("", purchase.data["token"]);
                Assert.Equal(gems, Player.basicData.gem);
                Assert.Equal(vip, Player.vipData.vipPointAdded);
                SystemOneButtonPopup error = Assert.IsType<SystemOneButtonPopup>(PopupManager.instance.curPopup);
                Assert.Equal("Purchase failed", error.titleLabel.text);
                Assert.False(PlayerPrefs.HasKey("savePurchasedItem"));
            }
        }

        // ---- helpers ----

        // The shop window's prefab: the close button sends its message, the product list scrolls,
        // each category's new-building count sits in its own badge.
        internal static void Shop(ShopWindow w)
        {
            w.closeButton.AddComponent<UIButtonMessage>();
            w.subWindow.AddComponent<UIDraggablePanel>();
            foreach (UILabel count in new[] { w.attackNewBgCount, w.defenseNewBgCount, w.resourceNewBgCount })
            {
                GameObject badge = new GameObject(count.name + "Badge");
                badge.transform.SetParent(w.transform, false);
                count.transform.SetParent(badge.transform, false);
            }
        }

        // A shop tile's prefab: its labels, its face and its button (typed T) as a child.
        static GameObject ShieldItemPrefab()
        {
            return EngineLoop.MakeAsset(() =>
            {
                ShopShieldProductItem item = new GameObject("ShopShieldProductItem").AddComponent<ShopShieldProductItem>();
                item.productFrontLabels = JobsHost.Many<UILabel>(item.gameObject, "Label", 3);
                item.buttonComponents = new[] { new GameObject("Front") };
                item.buttonComponents[0].transform.SetParent(item.transform, false);
                JobsHost.Fill(item);
                return item.gameObject;
            });
        }

        static GameObject GemItemPrefab()
        {
            return EngineLoop.MakeAsset(() =>
            {
                ShopGemProductItem item = new GameObject("ShopGemProductItem").AddComponent<ShopGemProductItem>();
                GameObject price = new GameObject("Price");
                price.transform.SetParent(item.transform, false);
                item.productFrontLabels = JobsHost.Many<UILabel>(price, "Label", 3);
                JobsHost.Fill(item);
                return item.gameObject;
            });
        }
    }

    /// <summary>
    /// Rewards: an inbox item claimed, a daily mission's reward, an achievement's reward and a
    /// wish at the cloud altar, each from its button in the village the start brings up.
    /// </summary>
    [Collection("Engine")]
    public class JobsRewardTests
    {
        static PlayerData Player { get { return JobsHeroTests.Player; } }

        static long Now { get { return JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); } }

        // Mail of 20 gems and a hero gift reach the server's inbox; once the inbox's refresh time has
        // passed, the HUD's inbox button reads them and opens the inbox, each row's receive button
        // claims its item; the server gives the items up, the gems are added, the knight joins the
        // player's heroes (here and on the server) and the items leave the player's inbox.
        [Fact]
        public void Inbox_ServerItemClaimedFromItsRow()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                Dictionary<string, object> mail = JobsHeroTests.Dict("INBOX_ITEMS", JobsHeroTests.Dict("m1", JobsHeroTests.Dict(
                    "ID", "m1", "CTIME", Now - 60000, "ETIME", Now + JWWW.TIME_VALUE_MILLISECOND_DAY,
                    "TITID", "CUSTOM", "TITLE", "Gift", "STRID", "CUSTOM", "MESSAGE", "Gems for you", "ITEM", JobsHeroTests.Dict("TYPE", "GEM", "CNT", 20)), "m2", JobsHeroTests.Dict(
                    "ID", "m2", "CTIME", Now - 60000, "ETIME", Now + JWWW.TIME_VALUE_MILLISECOND_DAY,
                    "TITID", "CUSTOM", "TITLE", "Hero", "STRID", "CUSTOM", "MESSAGE", "A knight for you", "ITEM", JobsHeroTests.Dict("TYPE", "HERO_GIFT", "TID", "knight_man_1", "GT", "NORMAL_HERO"))));
                village.Server.GetPlayer(JWWW.instance.uid).state["serverInboxData"] = mail;
                JobsHost.AddWindow<InboxWindow>("GUIPrefabs/Windows/InboxWindow", w =>
                {
                    // The tabs start hidden (the window shows one when it opens).
                    w.inboxTab.SetActive(false);
                    w.eventTab.SetActive(false);
                    w.inboxListComponentPrefab = JobsHost.Prefab<InboxListComponent>();
                });
                JobsHost.AddWindow<HeroSummonResultWindow>("GUIPrefabs/Windows/HeroSummonResultWindow");
                int gems = Player.basicData.gem;

                // The server inbox is read again at most once a refresh interval (InboxData's timer).
                Assert.True(JobsHost.StepUntil(() => !TimerManager.instance.IsTimerExist("serverInboxRefreshTimerKey"), (ConfigDataTable.instance.serverInboxRefreshInterval + 1) * 30));
                NguiController.instance.buildHud.SendMessage("OnClickInboxButton");
                Assert.True(JobsHost.StepUntil(() => WindowManager.instance.curWindow is InboxWindow));
                InboxListComponent[] rows = WindowManager.instance.GetWindow<InboxWindow>().inboxItemListGrid.GetComponentsInChildren<InboxListComponent>();
                Array.Find(rows, r => r.nameLabel.text == "Gift").gameObject.SendMessage("OnClickReceiveButton");
                Assert.True(JobsHost.StepUntil(() => Player.basicData.gem != gems));
                Array.Find(rows, r => r.nameLabel.text == "Hero").gameObject.SendMessage("OnClickReceiveButton");
                Assert.True(JobsHost.StepUntil(() => WindowManager.instance.curWindow is HeroSummonResultWindow));

                Assert.Equal("m1", village.Server.Requests().FindLast(r => r.path == "/inbox/get_item").data["inbox_uid"]);
                Assert.Equal("m2", village.Server.Requests().FindLast(r => r.path == "/hero/summon_hero_by_gift").data["inbox_item_id"]);
                Assert.Equal(gems + 20, Player.basicData.gem);
                HeroObject hero = Assert.Single(Player.heroData.heroObjects);
                Assert.Equal("knight_man_1", hero.heroProductTable.id);
                Dictionary<string, object> kept = (Dictionary<string, object>)((Dictionary<string, object>)Part(village, "heroData")["HERO_INFO_LIST"])[hero.id];
                Assert.Equal("knight_man_1", kept["HERO_PRODUCTTABLE_ID"]);
                Assert.Empty(Player.inboxData.GetInboxItemList());
                Assert.Empty((Dictionary<string, object>)mail["INBOX_ITEMS"]);
            }
        }

        // A mail of gems whose custom message has braces: the inbox, read again, shows it in its row as sent.
        [Fact]
        public void Inbox_CustomMessageWithBracesShownInItsRow()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                village.Server.GetPlayer(JWWW.instance.uid).state["serverInboxData"] = JobsHeroTests.Dict("INBOX_ITEMS", JobsHeroTests.Dict("m1", JobsHeroTests.Dict(
                    "ID", "m1", "CTIME", Now - 60000, "ETIME", Now + JWWW.TIME_VALUE_MILLISECOND_DAY,
                    "TITID", "CUSTOM", "TITLE", "Gift", "STRID", "CUSTOM", "MESSAGE", " for you {Summer event}", "ITEM", JobsHeroTests.Dict("TYPE", "GEM", "CNT", 20))));

                bool read = false;
                Player.inboxData.RefreshServerInboxData(() => read = true, true);
                Assert.True(JobsHost.StepUntil(() => read));
                InboxListComponent row = UnityEngine.Object.Instantiate(JobsHost.Prefab<InboxListComponent>()).GetComponent<InboxListComponent>();
                Assert.True(row.Init(Assert.Single(Player.inboxData.GetInboxItemList())));
                Assert.EndsWith(" for you {Summer event}", row.descLabel.text);
            }
        }

        // Today's missions as the server holds them, the hero summon done: the daily mission
        // button reads them and opens the window, the mission's receive button claims its reward;
        // the server is asked for that mission, it shows as rewarded and its 500 nectar wait in
        // the inbox.
        [Fact]
        public void DailyMission_CompletedMissionsRewardToTheInbox()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                village.Server.GetPlayer(JWWW.instance.uid).state["dailyMissionData"] = JobsHeroTests.Dict(
                    "VER", 100L, "REFRESH_TS", Now + JWWW.TIME_VALUE_MILLISECOND_DAY, "IS_REWARDED", false, "RESET_COUNT", 0L,
                    "LIST", JobsHeroTests.Dict("DM01", JobsHeroTests.Dict("COUNT", 0L, "IS_REWARDED", false), "DM02", JobsHeroTests.Dict("COUNT", 1L, "IS_REWARDED", false)));
                JobsHost.AddWindow<DailyMissionWindow>("GUIPrefabs/Windows/DailyMissionWindow", w =>
                {
                    JobsHeroTests.Button(w.resetButtonGo);
                    w.dailyMissionComponentPrefab = JobsHost.Prefab<DailyMissionComponent>(fill: c => c.rewardComponentPrefab = JobsHost.Prefab<DailyMissionRewardComponent>());
                });

                JobsHost.MenuHud().gameObject.SendMessage("OnClickDailyMissionButton");
                Assert.True(JobsHost.StepUntil(() => WindowManager.instance.curWindow is DailyMissionWindow));
                DailyMissionComponent summon = Array.Find(WindowManager.instance.GetWindow<DailyMissionWindow>().componentGrid.GetComponentsInChildren<DailyMissionComponent>(),
                    c => c.dailyMissionItem.id == "DM02");
                summon.gameObject.SendMessage("OnClickReceiveButton");
                Assert.True(JobsHost.StepUntil(() => summon.dailyMissionItem.isRewarded));

                Assert.Equal("DM02", village.Server.Requests().FindLast(r => r.path == "/dailymission/get_reward").data["dailymission_id"]);
                Assert.True(summon.doneStepGo.activeSelf);
                InboxItemNectar reward = Assert.IsType<InboxItemNectar>(Assert.Single(Player.inboxData.GetInboxItemList()));
                Assert.Equal(500, reward.count);
            }
        }

        // The server's record of the town-hall achievement, its first star reached: the HUD's
        // achievement button lists it with its reward to claim, the claim button takes it; the
        // 5 gems go to the inbox, its row reading the reward's reason and the gems; the player gains
        // the star's exp, the star shows and the claim is synced to the server.
        [Fact]
        public void Achievement_StarsRewardClaimed()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                JobsHeroTests.Give(village, "achievementData", Player.achievementData.Deserialize, "VER", 101L, "ACHIEVEMENT_PROGRESS_LIST",
                    JobsHeroTests.Dict("upgrade_townhall", JobsHeroTests.Dict("COUNT", 1L, "STEP", 0L, "IS_COMPLETE", true)));
                JobsHost.AddWindow<AchievementWindow>("GUIPrefabs/Windows/AchievementWindow", w => w.achievementComponentPrefab = JobsHost.Prefab<AchievementComponent>(fill: c =>
                {
                    c.starGos = JobsHost.Objects(c.gameObject, "Object", 3);
                    c.starAnimationGos = JobsHost.Objects(c.gameObject, "Object", 3);
                }));
                int exp = Player.basicData.exp;

                NguiController.instance.buildHud.SendMessage("OnClickAchievementButton");
                AchievementComponent row = WindowManager.instance.GetWindow<AchievementWindow>().componentGrid.GetComponentInChildren<AchievementComponent>();
                Assert.True(row.claimRewardButtonGo.activeSelf);
                row.gameObject.SendMessage("OnClickClaimButton");
                Assert.True(JobsHost.StepUntil(() => row.starGos[0].activeSelf));

                InboxItemGem reward = Assert.IsType<InboxItemGem>(Assert.Single(Player.inboxData.GetInboxItemList()));
                Assert.Equal(5, reward.count);
                InboxListComponent inboxRow = UnityEngine.Object.Instantiate(JobsHost.Prefab<InboxListComponent>()).GetComponent<InboxListComponent>();
                Assert.True(inboxRow.Init(reward));
                Assert.Equal("Achievement reward: 5 gems", inboxRow.descLabel.text);
                Assert.Equal(exp + 10, Player.basicData.exp);
                Assert.False(row.claimRewardButtonGo.activeSelf);
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/sync/sync_gamedata"
                    && ((List<object>)r.data["action_logs"]).Exists(log => Equals(JobsHeroTests.Data(log).GetValueOrDefault("ACHIEVEMENT_ID"), "upgrade_townhall"))), 1500));
            }
        }

        // A level-1 cloud altar: its menu button opens the altar, the wish button spends the wish's
        // 300 nectar, syncs and prays; the stand-in draws one of the altar's level-1 items into the
        // player's server inbox, the wish time is kept, the result popup shows the item and the
        // inbox, read again, holds it, its row naming it. Each wish takes one of the altar's three.
        [Fact]
        public void CloudAltar_WishSpendsNectarShowsTheDrawnItemAndGrantsIt()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                // The altar, as readall would bring it: kept among the server's buildings of the
                // player, and read into the village by the program's own BgData reader.
                Dictionary<string, object> bgData = Part(village, "bgData");
                bgData["CREATED_BGOBJECT_COUNT"] = 10L;
                ((Dictionary<string, object>)bgData["BGOBJECTS"])["10"] = JobsHeroTests.Dict("UID", "10", "PID", 901L, "TC", new List<object> { 32L, 20L });
                Player.bgData.Deserialize((Dictionary<string, object>)MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(JobsHeroTests.Dict(
                    "VER", 101L, "CREATED_BGOBJECT_COUNT", 10L, "BGOBJECTS", JobsHeroTests.Dict("10", ((Dictionary<string, object>)bgData["BGOBJECTS"])["10"])))));
                JobsHost.AddPopup<CloudAltarResultPopup>("GUIPrefabs/Popups/CloudAltarResultPopup");
                JobsHost.AddWindow<CloudAltarWindow>("GUIPrefabs/Windows/CloudAltarWindow", w => w.cloudAltarItemComponentPrefab = JobsHost.Prefab<CloudAltarItemComponent>());
                Player.bgData.StoreNectar(300, out int _); // the new player's 500 pays one wish: enough for two
                int nectar = Player.bgData.totalNectar;

                JobsHost.MenuHud().gameObject.SendMessage("OnClickCloudAltar");
                CloudAltarWindow window = WindowManager.instance.GetWindow<CloudAltarWindow>();
                Assert.Equal("300", window.requiredNectarlabel.text);
                Assert.Equal("3 / 3", window.summonCountLabel.text);
                window.gameObject.SendMessage("OnClickSummonButton");
                Assert.True(JobsHost.StepUntil(() => PopupManager.instance.IsPopupActive()));
                Assert.True(JobsHost.StepUntil(() => window.summonCountLabel.text == "2 / 3", 3), window.summonCountLabel.text);

                List<Server.Received> sent = village.Server.Requests();
                Assert.True(sent.FindLastIndex(r => r.path == "/sync/sync_gamedata") < sent.FindIndex(r => r.path == "/cloudaltar/pray"));
                Assert.Equal(nectar - 300, Player.bgData.totalNectar);
                Assert.Equal(Convert.ToInt64(Part(village, "basicData")["ALTAR_LAST_SUMMON_TIME"]), Player.basicData.summonCloudAltarBaseTime);
                Dictionary<string, object> item = (Dictionary<string, object>)((Dictionary<string, object>)Assert.Single(
                    (Dictionary<string, object>)Part(village, "serverInboxData")["INBOX_ITEMS"]).Value)["ITEM"];
                global::Player.Bg.BgCloudAltarItemListTable drawn = Assert.Single(global::Player.Bg.BgTable.instance.GetCloudAltarItemListTableList(1), t => t.itemType.ToString() == (string)item["TYPE"]);
                Assert.Equal(drawn.itemCount, Convert.ToInt32(item["CNT"]));
                // The popup shows the drawn item as the program shows that item.
                UILabel shown = new GameObject("Shown").AddComponent<UILabel>();
                NguiController.instance.SetItemInfo(new GameObject("Texture").AddComponent<UITexture>(), new GameObject("Sprite").AddComponent<UISprite>(), shown, drawn.GetProductItemInfo());
                Assert.Equal(shown.text, Assert.IsType<CloudAltarResultPopup>(PopupManager.instance.curPopup).itemLabel.text);
                Assert.True(window.uiButtonSummon.isEnabled);

                bool read = false;
                Player.inboxData.RefreshServerInboxData(() => read = true);
                Assert.True(JobsHost.StepUntil(() => read));
                InboxItem got = Assert.Single(Player.inboxData.GetInboxItemList(), i => i.type == drawn.itemType);
                InboxListComponent row = UnityEngine.Object.Instantiate(JobsHost.Prefab<InboxListComponent>()).GetComponent<InboxListComponent>();
                Assert.True(row.Init(got));
                Assert.Equal("You got", row.nameLabel.text);
                Assert.Contains(drawn.itemCount.ToString("#,0"), row.descLabel.text);

                window.gameObject.SendMessage("OnClickSummonButton");
                Assert.True(JobsHost.StepUntil(() => window.summonCountLabel.text == "1 / 3"), window.summonCountLabel.text);
                Assert.Equal(nectar - 600, Player.bgData.totalNectar);
            }
        }

        // The server's daily login reward holds three boxes, fewer than the nine the window shows:
        // the HUD's daily reward button asks for it, no window opens and the progress dialog the
        // request put up goes away.
        [Fact]
        public void DailyReward_FewerThanNineBoxesHidesTheProgressDialog()
        {
            using (var village = new StartTitleTests.Village())
            {
                Assert.True(StartScene.VillageUp);
                // The NguiHud scene's progress dialog: the indicator it shows and hides.
                NguiController.instance.progressDialog = new GameObject("ProgressDialog");
                ProgressDialog progress = NguiController.instance.progressDialog.AddComponent<ProgressDialog>();
                progress.progressObj = new GameObject("Progress");
                village.Server.testAnswer = (r, p) => r.path == "/game/dailyreward"
                    ? new KeyValuePair<int, Dictionary<string, object>>(0, JobsHeroTests.Dict("rewards", JobsHeroTests.Dict("max_select_box", 1L, "continuous_cnt", 1L, "cnt", 1L,
                        "box", JobsHeroTests.Dict("0", JobsHeroTests.Dict("gold", 100L), "1", JobsHeroTests.Dict("nectar", 100L), "2", JobsHeroTests.Dict("gem", 1L)))))
                    : (KeyValuePair<int, Dictionary<string, object>>?)null;
                long answered = JWWW.instance.lastNetworkSuceededTime;

                NguiController.instance.buildHud.SendMessage("OnClickDailyRewardButton");
                Assert.True(progress.progressObj.activeSelf);
                Assert.True(JobsHost.StepUntil(() => JWWW.instance.lastNetworkSuceededTime != answered));

                List<Server.Received> sent = village.Server.Requests();
                Assert.Equal("/game/dailyreward", sent[sent.Count - 1].path);
                Assert.False(WindowManager.instance.curWindow is DailyRewardWindow);
                Assert.False(progress.progressObj.activeSelf);
            }
        }

        // ---- helpers ----

        static Dictionary<string, object> Part(StartTitleTests.Village village, string name)
        {
            return (Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state[name];
        }
    }
}
