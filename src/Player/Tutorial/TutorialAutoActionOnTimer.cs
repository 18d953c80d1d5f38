/*
 * Tutorial step that waits timeInSecond seconds of local game time through TimerManager and
 * completes when the timer fires. TutorialEnd removes the timer if one was registered.
 */
using UnityEngine;

using RenriVo.Base;
using RenriVo.Controller;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnTimer : TutorialAction 
	{
		public float timeInSecond;
		
		private float _timeInSecond;

		private string _timerKey;
		
		/// <summary>
		/// Shared by every instance, so each newly built key gets a fresh number.
		/// </summary>
		private static int _count = 0;
		
		public void Init(float time)
		{
			// A zero or negative time leaves _timeInSecond unchanged, which is 0 on the first
			// start, so the timer is added with 0 ms.
			if (time <= 0f)
			{
				return;
			}
			
			_timeInSecond = time;
		}

		public override void TutorialStart()
		{
			base.TutorialStart();
			
			Init(timeInSecond);
			
			// Seconds become whole milliseconds by truncation: 1.2345 s gives 1234 ms.
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetTimerKey(),  OnTimer, this, (int)(_timeInSecond * 1000f));
		}
		
		public override void TutorialEnd()
		{
			base.TutorialEnd();
			
			if(!string.IsNullOrEmpty(_timerKey))
			{
				TimerManager.instance.RemoveTimerItem(_timerKey);
			}
			_timerKey = null;
		}
		
		private void OnTimer(object arg)
		{
			Main.instance.tutorialController.TutorialActionComplete();
		}
	
		private string GetTimerKey()
		{
			if (string.IsNullOrEmpty(_timerKey))
			{
				// The first key built is TutorialAutoActionOnTimer_1 and the next is
				// TutorialAutoActionOnTimer_2; a key is reused until TutorialEnd clears it.
				_timerKey="TutorialAutoActionOnTimer_" + (++_count).ToString();
			}
			
			return _timerKey;
		}
	}
}
