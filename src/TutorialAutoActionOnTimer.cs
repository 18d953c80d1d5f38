/*
 * Completes the step after a configured delay by registering a local-game-time timer whose
 * callback reports completion. TutorialEnd removes the timer if one was registered.
 */
using UnityEngine;

public class TutorialAutoActionOnTimer : TutorialAction
{
   #region Properties
   public float timeInSecond;
   #endregion

   #region Private variables
   private float _timeInSecond;
   private string _timerKey;
   /// <summary>
   /// Static, so every instance draws from one counter and gets its own key. The first key created
   /// is "TutorialAutoActionOnTimer_1".
   /// </summary>
   private static int _count = 0;
   #endregion

   #region Life cycle
   public void Init(float time)
   {
      // A zero or negative time keeps the previous value, which is 0 on first use.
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
      // Seconds become whole milliseconds: 1.5 gives 1500, and fractions of a millisecond are
      // dropped.
      TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetTimerKey(), OnTimer, this, (int)(_timeInSecond * 1000f));
   }

   public override void TutorialEnd()
   {
      base.TutorialEnd();
      
      if (!string.IsNullOrEmpty(_timerKey))
         TimerManager.instance.RemoveTimerItem(_timerKey);

      _timerKey = null;
   }
   #endregion

   #region Private
   void OnTimer(object arg)
   {
      Main.instance.tutorialController.TutorialActionComplete();
   }
   
   string GetTimerKey()
   {
      if (string.IsNullOrEmpty(_timerKey))
      {
         _timerKey = "TutorialAutoActionOnTimer_" + ++_count;
      }
      return _timerKey;
   }
   #endregion
}
