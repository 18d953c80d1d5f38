/*
 * Grid path planning for ground troops, and the handler Create returns for GROUND. FindPath
 * derives a stop distance, picks the goal from the current target, stops the troop and hands start
 * and goal with z negated to the quarter-map path finder. It stores the token that comes back so
 * FoundPath passes on only the newest result.
 */
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Hero;
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Troop.Handler
{
    public class GroundTroopFindTarget : FindTargetHandler
    {
        public GroundTroopFindTarget(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);
        }

        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            _findPathFinished = findPathCompleteEvent;
            // Fixed at 1 in BUILD and GUILD modes; otherwise twice the attack range, truncated to
            // an int, so 2.3 gives 4.
            int attackRange = 1; //공격 거리.

            if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD)
            {
                attackRange = (int)(_compTroopObject.troopObject.attackRange * 2); //공격 거리.
            }

            Vector3 goal = Vector3.zero; //목적지.

            _compTroopObject.IsMoveableTarget = false;

            if (_compTroopObject.targetObject is BgObject)
            {
                // BgObject 공격시.

                //목적지 설정.
                goal = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint;
                // Building targets add their inner tile size, so a range of 4 against a size-3
                // building becomes 7.
                attackRange += (_compTroopObject.targetObject as BgObject).bgResourceTable.innerTileSize;
            }
            else if (_compTroopObject.targetObject != null)
            {
                //Attack할 슬롯을 타겟으로 한 경우.

                _compTroopObject.IsMoveableTarget = true;
                goal =_compTroopObject.targetObject.attackablePosition;
            }
            else if (_compTroopObject.targetPosition != Vector3.zero)
            {
                // 해당 world 좌표로 공격.
                goal = _compTroopObject.targetPosition;
            }


            if (DestinationRadius > 0)
            {
                // A positive DestinationRadius overrides the value built above, even for
                // buildings.
                attackRange = DestinationRadius;
            }

            _compTroopObject.Stop();

            var originPos = _compTroopObject.transform.localPosition;
            // Path finder coordinates use negated z; FoundPath restores the sign on each returned
            // point.
            originPos.z = -originPos.z;

            var goalPos   = goal;
            goalPos.z     = -goalPos.z; 

            // With no target object and a zero targetPosition, goal is the origin and a path
            // toward it is still requested.
            _token        = Main.instance.quarterMapSubController.pathFinder.FindPath(originPos, goalPos, attackRange, FoundPath, ignoreWall);
            return _token;
        }
    }
}
