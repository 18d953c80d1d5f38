using UnityEngine;
using System.Collections.Generic;
using AI;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Component.Interface;
using Player.Troop;
using Player.Troop.Handler;

/// <summary>
/// Wall breakers try the nearest walls one by one until one has a usable path, then fall back to
/// the closest wall; defenders just target the nearest enemy troop.
/// </summary>
public class WallBreakerFindTarget : FindTargetHandler {
	private List<BgObject> _closestBgObjects;
	private IDestructible _originalTarget;   
	private int _searchCount;
	/// <summary>
	/// Capped below to the number of walls found, so the index never passes the list end.
	/// </summary>
	private int _maxSearchCount = 25; // number of walls checked
	private FindTargetCompleteEvent _findTargetCompleteEvent;
    BgType _currentBgWallType = BgType.WALL;
	
	// Caution : 이 Delegate의 목적은 FindTarget(Troop)의 Seq 문제 때문에 선언 했습니다.
	// 실수로 Comp.FindTarget을 호출하지 마세요. Seq의 일부로 FindTarget 컴포넌트되므로.
	private delegate void DelegateFindTarget(bool isInitialSearch);
	
	
	public WallBreakerFindTarget(TroopObject troopObject, FindTargetHandlerType type)
	{
		Init(troopObject, type);
        _currentBgWallType = BgType.WALL;
        if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
        {
            // Guild attacks target guild walls instead of ordinary walls.
            _currentBgWallType = BgType.GUILDWALL;
        }
	}

    public override void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent) {
		if (findTargetCompleteEvent != null) {
			// A non-null callback starts a new search; a null callback, passed from FoundPrePath,
			// moves on to the next candidate wall.
			_findTargetCompleteEvent = findTargetCompleteEvent;
            // If this troopObject is an attacker, get the closest walls based on the target building size.
            if (_compTroopObject.isAttacker)
            {
                _searchCount = 0;
                //Get the x closest walls as defined by _maxSearchCount
				_closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(_currentBgWallType, _compTroopObject.transform.localPosition);
				
				// Lowers the cap permanently for this handler. With zero walls the cap becomes 0
				// and the fallback branch runs at once.
				_maxSearchCount = Mathf.Min(_closestBgObjects.Count, _maxSearchCount);
            }
            else
            {
                TroopObject targetTroop = null;
                _closestBgObjects = null;
                // Defenders clear the wall list, so the wall loop below does nothing for them.
                targetTroop = GetPossibleTroopToAttack(_compTroopObject.cachedTransform.localPosition, float.MaxValue);
                if (targetTroop != null)
                {
                    IDestructible target = targetTroop.compTroopObject;
                    _compTroopObject.SetTarget(target);
                    _findTargetCompleteEvent(true); // hey we found someone
                    _findTargetCompleteEvent = null;
                }
                else
                {
                    _findTargetCompleteEvent(false);
                    _findTargetCompleteEvent = null;
                }
            }
            
        }
		else {
            // 우선적으로 찾은 타겟으로 이동하므로, 
            _searchCount++;
        }
        
        if (_closestBgObjects != null) {
			// We are past the max searchCount, lets just get the closest wall
			if (_searchCount == _maxSearchCount) {	
                IDestructible target;

                if (_compTroopObject.isAttacker)
                {
                    // First looks for walls within 1000, then any alive wall of that type; with
                    // none it returns without calling the callback.
                    _closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsByTypeOrderByDistance(_currentBgWallType, position, 1000);
                    if (_closestBgObjects.Count == 0)
                        _closestBgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(_currentBgWallType, position);

                    if (_closestBgObjects == null || _closestBgObjects.Count == 0)
                    {
                        return;
                    }
					
                    // Sets the fallback wall as the original target before targeting it.
                    _compTroopObject.originalTarget = _closestBgObjects[0] as IDestructible;
                    _compTroopObject.SetTarget(_closestBgObjects[0] as IDestructible);
                    _findTargetCompleteEvent(true); // hey we found someone
                    _findTargetCompleteEvent = null;
                }
                else
                {
                    TroopObject targetTroop = null;
                    targetTroop = GetPossibleTroopToAttack(_compTroopObject.cachedTransform.localPosition, float.MaxValue);
                    if (targetTroop != null)
                    {
                        target = targetTroop.compTroopObject;
                        _compTroopObject.SetTarget(target);
                        _findTargetCompleteEvent(true); // hey we found someone
                        _findTargetCompleteEvent = null;
                    }
                    else
                    {
                        _findTargetCompleteEvent(false);
                        _findTargetCompleteEvent = null;
                    }
                }				
			}
			else { // We are not past the search count, so lets check if the next wall can be reached
				// Targets the candidate and requests a path; FoundPrePath then accepts it or
				// advances _searchCount.
				_compTroopObject.SetTarget(_closestBgObjects[_searchCount] as IDestructible);
				_compTroopObject.FindPath(FoundPrePath, false);
			}
		}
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
		// Base range is doubled and truncated. Example: attackRange 1.5 gives 3.
		int attackRange = (int) (_compTroopObject.troopObject.troopProductTable.attackRange * 2);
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
		// 강제로 InputDown한 경우.
		else if (_compTroopObject.targetPosition != Vector3.zero) {
			targetPosition = _compTroopObject.targetPosition;
		}
		
		_compTroopObject.moveHandler.targetReached = false;
		Vector3 startPos = _compTroopObject.transform.localPosition;
		startPos.z = -startPos.z;
		Vector3 endPos = targetPosition;
		endPos.z = -endPos.z;
		_token = Main.instance.quarterMapSubController.pathFinder.FindPath(startPos, endPos, attackRange, FoundPath, ignoreWall);
		return _token;
	}
	
	
	private void FoundPrePath(int token, List<Vector3> path){
		// Only the latest request's token counts; answers to earlier requests are dropped.
		if (_token == token) {
			if (CheckPath (ref path)) {
				_findTargetCompleteEvent(true);
				_findTargetCompleteEvent = null;
			}
			// Can't find the path, so lets search for another new potentil target
			else {
                // A null callback tells SearchTarget to advance to the next wall instead of
                // starting over.
                SearchTarget(_compTroopObject.transform.localPosition, float.MaxValue, null);
			}
		}
	}


	private bool CheckPath(ref List<Vector3> path){
		// Skips index 0, the start point.
		for(int i = 1 ; i < path.Count ; i++){
			Vector3 point = path[i];
			int x = (int) point.x;
			// This +x = -z is to get the TILE coord, not the X-Z coord
			int z = (int) -point.z;
			// Check if the TILE is a good spot
			int penalty = Main.instance.quarterMapSubController.pathFinder.GetPenalty(x * 2, z * 2);
			// If the Tile is NOT 1 (player-non-buildable), but is fine to walk on, go fo it for that wall
			if(penalty != 1){
				// Accepts the path at the first point that is not penalty 1 and has an enemy tile,
				// remembering the current target as the original.
				BgTileObject bgTile = _myPlayerData.enemyPlayerData.bgData.GetTile (x, z);
				if(bgTile != null){
					_originalTarget = _compTroopObject.targetObject;
					return true;					
				}				
			}
		}
		return false;
	}
	
	/// <summary>
	/// 해당객체가 벽.
	/// </summary>
	/// <returns><c>true</c>, 벽이라면, <c>false</c> .</returns>
	private bool IsRecentTargetWall() {
		if (_compTroopObject.targetObject is BgObject
		    && (_compTroopObject.targetObject as BgObject).bgType == _currentBgWallType) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// 객체가 죽어 있는지.
	/// </summary>
	/// <returns><c>true</c>, 죽어있을 경우 , <c>false</c> .</returns>
	private bool IsRecentTargetDead() {
		bool isAlive = false;
		if (_compTroopObject.targetObject != null) { 
			isAlive = _compTroopObject.targetObject.isAlive;
		}
		if (isAlive) {
			return true;
		} 
		return false;
	}
	
	/// <summary>
	/// 원본 타겟이 Alive.
	/// </summary>
	/// <returns><c>true</c> if this instance is original target alive; otherwise, <c>false</c>.</returns>
	private bool IsOriginalTargetAlive() {
		if (_originalTarget == null) {
			return false;
		}
		return _originalTarget.isAlive;
	}
}
