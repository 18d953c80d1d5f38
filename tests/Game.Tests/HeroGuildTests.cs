using System;
using System.Collections.Generic;
using System.IO;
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
    /// The readers of the server's hero, guild, inbox and event data that the hero, guild, inbox and
    /// shop jobs rest on, on the managers the program's start makes (built here by hand) and the
    /// shipped tables in Resources/Table read by the program's own loaders.
    /// </summary>
    [Collection("Engine")]
    public class HeroGuildTests : IDisposable
    {
        readonly PlayerData player;

        // The engine keeps loaded text assets by path, whichever folder they came from: the shipped
        // tables are read afresh, and forgotten afterwards.
        static void UnloadTables()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Table")))
                Resources.UnloadAsset(Resources.Load("Table/" + Path.GetFileNameWithoutExtension(file), typeof(TextAsset)));
        }

        public HeroGuildTests()
        {
            UnloadTables();
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<ResourceManager>();
            managers.AddComponent<TableManager>();
            managers.AddComponent<TimerManager>();
            managers.AddComponent<FiveRocksManager>();
            managers.AddComponent<RenriVo.GUI.NguiController>().uiCamera = managers.AddComponent<UICamera>();
            managers.AddComponent<EventManager>();
            managers.AddComponent<NetworkManager>();
            PlayerPrefs.SetString("LanguageCode", "ENG");
            TableManager.instance.AddTable<LocalizationTable>();
            TableManager.instance.AddTable<OptimizationKeyTable>();
            TableManager.instance.AddTable<ConfigDataTable>();
            TableManager.instance.AddTable<Player.Skill.SkillTable>();
            TableManager.instance.AddTable<HeroTable>();
            TableManager.instance.AddTable<Player.Bg.BgTable>();
            Main main = new GameObject("Main").AddComponent<Main>();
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
            foreach (string key in new[] { "LanguageCode", "EventList" })
                PlayerPrefs.DeleteKey(key);
        }

        // The server's hero data loads into heroes, and Serialize writes it back in the form it was
        // read; exp 400 loads the grade-2 knight at level 2 (the table's second threshold).
        [Fact]
        public void HeroGuild_HeroData_ServerHeroDataRoundTrips()
        {
            Dictionary<string, object> server = Server("{'VER':101,'CREATED_HERO_COUNT':3,'LIMIT_COUNT':40,'DRAGON_WAKE_COUNT':2," +
                "'HERO_INFO_LIST':{'h1':{'HERO_ID':'h1','HERO_PRODUCTTABLE_ID':'knight_man_1','HERO_EXP':400,'TRANSCEND':1}}}");

            player.heroData.Deserialize(server);
            Dictionary<string, object> saved = player.heroData.Serialize();

            HeroObject hero = Assert.Single(player.heroData.heroObjects);
            Assert.Equal(2, hero.level);
            Assert.Equal(400, hero.exp);
            Assert.Equal(3, saved["CREATED_HERO_COUNT"]);
            Assert.Equal(40, saved["LIMIT_COUNT"]);
            Assert.Equal(2, saved["DRAGON_WAKE_COUNT"]);
            Dictionary<string, object> savedHero = (Dictionary<string, object>)((Dictionary<string, object>)saved["HERO_INFO_LIST"])["h1"];
            Assert.Equal("knight_man_2", savedHero["HERO_PRODUCTTABLE_ID"]);
            Assert.Equal(400, savedHero["HERO_EXP"]);
            Assert.Equal(1, savedHero["TRANSCEND"]);
        }

        // Exp sets the level from the grade's thresholds (0, 400, 800 for grade 2): below the next
        // threshold the level stays, reaching it moves the hero to that level's product row, and
        // exp past the last threshold stops at the hero's last level. The exp bar runs from the
        // level's threshold to the next one, full at the last level.
        [Theory]
        [InlineData(50, "knight_man_1", 0.125f)]
        [InlineData(400, "knight_man_2", 0f)]
        [InlineData(5000, "knight_man_3", 1f)]
        public void HeroGuild_HeroExp_LevelsUpByGradeThresholds(int exp, string expectedProduct, float expectedBar)
        {
            HeroObject hero = (HeroObject)BaseHeroObject.Create("h1", player.heroData, HeroTable.instance.heroProductTables["knight_man_1"]);

            hero.exp = exp;

            Assert.Equal(expectedProduct, hero.heroProductTable.id);
            Assert.Equal(exp, hero.exp);
            Assert.Equal(expectedBar, player.heroData.GetHeroCurrentExpPercentage(hero));
        }

        // A guardian loaded with exp past its first threshold levels up as it loads, and the level-up
        // builds its skills again: its executor keeps one checker for each skill rule of its type.
        [Fact]
        public void HeroGuild_GuardianExp_LevelUpKeepsOneSkillCheckerPerRule()
        {
            HeroTable.instance.guardianSkillRuleTable.Add("golem_rule", new Player.Guardian.GuardianSkillRuleTable { id = "golem_rule", skillName = "knight_furyaura_1" });
            HeroTable.instance.GetHeroTypeInfoTable("golem_giant").activeSkillList.Add("golem_rule");

            player.heroData.AddGuardianHeroById("g1", "golem_giant_1", 400, 900);

            GuardianHeroObject guardian = player.heroData.GetGuardianHeroObjectById("g1");
            Assert.Equal("golem_giant_2", guardian.heroProductTable.id);
            var checkers = (List<Player.Guardian.SkillChecker>)typeof(Player.Guardian.SkillExecutor)
                .GetField("_skillCheckerList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(guardian.skillExecutor);
            Assert.Single(checkers);
        }

        // A member's role, shown in the player's language, is the server's "role" (exact lower-case
        // words, anything else a member); without one, a uid in the master list is the master, and
        // a member who joined fewer than 7 days ago is a newbie. Both my own guild's data and
        // another guild's info read the members this way.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HeroGuild_GuildInfo_MemberRolesFromServer(bool myGuild)
        {
            long day = JWWW.TIME_VALUE_MILLISECOND_DAY, old = Now - 30 * day, recent = Now - day;
            Dictionary<string, object> server = Server("{'uid':5,'name':'Wolves','type':'Public','master':[11],'members':[" +
                "{'uid':11,'joinedTime':" + old + "},{'uid':12,'joinedTime':" + recent + "}," +
                "{'uid':13,'joinedTime':" + old + "},{'uid':14,'joinedTime':" + recent + ",'role':'vice'},{'uid':15,'joinedTime':" + old + ",'role':'Elite'}]}");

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

            Assert.Equal(new[] { "Master", "Newbie", "Member", "Vice", "Member" }, members.ConvertAll(m => m.guildStatus));
            Assert.All(members, m => Assert.Equal(5L, m.guildUid));
        }

        // A reply without a master list (a new guild's) still loads its members, each without a
        // role being a member.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HeroGuild_GuildInfo_MembersLoadWithoutMasterList(bool myGuild)
        {
            Dictionary<string, object> server = Server("{'uid':5,'name':'Wolves','members':[{'uid':11,'joinedTime':" + (Now - 30 * JWWW.TIME_VALUE_MILLISECOND_DAY) + "}]}");

            List<GuildUserInfo> members;
            if (myGuild)
            {
                GuildData guild = new GuildData(player);
                guild.DeserializeGuildInfo(server);
                members = guild.memberList;
            }
            else
            {
                GuildInfo guild = new GuildInfo();
                guild.DeserializeGuildInfo(server);
                members = guild.memberList;
            }

            Assert.Equal("Member", Assert.Single(members).guildStatus);
        }

        // On a device whose locale writes decimals with a comma the hero table still reads its
        // point decimals: the knight's attack animation takes 0.5 s.
        [Fact]
        public void HeroGuild_HeroTable_PointDecimalsOnACommaLocale()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                HeroTable.instance.LoadHeroProductTable();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(0.5f, HeroTable.instance.heroProductTables["knight_man_1"].attackAniTime);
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

        // Percent off, rounded half up; a partial discount never makes a price free, a full one does.
        [Theory]
        [InlineData(5, 50, 3)]
        [InlineData(1, 60, 1)]
        [InlineData(100, 100, 0)]
        public void HeroGuild_Event_CalcDiscountedValue(int value, int rate, int expected)
        {
            Assert.Equal(expected, EventManager.instance.CalcDiscountedValue(value, rate));
        }
    }
}
