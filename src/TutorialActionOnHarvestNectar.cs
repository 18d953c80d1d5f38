/*
 * Tutorial step that points guide arrows at the farms and completes once a nectar harvest is
 * reported while the game is in build mode. TutorialStart subscribes OnHarvest to the player's
 * background-data harvest event and then places the arrows. OnHarvest unsubscribes itself and
 * signals the tutorial controller.
 */
using UnityEngine;

using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;

public class TutorialActionOnHarvestNectar : TutorialAction
{
    public string guideArrowTextKey;

    public TutorialActionOnHarvestNectar()
    {
    }

    // IMPLEMENTATION

    // TutorialAction INTERFACE

    /* Virtual method */
    public override void TutorialStart()
    {
        base.TutorialStart();

        // OnHarvest later removes this handler with a new delegate for the same method and target,
        // which C# delegate equality treats as the same subscription.
        Main.instance.myPlayerDataManager.playerData.bgData.harvestNectarHandler += new BgData.HarvestNectarHandler(OnHarvest);

        TutorialConfiguration tutorialConfig = this.gameObject.GetComponent<TutorialConfiguration>();
        // Down arrow and zero offset are the defaults when this object has no
        // TutorialConfiguration. A configured offset keeps only its x and y, and z is forced to 0.
        TutorialController.ArrowType guideArrowType = TutorialController.ArrowType.DOWN;
        Vector3 guideArrowOffset = Vector3.zero;
        if (tutorialConfig != null)
        {
            guideArrowType = tutorialConfig.GetGuideArrowType();
            guideArrowOffset = new Vector3(tutorialConfig.guideArrowOffset.x, tutorialConfig.guideArrowOffset.y, 0);
        }

        foreach (BgObject bgObject in Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.FARM))
        {	
            // Farms without a live scene component get no arrow.
            if (bgObject.compBgObject != null && bgObject.compBgObject.gameObject != null)
            {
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
    public override void TutorialEnd()
    {
        base.TutorialEnd();
    }

    // PRIVATE

    private void OnHarvest()
    {
        // Harvests reported outside build mode are ignored and the subscription stays in place, so
        // a later build-mode harvest can still complete the step.
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
            return;
        }

        Main.instance.myPlayerDataManager.playerData.bgData.harvestNectarHandler -= new BgData.HarvestNectarHandler(OnHarvest);
        Main.instance.tutorialController.TutorialActionComplete();
    }
}
