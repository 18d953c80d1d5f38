// Stand-in for the game's server (a game server is not rebuilt): the answers to the requests other than the core ones in
// Server.cs. Each answer holds the reply fields that the program's callback reads, taken from the request, from the
// player's state or from the program's shipped tables (Resources/Table, read as the program reads them); what the
// program sends to be kept (a nickname, a layout preset, settings, a guild's name...) is kept and read back. Nothing is
// computed the way a game's server would: no battle results, no rewards, no odds of its own. A draw (a summon's hero, a
// wish's item) is a plain random pick among the shipped rows of its kind, and a price is the program's own. No purchase
// is ever paid: the store paths are refused (Refusal), as is a request for a player this server does not know. Guilds,
// chat channels, friendships and account links are kept in this server's memory, shared by the players it has seen.
// Guild, guild war, friend and chat paths: OtherRequests.Social.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GameServer
{
    public static partial class OtherRequests
    {
        // Key of the part of player.state that only this server reads (kept settings, layout presets, counters).
        // It rides along in readall's reply, where the program reads no such key.
        const string KeptKey = "standIn";

        // ServerErrorType.Unknown: the program shows its message for it and goes on (no restart popup).
        const int Refused = 1;

        // ServerErrorType.InvalidUid: a player this server does not know; the program shows its error popup.
        const int UnknownPlayer = 3;

        // Every player that made a request, by uid: the other villages this server can show (visits, matches, friends).
        static readonly SortedDictionary<long, Player> seen = new SortedDictionary<long, Player>();

        // The program's Resources folder, whose Table/ holds the shipped tables this server reads (set by Server).
        public static string resources;

        // The folder the replay and preset files are written to, the serving Server's own (set by Server).
        public static string files;

        static readonly Random random = new Random();

        // Forgets every player, guild, link and chat kept so far: a new server starts empty.
        public static void Forget()
        {
            seen.Clear();
            links.Clear();
            guilds.Clear();
            invitations.Clear();
            channels.Clear();
        }

        // The error code a request on path gets instead of an answer, or 0 (player, the sender, is then one this server
        // has seen). The store purchases: the receipt is never taken as paid (on error 0 the program would add the
        // product's gems itself). A visit: the player visited must be one this server knows.
        public static int Refusal(string path, Dictionary<string, object> data = null, Player player = null)
        {
            if (player != null) seen[player.uid] = player;
            switch (path)
            {
                case "/shop/purchase/gem":
                case "/special_offer/purchase/gem":
                case "/one_time_offer/purchase":
                case "/term_offer/purchase":
                // The guardian a guild hires is named by the shop table, which this server does not have.
                case "/guild/town/guardian/hire":
                    return Refused;
                case "/game/visitread":
                    return Known(Long(data, "target_uid"), null) == null ? UnknownPlayer : 0;
                case "/guild/camp/donate":
                    return CampRefusal(data, player);
                case "/guild/war/protector/visit":
                    return ProtectorIn(GuildOf(Long(data, "guild_uid")), Long(data, "pos")) == null ? Refused : 0;
            }
            return 0;
        }

        // The reply's "data" for the request at path (after the server base, e.g. "/hero/summon_normal_hero"), or null for a
        // path it does not know. player is null only for /auth/ paths and GETs sent without a login.
        public static Dictionary<string, object> Answer(string path, Dictionary<string, object> data, Player player)
        {
            if (data == null) data = new Dictionary<string, object>();
            if (player != null) seen[player.uid] = player;
            if (Refusal(path, data) != 0)
            {
                // Reached only when the caller did not ask Refusal first: fail the request rather than answer it as paid.
                throw new InvalidOperationException(path + " is refused on this server (error " + Refusal(path, data) + ")");
            }
            if (path.StartsWith("/auth/", StringComparison.Ordinal) || path == "/pkginfo") return Account(path, data, player);
            if (player == null) return null;
            return Village(path, data, player) ?? Battle(path, data, player) ?? Heroes(path, data, player)
                ?? Shop(path, data, player) ?? Guild(path, data, player) ?? GuildWar(path, data, player)
                ?? Social(path, data, player) ?? Chat(path, data, player);
        }

        // ---- login services and account links (/auth/, /pkginfo) ----

        // Account links: "provider:playerId" -> gid.
        static readonly Dictionary<string, string> links = new Dictionary<string, string>();

        static Dictionary<string, object> Account(string path, Dictionary<string, object> data, Player player)
        {
            string link = Str(data, "provider") + ":" + Str(data, "playerId");
            switch (path)
            {
                case "/auth/findgid":
                    // The gid linked to this game-service account; none for an account never linked here.
                    string gid;
                    return links.TryGetValue(link, out gid) ? D("gid", gid) : D();
                case "/auth/integrate":
                    links[link] = Str(data, "gid");
                    return D("gid", Str(data, "gid"));
                case "/auth/detach":
                    foreach (KeyValuePair<string, string> entry in new List<KeyValuePair<string, string>>(links))
                    {
                        if (player != null && entry.Value == player.gid && entry.Key.StartsWith(Str(data, "provider") + ":", StringComparison.Ordinal)) links.Remove(entry.Key);
                    }
                    return D();
                case "/auth/npa":
                case "/auth/kakao":
                    // Logins of other markets: the logged-in player's ids (a new login goes through /auth/signin).
                    return player != null ? D("uid", player.uid, "gid", player.gid) : D();
                case "/auth/availabletime":
                    // Read with a hash the program checks against its own hidden salt: no answer here passes it, and the
                    // program then takes -1 (no lock). The plain value: no matching lock.
                    return D("matching_lock_time", 0L);
                case "/auth/signout":
                case "/auth/migrate":
                case "/auth/get_integration_reward":
                case "/auth/npaintegration":
                case "/pkginfo":
                    return D();
            }
            return null;
        }

        // ---- the village: reads, kept settings, inbox, missions of the day ----

        static Dictionary<string, object> Village(string path, Dictionary<string, object> data, Player player)
        {
            Dictionary<string, object> basic = Part(player.state, "basicData");
            switch (path)
            {
                case "/game/readselect":
                {
                    string target = Str(data, "target");
                    return D(target, Get(player.state, target) ?? D());
                }
                case "/game/partialread":
                {
                    Player target = Known(Long(data, "target_uid"), player);
                    Dictionary<string, object> parts = D();
                    foreach (object field in List(data, "fields"))
                    {
                        string name = Convert.ToString(field, CultureInfo.InvariantCulture);
                        if (target.state.ContainsKey(name)) parts[name] = target.state[name];
                    }
                    return parts;
                }
                case "/game/visitread":
                    return VillageOf(Known(Long(data, "target_uid"), null));
                case "/game/tutorialend":
                    Part(player.state, "tutorialData")["IS_COMPLETE"] = true;
                    if (Str(data, "nickname") != "") basic["NICKNAME"] = Str(data, "nickname");
                    if (Str(data, "cn") != "") basic["CN"] = Str(data, "cn");
                    Kept(player)["timezone_name"] = Str(data, "timezone_name");
                    Kept(player)["language"] = Str(data, "language");
                    return D();
                case "/game/change/nick":
                    basic["NICKNAME"] = Str(data, "nickname");
                    basic["NICK_CHANGETIME"] = Now();
                    RemoveInboxItem(player, Str(data, "inbox_item_id"), Bool(data, "is_ingame_inbox"));
                    return D();
                case "/game/change/cn":
                    basic["CN"] = Str(data, "CN");
                    basic["CN_CHANGETIME"] = Now();
                    return D();
                case "/game/defaultnick":
                    // The nickname the player has, else one made from the uid.
                    string nick = Str(basic, "NICKNAME");
                    return D("nickname", nick != "" ? nick : "Player" + player.uid.ToString(CultureInfo.InvariantCulture));
                case "/game/setting/write":
                    Kept(player)["settings"] = data;
                    return D();
                case "/game/preset/save":
                    // The edit mode's layout presets (deflated JSON in Base64), kept with their version.
                    Kept(player)["preset"] = D("ver", Long(data, "ver"), "preset", Str(data, "preset"));
                    return D();
                case "/game/preset/load":
                    return PresetLoad(player);
                case "/game/recommendation/get":
                    return D("basicData", basic);
                case "/game/recommendation":
                {
                    // The recommender named by nickname counts one more recommendation; the player has recommended.
                    foreach (Player other in seen.Values)
                    {
                        Dictionary<string, object> otherBasic = Part(other.state, "basicData");
                        if (other != player && Str(otherBasic, "NICKNAME") == Str(data, "nickname"))
                        {
                            otherBasic["RECOMMENDATION"] = Long(otherBasic, "RECOMMENDATION") + 1;
                            break;
                        }
                    }
                    basic["RECOMMENDED"] = true;
                    return D("basicData", basic);
                }
                case "/game/dailyreward":
                    // The boxes of the daily login reward come from the server's reward table: none here.
                    return D();
                case "/game/reward/defense":
                    // The defense reward is the server's to reckon: none given.
                    return D("battle_id", Long(data, "battle_id"), "reward_gem", 0, "today_received_gem", 0);
                case "/bg/harvest_league_statue":
                    // Harvested now; the statue's gems are the server's to reckon: none.
                    return D("LHT", Now(), "gem", 0);
                case "/cloudaltar/pray":
                {
                    // The wish's item: one of the shipped rows of the altar's level (BgCloudAltarItemListTable), drawn at
                    // random by the rows' weights; it waits in the player's server inbox (the result popup has the inbox
                    // read again), its row naming the item in the program's words (a custom message, empty, which the row
                    // puts after the amount). The summon time is the kept base CloudAltarWindow counts the wishes left from
                    // (one a cooldown since the base, at most the level's summonCount, BgCloudAltarTable): a full altar
                    // counts from summonCount cooldowns ago, and a wish moves the base one cooldown on.
                    long now = Now();
                    long level = Long(Building(player, "CLOUDALTAR"), "level");
                    Dictionary<string, string> altar = Table("BgCloudAltarTable").Find(r => Long(r, "level") == level);
                    long cooltime = Long(altar, "summonCooltime");
                    long last = Math.Max(Long(basic, "ALTAR_LAST_SUMMON_TIME"), now - Long(altar, "summonCount") * cooltime) + cooltime;
                    basic["ALTAR_LAST_SUMMON_TIME"] = last;
                    List<Dictionary<string, string>> items = Table("BgCloudAltarItemListTable").FindAll(r => Long(r, "cloudAltarLevel") == level && Long(r, "weight") > 0);
                    long pick = random.Next((int)items.Sum(r => Long(r, "weight")));
                    Dictionary<string, string> item = items.Find(r => (pick -= Long(r, "weight")) < 0);
                    if (item == null) return D("last_summon_time", last);
                    Dictionary<string, object> inbox = Part(Part(player.state, "serverInboxData"), "INBOX_ITEMS");
                    string id = "altar-" + now.ToString(CultureInfo.InvariantCulture) + "-" + inbox.Count.ToString(CultureInfo.InvariantCulture);
                    inbox[id] = D("ID", id, "CTIME", now, "ETIME", now + 7 * 86400000L, "TITID", "CloudAltarResultPopup_Item", "STRID", "CUSTOM", "MESSAGE", "",
                        "ITEM", D("TYPE", Str(item, "itemType"), "TID", Str(item, "tid"), "CNT", Str(item, "itemCount") == "" ? 1 : Long(item, "itemCount")));
                    return D("cloudaltar_item_id", Str(item, "id"), "last_summon_time", last);
                }
                case "/inbox/get_item":
                    RemoveInboxItem(player, Str(data, "inbox_uid"), false);
                    return D();
                case "/5rocks/offer":
                case "/special_offer/register":
                case "/coupon/use":
                    // No offers or coupons run on this server: accepted, nothing granted.
                    return D();
                case "/dailymission/get_reward":
                    return D("dailymission_id", Str(data, "dailymission_id"));
                case "/dailymission/reset_all":
                    return D();
                case "/dailymission/refresh":
                    return D("dailyMissionData", Get(player.state, "dailyMissionData") ?? D());
                case "/mission/get_dispatch_mission":
                    // The quests offered to heroes are drawn by the server: none.
                    return D("refresh_ts", Now(), "quests", D());
                case "/hero/dispatch_hero":
                    return D();
            }
            return null;
        }

        // The kept presets at a file address the program downloads them from (it reads them by URL); version 0: none yet.
        static Dictionary<string, object> PresetLoad(Player player)
        {
            Dictionary<string, object> preset = Get(Kept(player), "preset") as Dictionary<string, object>;
            if (preset == null || Str(preset, "preset") == "") return D("ver", 0L, "url", "");
            string file = Path.Combine(files, "preset-" + player.uid.ToString(CultureInfo.InvariantCulture) + ".txt");
            File.WriteAllText(file, Str(preset, "preset"));
            return D("ver", Long(preset, "ver"), "url", new Uri(file).AbsoluteUri);
        }

        // ---- battles: matches, revenge, training, missions ----

        static Dictionary<string, object> Battle(string path, Dictionary<string, object> data, Player player)
        {
            switch (path)
            {
                case "/game/winning_streak/matching":
                case "/game/revenge/matching":
                case "/game/practice/start":
                case "/game/multi_search/scout":
                    // The village to attack: the one asked for, else the next player this server knows, else the player's own.
                    return D("enemyData", VillageOf(Opponent(player, Long(data, "target_uid"), Long(data, "prev_uid"))));
                case "/game/multi_search/matching":
                case "/game/multi_search/use_insight":
                {
                    List<object> matches = new List<object>();
                    Player only = Known(Long(data, "target_uid"), null);
                    foreach (Player other in seen.Values)
                    {
                        if ((only == null && other != player) || other == only) matches.Add(MatchEntry(other));
                    }
                    if (matches.Count == 0) matches.Add(MatchEntry(player));
                    return D("insight_applied", path.EndsWith("use_insight", StringComparison.Ordinal), "matching_list", matches);
                }
                case "/game/attackstart":
                case "/game/attack/acquiredstar":
                case "/game/matchingend":
                case "/game/revenge/start":
                case "/game/winning_streak/retry":
                    return D();
                case "/game/attackend":
                case "/game/winning_streak/attackend":
                    // The battle as the program reports it is kept in the attacker's battle log, its replay at a file address
                    // the program downloads it from; the result itself (trophies, loot, rewards) is the server's to reckon: none.
                    KeepAttackLog(player, data, Known(Long(data, "matching_uid"), null), path == "/game/attackend" ? "Attack" : "WinningStreakChallenge");
                    return D();
                case "/game/winning_streak/get_reward":
                case "/mission/hades/end":
                    // The battle's result (trophies, loot, rewards, hero exp) is the server's to reckon: none given, the
                    // program keeps what it counted itself.
                    return D();
                case "/mission/hades/read":
                {
                    // The Hades battle: the player's own village against Hades' island. The island's layout is the game
                    // server's own data, which does not ship: here it is the village of the next player this server knows
                    // (the player's own when there is none), held by the shipped boss heroes (HeroTypeInfoTable's BOSS
                    // kind, at their first level) in place of its heroes.
                    Dictionary<string, object> island = VillageOf(Opponent(player, 0, player.uid));
                    HashSet<string> bosses = new HashSet<string>(Table("HeroTypeInfoTable").FindAll(r => Str(r, "heroCategory").ToUpperInvariant() == "BOSS").Select(r => Str(r, "heroType")));
                    Dictionary<string, object> heroes = D();
                    foreach (Dictionary<string, string> row in Table("HeroProductTable"))
                    {
                        if (bosses.Contains(Str(row, "heroType")) && Long(row, "level") == 1) heroes[Str(row, "id")] = D("HERO_ID", Str(row, "id"), "HERO_PRODUCTTABLE_ID", Str(row, "id"));
                    }
                    island["heroData"] = D("HERO_INFO_LIST", heroes);
                    return D("PlayerData", VillageOf(player), "EnemyData", island);
                }
                case "/mission/hades/get_data":
                    // The Hades mission open: the first of the shipped HadesMissionTable, until the day's end (UTC), when the
                    // program asks again.
                    return D("hadesMID", Str(Table("HadesMissionTable").Find(r => true), "missionId"), "next_rotate_ts", (Now() / 86400000L + 1) * 86400000L);
                case "/mission/hades/ranking":
                    return D("top", new List<object>());
                case "/mission/special_mission_start":
                case "/mission/purchase/special_mission_ticket":
                    return D();
                case "/mission/get_special_mission":
                    return D("special_mission_data", Get(player.state, "spMissionData") ?? D());
            }
            return null;
        }

        // An attack log with the fields the program sent (start, destruction) against enemy (null: one this server does not
        // know) in the game mode named, and its replay, kept for a week; the loot, stars and trophies are the server's to reckon: none.
        static void KeepAttackLog(Player player, Dictionary<string, object> data, Player enemy, string mode)
        {
            Dictionary<string, object> logData = Part(player.state, "battleLogData");
            List<object> logs = Get(logData, "BATTLELOGS") as List<object> ?? new List<object>();
            logData["BATTLELOGS"] = logs;
            long id = logs.Count + 1;
            string file = Path.Combine(files, "replay-" + player.uid.ToString(CultureInfo.InvariantCulture) + "-" + id.ToString(CultureInfo.InvariantCulture) + ".txt");
            File.WriteAllText(file, Str(data, "replayData"));
            Dictionary<string, object> enemyBasic = enemy == null ? D() : Part(enemy.state, "basicData");
            logs.Add(D("battle_id", id, "BATTLESTARTTIME", Long(data, "startTime"), "ENEMYUID", enemy == null ? Long(data, "matching_uid") : enemy.uid,
                "ENEMYNICK", Str(enemyBasic, "NICKNAME"), "ENEMYLV", Long(enemyBasic, "LEVEL"), "ISDEFENSELOG", false,
                "DESTROYEDRATE", Long(data, "destruction_rate"), "GOLD", 0, "NECTAR", 0, "STARSFROMBATTLE", 0, "MARBLE", 0, "TROPHY", 0,
                "DEPLOY_COUNTS", new List<object>(), "DEPLOY_HEROINFO", new List<object>(),
                "REPLAY_URL", new Uri(file).AbsoluteUri, "EXPIRATIONTIME", Now() + 7 * 86400000L, "MODE", mode));
        }

        static Dictionary<string, object> MatchEntry(Player other)
        {
            Dictionary<string, object> basic = Part(other.state, "basicData");
            return D("uid", other.uid, "status", 0, "info", D(
                "nickname", Str(basic, "NICKNAME"), "level", Long(basic, "LEVEL"), "trophy", Long(basic, "TROPHY"),
                "guild_name", Str(basic, "GUILD_NAME"), "show_guild_name", Str(basic, "GUILD_NAME") != ""));
        }

        // ---- heroes ----

        static Dictionary<string, object> Heroes(string path, Dictionary<string, object> data, Player player)
        {
            switch (path)
            {
                case "/hero/summon_normal_hero":
                {
                    // A normal summon spends one of the cards the player's hero altar recharges: the base time the program
                    // counts the cards from moves on by one recharge (from where the cards stop at the most).
                    string hero = DrawHero(1, 4);
                    if (hero == null) return D();
                    Dictionary<string, object> heroData = Part(player.state, "heroData");
                    Dictionary<string, string> altar = Building(player, "HEROALTAR");
                    long recharge = Long(altar, "produce") * 60000L;
                    Dictionary<string, object> answer = D("hero_uid", NewHero(player, hero), "hero_producttable_id", hero);
                    if (recharge > 0)
                    {
                        long cardsMax = Long(Table("ConfigDataTable").Find(r => true), "summonMaxCount");
                        heroData["NORMAL_SUMMON_BASETIME"] = Math.Max(Long(heroData, "NORMAL_SUMMON_BASETIME"), Now() - cardsMax * recharge) + recharge;
                        answer["normal_summon_basetime"] = heroData["NORMAL_SUMMON_BASETIME"];
                    }
                    return answer;
                }
                case "/hero/summon_premium_hero":
                {
                    // Priced as the program prices it: the cost row of the premium summons made since the summon window
                    // reset the count (HeroPremiumSummonCostTable).
                    string hero = DrawHero(3, 6);
                    if (hero == null) return D();
                    Dictionary<string, object> heroData = Part(player.state, "heroData");
                    long count = Bool(data, "reset") ? 0 : Long(heroData, "PREMIUM_SUMMON_COUNT") + 1;
                    heroData["PREMIUM_SUMMON_COUNT"] = count;
                    return D("hero_uid", NewHero(player, hero), "hero_producttable_id", hero, "gem_cost", PremiumSummonCost(count), "premium_summon_count", count);
                }
                case "/hero/summon_multi_premium_hero":
                {
                    // Ten premium draws for the program's price of ten (ConfigDataTable's premium10Price).
                    List<object> summoned = new List<object>();
                    for (int i = 0; i < 10; i++)
                    {
                        string hero = DrawHero(3, 6);
                        if (hero != null) summoned.Add(D("UID", NewHero(player, hero), "PID", hero));
                    }
                    if (summoned.Count == 0) return D();
                    return D("summoned_list", summoned, "gem_cost", Long(Table("ConfigDataTable").Find(r => true), "premium10Price"));
                }
                case "/hero/summon_hero_by_voucher":
                case "/hero/summon_term_hero_by_voucher":
                {
                    // The voucher leaves the inbox; a hero for a term (the item's PERIOD, in seconds) holds from now.
                    Dictionary<string, object> item = Get(RemoveInboxItem(player, Str(data, "inbox_item_id"), Bool(data, "is_ingame_inbox")), "ITEM") as Dictionary<string, object>;
                    string hero = DrawHero(3, 6);
                    if (hero == null) return D();
                    Dictionary<string, object> answer = D("hero_uid", NewHero(player, hero), "hero_producttable_id", hero);
                    if (item != null && item.ContainsKey("PERIOD"))
                    {
                        answer["term_start_ts"] = Now();
                        answer["term_end_ts"] = Now() + Long(item, "PERIOD") * 1000L;
                    }
                    return answer;
                }
                case "/summon/dragon/wake":
                case "/summon/dragon/charge/material":
                case "/summon/wing":
                case "/summon/wing_voucher":
                    // A dragon or wing summon draws what no shipped table lists: none drawn (the program shows no result).
                    return D();
                case "/hero/summon_hero_by_gift":
                case "/inbox/get_term_item":
                    return HeroFromInbox(data, player);
                case "/hero/enchant_hero":
                {
                    // The target hero as the state holds it (keys as the shipped OptimizationKeyTable names them; its
                    // new exp is the server's to reckon: none gained); the material heroes are used up.
                    Dictionary<string, object> heroes = Part(Part(player.state, "heroData"), "HERO_INFO_LIST");
                    foreach (object source in List(data, "sources")) heroes.Remove(Convert.ToString(source, CultureInfo.InvariantCulture));
                    Dictionary<string, object> target = Get(heroes, Str(data, "target_hero_uid")) as Dictionary<string, object>;
                    return target == null ? D() : D("hero_producttable_id", Str(target, "HERO_PRODUCTTABLE_ID"), "hero_exp", Long(target, "HERO_EXP"));
                }
                case "/hero/combine_hero":
                case "/hero/transcend_hero":
                case "/hero/item_stat_change":
                case "/hero/permanent_term_hero_buy":
                    // The outcome (new exp, grade, stat) is the server's to reckon: none given.
                    return D();
                case "/hero/expand_limit_count":
                    return ExpandLimit(Part(player.state, "heroData"), "LIMIT_COUNT", Long(data, "count"));
                case "/hero/expand_inven_limit_count":
                    return ExpandLimit(Part(player.state, "inventoryData"), "LIMIT_COUNT", Long(data, "count"));
            }
            return null;
        }

        // The hero an inbox item names (a gift or a hero for a term): the item's TID, transcend step, term and level, given a
        // new hero uid and kept among the player's heroes (as NewHero keeps them); the item leaves the inbox.
        static Dictionary<string, object> HeroFromInbox(Dictionary<string, object> data, Player player)
        {
            Dictionary<string, object> entry = RemoveInboxItem(player, Str(data, "inbox_item_id"), Bool(data, "is_ingame_inbox"));
            Dictionary<string, object> item = Get(entry, "ITEM") as Dictionary<string, object>;
            if (item == null || Str(item, "TID") == "") return D();
            long now = Now();
            Dictionary<string, object> hero = D("hero_uid", NewHero(player, Str(item, "TID")), "hero_producttable_id", Str(item, "TID"),
                "transcend", Long(item, "TRANSCEND"), "need_level", Long(item, "NEED_LEVEL"));
            if (item.ContainsKey("PERIOD"))
            {
                hero["term_start_ts"] = now;
                hero["term_end_ts"] = now + Long(item, "PERIOD") * 1000L;
            }
            return hero;
        }

        // A hero drawn at random for a summon of the kind whose stars run from minGrade to maxGrade (the program's hero
        // draw window names them: 1 to 4 for a normal summon, 3 to 6 for the others): the first level of a hero of the
        // shipped HeroProductTable whose kind (HeroTypeInfoTable) is neither a guardian nor a boss. Null when there is none.
        static string DrawHero(int minGrade, int maxGrade)
        {
            HashSet<string> notSummoned = new HashSet<string>();
            foreach (Dictionary<string, string> type in Table("HeroTypeInfoTable"))
            {
                if (Str(type, "heroCategory").ToUpperInvariant() == "GUARDIAN" || Str(type, "heroCategory").ToUpperInvariant() == "BOSS") notSummoned.Add(Str(type, "heroType"));
            }
            List<string> heroes = new List<string>();
            foreach (Dictionary<string, string> row in Table("HeroProductTable"))
            {
                long grade = Long(row, "grade");
                if (Long(row, "level") == 1 && grade >= minGrade && grade <= maxGrade && !notSummoned.Contains(Str(row, "heroType"))) heroes.Add(Str(row, "id"));
            }
            return heroes.Count == 0 ? null : heroes[random.Next(heroes.Count)];
        }

        // A new hero of the product joins the player's kept heroes (readall's heroData); its uid.
        static string NewHero(Player player, string productId)
        {
            string uid = NewHeroUid(player);
            Part(Part(player.state, "heroData"), "HERO_INFO_LIST")[uid] = D("HERO_ID", uid, "HERO_EXP", 0L, "HERO_PRODUCTTABLE_ID", productId);
            return uid;
        }

        // A new hero's uid in the program's form (HeroData.CreateUniqueHeroId: the user id, "_", the server time), the time
        // stepped on while one of the player's heroes holds it; counted in CREATED_HERO_COUNT, as the program counts its own.
        static string NewHeroUid(Player player)
        {
            Dictionary<string, object> heroData = Part(player.state, "heroData");
            heroData["CREATED_HERO_COUNT"] = Long(heroData, "CREATED_HERO_COUNT") + 1;
            string prefix = player.uid.ToString(CultureInfo.InvariantCulture) + "_";
            long time = Now();
            while (Part(heroData, "HERO_INFO_LIST").ContainsKey(prefix + time.ToString(CultureInfo.InvariantCulture))) time++;
            return prefix + time.ToString(CultureInfo.InvariantCulture);
        }

        // The gems of a premium summon as HeroData.GetHeroSummonCost reckons them: the first row of HeroPremiumSummonCostTable
        // (by count) whose count reaches summonCount, else the last.
        static long PremiumSummonCost(long summonCount)
        {
            List<Dictionary<string, string>> rows = Table("HeroPremiumSummonCostTable");
            rows.Sort((a, b) => Long(a, "count").CompareTo(Long(b, "count")));
            Dictionary<string, string> row = rows.Find(r => summonCount <= Long(r, "count")) ?? (rows.Count > 0 ? rows[rows.Count - 1] : null);
            return Long(row, "gemCost");
        }

        // A slot limit raised by the count the program asks for, when the state holds the limit; else nothing to raise.
        static Dictionary<string, object> ExpandLimit(Dictionary<string, object> part, string key, long count)
        {
            if (!part.ContainsKey(key)) return D();
            part[key] = Long(part, key) + count;
            return D("limit_count", part[key]);
        }

        // ---- shop: gem purchases (the program pays and grants them itself), store bookkeeping ----

        static long lastTid;

        static Dictionary<string, object> Shop(string path, Dictionary<string, object> data, Player player)
        {
            switch (path)
            {
                case "/shop/purchase/resource":
                case "/shop/purchase/shield":
                case "/shop/purchase/emblem":
                case "/shop/purchase/event_shop_item":
                case "/shop/purchase/limited_hero":
                case "/bg/purchase/trap_autorefill":
                    return D();
                case "/shop/purchase/info":
                    return D("MONTHLYCARD_END_TIME", Long(Part(player.state, "basicData"), "MONTHLYCARD_END_TIME"));
                case "/shop/purchase/log":
                    // A transaction id for the store purchase that follows (which is refused).
                    lastTid++;
                    return D("tid", player.uid.ToString(CultureInfo.InvariantCulture) + "-" + lastTid.ToString(CultureInfo.InvariantCulture));
                case "/shop/purchase/undonelist":
                    return D("transaction_count", 0, "transactions", new List<object>());
                case "/shop/purchase/cancel":
                    return D();
            }
            return null;
        }

        // ---- helpers ----

        static Dictionary<string, object> D(params object[] keysAndValues)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2) d[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return d;
        }

        static object Get(Dictionary<string, object> d, string key)
        {
            object value;
            return d != null && key != null && d.TryGetValue(key, out value) ? value : null;
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            object value = Get(d, key);
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static long Long(Dictionary<string, object> d, string key)
        {
            object value = Get(d, key);
            if (value == null) return 0;
            long result;
            if (value is string) return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            if (value is bool) return (bool)value ? 1 : 0;
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        static bool Bool(Dictionary<string, object> d, string key)
        {
            object value = Get(d, key);
            if (value is bool) return (bool)value;
            return Long(d, key) != 0;
        }

        static string Str(Dictionary<string, string> row, string key)
        {
            string value;
            return row != null && row.TryGetValue(key, out value) ? value : "";
        }

        static long Long(Dictionary<string, string> row, string key)
        {
            long result;
            return long.TryParse(Str(row, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        // The rows of a shipped table (Resources/Table/<name>.txt: a header line, then a row a line, tab- or
        // comma-separated), each by its column names in any case; none when the table is missing.
        static List<Dictionary<string, string>> Table(string name)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            string file = Path.Combine(resources ?? "", "Table", name + ".txt");
            string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            if (lines.Length == 0) return rows;
            char separator = lines[0].IndexOf('\t') >= 0 ? '\t' : ',';
            string[] keys = lines[0].Split(separator);
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == "") continue;
                string[] cells = lines[i].Split(separator);
                Dictionary<string, string> row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int k = 0; k < keys.Length; k++) row[keys[k].Trim()] = k < cells.Length ? cells[k].Trim() : "";
                rows.Add(row);
            }
            return rows;
        }

        // The BgProductTable row of the player's first building of the type (bgType), or null.
        static Dictionary<string, string> Building(Player player, string bgType)
        {
            List<Dictionary<string, string>> products = Table("BgProductTable");
            foreach (object bg in (Get(Get(player.state, "bgData") as Dictionary<string, object>, "BGOBJECTS") as Dictionary<string, object> ?? D()).Values)
            {
                Dictionary<string, string> product = products.Find(r => Str(r, "id") == Str(bg as Dictionary<string, object>, "PID"));
                if (Str(product, "bgType").ToUpperInvariant() == bgType) return product;
            }
            return null;
        }

        static List<object> List(Dictionary<string, object> d, string key)
        {
            return Get(d, key) as List<object> ?? new List<object>();
        }

        // The part of a state (or any object) under name, made empty when missing.
        static Dictionary<string, object> Part(Dictionary<string, object> d, string name)
        {
            Dictionary<string, object> part = Get(d, name) as Dictionary<string, object>;
            if (part == null)
            {
                part = new Dictionary<string, object>();
                d[name] = part;
            }
            return part;
        }

        static Dictionary<string, object> Kept(Player player)
        {
            return Part(player.state, KeptKey);
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        // The player with uid if this server has seen one, else fallback.
        static Player Known(long uid, Player fallback)
        {
            Player p;
            return seen.TryGetValue(uid, out p) ? p : fallback;
        }

        // The village a battle or scout is against: the player asked for by uid, else the next seen player after prev (by
        // uid, going round), else the player's own.
        static Player Opponent(Player player, long uid, long prev)
        {
            Player asked = Known(uid, null);
            if (asked != null) return asked;
            Player first = null;
            foreach (Player other in seen.Values)
            {
                if (other == player) continue;
                if (first == null) first = other;
                if (other.uid > prev) return other;
            }
            return first ?? player;
        }

        // A player's village the way the program reads another player's: the state in readall's form with its uid.
        static Dictionary<string, object> VillageOf(Player p)
        {
            Dictionary<string, object> village = new Dictionary<string, object>(p.state);
            village.Remove(KeptKey);
            village["uid"] = p.uid;
            return village;
        }

        // Profile fields the social windows read, from a player's basicData.
        static Dictionary<string, object> Profile(Player p)
        {
            Dictionary<string, object> basic = Part(p.state, "basicData");
            return D("uid", p.uid, "nick", Str(basic, "NICKNAME"), "nickname", Str(basic, "NICKNAME"), "level", Long(basic, "LEVEL"),
                "lv", Long(basic, "LEVEL"), "trophy", Long(basic, "TROPHY"), "guild_uid", Long(basic, "JOINED_GUILD_UID"),
                "guild_name", Str(basic, "GUILD_NAME"), "guild_symbol", Str(basic, "GUILD_SYMBOL"));
        }

        // Takes an item out of the server inbox (or the in-game one) and gives it back; null when there is none.
        static Dictionary<string, object> RemoveInboxItem(Player player, string id, bool inGame)
        {
            if (id == "") return null;
            Dictionary<string, object> items = Get(Get(player.state, inGame ? "inboxData" : "serverInboxData") as Dictionary<string, object>, "INBOX_ITEMS") as Dictionary<string, object>;
            Dictionary<string, object> entry = Get(items, id) as Dictionary<string, object>;
            if (entry != null) items.Remove(id);
            return entry;
        }
    }
}
