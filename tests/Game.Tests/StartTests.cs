using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using Player.Bg;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player.Hero;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Points the engine's Resources at a temporary folder holding the given text files (a null
    /// text: no file), and afterwards forgets what was loaded from it and points back.
    /// </summary>
    sealed class StartResources : IDisposable
    {
        readonly string _previous = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
        readonly string[] _names;

        public StartResources(params string[] nameAndText)
        {
            string root = Path.Combine(Path.GetTempPath(), "start-res-" + Guid.NewGuid().ToString("N"));
            _names = new string[nameAndText.Length / 2];
            for (int i = 0; i + 1 < nameAndText.Length; i += 2)
            {
                _names[i / 2] = nameAndText[i];
                if (nameAndText[i + 1] == null) continue;
                string file = Path.Combine(root, nameAndText[i] + ".txt");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, nameAndText[i + 1]);
            }
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", root);
            try
            {
                foreach (string name in _names) Forget(name);
            }
            catch
            {
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _previous);
                throw;
            }
        }

        static void Forget(string name)
        {
            Resources.UnloadAsset(Resources.Load(name, typeof(TextAsset)));
            UnityEngine.Object any = Resources.Load(name);
            Resources.UnloadAsset(any);
            if (any is GameObject) UnityEngine.Object.DestroyImmediate(any);
        }

        public void Dispose()
        {
            foreach (string name in _names) Forget(name);
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _previous);
        }
    }

    /// <summary>
    /// The program's start through start/'s scenes and prefabs, against the game-server stand-in run
    /// in process, up to the village.
    /// </summary>
    [Collection("Engine")]
    public class StartTitleTests
    {
        /// <summary>
        /// The village brought up for a test: the game-server stand-in on a free port (named in a copy of
        /// the shipped resources' settings, which UNITY_RESOURCES_PATH points at), start/'s scenes put up and
        /// the frames stepped until the village is up, or until up holds (bounded). newPlayer, when given, is
        /// the new player's data the server starts from (as its --data file); with serverUp false the server
        /// is not started and the port stays unanswered. Dispose ends the start and the server and points the
        /// resources back, also when the set-up threw.
        /// </summary>
        public sealed class Village : IDisposable
        {
            readonly string _resourcesBefore = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            readonly string _root = Path.Combine(Path.GetTempPath(), "start-village-" + Guid.NewGuid().ToString("N"));
            public readonly Server Server;

            public Village(string newPlayer = null, bool serverUp = true, Func<bool> up = null)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string newPlayerPath = newPlayer == null ? null : _root + ".json";
                Server = new Server(port, newPlayerPath);
                try
                {
                    if (newPlayer != null) File.WriteAllText(newPlayerPath, newPlayer);
                    string shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
                    foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
                    {
                        string copy = Path.Combine(_root, Path.GetRelativePath(shipped, file));
                        Directory.CreateDirectory(Path.GetDirectoryName(copy));
                        File.Copy(file, copy);
                    }
                    string ini = Path.Combine(_root, "MyIni.txt");
                    File.WriteAllText(ini, Regex.Replace(File.ReadAllText(ini), "(?m)^serverInfoURL *=.*$", "serverInfoURL = " + Server.baseUrl + Server.ServerMessagePath));
                    Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _root);
                    Resources.UnloadAsset(Resources.Load("MyIni", typeof(TextAsset)));
                    if (serverUp) Server.Start();

                    StartScene.Register();
                    StartScene.LoadTitle();
                    Stopwatch watch = Stopwatch.StartNew();
                    up = up ?? (() => StartScene.VillageUp);
                    for (int frame = 0; !up() && frame < 3000 && watch.ElapsedMilliseconds < 60000; frame++)
                    {
                        EngineLoop.Step();
                        Thread.Sleep(1);
                    }
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                StartScene.Unload();
                Server.Dispose();
                if (Directory.Exists(_root))
                {
                    foreach (string file in Directory.GetFiles(_root, "*", SearchOption.AllDirectories))
                    {
                        string name = Path.ChangeExtension(Path.GetRelativePath(_root, file), null).Replace('\\', '/');
                        Resources.UnloadAsset(Resources.Load(name, typeof(TextAsset)));
                    }
                    Directory.Delete(_root, true);
                }
                File.Delete(_root + ".json");
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _resourcesBefore);
            }
        }

        // A village a player has lived in, as the server keeps it, its times around now (server time, ms): one of each
        // building kind the tables hold; a gold mine with gold left since an hour ago, past the harvest button's regen
        // time; the gold storage full; the cloud altar being upgraded; six barbarians training in the barrack; the
        // barbarian's research under way in the laboratory; a knight in the hero temple.
        static string LivedInVillage(long now)
        {
            return ("{'tutorialData':{'IS_COMPLETE':true},'basicData':{'LEVEL':3,'EXP':40,'TROPHY':120,'NICKNAME':'Lived','GEM':500}," +
                "'bgData':{'VER':101,'CREATED_BGOBJECT_COUNT':13,'BGOBJECTS':{" +
                "'1':{'UID':'1','PID':102,'TC':[20,20]}," +
                "'2':{'UID':'2','PID':201,'TC':[15,20],'GOLD':1000,'NECTAR':0}," +
                "'3':{'UID':'3','PID':302,'TC':[26,20],'GOLD':0,'NECTAR':1500}," +
                "'4':{'UID':'4','PID':501,'TC':[20,26]}," +
                "'5':{'UID':'5','PID':401,'TC':[14,26],'TRAIN_START_TIME':" + (now - 5000) + ",'TRAIN_ELAPSED_TIME':0,'TRAIN_STOP':false,'TROOP_QUEUE':[['BARBARIAN',6]]}," +
                "'6':{'UID':'6','PID':601,'TC':[26,26],'RESEARCH':{'TROOP':{'SLOT':1,'LIST':{'1':{'TYPE':'BARBARIAN','START_TS':" + (now - 10000) + "},'2':{'TYPE':null,'START_TS':null}}}}}," +
                "'7':{'UID':'7','PID':1001,'DOCK_ID':0,'IS_REPAIRED':true}," +
                "'8':{'UID':'8','PID':1201,'DOCK_ID':1,'IS_REPAIRED':true,'IS_REBUILT':false}," +
                "'9':{'UID':'9','PID':1301,'TC':[34,22],'IS_REPAIRED':false}," +
                "'10':{'UID':'10','PID':801,'TC':[14,14],'GOLD':300,'LASTTIME_HARVEST':" + (now - 3600000) + "}," +
                "'11':{'UID':'11','PID':901,'TC':[20,14],'UPGRADE_START_TIME':" + (now - 30000) + "}," +
                "'12':{'UID':'12','PID':1101,'TC':[26,14]}," +
                "'13':{'UID':'13','PID':1401,'TC':[32,28]}}}," +
                "'troopData':{'TROOP_LEVEL_LIST':{'BARBARIAN':1,'ARCHER':1,'BALLOON':1},'TROOPOBJECTS':{'BARBARIAN':5,'ARCHER':3},'TROOPOBJECTS_IN_TROJANHORSE':{}}," +
                "'heroData':{'CREATED_HERO_COUNT':1,'HERO_INFO_LIST':{'1':{'HERO_ID':'1','HERO_PRODUCTTABLE_ID':'knight_man_1','HERO_EXP':0,'MY_BGHEROTEMPLE_ID':'12'}}}," +
                "'serverInboxData':{'INBOX_ITEMS':{}}}").Replace('\'', '"');
        }

        // The start reaches the village of the server's user data, a lived-in one, and shows what its buildings are
        // doing: the bars of the upgrade, the training and the research, the collect button over the gold mine (red:
        // the gold storage is full) and the hero's level over the hero in the temple.
        [Fact]
        public void TitleReachesLivedInVillageOfServersUserData()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            using (Village village = new Village(LivedInVillage(now)))
            {
                Assert.True(StartScene.VillageUp);
                BgData bg = Main.instance.myPlayerDataManager.playerData.bgData;
                BgTownHall townHall = bg.cachedBgTownHall;
                Assert.Same(townHall.compBgObject.transform, StartScene.TownHall);
                Dictionary<string, object> bgData = village.Server.GetPlayer(JWWW.instance.uid).state["bgData"] as Dictionary<string, object>;
                Dictionary<string, object> saved = (bgData["BGOBJECTS"] as Dictionary<string, object>)[townHall.id] as Dictionary<string, object>;
                Assert.Equal(townHall.bgProductTable.id, Convert.ToInt32(saved["PID"]));
                List<string> paths = village.Server.Requests().ConvertAll(r => r.path);
                foreach (string path in new[] { Server.ServerMessagePath, "/auth/talvotor", "/game/readall", "/game/inboxread", "/game/events" })
                {
                    Assert.Contains(path, paths);
                }

                List<BgType> kinds = new List<BgType>();
                foreach (BgProductTable table in BgTable.instance.bgProductTables.Values) if (!kinds.Contains(table.bgType)) kinds.Add(table.bgType);
                foreach (BgType kind in kinds) Assert.NotNull(Assert.Single(bg.GetBgObjectsByBgType(kind)).compBgObject);

                Transform bars = NguiController.instance.progressbarUIParent;
                Assert.True(((BgCloudAltar)bg.GetBgObject("11")).isBeingUpgraded);
                Assert.True(((BgBarrack)bg.GetBgObject("5")).isTraining);
                Assert.True(((BgLaboratory)bg.GetBgObject("6")).isResearching);
                foreach (string bar in new[] { "UPGRADE11", "TRAIN5", "RESEARCH_TROOP6" })
                {
                    UIProgressInfo info = bars.Find(bar).GetComponent<UIProgressInfo>();
                    Assert.InRange(info.progressSlider.sliderValue, 0.001f, 0.999f);
                    Assert.NotEmpty(info.timeLabel.text);
                }

                Assert.True(bg.isGoldStorageFull);
                TouchActionButton collect = null;
                Assert.True(JobsHost.StepUntil(() => (collect = NguiController.instance.informationUiParent.GetComponentInChildren<TouchActionButton>()) != null, 30));
                Assert.Equal("HudBgMenuIcon_Gold", collect.foreground1.spriteName);
                Assert.EndsWith("Red", collect.background.target.spriteName);

                HeroObject hero = ((BgHeroTemple)bg.GetBgObject("12")).currentHero;
                Assert.NotNull(hero.compHeroObject);
                Assert.Equal("Lv 1", NguiController.instance.guildHeroInfoUIParent.GetComponentInChildren<UIHeroInfo>().labelLevel.text);
            }
        }

        // Troops kept in the trojan horse at a level the tables don't hold are left out, as the army's are, and the
        // start still reaches the village.
        [Fact]
        public void TrojanHorseTroopsOfALevelWithoutATableAreLeftOut()
        {
            string data = LivedInVillage(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).Replace("\"ARCHER\":1,", "\"ARCHER\":3,")
                .Replace("\"TROOPOBJECTS_IN_TROJANHORSE\":{}", "\"TROOPOBJECTS_IN_TROJANHORSE\":{\"ARCHER\":2}");
            using (new Village(data))
            {
                Assert.True(StartScene.VillageUp);
                Assert.All(Main.instance.myPlayerDataManager.playerData.troopData.troopObjects, t => Assert.Equal(Player.Troop.TroopType.BARBARIAN, t.troopType));
            }
        }

        // With the server unreachable the start stops at the server message: the server-error popup is up with its
        // title and the error under its text, and its button restarts, which meets the same popup again.
        [Fact]
        public void ServerUnreachableShowsTheServerErrorPopupThatRestarts()
        {
            Func<SystemOneButtonPopup> shown = () => PopupManager.instance == null || !PopupManager.instance.IsPopupActive() ? null : PopupManager.instance.curPopup as SystemOneButtonPopup;
            using (new Village(serverUp: false, up: () => shown() != null))
            {
                SystemOneButtonPopup popup = shown();
                Assert.NotNull(popup);
                Assert.True(popup.gameObject.activeInHierarchy);
                Assert.Equal(LocalizationTable.instance.GetString(LocalizationType.ServerError_Title), popup.titleLabel.text);
                string text = LocalizationTable.instance.GetString(LocalizationType.ServerError_DefaultErrorMsg) + "\n";
                Assert.StartsWith(text, popup.descLabel.text);
                Assert.True(popup.descLabel.text.Length > text.Length);
                Assert.Null(Main.instance.myPlayerDataManager.playerData);

                Main before = Main.instance;
                popup.gameObject.SendMessage("OnClickOkButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance != null && Main.instance != before && shown() != null, 600));
            }
        }

        // A resource list (the address of the settings' assetRVDUrl) without its bundle list stops the asset step at the
        // resource error popup, and its version is not kept as the one in use.
        [Fact]
        public void ResourceListWithoutItsBundlesShowsTheResourceError()
        {
            string list = Path.Combine(Path.GetTempPath(), "rvd-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(list, "{\"BuildType\":\"android\",\"Version\":4242}");
            bool had = PlayerPrefs.HasKey("CURRENT_RESOURCE_VERSION");
            int kept = PlayerPrefs.GetInt("CURRENT_RESOURCE_VERSION");
            try
            {
                using (new Village())
                {
                    JobsHost.AddPopup<OneButtonPopup>("GUIPrefabs/Popup/OneButtonPopup");
                    JWWW.instance.myIni.assetRVDUrl = list;
                    // The step that follows the server's answer to /pkginfo (this server answers it to a logged-in player only).
                    Main.instance.StartCoroutine((System.Collections.IEnumerator)typeof(Main).GetMethod("DownloadRvd", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main.instance, new object[] { "" }));
                    Assert.True(JobsHost.StepUntil(() => PopupManager.instance.IsPopupActive() && PopupManager.instance.curPopup is OneButtonPopup, 120));
                    OneButtonPopup popup = (OneButtonPopup)PopupManager.instance.curPopup;
                    Assert.Equal(LocalizationTable.instance.GetString(LocalizationType.ResourceError_Title), popup.titleLabel.text);
                    Assert.StartsWith("[2]" + LocalizationTable.instance.GetString(LocalizationType.AssetBundleErrorMessage_InfoError), popup.descLabel.text);
                    Assert.NotEqual(4242, RenriVo.AssistantSystem.AssetBundleSystem.ResourceVersionDescriptor.LoadResourceVersion());
                }
            }
            finally
            {
                File.Delete(list);
                if (had) PlayerPrefs.SetInt("CURRENT_RESOURCE_VERSION", kept);
                else PlayerPrefs.DeleteKey("CURRENT_RESOURCE_VERSION");
                PlayerPrefs.Save();
            }
        }

        // The asset bundles asked for are the build's own: an App Store build names iOS.
        [Fact]
        public void AppStoreBuildAsksForTheIosBundles()
        {
            using (Village village = new Village())
            {
                JWWW.instance.myIni.marketType = JWWW.MyIni.MarketType.APPSTORE_GLOBAL;
                JWWW.instance.myIni.downloadAssets = true;
                typeof(Main).GetMethod("InitStepAssetBundle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main.instance, null);
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/pkginfo"), 120));
                Assert.Equal("iOS", village.Server.Requests().Find(r => r.path == "/pkginfo").data["buildType"]);
            }
        }
    }

    [Collection("Engine")]
    public class StartSettingsTests : IDisposable
    {
        public StartSettingsTests()
        {
            PlayerPrefs.DeleteKey(Settings.SETTINGSHASHKEY);
            PlayerPrefs.DeleteKey("gamequality");
        }

        public void Dispose()
        {
            EngineLoop.UnloadScene();
            PlayerPrefs.DeleteKey(Settings.SETTINGSHASHKEY);
            PlayerPrefs.DeleteKey("gamequality");
        }

        static Settings LoadSettings()
        {
            if (Settings.instance != null)
            {
                UnityEngine.Object.DestroyImmediate(Settings.instance.gameObject);
            }
            new GameObject("BaseSystem").AddComponent<Settings>();
            Settings.instance.Load();
            return Settings.instance;
        }

        [Fact]
        public void KeyAbsentFromSavedRecordKeepsDefault()
        {
            PlayerPrefs.SetString(Settings.SETTINGSHASHKEY, "{\"sound\": false}");

            Settings settings = LoadSettings();

            Assert.False(settings.sound);
            Assert.True(settings.music);
            Assert.Equal(1.0f, settings.musicVolume);
            Assert.True(settings.shieldNotification);
        }
    }

    [Collection("Engine")]
    public class StartTableTests : IDisposable
    {
        const string Header = "key\tKOR\tENG\r\n";
        const string Rows =
            "AccountLinkPopUp_SubDesc2\t계정 연동\tLink to get gems\r\n" +
            "AccountLinkPopUp_SubDesc3\t계정 연결\tLink account\r\n" +
            "AchievementReward_InboxDesc\t업적 보상\tAchievement reward\r\n";

        readonly CultureInfo _culture = CultureInfo.CurrentUICulture;

        public StartTableTests()
        {
            new GameObject("BaseSystem").AddComponent<ResourceManager>();
            new GameObject("Tables").AddComponent<TableManager>();
        }

        public void Dispose()
        {
            EngineLoop.UnloadScene();
            PlayerPrefs.DeleteKey("LanguageCode");
            CultureInfo.CurrentUICulture = _culture;
        }

        [Theory]
        [InlineData(null)]
        [InlineData("XXX")]
        public void SystemLanguageUsedAndSavedWhenSavedCodeMissingOrStale(string saved)
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            if (saved != null)
            {
                PlayerPrefs.SetString("LanguageCode", saved);
            }

            using (new StartResources("Table/LocalizationTable_ENG", Header + Rows))
            {
                TableManager.instance.AddTable<LocalizationTable>();
            }

            Assert.Equal("ENG", PlayerPrefs.GetString("LanguageCode"));
            Assert.Equal("Link account", LocalizationTable.instance.GetString("AccountLinkPopUp_SubDesc3"));
        }

        [Fact]
        public void MissingTableFileLeavesTableRegisteredAndEmpty()
        {
            PlayerPrefs.SetString("LanguageCode", "JPN");
            using (new StartResources("Table/LocalizationTable_JPN", null))
            {
                TableManager.instance.AddTable<LocalizationTable>();
            }

            Assert.NotNull(TableManager.instance.GetTable<LocalizationTable>());
            Assert.Equal(string.Empty, LocalizationTable.instance.GetString("AccountLinkPopUp_SubDesc3"));
        }

        // The start's config table gives the Hades mission's continue fee from its own column (10 in
        // the shipped table), not from the troop death score beside it (5).
        [Fact]
        public void ConfigTableReadsHadesContinueCostFromItsOwnColumn()
        {
            Resources.UnloadAsset(Resources.Load("Table/ConfigDataTable", typeof(TextAsset)));
            TableManager.instance.AddTable<ConfigDataTable>();

            Assert.Equal(5, ConfigDataTable.instance.hadesPlayerTroopDeathScore);
            Assert.Equal(10, ConfigDataTable.instance.hadesContinueBasicCost);
        }
    }

    [Collection("Engine")]
    public class StartSecureValueTests : IDisposable
    {
        public void Dispose()
        {
            RenriVoUtility.hp = 0;
            PlayerPrefs.DeleteKey("attack");
        }

        [Theory]
        [InlineData(typeof(SecureInt), 8)]
        [InlineData(typeof(SecureBool), 7)]
        [InlineData(typeof(SecureFloat), 9)]
        public void ValueChangedInMemoryIsReported(Type type, int code)
        {
            RenriVoUtility.sv = 123457;
            RenriVoUtility.hp = 0;
            object secure = Activator.CreateInstance(type, new object[] { false });
            PropertyInfo value = type.GetProperty("value");
            FieldInfo raw = type.GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance);

            value.SetValue(secure, Convert.ChangeType(1, value.PropertyType));
            value.GetValue(secure);
            Assert.Equal(0, RenriVoUtility.hp);
            Assert.False(PlayerPrefs.HasKey("attack"));

            raw.SetValue(secure, Convert.ChangeType(0, raw.FieldType));
            Assert.Equal(Convert.ChangeType(0, raw.FieldType), value.GetValue(secure));
            Assert.Equal(code, RenriVoUtility.hp);
            Assert.Equal(code.ToString(), PlayerPrefs.GetString("attack"));
        }
    }
}
