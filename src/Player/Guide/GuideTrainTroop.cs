/*
 * Reports the condition met once the player's troop object count reaches targetCount, so a target
 * of zero or below passes at once. It also answers true to IsUseNextGuideForConditionCheck.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.Controller;

namespace Player.Guide
{
	public class GuideTrainTroop : GuideBase 
	{
		// Field
		public int targetCount;

		// Constructor
		public GuideTrainTroop()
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

		public override bool IsUseNextGuideForConditionCheck()
		{
			return true;
		}

		public override bool IsGuideConditionSatisfied()
		{
			if(Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount >= targetCount)
			{
				return true;
			}

			return false;
		}
	}
}
