/*
 * Casts a skill on the current target. Enter stops the hero, plays the Skill animation and resets
 * the timer. Each Act adds deltaTime, calls DoSkill once elapsed time reaches skillDelay, and
 * fires LOST_TARGET once elapsed time reaches the current animator state length.
 */
using UnityEngine;

namespace Player.Hero.FSM
{
    public class CastSpellTarget : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private float _elapsedTime;

        /// <summary>
        /// Guards DoSkill so it runs once per entry; Enter clears it.
        /// </summary>
        private bool isStart;

        public CastSpellTarget(Player.Component.CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.CAST_SPELL_TARGET;
        }

        public override void Enter()
        {
            isStart = false;

            _compHeroObject.Stop();
            _elapsedTime = 0;
            _compHeroObject.ChangeAnimation("Skill", true);
        }

        public override void Act(params object[] args)
        {
            _elapsedTime += Time.deltaTime;

            if (_elapsedTime >= _compHeroObject.skillDelay && !isStart)
            {
                isStart = true;

                _compHeroObject.DoSkill();
            }

            // This check is made every frame, separately from the skill check above.
            if (_elapsedTime >= _compHeroObject.GetAnimatorStateLength())
            {
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
            }
        }

        public override void Exit()
        {
        }
    }

}
