/*
 * Starts an attack or defense mission as a tutorial step and, after a short delay, reports the
 * step complete to the tutorial controller. When missionTableId is set, the mission comes from
 * looking it up in the mission table; otherwise it is the table given to Init. TutorialStart runs
 * the coroutine, which builds battle parameters from the serialized player data and activates the
 * controller that matches the mission type.
 */
using UnityEngine;
using System.Collections;
using Player.Mission;

public class TutorialActionActivateMission : TutorialAction
{
    MissionInfoTable _missionTable;

    public string missionTableId;

    public void Init(MissionInfoTable missionTable)
    {
        // Only ATTACK and DEFENSE tables are kept; any other type leaves _missionTable as it was.
        if (missionTable.missionType != MissionType.ATTACK &&
            missionTable.missionType != MissionType.DEFENSE)
        {
            return;
        }

        _missionTable = missionTable;
    }

    IEnumerator ActivateMission()
    {
        // Waits one frame before doing anything.
        yield return null;

        if (!string.IsNullOrEmpty(missionTableId))
        {
            _missionTable = MissionTable.instance.GetMissionInfoTable(missionTableId);
            if (_missionTable == null)
            {
                // An id with no matching table ends the coroutine without activating a mission or
                // completing the step.
                yield break;
            }
        }
        else
        {
            yield return null;
        }

        BattleController.BattleParam param = new BattleController.BattleParam();
        param.playerData = Main.instance.myPlayerDataManager.playerData.Serialize();
        param.missionTable = _missionTable;

        // The mission type picks which controller receives the same parameters.
        if (_missionTable.missionType == MissionType.ATTACK)
        {
            Main.instance.attackController.Activate(param);
        }
        else if (_missionTable.missionType == MissionType.DEFENSE)
        {
            Main.instance.defenseMissionController.Activate(param);
        }

        // The step completes 0.51 seconds after activation, not when the battle ends.
        yield return new WaitForSeconds(0.51f);

        Main.instance.tutorialController.TutorialActionComplete();
    }

    public override void TutorialStart()
    {
        base.TutorialStart();
        StartCoroutine( ActivateMission() );
    }
}
