/*
 * Records which temple each hero occupied when the guide started. The condition is met once a hero
 * in a temple is missing from that record or now sits in a different temple. GuideStart fills the
 * record, and each check prunes it, so no check can pass before GuideStart has run.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Controller;
using Player.Hero;

namespace Player.Guide
{
	public class GuidePlaceHero : GuideBase 
	{
		// Field
		private bool _isHeroPlacedTempleListReady;
		/// <summary>
		/// Maps each hero id to the temple id it held at start. Add throws if the temple list holds
		/// the same id twice.
		/// </summary>
		private Dictionary<string, string> _heroPlacedInTempleList = new Dictionary<string, string>();

		// Constructor
		public GuidePlaceHero()
		{
			
		}

		// Public methods
		public override void GuideStart()
		{
			base.GuideStart();

			_heroPlacedInTempleList.Clear();
			List<HeroObject> heroObjList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
			foreach(HeroObject heroObj in heroObjList)
			{
				_heroPlacedInTempleList.Add(heroObj.id, heroObj.currentBgHeroTempleId);
			}
			_isHeroPlacedTempleListReady = true;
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
			if(_isHeroPlacedTempleListReady == false) return false;

			List<HeroObject> heroObjList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
			List<string> removeObjIdList = new List<string>();
			foreach(KeyValuePair<string, string> pair in _heroPlacedInTempleList)
			{
				string id = pair.Key;
				
				bool doesExist = false;
				foreach(HeroObject heroObj in heroObjList)
				{
					if(id.Equals(heroObj.id))
					{
						doesExist = true;
						break;
					}
				}

				if(doesExist == false)
				{
					removeObjIdList.Add(id);
				}
			}

			// Ids are collected first and removed after the loop, because removing from a
			// dictionary while enumerating it throws.
			foreach(string str in removeObjIdList)
			{
				_heroPlacedInTempleList.Remove(str);
			}

			// Example: with record {A: T1}, A moving to T2 or a new hero B entering a temple
			// returns true. A hero that only left was pruned above, so it counts as new if it
			// returns.
			foreach(HeroObject heroObj in heroObjList)
			{
				if(_heroPlacedInTempleList.ContainsKey(heroObj.id) == false)
				{
					return true;
				}
				else
				{
					if(_heroPlacedInTempleList[heroObj.id].Equals(heroObj.currentBgHeroTempleId) == false)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
