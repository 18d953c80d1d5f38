/*
 * Keeps a queue of action log entries in PlayerPrefs under the key ActionLog, stored as one JSON
 * array. LoadActionLogs reads it once into a cached list, which later calls return and edit in
 * place. RequestActionLog appends entries and DeleteActionLog drops those up to a given timestamp;
 * each change writes the whole list back. _seq numbers the entries and can be set or read through
 * lastSeq.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;

namespace RenriVo.Manager
{
    public class ActionLogManager
    {
        /// <summary>
        /// Null until the first load, and null again after DeleteAllActionLog. SaveActionLog does
        /// not touch this field, so callers pass this same list to keep the cache and storage
        /// alike.
        /// </summary>
        private List<Dictionary<string, object>> _savedActionLogs = null;
        private long _seq;

        /// <summary>
        /// Checks storage only, not the cache.
        /// </summary>
        public bool isActionLog
        {
            get
            {
                if (PlayerPrefs.HasKey("ActionLog"))
                {
                    return true;
                }
    
                return false;
            }
        }

        public long lastSeq
        {
            set
            {
                _seq = value;
            }
            get
            {
                return _seq;
            }
        }

        /// <summary>
        /// Does nothing until the tutorial is complete. Each entry carries the server time as ts,
        /// the log code, the version as a string, the data and the next sequence number (lastSeq 5
        /// gives seq 6). With isReplace, the first stored entry with the same code is removed
        /// before the new entry is appended, so a code logged only in replace mode keeps a single
        /// entry.
        /// </summary>
        public void RequestActionLog(ActionLogType logCode, Dictionary<string, object> logData, int version, bool isReplace = false)
        {
			if (!Controller.Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				return;
			}

            Dictionary<string, object> dic = new Dictionary<string, object>();

            dic.Add("ts", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
            dic.Add("logcode", (int)logCode);
            dic.Add("version", version.ToString());
            dic.Add("data", logData);
            dic.Add("seq", ++_seq);

            List<Dictionary<string, object>> dicLog = LoadActionLogs();
            if (!isReplace)
            {
                dicLog.Add(dic);
            }
            else
            {
                for (int i = 0; i < dicLog.Count; i++)
                {
                    int code = dicLog[i].GetInt("logcode");
                    if (code == (int)logCode)
                    {
                        dicLog.RemoveAt(i);
                        break;
                    }
                }
                dicLog.Add(dic);
            }

            SaveActionLog(dicLog);
        }

        public bool DeleteActionLog(long lastTimestamp)
        {
            List<Dictionary<string, object>> dicLog = LoadActionLogs();

            if (dicLog.Count == 0)
            {
                return false;
            }

            Dictionary<string, object> dic = null;
            long timestamp = 0;
            // 역순으로 삭제 처리 하기떄문에 아래와 같이 설정
            for (int i = dicLog.Count - 1; i >= 0; i--)
            {
                dic = dicLog[i];

                if (dic.ContainsKey("timestamp"))
                    timestamp = System.Convert.ToInt64(dic["timestamp"]);
                else if (dic.ContainsKey("ts"))
                    timestamp = System.Convert.ToInt64(dic["ts"]);

                if (timestamp <= lastTimestamp)
                {
                    dicLog.RemoveAt(i);
                }
            }
            // A list emptied by the deletions clears both the cache and the stored key instead of
            // saving an empty array.
            if (dicLog.Count > 0)
            {
                SaveActionLog(dicLog);
            }
            else
            {
                DeleteAllActionLog();
            }

            return false;
        }

        public bool DeleteAllActionLog()
        {
            _savedActionLogs = null;
            if (PlayerPrefs.HasKey("ActionLog"))
            {
                PlayerPrefs.DeleteKey("ActionLog");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the data of the first entry that has this code and a data field. Returns null
        /// when nothing matches or the queue is empty.
        /// </summary>
        public Dictionary<string, object> LoadActionLog(ActionLogType logCode)
        {
            List<Dictionary<string, object>> dicLog = LoadActionLogs();
            if (dicLog.Count == 0)
            {
                return null;
            }

            Dictionary<string, object> dic = null;
            for (int i = 0; i < dicLog.Count; i++)
            {
                dic = dicLog[i];
                int code = dic.GetInt("logcode");
                if (code == (int)logCode)
                {
                    if (dic.ContainsKey("data"))
                    {
                        return dic.GetObject("data") as Dictionary<string, object>;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads storage only on the first call; later calls return the same list object. Array
        /// items that are not JSON objects are added as null.
        /// </summary>
        public List<Dictionary<string, object>> LoadActionLogs()
        {
            if (_savedActionLogs == null)
            {
                _savedActionLogs = new List<Dictionary<string, object>>();
                if (PlayerPrefs.HasKey("ActionLog"))
                {
                    string json = PlayerPrefs.GetString("ActionLog");
                    List<object> arrLogs = MiniJSON.Json.Deserialize(json) as List<object>;
                    foreach (object log in arrLogs)
                    {
                        Dictionary<string, object> dicLog = log as Dictionary<string, object>;
                        _savedActionLogs.Add(dicLog);
                    }
                }
            }
            return _savedActionLogs;
        }

        /// <summary>
        /// Writes the whole given list and flushes PlayerPrefs to disk at once.
        /// </summary>
        public void SaveActionLog(List<Dictionary<string, object>> dicLog)
        {
            string json = MiniJSON.Json.Serialize(dicLog);
            PlayerPrefs.SetString("ActionLog", json);
            PlayerPrefs.Save();
        }

        public void SaveActionLogToFile(List<Dictionary<string, object>> dicLog, string path)
        {

        }

    }
}
