// Stand-in for the game's server (a game server is not rebuilt): the guild, guild war, friend, ranking and chat requests
// of OtherRequests. Guilds, invitations and chat channels live in this server's memory, shared by the players it has
// seen (friendships, friend requests and chat blocks are kept with each player); a guild keeps what its members send
// (name, description, symbol, notice, chat, donated troops and resources, guardian places, fort layout). A guild's town
// starts empty and nothing in it is built, repaired or fought over by rules of this server; rankings are empty. A guild
// war has no season here: a guild not at war is registering (status REGISTER); once two guilds have registered
// (/guild/war/register), the war between them goes through its phases (READY, WAR1, WAR2, SCORING, END), each as long as
// Server's warPhase, and then both guilds register anew. Each guild's registered protectors (else its members) hold its
// fort slots in order; a member's attacks, chosen heroes and fallen heroes are kept for the war; no score, loot or
// destruction is reckoned. A member gives troops from the troops it keeps and takes from the guild camp what fits the
// member's guild hall by the troops' housing space, kept with its troops; the camp's room is campRoom, a donation past
// it refused (CampRefusal).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public static partial class OtherRequests
    {
        sealed class GuildRecord
        {
            public long uid;
            // name, desc, type, symbol, condition, name_changetime: as the guild's members sent them.
            public Dictionary<string, object> kept = new Dictionary<string, object>();
            public long masterUid;
            public readonly SortedDictionary<long, Dictionary<string, object>> members = new SortedDictionary<long, Dictionary<string, object>>(); // uid -> joinedTime, role
            // The guild's town as the program reads a village (bgData, ...), plus guildStatus and guardianData.
            public Dictionary<string, object> town;
            public readonly List<object> messages = new List<object>();
            public string notifyId = "", notifyMessage = "";
            // Troops donated to the camp: KIND -> { level -> count }.
            public readonly Dictionary<string, object> campTroops = new Dictionary<string, object>();
            public long lastDonation, lastTake;
            // The guild war: when the guild registered (0: not), its protectors as registered, the guild it is matched with
            // and when their war began; each member's part in it (Fighter).
            public long registered;
            public readonly List<long> protectors = new List<long>();
            public long enemy, warStart;
            public readonly Dictionary<long, Dictionary<string, object>> fighters = new Dictionary<long, Dictionary<string, object>>();
        }

        static readonly SortedDictionary<long, GuildRecord> guilds = new SortedDictionary<long, GuildRecord>();
        static readonly List<Dictionary<string, object>> invitations = new List<Dictionary<string, object>>();
        static long lastGuildUid, lastMessageId, lastInvitationId;

        static GuildRecord GuildOf(long uid)
        {
            GuildRecord g;
            return guilds.TryGetValue(uid, out g) ? g : null;
        }

        static GuildRecord MyGuild(Player player)
        {
            return GuildOf(Long(Part(player.state, "basicData"), "JOINED_GUILD_UID"));
        }

        // The guild as /guild/info gives it (the program's GuildData and guild lists read these keys).
        static Dictionary<string, object> GuildInfo(GuildRecord g)
        {
            Dictionary<string, object> info = new Dictionary<string, object>(g.kept);
            List<object> members = new List<object>();
            long totalTrophy = 0;
            foreach (KeyValuePair<long, Dictionary<string, object>> m in g.members)
            {
                Player p = Known(m.Key, null);
                Dictionary<string, object> basic = p != null ? Part(p.state, "basicData") : D();
                totalTrophy += Long(basic, "TROPHY");
                members.Add(D("uid", m.Key, "nickname", Str(basic, "NICKNAME"), "level", Long(basic, "LEVEL"), "trophy", Long(basic, "TROPHY"),
                    "joinedTime", Long(m.Value, "joinedTime"), "role", Str(m.Value, "role")));
            }
            info["uid"] = g.uid;
            info["master"] = new List<object> { g.masterUid };
            info["members"] = members;
            info["numMembers"] = (long)members.Count;
            info["totalTrophy"] = totalTrophy;
            info["guildtown"] = g.town;
            info["war"] = D("register", RegisterTime(g));
            return info;
        }

        // The player becomes a member (role as given) and their basicData names the guild.
        static Dictionary<string, object> Join(Player player, GuildRecord g, string role)
        {
            long now = Now();
            g.members[player.uid] = D("joinedTime", now, "role", role);
            Dictionary<string, object> basic = Part(player.state, "basicData");
            basic["JOINED_GUILD_UID"] = g.uid;
            basic["JOINED_TIME"] = now;
            basic["IS_MASTER"] = role == "master";
            basic["GUILD_ROLE"] = role;
            basic["GUILD_NAME"] = Str(g.kept, "name");
            basic["GUILD_SYMBOL"] = Str(g.kept, "symbol");
            AddMessage(g, player, role == "master" ? "create" : "join", "");
            return D("cur_guild_uid", g.uid, "is_master", role == "master", "joined_time", now);
        }

        static void Leave(Player player, GuildRecord g, string type)
        {
            if (g == null) return;
            g.members.Remove(player.uid);
            Dictionary<string, object> basic = Part(player.state, "basicData");
            basic["JOINED_GUILD_UID"] = 0L;
            basic["LEFT_TIME"] = Now();
            basic["IS_MASTER"] = false;
            basic["GUILD_ROLE"] = "";
            basic["GUILD_NAME"] = "";
            basic["GUILD_SYMBOL"] = "";
            AddMessage(g, player, type, "");
            if (g.members.Count == 0) guilds.Remove(g.uid);
            else if (g.masterUid == player.uid)
            {
                foreach (long uid in g.members.Keys) { g.masterUid = uid; break; }
                g.members[g.masterUid]["role"] = "master";
            }
        }

        static void AddMessage(GuildRecord g, Player author, string type, string text)
        {
            lastMessageId++;
            Dictionary<string, object> m = g.members.ContainsKey(author.uid) ? g.members[author.uid] : D();
            Dictionary<string, object> basic = Part(author.state, "basicData");
            g.messages.Add(D("id", lastMessageId.ToString(CultureInfo.InvariantCulture), "type", type, "message", text, "createdTime", Now(),
                "author", D("uid", author.uid, "nickname", Str(basic, "NICKNAME"), "level", Long(basic, "LEVEL"), "trophy", Long(basic, "TROPHY"),
                    "joinedTime", Long(m, "joinedTime"), "role", Str(m, "role"))));
        }

        // A guild town read or visit: the guild with its town, as the program's guild mode reads it.
        static Dictionary<string, object> TownOf(GuildRecord g, Player player, long townType)
        {
            if (g == null) return D();
            return D("guild_info", GuildInfo(g), "town_type", townType, "is_master", g.masterUid == player.uid);
        }

        // The guild camp's room in housing space (no shipped table holds it).
        const long campRoom = 30;

        static Dictionary<string, object> Camp(GuildRecord g)
        {
            return D("troops", g.campTroops, "troop_space", Space(g.campTroops), "troop_space_max", campRoom, "last_donation_time", g.lastDonation);
        }

        // ServerErrorType.CampExceedGuildTroopCapacity: the program shows its message and reads the camp again.
        const int CampFull = 7005;

        // The refusal of a donation (/guild/camp/donate) that would pass the camp's room (nothing moves), else 0.
        static int CampRefusal(Dictionary<string, object> data, Player player)
        {
            GuildRecord g = player == null ? null : MyGuild(player);
            long given = List(data, "donated_troops").OfType<Dictionary<string, object>>().Sum(t => HousingSpace(Str(t, "kind"), Str(t, "lv")) * Long(t, "count"));
            return g != null && Space(g.campTroops) + given > campRoom ? CampFull : 0;
        }

        // The housing space of troops (KIND -> { level -> count }), each by its TroopProductTable row as the program finds it.
        static long Space(Dictionary<string, object> troops)
        {
            return troops.Sum(kind => ((Dictionary<string, object>)kind.Value).Sum(lv => HousingSpace(kind.Key, lv.Key) * Long((Dictionary<string, object>)kind.Value, lv.Key)));
        }

        // The gems for a time left (ms) as BasicData.CalculateGemByTimeForDonation prices it from ConfigDataTable's
        // donationTimeRange (seconds) and donationTimeToGem, past the last range at the last one's rate (a time past timeMax,
        // a week, the program prices in parts: no cooldown comes near it).
        static long DonationGems(long left)
        {
            Dictionary<string, string> config = Table("ConfigDataTable").Find(r => true);
            long[] range = Enumerable.Range(1, 4).Select(n => Long(config, "donationTimeRange" + n)).ToArray();
            long[] gem = Enumerable.Range(1, 4).Select(n => Long(config, "donationTimeToGem" + n)).ToArray();
            long time = left / 1000;
            int i = 1;
            while (i < range.Length - 1 && time > range[i]) i++;
            return time <= 0 ? 0 : time <= range[0] ? gem[0] : (time - range[i - 1]) / ((range[i] - range[i - 1]) / (gem[i] - gem[i - 1])) + gem[i - 1];
        }

        static long HousingSpace(string kind, string lv)
        {
            string resource = Str(Table("TroopResourceTable").Find(r => Str(r, "troopType") == kind), "id");
            return Long(Table("TroopProductTable").Find(r => Str(r, "resourceId") == resource && Str(r, "level") == lv), "housingSpace");
        }

        static Dictionary<string, object> Guild(string path, Dictionary<string, object> data, Player player)
        {
            GuildRecord mine = MyGuild(player);
            switch (path)
            {
                case "/guild/create":
                {
                    Leave(player, mine, "leave");
                    lastGuildUid++;
                    GuildRecord g = new GuildRecord { uid = lastGuildUid, masterUid = player.uid };
                    foreach (string key in new[] { "name", "desc", "type", "symbol", "condition" })
                    {
                        if (data.ContainsKey(key)) g.kept[key] = data[key];
                    }
                    g.town = D("guildStatus", D("TOWNHALL_LV", 1L, "STAR", 0L, "GEM", 0L, "GEM_USED", 0L, "GOLD", 0L, "NECTAR", 0L),
                        "bgData", D("VER", 0L, "CREATED_BGOBJECT_COUNT", 0L, "BGOBJECTS", D()),
                        "guardianData", D("LIST", D(), "PLACED", D()));
                    guilds[g.uid] = g;
                    return Join(player, g, "master");
                }
                case "/guild/join":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid"));
                    if (g == null) return D();
                    if (mine != g) Leave(player, mine, "leave");
                    return Join(player, g, "member");
                }
                case "/guild/leave":
                    Leave(player, mine, "leave");
                    return D("cur_guild_uid", 0L, "is_master", false);
                case "/guild/kickout":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid"));
                    Player member = Known(Long(data, "member_uid"), null);
                    if (g != null && member != null && g.members.ContainsKey(member.uid)) Leave(member, g, "kickout");
                    return D();
                }
                case "/guild/role/change":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid"));
                    long uid = Long(data, "user_uid");
                    if (g != null && g.members.ContainsKey(uid))
                    {
                        string role = Str(data, "new_role");
                        if (role == "master")
                        {
                            g.members[g.masterUid]["role"] = "member";
                            g.masterUid = uid;
                        }
                        g.members[uid]["role"] = role;
                        Player p = Known(uid, null);
                        if (p != null)
                        {
                            Part(p.state, "basicData")["GUILD_ROLE"] = role;
                            Part(p.state, "basicData")["IS_MASTER"] = role == "master";
                        }
                        AddMessage(g, player, "role", "");
                    }
                    return D();
                }
                case "/guild/modify":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    if (g == null) return D();
                    foreach (string key in new[] { "desc", "type", "symbol", "condition" })
                    {
                        if (data.ContainsKey(key)) g.kept[key] = data[key];
                    }
                    Part(player.state, "basicData")["GUILD_SYMBOL"] = Str(g.kept, "symbol");
                    return D("updated", D("guild_uid", g.uid, "symbol", Str(g.kept, "symbol")));
                }
                case "/guild/name/change":
                    if (mine != null)
                    {
                        mine.kept["name"] = Str(data, "name");
                        mine.kept["name_changetime"] = Now();
                        foreach (long uid in mine.members.Keys)
                        {
                            Player p = Known(uid, null);
                            if (p != null) Part(p.state, "basicData")["GUILD_NAME"] = Str(data, "name");
                        }
                    }
                    return D();
                case "/guild/info":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid"));
                    return g != null ? D("guild", GuildInfo(g)) : D();
                }
                case "/guild/recommend":
                case "/guild/find":
                {
                    // The guilds on this server (by name for a search), in the order they were made.
                    List<object> found = new List<object>();
                    string keyword = Str(data, "keyword");
                    foreach (GuildRecord g in guilds.Values)
                    {
                        if (keyword == "" || Str(g.kept, "name").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(GuildInfo(g));
                    }
                    return D("guilds", found);
                }
                case "/guild/recommend/register":
                    return D();
                case "/guild/invite/send":
                {
                    if (mine == null) return D();
                    lastInvitationId++;
                    Dictionary<string, object> basic = Part(player.state, "basicData");
                    invitations.Add(D("id", lastInvitationId.ToString(CultureInfo.InvariantCulture), "invitee_uid", Long(data, "invitee_uid"), "createdTime", Now(),
                        "host", D("uid", player.uid, "nick", Str(basic, "NICKNAME"), "lv", Long(basic, "LEVEL")), "guild", GuildInfo(mine)));
                    return D();
                }
                case "/guild/invite/list":
                {
                    List<object> mineInvited = new List<object>();
                    foreach (Dictionary<string, object> inv in invitations)
                    {
                        if (Long(inv, "invitee_uid") == player.uid)
                        {
                            GuildRecord g = GuildOf(Long(Get(inv, "guild") as Dictionary<string, object>, "uid"));
                            if (g != null) inv["guild"] = GuildInfo(g);
                            mineInvited.Add(inv);
                        }
                    }
                    return D("invitations", mineInvited);
                }
                case "/guild/invite/accept":
                case "/guild/invite/reject":
                {
                    Dictionary<string, object> inv = invitations.Find(i => Str(i, "id") == Str(data, "invitation_id"));
                    if (inv == null) return D();
                    invitations.Remove(inv);
                    GuildRecord g = GuildOf(Long(Get(inv, "guild") as Dictionary<string, object>, "uid"));
                    if (path.EndsWith("accept", StringComparison.Ordinal) && g != null)
                    {
                        if (mine != g) Leave(player, mine, "leave");
                        return Join(player, g, "member");
                    }
                    return D();
                }
                case "/guild/msg/send":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    if (g != null) AddMessage(g, player, Str(data, "msg_type") != "" ? Str(data, "msg_type") : "chat", Str(data, "msg_text"));
                    return D();
                }
                case "/guild/msg/list":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    List<object> newestFirst = new List<object>(g != null ? g.messages : new List<object>());
                    newestFirst.Reverse();
                    return D("messages", newestFirst);
                }
                case "/guild/msg/news":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    if (g == null) return D();
                    // The messages after the one the program saw last.
                    int count = 0;
                    for (int i = g.messages.Count - 1; i >= 0 && Str(g.messages[i] as Dictionary<string, object>, "id") != Str(data, "msg_oid"); i--) count++;
                    return D("new_msg_count", count, "notify_id", g.notifyId, "notify_message", g.notifyMessage, "push_cooltime", 0L);
                }
                case "/guild/notify/update":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    if (g != null)
                    {
                        lastMessageId++;
                        g.notifyId = lastMessageId.ToString(CultureInfo.InvariantCulture);
                        g.notifyMessage = Str(data, "message");
                    }
                    return D();
                }
                case "/guild/notify/push":
                    return D();
                case "/guild/town/read":
                    return TownOf(mine, player, Long(data, "town_type"));
                case "/guild/town/visit":
                    return TownOf(GuildOf(Long(data, "guild_uid")), player, Long(data, "town_type"));
                case "/guild/town/ranking":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    return D("members", g != null ? GuildInfo(g)["members"] : new List<object>());
                }
                case "/guild/town/donate":
                    // The resources members give are kept in the guild's status.
                    if (mine != null)
                    {
                        Dictionary<string, object> status = Part(mine.town, "guildStatus");
                        status["GOLD"] = Long(status, "GOLD") + Long(data, "gold");
                        status["NECTAR"] = Long(status, "NECTAR") + Long(data, "nectar");
                        status["GEM"] = Long(status, "GEM") + Long(data, "gem");
                    }
                    return D();
                case "/guild/town/bg/move":
                    // The fort layout: new tile coordinates for the town's objects that exist.
                    if (mine != null)
                    {
                        Dictionary<string, object> objects = Part(Part(mine.town, "bgData"), "BGOBJECTS");
                        foreach (KeyValuePair<string, object> moved in Get(data, "placed_state") as Dictionary<string, object> ?? D())
                        {
                            Dictionary<string, object> bg = Get(objects, moved.Key) as Dictionary<string, object>;
                            if (bg != null) bg["TC"] = moved.Value;
                        }
                    }
                    return D();
                case "/guild/town/bg/upgrade":
                case "/guild/town/bg/upgrade_multi":
                case "/guild/town/bg/upgrade_qc":
                case "/guild/town/bg/upgrade_cancel":
                case "/guild/town/bg/repair":
                case "/guild/town/bg/repair_qc":
                case "/guild/town/bg/repair_cancel":
                case "/guild/town/guardian/lvup_by_hero":
                    // Building, repairing and levelling in the guild's town are the server's rules: nothing changes.
                    return D();
                case "/guild/town/guardian/place_to":
                    if (mine != null) Part(mine.town, "guardianData")["PLACED"] = Get(data, "placed_state") ?? D();
                    return D();
                case "/guild/town/guardian/inc_limit_cnt":
                    return mine != null ? ExpandLimit(Part(mine.town, "guardianData"), "LIMIT_COUNT", Long(data, "inc_cnt")) : D();
                case "/guild/camp/info":
                    return mine != null ? D("guildcamp", Camp(mine)) : D("guildcamp", D());
                case "/guild/camp/donate":
                    // The troops given leave the giver's kept troops (troopData's TROOPOBJECTS: KIND -> count).
                    if (mine == null) return D("guildcamp", D());
                    foreach (object item in List(data, "donated_troops"))
                    {
                        Dictionary<string, object> troop = item as Dictionary<string, object>, army = Part(Part(player.state, "troopData"), "TROOPOBJECTS");
                        Dictionary<string, object> levels = Part(mine.campTroops, Str(troop, "kind"));
                        string lv = Str(troop, "lv");
                        levels[lv] = Long(levels, lv) + Long(troop, "count");
                        army[Str(troop, "kind")] = Long(army, Str(troop, "kind")) - Long(troop, "count");
                    }
                    mine.lastDonation = Now();
                    Part(player.state, "basicData")["GUILD_TROOP_DONA_TIME"] = mine.lastDonation;
                    return D("guildcamp", Camp(mine));
                case "/guild/camp/take":
                {
                    // What fits the taking member's guild hall (its capacity less what it holds, by housing space) goes there,
                    // kept with the member's troops as the program reads them (troopData's TROOPOBJECTS_IN_GUILDHALL: KIND ->
                    // { level -> count }); the rest stays in the camp.
                    if (mine == null) return D("guildcamp", D(), "guildhall", D("troops", D()));
                    Dictionary<string, object> hall = Part(Part(player.state, "troopData"), "TROOPOBJECTS_IN_GUILDHALL");
                    long room = Long(Building(player, "GUILDHALL"), "capacity"), free = room - Space(hall);
                    foreach (KeyValuePair<string, object> kind in mine.campTroops.ToList())
                    {
                        Dictionary<string, object> from = (Dictionary<string, object>)kind.Value;
                        foreach (string lv in from.Keys.ToList())
                        {
                            long space = HousingSpace(kind.Key, lv), n = space > 0 ? Math.Min(Long(from, lv), free / space) : 0;
                            if (n == 0) continue;
                            Dictionary<string, object> to = Part(hall, kind.Key);
                            to[lv] = Long(to, lv) + n;
                            free -= n * space;
                            from[lv] = Long(from, lv) - n;
                            if (Long(from, lv) == 0) from.Remove(lv);
                        }
                        if (from.Count == 0) mine.campTroops.Remove(kind.Key);
                    }
                    mine.lastTake = Now();
                    Part(player.state, "basicData")["GUILD_TROOP_TAKE_TIME"] = mine.lastTake;
                    return D("guildcamp", Camp(mine), "guildhall", D("troops", hall, "troop_space", Space(hall), "troop_space_max", room, "last_take_time", mine.lastTake));
                }
                case "/guild/camp/complete/cooltime":
                {
                    // The cooldown of the player's last donation or take (ConfigDataTable's for the player's role, as
                    // DonationWindow reads it) ends now: its time moves back a cooldown, and the time that was left (at most
                    // a cooldown) is paid from the kept gems as the program prices it.
                    Dictionary<string, object> basic = Part(player.state, "basicData");
                    string type = Str(data, "cooltime_type"), role = Str(basic, "GUILD_ROLE"), key = type == "donation" ? "GUILD_TROOP_DONA_TIME" : "GUILD_TROOP_TAKE_TIME";
                    long cooltime = Long(Table("ConfigDataTable").Find(r => true), (type == "donation" ? "guildDonation_SendCoolTime" : "guildDonation_CoolTime")
                        + (role == "master" ? "1" : role == "vice" || role == "elite" ? "2" : "3"));
                    long now = Now(), gems = DonationGems(Math.Min(cooltime, Long(basic, key) + cooltime - now));
                    basic[key] = now - cooltime;
                    basic["GEM"] = Long(basic, "GEM") - gems;
                    return D("actual_consumed_gems", gems, "current_guild_role", role, "cooltime_type", type);
                }
            }
            return null;
        }

        // The fort slots of a guild war's battlefield in order (the program's ProtectorSlot: fort, then place).
        static readonly string[] protectorSlots = { "FORT_A_1", "FORT_A_2", "FORT_A_3", "FORT_B_1", "FORT_B_2", "FORT_B_3", "FORT_C_1", "FORT_C_2", "FORT_C_3", "FORT_C_4" };
        static readonly long[] protectorSlotIds = { 10, 11, 12, 20, 21, 22, 30, 31, 32, 33 };

        // The guild's protectors, slot by slot: the members it registered for the war that are still members, else all its
        // members (in the order they joined).
        static List<Player> Protectors(GuildRecord g)
        {
            List<long> uids = g.protectors.FindAll(uid => g.members.ContainsKey(uid));
            if (uids.Count == 0) uids = g.members.Keys.OrderBy(uid => Long(g.members[uid], "joinedTime")).ToList();
            List<Player> players = new List<Player>();
            foreach (long uid in uids)
            {
                Player p = Known(uid, null);
                if (p != null && players.Count < protectorSlots.Length) players.Add(p);
            }
            return players;
        }

        // The protector in a guild's slot (its ProtectorSlot number), or null.
        static Player ProtectorIn(GuildRecord g, long slot)
        {
            int index = Array.IndexOf(protectorSlotIds, slot);
            List<Player> protectors = g == null || index < 0 ? new List<Player>() : Protectors(g);
            return index >= 0 && index < protectors.Count ? protectors[index] : null;
        }

        // The guild a guild is at war with, or null.
        static GuildRecord EnemyOf(GuildRecord g)
        {
            return g == null ? null : GuildOf(g.enemy);
        }

        // The phases of a war in order, each warPhase long (ms, set by Server) from the war's start.
        static readonly string[] warPhases = { "READY", "WAR1", "WAR2", "SCORING", "END" };
        public static long warPhase = 180000;

        // The phase (an index of warPhases) of the guild's war, or -1 when it is not at war. A war past its END is over: both
        // its guilds are back to registering, unregistered.
        static int WarPhase(GuildRecord g)
        {
            GuildRecord enemy = EnemyOf(g);
            if (enemy == null) return -1;
            long phase = (Now() - g.warStart) / warPhase;
            if (phase < warPhases.Length) return (int)phase;
            foreach (GuildRecord side in new[] { g, enemy })
            {
                side.registered = side.enemy = side.warStart = 0;
                side.protectors.Clear();
                side.fighters.Clear();
            }
            return -1;
        }

        // The war status as the program reads it (/guild/war/status, a battlefield side's "status"), "next" being when it
        // ends and the program asks again: NONE without a guild; REGISTER for a guild not at war (UNREGISTERED until it
        // registers), asked again a phase on; else the phase of its war. No reward.
        static Dictionary<string, object> WarStatus(GuildRecord g)
        {
            int phase = g == null ? -1 : WarPhase(g);
            if (phase >= 0) return D("war", warPhases[phase], "guild", "STANDARD", "next", g.warStart + (phase + 1) * warPhase, "is_reward", false);
            return D("war", g == null ? "NONE" : "REGISTER", "guild", g == null || g.registered > 0 ? "STANDARD" : "UNREGISTERED",
                "next", Now() + warPhase, "is_reward", false);
        }

        // The registration the program compares its members' joining times with: the guild's, else the one being made now.
        static long RegisterTime(GuildRecord g)
        {
            return g.registered > 0 ? g.registered : Now();
        }

        // A member's part in the guild's war: the heroes chosen for its attacks, those fallen in them, the attacks started.
        static Dictionary<string, object> Fighter(GuildRecord g, Player player)
        {
            Dictionary<string, object> f;
            if (!g.fighters.TryGetValue(player.uid, out f)) g.fighters[player.uid] = f = D("selected_heroes", new List<object>(), "dead_heroes", new List<object>(), "attacks", 0L);
            return f;
        }

        // A battlefield's side as the war map reads it: the guild's info and war status, its forts (none destroyed) and its
        // protectors.
        static Dictionary<string, object> BattlefieldInfo(GuildRecord g, Player player)
        {
            List<Player> protectors = Protectors(g);
            return D("guild_uid", g.uid, "name", Str(g.kept, "name"), "symbol", Str(g.kept, "symbol"), "numMembers", (long)g.members.Count,
                "register", RegisterTime(g), "is_protector", protectors.Contains(player), "score", 0L, "war_score", 0L, "status", WarStatus(g));
        }

        static Dictionary<string, object> Forts()
        {
            return D("FORT_A", D("destroy_rate", 0L), "FORT_B", D("destroy_rate", 0L), "FORT_C", D("destroy_rate", 0L));
        }

        static Dictionary<string, object> ProtectorSlots(GuildRecord g)
        {
            Dictionary<string, object> slots = D();
            List<Player> protectors = Protectors(g);
            for (int i = 0; i < protectors.Count; i++)
            {
                Dictionary<string, object> basic = Part(protectors[i].state, "basicData");
                slots[protectorSlots[i]] = D("uid", protectors[i].uid, "nick", Str(basic, "NICKNAME"), "lv", Long(basic, "LEVEL"), "destroy_rate", 0L);
            }
            return slots;
        }

        static Dictionary<string, object> GuildWar(string path, Dictionary<string, object> data, Player player)
        {
            GuildRecord mine = MyGuild(player);
            GuildRecord enemy = mine != null && WarPhase(mine) >= 0 ? EnemyOf(mine) : null;
            switch (path)
            {
                case "/guild/war/status":
                    return WarStatus(mine);
                case "/guild/war/register":
                    // The guild registers with its protectors, and is matched with the first other registered guild not at
                    // war: their war starts.
                    if (mine == null) return D();
                    mine.registered = Now();
                    mine.protectors.Clear();
                    foreach (object uid in List(data, "protector_uid_list")) mine.protectors.Add(Convert.ToInt64(uid, CultureInfo.InvariantCulture));
                    if (enemy == null)
                    {
                        foreach (GuildRecord other in guilds.Values)
                        {
                            if (other != mine && WarPhase(other) < 0 && other.registered > 0)
                            {
                                mine.enemy = other.uid;
                                other.enemy = mine.uid;
                                mine.warStart = other.warStart = Now();
                                break;
                            }
                        }
                    }
                    return D();
                case "/guild/war/battlefield/read":
                    // The player's side, with the guild it is at war with.
                    if (mine == null) return D();
                    return enemy == null ? D("info", BattlefieldInfo(mine, player))
                        : D("info", BattlefieldInfo(mine, player), "forts", Forts(), "protectors", ProtectorSlots(mine), "enemy_info", BattlefieldInfo(enemy, player));
                case "/guild/war/battlefield/read_enemy":
                    if (mine == null || enemy == null) return D();
                    return D("my_info", BattlefieldInfo(mine, player), "info", BattlefieldInfo(enemy, player), "forts", Forts(), "protectors", ProtectorSlots(enemy));
                case "/guild/war/register_request/cnt":
                    return D("request", 0L);
                case "/guild/war/ranking/guild":
                    return D("top", new List<object>());
                case "/guild/war/ranking/contribution":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid"));
                    return D("members", g != null ? GuildInfo(g)["members"] : new List<object>());
                }
                case "/guild/war/protector/visit":
                    // The village of the protector in the slot asked (pos), nothing to plunder.
                    return D("protector", VillageOf(ProtectorIn(GuildOf(Long(data, "guild_uid")), Long(data, "pos"))), "gold", 0L, "nectar", 0L, "aether", 0L, "is_lock", false);
                case "/guild/war/fort/visit":
                {
                    GuildRecord g = GuildOf(Long(data, "guild_uid")) ?? mine;
                    return g != null ? D("guild_info", GuildInfo(g), "gold", 0L, "nectar", 0L, "aether", 0L, "is_lock", false) : D("gold", 0L, "nectar", 0L);
                }
                case "/guild/war/battlefield/ready":
                {
                    // Before an attack: the member's tickets (ConfigDataTable's guildWarTicketCount, one an attack started),
                    // the heroes it chose last and those fallen in its attacks.
                    if (mine == null) return D();
                    Dictionary<string, object> f = Fighter(mine, player);
                    long tickets = Long(Table("ConfigDataTable").Find(r => true), "guildWarTicketCount");
                    return D("ticket", Math.Max(0L, tickets - Long(f, "attacks")), "selected_heroes", f["selected_heroes"], "dead_heroes", f["dead_heroes"]);
                }
                case "/guild/war/battlefield/save_selected_heroes":
                    if (mine != null) Fighter(mine, player)["selected_heroes"] = List(data, "selected_heroes");
                    return D();
                case "/guild/war/attack/start":
                    if (mine != null) Fighter(mine, player)["attacks"] = Long(Fighter(mine, player), "attacks") + 1;
                    return D();
                case "/guild/war/attack/end":
                {
                    // Kept in the attacker's battle log as the other battles are, against the protector of the slot; its
                    // fallen heroes are kept. The heroes sent come back with the exp the player's data holds: score, loot
                    // and destruction are the server's to reckon, none.
                    KeepAttackLog(player, data, ProtectorIn(GuildOf(Long(data, "guild_uid")), Long(data, "pos")), "GuildWar");
                    if (mine != null)
                    {
                        List<object> dead = (List<object>)Fighter(mine, player)["dead_heroes"];
                        foreach (object id in List(data, "deadHero")) if (!dead.Contains(id)) dead.Add(id);
                    }
                    Dictionary<string, object> kept = Get(Get(player.state, "heroData") as Dictionary<string, object>, "HERO_INFO_LIST") as Dictionary<string, object>;
                    Dictionary<string, object> heroes = D();
                    foreach (object id in List(data, "deployedHero"))
                    {
                        heroes[Convert.ToString(id, CultureInfo.InvariantCulture)] = D("EXP", Long(Get(kept, Convert.ToString(id, CultureInfo.InvariantCulture)) as Dictionary<string, object>, "HERO_EXP"));
                    }
                    return D("heroes", heroes, "score", 0L, "gold", 0L, "nectar", 0L, "aether", 0L);
                }
                case "/guild/war/battlefield/battle_log":
                case "/guild/war/battlefield/status":
                case "/guild/war/protector/update":
                case "/guild/war/register_request":
                case "/guild/war/reward":
                case "/guild/war/visit/end":
                    // No battlefield state beyond the protectors, no scores or loot reckoned.
                    return D();
            }
            return null;
        }

        // ---- friends, rankings, social platforms ----

        // The uids a player keeps under name in this server's part of the player's state: "friends" (kept both ways),
        // "waiting" (friend requests to the player), "banned" (chat authors the player blocks). Kept with the player,
        // they end with the server that has the player.
        static SortedSet<long> Of(Player p, string name)
        {
            SortedSet<long> set = Get(Kept(p), name) as SortedSet<long>;
            if (set == null) Kept(p)[name] = set = new SortedSet<long>();
            return set;
        }

        static List<object> Profiles(IEnumerable<long> uids)
        {
            List<object> list = new List<object>();
            foreach (long uid in uids)
            {
                Player p = Known(uid, null);
                if (p != null) list.Add(Profile(p));
            }
            return list;
        }

        static Dictionary<string, object> Social(string path, Dictionary<string, object> data, Player player)
        {
            long other = Long(data, "friend_uid");
            Player friend = Known(other, null);
            switch (path)
            {
                case "/friend/request":
                    if (other != player.uid && friend != null && !Of(player, "friends").Contains(other)) Of(friend, "waiting").Add(player.uid);
                    return D();
                case "/friend/accept":
                    if (Of(player, "waiting").Remove(other) && Bool(data, "allow") && friend != null)
                    {
                        Of(player, "friends").Add(other);
                        Of(friend, "friends").Add(player.uid);
                        // The pair's last interaction kept on both sides: the acceptance.
                        Part(Kept(player), "friendsSince")[other.ToString(CultureInfo.InvariantCulture)] = Now();
                        Part(Kept(friend), "friendsSince")[player.uid.ToString(CultureInfo.InvariantCulture)] = Now();
                    }
                    return D();
                case "/friend/delete":
                    Of(player, "friends").Remove(other);
                    if (friend != null) Of(friend, "friends").Remove(player.uid);
                    return D();
                case "/friend/list":
                {
                    List<object> friends = Profiles(Of(player, "friends"));
                    foreach (Dictionary<string, object> f in friends) f["relationTime"] = Long(Part(Kept(player), "friendsSince"), Str(f, "uid"));
                    return D("friendList", friends);
                }
                case "/friend/waiting":
                    return D("waitingList", Profiles(Of(player, "waiting")));
                case "/friend/recommend":
                {
                    List<long> others = new List<long>();
                    foreach (long uid in seen.Keys)
                    {
                        if (uid != player.uid && !Of(player, "friends").Contains(uid)) others.Add(uid);
                    }
                    return D("recommendList", Profiles(others));
                }
                case "/friend/find_nick":
                {
                    List<long> found = new List<long>();
                    foreach (Player p in seen.Values)
                    {
                        string nick = Str(Part(p.state, "basicData"), "NICKNAME");
                        if (p != player && nick != "" && nick.IndexOf(Str(data, "nick"), StringComparison.OrdinalIgnoreCase) >= 0) found.Add(p.uid);
                    }
                    return D("find_data", Profiles(found));
                }
                case "/friend/info":
                {
                    Player p = Known(Long(data, "target_uid"), player);
                    Dictionary<string, object> info = Profile(p);
                    info["guild_role"] = Str(Part(p.state, "basicData"), "GUILD_ROLE");
                    return info;
                }
                case "/friend/resource/read":
                    // Friends' resource boosts are the server's to reckon: none.
                    return D("socialData", D("BOOSTING", new List<object>()));
                case "/friend/resource/multi_boost_and_collect":
                case "/friend/boosting/kakao":
                case "/friend/invite/kakao":
                case "/friend/invite/fb":
                case "/friend/invite/line":
                    return D();
                case "/friend/list/kakao":
                    return D("friend_list", new List<object>());
                case "/friend/list/fb":
                case "/friend/list/line":
                    return D("friends", new List<object>());
                case "/ranking/trophy":
                case "/ranking/trophy/local":
                case "/ranking/guild":
                case "/ranking/star":
                case "/ranking/resource":
                case "/ranking/hero":
                    // Rankings are the server's to reckon: empty.
                    return D("top", new List<object>());
            }
            return null;
        }

        // ---- world and country chat ----

        // Channel ("global:3", "local:KR:1") -> its messages, oldest first (the players each player blocks: Of(player, "banned")).
        static readonly Dictionary<string, List<object>> channels = new Dictionary<string, List<object>>();

        static List<object> Channel(string name)
        {
            List<object> list;
            if (!channels.TryGetValue(name, out list)) channels[name] = list = new List<object>();
            return list;
        }

        // The messages of a channel written after lastget_ts (not by blocked players), and the new read time.
        static Dictionary<string, object> ChatSince(string name, Dictionary<string, object> data, Player player)
        {
            List<object> since = new List<object>();
            foreach (Dictionary<string, object> m in Channel(name))
            {
                long author = Long(Get(m, "author") as Dictionary<string, object>, "uid");
                if (Long(m, "created_ts") > Long(data, "lastget_ts") && !Of(player, "banned").Contains(author)) since.Add(m);
            }
            return D("msgs", since, "lastget_ts", Now());
        }

        static Dictionary<string, object> Chat(string path, Dictionary<string, object> data, Player player)
        {
            string country = Str(data, "country") != "" ? Str(data, "country") : Str(Part(player.state, "basicData"), "CN");
            string local = "local:" + country + ":" + Str(data, "channel");
            string global = "global:" + Str(data, "channel");
            switch (path)
            {
                case "/chat/global/list":
                    return ChatSince(global, data, player);
                case "/chat/local/list":
                    return ChatSince(local, data, player);
                case "/chat/global/write":
                case "/chat/local/write":
                {
                    string name = path.StartsWith("/chat/global", StringComparison.Ordinal) ? global : local;
                    lastMessageId++;
                    Dictionary<string, object> author = Profile(player);
                    Channel(name).Add(D("id", lastMessageId.ToString(CultureInfo.InvariantCulture), "created_ts", Now(), "message", Str(data, "msg"),
                        "channel", Str(data, "channel"), "author", author));
                    return ChatSince(name, data, player);
                }
                case "/chat/ban/list":
                    return D("ban_list", Profiles(Of(player, "banned")));
                case "/chat/ban/add":
                    Of(player, "banned").Add(Long(data, "ban_uid"));
                    return D();
                case "/chat/ban/remove":
                    Of(player, "banned").Remove(Long(data, "ban_uid"));
                    return D();
            }
            return null;
        }
    }
}
