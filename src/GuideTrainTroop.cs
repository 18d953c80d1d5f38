/*
 * Guide step that is satisfied once the player's troopObjectCount reaches targetCount; it also
 * reports IsUseNextGuideForConditionCheck as true.
 */
using UnityEngine;
using Player;

public class GuideTrainTroop : GuideBase
{
    public int targetCount;

    public override void GuideStart()
    {
        base.GuideStart();
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsUseNextGuideForConditionCheck()
    {
        return true;
    }

    public override bool IsGuideConditionSatisfied()
    {
        if (Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount >= targetCount)
        {
            return true;
        }
        return false;
    }
}
