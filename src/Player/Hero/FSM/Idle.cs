/*
 * Plays the Idle animation on entry and does nothing per frame. The first Exit of this state
 * object runs the hero's skill executor if one is set; useOnce is never cleared, so later exits
 * skip it.
 */
using UnityEngine;

using Player.Component;

namespace Player.Hero.FSM
{
    public class Idle : BaseHeroFSM
    {
        private bool useOnce;

        public Idle(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.IDLE;
        }

        public override void Enter()
        {
            // Only Enter checks _compHeroObject for null; Exit dereferences it directly.
            if (_compHeroObject != null)
            {
                _compHeroObject.ChangeAnimation("Idle", false);
            }
        }

        public override void Act(params object[] args)
        {
        }

        public override void Exit()
        {
            if (!useOnce)
            {
                useOnce = true;
                // 스킬 콜백_
                if (_compHeroObject.baseHeroObject.skillExecutor != null)
                {
                    _compHeroObject.baseHeroObject.UseSkillExecutor();
                }
            }
        }
    }
}
