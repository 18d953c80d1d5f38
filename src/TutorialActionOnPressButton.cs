/*
 * Tutorial step that waits for the player to press one NGUI button a set number of times.
 * TutorialStart finds the button and reroutes its UIButtonMessage or UIButtonRepeatMessage to call
 * OnClick on this object. It narrows the UI camera's event mask to the Tutorial and Super layers,
 * moves the button onto the Tutorial layer, and shows a guide arrow. Each OnClick forwards the
 * press to the button's saved target through Send, and the last required press restores the
 * routing and completes the step. TutorialEnd puts the routing, camera mask, layer and arrow back.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class TutorialActionOnPressButton : TutorialAction {
    [HierarchyWeakRefAttribute]
    public string staticButtonPath;
    public string dynamicButtonPath;
    public int pressCount = 1;
    public string guideArrowTextKey;
    private string _guiPath;
    private int _pressCount;
    private int _currentPressCount;
    private GameObject _guiComponent;
    /// <summary>
    /// Layer the button had before TutorialStart moved it onto the Tutorial layer.
    /// </summary>
    private int _guiComponentLayerBackup = int.MinValue;
    /// <summary>
    /// Stays int.MinValue until TutorialStart finds a UI camera, and TutorialEnd skips restoring
    /// the mask while it does.
    /// </summary>
    private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;
    private GameObject targetBackup;
    private string functionNameBackup;
    private bool includeChildrenBackup = false;
    private GameObject _guideArrow;
    
    // IMPLEMENTATION
    
    public TutorialActionOnPressButton() {
    }
    
    /// <summary>
    /// Resolves the button under the NGUI controller's transform. A non-empty static path takes
    /// priority over the dynamic one, and its "Ngui/" text is removed before the search starts at
    /// that root. If the chosen path is not found, _guiComponent keeps whatever it held before. A
    /// press count of zero or less becomes 1.
    /// </summary>
    public void Init(string staticButtonPath, string dynamicGuiPath, int pressCount) {
        _guiPath = dynamicGuiPath;
        _pressCount = pressCount;
        if (_pressCount <= 0) {
            _pressCount = 1;
        }

        if (!string.IsNullOrEmpty(staticButtonPath)) {
            string normalizedStaticButtonPath = staticButtonPath.Replace("Ngui/", string.Empty);
            Transform staticButtonGameObject = NguiController.instance.transform.FindChild(normalizedStaticButtonPath);
            if (staticButtonGameObject == null) {
                return;
            }
            _guiComponent = staticButtonGameObject.gameObject;
        }
        else if (!string.IsNullOrEmpty(dynamicGuiPath)) {
            Transform dynamicGuiGameObject = NguiController.instance.transform.FindChild(_guiPath);
            if (dynamicGuiGameObject == null) {
                return;
            }
            _guiComponent = dynamicGuiGameObject.gameObject;
        }
    }

    // TutorialAction INTERFACE
    
    /* Virtual method */
    public override void TutorialStart() {
        base.TutorialStart();

        // Reset on each start, so a repeated step needs the full count again.
        _currentPressCount = 0;

        targetBackup = null;
        functionNameBackup = null;
        includeChildrenBackup = false;
        // Set only for the duration of this step; TutorialEnd sets it back to false.
        Main.instance.tutorialController.isShopProductTouchAllowed = true;

        // Runs with the inspector fields here, so the button is looked up when the step starts
        // rather than when the component is created.
        Init(staticButtonPath, dynamicButtonPath, pressCount);

        if (_guiComponent != null) {
            UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
            UIButtonRepeatMessage uiButtonRepeatMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();

            // Only the first message component found is rerouted. Its target, function name and
            // includeChildren flag are saved so that Send can forward presses and TutorialEnd can
            // restore the routing.
            if (uiButtonMessage != null) {
                // backup
                targetBackup = uiButtonMessage.target;
                functionNameBackup = uiButtonMessage.functionName;
                includeChildrenBackup = uiButtonMessage.includeChildren;

                // NGUI now delivers the press to this object's OnClick instead of the original
                // receiver.
                uiButtonMessage.target = this.gameObject;
                uiButtonMessage.functionName = "OnClick";
            }
            else if (uiButtonRepeatMessage != null) {
                // backup
                targetBackup = uiButtonRepeatMessage.target;
                functionNameBackup = uiButtonRepeatMessage.functionName;
                includeChildrenBackup = uiButtonRepeatMessage.includeChildren;
                
                uiButtonRepeatMessage.target = this.gameObject;
                uiButtonRepeatMessage.functionName = "OnClick";
            }
            else {
                // A button with neither message component cannot report presses to this object, so
                // the step completes at once. The camera mask and layer below are still changed.
                Main.instance.tutorialController.TutorialActionComplete();
            }

            // backup
            UICamera uiCamera = NguiController.instance.uiCamera;
            if (uiCamera != null) {
                _nguiCameraLayerMaskBackup = uiCamera.eventReceiverMask;
                int tutorialLayer = LayerMask.NameToLayer("Tutorial");
                int superLayer = LayerMask.NameToLayer("Super");
                // Shift binds tighter than |, so this sets one bit per layer index. For example,
                // indices 8 and 9 give 256 | 512 = 768, and only objects on those two layers then
                // receive UI events.
                int tutorialLayerMask = 1 << tutorialLayer | 1 << superLayer;
                uiCamera.eventReceiverMask = tutorialLayerMask;

                // backup
                _guiComponentLayerBackup = _guiComponent.layer;
                // With the mask narrowed, putting the button on the Tutorial layer keeps it
                // reacting to touches alongside anything on the Super layer.
                _guiComponent.layer = tutorialLayer;
            }
        }

        TutorialConfiguration tutorialConfig = this.gameObject.GetComponent<TutorialConfiguration>();
        TutorialController.ArrowType guideArrowType = TutorialController.ArrowType.DOWN;
        Vector3 guideArrowOffset = Vector3.zero;
        if (tutorialConfig != null) {
            guideArrowType = tutorialConfig.GetGuideArrowType();
            guideArrowOffset = new Vector3(tutorialConfig.guideArrowOffset.x, tutorialConfig.guideArrowOffset.y, 0);
        }

        // The returned arrow is kept so TutorialEnd can remove it, and it is switched on if it was
        // created inactive.
        _guideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI(
            _guiComponent,
            LocalizationSystem.LocalizationTable.instance.GetString(this.guideArrowTextKey),
            guideArrowType,
            guideArrowOffset
        );

        if (_guideArrow != null) {
            if (!_guideArrow.activeSelf) {
                _guideArrow.SetActive(true);
            }
        }
    }

    /* Virtual method */
    public override void TutorialEnd() {
        base.TutorialEnd();

        // Undoes TutorialStart in turn: message routing, then camera mask, then the button's
        // layer, then the arrow. includeChildren was never changed, so only the target and
        // function name are written back.
        Main.instance.tutorialController.isShopProductTouchAllowed = false;
        if (_guiComponent != null) {
            UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
            UIButtonRepeatMessage uiButtonRepeatMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
            if (uiButtonMessage != null) {
                uiButtonMessage.target = targetBackup;
                uiButtonMessage.functionName = functionNameBackup;
            }
            else if (uiButtonRepeatMessage != null) {
                uiButtonRepeatMessage.target = targetBackup;
                uiButtonRepeatMessage.functionName = functionNameBackup;
            }
        }

        // restore
        if (_nguiCameraLayerMaskBackup != int.MinValue) {
            NguiController.instance.uiCamera.eventReceiverMask = _nguiCameraLayerMaskBackup;
        }

        // restore 
        if (_guiComponent != null) {
            _guiComponent.layer = _guiComponentLayerBackup;
        }

        if (_guideArrow != null) {
            Main.instance.tutorialController.RemoveGuideArrow(_guideArrow);
        }
    }

    // IMPLEMENTATION

    private void OnClick() {
        // Example: with _pressCount 3, the first two presses are only forwarded. The third
        // restores the routing, forwards the press and completes the step.
        _currentPressCount += 1;

        if (_currentPressCount >= _pressCount) {
            // Routing is restored before forwarding and completing, so later clicks go straight to
            // the original target.
            UIButtonMessage uiButtonMessage = _guiComponent.GetComponent<UIButtonMessage>();
            UIButtonRepeatMessage uiButtonRepeatMessage = _guiComponent.GetComponent<UIButtonRepeatMessage>();
            if (uiButtonMessage != null) {
                uiButtonMessage.target = targetBackup;
                uiButtonMessage.functionName = functionNameBackup;
            }
            else if (uiButtonRepeatMessage != null) {
                uiButtonRepeatMessage.target = targetBackup;
                uiButtonRepeatMessage.functionName = functionNameBackup;
            }
            
            Send();
            
            Main.instance.tutorialController.TutorialActionComplete();    
        }
        else {
            Send();
            
        }
    }

    /// <summary>
    /// Replays the press on the saved target with the saved function name, passing this object as
    /// the argument. Nothing is sent if either value was not saved. DontRequireReceiver stops a
    /// missing method from raising an error.
    /// </summary>
    private void Send() {
        if (string.IsNullOrEmpty(functionNameBackup)) {
            return;
        }
        
        if (targetBackup == null) {
            return;
        }

        // Mirrors includeChildren by sending to the target's own transform and to the child
        // transforms that GetComponentsInChildren returns.
        if (includeChildrenBackup) {
            Transform[] transforms = targetBackup.GetComponentsInChildren<Transform>();
            for (int i = 0, count = transforms.Length; i < count; i++) {
                Transform eachChildTransform = transforms[i];
                eachChildTransform.gameObject.SendMessage(functionNameBackup, this.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else {
            targetBackup.SendMessage(functionNameBackup, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
}
