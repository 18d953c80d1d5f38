/*
 * Runs a hero's berserker buff as a timed coroutine. UseSkill starts ProcessSkill, which saves the
 * hero's move speed, animator speed and attack interval, then raises them using the rates in
 * SkillBerserkerTable. The effect stays on the hero until lifeTime runs out or the hero dies,
 * after which the saved values are restored and this object is deactivated. Init must run first so
 * that the table and player data are cached.
 */
using UnityEngine;
using System.Collections;

using Player.Common.Interface;
using Player.Component;
using System.Collections.Generic;
using Player.Hero;
using Player.Hero.FSM;

namespace Player.Skill
{
    public class CompSkillBerserker : CompSkillObject
    {
        #region Fields

        private PlayerData _myPlayerData;
        private float _startTime;
        private SkillBerserkerTable _skillTable; 

        #endregion

        #region Properties

        public float lifeTime { get; private set; }

        #endregion

        #region Constructors
        public override void Init(Player.Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            _skillTable = skillTable as SkillBerserkerTable;
            _myPlayerData = baseHeroObject.heroData.playerData;
        }
        #endregion

        #region Monobehaviour Methods

        public override void Arrange()
        {
            base.Arrange();
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }

        /// <summary>
        /// Awake, Start and Update are overridden with empty bodies, so the base versions do not
        /// run for this skill.
        /// </summary>
        protected override void Awake()
        {
        }

        protected override void Start()
        {

        }
        #endregion

        public void OnDestroy()
        {

        }

        protected override void Update()
        {
        }

        #region Skill

        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);
            StartCoroutine(ProcessSkill());
        }

        private IEnumerator ProcessSkill()
        {
            var speed = baseHeroObject.compHeroObject.GetSpeed();
            var animatorSpeed = baseHeroObject.compHeroObject.animator.speed;
            // These values are captured before the boost so they can be restored afterwards. Any
            // change made to them by other code during the skill is overwritten on restore.
            var interval = (baseHeroObject.compHeroObject.fsm.GetState(HeroStateType.ATTACK_TARGET) as AttackTarget).attackInterval;

            lifeTime = _skillTable.lifeTime;
            // Rates are fractions of the current value; for example, speed 4 with a
            // speedIncreaseRate of 0.5 gives 6.
            baseHeroObject.compHeroObject.SetSpeed(speed + (speed * _skillTable.speedIncreaseRate));
            baseHeroObject.compHeroObject.animator.speed = animatorSpeed + (animatorSpeed * _skillTable.attackIntervalDecreaseRate);
            (baseHeroObject.compHeroObject.fsm.GetState(HeroStateType.ATTACK_TARGET) as AttackTarget).attackInterval = 1;
            while (lifeTime > 0)
            {

                yield return null;
                // Each frame, lifeTime counts down by the frame time and this object follows the
                // hero's position. The loop ends early when the hero is no longer alive.
                lifeTime -= Time.deltaTime;
                transform.position = baseHeroObject.position;
                if (!baseHeroObject.isAlive)
                {
                    break;
                }
            }
            // Restoring is skipped if the hero or its component is gone, but the object is still
            // deactivated.
            if (baseHeroObject != null && baseHeroObject.compHeroObject != null)
            {
                (baseHeroObject.compHeroObject.fsm.GetState(HeroStateType.ATTACK_TARGET) as AttackTarget).attackInterval = interval;
                baseHeroObject.compHeroObject.SetSpeed(speed);
                baseHeroObject.compHeroObject.animator.speed = animatorSpeed;
            }
            gameObject.SetActive(false);
        }
        #endregion
    }
}
