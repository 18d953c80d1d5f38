/*
 * Reports the condition met once the player's created hero count reaches targetCount. A target of
 * zero or below passes at once.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.Controller;

namespace Player.Guide
{
	public class GuideSummonHero : GuideBase 
	{
		// Field
		public int targetCount;

		// Constructor
		public GuideSummonHero()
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
			if(Main.instance.myPlayerDataManager.playerData.heroData.createdHeroCount >= targetCount)
			{
				return true;
			}

			return false;
		}
	}
}
