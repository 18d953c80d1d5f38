/*
 * Plans a grid path for a troop toward its current target through the quarter-map path finder.
 * FindPath sets the stop distance, picks the goal from the target building, another target object
 * or a world position, stops the troop and submits the request with FoundPath as the callback. The
 * returned token is kept in _token so only this request's result reaches the caller.
 */
using Player.Bg;
using Player.Component;
using Player.Troop;
using UnityEngine;
using Player.Component.Interface;
using RenriVo.Controller;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Troop.Handler
{
    public class GroundFindTargetTroop : FindTargetHandler
    {
        public GroundFindTargetTroop(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);
        }

        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            _findPathFinished = findPathCompleteEvent;
            // Stays 1 in BUILD and GUILD modes; elsewhere it is the troop's attack range doubled
            // and truncated, so 1.6 gives 3.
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
                // Buildings widen the stop distance by their inner tile size, so 3 becomes 5 for a
                // size of 2.
                attackRange += (_compTroopObject.targetObject as BgObject).bgResourceTable.innerTileSize;
            }
            else if (_compTroopObject.targetObject != null)
            {
                //Attack할 슬롯을 타겟으로 한 경우.

                _compTroopObject.IsMoveableTarget = true;
                goal = _compTroopObject.targetObject.attackablePosition;
            }
            else if (_compTroopObject.targetPosition != Vector3.zero)
            {
                // 해당 world 좌표로 공격.
                goal = _compTroopObject.targetPosition;
            }


            if (DestinationRadius > 0)
            {
                // Any positive DestinationRadius replaces the whole computed range, building size
                // included.
                attackRange = DestinationRadius;
            }

            _compTroopObject.Stop();

            var originPos = _compTroopObject.transform.localPosition;
            // z is negated for the path finder; FoundPath negates it back on the returned points.
            originPos.z = -originPos.z;

            var goalPos = goal;
            goalPos.z = -goalPos.z;

            // If no target branch matched, goal stays at the origin and the request is still sent.
            _token = Main.instance.quarterMapSubController.pathFinder.FindPath(originPos, goalPos, attackRange, FoundPath, ignoreWall);
            return _token;
        }
    }
}
