/*
 * Completes as soon as any of the player's deployed heroes is within _distance world units of the
 * enemy town hall. The position is fixed at TutorialStart from the cached town hall, else the
 * first MISSIONTOWNHALL object, else the origin.
 */
using UnityEngine;
using RenriVo.Controller;
using System.Linq;
using Player.Bg;

namespace Player.Tutorial {
public class TutorialActionOnMyHeroWithinDistanceToEnemyTownHall : TutorialAction
{
	private int _distance;

	private Vector3 _townhallPos;
	
	public TutorialActionOnMyHeroWithinDistanceToEnemyTownHall ()
	{
	}

	public void Init(int distance)
	{
		_distance = distance;
		// Example: Init(0) gives a distance of 1.
		if (_distance <= 0)
		{
			_distance = 1;
		}
	} // end Init

	public override void 

	TutorialStart ()
	{
		base.TutorialStart ();

		_townhallPos = Vector3.zero;
		
		PlayerData pd = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
		Player.Bg.BgObject missionTownhall = pd.bgData.cachedBgTownHall;
		Player.Bg.BgObject backupMissionTownhall = pd.bgData.GetBgObjectsByBgType(BgType.MISSIONTOWNHALL).ElementAtOrDefault(0);
		if(missionTownhall != null )
		{
			_townhallPos = missionTownhall.position;
		}
		else if ( backupMissionTownhall != null )
		{
			_townhallPos = backupMissionTownhall.position;
		}
		
	}

	void 
	
	Update ()
	{
		foreach (Player.Hero.HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects)
		{
			Vector3 heroPos = heroObject.position;
			float distance = Vector3.Distance (heroPos, _townhallPos);
			// Example: with distance 1, a hero 0.8 units away completes the action; the loop stops
			// at the first hero in range.
			if (distance <= _distance)
			{
				Main.instance.tutorialController.TutorialActionComplete ();
				break;
			}
		}
	}
}

}
