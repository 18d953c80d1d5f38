/*
 * Tutorial step that records which hero product id the tutorial's summon should use, then
 * completes at once. The country-specific initial hero table wins, and an empty or absent entry
 * falls back to the inspector's heroProductId. Either value is trimmed before it is stored in
 * heroData.heroIdToSummonDuringTutorial.
 */
using UnityEngine;

using RenriVo.Controller;

using Player.Hero;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnSetHeroToSummon : TutorialAction 
	{
		public string heroProductId;
		
		public override void TutorialStart()
		{
			
			base.TutorialStart();
			
			string tutorialInitialHeroPidWithCountry = GetTutorialInitialHeroPidByCountry(); 
			if (string.IsNullOrEmpty(tutorialInitialHeroPidWithCountry))
			{
			    Main.instance.myPlayerDataManager.playerData.heroData.heroIdToSummonDuringTutorial = heroProductId.Trim();	
			}
			else
			{
				Main.instance.myPlayerDataManager.playerData.heroData.heroIdToSummonDuringTutorial = tutorialInitialHeroPidWithCountry.Trim();
			}
			
			Main.instance.tutorialController.TutorialActionComplete();
		}
		
		private string GetTutorialInitialHeroPidByCountry()
		{
			string heroPid = null;
		
			HeroProductTable table = Main.instance.tutorialController.GetInitialHeroProductTableByCountry();
			if (table != null)
			{
				heroPid = table.id;
			}
			
			return heroPid;
		}
	}
}
