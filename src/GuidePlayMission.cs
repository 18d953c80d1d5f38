/*
 * Guide step that is satisfied when the player's mission data marks the mission with missionId as
 * complete; an empty missionId never satisfies it.
 */
using UnityEngine;
using Player;

public class GuidePlayMission : GuideBase
{
    public string missionId;

    public override void GuideStart()
    {
        base.GuideStart();
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsGuideConditionSatisfied()
    {
        if (!string.IsNullOrEmpty(missionId))
        {
            MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(missionId);
            if (missionProgressInfo.isComplete)
            {
                return true;
            }
        }

        return false;
    }
}
