/*
 * Tests that run a game client's request queue, server message check, server clock and network
 * manager against a local HTTP listener, stepping the engine's frames until callbacks arrive.
 * NetworkFakeServer binds a free loopback port and serves each connection on its own task. Each
 * request body is decoded and recorded as a Hit, then the test's answer function chooses the
 * reply. The tests then compare the recorded hits with the items handed back to callbacks.
 * NetworkTestBase unloads the scene and resets JWWW's shared singleton state both before and after
 * each test, so state set in one test does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LocalizationSystem;
using MiniJSON;
using RenriVo.AssistantSystem.DataUtility;
using RenriVo.AssistantSystem.J;
using Encoder = RenriVo.AssistantSystem.J.JInOut.Encoder;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.Manager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A fake game server on 127.0.0.1 (a free port) that answers in JWWW's protocol: it decodes each
    /// request body with Encoder and hands it to the test's answer, which gives status and body.
    /// </summary>
    public sealed class NetworkFakeServer : IDisposable
    {
        /// <summary>
        /// One received request: the URL's path and the decoded body, which is null when the
        /// decoded text does not parse to a JSON object.
        /// </summary>
        public sealed class Hit
        {
            public string Path;
            public Dictionary<string, object> Request;
        }

        /// <summary>
        /// Started in the constructor and closed by Dispose; closing it makes the pending
        /// GetContextAsync in Loop throw, which ends the loop.
        /// </summary>
        readonly HttpListener _listener = new HttpListener();
        readonly Func<Hit, (int, string)> _answer;
        /// <summary>
        /// Written by concurrent Serve tasks and read by tests, so every access locks the list
        /// itself.
        /// </summary>
        readonly List<Hit> _hits = new List<Hit>();
        /// <summary>
        /// Raised and lowered with Interlocked because several Serve calls can run at the same
        /// time.
        /// </summary>
        int _inFlight;
        public readonly string Url;
        /// <summary>
        /// Highest overlap seen, updated under the _hits lock. Three requests that each sleep 50 ms
        /// and are sent together would push it to 3, while requests sent one at a time leave it at
        /// 1.
        /// </summary>
        public int MaxInFlight;

        public NetworkFakeServer(Func<Hit, (int, string)> answer)
        {
            _answer = answer;
            // Port 0 lets the OS pick a free port; the probe is stopped so that HttpListener can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash.
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The accept loop runs in the background, so the constructor returns without waiting
            // for requests.
            Task.Run(Loop);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so a test can enumerate it while Serve tasks keep
        /// adding hits.
        /// </summary>
        public List<Hit> Hits { get { lock (_hits) return new List<Hit>(_hits); } }

        /// <summary>A reply body as the game server encodes it.</summary>
        public static string Encoded(string json) { return Encoder.Encode(json); }

        /// <summary>
        /// Each accepted context goes to its own task so that a slow answer does not hold up
        /// accepting the next request. Any exception from GetContextAsync, such as the one raised
        /// after Dispose, returns quietly.
        /// </summary>
        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            string raw = new StreamReader(context.Request.InputStream).ReadToEnd();
            Hit hit = new Hit { Path = context.Request.Url.AbsolutePath, Request = Json.Deserialize(Encoder.Decode(raw)) as Dictionary<string, object> };
            // The count rises only after the hit is parsed and falls as soon as the answer
            // returns. MaxInFlight therefore measures how far answer calls overlap, including any
            // delay inside the answer.
            int inFlight = Interlocked.Increment(ref _inFlight);
            lock (_hits)
            {
                MaxInFlight = Math.Max(MaxInFlight, inFlight);
                _hits.Add(hit);
            }
            (int status, string body) = _answer(hit);
            Interlocked.Decrement(ref _inFlight);
            // The length is taken from the UTF-8 byte count, not the string length, and set before
            // writing; Close then completes the response.
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() { _listener.Close(); }
    }

    /// <summary>
    /// The engine's frames, stepped until a condition holds (bounded by frames and real time), and
    /// JWWW's shared state reset around each test.
    /// </summary>
    public abstract class NetworkTestBase : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this cleanup runs before every test, and
        /// Dispose repeats it afterwards.
        /// </summary>
        protected NetworkTestBase()
        {
            EngineLoop.UnloadScene();
            Reset();
        }

        /// <summary>
        /// Sets uid to 0, empties sid, reloads settings from MyIni.Load and creates a fresh
        /// ServerMessage, so URLs or versions a test sets do not reach the next test.
        /// </summary>
        static void Reset()
        {
            JWWW jwww = JWWW.instance;
            jwww.uid = 0;
            jwww.sid = string.Empty;
            jwww.myIni = JWWW.MyIni.Load();
            jwww.serverMessage = new JWWW.ServerMessage();
        }

        /// <summary>
        /// Checks done before each frame, so it returns true at once without stepping if the
        /// condition already holds. It returns false after maxFrames steps or after more than 15 s
        /// of real time. For example, RunUntil(() =&gt; false, 150) steps 150 frames and returns
        /// false, which serves as a fixed wait.
        /// </summary>
        protected static bool RunUntil(Func<bool> done, int maxFrames = 1000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (int frame = 0; !done(); frame++)
            {
                if (frame >= maxFrames || watch.ElapsedMilliseconds > 15000)
                {
                    return false;
                }
                EngineLoop.Step();
                // A short sleep per frame gives the server's tasks time to run between steps.
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Expects the request body to hold a "data" object and reads one of its fields as a
        /// string.
        /// </summary>
        protected static string Data(NetworkFakeServer.Hit hit, string key)
        {
            return (hit.Request.GetObject("data") as Dictionary<string, object>).GetString(key);
        }

        public virtual void Dispose()
        {
            EngineLoop.UnloadScene();
            Reset();
        }
    }

    [Collection("Engine")]
    public class NetworkJWWWTests : NetworkTestBase
    {
        /// <summary>
        /// Queues a GAMESERVER request whose body is {"n": n}. The callback adds under a lock
        /// because the list is also read by the test's RunUntil condition.
        /// </summary>
        static void Add(string url, int n, Dictionary<JWWW.OptionType, object> options, List<JWWW.WWWItem> answered)
        {
            JWWW.instance.Add(JWWW.WWWType.GAMESERVER, url, new Dictionary<string, object> { { "n", n } }, options,
                new JWWW.WWWCallback(item => { lock (answered) answered.Add(item); }), false);
        }

        [Fact]
        public void ExclusiveChannelSendsOneAtATimeInOrder()
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit =>
            {
                // The delay makes requests overlap if they were sent together, so MaxInFlight
                // staying at 1 shows the channel sent them one after another.
                Thread.Sleep(50);
                return (200, NetworkFakeServer.Encoded("{\"error\":0,\"data\":{\"n\":" + Data(hit, "n") + "}}"));
            });
            List<JWWW.WWWItem> answered = new List<JWWW.WWWItem>();
            for (int n = 1; n <= 3; n++)
            {
                Add(server.Url + "game/x", n, JWWW.Options(JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, true), answered);
            }

            Assert.True(RunUntil(() => answered.Count == 3));
            Assert.Equal(1, server.MaxInFlight);
            // Sent order and answered order both match the order they were added.
            Assert.Equal(new[] { "1", "2", "3" }, server.Hits.ConvertAll(h => Data(h, "n")));
            Assert.Equal(new[] { "1", "2", "3" }, answered.ConvertAll(i => (i.objDownloaded as Dictionary<string, object>).GetString("n")));
        }

        // A failed transfer is sent again up to 3 times, a second apart, then reported as -1;
        // IGNORE_FAIL drops the request at its first failure without a callback.
        [Theory]
        [InlineData(1, false, 2, 0)]
        [InlineData(100, false, 4, -1)]
        [InlineData(100, true, 1, null)]
        public void FailedTransfersAreRetriedThenReported(int failures, bool ignoreFail, int expectedHits, int? expectedError)
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit =>
                hit.Request != null && Data(hit, "n") == "1" && Interlocked.Decrement(ref failures) >= 0
                    ? (500, "")
                    : (200, NetworkFakeServer.Encoded("{\"error\":0}")));
            // Traces: with failures 1, the first send gets 500 and the resend gets 200, giving 2
            // hits and error 0. With 100 failures, the request plus 3 resends all fail, giving 4
            // hits and error -1. With IGNORE_FAIL, only 1 hit is made and no callback runs.
            List<JWWW.WWWItem> answered = new List<JWWW.WWWItem>();
            Add(server.Url + "game/x", 1, JWWW.Options(JWWW.OptionType.IGNORE_FAIL, ignoreFail), answered);

            if (expectedError == null)
            {
                Assert.True(RunUntil(() => server.Hits.Count >= 1));
                // After the first hit, 150 more frames give a resend or a callback time to appear
                // before checking that none did.
                RunUntil(() => false, 150);
                Assert.Empty(answered);
            }
            else
            {
                Assert.True(RunUntil(() => answered.Count == 1));
                Assert.Equal(expectedError, answered[0].gameServerResponseError);
                Assert.Equal(expectedError == 0 ? 200 : 500, answered[0].status);
            }
            Assert.Equal(expectedHits, server.Hits.Count);
        }

        // A reply is {"error", "data"} encoded; a missing "error" reads as 0 (success); a reply that
        // cannot be read is a failed connection (-1) and is not sent again. Only success sets the time
        // of the last successful request.
        [Theory]
        [InlineData("{\"data\":{\"v\":\"x\"}}", true, 0, true)]
        [InlineData("{\"error\":5002,\"data\":{\"v\":\"x\"}}", true, 5002, false)]
        [InlineData("this is not the protocol", false, -1, false)]
        public void ReplyIsReadIntoTheItem(string reply, bool encode, int expectedError, bool succeeded)
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit => (200, encode ? NetworkFakeServer.Encoded(reply) : reply));
            // Starting from -1 means any success visibly changes the value.
            JWWW.instance.lastNetworkSuceededTime = -1;
            List<JWWW.WWWItem> answered = new List<JWWW.WWWItem>();
            Add(server.Url + "game/x", 1, null, answered);

            Assert.True(RunUntil(() => answered.Count == 1));
            Assert.Equal(expectedError, answered[0].gameServerResponseError);
            // The ?? "" covers the unreadable reply, where objDownloaded is not a dictionary.
            Assert.Equal(expectedError == -1 ? "" : "x", (answered[0].objDownloaded as Dictionary<string, object>)?.GetString("v") ?? "");
            Assert.Equal(succeeded, JWWW.instance.lastNetworkSuceededTime != -1);
            // One hit even for the -1 case confirms an unreadable reply is not sent again.
            Assert.Single(server.Hits);
        }
    }

    [Collection("Engine")]
    public class NetworkServerMessageTests : NetworkTestBase
    {
        /// <summary>
        /// Builds the plain reply JSON; the caller encodes it. Every field other than the three
        /// arguments is fixed.
        /// </summary>
        static string Message(string status, string minVersion, string curVersion)
        {
            return "{\"data\":{\"status\":\"" + status + "\",\"minVersion\":\"" + minVersion + "\",\"curVersion\":\"" + curVersion +
                "\",\"gameServerUrl\":\"http://127.0.0.1:1/game\",\"endTimestamp\":1700000000000,\"isStandby\":true}}";
        }

        /// <summary>
        /// Points serverInfoURL at the fake server, starts the check, steps frames until the
        /// callback runs, and returns the string the callback received.
        /// </summary>
        static string Read(NetworkFakeServer server)
        {
            JWWW.instance.myIni.serverInfoURL = server.Url + "RenriVo/sys/msg";
            bool done = false;
            string error = null;
            JWWW.instance.serverMessage.GetServerMessage(e => { error = e; done = true; });
            Assert.True(RunUntil(() => done));
            return error;
        }

        // The client's bundleVersion against minVersion (must update) and curVersion (asked to),
        // compared part by part as numbers; a check status from the server stands over both.
        [Theory]
        [InlineData("1.1.1", "ONLIVE", "1.2", "1.2", JWWW.ServerMessage.ServerMessageResultType.NEED_FORCE_UPDATE)]
        [InlineData("1.1.1", "ONLIVE", "1.0", "1.1.2", JWWW.ServerMessage.ServerMessageResultType.NEED_RECOMMEND_UPDATE)]
        [InlineData("1.10", "ONLIVE", "1.9", "1.9.5", JWWW.ServerMessage.ServerMessageResultType.ONLIVE)]
        [InlineData("1.1.1", "SERVER_EMG_CHECK", "1.2", "1.2", JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)]
        public void VersionCheckDecidesTheResult(string bundleVersion, string status, string minVersion, string curVersion, JWWW.ServerMessage.ServerMessageResultType expected)
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit => (200, NetworkFakeServer.Encoded(Message(status, minVersion, curVersion))));
            // Traces: for "1.10" against min "1.9", 10 is above 9 numerically, so no forced
            // update. Against cur "1.9.5", 10 is again above 9, so the result is ONLIVE. A text
            // comparison would put "1.10" before "1.9".
            JWWW.instance.myIni.bundleVersion = bundleVersion;

            Read(server);
            Assert.Equal(expected, JWWW.instance.serverMessage.systemMessageResult);
        }

        [Theory]
        [InlineData(503, "", JWWW.ServerMessage.ServerMessageResultType.HTTP_ERROR)]
        [InlineData(200, "<html>not encoded</html>", JWWW.ServerMessage.ServerMessageResultType.RESULT_ERROR)]
        [InlineData(200, "{\"data\":{\"status\":\"SOMETHING_ELSE\"}}", JWWW.ServerMessage.ServerMessageResultType.RESULT_ERROR)]
        public void UnreadableServerMessageIsAnError(int status, string json, JWWW.ServerMessage.ServerMessageResultType expected)
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit => (status, json.StartsWith("{") ? NetworkFakeServer.Encoded(json) : json));

            // A body starting with "{" is encoded and any other body is sent raw, so the HTML row
            // reaches the client unencoded. The SOMETHING_ELSE row decodes cleanly but carries an
            // unknown status, and all three rows leave isInit false.
            Assert.NotNull(Read(server));
            Assert.Equal(expected, JWWW.instance.serverMessage.systemMessageResult);
            Assert.False(JWWW.instance.serverMessage.isInit);
        }
    }

    [Collection("Engine")]
    public class NetworkServerTimestampTests
    {
        [Fact]
        public void ServerClockRunsOnWithTheEngineRealTime()
        {
            const long serverTime = 1700000000000L;
            JWWW.ServerTimestamp clock = new JWWW.ServerTimestamp();
            clock.SetServerTimestamp(serverTime);
            // The test expects 30 engine frames to span about 1000 ms of the clock's real time.
            EngineLoop.RunFrames(30);

            long elapsed = clock.GetCurrentServerTimestamp() - serverTime;
            Assert.InRange(elapsed, 995L, 1005L);
            // The duration is read slightly later than elapsed, so it may exceed it by up to 5 ms;
            // the remaining time is the target minus the current clock, and shrinks by the same
            // margin.
            Assert.InRange(clock.GetDuration(serverTime), elapsed, elapsed + 5);
            Assert.InRange(clock.GetRemainingTime(serverTime + 60000L), 60000L - elapsed - 5, 60000L - elapsed);
            // A timestamp exactly one day before the set server time counts as 1 elapsed day.
            Assert.Equal(1, clock.GetElapsedDayFromTimestamp(serverTime - JWWW.TIME_VALUE_MILLISECOND_DAY));
        }
    }

    /// <summary>
    /// NetworkManager with the hosts its requests touch: the table registry (with the localization
    /// table, read from a one-column table) and the NGUI controller (no progress dialog in it).
    /// </summary>
    [Collection("Engine")]
    public class NetworkManagerTests : NetworkTestBase
    {
        readonly NetworkManager _manager;

        public NetworkManagerTests()
        {
            // LanguageCode selects the ENG table. The managers are created inside the using block,
            // while the one-column table text is supplied.
            PlayerPrefs.SetString("LanguageCode", "ENG");
            using (new StartResources("Table/LocalizationTable_ENG", "ENG\n"))
            {
                new GameObject("ResourceManager").AddComponent<ResourceManager>();
                new GameObject("TableManager").AddComponent<TableManager>().AddTable<LocalizationTable>();
            }
            new GameObject("NguiController").AddComponent<NguiController>();
            _manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        }

        /// <summary>
        /// Runs the base reset first, then removes the two preference keys this class sets.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            PlayerPrefs.DeleteKey("LanguageCode");
            PlayerPrefs.DeleteKey("ActionLog");
        }

        // The editor build's login: an error code reaches the caller with no data, and the reply's
        // session id is kept.
        [Fact]
        public void LoginEditorErrorReachesTheCallerWithoutData()
        {
            using NetworkFakeServer server = new NetworkFakeServer(hit =>
                (200, NetworkFakeServer.Encoded("{\"error\":3002,\"data\":{\"gid\":\"G-" + Data(hit, "gid") + "\",\"isFirst\":true},\"sid\":\"S7\"}")));
            // The login request is built from gameServerUrl, and the recorded path checks the
            // route it appends.
            JWWW.instance.serverMessage.gameServerUrl = server.Url + "game";
            bool done = false;
            JWWW.ServerErrorType error = JWWW.ServerErrorType.Unknown;
            Dictionary<string, object> result = null;

            _manager.RequestLoginEditor((e, dic) => { error = e; result = dic; done = true; }, new Dictionary<string, object> { { "gid", "guest1" } });

            Assert.True(RunUntil(() => done));
            Assert.Equal("/game/auth/talvotor", server.Hits[0].Path);
            // Error 3002 arrives as ExpiredSession and the data is withheld, yet the sid from the
            // same reply is still stored.
            Assert.Equal(JWWW.ServerErrorType.ExpiredSession, error);
            Assert.Null(result);
            Assert.Equal("S7", JWWW.instance.sid);
        }

        // 0 passes and keeps the reply; any other code fails and lets go of it; InvalidActionLog (6)
        // also drops the stored action log, so the rejected actions are not sent again.
        [Theory]
        [InlineData(0, true)]
        [InlineData(3003, false)]
        [InlineData(6, false)]
        public void CheckServerErrorTellsSuccessFromErrors(int code, bool expected)
        {
            // Gives the stored action log a value, so that code 6 visibly clears it while every
            // other code leaves isActionLog true.
            PlayerPrefs.SetString("ActionLog", "[]");
            // A non-null objDownloaded lets the next assertion see whether a failing code released
            // it.
            JWWW.WWWItem item = new JWWW.WWWItem { gameServerResponseError = code, objDownloaded = new Dictionary<string, object>() };

            Assert.Equal(expected, _manager.CheckServerError(item));
            Assert.Equal(expected, item.objDownloaded != null);
            Assert.Equal(code != 6, _manager.isActionLog);
        }
    }
}
