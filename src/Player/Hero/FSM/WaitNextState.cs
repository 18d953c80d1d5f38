/*
 * Idles for up to endWaitingTime seconds. Every DELAY_TIME seconds it searches around the cached
 * temple center, using the base object's defenseAttackRange. A hit leads to REACHED_TARGET when
 * already in range, or else to FOUND_TARGET through a path request. When the time runs out, it
 * fires END_WAIT_TIME. The object that supplies the range is fixed at construction, HeroObject
 * first and then GuardianHeroObject; other types never search. The first Exit runs the skill
 * executor.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.AssistantSystem.FSM;
using Player.Component;
using Player.Component.Interface;
using RenriVo.Controller;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Hero.FSM
{
    public class WaitNextState : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        /// <summary>
        /// Counts elapsed seconds up from 0 per entry; the wait ends once it reaches
        /// endWaitingTime.
        /// </summary>
        private float remainTime;
        private const float endWaitingTime = 3.0f;

        private const float DELAY_TIME = 0.2f;
        private float searchingAccTime;

        private HeroObject _heroObject;
        private GuardianHeroObject _guardianHeroObject;

        public WaitNextState(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.WAIT_NEXT_STATE;
            // Because of the else-if, at most one of the two typed references is set.
            if (compHeroObject.baseHeroObject is HeroObject)
            {
                _heroObject = compHeroObject.baseHeroObject as HeroObject;
            }
            else if (compHeroObject.baseHeroObject is GuardianHeroObject)
            {
                _guardianHeroObject = compHeroObject.baseHeroObject as GuardianHeroObject;
            }
        }

        public override void Enter()
        {
            _compHeroObject.ChangeAnimation("Idle", false);
            remainTime = 0.0f;
            searchingAccTime = 0f;
        }

        public override void Act(params object[] args)
        {
            if (remainTime < endWaitingTime)
            {
                remainTime += Time.deltaTime;

                searchingAccTime += Time.deltaTime;

                // Example: at 60 frames per second, a search runs about every 12 frames, or
                // roughly 15 times over the 3 seconds.
                if (searchingAccTime >= DELAY_TIME)
                {
                    searchingAccTime = 0f;
                    if (_heroObject != null)
                    {
                        _compHeroObject.SearchTarget(_compHeroObject.cachedTempleCenterPoint, _heroObject.defenseAttackRange, FoundTarget);
                    }

                    if (_guardianHeroObject != null)
                    {
                        _compHeroObject.SearchTarget(_compHeroObject.cachedTempleCenterPoint, _guardianHeroObject.defenseAttackRange, FoundTarget);
                    }
                }
            }
            else
            {
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.END_WAIT_TIME, true);
            }
        }

        /// <summary>
        /// Belongs to this state object and is never cleared, so the skill executor runs on the
        /// first Exit only.
        /// </summary>
        bool useOnce;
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

        #region FoundTarget
        private void FoundTarget(bool isFound)
        {
            if (isFound)
            {
                // A target already within attack range skips pathfinding.
                if (_compHeroObject.canAttackTartget)
                {
                    // 이미 사거리 안에 있음
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                    return;
                }
                else
                {
                    _compHeroObject.FindPath(FoundPath, true);
                    return;
                }
            }
        }

        private void FoundPath(int token, List<Vector3> path)
        {
            _compHeroObject.SetPath(path);
            _compHeroObject.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
        } 
        #endregion FoundTarget
    }

}
