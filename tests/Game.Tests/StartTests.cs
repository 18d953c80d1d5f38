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
using RenriVo.Manager;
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
        /// the frames stepped until the village is up (bounded). Dispose ends the start and the server and
        /// points the resources back, also when the set-up threw.
        /// </summary>
        public sealed class Village : IDisposable
        {
            readonly string _resourcesBefore = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            readonly string _root = Path.Combine(Path.GetTempPath(), "start-village-" + Guid.NewGuid().ToString("N"));
            public readonly Server Server;

            public Village()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Server = new Server(port);
                try
                {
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
                    Server.Start();

                    StartScene.Register();
                    StartScene.LoadTitle();
                    Stopwatch watch = Stopwatch.StartNew();
                    for (int frame = 0; !StartScene.VillageUp && frame < 3000 && watch.ElapsedMilliseconds < 60000; frame++)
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
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _resourcesBefore);
            }
        }

        [Fact]
        public void TitleReachesVillageOfServersUserData()
        {
            using (Village village = new Village())
            {
                Assert.True(StartScene.VillageUp);
                Assert.Equal(Main.GameModeType.BUILD, Main.instance.gameMode);
                Assert.Equal(Main.GameModeLoadingState.ZOOM_COMPLETE, Main.instance.gameModeLoadingState);
                BgTownHall townHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall;
                Assert.Same(townHall.compBgObject.transform, StartScene.TownHall);
                Dictionary<string, object> bgData = village.Server.GetPlayer(JWWW.instance.uid).state["bgData"] as Dictionary<string, object>;
                Dictionary<string, object> saved = (bgData["BGOBJECTS"] as Dictionary<string, object>)[townHall.id] as Dictionary<string, object>;
                Assert.Equal(townHall.bgProductTable.id, Convert.ToInt32(saved["PID"]));
                List<string> paths = village.Server.Requests().ConvertAll(r => r.path);
                foreach (string path in new[] { Server.ServerMessagePath, "/auth/talvotor", "/game/readall", "/game/inboxread", "/game/events" })
                {
                    Assert.Contains(path, paths);
                }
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
