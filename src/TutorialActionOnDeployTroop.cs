/*
 * Counts troop deployments during attack modes and completes the tutorial step when the
 * inspector-set count is reached. TutorialStart calls Init with count and installs OnDeployTroop
 * as the troop data's deploy delegate, and TutorialEnd sets that delegate to null.
 */
using UnityEngine;
using Player.Troop;

public class TutorialActionOnDeployTroop : TutorialAction
{
    public int                  count;

    int                         _deployCount;
    int                         _currentDeployCount;

    public void Init(int deployCount)
    {
        if (deployCount <= 0)
        {
            _deployCount = 1;
        }

        _currentDeployCount = 0;
        _deployCount = deployCount;
    }

    public override void TutorialStart()
    {
        base.TutorialStart();
        Init(count);
        // Assignment rather than +=, so any handler already held by this delegate is replaced
        // while the step runs.
        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = 
            new TroopData.TroopDeployedDelegate(OnDeployTroop);
    }

    public override void TutorialEnd()
    {
        base.TutorialEnd ();
        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = null;
    }

    void OnDeployTroop()
    {
        // Deployments outside ATTACK and ATTACK_MISSION leave the counter unchanged.
        if (Main.instance.gameMode == Main.GameModeType.ATTACK || 
            Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            // Prefix increment: with count 3, the third counted deployment makes the counter 3 and
            // completes.
            if (++_currentDeployCount >= _deployCount)
            {
                Main.instance.tutorialController.TutorialActionComplete();
            }
        }
    }
}
