/*
 * Completes a tutorial step once the hero-deployed event has fired a set number of times during an
 * attack game mode. TutorialStart subscribes OnDeployHero and TutorialEnd unsubscribes it, while
 * Init sets the target and resets the progress counter.
 */
using UnityEngine;
using Player.Hero;

public class TutorialActionOnDeployHero : TutorialAction
{
    int _deployCount;
    int _currentDeployCount;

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
        Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler +=
            new HeroData.HeroDeployedHandler(OnDeployHero);
    }

    public override void TutorialEnd()
    {
        base.TutorialEnd();
        Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler -=
            new HeroData.HeroDeployedHandler(OnDeployHero);
    }

    void OnDeployHero()
    {
        // Deployments outside ATTACK and ATTACK_MISSION are not counted.
        if (Main.instance.gameMode == Main.GameModeType.ATTACK || 
            Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            // Prefix increment: with a target of 2, the second counted deployment makes the
            // counter 2 and completes.
            if (++_currentDeployCount >= _deployCount)
            {
                // Unsubscribes before completing so later deployments do not report completion
                // again.
                Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler -=
                    new HeroData.HeroDeployedHandler(OnDeployHero);

                Main.instance.tutorialController.TutorialActionComplete();
            }
        }
    }
}
