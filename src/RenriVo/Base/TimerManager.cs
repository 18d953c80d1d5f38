/*
 * Keeps named one-shot timers and, in LateUpdate, calls each timer's callback with its stored
 * sender after its duration has passed on its chosen clock. A timer can use server time, scaled
 * game time or unscaled real time, all in milliseconds. Adding a key that already exists replaces
 * that timer and restarts it. The static instance is set in Awake and cleared in OnDestroy, so
 * callers can only reach it between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using UnityEngine;

namespace RenriVo.Base
{
	public class TimerManager : MonoBehaviour
	{
		public static TimerManager instance;
		/// <summary>
		/// Keyed by a caller-chosen name, so each key holds at most one timer.
		/// </summary>
		private Dictionary<string, TimerItem> _timerItems = new Dictionary<string, TimerItem>();

		public delegate void InvokeDelegate(object arg);

		[Skip]
		public enum TimerType
		{
			ServerTime = 0,
			LocalGameTime,
			LocalRealTime
		}

		[StructLayout(LayoutKind.Sequential, Size = 1)]
		private struct TimerItem
		{
			public TimerType timerType { get; set; }
			public InvokeDelegate invokeFunction { get; set; }
			public System.Object sender { get; set; }
			public long startTimestamp { get; set; }
			public long duration { get; set; }
		}

		/// <summary>
		/// Writes Unity's global time scale. That changes how fast LocalGameTime timers run but not
		/// LocalRealTime ones: at speed 2, a 1000 ms game-time timer ends after about 500 real ms.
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

		public bool IsTimerExist(string key)
		{
			return _timerItems.ContainsKey(key);
		}

		public void AddTimerItem(TimerType timerType, string key, InvokeDelegate invokeFunction, System.Object sender, long duration)
		{
			if(_timerItems.ContainsKey(key))
			{
				_timerItems.Remove(key);
			}

			TimerItem timerItem = new TimerItem();
			timerItem.timerType = timerType;
			timerItem.invokeFunction = invokeFunction;
			timerItem.sender = sender;
			// The start stamp is read from the same clock that later measures the timer, so the
			// two values are comparable.
			timerItem.startTimestamp = GetTime(timerType);
			timerItem.duration = duration;

			_timerItems.Add(key, timerItem);
		}

		/// <summary>
		/// Every clock is in milliseconds: Time.time of 12.3456 s gives 12345 after truncation. A
		/// value outside the three enum cases gives 0.
		/// </summary>
		public long GetTime(TimerType timerType)
		{
			if(timerType == TimerType.ServerTime)
			{
				return JWWW.instance.serverTimestamp.GetElapsedServerTimestamp();
			}
			else if(timerType == TimerType.LocalGameTime)
			{
				return (long)(Time.time * 1000);
			}
			else if(timerType == TimerType.LocalRealTime)
			{
				return (long)(Time.realtimeSinceStartup * 1000);
			}

			return 0;
		}

		public void RemoveTimerItem(string key)
		{
			if(_timerItems.ContainsKey(key))
			{
				_timerItems.Remove(key);
			}
		}

		public void Clear()
		{
			_timerItems.Clear();
		}

		public long GetRemainingTime(string key)
		{
			TimerItem timerItem;
			if(_timerItems.TryGetValue(key, out timerItem))
			{
				long currentTime = GetTime(timerItem.timerType);
				// With duration 5000, start 1000 and now 3500, the result is 5000 - 2500 = 2500.
				// An expired timer and a missing key both return 0.
				long remainingTime = timerItem.duration - (currentTime - timerItem.startTimestamp);
           
     			if(remainingTime > 0)
				{
					return remainingTime;
				}
			}

			return 0;
		}

		public long GetElapsedTime(string key)
		{
			TimerItem timerItem;
			if(_timerItems.TryGetValue(key, out timerItem))
			{
				long currentTime = GetTime(timerItem.timerType);
				long elapsedTime = currentTime - timerItem.startTimestamp;

				if(elapsedTime > 0)
				{
					return elapsedTime;
				}
			}

			return 0;
		}

		void Awake()
		{
			instance = this;
		}

		void LateUpdate()
		{
			// The keys are copied first, because removing entries while enumerating the dictionary
			// itself would break the loop.
			List<string> keys = new List<string>(_timerItems.Keys);
			foreach(string key in keys)
			{
				TimerItem timerItem;
				// Checked again because an earlier callback in this pass may have removed this
				// key.
				if(_timerItems.TryGetValue(key, out timerItem))
				{
					var ellapsedTime = (int)(GetTime(timerItem.timerType) - timerItem.startTimestamp);
					if(ellapsedTime > timerItem.duration)
					{
						// Removed before the call, so a callback that re-adds the same key keeps
						// its new timer.
						_timerItems.Remove(key);

						if(timerItem.invokeFunction != null)
						{
							timerItem.invokeFunction(timerItem.sender);
						}
					}
				}
			}
		}

		void OnDestroy()
		{
			instance = null;
		}
	}
}
