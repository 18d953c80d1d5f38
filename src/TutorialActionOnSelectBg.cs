/*
 * Tutorial step that waits for the player to select a building of a configured type in build mode.
 * TutorialStart parses the type name, switches the background grid into tutorial mode holding only
 * that type's tile areas, and enables colliders on external objects of that type. It then places
 * guide arrows over those objects. Update polls the build controller's UI selection, and
 * TutorialEnd empties those areas and returns the grid to normal mode.
 */
using UnityEngine;
using System;

using Player.Bg;
using Player.Bg.Interface;

public class TutorialActionOnSelectBg : TutorialAction {
    public string bgType;
    public string guideArrowTextKey;

    // PRIVATE

    private BgType _bgTypeToSelect;

    // IMPLEMENTATION

    public TutorialActionOnSelectBg() {
    }

    public void Init(BgType bgTypeToSelect) {
        _bgTypeToSelect = bgTypeToSelect;
    }


    // TutorialAction INTERFACE

    /* Virtual method */
    public override void TutorialStart() {
        base.TutorialStart();
        // An empty type name ends the start here, leaving the grid, colliders and arrows
        // untouched.
        if (string.IsNullOrEmpty(bgType)) {
            // error
            return;
        }

        // The name is upper-cased before parsing, so "farm" matches FARM. Enum.Parse throws for a
        // name with no matching BgType member.
        Init((BgType)Enum.Parse(typeof(BgType), bgType.ToUpper()));

        Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(BgData.TileType.TUTORIAL);
        // The grid is cleared after the mode switch and before the loop below fills in only the
        // chosen type's areas.
        Main.instance.myPlayerDataManager.playerData.bgData.ClearTile();
        foreach (BgObject bg in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect)) {
            if (bg is BgTileObject) {
                BgTileObject bgTile = bg as BgTileObject;
                IntVector2 coord = bgTile.tileCoord;
                int size = bgTile.tileSize;
                // tileSize is passed as both width and height, so each tile object claims a square
                // area registered to itself.
                Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(coord.x, coord.y, size, size, bgTile);
            }
            else if (bg is BgExternalObject) {
                // External objects have no tile area, so the first BoxCollider under them is
                // enabled instead to make them selectable.
                bg.compBgObject.GetComponentInChildren<BoxCollider>().enabled = true;
            }
        }

        TutorialConfiguration tutorialConfig = this.gameObject.GetComponent<TutorialConfiguration>();
        TutorialController.ArrowType guideArrowType = TutorialController.ArrowType.DOWN;
        Vector3 guideArrowOffset = Vector3.zero;
        if (tutorialConfig != null) {
            guideArrowType = tutorialConfig.GetGuideArrowType();
            guideArrowOffset = new Vector3(tutorialConfig.guideArrowOffset.x, tutorialConfig.guideArrowOffset.y, 0);
        }

        foreach (BgObject bgObject in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect)) {
            if (bgObject.compBgObject != null && bgObject.compBgObject.gameObject != null) {
                Vector3 touchActionButtonPos = bgObject.compBgObject.touchActionButtonPos + guideArrowOffset;
                Main.instance.tutorialController.CreateGuideArrowAtPosition(
                    touchActionButtonPos,
                    LocalizationSystem.LocalizationTable.instance.GetString(this.guideArrowTextKey),
                    guideArrowType,
                    true
                );
            }
        }
    }

    /* Virtual method */
    public override void TutorialEnd() {
        base.TutorialEnd();

        foreach (BgObject bg in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgTypeToSelect)) {
            if (bg is BgTileObject) {
                BgTileObject bgTile = bg as BgTileObject;
                IntVector2 coord = bgTile.tileCoord;
                int size = bgTile.tileSize;
                // Passing null empties each area that TutorialStart filled, before the grid goes
                // back to normal mode.
                Main.instance.myPlayerDataManager.playerData.bgData.SetAreaTile(coord.x, coord.y, size, size, null);
            }
            else if (bg is BgExternalObject) {
                bg.compBgObject.GetComponentInChildren<BoxCollider>().enabled = false;
            }
        }
        Main.instance.myPlayerDataManager.playerData.bgData.SetTileType(BgData.TileType.NORMAL);
    }

    private void Update() {
        if (Main.instance.gameMode != Main.GameModeType.BUILD) {
            return;
        }

        // Completes on any build-mode frame where the selected UI object has the chosen type.
        // Outside build mode, nothing is checked.
        if (Main.instance.buildController.selectedUIbgObject != null && Main.instance.buildController.selectedUIbgObject.bgType == this._bgTypeToSelect) {
            Main.instance.tutorialController.TutorialActionComplete();
        }
    }
}
