using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LocalizationSystem;
using MiniJSON;
using Player;
using Player.Guild;
using Player.Hero;
using Player.Inbox;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Manager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Heroes, guilds, inbox, events and the shop, on the managers the program's start makes (built
    /// here by hand: the program's manager prefabs are blank on this host) and tables read from
    /// text rows by the program's own loaders.
    /// </summary>
    [Collection("Engine")]
    public class HeroGuildTests : IDisposable
    {
        // Tab-separated table rows, as the program's Table/... resources hold them.
        static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
        {
            ["OptimizationKeyTable"] = "key\treplaceKey\nHERO_ID\thid\nHERO_EXP\thx\nHERO_PRODUCTTABLE_ID\thp\nHERO_SLOT_EQUIPMENTS\theq\nMY_BGHEROTEMPLE_ID\thtm\nIS_LIMITED\thl",
            ["HeroResourceTable"] = "id\tthumbnail\trangeAttackDamageYOffset\tbone\tcontroller\nres_knight\tknight\t0.5\tbone\tctrl",
            ["HeroProductTable"] = "id\tresourceId\theroType\tgrade\thp\tname\tattackDamage\tlevel\tcoolTime\tmovementSpeed\tisGroundHero\tisAttackGround\tisAttackAir\tattackRange\tattackInterval\tattackAniTime\tsplashDamageRange\tdamageMultiplier\tfavoriteBgTargetType\tshotName\tsellPriceNectar\tpriceGem\n"
                + "knight_1\tres_knight\tknight\t1\t100\t\t10\t1\t5\t1.5\tT\tT\t\t1\t1\t0.5\t0\t1\t\t\t10\t0\n"
                + "knight_2\tres_knight\tknight\t1\t120\t\t12\t2\t5\t1.5\tT\tT\t\t1\t1\t0.5\t0\t1\t\t\t10\t0\n"
                + "knight_3\tres_knight\tknight\t1\t150\t\t15\t3\t5\t1.5\tT\tT\t\t1\t1\t0.5\t0\t1\t\t\t10\t0",
            ["HeroLevelExpTable"] = "id\tlevel\tgrade1\tgrade2\n1\t1\t0\t0\n2\t2\t100\t200\n3\t3\t250\t500",
            ["HeroMaxLevelTable"] = "baseGrade\tlevel\tlevel_transcend1\n1\t3\t4",
            ["HeroCollectionTable"] = "heroType\tcollectRewardType",
            // No buildings: the request path checks every building row before it sends.
            ["BgResourceTable"] = "",
            ["BgProductTable"] = "",
        };

        static readonly string ResourcesRoot = WriteResources();

        static string WriteResources()
        {
            string root = Path.Combine(Path.GetTempPath(), "heroguild-res-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Table"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "MyIni.txt"), Path.Combine(root, "MyIni.txt"));
            // One text a localization key, so each key reads back as its own text.
            File.WriteAllText(Path.Combine(root, "Table", "LocalizationTable_ENG.txt"), "ENG\n" + string.Join("\n", Enum.GetNames(typeof(LocalizationType))));
            foreach (KeyValuePair<string, string> t in Tables)
                File.WriteAllText(Path.Combine(root, "Table", t.Key + ".txt"), t.Value);
            return root;
        }

        readonly Main main;
        readonly PlayerData player;

        // The engine keeps loaded text assets by path, whichever folder they came from.
        static void UnloadTables()
        {
            foreach (string table in new List<string>(Tables.Keys) { "LocalizationTable_ENG" })
                Resources.UnloadAsset(Resources.Load("Table/" + table, typeof(TextAsset)));
        }

        public HeroGuildTests()
        {
            UnloadTables();
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", ResourcesRoot);
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<ResourceManager>();
            managers.AddComponent<TableManager>();
            managers.AddComponent<TimerManager>();
            managers.AddComponent<FiveRocksManager>();
            managers.AddComponent<RenriVo.GUI.NguiController>().uiCamera = managers.AddComponent<UICamera>();
            managers.AddComponent<EventManager>();
            managers.AddComponent<NetworkManager>();
            managers.AddComponent<UnityPluginManager>();
            managers.AddComponent<IAPManager>();
            PlayerPrefs.SetString("LanguageCode", "ENG");
            TableManager.instance.AddTable<LocalizationTable>();
            TableManager.instance.AddTable<OptimizationKeyTable>();
            TableManager.instance.AddTable<HeroTable>();
            TableManager.instance.AddTable<Player.Bg.BgTable>();
            main = new GameObject("Main").AddComponent<Main>();
            main.myPlayerDataManager.isTutorialComplete = true;
            player = new PlayerData(7, true);
            main.myPlayerDataManager.playerData = player;
        }

        static long Now { get { return JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); } }

        static Dictionary<string, object> Server(string json)
        {
            return (Dictionary<string, object>)Json.Deserialize(json.Replace('\'', '"'));
        }

        public void Dispose()
        {
            EngineLoop.UnloadScene();
            UnloadTables();
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
            foreach (string key in new[] { "LanguageCode", "EventList", "savePurchasedItem" })
                PlayerPrefs.DeleteKey(key);
        }

        // The server's hero data (keys shortened through OptimizationKeyTable) loads into heroes, and
        // Serialize writes it back in the form it was read; exp 120 loads the hero at level 2.
        [Fact]
        public void HeroGuild_HeroData_ServerHeroDataRoundTrips()
        {
            Dictionary<string, object> server = Server("{'VER':101,'CREATED_HERO_COUNT':3,'LIMIT_COUNT':40,'DRAGON_WAKE_COUNT':2," +
                "'HERO_INFO_LIST':{'h1':{'hid':'h1','hp':'knight_1','hx':120,'TRANSCEND':1}}}");

            player.heroData.Deserialize(server);
            Dictionary<string, object> saved = player.heroData.Serialize();

            HeroObject hero = Assert.Single(player.heroData.heroObjects);
            Assert.Equal(2, hero.level);
            Assert.Equal(120, hero.exp);
            Assert.Equal(3, saved["CREATED_HERO_COUNT"]);
            Assert.Equal(40, saved["LIMIT_COUNT"]);
            Assert.Equal(2, saved["DRAGON_WAKE_COUNT"]);
            Dictionary<string, object> savedHero = (Dictionary<string, object>)((Dictionary<string, object>)saved["HERO_INFO_LIST"])["h1"];
            Assert.Equal("knight_2", savedHero["hp"]);
            Assert.Equal(120, savedHero["hx"]);
            Assert.Equal(1, savedHero["TRANSCEND"]);
        }

        // Exp sets the level from the grade's thresholds (0, 100, 250): below the next threshold the
        // level stays, reaching it moves the hero to that level's product row, and exp past the last
        // threshold stops at the last level the table has.
        [Theory]
        [InlineData(99, "knight_1")]
        [InlineData(100, "knight_2")]
        [InlineData(5000, "knight_3")]
        public void HeroGuild_HeroExp_LevelsUpByGradeThresholds(int exp, string expectedProduct)
        {
            HeroObject hero = (HeroObject)BaseHeroObject.Create("h1", player.heroData, HeroTable.instance.heroProductTables["knight_1"]);

            hero.exp = exp;

            Assert.Equal(expectedProduct, hero.heroProductTable.id);
            Assert.Equal(exp, hero.exp);
        }

        // A member's role comes from the server's "role"; without one, a uid in the master list is the
        // master, and a member who joined fewer than 7 days ago is a newbie. Both my own guild's data
        // and another guild's info read the members this way.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HeroGuild_GuildInfo_MemberRolesFromServer(bool myGuild)
        {
            long day = JWWW.TIME_VALUE_MILLISECOND_DAY, old = Now - 30 * day, recent = Now - day;
            Dictionary<string, object> server = Server("{'uid':5,'name':'Wolves','type':'Public','master':[11],'members':[" +
                "{'uid':11,'joinedTime':" + old + "},{'uid':12,'joinedTime':" + recent + "}," +
                "{'uid':13,'joinedTime':" + old + "},{'uid':14,'joinedTime':" + recent + ",'role':'vice'}]}");

            List<GuildUserInfo> members;
            if (myGuild)
            {
                GuildData guild = new GuildData(player);
                guild.DeserializeGuildInfo(server);
                Assert.Equal("Wolves", guild.guildName);
                members = guild.memberList;
            }
            else
            {
                GuildInfo guild = new GuildInfo();
                guild.DeserializeGuildInfo(server);
                Assert.Equal(GuildType.PUBLIC, guild.guildType);
                members = guild.memberList;
            }

            Assert.Equal(new[] { GuildUserRoleType.MASTER, GuildUserRoleType.NEWBIE, GuildUserRoleType.MEMBER, GuildUserRoleType.VICE },
                members.ConvertAll(m => player.basicData.GetGuildRoleFromLocalizationString(m.guildStatus)));
            Assert.All(members, m => Assert.Equal(5L, m.guildUid));
        }

        // The server's role names are exact lower-case words; anything else, or none, is a member.
        [Theory]
        [InlineData("elite", GuildUserRoleType.ELITE)]
        [InlineData("Master", GuildUserRoleType.MEMBER)]
        [InlineData(null, GuildUserRoleType.MEMBER)]
        public void HeroGuild_GuildRole_FromServerString(string status, GuildUserRoleType expected)
        {
            Assert.Equal(expected, player.basicData.GetGuildRoleFromServerString(status));
        }

        // The server's inbox read becomes server inbox items; expired, unknown and negative entries
        // are dropped, and server items are not saved with the local ones.
        [Fact]
        public void HeroGuild_Inbox_ServerItemsBuiltFromServerData()
        {
            long day = JWWW.TIME_VALUE_MILLISECOND_DAY;
            player.inboxData.DeserializeServerInboxData(Server("{'INBOX_ITEMS':{" +
                "'1':{'ID':'1','CTIME':" + (Now - 1000) + ",'ETIME':" + (Now + day) + ",'ITEM':{'TYPE':'gold','CNT':500}}," +
                "'2':{'ID':'2','CTIME':" + (Now - 2 * day) + ",'ETIME':" + (Now - day) + ",'ITEM':{'TYPE':'GEM','CNT':5}}," +
                "'3':{'ID':'3','ITEM':{'TYPE':'BOGUS','CNT':1}}," +
                "'4':{'ID':'4','ITEM':{'TYPE':'GOLD','CNT':-5}}}}"));

            InboxItemGold gold = Assert.IsType<InboxItemGold>(Assert.Single(player.inboxData.GetInboxItemList()));
            Assert.Equal("1", gold.id);
            Assert.Equal(500, gold.count);
            Assert.True(gold.isServerInboxItem);
            Assert.Empty((Dictionary<string, object>)player.inboxData.Serialize()["INBOX_ITEMS"]);
        }

        // Of the server's shop discounts only the one inside its period applies to the product.
        [Fact]
        public void HeroGuild_Event_ShopDiscountAppliesInItsPeriod()
        {
            long hour = JWWW.TIME_VALUE_MILLISECOND_HOUR;
            string Discount(string id, long start, long end, int rate, string product)
            {
                return "{'_id':'" + id + "','category':'discount','subCategory':'shop','shop':true,'startTime':" + start +
                    ",'endTime':" + end + ",'rate':" + rate + ",'products':['" + product + "']}";
            }
            EventManager.instance.SetEventList(JWWW.ServerErrorType.NONE, Server("{'events':[" +
                Discount("now", Now - hour, Now + hour, 30, "gem_1") + "," +
                Discount("past", Now - 2 * hour, Now - hour, 80, "ALL") + "," +
                Discount("later", Now + hour, Now + 2 * hour, 90, "ALL") + "]}"));

            EventManager.appliedEventInfo applied = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_SHOP, false, "gem_1");

            Assert.Equal("now", applied.eventId);
            Assert.Equal(70, EventManager.instance.CalcDiscountedValue(100, applied.rate));
        }

        // Percent off, rounded half up; a partial discount never makes a price free.
        [Theory]
        [InlineData(5, 50, 3)]
        [InlineData(1, 60, 1)]
        [InlineData(100, 100, 0)]
        [InlineData(55, 0, 55)]
        [InlineData(0, 50, 0)]
        public void HeroGuild_Event_CalcDiscountedValue(int value, int rate, int expected)
        {
            Assert.Equal(expected, EventManager.instance.CalcDiscountedValue(value, rate));
        }

        // A Google purchase that the store answers unpaid is cancelled with the game server and
        // grants nothing. (On this host UnityPluginManager.Purchase does not reach the store, as it
        // does on Android; the test makes that store call itself.)
        [Fact]
        public void HeroGuild_Shop_UnpaidPurchaseGrantsNothing()
        {
            List<string> paths = new List<string>();
            using HttpListener server = ShopServer(paths);
            JWWW.MyIni.MarketType market = JWWW.instance.myIni.marketType;
            JWWW.instance.myIni.marketType = JWWW.MyIni.MarketType.GOOGLE_GLOBAL;
            JWWW.instance.serverMessage.gameServerUrl = First(server);
            try
            {
                int gems = player.basicData.gem;
                JWWW.instance.lastNetworkSuceededTime = 0;
                UnityPluginManager.instance.Purchase("gem_100", "T1", IAPManager.instance.ReadyPurchase);
                GoogleIAB.purchaseProduct("gem_100", "T1");

                // Until the server's answer has been handled (bounded by frames and time).
                Stopwatch watch = Stopwatch.StartNew();
                for (int frame = 0; frame < 300 && watch.ElapsedMilliseconds < 10000 && JWWW.instance.lastNetworkSuceededTime == 0; frame++)
                {
                    EngineLoop.Step();
                    Thread.Sleep(5);
                }

                Assert.True(Contains(paths, "/shop/purchase/cancel"));
                Assert.False(Contains(paths, "/shop/purchase/gem"));
                Assert.Null(UnityPluginManager.instance.currentPurchaseData);
                Assert.Equal(gems, player.basicData.gem);
            }
            finally
            {
                JWWW.instance.myIni.marketType = market;
                JWWW.instance.serverMessage.gameServerUrl = string.Empty;
            }
        }

        static bool Contains(List<string> paths, string path)
        {
            lock (paths) return paths.Contains(path);
        }

        static string First(HttpListener server)
        {
            foreach (string prefix in server.Prefixes) return prefix.TrimEnd('/');
            return null;
        }

        // A game server on 127.0.0.1 (a free port) that records each request's path and answers
        // success.
        static HttpListener ShopServer(List<string> paths)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    lock (paths) paths.Add(context.Request.Url.AbsolutePath);
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(RenriVo.AssistantSystem.J.JInOut.Encoder.Encode("{\"error\":0,\"data\":true}"));
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
