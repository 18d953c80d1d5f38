// The scripts name JWWW's nested types (WWWItem, ServerErrorType, the callbacks, ...) bare in files of
// every namespace, as well as by JWWW.Name: they are imported for the whole project here.
global using static RenriVo.AssistantSystem.J.JWWW;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using MiniJSON;

using RenriVo.Manager;

namespace RenriVo.AssistantSystem.J
{
    /// <summary>
    /// Sends the program's requests to the game server, one coroutine each, and hands every reply to
    /// the request's WWWCallback as a WWWItem.
    /// A request is an HTTP POST whose body is the JSON {"uid": uid, "sid": sid, "data": the request's
    /// data}, encoded by Encoder. The reply body, encoded the same way, is the JSON {"error": code,
    /// "data": reply} with code 0 for success (see ServerErrorType); a "sid" in it becomes the session
    /// id sent from then on.
    /// Requests with USE_EXCLUSIVE_CHANNEL go one after another in the order they were added. A request
    /// whose transfer fails is sent again, up to RETRY_COUNT times, a second apart; then its callback gets
    /// the error code FAILED_CONNECTION (-1), unless it has IGNORE_FAIL, which drops it at the first failure.
    /// </summary>
    public partial class JWWW : MonoBehaviour
    {
        public enum WWWType
        {
            GAMESERVER,
        }

        public enum OptionType
        {
            USE_EXCLUSIVE_CHANNEL,
            SHOW_LOG,
            IGNORE_FAIL,
            /// <summary>
            /// Hands the time the request took, in seconds, to NetworkManager.UpdateLatency.
            /// </summary>
            CHECK_LATENCY,
        }

        public delegate void DelegateCallback(WWWItem item);
        public delegate void DelegateCallbackObject(WWWItem item, object obj);
        public delegate void DelegateCallbackWWW(WWW www);
        public delegate void DelegateCallbackDictionary(ServerErrorType errorType, Dictionary<string, object> data = null);
        public delegate void DelegateCallbackObjectData(ServerErrorType errorType, object data = null);
        public delegate void DelegateCallbackObject2(object obj);
        public delegate void DelegateCallbackNoParam();
        public delegate void DelegateCallback<T>(T value);
        public delegate void DelegateCallbackDic<T1, T2>(T1 value1, T2 value2);
        public delegate void DelegateCallbackDic<T1, T2, T3>(T1 value1, T2 value2, T3 value3);
        public delegate void DelegateCallbackDic<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4);

        /// <summary>
        /// What a request calls when its reply is in: with the item alone, or with the item and the
        /// object given here.
        /// </summary>
        public class WWWCallback
        {
            private readonly DelegateCallback _callback;
            private readonly DelegateCallbackObject _callbackObject;
            private readonly object _obj;

            public WWWCallback(DelegateCallback callback)
            {
                _callback = callback;
            }

            public WWWCallback(DelegateCallbackObject callback, object obj)
            {
                _callbackObject = callback;
                _obj = obj;
            }

            internal void Invoke(WWWItem item)
            {
                if (_callback != null)
                {
                    _callback(item);
                }
                else if (_callbackObject != null)
                {
                    _callbackObject(item, _obj);
                }
            }
        }

        /// <summary>
        /// One request and, once it is answered, its reply.
        /// </summary>
        public class WWWItem
        {
            internal string url;
            internal Dictionary<string, object> data;
            internal Dictionary<OptionType, object> options;
            internal WWWCallback callback;
            internal WWW www;

            public bool showProgressDialog;
            /// <summary>
            /// The reply's "data".
            /// </summary>
            public object objDownloaded;
            public int gameServerResponseError;
            /// <summary>
            /// The HTTP status code of the reply, 0 when none came.
            /// </summary>
            public int status;

            /// <summary>
            /// Lets go of the transfer and, with unloadAllLoadedObjects, of objDownloaded too; the
            /// error code, status and flags stay readable.
            /// </summary>
            public void Unload(bool unloadAllLoadedObjects = true)
            {
                if (www != null)
                {
                    www.Dispose();
                    www = null;
                }
                if (unloadAllLoadedObjects)
                {
                    objDownloaded = null;
                }
            }
        }

        /// <summary>
        /// The error code a request's callback gets when its transfer failed or its reply could not be
        /// read.
        /// </summary>
        private const int FAILED_CONNECTION = -1;
        private const int RETRY_COUNT = 3;
        private const float RETRY_DELAY = 1f;

        private static JWWW _instance;

        /// <summary>
        /// The one JWWW, made on first use when no scene object holds it.
        /// </summary>
        public static JWWW instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("JWWW");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<JWWW>();
                }
                return _instance;
            }
        }

        public MyIni myIni;
        public ServerMessage serverMessage = new ServerMessage();
        public ServerTimestamp serverTimestamp = new ServerTimestamp();

        public long uid;
        public string sid = string.Empty;
        /// <summary>
        /// Server time of the last reply with error code 0.
        /// </summary>
        public long lastNetworkSuceededTime;

        private readonly Queue<WWWItem> _exclusiveQueue = new Queue<WWWItem>();
        private bool _isExclusiveChannelBusy;

        void Awake()
        {
            _instance = this;
            myIni = MyIni.Load();
        }

        /// <summary>
        /// Pairs of option and value: Options(OptionType.SHOW_LOG, true, OptionType.IGNORE_FAIL, false).
        /// </summary>
        public static Dictionary<OptionType, object> Options(params object[] optionsAndValues)
        {
            Dictionary<OptionType, object> options = new Dictionary<OptionType, object>();
            for (int i = 0; i + 1 < optionsAndValues.Length; i += 2)
            {
                options[(OptionType)optionsAndValues[i]] = optionsAndValues[i + 1];
            }
            return options;
        }

        private static bool IsOn(Dictionary<OptionType, object> options, OptionType option)
        {
            object value;
            return options != null && options.TryGetValue(option, out value) && (bool)value;
        }

        /// <summary>
        /// Queues a request; type GAMESERVER, the one there is, is the protocol described above.
        /// </summary>
        public void Add(WWWType type, string url, Dictionary<string, object> data, Dictionary<OptionType, object> options, WWWCallback callback, bool showProgressDialog)
        {
            WWWItem item = new WWWItem();
            item.url = url;
            item.data = data;
            item.options = options;
            item.callback = callback;
            item.showProgressDialog = showProgressDialog;

            if (IsOn(options, OptionType.USE_EXCLUSIVE_CHANNEL))
            {
                _exclusiveQueue.Enqueue(item);
                if (!_isExclusiveChannelBusy)
                {
                    StartCoroutine(RunExclusiveChannel());
                }
            }
            else
            {
                StartCoroutine(Send(item));
            }
        }

        private IEnumerator RunExclusiveChannel()
        {
            _isExclusiveChannelBusy = true;
            while (_exclusiveQueue.Count > 0)
            {
                yield return Send(_exclusiveQueue.Dequeue());
            }
            _isExclusiveChannelBusy = false;
        }

        private IEnumerator Send(WWWItem item)
        {
            bool showLog = IsOn(item.options, OptionType.SHOW_LOG);
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("uid", uid);
            request.Add("sid", sid);
            request.Add("data", item.data);
            byte[] body = Encoding.UTF8.GetBytes(JInOut.Encoder.Encode(Json.Serialize(request)));
            if (showLog)
            {
                Debug.Log("JWWW request " + item.url + " " + Json.Serialize(item.data));
            }

            float startTime;
            for (int attempt = 0; ; attempt++)
            {
                startTime = Time.realtimeSinceStartup;
                item.www = new WWW(item.url, body);
                while (!item.www.isDone)
                {
                    yield return null;
                }
                item.status = ReadStatus(item.www);
                if (item.www.error == null)
                {
                    break;
                }

                if (showLog)
                {
                    Debug.Log("JWWW failed " + item.url + " " + item.www.error);
                }
                if (IsOn(item.options, OptionType.IGNORE_FAIL))
                {
                    item.Unload();
                    yield break;
                }
                if (attempt == RETRY_COUNT)
                {
                    break;
                }
                item.Unload();
                yield return new WaitForSeconds(RETRY_DELAY);
            }
            float latency = Time.realtimeSinceStartup - startTime;

            Dictionary<string, object> reply = null;
            if (item.www.error == null)
            {
                string text = JInOut.Encoder.Decode(item.www.text.Trim());
                if (showLog)
                {
                    Debug.Log("JWWW reply " + item.url + " " + text);
                }
                reply = Json.Deserialize(text) as Dictionary<string, object>;
            }

            if (reply == null)
            {
                item.gameServerResponseError = FAILED_CONNECTION;
            }
            else
            {
                item.gameServerResponseError = reply.GetInt("error");
                item.objDownloaded = reply.GetObject("data");
                if (reply.ContainsKey("sid"))
                {
                    sid = reply.GetString("sid");
                }
                if (item.gameServerResponseError == 0)
                {
                    lastNetworkSuceededTime = serverTimestamp.GetCurrentServerTimestamp();
                }
            }

            if (item.callback != null)
            {
                item.callback.Invoke(item);
            }
            if (IsOn(item.options, OptionType.CHECK_LATENCY) && NetworkManager.instance != null)
            {
                NetworkManager.instance.UpdateLatency(latency);
            }
        }

        /// <summary>
        /// The code of the status line the engine gives as the header "STATUS" ("HTTP/1.1 200 OK").
        /// </summary>
        private static int ReadStatus(WWW www)
        {
            string statusLine;
            int code = 0;
            if (www.responseHeaders.TryGetValue("STATUS", out statusLine))
            {
                string[] parts = statusLine.Split(' ');
                if (parts.Length > 1)
                {
                    int.TryParse(parts[1], out code);
                }
            }
            return code;
        }

        /// <summary>
        /// A plain transfer outside the game server's protocol: the reply goes to success, or to fail
        /// when the transfer failed. With a form it is a POST, else a GET.
        /// </summary>
        public static void SimpleWWW(string url, WWWForm form, DelegateCallbackWWW success, DelegateCallbackWWW fail)
        {
            instance.StartCoroutine(instance.RunSimpleWWW(url, form, success, fail));
        }

        private IEnumerator RunSimpleWWW(string url, WWWForm form, DelegateCallbackWWW success, DelegateCallbackWWW fail)
        {
            WWW www = form == null ? new WWW(url) : new WWW(url, form);
            while (!www.isDone)
            {
                yield return null;
            }

            DelegateCallbackWWW callback = www.error == null ? success : fail;
            if (callback != null)
            {
                callback(www);
            }
        }
    }
}
