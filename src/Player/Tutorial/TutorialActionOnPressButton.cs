/*
 * Waits for the player to press one chosen NGUI button a set number of times. TutorialStart
 * resolves the button and redirects its click message to OnClick here. It then narrows the NGUI
 * camera's event mask to the Tutorial and Super layers, moves the button onto the Tutorial layer
 * and shows a guide arrow on it. OnClick forwards every press to the original receiver through
 * Send; on the last press it restores the message and completes the action, and TutorialEnd undoes
 * the shop flag, message, mask, layer and arrow.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI;
using Player.Skill;
using Player.Tutorial;
using RenriVo.GUI.BaseSystem.Buttons;

namespace Player.Tutorial {
[ExecuteInEditMode]
public class TutorialActionOnPressButton : TutorialAction
{
	/// <summary>
	/// This path takes precedence over dynamicButtonPath when both are set.
	/// </summary>
	[HierarchyWeakRef]
	public string staticButtonPath;

	public string dynamicButtonPath;

	public string guideArrowTextKey;

	/// <summary>
	/// Presses required; Init raises zero or negative values to 1.
	/// </summary>
	public int pressCount = 1;

	private string _guiPath;

	private int _pressCount;

	private int _currentPressCount;

	private GameObject _guiComponent;

	/// <summary>
	/// int.MinValue marks that no layer or mask was saved yet.
	/// </summary>
	private int _guiComponentLayerBackup = int.MinValue;

	private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;
	
	/// <summary>
	/// Original message settings, read by Send to forward presses.
	/// </summary>
	private GameObject targetBackup;
	
	private string functionNameBackup;
	
	private bool includeChildrenBackup;

	private GameObject _guideArrow;

	public TutorialActionOnPressButton ()
	{
	}

	public void
	
	Init (string staticButtonPath, string dynamicGuiPath, int pressCount)
	{
		_guiPath = dynamicGuiPath;
		_pressCount = pressCount;
		if(_pressCount <=0 )
		{
			_pressCount = 1;
		}

		if (!string.IsNullOrEmpty(staticButtonPath))
		{
			// Every "Ngui/" is removed because the lookup starts at the NGUI controller's
			// transform; for example "Ngui/Shop/Buy" becomes "Shop/Buy".
			string newStaticGuiPath = staticButtonPath.Replace("Ngui/", string.Empty);
			Transform t = NguiController.instance.transform.FindChild (newStaticGuiPath);
			// A failed lookup returns early without setting _guiComponent.
			if (t == null)
			{
				return;
			}
			else
			{
			}

			_guiComponent = t.gameObject;
		}
		else if (! string.IsNullOrEmpty (_guiPath))
		{
			Transform t = NguiController.instance.transform.FindChild (_guiPath);
			if (t == null)
			{
				return;
			}
			else
			{
			}
			_guiComponent = t.gameObject;
		}
		else
		{
		}
	}

	public override void TutorialStart ()
	{
		base.TutorialStart ();

		// Counter and backups are cleared before Init, so values from an earlier run are neither
		// forwarded nor restored.
		_currentPressCount = 0;
		targetBackup = null;
		functionNameBackup = null;
		includeChildrenBackup = false;

		// Shop product touches stay allowed until TutorialEnd.
		Main.instance.tutorialController.isShopProductTouchAllowed = true;

		Init (staticButtonPath, dynamicButtonPath, pressCount);
		if (_guiComponent != null)
		{
            UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
			UIButtonRepeatMessage uiToggleButtonMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
            // Only target and functionName are overwritten, so includeChildren needs no restore
            // later.
            if (uiButtonMessage != null) {
                targetBackup = uiButtonMessage.target;
                functionNameBackup = uiButtonMessage.functionName;
                includeChildrenBackup = uiButtonMessage.includeChildren;

                uiButtonMessage.target = base.gameObject;
                uiButtonMessage.functionName = "OnClick";
            }
            else {
				if (uiToggleButtonMessage != null)
				{
					targetBackup = uiToggleButtonMessage.target;
					functionNameBackup = uiToggleButtonMessage.functionName;
					includeChildrenBackup = uiToggleButtonMessage.includeChildren;
					
					uiToggleButtonMessage.target = base.gameObject;
					uiToggleButtonMessage.functionName = "OnClick";
				}
				else
				{
					// A button with neither message component cannot be redirected, so the action
					// completes at once.
					Main.instance.tutorialController.TutorialActionComplete ();
				}
            }

			UICamera nguiCamera = NguiController.instance.uiCamera;
			if (nguiCamera != null)
			{
				_nguiCameraLayerMaskBackup = nguiCamera.eventReceiverMask;
				
				int tutorialLayer = LayerMask.NameToLayer("Tutorial");
				int superLayer = LayerMask.NameToLayer("Super");
				// Shift binds tighter than |, so the mask has one bit per layer index: only
				// objects on the Tutorial or Super layers receive NGUI events.
				int newMask = (1 << tutorialLayer | 1 << superLayer);
				nguiCamera.eventReceiverMask = (LayerMask)newMask;
				
				_guiComponentLayerBackup = _guiComponent.layer;
				// Moving the button to the Tutorial layer keeps it clickable under the narrowed
				// mask.
				_guiComponent.layer = tutorialLayer;
			}
			else
			{
			}
		}
		else
		{
		}

		TutorialConfiguration config = base.gameObject.GetComponent<TutorialConfiguration>();
		RenriVo.Controller.MainController.TutorialController.ArrowType arrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
		if (config != null)
		{
			arrowType = config.GetGuideArrowType();
		}
		else
		{
		}
		Vector3 offset = (config != null) ? new Vector3(config.guideArrowOffset.x, config.guideArrowOffset.y, 0f) : Vector3.zero;
		// Direction and x/y offset come from this object's TutorialConfiguration, defaulting to
		// DOWN with no offset.
		_guideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI(_guiComponent, LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey), arrowType, offset);

		if (_guideArrow != null)
		{
			if (!_guideArrow.activeSelf)
			{
				_guideArrow.SetActive (true);
			}
			else
			{
			}
		}
		else
		{
		}
	}

	public override void 

	TutorialEnd ()
	{
		base.TutorialEnd ();

		Main.instance.tutorialController.isShopProductTouchAllowed = false;
		
		if (_guiComponent != null)
		{
            UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
			UIButtonRepeatMessage uiToggleButtonMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
            if (uiButtonMessage != null) {
                uiButtonMessage.target = targetBackup;
                uiButtonMessage.functionName = functionNameBackup;
            }
            else {
				if (uiToggleButtonMessage != null)
				{
					uiToggleButtonMessage.target = targetBackup;
					uiToggleButtonMessage.functionName = functionNameBackup;
				}
				else
				{
				}
            }
		}
		else
		{
		}

		// The mask is put back only if TutorialStart saved it.
		if (_nguiCameraLayerMaskBackup != int.MinValue)
		{
			NguiController.instance.uiCamera.eventReceiverMask = _nguiCameraLayerMaskBackup;
		}

		if (_guiComponent != null)
		{
			_guiComponent.layer = _guiComponentLayerBackup;
		}
		else
		{
		}

		if (_guideArrow != null)
		{
			Main.instance.tutorialController.RemoveGuideArrow(_guideArrow);
		}
		else
		{
		}
	}
	
	[Beebyte.Obfuscator.SkipRename]
	void OnClick ()
	{
		// The pre-increment counts this press first. With pressCount 3, presses 1 and 2 only
		// forward; press 3 restores the button, forwards and completes.
		if ((++_currentPressCount) >= _pressCount)
		{
			UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
			UIButtonRepeatMessage uiToggleButtonMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
			if (uiButtonMessage != null) {
				uiButtonMessage.target = targetBackup;
				uiButtonMessage.functionName = functionNameBackup;
			}
			else {
				if (uiToggleButtonMessage != null)
				{
					uiToggleButtonMessage.target = targetBackup;
					uiToggleButtonMessage.functionName = functionNameBackup;
				}
				else
				{
				}
			}

			Send ();
			Main.instance.tutorialController.TutorialActionComplete ();
		}
		else
		{
			Send ();
		} // end if
	} // end OnClick
	
	void Send ()
	{
		// Nothing is sent unless both a function name and a target were saved.
		if (string.IsNullOrEmpty (functionNameBackup))
		{
			return;
		}
		else
		{
		}
		
		if (targetBackup == null)
		{
			return;
		} 
		else
		{
		}
		
		// With includeChildren, the message reaches the target and each active descendant; this
		// object is passed as the argument, and DontRequireReceiver suppresses errors for objects
		// without the method.
		if (includeChildrenBackup)
		{
			Transform[] tarnsforms = targetBackup.GetComponentsInChildren<Transform>();
			int length = tarnsforms.Length;
			for (int i = 0; i < length; i++) 
			{
				Transform transformItem = tarnsforms[i];
				transformItem.gameObject.SendMessage (functionNameBackup, base.gameObject, SendMessageOptions.DontRequireReceiver);
			}
		} 
		else 
		{
			targetBackup.SendMessage (functionNameBackup, base.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	} // end Send
}

}
