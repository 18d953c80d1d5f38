using UnityEngine;
using AI;
using Player;
using Player.Bg;
using Player.Component.Interface;
using Player.Hero;
using Player.Troop;
using Player.Troop.Handler;

/// <summary>
/// Ground path finding: computes a stop distance and asks the shared path finder for a route in
/// flipped-z space.
/// </summary>
public class GroundFindTargetTroop : FindTargetHandler {
	public GroundFindTargetTroop(TroopObject troopObject, FindTargetHandlerType type)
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
		_findPathFinished = findPathCompleteEvent;
		
		//---지상과 공중---//
		// 관측탑의 경우도 다가가야 합니다.
		// 업글시에 오류가 발생합니다. 관측탑부터 파괴시킨다거나. 
		int attackRange = 1;
		// 유틸리티 Block의 경우 attackRange * 2 를 사용합니다.
		// 지상 유닛일경우는 문제 없어보이지만,
		// 이제 공중유닛의 경우, 목적지에 거의 다가가야 합니다.
		// 이것은 공중   유닛이 Attack Range를 도달하여도 Error/Exception 발생 가능 소지
		// 가 있습니다.
		
		// 객체에 바로 Find Path를 할시에 현재 관측탑의 오프셋이 (1, 1) 하지만 Building에서는 4x4 이다. 에어의 위치 좌표에 Game 상 중심에서 한칸 밀려있는 위치에 게임의 중심을 잡게된다.(4x4) 
		// WORK AROUND     : 4x4 이상의 빌딩일경우 아래와같은 처리를 해주세요. 	인게임 34x34과 이외의 빌딩은 로직이 다름.
		if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD) {
			// Outside BUILD and GUILD modes the range is doubled and truncated. Example:
			// attackRange 1.5 gives 3; in BUILD mode it stays 1.
			attackRange = (int) (_compTroopObject.troopObject.troopProductTable.attackRange * 2);
		}		
		Vector3 targetPosition = Vector3.zero;

		// 타겟이 움직일 수 있는 객체가 아니라면.
		_compTroopObject.IsMoveableTarget = false;
		
		if (_compTroopObject.targetObject is BgObject) {
			// 현재 타겟리 리스트에 있는 경우.
			targetPosition = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint;
			// 여기서는 Bg객체로 캐스팅해서, buildingSize(2pointer * 해주었기때문에 innerTileSize로 조적해주었습니다.)
			attackRange += (_compTroopObject.targetObject as BgObject).bgResourceTable.innerTileSize;
		}
		// 현재 타겟이 있는 경우 (Player)
		else if (_compTroopObject.targetObject != null) {
			// IsMoveableTarget, 이믈처럼 NullCheck는 정말로 꼼꼼하게 해주세요.
			// 에어가 Navigation Semi-Editing할때 최악의 최악을 고려하여 해당 변수(IsMoveableTarget)의 NullCheck는 제발 꼼꼼하게 해주세요.
			// 관련된 로직을 수정하는건 시간이 절대 10초 이상을 넘어가지 않습니다.
			// NullCheck에 기인하여 디버깅에 10시간은 더 소비하셨을 것 입니다.
			_compTroopObject.IsMoveableTarget = true;
			targetPosition = _compTroopObject.targetObject.attackablePosition;			
		}
		//강제로 InputDown한 경우.
		else if (_compTroopObject.targetPosition != Vector3.zero) {
			targetPosition = _compTroopObject.targetPosition;	
		}
		
		//Destination radius
		if (DestinationRadius > 0) {
			// A positive DestinationRadius replaces the computed range, including the building
			// size added above.
			attackRange = DestinationRadius;
		}
		
		// Cleared before the request so movement does not treat the old destination as reached.
		_compTroopObject.moveHandler.targetReached = false;
		//Should use local position
		Vector3 startPos = _compTroopObject.transform.localPosition;
		startPos.z = -startPos.z;
		Vector3 endPos = targetPosition;
		endPos.z = -endPos.z;
		// The returned token is kept so stale path callbacks can be told apart from the latest
		// request.
		_token = Main.instance.quarterMapSubController.pathFinder.FindPath(startPos, endPos, attackRange, FoundPath, ignoreWall);
		return _token;
	}

}
