/*
 * Represents a hero whose level follows its experience and whose defense ranges and defense object
 * come from a guild hero temple while one is assigned. Setting exp looks up the level for the
 * hero's grade; if the level has risen, it re-runs Init with the product table for the new level.
 * Init derives exp from the current level, recalculates stats, then builds the skills.
 * InitSkillTable creates a SkillExecutor with one SkillChecker per active skill, creating its
 * trigger conditions by reflection, and UpdateSkillInfo chooses the current skill tables from the
 * list it filled. UseSkillExecutor refreshes every condition and starts the checking coroutine,
 * except in replay mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Hero;
using Player.Skill;
using Player.Guardian;
using Player;
using DefenseBaseObject = Player.Bg.BgObject;

namespace Player.Hero
{
    public class GuardianHeroObject : BaseHeroObject
    {
        #region Variable
        /// <summary>
        /// Temple this hero is assigned to; while it is non-null it replaces the stored defense
        /// ranges and defense object.
        /// </summary>
        private Bg.BgGuildHeroTemple _currentBgGuardianHeroTemple = null;
        #endregion

        #region Property
        /// <summary>
        /// Experience only ever raises the level here; a value that maps to a lower level is stored
        /// without touching level or tables.
        /// </summary>
        public override int exp
        {
            get
            {
                return _exp;
            }
            set
            {
                // Stored before the lookup so the level is computed from the new value.
                _exp = value;

                int currentLevel = HeroTable.instance.GetHeroLevelFromExp(heroProductTable.grade, _exp);

                // Example: at level 4, if the new exp maps to level 5, the hero is reinitialised
                // from the level-5 product table of the same hero type.
                if (currentLevel > level)
                {
                    HeroProductTable newHeroProductTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroProductTable.heroType, currentLevel);
                    // Init is given the same id, data and owner but no equipment dictionary, and
                    // it resets _exp from the level.
                    Init(id, heroData, newHeroProductTable, null, ownerID);
                    // Restores the exp that was set, since Init replaced it with the value derived
                    // from the new level.
                    _exp = value;
                }
            }
        }

        public string currentBgGuardinHeroTempleIndex { get; set; }

        public string currentGuardianHeroQueueIndex { get; set; }

        public Bg.BgGuildHeroTemple currentBgGuardianHeroTemple
        {
            get
            {
                return _currentBgGuardianHeroTemple;
            }
            set
            {
                _currentBgGuardianHeroTemple = value;
            }
        }

        public string currentBgGuardianHeroTempleId { get; set; }

        /// <summary>
        /// While a temple is assigned, the getter returns the temple's near range and ignores
        /// values written through the setter, which are kept for when there is no temple.
        /// </summary>
        public override int defenseNearRange
        {
            get
            { 
                if (_currentBgGuardianHeroTemple != null)
                    return _currentBgGuardianHeroTemple.bgProductTable.nearRange;
                
                else
                    return _defenseNearRange;
            }
            set
            {
                _defenseNearRange = value;
            }   
        }

        /// <summary>
        /// Same rule as defenseNearRange, using the temple product table's attack range.
        /// </summary>
        public override int defenseAttackRange
        {
            get
            {
                if (_currentBgGuardianHeroTemple != null)
                    return _currentBgGuardianHeroTemple.bgProductTable.attackRange;
                else
                    return _defenseAttackRange;
            }
            set
            {
                _defenseAttackRange = value;
            }   
        }

        /// <summary>
        /// Returns the assigned temple itself as the defense object; the setter only changes the
        /// fallback used when no temple is set.
        /// </summary>
        public override DefenseBaseObject defenseBgObject
        {
            get
            {
                if (_currentBgGuardianHeroTemple != null)
                    return _currentBgGuardianHeroTemple;
                else
                    return _defenseBgObject;
            }
            set
            {
                _defenseBgObject = value;
            }   
        }
        #endregion
        /// <summary>
        /// Material value is the exp scaled by a percentage taken from the target grade and this
        /// hero's grade, using integer division. Example: exp 1500 and ratio 40 give 1500 * 40 /
        /// 100 = 600.
        /// </summary>
        public override int GetHeroEnhanceMaterialValue(int enhanceTargetGrade)
        {
            int heroEnhanceMaterialExp = exp;

            int heroGrade = heroProductTable.grade;
            int levelUpRatio = HeroTable.instance.getHeroLevelUpRatioFromGrade(enhanceTargetGrade, heroGrade);

            return heroEnhanceMaterialExp * levelUpRatio / 100;
        }

        public static BaseHeroObject CreateBaseHeroObject()
        {
            GuardianHeroObject newHero = new GuardianHeroObject();
            return newHero;
        }

        /// <summary>
        /// The order matters: stats are calculated before the skill tables are built.
        /// </summary>
        public override void Init(string heroID, HeroData heroData, HeroProductTable heroProductTable, Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null, string ownerID = "")
        {
            base.Init(heroID, heroData, heroProductTable, slotEquipmentList, ownerID);

            // Clears the temple index on every Init, including the re-init that the exp setter
            // triggers on level-up.
            currentBgGuardinHeroTempleIndex = string.Empty;
            // Sets exp from the level and grade, which replaces any earlier experience value.
            _exp = HeroTable.instance.GetHeroExpFromLevel(heroProductTable.grade, this.level);

            CalculateHpDamageSpeed();
            InitSkillTable();
        }

        public override void CalculateHpDamageSpeed()
        {
            base.CalculateHpDamageSpeed();

            // A positive HP carried over from before replaces the freshly calculated HP. Zero or
            // less keeps the calculated value.
            if (prevHp > 0)
            {
                hp = prevHp;
            }
        }

        public override void InitSkillTable()
        {
            base.InitSkillTable();

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            // With no type info for the hero type, no executor or checker is created, and
            // UpdateSkillInfo is not called from here.
            if (heroTypeInfoTable != null)
            {
                // A new executor each time, so a level-up's Init does not add the checkers again.
                skillExecutor = new SkillExecutor(this);

                // The order of activeSkillList fixes the order of heroActiveSkillTableList, which
                // UpdateSkillInfo reads by position.
                for (int i = 0; i < heroTypeInfoTable.activeSkillList.Count; i++)
                {
                    GuardianSkillRuleTable guardianSkillRuleTable = HeroTable.instance.GetGuardianSkillRuleTable(heroTypeInfoTable.activeSkillList[i]);
                    SkillChecker skillChecker = new SkillChecker(this, guardianSkillRuleTable);

                    for (int j = 0; j < guardianSkillRuleTable.triggerSet.Count; j++)
                    {
                        var cs = guardianSkillRuleTable.triggerSet[j].type;
                        // Each trigger's type name is looked up as a class in the Player.Guardian
                        // namespace.
                        Type type = Type.GetType("Player.Guardian." + cs);
                        ISkillCondition condition = ScriptableObject.CreateInstance(type) as ISkillCondition;
                        // Instances that do not implement ISkillCondition are skipped, so the
                        // checker can end up with fewer conditions than triggers.
                        if (condition != null)
                        {
                            condition.Init(this, guardianSkillRuleTable.triggerSet[j].value, skillChecker);
                            skillChecker.AddCondition(condition);
                        }
                    }

                    // The checker is added even when its skill name is missing from SkillTable.
                    skillExecutor.AddChecker(skillChecker);

                    // Only skills found in SkillTable get a table entry, which can shift the
                    // positions UpdateSkillInfo relies on.
                    if (SkillTable.instance.skillTableList.ContainsKey(guardianSkillRuleTable.skillName))
                    {
                        SkillCommonTable skillCommonTable = SkillTable.instance.skillTableList[guardianSkillRuleTable.skillName];
                        heroActiveSkillTableList.Add(skillCommonTable);
                    }
                }

                UpdateSkillInfo();
            }
        }

        public override void UpdateSkillInfo()
        {
            base.UpdateSkillInfo();

            // The first entry becomes the active skill, and a second entry, if present, becomes
            // the passive skill. With zero entries or more than two, both are left as the base
            // method set them.
            if (heroActiveSkillTableList.Count == 1)
            {
                currentHeroActiveSkillTable = heroActiveSkillTableList[0];
            }
            else if (heroActiveSkillTableList.Count == 2)
            {
                currentHeroActiveSkillTable = heroActiveSkillTableList[0];
                currentHeroPassiveSkillTable = heroActiveSkillTableList[1];
            }

            return;
        }

        public override void ArrangeData(bool isMine)
        {
            base.ArrangeData(isMine);
        }

        public override void UseSkillExecutor()
        {
            // In replay mode the method returns at once, so conditions are neither refreshed nor
            // checked.
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            skillExecutor.UpdateAllSkillsCondition();
            // The coroutine is started only on an active GameObject, because Unity cannot run
            // coroutines on an inactive one.
            if (compHeroObject.gameObject.activeSelf == true)
                compHeroObject.StartCoroutine(compHeroObject.SkillCheckerUpdate());
        }

        public override void CreateActiveSkill()
        {
            //dummy
        }

        public override void CreatePassiveSkill()
        {
            //dummy
        }

        public override void CreateDefenseSkill()
        {
            //dummy
        }

        /// <summary>
        /// skillExecutor stays null when no type info was found, so the call is guarded.
        /// </summary>
        public override void CreateExecutorSkill()
        {
            if (skillExecutor != null)
                skillExecutor.CreateActiveSkills();
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> retValue = base.Serialize();
            
            return retValue;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            base.Deserialize(dic);
        }
    }
}
