using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AI;
using Player;
using Player.Bg;
using Player.Component;
using Player.Component.Interface;
using Player.Hero;
using Player.Troop;
using Player.Troop.Handler;

/// <summary>
/// Flying units skip the path finder and fly straight: a path of start point plus an optional end
/// point, with z negated into path-finder space.
/// </summary>
public class AirTroopFindTarget : FindTargetHandler {
	// 타겟 위치가 판단된 후에 퍼지는 각도. 너무 각도가 커
	// 움직이는 거리가 발생되지 않도록 적당한 각도조정.
	private const float AIR_SPREAD_ANGLE = 15f;

	public AirTroopFindTarget(TroopObject troopObject, FindTargetHandlerType type)
	{
		Init(troopObject, type);
	}

	
	/// <summary>
	/// 경로 찾기.
	/// </summary>
	/// <param name="findPathCompleteEvent">경로 찾기 실패시 호출될 이벤트.</param>
	/// <param name="ignoreWall">벽을 무시하고 찾기.</param>
	/// <param name="DestinationRadius">관조물까지의 길찾기.</param>
	/// <returns>토큰 번호.</returns>
	public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
	{
        // Inactive troops return 0 without storing the callback or starting a coroutine.
        if (!_compTroopObject.gameObject.activeSelf)
        {
            return 0;
        }
		_findPathFinished = findPathCompleteEvent;

		float attackRange = _compTroopObject.troopObject.troopProductTable.attackRange;
		List<Vector3> path = new List<Vector3>();
		Vector3 targetPosition = Vector3.zero;

		// 타겟이 움직일 수 있는 객체가 아니라면.
		_compTroopObject.IsMoveableTarget = false;

		if (_compTroopObject.targetObject is BgObject) {			
			// 타겟팅 위치 도출.
			targetPosition = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint;
			// 두 객체간의 거리벡터의 정규화.
			Vector3 normalizedRange = (_compTroopObject.transform.position - targetPosition).normalized;
			// 타겟의 위치에 퍼지게 하도록 각도를 무작위로 조정하여 회전.
			normalizedRange = Quaternion.AngleAxis(Random.Range(-AIR_SPREAD_ANGLE, AIR_SPREAD_ANGLE), Vector3.up) * normalizedRange;
			// 방향벡터를 기반으로한  타겟 위치를 조정합니다. 여기서 다른 예외의 경우들의 목적지 지점들을 잡아줍니다.
			//-----------------------------------------------------
			// 에어를 타고 있다는 것은 높은 나무에 올라간 것을 의미합니다.
			// 예를들어 탑타고 올라가지만, 운좋게 탑위에 에어가 서있다면 에어가 입장에서는 "Game 공중의 그 자리"에 서있어도
			// 탑에 올라 간 것을 의미합니다. 이런이유로 에어가 서있는자리에서 바로 현재 Y위치가 타겟위치가 되는것이 아닌 땅을 기준으로
			// 타켓위치가 조정됩니다. 이러한 방식등으로 예외처리 됩니다.
			path.Add (new Vector3 (_compTroopObject.transform.position.x, 0, - _compTroopObject.transform.position.z));

			// 타겟위치는 조정 후 퍼지게된 최대 거리가 사정거리 보다 작는지 알아냅니다.
			if (Vector3.Distance(_compTroopObject.transform.position, targetPosition) > attackRange) {
				Vector3 adjustedTargetPosition = new Vector3(targetPosition.x, 0, targetPosition.z) + normalizedRange * attackRange;
				// The end point is clamped to x 1..41 and z -41..-1 before negation, keeping it
				// inside the map. If already within attackRange, the path holds only the start
				// point.
				path.Add (new Vector3 (Mathf.Clamp (adjustedTargetPosition.x, 1, 41), 0, -Mathf.Clamp (adjustedTargetPosition.z, -41, -1)));
			}
		}
		// 현재 타겟이 있는 경우 (Player)
		else if (_compTroopObject.targetObject != null) {
			targetPosition = _compTroopObject.targetObject.attackablePosition;
			path.Add (new Vector3 (_compTroopObject.transform.position.x, 0, - _compTroopObject.transform.position.z));
			path.Add (new Vector3 (targetPosition.x, 0, -targetPosition.z));
			// Unit targets are marked movable so movement can follow them.
			_compTroopObject.IsMoveableTarget = true;
		}
		// 강제로 InputDown한 경우.
		else if (_compTroopObject.targetPosition != Vector3.zero) {
			targetPosition = _compTroopObject.targetPosition;				
			path.Add (new Vector3 (_compTroopObject.transform.position.x, 0, - _compTroopObject.transform.position.z));
			path.Add (new Vector3 (targetPosition.x, 0, -targetPosition.z));
        }

        if (_findPathFinished != null) {
			// The callback is delayed one frame so FoundPath never runs inside the FindPath call,
			// matching the asynchronous ground path finder. The token is always 0.
			_compTroopObject.StartCoroutine(CallEventAfterYield(path));
		}

		return 0;
	}
	
	public IEnumerator CallEventAfterYield(List<Vector3> path) {		
		yield return null;
		FoundPath(0, path);
	}
}
