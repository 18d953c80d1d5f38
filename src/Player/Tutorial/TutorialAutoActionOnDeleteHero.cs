/*
 * Tutorial step that deletes every hero of one type from the player's hero data, then completes.
 * The type comes from the country-specific power hero product table when it supplies one, and
 * otherwise from the inspector field.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;

using Player;
using Player.Hero;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnDeleteHero : TutorialAction 
	{
		public string heroType;
	
		public override void TutorialStart()
		{
			base.TutorialStart();

			string heroTypeByCountry = GetPowerHeroTypeByCountry();
			if (!string.IsNullOrEmpty(heroTypeByCountry))
			{
				// The country value overwrites the serialized field on this component, so later
				// reads of heroType see it.
				heroType = heroTypeByCountry.Trim();
			}
			
			// ToList collects the matches before any deletion, so the loop walks a fixed list
			// while DestroyHeroObject removes heroes.
			List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectsByHeroType(heroType.Trim()).ToList();

			for (int i = 0; i < heroObjectList.Count; i++)
			{
				HeroObject hero = heroObjectList[i];
				Main.instance.myPlayerDataManager.playerData.heroData.DestroyHeroObject(hero.id);
			}
			
			Main.instance.tutorialController.TutorialActionComplete();		
		}
		
		/// <summary>
		/// Returns null when the controller has no table for the country, which keeps the inspector
		/// value.
		/// </summary>
		private string GetPowerHeroTypeByCountry()
		{
			string heroType = null;
		
			HeroProductTable table = Main.instance.tutorialController.GetPowerHeroProductTableByCountry();
			if (table != null)
			{
				heroType = table.heroType;
			}
			
			return heroType;
		}
	}	
}
