/*
 * Tutorial step that puts the first hero of a chosen type into the first hero temple the player
 * owns, then completes. The hero type comes from the country-specific initial hero product table
 * when that table has one, and otherwise from the inspector. If no such hero or no temple exists,
 * the step completes without placing anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;

using Player;
using Player.Bg;
using Player.Hero;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnPlaceHero : TutorialAction 
	{
		public string heroType; // 영웅 종류
	
		public override void TutorialStart()
		{
			base.TutorialStart();
			
			string tutorialInitialHeroTypeWithCountry = GetTutorialInitialHeroTypeByCountry();
			if (!string.IsNullOrEmpty(tutorialInitialHeroTypeWithCountry))
			{
				// Stored untrimmed; the Trim below applies to both sources.
				heroType = tutorialInitialHeroTypeWithCountry;
			}
			
			List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectsByHeroType(heroType.Trim()).ToList();
			// Both early exits still report completion, so a missing hero or temple never blocks
			// the tutorial.
			if (heroObjectList.Count <= 0)
			{	
				Main.instance.tutorialController.TutorialActionComplete();
				return;
			}
			
			List<BgObject> heroTempleObjectList = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HEROTEMPLE);
			if (heroTempleObjectList.Count == 0)
			{
				Main.instance.tutorialController.TutorialActionComplete();
				return;
			}
			
			// Only the first temple in the bg data is used; with two temples, the second is never
			// filled here.
			BgHeroTemple heroTemple = heroTempleObjectList[0] as BgHeroTemple;
			
			Main.instance.buildController.SetHeroTemple(heroObjectList[0], heroTemple);
			Main.instance.tutorialController.TutorialActionComplete();
			
		}
		
		/// <summary>
		/// Returns null when the controller has no country table, leaving the inspector value in
		/// place.
		/// </summary>
		private string GetTutorialInitialHeroTypeByCountry()
		{
			string heroType = null;
		
			HeroProductTable table = Main.instance.tutorialController.GetInitialHeroProductTableByCountry();
			if (table != null)
			{
				heroType = table.heroType;
			}
			
			return heroType;
		}
	}	
}
