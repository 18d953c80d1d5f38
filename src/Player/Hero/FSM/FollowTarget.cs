/*
 * Moves the hero along its path with the Walk animation and watches for arrival. At the
 * destination with a living target, it fires REACHED_TARGET, unless the target is moveable and out
 * of attack range, which gives LOST_TARGET. While still moving, a moveable target that comes into
 * range gives REACHED_TARGET early. A dead target gives LOST_TARGET, and so does arriving with no
 * target. Exit stops the hero and sets _foundTarget, which keeps Act idle until Enter clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;

using Player.Component;
using Player.Common.Interface;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;
using Player.Component.Interface;

namespace Player.Hero.FSM
{
    public class FollowTarget : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private const float DELAY_TIME = 0.2f;
        private bool _foundTarget;

        public FollowTarget(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.FOLLOW_TARGET;
        }

        public override void Enter()
        {
            _compHeroObject.Move();
            _compHeroObject.ChangeAnimation("Walk", false);

            _foundTarget = false;
        }

        public override void Act(params object[] args)
        {
            // Set by Exit and FoundTarget; while it is set, Act makes no further transitions.
            if (_foundTarget)
            {
                return;
            }

            if (_compHeroObject.targetObject != null)
            {
                if (_compHeroObject.targetObject.isAlive)
                {
                    if (_compHeroObject.IsReachedDestination())
                    {
                        // A fixed target counts as reached just by arriving, with no range check.
                        if (_compHeroObject.IsMoveableTarget)
                        {
                            if (!_compHeroObject.canAttackTartget)
                            {
                                _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                                return;
                            }
                        }

                        _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                    }
                    else
                    {
                        if (_compHeroObject.IsMoveableTarget)
                        {
                            if (_compHeroObject.canAttackTartget)
                            {
                                _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                                return;
                            }
                        }
                    }
                }
                else // 타겟이 사망
                {
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                }
            }
            else
            {
                if (_compHeroObject.IsReachedDestination())
                {
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                    return;
                }
            }
        }

        public override void Exit()
        {
            _foundTarget = true;
            _compHeroObject.Stop();
        }

        #region FoundEvent
        /// <summary>
        /// On a hit, this blocks Act and asks for a path with true as the second argument.
        /// FoundPath then applies the path and fires FOUND_TARGET.
        /// </summary>
        private void FoundTarget(bool isFound)
        {
            if (isFound)
            {
                _foundTarget = true;

                // 수정된 사항 : 공격 불가능한 경우 같은 곳을 갖은 위치에서 중심으로 다시 리턴하는 문제가 있어 경로를 찾아서 이쪽으로 오도록 함
                _compHeroObject.FindPath(FoundPath, true);
            }
        }

        private void FoundPath(int token, List<Vector3> path)
        {
            _compHeroObject.SetPath(path);
            _compHeroObject.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
		}
        #endregion FoundEvent
    }
}
