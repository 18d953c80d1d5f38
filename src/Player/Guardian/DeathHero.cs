/*
 * Condition that never passes through CheckCondition. Once the hero's component exists,
 * UpdateCondition hooks OnTargetDestructed to it, and each target destruction fires the parent
 * checker's UseSkillImmediately, bypassing the CheckConditions path.
 */
using UnityEngine;

namespace Player.Guardian
{
	[Beebyte.Obfuscator.SkipRename]
	public class DeathHero : ScriptableObject, ISkillCondition
	{
		private Player.Hero.BaseHeroObject _baseHeroObject;
		private SkillChecker checker;
		private bool useOnce;

		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			_baseHeroObject = baseHeroObject;
		checker = parent;
		}
		
		// 2. heroObject::update -> update condition data
		public void UpdateCondition()
		{
		if(_baseHeroObject.compHeroObject != null && useOnce == false)
		{
				// Plain assignment replaces any handler already set there, and it is redone on
				// every UpdateCondition.
				_baseHeroObject.compHeroObject.onTargetDestructed = OnTargetDestructed;
		}
		}
		
		// 3, heroObject::update -> check condition
		public bool CheckCondition()
		{
		return false;
		}

		public void OnTargetDestructed()
		{
			checker.UseSkillImmediately();
		}
	}
}
