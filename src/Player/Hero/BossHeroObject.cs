/*
 * Builds the boss hero. Init resets exp, works out stats and then builds the skills, in that
 * order. InitSkillTable turns each rule id in the hero type's active skill list into a
 * SkillChecker, with conditions created from the rule's trigger type names, and registers every
 * checker with a single SkillExecutor; UpdateSkillInfo then makes the first known skill current.
 * In battle, UseSkillExecutor refreshes the conditions and starts the checker coroutine, and
 * CreateExecutorSkill asks the executor to create the active skills.
 */
using System;
using System.Collections.Generic;
using Player.Guardian;
using Player.Skill;
using UnityEngine;

namespace Player.Hero
{
    /// <summary>
    /// Boss hero of the Hades mission. Like the guardian heroes it uses no skill buttons: its
    /// skills come from guardian skill rules, each checked by a SkillChecker whose conditions
    /// (for example BattleTimeLeftHades) decide when the SkillExecutor casts it.
    /// </summary>
    public class BossHeroObject : BaseHeroObject
    {
        public static BaseHeroObject CreateBaseHeroObject()
        {
            return new BossHeroObject();
        }

        public override void Init(string heroID, HeroData heroData, HeroProductTable heroProductTable, Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null, string ownerID = "")
        {
            base.Init(heroID, heroData, heroProductTable, slotEquipmentList, ownerID);

            // The boss starts with the exp the hero table gives for its grade and level, whatever
            // value it had before.
            _exp = HeroTable.instance.GetHeroExpFromLevel(heroProductTable.grade, level);

            CalculateHpDamageSpeed();
            InitSkillTable();
        }

        public override void CalculateHpDamageSpeed()
        {
            base.CalculateHpDamageSpeed();

            // A positive prevHp replaces the fresh hp while maxHp keeps the full value: maxHp 5000
            // with prevHp 1200 gives hp 1200 and HpRate 24. When prevHp is 0, the boss starts at
            // full hp.
            if (prevHp > 0)
            {
                hp = prevHp;
            }
        }

        public override void InitSkillTable()
        {
            base.InitSkillTable();

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            if (heroTypeInfoTable == null)
            {
                return;
            }

            // An existing executor is kept, so the checkers from each call are added to it.
            if (skillExecutor == null)
            {
                skillExecutor = new SkillExecutor(this);
            }

            foreach (string ruleId in heroTypeInfoTable.activeSkillList)
            {
                GuardianSkillRuleTable guardianSkillRuleTable = HeroTable.instance.GetGuardianSkillRuleTable(ruleId);
                SkillChecker skillChecker = new SkillChecker(this, guardianSkillRuleTable);

                foreach (var trigger in guardianSkillRuleTable.triggerSet)
                {
                    // Condition class names come from the table and name types of the
                    // Player.Guardian namespace; an unknown name adds no condition.
                    Type type = Type.GetType("Player.Guardian." + trigger.type);
                    ISkillCondition condition = type != null ? ScriptableObject.CreateInstance(type) as ISkillCondition : null;
                    if (condition != null)
                    {
                        condition.Init(this, trigger.value, skillChecker);
                        skillChecker.AddCondition(condition);
                    }
                }

                skillExecutor.AddChecker(skillChecker);

                // A rule whose skill name has no entry in the skill table still gets its checker,
                // but it adds no skill to the list.
                if (SkillTable.instance.skillTableList.ContainsKey(guardianSkillRuleTable.skillName))
                {
                    heroActiveSkillTableList.Add(SkillTable.instance.skillTableList[guardianSkillRuleTable.skillName]);
                }
            }

            UpdateSkillInfo();
        }

        public override void UpdateSkillInfo()
        {
            base.UpdateSkillInfo();

            // Only the first active skill becomes current. With no rules, or no known skill names,
            // currentHeroActiveSkillTable stays null, as base.InitSkillTable left it.
            if (heroActiveSkillTableList.Count > 0)
            {
                currentHeroActiveSkillTable = heroActiveSkillTableList[0];
            }
        }

        public override void UseSkillExecutor()
        {
            // In REPLAY mode no conditions are refreshed and no checker coroutine starts.
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            skillExecutor.UpdateAllSkillsCondition();
            // Unity can't start a coroutine on an inactive GameObject, so the coroutine starts
            // only while the scene object is active; the conditions above are refreshed either
            // way.
            if (compHeroObject.gameObject.activeSelf)
            {
                compHeroObject.StartCoroutine(compHeroObject.SkillCheckerUpdate());
            }
        }

        public override void CreateExecutorSkill()
        {
            if (skillExecutor != null)
            {
                skillExecutor.CreateActiveSkills();
            }
        }
    }
}
