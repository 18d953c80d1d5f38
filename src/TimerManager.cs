/*
 * Runs keyed countdown timers that call a delegate once their duration has passed. AddTimerItem
 * stores a start time read through GetTime for the chosen clock, the query methods compare that
 * clock's current reading with it, and LateUpdate removes and fires each expired timer every
 * frame. All times are in milliseconds, and a key holds one timer, so adding under an existing key
 * replaces it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimerManager : MonoBehaviour
{
	public static TimerManager instance;            // 인스턴스

    // 타이머 타입
	public enum TimerType
	{
		ServerTime = 0, LocalGameTime, LocalRealTime
	}

	// 실행 함수 대리자
	public delegate void InvokeDelegate(object arg);

    // 타이머 아이템
	private struct TimerItem
	{
		public TimerType timerType { get; set; }                // 타이머 종류
		public InvokeDelegate invokeFunction { get; set; }      // 실행될 함수
		public object sender { get; set; }                      // 인수값
		public long startTimestamp { get; set; }                // 시작 시간
		public long duration { get; set; }                      // 타이머 시간
	}

    // 타이머 딕셔너리
	private Dictionary<string, TimerItem> _timerItems = new Dictionary<string, TimerItem>();

	/// <summary>
	/// Sets Unity's global Time.timeScale, which speeds up or slows down LocalGameTime timers and
	/// leaves LocalRealTime timers unaffected.
	/// </summary>
	public float speed
	{
		get
		{
			return Time.timeScale;
		}
		set
		{
			Time.timeScale = value;
		}
	}

    // 타이머 유무 체크
	public bool IsTimerExist(string key)
	{
		return _timerItems.ContainsKey(key);
	}

    // 타이머 아이템 추가
	public void AddTimerItem(TimerType timerType, string key, InvokeDelegate invokeFunction, object sender, long duration)
	{
		if (_timerItems.ContainsKey(key))
		{
			_timerItems.Remove(key);
		}

		TimerItem item = new TimerItem();

		item.timerType = timerType;
		item.invokeFunction = invokeFunction;
		item.sender = sender;
		item.startTimestamp = GetTime(timerType);
		item.duration = duration;

		_timerItems.Add(key, item);
	}

    // 타이머 시간(ms) 얻기
	public long GetTime(TimerType timerType)
	{
		switch (timerType)
		{
			case TimerType.ServerTime: return JWWW.instance.serverTimestamp.GetElapsedServerTimestamp();
			// Example: a Time.time of 12.3456 seconds gives 12345 ms after truncation.
			case TimerType.LocalGameTime: return (long)(Time.time * 1000);
			case TimerType.LocalRealTime: return (long)(Time.realtimeSinceStartup * 1000);
		}

		return 0;
	}

    // 타이머 아이템 삭제
	public void RemoveTimerItem(string key)
	{
		if (_timerItems.ContainsKey(key))
		{
			_timerItems.Remove(key);
		}
	}

	public void Clear()
	{
		_timerItems.Clear();
	}

    // 남은 시간 얻기
	public long GetRemainingTime(string key)
	{
		TimerItem item;

		if (_timerItems.TryGetValue(key, out item))
		{
			// Example: duration 5000, start 1000 and now 3500 give 5000 - 2500 = 2500; a missing
			// or expired timer gives 0.
			long time = item.duration - (GetTime(item.timerType) - item.startTimestamp);

			if (time > 0)
			{
				return time;
			}
		}

		return 0;
	}

    // 경과된 시간 얻기
	public long GetElapsedTime(string key)
	{
		TimerItem item;

		if (_timerItems.TryGetValue(key, out item))
		{
			long time = GetTime(item.timerType) - item.startTimestamp;

			if (time > 0)
			{
				return time;
			}
		}

		return 0;
	}

	private void Awake()
	{
		instance = this;
	}

	private void LateUpdate()
	{
		// Keys are copied so that timers can be removed, or added by callbacks, during the loop;
		// TryGetValue skips keys that an earlier callback already removed.
		List<string> deleteKeys = new List<string>(_timerItems.Keys);

		foreach (string key in deleteKeys)
		{
			TimerItem item;
			
			if (_timerItems.TryGetValue(key, out item))
			{
				int elapsedTime = (int)(GetTime(item.timerType) - item.startTimestamp);
				
				// 타이머 시간 경과 체크
				if (elapsedTime > item.duration)
				{
					// The timer is removed before its callback runs, so the callback can add a new
					// timer under the same key. Expiry needs elapsed time strictly greater than
					// duration.
					_timerItems.Remove(key);
					
					if (item.invokeFunction != null)
					{
						item.invokeFunction(item.sender);
					}
				}
			}
		}
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
