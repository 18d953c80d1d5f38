/*
 * Loads a village into a PlayerData from server-shaped dictionaries, using the shipped tables, and
 * checks the results of storing, spending, upgrading, training, research, gem pricing and the
 * table check. The constructor points resource loading at the shipped folder, builds the manager
 * and UI objects, adds the tables and creates Main with this test's PlayerData. Dispose undoes
 * these steps for the next test. Each test builds buildings with Building and Storage, passes them
 * to LoadVillage and then asserts on the loaded state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The village's rules the build and troop jobs rest on, where those jobs take only the allowed path: the
    /// building count per town hall level, storing and spending across storages, the upgrade's refusals, upgrades
    /// and research finished while away, the barrack's refusals and the table tamper check. Tables are the shipped
    /// ones in Resources/Table; the managers are scene objects as the program's start makes them.
    /// </summary>
    [Collection("Engine")]
    public class VillageTests : IDisposable
    {
        /// <summary>
        /// The folder next to the test binary; its Table subfolder is what ForgetTables walks.
        /// </summary>
        static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>
        /// Saved before the constructor changes them so Dispose can put them back.
        /// </summary>
        readonly string _oldResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
        readonly string _oldLanguage = PlayerPrefs.GetString("LanguageCode", string.Empty);
        /// <summary>
        /// The player every test loads into; it is also set as Main's player data, so code that
        /// reaches the player through Main sees this object.
        /// </summary>
        readonly PlayerData _player;

        public VillageTests()
        {
            // If any step fails, Dispose undoes what was already done and the exception is
            // rethrown, because xUnit never calls Dispose on an instance whose constructor threw.
            try
            {
                // Set before ForgetTables and the table adds, so both work on the shipped folder.
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Shipped);
                ForgetTables();
                // Touching the instance creates it; Now reads its server timestamp.
                _ = JWWW.instance;
                PlayerPrefs.SetString("LanguageCode", "ENG");

                GameObject managers = new GameObject("Managers");
                managers.AddComponent<ResourceManager>();
                managers.AddComponent<TableManager>();
                managers.AddComponent<TileRefreshManager>();
                managers.AddComponent<TimerManager>();
                managers.AddComponent<EventManager>();
                managers.AddComponent<UnityPluginManager>();
                managers.AddComponent<FiveRocksManager>();
                GameObject ui = new GameObject("UI");
                GameObject hud = new GameObject("Hud");
                hud.transform.parent = ui.transform;
                new GameObject("BuildHud").transform.parent = hud.transform;
                ui.AddComponent<NguiController>().uiCamera = ui.AddComponent<UICamera>();
                // The tables are added before Main and the PlayerData are created.
                TableManager.instance.AddTable<LocalizationTable>();
                TableManager.instance.AddTable<OptimizationKeyTable>();
                TableManager.instance.AddTable<ConfigDataTable>();
                TableManager.instance.AddTable<BgTable>();
                TableManager.instance.AddTable<TroopTable>();
                TableManager.instance.AddTable<Player.Basic.BasicTable>();

                new GameObject("Main").AddComponent<Main>();
                _player = new PlayerData(1, true);
                Main.instance.myPlayerDataManager.playerData = _player;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // Main.instance is cleared so the next test's Main is the new one. The resources
            // variable is restored last so ForgetTables still unloads from the shipped folder.
            EngineLoop.UnloadScene();
            Main.instance = null;
            PlayerPrefs.SetString("LanguageCode", _oldLanguage);
            ForgetTables();
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _oldResources);
        }

        // The engine keeps loaded text assets by path: no other test's table of the same name is
        // read here, and these are not left behind for other tests.
        static void ForgetTables()
        {
            // Each file's name without its extension becomes the load path, so Table/X.txt is
            // unloaded as "Table/X".
            foreach (string file in Directory.GetFiles(Path.Combine(Shipped, "Table")))
                Resources.UnloadAsset(Resources.Load("Table/" + Path.GetFileNameWithoutExtension(file), typeof(TextAsset)));
        }

        /// <summary>
        /// UID is the key, PID the product id and TC the tile position [x, y]. Extra pairs are
        /// written after these, so an extra with one of these keys replaces it.
        /// </summary>
        static Dictionary<string, object> Building(string uid, int productId, int x, int y, params (string key, object value)[] more)
        {
            var bg = new Dictionary<string, object> { { "UID", uid }, { "PID", productId }, { "TC", new List<object> { x, y } } };
            foreach (var (key, value) in more) bg[key] = value;
            return bg;
        }

        /// <summary>
        /// Storages sit on row 2 at the given column. GOLD and NECTAR are written after the extras,
        /// so they win over an extra with the same key.
        /// </summary>
        static Dictionary<string, object> Storage(string uid, int productId, int x, int gold, int nectar, params (string key, object value)[] more)
        {
            var bg = Building(uid, productId, x, 2, more);
            bg["GOLD"] = gold;
            bg["NECTAR"] = nectar;
            return bg;
        }

        /// <summary>
        /// Tests subtract fixed offsets from this to place start times in the past.
        /// </summary>
        static long Now { get { return JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); } }

        /// <summary>
        /// Fills the player from server data the way the login reply does, then arranges it.
        /// Barbarians are at level 1.
        /// </summary>
        void LoadVillage(params Dictionary<string, object>[] buildings)
        {
            // Keyed by UID, so a repeated UID keeps only the last building, while
            // CREATED_BGOBJECT_COUNT still counts every argument.
            var objects = new Dictionary<string, object>();
            foreach (var b in buildings) objects[(string)b["UID"]] = b;
            var data = new Dictionary<string, object>
            {
                { "troopData", new Dictionary<string, object> {
                    { "TROOP_LEVEL_LIST", new Dictionary<string, object> { { "BARBARIAN", 1 } } },
                    { "TROOPOBJECTS", new Dictionary<string, object>() },
                    { "TROOPOBJECTS_IN_TROJANHORSE", new Dictionary<string, object>() } } },
                { "bgData", new Dictionary<string, object> { { "VER", 101 }, { "CREATED_BGOBJECT_COUNT", buildings.Length }, { "BGOBJECTS", objects } } },
            };
            // Deserialize then ArrangeData. The finished-upgrade and research tests see their
            // results right after this, with no timer run.
            _player.Deserialize(data);
            _player.bgData.ArrangeData();
        }

        [Fact]
        public void VillageCountTableOfTheTownHallLevelRefusesOneMore()
        {
            // With only the town hall and one gold storage, the count for this town hall level
            // already allows no further gold storage.
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 201, 2, 0, 0));

            Assert.False(_player.bgData.CanCreateBgObject(BgType.GOLDSTORAGE));
        }

        [Fact]
        public void VillageStoringGoldFillsEveryStorageAndReturnsTheOverflow()
        {
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 201, 2, 400, 0), Storage("3", 201, 6, 0, 0));
            BgData bgData = _player.bgData;

            // 400 is already stored and the two storages hold 2000 together, so 1600 fits and 2000
            // − 1600 = 400 comes back.
            bgData.StoreGold(2000, out int remaining);

            Assert.Equal(400, remaining);
            Assert.Equal(2000, bgData.totalGold);
            Assert.True(bgData.isGoldStorageFull);
        }

        [Fact]
        public void VillageSpendingGoldIsRefusedWhenTooLittleIsStored()
        {
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 201, 2, 400, 0), Storage("3", 201, 6, 1000, 0));
            BgData bgData = _player.bgData;

            // 400 + 1000 = 1400 stored, so 1500 is refused and nothing changes. 1000 is then
            // taken, leaving 400, and the sum of the two storages must match that total.
            Assert.False(bgData.SpendGold(1500));
            Assert.Equal(1400, bgData.totalGold);
            Assert.True(bgData.SpendGold(1000));
            Assert.Equal(400, bgData.totalGold);
            Assert.Equal(400, ((BgStorage)bgData.GetBgObject("2")).gold + ((BgStorage)bgData.GetBgObject("3")).gold);
        }

        [Fact]
        public void VillageUpgradeWithoutEnoughGoldSpendsNothing()
        {
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 201, 2, 700, 0), Storage("3", 301, 6, 0, 0), Building("4", 501, 20, 20));
            var nectarStorage = (BgStorage)_player.bgData.GetBgObject("3");

            // 700 gold is not enough for this storage's upgrade, so the refusal must leave the
            // gold total and the upgrading flag untouched.
            Assert.False(nectarStorage.Upgrade());

            Assert.Equal(700, _player.bgData.totalGold);
            Assert.False(nectarStorage.isBeingUpgraded);
        }

        [Theory]
        [InlineData(601, UpgradeResultType.FAILED)]
        [InlineData(201, UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)]
        [InlineData(301, UpgradeResultType.INSUFFICIENT_BUILDERS)]
        public void VillageUpgradeIsAllowedOnlyBelowMaxLevelTownHallAndWithABuilder(int productId, UpgradeResultType expected)
        {
            // The storage takes each row's product id. The 301 row expects the builder refusal
            // with only the town hall and the storage placed.
            LoadVillage(Building("1", 101, 10, 10), Storage("2", productId, 2, 1000, 1000));

            Assert.Equal(expected, _player.bgData.IsUpgradeAllowed(_player.bgData.GetBgObject("2")));
        }

        [Fact]
        public void VillageUpgradeFromServerDataFinishesWhenItsTimeHasPassed()
        {
            // The upgrade started 3600000 before now and is done by load time. The storage must
            // then report level 2, no upgrade running, the level 2 nectar capacity of 3000 and 10
            // experience added.
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 301, 2, 0, 0, ("UPGRADE_START_TIME", Now - 3600000)));
            var storage = (BgStorage)_player.bgData.GetBgObject("2");

            Assert.Equal(2, storage.bgProductTable.level);
            Assert.False(storage.isBeingUpgraded);
            Assert.Equal(3000, _player.bgData.totalNectarCapacity);
            Assert.Equal(10, _player.basicData.exp);
        }

        [Theory]
        [InlineData(20, 500, TrainResultType.INSUFFICIENT_CAPACITY)]
        [InlineData(0, 10, TrainResultType.INSUFFICIENT_RESOURCE)]
        public void VillageBarrackRefusesTrainingPastHousingOrNectar(int queuedBarbarians, int nectar, TrainResultType expected)
        {
            // The first row queues 20 barbarians with training stopped, and CanEnqueue must refuse
            // for housing even with 500 nectar. The second row queues nothing, and 10 nectar must
            // be refused for cost.
            var queue = new List<object>();
            if (queuedBarbarians > 0) queue.Add(new List<object> { "BARBARIAN", queuedBarbarians });
            LoadVillage(Building("1", 101, 10, 10), Storage("2", 301, 2, 0, nectar),
                Building("3", 401, 20, 20, ("TROOP_QUEUE", queue), ("TRAIN_STOP", true)));
            var barrack = (BgBarrack)_player.bgData.GetBgObject("3");
            // Called before CanEnqueue, as the barrack's window does.
            barrack.InitWindowData();

            Assert.Equal(expected, barrack.CanEnqueue(TroopType.BARBARIAN));
        }

        [Fact]
        public void VillageTroopResearchFromServerDataRaisesTheLevelWhenDone()
        {
            // Started 7200000 before now, so the level 1 barbarian ends at level 2, and the level
            // 2 row's trainNectar is 40.
            var slot = new Dictionary<string, object> { { "TYPE", "BARBARIAN" }, { "START_TS", Now - 7200000 } };
            var research = new Dictionary<string, object> { { "TROOP", new Dictionary<string, object> { { "LIST", new Dictionary<string, object> { { "1", slot } } } } } };
            LoadVillage(Building("1", 101, 10, 10), Building("2", 601, 20, 20, ("RESEARCH", research)));

            Assert.Equal(2, _player.troopData.troopLevels[TroopType.BARBARIAN]);
            Assert.False(((BgLaboratory)_player.bgData.GetBgObject("2")).isResearching);
            Assert.Equal(40, _player.troopData.GetCurrentLevelTroopProductTable(TroopType.BARBARIAN).trainNectar);
        }

        [Fact]
        public void VillageTroopResearchStaysOnWhileTheMainSlotRunsAndTheSubSlotFinishedAway()
        {
            // Slot 1 started now and is still running, while slot 2 started 7200000 ago and
            // finished away. So the archer rises to 2, but the laboratory keeps researching.
            var list = new Dictionary<string, object> {
                { "1", new Dictionary<string, object> { { "TYPE", "BARBARIAN" }, { "START_TS", Now } } },
                { "2", new Dictionary<string, object> { { "TYPE", "ARCHER" }, { "START_TS", Now - 7200000 } } } };
            var research = new Dictionary<string, object> { { "TROOP", new Dictionary<string, object> { { "SLOT", 2 }, { "LIST", list } } } };
            // The level list in LoadVillage names only the barbarian, so the archer's level 1 is
            // set here before loading.
            _player.troopData.troopLevels[TroopType.ARCHER] = 1;
            LoadVillage(Building("1", 101, 10, 10), Building("2", 601, 20, 20, ("RESEARCH", research)));

            Assert.Equal(2, _player.troopData.troopLevels[TroopType.ARCHER]);
            Assert.True(((BgLaboratory)_player.bgData.GetBgObject("2")).isResearching);
        }

        [Fact]
        public void VillageGemPriceOfAWaitPastTheMaximumIsTheSumOfItsParts()
        {
            // The gem price is computed with the tutorial marked complete.
            Main.instance.myPlayerDataManager.isTutorialComplete = true;
            Player.Basic.BasicData basic = _player.basicData;

            // 86400000 + 604800000 = 691200000, so the price of the long wait must equal the
            // prices of these two parts added.
            Assert.Equal(basic.CalculateGemByTime(86400000L) + basic.CalculateGemByTime(604800000L), basic.CalculateGemByTime(691200000L));
        }

        [Fact]
        public void VillageTableTamperCheckFindsAChangedValue()
        {
            // Every product row must first match its copy in the second table. Then one field is
            // changed in each of two rows, and both checks must fail.
            BgProductTable storage = BgTable.instance.bgProductTables[201];
            TroopProductTable barbarian = TroopTable.instance.troopProductTables[11];
            foreach (var pair in BgTable.instance.bgProductTables)
                Assert.True(BgSecure.Check(pair.Value, BgTable.instance.bgProductTables2[pair.Key]));
            foreach (var pair in TroopTable.instance.troopProductTables)
                Assert.True(TroopSecure.Check(pair.Value, TroopTable.instance.troopProductTables2[pair.Key]));

            storage.capacity = 1000000;
            barbarian.hp = 9999;

            Assert.False(BgSecure.Check(storage, BgTable.instance.bgProductTables2[201]));
            Assert.False(TroopSecure.Check(barbarian, TroopTable.instance.troopProductTables2[11]));
        }
    }
}
