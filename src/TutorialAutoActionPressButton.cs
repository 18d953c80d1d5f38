/*
 * Simulates a press on a UI button. It finds the button by a static path under the NGUI root or,
 * failing that, by a dynamic path. It then sends the function name from the button's
 * UIButtonMessage, or else from its UIButtonRepeatMessage, to that component's target, and
 * completes the step. If neither path finds a button, the step is not completed.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class TutorialAutoActionPressButton : TutorialAction
{
   #region Properties
   [HierarchyWeakRef]
   public string staticButtonPath;
   public string dynamicButtonPath;
   #endregion

   #region Private variables
   private string _guiPath;
   private GameObject _guiComponent;
   #endregion

   #region Life cycle
   /// <summary>
   /// A found static button takes priority, and the dynamic path is searched only when it is null.
   /// </summary>
   public void Init(GameObject staticButton, string dynamicGuiPath)
   {
      _guiPath = dynamicGuiPath;
      if (staticButton != null)
      {
         _guiComponent = staticButton;
      }
      else if (!string.IsNullOrEmpty(dynamicGuiPath))
      {
         Transform transformGui = NguiController.instance.transform.FindChild(_guiPath);
         if (transformGui == null)
         {
            return;
         }
         _guiComponent = transformGui.gameObject;
      }
   }

   public override void TutorialStart()
   {
      base.TutorialStart();
      GameObject staticButton = null;
      GameObject nguiGameObject = NguiController.instance.gameObject;
      if(nguiGameObject == null)
      {
         return;
      }     
      
      if (!string.IsNullOrEmpty(staticButtonPath))
      {
         Transform transform = NguiController.instance.transform.FindChild(staticButtonPath);
         if (transform != null)
         {
            staticButton = transform.gameObject;
         }
      }
      
      Init(staticButton, dynamicButtonPath);
      
      if (_guiComponent != null)
      {
         // If button has UIButtonMessage then invoke it, must be set from the editor.
         UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
         UIButtonRepeatMessage uiButtonRepeatMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
         
         // UIButtonMessage first
         if (uiButtonMessage != null)
         {
            // Sent with a null argument and DontRequireReceiver, so a target without that function
            // is skipped silently.
            uiButtonMessage.target.SendMessage(uiButtonMessage.functionName, null, SendMessageOptions.DontRequireReceiver);
         }
         else if (uiButtonRepeatMessage != null)
         {
            uiButtonRepeatMessage.target.SendMessage(uiButtonRepeatMessage.functionName, null, SendMessageOptions.DontRequireReceiver);
         }
         else
         {
            // When the button has no message component, completion is reported here only once.
            Main.instance.tutorialController.TutorialActionComplete();
            return;
         }
         
         // Reached after either message has been sent. Completion is reported once per start.
         Main.instance.tutorialController.TutorialActionComplete();
      }
   }
   #endregion
}
