/*
 * Holds one guardian skill rule. The skill name, loop flag and cool time come from the rule table,
 * the skill's own table is looked up by that name, and a list of ISkillCondition objects decides
 * when the skill may fire. SkillExecutor drives it. CreateActiveSkill must run before a cast so
 * the hero has a skill object to use. CheckConditions ANDs all conditions. UseSkill and
 * UseSkillImmediately each cast at a point one unit ahead of the hero, count the use and, for
 * non-looping rules, block further use.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System.Collections.Generic;
using System;
using Player.Skill;
using Object = UnityEngine.Object;

namespace Player.Guardian
{
	public class SkillChecker
	{
		private Player.Hero.BaseHeroObject _baseHeroObject;
		private CompSkillObject _activeSkill;
		private SkillCommonTable skillTable;
		private string _skillName;
		private bool _loop;
		private float _coolTime;

		/// <summary>
		/// SkillExecutor reads this to prefer the least-used skill among those that are ready.
		/// </summary>
		public int usedCount = 0;
		private List<ISkillCondition> _conditionList = new List<ISkillCondition>();

		private bool _canUse = true;

		public SkillChecker(Player.Hero.BaseHeroObject baseHeroObject, GuardianSkillRuleTable table)
		{
			_baseHeroObject = baseHeroObject;
			
			_skillName = table.skillName;
			_loop = table.loop;
			_coolTime = table.coolTime;
			_canUse = true;

			// When the name is missing, an error is logged and skillTable stays null.
			if (Player.Skill.SkillTable.instance.skillTableList.ContainsKey(_skillName))
			{
				skillTable = Player.Skill.SkillTable.instance.skillTableList[_skillName];
			}
			else
			{
				Debug.LogError(string.Format("Skill table not fount. skill name: {0}",_skillName));
			}
		}
		public CompSkillObject activeSkill
		{
			get
			{
				return _activeSkill;
			}
		}

		public void CreateActiveSkill()
		{
			_activeSkill = Player.Skill.CompSkillObject.Create(_baseHeroObject, skillTable);
		}
		public void DestroyActiveSkill(bool forceDestruction = true)
		{
			if (_activeSkill != null)
			{
				_activeSkill.Destroy (forceDestruction);
			}
		}

		public void AddCondition(ISkillCondition condition)
		{
			_conditionList.Add (condition);
		}
		/// <summary>
		/// An empty condition list returns true, so a rule with no conditions is ready whenever it
		/// is usable.
		/// </summary>
		public bool CheckConditions()
		{
			for (int i=0; i<_conditionList.Count; i++)
			{
				if (_conditionList[i].CheckCondition() == false)
				{
					return false;
				}
			}
			return true;
		}
		public void UseSkill()
		{
			if (_loop == false)
			{
				_canUse = false;
			}
			// Resets every condition after a cast, restarting timers and clearing event flags
			// before the next check.
			UpdateAllConditions();
			usedCount++;
			_baseHeroObject.compHeroObject.UseActiveSkill(_baseHeroObject.compHeroObject.transform.position + _baseHeroObject.compHeroObject.transform.forward, _activeSkill);
		}
		public void UpdateAllConditions()
		{
			for (int i=0; i<_conditionList.Count; i++)
			{
				_conditionList[i].UpdateCondition();
			}
		}

		public bool IsUsable()
		{
			return _canUse;
		}
		
		public string GetSkillUserName()
		{
			return skillTable.name;
		}

		public float GetCoolTime()
		{
			return _coolTime;
		}

		/// <summary>
		/// Unlike UseSkill, this does not reset conditions. DeathHero calls it from its destruction
		/// callback.
		/// </summary>
		public void UseSkillImmediately()
		{
			if (_loop == false)
			{
				_canUse = false;
			}
			usedCount++;
			_baseHeroObject.compHeroObject.UseActiveSkillImmediately(_baseHeroObject.compHeroObject.transform.position + _baseHeroObject.compHeroObject.transform.forward, _activeSkill);
		}
	}
}
