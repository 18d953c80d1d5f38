/*
 * Runs a boss hero's skill rules as a two-state machine. A CheckSkills call in Waiting picks one
 * usable SkillChecker whose conditions all pass, casts it and switches to Executing. Later calls
 * return to Waiting once that skill's cool time has passed since the pick.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System.Collections.Generic;

namespace Player.Guardian
{
	public class SkillExecutor
	{
		SkillExecutorState _currentState = SkillExecutorState.Waiting;

		Player.Hero.BaseHeroObject _bossHeroObject;
		private float skillActiveTime;
		private float skillcoolTime;

		private List<SkillChecker> _skillCheckerList = new List<SkillChecker>();

		public SkillExecutor(Player.Hero.BaseHeroObject baseHeroObject)
		{
			_bossHeroObject = baseHeroObject;
		}

		public void CreateActiveSkills()
		{
			for(int i=0; i<_skillCheckerList.Count; i++)
			{
				_skillCheckerList[i].CreateActiveSkill();
			}
		}

		public void DestroyActiveSkills()
		{
			for (int i=0; i<_skillCheckerList.Count; i++)
			{
				_skillCheckerList[i].DestroyActiveSkill();
			}
		}

		public void AddChecker(SkillChecker skillChecker)
		{
			_skillCheckerList.Add(skillChecker);
		}

		/// <summary>
		/// Returns null only for an empty list; any other index is used as given.
		/// </summary>
		public SkillChecker GetChecker(int index)
		{
			if(_skillCheckerList.Count >0)
			{
				return _skillCheckerList[index];
			}
			return null;
		}

		/// <summary>
		/// No match returns 0, the same result as a match on the first checker.
		/// </summary>
		public int GetSkillIndex(string skillName)
		{
			for(int i=0; i<_skillCheckerList.Count; i++)
			{
				if(skillName == _skillCheckerList[i].GetSkillUserName())
				{
					return i;
				}
			}
			return 0;
		}

		public void RemoveSkillChecker(SkillChecker skillChecker)
		{
			_skillCheckerList.Remove (skillChecker);
		}

		public void UpdateAllSkillsCondition()
		{
			for (int i=0; i<_skillCheckerList.Count; i++)
			{
				_skillCheckerList[i].UpdateAllConditions();
			}
		}

		public SkillExecutorState CheckSkills()
		{
			if(_currentState == SkillExecutorState.Waiting)
			{
				SkillChecker skillchecker = null;
				// Among passing checkers, the one with the lowest usedCount wins and ties keep the
				// earlier one. For example, A used twice and B used once gives B.
				for (int i=0; i<_skillCheckerList.Count; i++)
				{
					if (_skillCheckerList[i].IsUsable() == false)
					{
						continue;
					}
					if (_skillCheckerList[i].CheckConditions())
					{
						if(skillchecker == null)
						{
							skillchecker = _skillCheckerList[i];
						}
						else if(_skillCheckerList[i].usedCount < skillchecker.usedCount)
						{
							skillchecker = _skillCheckerList[i];
						}
						_currentState = SkillExecutorState.Executing;
						skillActiveTime = Time.time;
					}
				}
				if (skillchecker != null)
				{
					skillchecker.UseSkill();
					skillcoolTime = skillchecker.GetCoolTime();
				}
			}
			else
			{
				// A pick at Time.time 10 with cool time 5 returns to Waiting after 15.
				if(Time.time - skillActiveTime > skillcoolTime)
				{
					_currentState = SkillExecutorState.Waiting;
				}
			}
			return _currentState;
		}
	}
}
