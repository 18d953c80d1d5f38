/*
 * Holds per-step tutorial settings, which TutorialStart applies and OnDisable undoes.
 * TutorialStart finds GUI nodes and buttons by path under the NGUI root, hides the nodes or
 * disables the buttons, and records each one's prior state in two dictionaries. It then sets the
 * game input, UI touch, scroll and zoom flags. LateUpdate turns game input off again on any frame
 * where disable3DTouch is set and the flag is on. In play mode, OnDisable restores the recorded
 * states and clears the scroll and zoom locks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ExecuteInEditMode makes LateUpdate and OnDisable also run in the editor; OnDisable returns early
/// when not playing.
/// </summary>
[ExecuteInEditMode]
public class TutorialConfiguration : MonoBehaviour
{
	[HierarchyWeakRef]
    public List<string> staticGuiToDeactivatePath;       // 정적 경로에서 비활성화 시킬 노드 경로 목록
 	public List<string> dynamicGuiPathToDeactivate;      // 다이나믹 경로에서 비활성화 시킬 노드 경로 목록
    [HierarchyWeakRef]
    public List<string> staticGuiButtonToDisableTouchPath;
    public List<string> dynamicGuiButtonPathToDisableTouch;
    
	public bool useDownArrow = true;   // 지시화살표(아래)
	public bool useUpArrow;            // 지시화살표(위)
	public bool useLeftArrow;	       // 지시화살표(좌측)
	
	public Vector2 guideArrowOffset;   // 지시화살표 오프셋.
	
	public bool disable3DTouch = false;	     // Tutorial 동안 3D 터치 비활성화.
	public bool enableScroll;		// Tutorial 동안 스크롤 활성화.
	public bool enableZoom;			// Tutorial 동안 줌 활성화.
	public bool disableUITouch = false;	     // Tutorial 동안 UI 터치 비활성화.
	public bool ignore = false;
	
	/// <summary>
	/// Keyed by GameObject, so a node listed twice is recorded once, with the state it had before
	/// it was first hidden.
	/// </summary>
	private Dictionary<GameObject, bool> _originalGuiComponentState = new Dictionary<GameObject, bool>();
	/// <summary>
	/// Same scheme as the dictionary above, holding each button's isEnabled from before it was
	/// disabled.
	/// </summary>
	private Dictionary<UIImageButton, bool> _originalNguiButtonState = new Dictionary<UIImageButton, bool>();
	
	void LateUpdate()
	{
		// Runs every frame, so if game input is switched back on elsewhere, it is switched off
		// again by the end of the frame.
		if( true == disable3DTouch &&
			true == JGUI.instance.isGameInputAllowed )
        {
			JGUI.instance.isGameInputAllowed = false;
		}
	}
	
    public void TutorialStart()
	{
		// Clearing here means the later restore covers only the objects changed by this call.
		_originalGuiComponentState.Clear();
		_originalNguiButtonState.Clear();
		
		DeactivateNguiComponent();
		DisableTouchNguiButtonComponent();

        // Both branches assign, so this step always replaces a value left by an earlier step.
        if (true == disable3DTouch)
        {
            JGUI.instance.isGameInputAllowed = false;
        }
        else
        {
            JGUI.instance.isGameInputAllowed = true;
        }
		
        // Scroll and zoom are locked unless enabled; for example, enableScroll false gives
        // disableScroll true.
        Main.instance.tutorialController.DisableUITouch(disableUITouch);
		Main.instance.quarterMapSubController.disableScroll = !enableScroll;
		Main.instance.quarterMapSubController.disableZoom = !enableZoom;
	}
	
    void OnDisable()
	{
        // In the editor nothing was changed by TutorialStart, so there is nothing to undo.
        if (Application.isPlaying == false)
        {
            return;
        }

        if (Main.instance == null)
        {
            return;
        }
		
		// Saved GUI states are restored only when a tutorial controller exists, but scroll and
		// zoom are reset in either case.
		if( Main.instance.tutorialController != null )
		{
			RestoreGuiComponentState();
		}
		
		// Tutorial 동안 변경되었던 Scroll, Zoom Lock 속성을 초기화.
		if( true == Main.instance.quarterMapSubController.disableScroll )
		{
			// Sets the flag to false rather than to a saved value, so a lock that existed before
			// the tutorial is cleared as well.
			Main.instance.quarterMapSubController.disableScroll = false;
		}
		
		if( true == Main.instance.quarterMapSubController.disableZoom )
		{
			Main.instance.quarterMapSubController.disableZoom = false;
		}
	}

    void OnClickSkipTutorialButton()
    {
        Main.instance.tutorialController.SkipTutorial();
    }
	
	/// <summary>
	/// Resolves each path relative to the NGUI root with FindChild, first the static list and then
	/// the dynamic one, and skips paths that are not found.
	/// </summary>
	void DeactivateNguiComponent()
	{
        GameObject guiRootGameobject = NguiController.instance.gameObject;
        if (guiRootGameobject == null)
        {
            return;
        }

        foreach (string path in staticGuiToDeactivatePath)
        {
            Transform guiTransform = guiRootGameobject.transform.FindChild(path);
            if (guiTransform == null)
            {
                continue;
            }
                        
            // Checking the key first keeps the true original state when a path appears in both
            // lists, because the second lookup would see the node already inactive.
            if (false == _originalGuiComponentState.ContainsKey(guiTransform.gameObject))
            {
                _originalGuiComponentState.Add(guiTransform.gameObject, guiTransform.gameObject.activeSelf);
                guiTransform.gameObject.SetActive(false);
            }
        }
        
        foreach (string path in dynamicGuiPathToDeactivate)
        {
            Transform guiTransform = guiRootGameobject.transform.FindChild(path);
            if (guiTransform != null)
            {
                if (false == _originalGuiComponentState.ContainsKey(guiTransform.gameObject))
                {
                    _originalGuiComponentState.Add(guiTransform.gameObject, guiTransform.gameObject.activeSelf);
                    guiTransform.gameObject.SetActive(false);
                }
            }
        }
	}

    /// <summary>
    /// Same lookup as DeactivateNguiComponent, but only for nodes carrying a UIImageButton; it
    /// records isEnabled and then sets it to false. Nodes without that component are ignored.
    /// </summary>
    void DisableTouchNguiButtonComponent()
    {
        GameObject guiRootGameobject = NguiController.instance.gameObject;
        if (guiRootGameobject == null)
        {
            return;
        }

        foreach (string path in staticGuiButtonToDisableTouchPath)
        {
            Transform guiTransform = guiRootGameobject.transform.FindChild(path);
            if (guiTransform == null)
            {
                continue;
            }
            
            UIImageButton button = guiTransform.gameObject.GetComponent<UIImageButton>();
            if (button != null)
            {
                if (false == _originalNguiButtonState.ContainsKey(button))
                {
                    _originalNguiButtonState.Add(button, button.isEnabled);
                    button.isEnabled = false;
                }
            }
        }

        foreach (string path in dynamicGuiButtonPathToDisableTouch)
        {
            Transform guiTransform = guiRootGameobject.transform.FindChild(path);
            if (guiTransform != null)
            {
                UIImageButton button = guiTransform.gameObject.GetComponent<UIImageButton>();
                if (button != null)
                {
                    if (false == _originalNguiButtonState.ContainsKey(button))
                    {
                        _originalNguiButtonState.Add(button, button.isEnabled);
                        button.isEnabled = false;
                    }
                }
            }
        }
    }
	
    /// <summary>
    /// Writes back every recorded state. Entries whose object was destroyed compare equal to null
    /// and are skipped. The dictionaries stay filled until the next TutorialStart clears them.
    /// </summary>
    void RestoreGuiComponentState()
    {
        foreach (KeyValuePair<GameObject, bool> pair in _originalGuiComponentState)
        {
            if (pair.Key != null)
            {
                pair.Key.SetActive(pair.Value);
            }
        }
		
		foreach( KeyValuePair<UIImageButton, bool> pair in _originalNguiButtonState )
		{
			if( pair.Key != null )
			{
                pair.Key.isEnabled = pair.Value;
			}
		}
	}
	
	/// <summary>
	/// Down is the default, and up takes priority over left; for example, useUpArrow and
	/// useLeftArrow both true returns UP. The useDownArrow field is not read here.
	/// </summary>
	public TutorialController.ArrowType GetGuideArrowType()
	{
		TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;
        
        if (true == useUpArrow)
        {
            arrowType = TutorialController.ArrowType.UP;
        }
        else if (true == useLeftArrow)
        {
            arrowType = TutorialController.ArrowType.LEFT;
        }
        
		return arrowType;
	}
}
