/*
 * Reports the condition met once the mission named by missionId is complete while the game is in
 * BUILD mode. A null or empty missionId never satisfies it, and start and end only defer to
 * GuideBase.
 */
using UnityEngine;
using RenriVo.Controller;

namespace Player.Guide
{
	public class GuidePlayMission : GuideBase 
	{
		// Field
		public string missionId;

		// Constructor
		public GuidePlayMission()
		{
			
		}

		// Public methods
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
			if(string.IsNullOrEmpty(missionId) == false)
			{
				MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(missionId);
			
				if(missionProgressInfo.isComplete == true && Main.instance.gameMode == Main.GameModeType.BUILD)
				{
					return true;
				}
			}

			return false;
		}
	}
}
