/*
 * Skill condition that is met whenever the Hades mission's remaining time is below a threshold
 * parsed from the rule's value string, with no check that the mission has started. UpdateCondition
 * does nothing.
 */
using UnityEngine;
using System;

namespace Player.Guardian
{
	[Beebyte.Obfuscator.SkipRename]
	public class BattleTimeLeftHades : ScriptableObject, ISkillCondition
	{
		private float value;
		private Player.Hero.BaseHeroObject _heroObject;

		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			this.value = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			_heroObject = baseHeroObject;
		}
		
		// 2. heroObject::update -> update condition data
		public void UpdateCondition()
		{
			
		}
		
		// 3, heroObject::update -> check condition
		public bool CheckCondition()
		{
			// The comparison is strict: with value 60, a remaining time of 59.9 gives true and
			// exactly 60 gives false.
			if (RenriVo.Controller.Main.instance.hadesMissionController.currentRemainingTime < value)
			{
				return true;
			}
			return false;
		}
	}
}
