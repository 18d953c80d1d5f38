/*
 * Per-step tutorial settings, placed on a step's object. They are applied when TutorialController
 * calls TutorialStart and undone in OnDisable. TutorialStart hides the listed NGUI objects and
 * disables the listed image buttons, recording each one's earlier state in two dictionaries. It
 * then sets game input, UI touch, map scroll and zoom, and fills targetLabel and targetTexture
 * from TutorialTable, using this object's name as the key. OnDisable puts the recorded states back
 * and re-enables scroll and zoom, while LateUpdate keeps game input off every frame when
 * disable3DTouch is set.
 */
using UnityEngine;
using System.Collections.Generic;

using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Hero;

namespace Player.Tutorial
{
	[ExecuteInEditMode]
	public class TutorialConfiguration : MonoBehaviour 
	{
		// use HierarchyWeakRef instead of GameObject for ensuring all in Resources folder are garbage collected.
		[HierarchyWeakRef] public List<string> staticGuiToDeactivatePath;
		public List<string> dynamicGuiPathToDeactivate;
		[HierarchyWeakRef] public List<string> staticGuiButtonToDisableTouchPath;
		public List<string> dynamicGuiButtonPathToDisableTouch;
	
		/// <summary>
		/// When true, game input stays blocked for as long as this component is enabled; see
		/// LateUpdate.
		/// </summary>
		public bool disable3DTouch;	
		/// <summary>
		/// enableScroll and enableZoom are written inverted into the map controller's disableScroll
		/// and disableZoom.
		/// </summary>
		public bool enableScroll;
		public bool enableZoom;
		public bool disableUITouch;
		
		public bool useUpArrow;
		/// <summary>
		/// Read by TutorialActionPressButtonUseSkill, where false switches its arrow to UP;
		/// GetGuideArrowType does not consult it.
		/// </summary>
		public bool useDownArrow = true;
		public bool useLeftArrow;
		/// <summary>
		/// Only x and y are used; the arrow offset's z is always 0.
		/// </summary>
		public Vector2 guideArrowOffset;
		
		public bool ignore;
		
		public UILabel targetLabel;
		public UITexture targetTexture;

		/// <summary>
		/// Holds the original activeSelf of each hidden object; the first value recorded for an
		/// object is the one kept.
		/// </summary>
		private Dictionary<GameObject, bool> _originalGuiComponentState = new Dictionary<GameObject, bool>();
		/// <summary>
		/// Holds the original isEnabled of each disabled image button, which
		/// RestoreGuiComponentState writes back.
		/// </summary>
		private Dictionary<UIImageButton, bool> _originalNguiButtonState = new Dictionary<UIImageButton, bool>();
		
		void LateUpdate ()
		{
			// LateUpdate runs after all Update calls, so input turned back on elsewhere during the
			// frame is switched off again.
			if (disable3DTouch && JGUI.instance.isGameInputAllowed)
			{
				JGUI.instance.isGameInputAllowed = false;
			}
		}
		
		public void TutorialStart() // * call from TutorialController...
		{
			// Clearing first means the restore maps hold only what this start changes.
			_originalGuiComponentState.Clear();	
			_originalNguiButtonState.Clear();

			DeactivateNguiComponent();
			DisableTouchNguiButtonComponent();
			
			if (disable3DTouch)
			{
				JGUI.instance.isGameInputAllowed = false;
			}
			else
			{
				JGUI.instance.isGameInputAllowed = true;
			}
			
			Main.instance.tutorialController.DisableUITouch(disableUITouch);
			Main.instance.quarterMapSubController.disableScroll = !enableScroll;
			Main.instance.quarterMapSubController.disableZoom = !enableZoom;

            // The label row is keyed by this GameObject's name, so renaming a step object breaks
            // the match with its table row.
            if (targetLabel != null && TutorialTable.instance.labelList.ContainsKey(gameObject.name))
            {
                string stringKey = string.Empty;
                TutorialLabelTable table = TutorialTable.instance.labelList[gameObject.name];
                if (table != null)
                {
                    stringKey = table.tutorialLocalizationId;
                }

                // The key must also be a defined LocalizationType name; otherwise the label keeps
                // its existing text.
                if (!string.IsNullOrEmpty(stringKey) && System.Enum.IsDefined(typeof (LocalizationType), stringKey))
                {
                    // The LocalizationLabel component is switched off before the text is set,
                    // which leaves the table string as the label's content.
                    if (targetLabel.GetComponent<LocalizationLabel>() != null)
                    {
                        targetLabel.GetComponent<LocalizationLabel>().enabled = false;
                    }
                    
                    targetLabel.text = LocalizationTable.instance.GetString(stringKey);
                }
            }
			
			if (targetTexture != null && TutorialTable.instance.textureList.ContainsKey(gameObject.name))
			{
				// textureList maps an object name to a resource path; if the load fails, the
				// current texture is kept.
				Texture2D tutorialTexture = ResourceManager.instance.LoadResource<Texture2D>(TutorialTable.instance.textureList.GetString(gameObject.name));
				
				if (tutorialTexture != null)
				{
					targetTexture.mainTexture = tutorialTexture;
				}
			}
		}
		
		void OnDisable()
		{
			// ExecuteInEditMode makes OnDisable run in the editor too, and nothing is changed
			// outside play mode.
			if (!Application.isPlaying)
			{
				return;
			}

			// Main can already be gone during shutdown, in which case nothing is restored.
			if (Main.instance == null)
			{
				return;
			}
			
			if (Main.instance.tutorialController != null)
			{
				RestoreGuiComponentState();
			}

			// Scroll and zoom are turned back on whatever their state was before TutorialStart.
			if (Main.instance.quarterMapSubController.disableScroll)
			{
				Main.instance.quarterMapSubController.disableScroll = false;
			}
			
			if (Main.instance.quarterMapSubController.disableZoom)
			{
				Main.instance.quarterMapSubController.disableZoom = false;
			}
		}
		
		[Skip]
		private void OnClickSkipTutorialButton()
		{
			Main.instance.tutorialController.SkipTutorial();
		}
		
		/// <summary>
		/// Hides each object found from both path lists, skipping paths that resolve to nothing. If
		/// a static path and a dynamic path name the same object, the ContainsKey check records its
		/// state only once, before it is hidden.
		/// </summary>
		private void DeactivateNguiComponent()
		{
			GameObject nguiObject = NguiController.instance.gameObject;
			if (nguiObject == null)
			{
				return;
			}
			
			foreach (string guiCompopnentPath in staticGuiToDeactivatePath)
			{
				Transform guiComponentTransform = nguiObject.transform.FindChild(guiCompopnentPath);
				
				if (guiComponentTransform == null)
				{
				}
				else
				{
					if (!_originalGuiComponentState.ContainsKey(guiComponentTransform.gameObject))
					{
						_originalGuiComponentState.Add(guiComponentTransform.gameObject, guiComponentTransform.gameObject.activeSelf);
						guiComponentTransform.gameObject.SetActive(false);
					}
				}
			}
			
			foreach (string guiComponentPath in dynamicGuiPathToDeactivate)
			{
				Transform guiComponentTransform = nguiObject.transform.FindChild(guiComponentPath);
				
				if (guiComponentTransform != null)
				{
				    if (!_originalGuiComponentState.ContainsKey(guiComponentTransform.gameObject))
					{
						_originalGuiComponentState.Add(guiComponentTransform.gameObject, guiComponentTransform.gameObject.activeSelf);
						guiComponentTransform.gameObject.SetActive(false);
					}
				}
			}
		}
		
		/// <summary>
		/// A static path disables every active UIImageButton in the found subtree, the node itself
		/// included; a dynamic path disables only a UIImageButton on the found node.
		/// </summary>
		private void DisableTouchNguiButtonComponent()
		{
			GameObject nguiObject = NguiController.instance.gameObject;
			if (nguiObject == null)
			{
				return;
			}
			
			foreach (string guiButtonComponentPath in staticGuiButtonToDisableTouchPath)
			{
				Transform guiButtonComponentTransform = nguiObject.transform.FindChild(guiButtonComponentPath);
				
				if (guiButtonComponentTransform == null)
				{
				}
				else
				{
					// Without an argument, GetComponentsInChildren skips inactive children, so
					// buttons hidden at this point are neither recorded nor disabled.
					UIImageButton[] imgBtnList = guiButtonComponentTransform.gameObject.GetComponentsInChildren<UIImageButton>();
					
					if (imgBtnList != null)
					{
						foreach (UIImageButton imgBtn in imgBtnList)
						{
						
							if (imgBtn != null)
							{
								if (!_originalNguiButtonState.ContainsKey(imgBtn))
								{
									_originalNguiButtonState.Add(imgBtn, imgBtn.isEnabled);
									imgBtn.isEnabled = false;
								}
							}
							else
							{
							}
						}
					}
				}
			}
			
			foreach (string guiComponentPath in dynamicGuiButtonPathToDisableTouch)
			{
				Transform guiComponentTransform = nguiObject.transform.FindChild(guiComponentPath);
				
				if (guiComponentTransform != null)
				{
					UIImageButton imgBtn = guiComponentTransform.gameObject.GetComponent<UIImageButton>();
					if (imgBtn != null)
					{
						if (!_originalNguiButtonState.ContainsKey(imgBtn))
						{
							_originalNguiButtonState.Add(imgBtn, imgBtn.isEnabled);
							imgBtn.isEnabled = false;
						}
					}
					else
					{
					}
				}
				else
				{
				}
			}
		}
		
		/// <summary>
		/// The null checks skip objects and buttons destroyed since TutorialStart, because Unity's
		/// == null is true for a destroyed object.
		/// </summary>
		private void RestoreGuiComponentState()
		{
			foreach (KeyValuePair<GameObject, bool> gameObjectState in _originalGuiComponentState)
			{
				if (gameObjectState.Key != null)
				{
					gameObjectState.Key.SetActive(gameObjectState.Value);
				}
			}
			
			foreach (KeyValuePair<UIImageButton, bool> tableState in _originalNguiButtonState)
			{
				if (tableState.Key != null)
				{
					tableState.Key.isEnabled = tableState.Value;
				}
			}
		}

		/// <summary>
		/// Up wins over left, and down is the default: with useUpArrow and useLeftArrow both true,
		/// the result is UP.
		/// </summary>
		public TutorialController.ArrowType GetGuideArrowType()
		{
			TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;

			if (useUpArrow)
			{
				arrowType = TutorialController.ArrowType.UP;
			}
			else if (useLeftArrow)
			{
				arrowType = TutorialController.ArrowType.LEFT;
			}
			
			return arrowType;
		}
	}
}
