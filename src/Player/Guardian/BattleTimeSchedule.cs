/*
 * Timer condition that becomes true once more than value seconds have passed since its last reset.
 * Init and every UpdateCondition reset it, and SkillChecker.UseSkill triggers UpdateAllConditions,
 * so each use restarts the wait.
 */
using UnityEngine;
using System;

namespace Player.Guardian
{
	[Beebyte.Obfuscator.SkipRename]
	public class BattleTimeSchedule : ScriptableObject, ISkillCondition
	{
		private float value;
		private Player.Hero.BaseHeroObject _heroObject;
		
		private float cachedTick = 0f;

		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			this.value = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			_heroObject = baseHeroObject;
			cachedTick = Time.time;
		}
		
		// 2. heroObject::update -> update condition data
		public void UpdateCondition()
		{
			cachedTick = Time.time;
		}
		
		// 3, heroObject::update -> check condition
		public bool CheckCondition()
		{
			// With value 10 and a reset at Time.time 5, this is true from just past 15.
			if (Time.time - cachedTick > value)
			{
				return true;
			}
			return false;
		}
	}
}
