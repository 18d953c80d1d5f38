/*
 * Keeps a queue of action log entries in PlayerPrefs under the "ActionLog" key, stored as a
 * MiniJSON array of dictionaries. LoadActionLogs reads that array once and caches it.
 * RequestActionLog, DeleteActionLog and LoadActionLog all work on that one cached list, and every
 * change is written back whole through SaveActionLog. DeleteAllActionLog drops both the key and
 * the cache, so the next load rereads PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;


public class ActionLogManager
{
	/// <summary>
	/// Incremented before each new entry, so the first log written after start carries seq 1 unless
	/// lastSeq was set first; the counter itself is never stored.
	/// </summary>
	private long _seq = 0;

	// 저장된 로그 데이터를 사용하는 속성
	private List<Dictionary<string, object>> _savedActionLogs = null;
	/// <summary>
	/// Returns the cached list itself, not a copy, so entries that callers add or remove change
	/// what later saves write.
	/// </summary>
	public List<Dictionary<string, object>> LoadActionLogs()
	{
		if (_savedActionLogs == null)
		{
			_savedActionLogs = new List<Dictionary<string, object>>();
			if (PlayerPrefs.HasKey("ActionLog"))
			{
				string jsonString = PlayerPrefs.GetString("ActionLog");
				List<object> listRoot = Json.Deserialize(jsonString) as List<object>;
				
				// 리스트에 들어있는 object는 dictionary이며, container 형태.
				// listRoot: [ {dic1}, {dic2}, ...]
				foreach (var dicElement in listRoot)
				{
					Dictionary<string, object> dicLog = dicElement as Dictionary<string, object>;
					_savedActionLogs.Add(dicLog);
				}
			}
		}
		return _savedActionLogs;
	}
		
	
	public void SaveActionLog(List<Dictionary<string, object>> dicLog)
	{
		string saveLogs = Json.Serialize(dicLog);
		PlayerPrefs.SetString("ActionLog", saveLogs);
		PlayerPrefs.Save();
	}
	
	public void SaveActionLogToFile(List<Dictionary<string, object>> dicLog, string path)
	{
	}

	/// <summary>
	/// Logs nothing until the tutorial is complete. With isReplace, the first stored entry with the
	/// same logcode is removed before appending, e.g. entries [A1, B, A2] replaced with A become
	/// [B, A2, A3].
	/// </summary>
	public void RequestActionLog(ActionLogType logCode, Dictionary<string, object> logData, int version, bool isReplace = false)
	{
		if (Main.instance.myPlayerDataManager.isTutorialComplete == false)
			return;

		Dictionary<string, object> log = new Dictionary<string, object>();
		log.Add("ts", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
		log.Add("logcode", (int)logCode);
		log.Add("version", version.ToString());
		log.Add("data", logData);
		log.Add("seq", ++_seq);
		
		List<Dictionary<string, object>> logs = LoadActionLogs();
		
		if (isReplace == false)
		{
			logs.Add(log);
		}
		else
		{
			for (int i = 0; i < logs.Count; i++)
			{
				int targetLogCode = logs[i].GetInt("logcode");
				if (targetLogCode == (int)logCode)
				{
					logs.RemoveAt(i);
					break;
				}
			}
			logs.Add(log);
		}
		
		SaveActionLog(logs);
	}
	
	public bool DeleteActionLog(long lastTimestamp)
	{
		List<Dictionary<string, object>> logs = LoadActionLogs();
		if (logs.Count == 0) return false;
		
		Dictionary<string, object> log = null;
		long currentLogTime = 0;
		
		// Walks backwards so RemoveAt does not shift indexes still to be visited; an entry with
		// neither key reuses the previous entry's time, or 0 if it is the first one checked.
		for (int i = logs.Count - 1; i >= 0; i--)
		{
			log = logs[i];
			
			// 최초에 요청 보낼 때는 logTime을 사용하므로 갯수가 더 많거나 같음
			if (log.ContainsKey("timestamp"))
			{
				currentLogTime = Convert.ToInt64(log["timestamp"]);
			}
			// saveLog에 저장할때는 ts를 사용함
			else if (log.ContainsKey("ts"))
			{
				currentLogTime = Convert.ToInt64(log["ts"]);
			}
			
			if (currentLogTime <= lastTimestamp)
			{
				logs.RemoveAt(i);
			}
		}
		
		// An emptied list clears the stored key and the cache rather than saving an empty array.
		if (logs.Count > 0)
			SaveActionLog(logs);
		else
			DeleteAllActionLog();

		// 삭제할 로그가 더이상 없을 경우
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
	
	public Dictionary<string, object> LoadActionLog(ActionLogType logCode)
	{
		List<Dictionary<string, object>> logs = LoadActionLogs();
		if (logs.Count == 0) return null;
		
		Dictionary<string, object> log = null;
		for (int i = 0; i < logs.Count; i++)
		{
			log = logs[i];
			
			int targetLogCode = log.GetInt("logcode");
			if (targetLogCode == (int)logCode && log.ContainsKey("data"))
			{
				return log.GetObject("data") as Dictionary<string, object>;
			}
		}
		
		return null;
	}
	
	public bool isActionLog
	{
		get
		{
			if (PlayerPrefs.HasKey("ActionLog"))
				return true;
			else
				return false;
		}
	}
	
	public long lastSeq
	{
		get
		{
			return _seq;
		}
		set
		{
			_seq = value;
		}
	}
}
