/*
 * Walks the hero toward targetPosition after clamping it into the map. The state ends with
 * REACHED_TARGET within 3 units of the destination. It also ends that way if the straight line was
 * clear at entry and the grid cell one unit ahead is not walkable. Both exits first set
 * targetPosition to zero, and Exit stops the hero.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;

using Player.Bg;

using Player.Component;
using Player.Common.Interface;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.PathFinder;

using RenriVo.Controller;
using Player.Component.Interface;

namespace Player.Hero.FSM
{
    public class MoveToPoint : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        public MoveToPoint(CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.MOVE_TO_POINT;
        }
        
        bool checkWall;
        
        public override void Enter()
        {
            _compHeroObject.targetObject = null;
            _compHeroObject.Move();
            //destination 끝에 있는 벽에 가지 않도록 한다. (ex)x ± 0.5) 
            //destination Fix

            Vector3 targetPosition = _compHeroObject.targetPosition;
            // x is kept in [0, MAP_WIDTH-1] and z in [-MAP_HEIGHT+3, 0]; the map extends along
            // negative z.
            targetPosition.x = Mathf.Clamp(targetPosition.x, 0, BgData.MAP_WIDTH - 1);
            targetPosition.z = Mathf.Clamp(targetPosition.z, -BgData.MAP_HEIGHT + 3, 0);
            _compHeroObject.targetPosition = targetPosition;

            // checkWall is true when HasObstacleOnPath returned false. It is worked out once per
            // entry and not updated while the hero moves.
            checkWall = !Main.instance.quarterMapSubController.pathFinder.HasObstacleOnPath(_compHeroObject.targetPosition, _compHeroObject.attackablePosition, true);
        }

        public override void Act(params object[] args)
        {
            if (checkWall)
            {
                // Takes the point one unit ahead, doubles it into pathfinder grid scale and
                // negates z as grid y. For example, position (5,0,-3) and forward (0,0,-1) give
                // (10,0,-8), which becomes GetWalkable(10, 8).
                Vector3 _destinationPos = (_compHeroObject.attackablePosition + _compHeroObject.transform.forward) * 2;

                _destinationPos.z = -_destinationPos.z;

                if (!Main.instance.quarterMapSubController.pathFinder.GetWalkable((int)_destinationPos.x, (int)_destinationPos.z))
                {
                    _compHeroObject.targetPosition = Vector3.zero;
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);
                    return;
                }
            }

            // Arrival is a distance below 3 units between the destination and the hero's
            // attackable position.
            if (Vector3.Distance(_compHeroObject.targetPosition, _compHeroObject.attackablePosition) < 3)
            {
                _compHeroObject.targetPosition = Vector3.zero;
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.REACHED_TARGET, true);

                return; 
            }
        }

        public override void Exit()
        {
            _compHeroObject.Stop();
        }

        private void FoundTarget(bool isFound)
        {

        }
    }

}
