/*
 * Tutorial step that guides the player to finish a building of a configured type that is under
 * construction, using the gem button. TutorialStart finds the gem button under the NGUI root,
 * records each object of that type currently being upgraded, restricts the grid to that type and
 * points arrows at those buildings. Update runs a small state machine: wait for that type to be
 * selected for moving, then wait for the gem button to appear and highlight it with its own arrow.
 * If the button disappears, it falls back to the building arrows. The step completes as soon as
 * any recorded object stops upgrading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Player.Bg;
using Player.Bg.Interface;

[ExecuteInEditMode]
public class TutorialActionOnSelectBgUnderConstructionAndFinishBuild : TutorialAction {
    /// <summary>
    /// NONE means TutorialStart did not reach its end, and none of Update's state branches act on
    /// it.
    /// </summary>
    public enum TutorialState {
        NONE,
        WAITING_BG_SELECTION,
        BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION,
        BG_SELECTED_AND_GEM_BUTTON_ACTIVATED,
    }

    public string bgType;
    public string selectGuideArrowTextKey;
    public string completeGuideArrowTextKey;
    [HierarchyWeakRefAttribute]
    public string staticGemButtonPath;

    private GameObject _staticGemButton;
    private TutorialState _tutorialState;
    /// <summary>
    /// Objects of the chosen type that were mid-upgrade at start. Update completes the step when
    /// any of them finishes.
    /// </summary>
    private List<IBgUpgradable> _bgUderConstructionList = new List<IBgUpgradable>();

    private BgType _bgType;
    private GameObject _enabledGuiGo;
    /// <summary>
    /// Every arrow this step creates, so each new arrow set can remove the earlier ones through the
    /// tutorial controller.
    /// </summary>
    private List<GameObject> _guideArrowList = new List<GameObject>();

    /// <summary>
    /// int.MinValue means no layer has been saved yet. TutorialEnd restores the button layer only
    /// after SetPressButton has saved one.
    /// </summary>
    private int _enabledGuiLayerBackup = int.MinValue;
    /// <summary>
    /// Stays int.MinValue unless a camera mask was saved, and TutorialEnd then skips the mask
    /// restore.
    /// </summary>
    private LayerMask _nguiCameraLayerMaskBackup = int.MinValue;

    // IMPLEMENTATION

    public TutorialActionOnSelectBgUnderConstructionAndFinishBuild() {
    }

    // TutorialAction INTERFACE

    /* Virtual method */
    public override void TutorialStart() {
        base.TutorialStart();

        if (string.IsNullOrEmpty(bgType)) {
            // error
            return;
        }

        GameObject go = NguiController.instance.gameObject;
        if (go == null) {
            return;
        }

        if (!string.IsNullOrEmpty(staticGemButtonPath)) {
            Transform staticGemButtonTransform = go.transform.FindChild(staticGemButtonPath);
            if (staticGemButtonTransform != null) {
                _staticGemButton = staticGemButtonTransform.gameObject;
            }
        }
        // Without the gem button the final state cannot be reached, so the start stops before the
        // grid, arrows or state are set.
        if (_staticGemButton == null) {
            return;
        }

        // The name is upper-cased before parsing, and one that matches no BgType member throws.
        _bgType = (BgType)Enum.Parse(typeof(BgType), bgType.ToUpper());

        List<BgObject> bgObjectsByBgType = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgType);
        foreach (BgObject bgObject in bgObjectsByBgType) {
            // Only objects that implement IBgUpgradable and are upgrading right now are tracked.
            // With none, the completion check in Update has nothing to test.
            if (bgObject is IBgUpgradable && (bgObject as IBgUpgradable).isBeingUpgraded) {
                _bgUderConstructionList.Add(bgObject as IBgUpgradable);
            }
        }

        // Tutorial mode plus a clear leaves the grid holding only the areas of this type that the
        // loop below fills in.
        Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(BgData.TileType.TUTORIAL);
        Main.instance.myPlayerDataManager.playerData.bgData.ClearTile();
        foreach (BgObject bg in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgType)) {
            if (bg is BgTileObject) {
                BgTileObject bgTile = bg as BgTileObject;
                IntVector2 coord = bgTile.tileCoord;
                int size = bgTile.tileSize;
                Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(coord.x, coord.y, size, size, bgTile);
            }
            else if (bg is BgExternalObject) {
                bg.compBgObject.GetComponentInChildren<BoxCollider>().enabled = true;
            }
        }

        SetGuideArrowToBuildingByBgType(_bgType);

        // Set last, so Update's state branches stay idle if any earlier check returned.
        _tutorialState = TutorialState.WAITING_BG_SELECTION;
    }

    /* Virtual method */
    public override void TutorialEnd() {
        base.TutorialEnd();

        // Undoes the grid and collider changes from TutorialStart, then puts back the camera mask
        // and button layer if they were saved.
        foreach (BgObject bg in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(this._bgType)) {
            if (bg is BgTileObject) {
                BgTileObject bgTile = bg as BgTileObject;
                IntVector2 coord = bgTile.tileCoord;
                int size = bgTile.tileSize;
                Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(coord.x, coord.y, size, size, null);
            }
            else if (bg is BgExternalObject) {
                bg.compBgObject.GetComponentInChildren<BoxCollider>().enabled = false;
            }
        }
        Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(BgData.TileType.NORMAL);

        if (_nguiCameraLayerMaskBackup != int.MinValue) {
            NguiController.instance.uiCamera.eventReceiverMask = _nguiCameraLayerMaskBackup;
        }

        if (_enabledGuiLayerBackup != int.MinValue) {
            // _enabledGuiGo is set whenever this backup is, because SetPressButton saves a layer
            // only for a non-null object.
            _enabledGuiGo.layer = _enabledGuiLayerBackup;
        }
    }

    private void Update() {
        if (Main.instance.gameMode != Main.GameModeType.BUILD) {
            return;
        }

        // Runs before the state machine on every build-mode frame. Once any tracked object stops
        // upgrading, move-selection mode is quit and the step completes, whatever the current
        // state.
        foreach (IBgUpgradable bgBeingUpgraded in _bgUderConstructionList) {
            if (bgBeingUpgraded.isBeingUpgraded == false) {
                Main.instance.buildController.QuitSelectMoveMode();
                Main.instance.tutorialController.TutorialActionComplete();
                return;
            }
        }

        if (_tutorialState == TutorialState.WAITING_BG_SELECTION) {
            // Reads the build controller's move selection, not its UI selection.
            if (Main.instance.buildController.selectedMoveBgObject != null && Main.instance.buildController.selectedMoveBgObject.bgType == this._bgType) {
                _tutorialState = TutorialState.BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION;
            }
        }
        else if (_tutorialState == TutorialState.BG_SELECTED_AND_WAITING_GEM_BUTTON_ACTIVATION) {
            // The gem button is polled through activeInHierarchy. When it shows, it is moved to
            // the Tutorial layer and given the completion arrow.
            if (_staticGemButton != null && _staticGemButton.activeInHierarchy) {
                _tutorialState = TutorialState.BG_SELECTED_AND_GEM_BUTTON_ACTIVATED;
                this.SetPressButton(_staticGemButton, this.completeGuideArrowTextKey);
            }
        }
        else if (_tutorialState == TutorialState.BG_SELECTED_AND_GEM_BUTTON_ACTIVATED) {
            // If the button is hidden again, the flow goes back to waiting for a selection and the
            // building arrows are rebuilt.
            if (_staticGemButton != null && _staticGemButton.activeInHierarchy == false) {
                _tutorialState = TutorialState.WAITING_BG_SELECTION;
                this.SetGuideArrowToBuildingByBgType(_bgType);
            }
        }
    }

    // IMPLEMENTATION

    private void SetPressButton(GameObject guiButton, string guideArrowTextKey) {
        // Restores the previous button's layer before saving again, so calling this twice with the
        // same button still saves its original layer rather than the Tutorial layer.
        if (_enabledGuiGo != null) {
            _enabledGuiGo.layer = _enabledGuiLayerBackup;
        }

        if (guiButton != null) {
            _enabledGuiGo = guiButton;
        }

        if (_enabledGuiGo != null) {
            // Inactive buttons are switched on before being moved to the Tutorial layer.
            if (!_enabledGuiGo.activeSelf) {
                _enabledGuiGo.SetActive(true);
            }
            _enabledGuiLayerBackup = _enabledGuiGo.layer;
            _enabledGuiGo.layer = LayerMask.NameToLayer("Tutorial");    
        }

        this.SetupGuideArrow(guideArrowTextKey);
    }

    /// <summary>
    /// Saves the current event mask and replaces it with the Tutorial and Super bits, and
    /// TutorialEnd restores the saved mask.
    /// </summary>
    private void SetCameraLayerAndReceiverMask() {
        UICamera uiCamera = NguiController.instance.uiCamera;
        if (uiCamera != null) {
            _nguiCameraLayerMaskBackup = uiCamera.eventReceiverMask;
            
            int combinedMask = GetLayerMaskOfInterest();
            uiCamera.eventReceiverMask = combinedMask;
        }
    }

    private int GetLayerMaskOfInterest() {
        int tutorialLayer = LayerMask.NameToLayer("Tutorial");
        int superLayer = LayerMask.NameToLayer("Super");
        // Shift binds tighter than |, so this is (1 << tutorial) | (1 << super). For example,
        // indices 8 and 9 give 256 | 512 = 768.
        return 1 << tutorialLayer | 1 << superLayer;
    }

    private void SetupGuideArrow(string textKey) {
        // Earlier arrows are removed before the single arrow is added on _enabledGuiGo.
        foreach (GameObject guideArrowGameObject in _guideArrowList) {
            Main.instance.tutorialController.RemoveGuideArrow(guideArrowGameObject);
        }

        TutorialConfiguration tutorialConfig = this.gameObject.GetComponent<TutorialConfiguration>();
        TutorialController.ArrowType guideArrowType = TutorialController.ArrowType.DOWN;
        Vector3 _guideArrowOffset = Vector3.zero;
        if (tutorialConfig != null) {
            guideArrowType = tutorialConfig.GetGuideArrowType();
            _guideArrowOffset = new Vector3(tutorialConfig.guideArrowOffset.x, tutorialConfig.guideArrowOffset.y, 0);
        }

        GameObject addedGuideArrowOnUiGameObject = Main.instance.tutorialController.CreateGuideArrowOnUI(
            _enabledGuiGo,
            LocalizationSystem.LocalizationTable.instance.GetString(textKey),
            guideArrowType, 
            _guideArrowOffset
        );
        if (addedGuideArrowOnUiGameObject != null) {
            _guideArrowList.Add(addedGuideArrowOnUiGameObject);
        }
    }

    private void SetGuideArrowToBuildingByBgType(BgType buildingType) {
        foreach (GameObject guideArrowGameObject in _guideArrowList) {
            Main.instance.tutorialController.RemoveGuideArrow(guideArrowGameObject);
        }
        
        TutorialConfiguration tutorialConfig = this.gameObject.GetComponent<TutorialConfiguration>();
        TutorialController.ArrowType guideArrowType = TutorialController.ArrowType.DOWN;
        Vector3 guideArrowOffset = Vector3.zero;
        if (tutorialConfig != null) {
            // Unlike the arrows elsewhere in this step, the building arrows read only
            // useDownArrow: false gives UP, and anything else, including a missing config, gives
            // DOWN.
            if (tutorialConfig.useDownArrow == false) {
                guideArrowType = TutorialController.ArrowType.UP;
            }
            guideArrowOffset = new Vector3(tutorialConfig.guideArrowOffset.x, tutorialConfig.guideArrowOffset.y, 0);
        }
        
        foreach (BgObject bgObject in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(buildingType)) {
            // Buildings whose scene component or game object is missing get no arrow.
            if (bgObject.compBgObject != null && bgObject.compBgObject.gameObject != null) {
                Vector3 touchActionButtonPos = bgObject.compBgObject.touchActionButtonPos + guideArrowOffset;
                GameObject addedGuideArrowGameObject = Main.instance.tutorialController.CreateGuideArrowAtPosition(
                    touchActionButtonPos,
                    LocalizationSystem.LocalizationTable.instance.GetString(this.selectGuideArrowTextKey),
                    guideArrowType,
                    true
                );
                if (addedGuideArrowGameObject != null) {
                    _guideArrowList.Add(addedGuideArrowGameObject);
                }

            }
        }
    }
}
