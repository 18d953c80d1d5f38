/*
 * Condition that is met after an enemy hero uses a skill. In HADES_MISSION mode, UpdateCondition
 * points every enemy attack hero's skill-used handler at EnemyUsedSkillEvent and then clears the
 * flag. The event sets the flag, and CheckCondition reports it until the next UpdateCondition.
 * SkillChecker.UseSkill calls UpdateAllConditions, so the flag is cleared after each use.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.Controller;
using System.Collections.Generic;

namespace Player.Guardian
{
	[Beebyte.Obfuscator.SkipRename]
	public class EnemySkillCondition : ScriptableObject, ISkillCondition
	{
		private Player.Hero.BaseHeroObject _baseHeroObject;
		private bool EnemyUseSkill;
		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			_baseHeroObject = baseHeroObject;
			EnemyUseSkill = false;
		}
		
		// 2. heroObject::update -> update condition data
		public void UpdateCondition()
		{
			if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
			{
				List<HeroObject> attackHero = _baseHeroObject.playerData.enemyPlayerData.heroData.attackHeroList;
				for (int i = 0; i < attackHero.Count; ++i)
				{
					// Assignment replaces the enemy hero's existing handler instead of adding to
					// it.
					attackHero[i].compHeroObject.onSkillUsedEventHandler = EnemyUsedSkillEvent;
				}
			}
			EnemyUseSkill = false;
		}
		
		// 3, heroObject::update -> check condition
		public bool CheckCondition()
		{
			return EnemyUseSkill;
		}

		private void EnemyUsedSkillEvent()
		{
			EnemyUseSkill = true;
		}
	}
}
