/*
 * Tutorial step that completes once any deployed hero of the player comes within a set distance of
 * the enemy town hall. TutorialStart fixes the target position once, and Update checks the heroes
 * against it every frame.
 */
using UnityEngine;
using System.Linq;

using Player.Bg;
using Player.Hero;

public class TutorialActionOnMyHeroWithinDistanceToEnemyTownHall : TutorialAction {
    // PRIVATE

    private int _distance;
    private Vector3 _townhallPos;

    // IMPLEMENTATION

    public TutorialActionOnMyHeroWithinDistanceToEnemyTownHall () {
    }

    /// <summary>
    /// A distance of zero or less is raised to 1, so the threshold is at least one unit.
    /// </summary>
    public void Init(int distance) {
        _distance = distance;
        if (_distance <= 0) {
            _distance = 1;
        }
    }

    // TutorialAction INTERFACE

    /* Virtual method */
    public override void TutorialStart() {
        base.TutorialStart();

        _townhallPos = Vector3.zero;
        PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
        BgObject enemyPlayerDataTownhallBgObject = enemyPlayerData.bgData.cachedBgTownHall;
        // The enemy's cached town hall is used first and the first MISSIONTOWNHALL object is the
        // fallback. When neither exists, the target stays at the origin.
        BgObject bgObjectZero = enemyPlayerData.bgData.GetBgObjectsByBgType(BgType.MISSIONTOWNHALL).ElementAtOrDefault<BgObject>(0);
        if (enemyPlayerDataTownhallBgObject != null) {
            _townhallPos = enemyPlayerDataTownhallBgObject.position;
        }
        else if (bgObjectZero != null) {
            _townhallPos = bgObjectZero.position;
        }
    }

    /* Monobehaviour method */
    private void Update () {
        foreach (HeroObject hObject in Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects) {
            Vector3 heroObjectPos = hObject.position;
            // Example: a hero at (3,0,4) with the hall at the origin is 5 away, which completes
            // the step when _distance is 5 or more. Only the first hero in range matters, because
            // of the break.
            float distance = Vector3.Distance(heroObjectPos, _townhallPos);
            if (distance <= _distance) {
                Main.instance.tutorialController.TutorialActionComplete();
                break;
            }
        }
    }
}
