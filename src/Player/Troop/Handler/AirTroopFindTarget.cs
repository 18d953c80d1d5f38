/*
 * Plans straight-line flights for air troops without using the grid path finder. FindPath picks a
 * goal from the troop's current target: a building, another attackable object, or a bare world
 * position. It builds a path of at most two points and hands it to the shared FoundPath callback
 * one frame later through a coroutine. Points are stored with z negated because FoundPath flips z
 * back before the callback sees them.
 */
using Player.Bg;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Player.Component;
using RenriVo.AssistantSystem.PathFinder;
using Player.Common.Interface;
using RenriVo.Controller;
using Player.Component.Interface;
using Player.Hero;
using Player.Troop;

namespace Player.Troop.Handler
{
    public class AirTroopFindTarget : FindTargetHandler
    {
        /// <summary>
        /// Half-width in degrees of the random turn applied to the approach direction, so troops
        /// attacking one building stop at points up to 15 degrees apart on the ring around it.
        /// </summary>
        private const float AIR_SPREAD_ANGLE = 15.0f;

        public AirTroopFindTarget(TroopObject troopObject, FindTargetHandlerType type)
        {
            Init(troopObject, type);
        }

        public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {

            // 코루틴 진행중 삭제될 경우 return

            if (!_compTroopObject.gameObject.activeSelf)
                return 0;

            // One-shot callback that FoundPath consumes and clears once it fires.
            _findPathFinished = findPathCompleteEvent;
            float attackRange = _compTroopObject.troopObject.attackRange; //공격 거리

            List<Vector3> path = new List<Vector3>(); //경로.
            Vector3 goal = Vector3.zero; //목적지.

            // Reset on every call; only the branch for non-building targets turns it back on.
            _compTroopObject.IsMoveableTarget = false;

            if (_compTroopObject.targetObject is BgObject)
            {
                // BgObject 공격시.

                //목적지 설정.
                goal = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint;

                Vector3 dir = (_compTroopObject.transform.position - goal).normalized; //목적지에서 트룹으로 향하는 벡터.
                // Turns the building-to-troop direction by a random angle in [-15, 15] degrees
                // around the vertical axis.
                dir = Quaternion.AngleAxis(Random.Range(-AIR_SPREAD_ANGLE, AIR_SPREAD_ANGLE), Vector3.up) * dir;

                //트룹까지의 라인 생성.
                path.Add(new Vector3(_compTroopObject.transform.position.x, 0, -_compTroopObject.transform.position.z));
                //목적지(건물)이 공격 범위 안에 들어온경우 경로에 목적지 추가 필요 없음.
                //Vector3을 사용하여 각도 회전으로 흩어지는 위치 추가.
                if (Vector3.Distance(_compTroopObject.transform.position, goal) > attackRange)
                {
                    // Stop point on the ring of radius attackRange around the building centre, on
                    // the troop's side. Example: centre (20,0,-20), troop due east so dir is
                    // (1,0,0) before the turn, and attackRange 3 gives (23,0,-20). x is clamped to
                    // 1..41 and z to -41..-1 before the flip, so (23,0,20) is stored and FoundPath
                    // turns it back into (23,0,-20).
                    Vector3 bgPosition = new Vector3(goal.x, 0, goal.z) + dir*attackRange;
                    path.Add(new Vector3(
                        Mathf.Clamp(bgPosition.x,1f,41f),
                        0,
                        -Mathf.Clamp(bgPosition.z,-41f,-1f)));
                }
            }
            else if (_compTroopObject.targetObject != null)
            {
                //Attack할 슬롯을 타겟으로 한 경우.

                goal = _compTroopObject.targetObject.attackablePosition;

                //목적지 설정.
                path.Add(new Vector3(_compTroopObject.transform.position.x, 0, -_compTroopObject.transform.position.z));
                // Other target objects get a direct two-point line to their current attackable
                // position, with no spread or clamping.
                path.Add(new Vector3(goal.x, 0, -goal.z));

                _compTroopObject.IsMoveableTarget = true;
            }
            else if (_compTroopObject.targetPosition != Vector3.zero)
            {
                // 해당 world 좌표로 공격.
                goal = _compTroopObject.targetPosition;

                //목적지 설정.
                path.Add(new Vector3(_compTroopObject.transform.position.x, 0, -_compTroopObject.transform.position.z));
                path.Add(new Vector3(goal.x, 0, -goal.z));
            }

            // With no target object and a zero targetPosition no branch above runs, and an empty
            // path is still delivered.
            if(_findPathFinished!=null)
                _compTroopObject.StartCoroutine(CallEventAfterYield(path));
            
            return 0;
        }

        /// <summary>
        /// Yields one frame so the callback runs after FindPath has returned. FoundPath gets token
        /// 0, which matches _token because nothing in this class assigns it, so the token check
        /// passes.
        /// </summary>
        public IEnumerator CallEventAfterYield(List<Vector3> path)
        {
            yield return null;
            FoundPath(0, path);
        }
    }
}
