/*
 * Times named code sections with millisecond tick timers and prints the results through Debug.Log.
 * TimeLogStart creates or restarts the TLog kept under an id in a shared static dictionary.
 * TimeLogEnd stores either the latest interval or a running sum with a hit count, and PrintTimeLog
 * or PrintTimeLogs (by tag) report those values. Every TimeLog method is marked Conditional, so
 * calls to it are dropped at compile time unless D_Use_TimeLog is defined where they are made.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.HsTools
{	
	/// <summary>
	/// TickTimer
	/// 用來計算經過時間
	/// 
	/// </summary>
	public class TickTimer
	{
		public int _tickStart;
		public int _tickEnd;
	
		public TickTimer(){Start();}

		/// <summary>
		/// Each read stamps _tickEnd with the current tick count, so the result is always the time
		/// since the last Start.
		/// </summary>
		public int ElapsedTime_MS{get{_tickEnd = System.Environment.TickCount; return _tickEnd - _tickStart;}}
		/// <summary>
		/// Example: 1500 ticks between Start and this read give 1.5f seconds.
		/// </summary>
		public float ElapsedTime_Second{get{_tickEnd = System.Environment.TickCount; return (float)(_tickEnd - _tickStart)/1000.0f;}}
		public void Start(){_tickStart = System.Environment.TickCount;_tickEnd = 0;}
	}
	
	//a simple timelog	
	public static class TimeLog
	{
		/// <summary>
		/// TLog
		/// </summary>
		class TLog
		{
			public string id;
			public int indent;
			public float accumulatedTime;
			public int hitCount;
			public string tag;
			public TickTimer ttimer = new TickTimer();
			
			public TLog(string id, int indent, string tag){this.id = id;this.indent = indent;this.tag = tag;}			
		}
		
		static Dictionary<string, TLog> s_tlogs = new Dictionary<string, TLog>();
		public  const  bool Enabled = false;
		
		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void Clear()
		{
			TimeLog.s_tlogs.Clear();
		}

		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void Log(string logText)
		{
			string str = string.Format(">> {0}", logText);
			Debug.Log(str);
		}

		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void TimeLogStart(string id, int indent, string tag = "")
		{
			if(TimeLog.s_tlogs.ContainsKey(id))
			{				
				// An existing id keeps its original tag; only the indent changes and its timer
				// restarts.
				TimeLog.s_tlogs[id].indent = indent;
				TimeLog.s_tlogs[id].ttimer.Start(); 
			}
			else 
			{
				// A new TLog starts its timer in the TickTimer constructor, so timing begins here.
				TimeLog.s_tlogs.Add(id, new TLog(id, indent, tag));
			}				
		}
		
		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void TimeLogEnd(string id, bool accumulate = false)
		{
			if(TimeLog.s_tlogs.ContainsKey(id))
			{
				TLog l_tlog = TimeLog.s_tlogs[id];
				
				string indentStr = new string(' ', l_tlog.indent);
				TickTimer tt = l_tlog.ttimer;
				// With accumulate, repeated Start/End pairs sum their seconds and count hits;
				// otherwise the entry holds only the last interval.
				if(accumulate)
				{
					l_tlog.accumulatedTime += tt.ElapsedTime_Second;
					l_tlog.hitCount++;
				}
				else
				{
					l_tlog.accumulatedTime = tt.ElapsedTime_Second;
					l_tlog.hitCount = 1;
				}
			}	
		}
			
		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void PrintTimeLog(string id)
		{
			
			if(TimeLog.s_tlogs.ContainsKey(id))
			{
				TLog l_tlog = TimeLog.s_tlogs[id];
				
				string indentStr = new string(' ', l_tlog.indent);
				// Example: indent 2, id "load", 1.5 seconds over 3 hits prints ">>   load: 1.5 (3
				// hits)".
				string str = string.Format(">> {0}{1}: {2} {3}", indentStr, id, l_tlog.accumulatedTime, (l_tlog.hitCount > 1 ? "("+l_tlog.hitCount+" hits)" : string.Empty));
				Debug.Log(str);
			}
			else
			{
				Debug.Log(string.Format(">> unknown id: {0}", id));
			}
		}
	
		[System.Diagnostics.Conditional("D_Use_TimeLog")]
		public static void PrintTimeLogs(string tag)
		{
			foreach(KeyValuePair<string, TLog> entry in TimeLog.s_tlogs)
			{
				if(entry.Value.tag == tag) PrintTimeLog(entry.Key);
			}
		
		}
	}
}
