/*
 * Path planning for slime troops toward their current target, using the quarter-map path finder.
 * FindPath sets a stop distance, picks the goal, stops the troop and submits a request that
 * ignores walls. The token is kept in _token so FoundPath drops older results before converting z
 * back and calling the stored callback.
 */
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using UnityEngine;
using Player.Component.Interface;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Troop.Handler
{
    public class SlimeFindTarget : FindTargetHandler
    {
        public SlimeFindTarget(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);
        }

        /// <summary>
        /// ignoreWall defaults to true, and the request below passes true whatever value arrives.
        /// </summary>
        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall = true /* 슬라임은 느리기 때문에 무시 */,  int DestinationRadius = -1 )
        {
            _findPathFinished = findPathCompleteEvent;
            // 1 in BUILD and GUILD modes; elsewhere the attack range is doubled and truncated, so
            // 1.5 gives 3. Unlike the ground handlers, building size is not added.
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


            // Only a positive DestinationRadius replaces the computed range.
            if(DestinationRadius > 0)
            {
                attackRange = DestinationRadius;
            }

            _compTroopObject.Stop();

            var originPos = _compTroopObject.transform.localPosition;
            originPos.z = -originPos.z;

            var goalPos = goal;
            goalPos.z = -goalPos.z;

            // Origin and goal carry negated z for the path finder, and FoundPath reverses that on
            // the result.
            _token = Main.instance.quarterMapSubController.pathFinder.FindPath(originPos, goalPos, attackRange, FoundPath, true);
            return _token;
        }
    }
}
