/*
 * Tutorial step that presses an NGUI button for the player by sending the button's own message to
 * its target, then completes. It looks the button up first by a static hierarchy path and, failing
 * that, by a dynamic path under the NGUI root. A found object with neither message component still
 * completes the step. If no object is found, nothing is sent and no completion is reported.
 */
using UnityEngine;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem.Buttons;

namespace Player.Tutorial
{
	[ExecuteInEditMode]
	public class TutorialAutoActionPressButton : TutorialAction 
	{
		[HierarchyWeakRef]
		public string staticButtonPath;
		public string dynamicButtonPath;
		
		private string _guiPath;
		private GameObject _guiComponent;

		/// <summary>
		/// A found static object takes priority, and the dynamic path is searched only when it is
		/// null. A failed lookup leaves _guiComponent as it was.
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
				Transform guiTransform = NguiController.instance.transform.FindChild(_guiPath);
				if (guiTransform == null)
				{
					return;
				}
				
				_guiComponent = guiTransform.gameObject;
			}
			else
			{ 
			}
		}
	
		public override void TutorialStart()
		{
			base.TutorialStart();

			GameObject staticObject = null;
			
			GameObject nguiObject = NguiController.instance.gameObject;
			if (nguiObject == null)
			{
				return;
			}
			
			if (!string.IsNullOrEmpty(staticButtonPath))
			{
				Transform staticTransform = NguiController.instance.transform.FindChild(staticButtonPath);
			
				if (staticTransform != null)
				{
					staticObject = staticTransform.gameObject;
				}	
			}
					
			Init(staticObject, dynamicButtonPath);
			
			if (_guiComponent != null)
			{
				UIButtonMessage btnMessage = _guiComponent.GetComponent<UIButtonMessage>();
				UIButtonRepeatMessage repeatMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
				
				// UIButtonMessage is used when both message components are present.
				if (btnMessage != null)
				{
					// With DontRequireReceiver, a target that lacks the named method is skipped
					// instead of raising an error.
					btnMessage.target.SendMessage(btnMessage.functionName, null, SendMessageOptions.DontRequireReceiver);
				}
				else if (repeatMessage != null)
				{
					repeatMessage.target.SendMessage(repeatMessage.functionName, null, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					Main.instance.tutorialController.TutorialActionComplete();		
					return;
				}
				
				// Reached after either message is sent; SendMessage calls the handler directly, so
				// it has already run.
				Main.instance.tutorialController.TutorialActionComplete();		
			}
			else
			{
			}
		}
	}
}
