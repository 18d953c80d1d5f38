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
    /// The village: buildings made by type, the player's BgData filled from server data, storage,
    /// upgrades, barrack training, research and the table tamper check. Tables come from the text
    /// files in Data/Village/Table; the managers are scene objects as the program's start makes them.
    /// </summary>
    [Collection("Engine")]
    public class VillageTests : IDisposable
    {
        readonly string _oldResources;
        readonly string _oldLanguage = PlayerPrefs.GetString("LanguageCode", string.Empty);
        readonly PlayerData _player;

        public VillageTests()
        {
            // JWWW reads its settings from the program's own resources, so it is made before the
            // resources are pointed at this test's tables.
            _ = JWWW.instance;
            _oldResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(AppContext.BaseDirectory, "Data", "Village"));
            ForgetTables();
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

        public void Dispose()
        {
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
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "Village", "Table")))
                Resources.UnloadAsset(Resources.Load("Table/" + Path.GetFileNameWithoutExtension(file), typeof(TextAsset)));
        }

        static Dictionary<string, object> Building(string uid, int productId, int x, int y, params (string key, object value)[] more)
        {
            var bg = new Dictionary<string, object> { { "UID", uid }, { "PID", productId }, { "TC", new List<object> { x, y } } };
            foreach (var (key, value) in more) bg[key] = value;
            return bg;
        }

        static Dictionary<string, object> Storage(string uid, int productId, int x, int gold, int nectar, params (string key, object value)[] more)
        {
            var bg = Building(uid, productId, x, 2, more);
            bg["GOLD"] = gold;
            bg["NECTAR"] = nectar;
            return bg;
        }

        static long Now { get { return JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); } }

        /// <summary>
        /// Fills the player from server data the way the login reply does, then arranges it.
        /// Barbarians and archers are at level 1.
        /// </summary>
        void LoadVillage(Dictionary<string, object>[] buildings, Dictionary<string, object> researchLevels = null)
        {
            var objects = new Dictionary<string, object>();
            foreach (var b in buildings) objects[(string)b["UID"]] = b;
            var data = new Dictionary<string, object>
            {
                { "troopData", new Dictionary<string, object> {
                    { "TROOP_LEVEL_LIST", new Dictionary<string, object> { { "BARBARIAN", 1 }, { "ARCHER", 1 } } },
                    { "TROOPOBJECTS", new Dictionary<string, object>() },
                    { "TROOPOBJECTS_IN_TROJANHORSE", new Dictionary<string, object>() } } },
                { "bgData", new Dictionary<string, object> { { "VER", 101 }, { "CREATED_BGOBJECT_COUNT", buildings.Length }, { "BGOBJECTS", objects } } },
            };
            if (researchLevels != null)
                data["researchData"] = new Dictionary<string, object> { { "MULTI_SEARCH", new Dictionary<string, object> { { "LIST", researchLevels } } } };
            _player.Deserialize(data);
            _player.bgData.ArrangeData();
        }

        [Theory]
        [InlineData(401, typeof(BgBarrack))]
        public void VillageCreateMakesTheClassRegisteredForTheType(int productId, Type expected)
        {
            BgObject created = BgObject.Create("1", BgTable.instance.bgProductTables[productId], _player.bgData);

            Assert.IsType(expected, created);
            Assert.Equal(BgTable.instance.bgProductTables[productId].bgType, created.bgType);
        }

        [Fact]
        public void VillageCreateGivesNullForATypeWithNoFactory()
        {
            Assert.Null(BgObject.Create("1", BgTable.instance.bgProductTables[901], _player.bgData));
        }

        [Fact]
        public void VillageServerDataPlacesCountsAndStocksBuildings()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 400, 0), Storage("3", 301, 6, 0, 250) });

            BgData bgData = _player.bgData;
            Assert.Equal(1, bgData.GetTownHallLevel());
            Assert.Equal(1, bgData.GetBgTypeCount(BgType.GOLDSTORAGE));
            Assert.Same(bgData.GetBgObject("2"), bgData.GetTile(4, 4));
            Assert.Null(bgData.GetTile(5, 5));
            Assert.Equal(400, bgData.totalGold);
            Assert.Equal(1000, bgData.totalGoldCapacity);
            Assert.Equal(250, bgData.totalNectar);
        }

        [Theory]
        [InlineData(BgType.GOLDSTORAGE, false)]
        [InlineData(BgType.NECTARSTORAGE, true)]
        public void VillageCountTableOfTheTownHallLevelLimitsNewBuildings(BgType type, bool canCreate)
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 0, 0), Storage("3", 301, 6, 0, 0) });

            Assert.Equal(canCreate, _player.bgData.CanCreateBgObject(type));
        }

        [Fact]
        public void VillagePlacingABuildingTakesItsTilesAndTheNextId()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 0, 0) });
            BgData bgData = _player.bgData;
            Assert.True(bgData.CheckAvailableTile(20, 20, 3, 3, null));

            BgTileObject cannon = bgData.CreateNewBgTileObject(BgTable.instance.bgProductTables[701], new IntVector2(20, 20), true, false);

            Assert.Equal("3", cannon.id);
            Assert.Same(cannon, bgData.GetTile(22, 22));
            Assert.False(bgData.CheckAvailableTile(21, 18, 3, 3, null));
            Assert.Equal(1, bgData.GetBgTypeCount(BgType.CANNON));
        }

        [Fact]
        public void VillageStoringGoldFillsEveryStorageAndReturnsTheOverflow()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 400, 0), Storage("3", 201, 6, 0, 0) });
            BgData bgData = _player.bgData;

            bgData.StoreGold(2000, out int remaining);

            Assert.Equal(400, remaining);
            Assert.Equal(2000, bgData.totalGold);
            Assert.True(bgData.isGoldStorageFull);
        }

        [Fact]
        public void VillageSpendingGoldIsRefusedWhenTooLittleIsStored()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 400, 0), Storage("3", 201, 6, 1000, 0) });
            BgData bgData = _player.bgData;

            Assert.False(bgData.SpendGold(1500));
            Assert.Equal(1400, bgData.totalGold);
            Assert.True(bgData.SpendGold(1000));
            Assert.Equal(400, bgData.totalGold);
            Assert.Equal(400, ((BgStorage)bgData.GetBgObject("2")).gold + ((BgStorage)bgData.GetBgObject("3")).gold);
        }

        [Fact]
        public void VillageUpgradeSpendsThePriceAndStartsTheTimer()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 1000, 0), Storage("3", 301, 6, 0, 0) });
            var nectarStorage = (BgStorage)_player.bgData.GetBgObject("3");

            Assert.True(nectarStorage.Upgrade());

            Assert.Equal(200, _player.bgData.totalGold);
            Assert.True(nectarStorage.isBeingUpgraded);
            Assert.True(TimerManager.instance.IsTimerExist("upgrade3"));
            Assert.Equal(1, nectarStorage.bgProductTable.level);
        }

        [Fact]
        public void VillageUpgradeWithoutEnoughGoldSpendsNothing()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 201, 2, 700, 0), Storage("3", 301, 6, 0, 0) });
            var nectarStorage = (BgStorage)_player.bgData.GetBgObject("3");

            Assert.False(nectarStorage.Upgrade());

            Assert.Equal(700, _player.bgData.totalGold);
            Assert.False(nectarStorage.isBeingUpgraded);
        }

        [Theory]
        [InlineData(701, UpgradeResultType.FAILED)]
        [InlineData(201, UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL)]
        [InlineData(301, UpgradeResultType.INSUFFICIENT_BUILDERS)]
        public void VillageUpgradeIsAllowedOnlyBelowMaxLevelTownHallAndWithABuilder(int productId, UpgradeResultType expected)
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", productId, 2, 1000, 1000) });

            Assert.Equal(expected, _player.bgData.IsUpgradeAllowed(_player.bgData.GetBgObject("2")));
        }

        [Theory]
        [InlineData(-3600000, 2, false)]
        [InlineData(0, 1, true)]
        public void VillageUpgradeFromServerDataFinishesWhenItsTimeHasPassed(long startFromNow, int level, bool upgrading)
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 301, 2, 0, 0, ("UPGRADE_START_TIME", Now + startFromNow)) });
            var storage = (BgStorage)_player.bgData.GetBgObject("2");

            Assert.Equal(level, storage.bgProductTable.level);
            Assert.Equal(upgrading, storage.isBeingUpgraded);
            Assert.Equal(level == 2 ? 3000 : 1000, _player.bgData.totalNectarCapacity);
            Assert.Equal(level == 2 ? 10 : 0, _player.basicData.exp);
        }

        [Fact]
        public void VillageBarrackTrainingSpendsNectarAndCancelGivesItBack()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 301, 2, 0, 500), Building("3", 401, 20, 20) });
            var barrack = (BgBarrack)_player.bgData.GetBgObject("3");
            barrack.InitWindowData();

            Assert.Equal(TrainResultType.SUCCESS, barrack.CanEnqueue(TroopType.BARBARIAN));
            barrack.EnqueueTroopTypeForTraining(TroopType.BARBARIAN);
            barrack.EnqueueTroopTypeForTraining(TroopType.BARBARIAN);

            Assert.Equal(2, barrack.totalTrainingTroopCount);
            Assert.Equal(450, _player.bgData.totalNectar);
            Assert.True(barrack.isTraining);
            Assert.True(TimerManager.instance.IsTimerExist(barrack.GetTimerID()));
            Assert.Equal(2, barrack.currentHousingSpace);

            barrack.CancelTrain(TroopType.BARBARIAN);

            Assert.Equal(1, barrack.totalTrainingTroopCount);
            Assert.Equal(475, _player.bgData.totalNectar);
            Assert.Equal(1, barrack.currentHousingSpace);
        }

        [Theory]
        [InlineData(4, TroopType.BARBARIAN, 500, TrainResultType.INSUFFICIENT_CAPACITY)]
        [InlineData(0, TroopType.ARCHER, 500, TrainResultType.INSUFFICIENT_RESOURCECAPACITY)]
        [InlineData(0, TroopType.BARBARIAN, 10, TrainResultType.INSUFFICIENT_RESOURCE)]
        public void VillageBarrackRefusesTrainingPastHousingOrNectar(int queuedArchers, TroopType troop, int nectar, TrainResultType expected)
        {
            var queue = new List<object>();
            if (queuedArchers > 0) queue.Add(new List<object> { "ARCHER", queuedArchers });
            LoadVillage(new[] { Building("1", 101, 10, 10), Storage("2", 301, 2, 0, nectar),
                Building("3", 401, 20, 20, ("TROOP_QUEUE", queue), ("TRAIN_STOP", true)) });
            var barrack = (BgBarrack)_player.bgData.GetBgObject("3");
            barrack.InitWindowData();

            Assert.Equal(expected, barrack.CanEnqueue(troop));
        }

        [Fact]
        public void VillageResearchLevelsComeFromServerData()
        {
            LoadVillage(new[] { Building("1", 101, 10, 10) }, new Dictionary<string, object> { { "FINDCOST", 2 }, { "NOTATYPE", 5 } });
            ResearchData research = _player.researchData;

            Assert.Equal(2, research.multiSearchResearchLevelDic[MultiSearchResearchType.FINDCOST]);
            Assert.Equal(2, research.GetMultiSearchResearchLevel(MultiSearchResearchType.FINDCOST));
            Assert.Null(research.GetNextUpgradeMultiSearchTable(MultiSearchResearchType.FINDCOST));
            Assert.Equal(2, research.GetNextUpgradeMultiSearchTable(MultiSearchResearchType.FINDCOUNT).level);
        }

        [Theory]
        [InlineData(1, 1, false)]
        [InlineData(2, 1, true)]
        [InlineData(2, 2, false)]
        public void VillageLaboratoryCanResearchOnlyWhatItsLevelAllows(int findCost, int findCount, bool researchable)
        {
            LoadVillage(new[] { Building("1", 101, 10, 10), Building("2", 601, 20, 20) },
                new Dictionary<string, object> { { "FINDCOST", findCost }, { "FINDCOUNT", findCount } });

            _player.researchData.CheckResearchable();

            Assert.Equal(researchable, ((BgLaboratory)_player.bgData.GetBgObject("2")).isResearchable);
        }

        [Theory]
        [InlineData(-7200000, 2, false)]
        [InlineData(0, 1, true)]
        public void VillageTroopResearchFromServerDataRaisesTheLevelWhenDone(long startFromNow, int level, bool researching)
        {
            var slot = new Dictionary<string, object> { { "TYPE", "BARBARIAN" }, { "START_TS", Now + startFromNow } };
            var research = new Dictionary<string, object> { { "TROOP", new Dictionary<string, object> { { "LIST", new Dictionary<string, object> { { "1", slot } } } } } };
            LoadVillage(new[] { Building("1", 101, 10, 10), Building("2", 601, 20, 20, ("RESEARCH", research)) });

            Assert.Equal(level, _player.troopData.troopLevels[TroopType.BARBARIAN]);
            Assert.Equal(researching, ((BgLaboratory)_player.bgData.GetBgObject("2")).isResearching);
            Assert.Equal(level == 1 ? 25 : 40, _player.troopData.GetCurrentLevelTroopProductTable(TroopType.BARBARIAN).trainNectar);
        }

        [Fact]
        public void VillageTableTamperCheckFindsAChangedValue()
        {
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
