/*
 * Skill condition that is met only while a guild attack has started and its remaining time is
 * below a threshold read from the rule's value string. UpdateCondition does nothing, so each check
 * reads the guild attack controller afresh.
 */
using UnityEngine;
using System;

namespace Player.Guardian
{
	[Beebyte.Obfuscator.SkipRename]
	public class BattleTimeLeftGuardian : ScriptableObject, ISkillCondition
	{
		private float value;
		private Player.Hero.BaseHeroObject _heroObject;
		
		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			// Invariant culture parses "12.5" the same way on every device locale.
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
			// Both parts must hold: before the attack starts this returns false whatever the time.
			// With value 30, a remaining time of 29.5 returns true.
			if (RenriVo.Controller.Main.instance.guildAttackController.startAttack && RenriVo.Controller.Main.instance.guildAttackController.currentRemainingTime < value)
			{
				return true;
			}
			return false;
		}
	}
}
