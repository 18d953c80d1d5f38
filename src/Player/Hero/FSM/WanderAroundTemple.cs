/*
 * Lets a defender roam near its temple. Enter searches once within defenseAttackRange of the
 * cached temple center. A target within attack range gives REACHED_TARGET, and any other target
 * gets a path request. With no target, it picks a point and paths there. That point lies 3 units
 * from the center toward the hero if the hero is beyond nearRange, or else is a random walkable
 * point within nearRange. Act waits for arrival, then stops the hero and fires PATH_ENDED. Both
 * ranges are stored as ints at construction.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.AssistantSystem.J;

using Player.Component;
using Player.Bg;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;
using Player.Component.Interface;

using RenriVo.Controller;

namespace Player.Hero.FSM
{
    public class WanderAroundTemple : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        private const float DELAY_TIME = 0.3f;
        private int attackRange;
        private int nearRange;

        public WanderAroundTemple(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.WANDER_AROUND_TEMPLE;

            attackRange = compHeroObject.baseHeroObject.defenseAttackRange;
            nearRange = compHeroObject.baseHeroObject.defenseNearRange;
        }

        public override void Enter()
        {
            _compHeroObject.SearchTarget(_compHeroObject.cachedTempleCenterPoint, attackRange, FoundTarget);
        }

        public override void Act(params object[] args)
        {
            if (_compHeroObject.IsReachedDestination())
            {
                _compHeroObject.Stop();
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.PATH_ENDED, true);
            }
        }

        public override void Exit()
        {
        }

        #region FoundTarget
        private void FoundTarget(bool isFound)
        {
            if (isFound)
            {
                if (_compHeroObject.canAttackTartget)
                {
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                    return;
                }
                else
                {
                    _compHeroObject.FindPath(FoundPath, true);
                    return;
                }
            }
            else
            {
                // Example: center (10,0,-10), hero at (20,0,-10) and nearRange 5. The distance 10
                // is more than 5, so the new target is (13,0,-10), 3 units from the center on the
                // line toward the hero.
                if (Vector3.Distance(_compHeroObject.transform.localPosition, _compHeroObject.cachedTempleCenterPoint) > nearRange)
                {
                    _compHeroObject.SetTargetByPosition((_compHeroObject.transform.localPosition - _compHeroObject.cachedTempleCenterPoint).normalized * 3f
                                                        + _compHeroObject.cachedTempleCenterPoint);
                }
                else
                {
                    Vector3 targetPos = _compHeroObject.transform.localPosition;
                    // Draws random points until one is walkable. x is clamped into [2,
                    // MAP_WIDTH-2] and z into [-(MAP_HEIGHT-2), -2] before each test.
                    do
                    {
                        // The circle's x and y become world x and z offsets from the temple
                        // center.
                        Vector2 cilcle = Random.insideUnitCircle * nearRange;
                        targetPos = new Vector3(Mathf.Clamp(cilcle.x + _compHeroObject.cachedTempleCenterPoint.x, 2, BgData.MAP_WIDTH - 2)
                                                , 0
                                                , Mathf.Clamp(cilcle.y + _compHeroObject.cachedTempleCenterPoint.z, -(BgData.MAP_HEIGHT - 2), -2));
                    }
                    while (!Main.instance.quarterMapSubController.pathFinder.GetWalkable((int)(targetPos.x * 2), -(int)(targetPos.z * 2)));

                    _compHeroObject.SetTargetByPosition(targetPos);
                }

                _compHeroObject.FindPath(FoundPath, true);
                return;
            }
        }

        private void FoundPath(int token, List<Vector3> path)
        {
            // Checks the component before applying the path, because this runs as a callback.
            if (_compHeroObject != null)
            {
                _compHeroObject.SetPath(path);
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
            }
        }
        #endregion FoundTarget
    }
}
