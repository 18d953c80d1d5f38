using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds AutoCenter to a UI element, makes centering permanent a frame later, then completes.
/// </summary>
public class TutorialAutoActionOnAutoCenter : TutorialAction
{
   #region Properties
   public string dynamicButtonPath;
   #endregion

   #region Private variables
   private string _guiPath;
   private GameObject _guiComponent;
   #endregion

   #region Life cycle
   public void Init(string guiPath)
   {
      if (string.IsNullOrEmpty(guiPath))
      {
         return;
      }
      _guiPath = guiPath;
   }

   public override void TutorialStart()
   {
      base.TutorialStart();
      
      Init(dynamicButtonPath);
      
      // If the path is empty or not found, the step never completes.
      Transform transformGui = NguiController.instance.transform.FindChild(_guiPath);
      if (transformGui == null)
      {
         return;
      }
      _guiComponent = transformGui.gameObject;

      // Exact center once
      AutoCenter autoCenter = _guiComponent.AddComponent<AutoCenter>();
      if (autoCenter == null)
      {
         return;
      }
      StartCoroutine(WaitAutoCenter());
   }

   IEnumerator WaitAutoCenter()
   {
      // Waits one frame so AutoCenter has run its first centering before switching to permanent
      // mode.
      yield return null;

      // Make center permanently, otherwise will be reset to original scale by XUI TweenSize when pressing on _guiComponent
      // Note: Reset to god damn original scale might caused by incorrect setup of origin and destination in Store > Tween > Size.
      // Solution: Call "Activate Script" in the same frame (here) when setup _guiComponent instead of every last minute of TweenSize.
      _guiComponent.GetComponent<AutoCenter>().centerNowPermanently = true;

      // One more frame so the permanent centering applies before the next step starts.
      yield return null;

      Main.instance.tutorialController.TutorialActionComplete();
   }

   public override void TutorialEnd()
   {
      base.TutorialEnd();
   }
   #endregion
}
