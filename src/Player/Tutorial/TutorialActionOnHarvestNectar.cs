/*
 * Points a guide arrow at every farm and completes when nectar is harvested in BUILD mode. Arrow
 * direction and x/y offset come from a TutorialConfiguration on this object, or DOWN with zero
 * offset without one. Each arrow sits at the farm's touch-action button position plus that offset.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Bg;

namespace Player.Tutorial {
public class TutorialActionOnHarvestNectar : TutorialAction {

    public string guideArrowTextKey;

    public TutorialActionOnHarvestNectar() {
    } // end TutorialActionOnHarvestNectar

    public override void TutorialStart() {
        base.TutorialStart();
        Main.instance.myPlayerDataManager.playerData.bgData.harvestNectarHandler += OnHarvest;

        TutorialConfiguration config = base.gameObject.GetComponent<TutorialConfiguration>();
        RenriVo.Controller.MainController.TutorialController.ArrowType arrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
        Vector3 yOffsetPosition = Vector3.zero;
        if (config != null) {
            arrowType = config.GetGuideArrowType();
            yOffsetPosition = new Vector3(config.guideArrowOffset.x, config.guideArrowOffset.y, 0f);
        } else {
        }

        foreach (BgObject bgObjectItem in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.FARM)) {
            // Farms without a component or GameObject get no arrow.
            if (bgObjectItem.compBgObject != null && bgObjectItem.compBgObject.gameObject != null) {
                Vector3 bodyCenterPos = bgObjectItem.compBgObject.touchActionButtonPos + yOffsetPosition;
                Main.instance.tutorialController.CreateGuideArrowAtPosition(bodyCenterPos, LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey), arrowType, true);
            } else {
            }
        } // end foreach
    } // end TutorialStart

    public override void TutorialEnd() {
        base.TutorialEnd();
    } // end TutorialEnd

    void OnHarvest() {
        if (Main.instance.gameMode == Main.GameModeType.BUILD) {
            // Only this handler unsubscribes; a harvest outside BUILD mode is ignored and the
            // subscription stays.
            Main.instance.myPlayerDataManager.playerData.bgData.harvestNectarHandler -= OnHarvest;
            Main.instance.tutorialController.TutorialActionComplete();
        }
        else {
        } // end if
    } // end OnHarvest
} // end TutorialActionOnHarvestNectar

}
