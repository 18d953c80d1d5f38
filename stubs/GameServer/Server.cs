// Stand-in for the game's server (a game server is not rebuilt): the core of it, an HTTP server on 127.0.0.1 that speaks
// the program's protocol (src/RenriVo/AssistantSystem/J/JWWW.cs, JInOut/Encoder.cs) and answers the start path and the
// village's periodic requests; every other path goes to OtherRequests.Answer (or is refused by OtherRequests.Refusal).
// Protocol: a POST body is Base64 of the UTF-8 JSON {"uid", "sid", "data"}; the reply is {"error", "data", "sid"?} encoded
// the same way. GET /RenriVo/sys/msg gives the server message encoded the same way; GET /notice/list gives a plain JSON array.
// Players live in memory only: a new one starts from the new-player data file (NewPlayer.json beside the program).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        // One request as it came in: method, path (without query), the sender's uid, and the request's "data"
        // (for a GET, the query's values as strings).
        public sealed class Received
        {
            public string method;
            public string path;
            public long uid;
            public Dictionary<string, object> data;
        }

        public const string ServerMessagePath = "/RenriVo/sys/msg";

        public readonly int port;
        public readonly string baseUrl;
        // The versions the server message names as minimum and current; the bundle version in MyIni or below it.
        public string version = "0";
        // The length of a guild war's phase, in seconds.
        public int warPhase = 180;

        // The program's Resources folder, whose Table/ holds the shipped tables the answers read: found as the settings
        // are (Program), from the current folder and from the program's folder upwards.
        public string resources = Path.GetDirectoryName(Program.FindUpwards(Directory.GetCurrentDirectory()) ?? Program.FindUpwards(AppContext.BaseDirectory) ?? "");

        // A test's own answer to a request, tried before the server's: (error, data), or null to let the server answer.
        public Func<Received, Player, KeyValuePair<int, Dictionary<string, object>>?> testAnswer;

        readonly string newPlayerPath;
        readonly object gate = new object();
        readonly Dictionary<long, Player> players = new Dictionary<long, Player>();
        readonly List<Received> received = new List<Received>();
        long nextUid = 1;
        // This server's own folder under the temp folder (made by Start, removed by Stop): the replay and preset files.
        string files;
        HttpListener listener;
        Thread thread;

        // newPlayerPath null: NewPlayer.json beside the program.
        public Server(int port, string newPlayerPath = null)
        {
            this.port = port;
            baseUrl = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            this.newPlayerPath = newPlayerPath ?? Path.Combine(AppContext.BaseDirectory, "NewPlayer.json");
        }

        public void Start()
        {
            OtherRequests.Forget();
            files = Directory.CreateTempSubdirectory("GameServer-").FullName;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
            thread.Join();
            Directory.Delete(files, true);
        }

        public void Dispose() { Stop(); }

        public Player GetPlayer(long uid)
        {
            lock (gate)
            {
                Player player;
                return players.TryGetValue(uid, out player) ? player : null;
            }
        }

        // The requests received so far, oldest first.
        public List<Received> Requests()
        {
            lock (gate) return new List<Received>(received);
        }

        void Serve()
        {
            HttpListener own = listener;
            while (true)
            {
                HttpListenerContext context;
                try { context = own.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                try
                {
                    lock (gate) Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + context.Request.Url.AbsolutePath + " failed: " + e);
                    try { context.Response.StatusCode = 500; } catch (Exception) { } // the reply was already under way, or the server stopped
                }
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            Received r = new Received { method = request.HttpMethod, path = path, data = new Dictionary<string, object>() };
            string sid = null;
            if (request.HttpMethod == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                Dictionary<string, object> message = Json.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim()))) as Dictionary<string, object>;
                r.uid = ToLong(Get(message, "uid"));
                sid = Get(message, "sid") as string;
                r.data = Get(message, "data") as Dictionary<string, object> ?? new Dictionary<string, object>();
            }
            else
            {
                foreach (string key in request.QueryString.AllKeys)
                {
                    if (key != null) r.data[key] = request.QueryString[key];
                }
                r.uid = ToLong(Get(r.data, "uid"));
            }
            received.Add(r);

            if (path == ServerMessagePath)
            {
                Reply(context, Encoded(0, ServerMessage(), null));
                return;
            }
            if (path == "/notice/list")
            {
                // No notices are posted on this server.
                Reply(context, "[]");
                return;
            }
            if (path == "/auth/talvotor" || path == "/auth/signin")
            {
                Player loggedIn = LogIn(r.data);
                Reply(context, Encoded(0, LoginReply(loggedIn, r.data), loggedIn.sid));
                return;
            }

            Player player = GetPlayer(r.uid);
            // Other requests need a logged-in player's session; the other /auth/ paths and GETs are answered without one.
            if (request.HttpMethod == "POST" && !path.StartsWith("/auth/", StringComparison.Ordinal))
            {
                if (player == null)
                {
                    Reply(context, Encoded(3, null, null)); // InvalidUid
                    return;
                }
                if (sid != player.sid)
                {
                    Reply(context, Encoded(3001, null, null)); // InvalidSession
                    return;
                }
            }

            KeyValuePair<int, Dictionary<string, object>>? own = testAnswer == null ? null : testAnswer(r, player);
            if (own != null)
            {
                Reply(context, Encoded(own.Value.Key, own.Value.Value, null));
                return;
            }
            OtherRequests.resources = resources;
            OtherRequests.files = files;
            OtherRequests.warPhase = warPhase * 1000L;
            int refused = OtherRequests.Refusal(path, r.data, player);
            if (refused != 0)
            {
                Reply(context, Encoded(refused, null, null));
                return;
            }
            Dictionary<string, object> answer = Core(path, r.data, player);
            if (answer == null)
            {
                answer = OtherRequests.Answer(path, r.data, player);
            }
            if (answer == null)
            {
                Console.Error.WriteLine("GameServer: unknown path " + path + ", answered error 0 with empty data");
                answer = new Dictionary<string, object>();
            }
            Reply(context, Encoded(0, answer, null));
        }

        // The reply data of the core paths, null for any other.
        Dictionary<string, object> Core(string path, Dictionary<string, object> data, Player player)
        {
            switch (path)
            {
                case "/game/readall":
                    Player target = GetPlayer(ToLong(Get(data, "target_uid"))) ?? player;
                    Dictionary<string, object> all = new Dictionary<string, object>(target.state);
                    all["ts"] = Now();
                    if (target.lastSeq > 0) all["lastSeq"] = target.lastSeq;
                    return all;
                case "/game/inboxread":
                    // The server inbox as readall gives it (no server sends mail here: it holds what the data file holds).
                    return Get(player.state, "serverInboxData") as Dictionary<string, object>
                        ?? new Dictionary<string, object> { { "INBOX_ITEMS", new Dictionary<string, object>() } };
                case "/game/events":
                    // No events run on this server.
                    return new Dictionary<string, object> { { "events", new List<object>() } };
                case "/game/events/limited_count":
                    return new Dictionary<string, object> { { "events", new List<object>() }, { "history", new List<object>() } };
                case "/game/broadcast":
                    return new Dictionary<string, object> { { "broadcast", new List<object>() } };
                case "/game/ping":
                    return new Dictionary<string, object>();
                case "/sync/sync_gamedata":
                    Sync(player, Get(data, "action_logs") as List<object>);
                    return new Dictionary<string, object>();
            }
            return null;
        }

        Dictionary<string, object> ServerMessage()
        {
            return new Dictionary<string, object>
            {
                { "status", "ONLIVE" },
                { "minVersion", version },
                { "curVersion", version },
                { "gameServerUrl", baseUrl },
                { "marketUrl", "" },
                { "detailUrl", "" },
                { "endTimestamp", 0 },
                { "isStandby", false },
                { "alarmMessageTextKr", "" },
                { "alarmMessageTextEng", "" },
                { "alarmPopupQuitFlag", false },
                { "couponFlag", false },
                { "reviewFlag", false },
                { "reviewRewardFlag", false },
                { "recommendFlag", false },
                { "tapjoyFlag", false },
                { "useVideoRecordFlag", false },
            };
        }

        // A known gid logs its player in again; an empty or unknown gid gets a new player (with that gid, or a new one).
        Player LogIn(Dictionary<string, object> data)
        {
            string gid = Get(data, "gid") as string;
            Player player = null;
            if (!string.IsNullOrEmpty(gid))
            {
                foreach (Player p in players.Values)
                {
                    if (p.gid == gid) player = p;
                }
            }
            if (player == null)
            {
                player = new Player { uid = nextUid++, gid = string.IsNullOrEmpty(gid) ? Guid.NewGuid().ToString("N") : gid };
                player.state = Json.Parse(File.ReadAllText(newPlayerPath)) as Dictionary<string, object>;
                foreach (string key in new List<string>(player.state.Keys))
                {
                    if (key.StartsWith("_", StringComparison.Ordinal)) player.state.Remove(key);
                }
                player.state["createdAt"] = Now();
                players.Add(player.uid, player);
            }
            player.sid = Guid.NewGuid().ToString("N");
            return player;
        }

        // isFirst: the first login of the day (UTC), which a new player's is; lastLogin: the login before this one.
        static Dictionary<string, object> LoginReply(Player player, Dictionary<string, object> data)
        {
            long now = Now();
            bool isNew = player.lastLogin == 0;
            bool isFirst = isNew || player.lastLogin / 86400000L != now / 86400000L;
            Dictionary<string, object> reply = new Dictionary<string, object>
            {
                { "uid", player.uid },
                { "gid", player.gid },
                { "isFirst", isFirst },
                { "isNewUser", isNew },
                { "lastLogin", isNew ? now : player.lastLogin },
            };
            if (!isNew) player.state["prevLoginTime"] = player.lastLogin;
            player.lastLogin = now;
            return reply;
        }

        // Keeps the action logs not kept yet (a "seq" above the last one) and applies the three that carry plain state:
        // TROOP_CURRNET_STATE (2001) gives the troops the program holds, BUILDING_MOVE (4005) new tile coordinates,
        // HERO_TEMPLE_PLACED (1041) each temple's hero (empty when none): the kept heroes' MY_BGHEROTEMPLE_ID.
        // Everything else (costs, rewards, timers) is a game rule and is only kept.
        static void Sync(Player player, List<object> logs)
        {
            if (logs == null) return;
            foreach (object item in logs)
            {
                Dictionary<string, object> log = item as Dictionary<string, object>;
                if (log == null) continue;
                long seq = log.ContainsKey("seq") ? ToLong(log["seq"]) : -1;
                if (seq >= 0 && seq <= player.lastSeq) continue;
                player.actionLogs.Add(log);
                player.lastSeq = Math.Max(player.lastSeq, seq);

                Dictionary<string, object> data = Get(log, "data") as Dictionary<string, object>;
                if (data == null) continue;
                long code = ToLong(Get(log, "logcode"));
                if (code == 2001)
                {
                    Dictionary<string, object> troopData = Get(player.state, "troopData") as Dictionary<string, object>;
                    if (troopData == null) continue;
                    if (data.ContainsKey("TROOPS")) troopData["TROOPOBJECTS"] = data["TROOPS"];
                    if (data.ContainsKey("TROJAN_TROOPS")) troopData["TROOPOBJECTS_IN_TROJANHORSE"] = data["TROJAN_TROOPS"];
                }
                else if (code == 4005)
                {
                    Dictionary<string, object> objects = Get(Get(player.state, "bgData") as Dictionary<string, object>, "BGOBJECTS") as Dictionary<string, object>;
                    Dictionary<string, object> placed = Get(data, "PLACED_STATE") as Dictionary<string, object> ?? data;
                    foreach (KeyValuePair<string, object> moved in placed)
                    {
                        Dictionary<string, object> bg = Get(objects, moved.Key) as Dictionary<string, object>;
                        if (bg != null && moved.Value is List<object>) bg["TC"] = moved.Value;
                    }
                }
                else if (code == 1041)
                {
                    Dictionary<string, object> heroes = Get(Get(player.state, "heroData") as Dictionary<string, object>, "HERO_INFO_LIST") as Dictionary<string, object>;
                    Dictionary<string, object> placed = Get(data, "PLACED_STATE") as Dictionary<string, object>;
                    if (heroes == null || placed == null) continue;
                    foreach (object hero in heroes.Values)
                    {
                        Dictionary<string, object> kept = hero as Dictionary<string, object>;
                        if (kept != null && placed.ContainsKey(Get(kept, "MY_BGHEROTEMPLE_ID") as string ?? "")) kept.Remove("MY_BGHEROTEMPLE_ID");
                    }
                    foreach (KeyValuePair<string, object> temple in placed)
                    {
                        Dictionary<string, object> kept = Get(heroes, temple.Value as string) as Dictionary<string, object>;
                        if (kept != null) kept["MY_BGHEROTEMPLE_ID"] = temple.Key;
                    }
                }
            }
        }

        static string Encoded(int error, Dictionary<string, object> data, string sid)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "error", error }, { "data", data ?? new Dictionary<string, object>() } };
            if (sid != null) reply["sid"] = sid;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Json.Write(reply)));
        }

        static void Reply(HttpListenerContext context, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static object Get(Dictionary<string, object> dic, string key)
        {
            object value;
            return dic != null && key != null && dic.TryGetValue(key, out value) ? value : null;
        }

        static long ToLong(object value)
        {
            if (value == null) return 0;
            long result;
            if (value is string) return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }
}
