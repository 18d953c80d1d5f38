/*
 * Starts an asynchronous path search for a ground troop toward its current target and returns the
 * search token. FindPath picks a stopping range from the game mode and the target kind, flips the
 * z axis of both endpoints, and hands them to the shared path finder on the quarter-map
 * controller. The caller's completion delegate is kept in _findPathFinished, and the finder is
 * given FoundPath as its callback.
 */
using Player.Troop;
using Player.Troop.Handler;
using Interface = Player.Component.Interface;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using PathFinder = AI.PathFinder;

public class GroundTroopFindTarget : FindTargetHandler
{
	public GroundTroopFindTarget(TroopObject troopObject, Interface.FindTargetHandlerType type)
	{
		Init(troopObject, type);
	}
	
	public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall)
	{
		_findPathFinished = findPathCompleteEvent;

		// Range stays 1 in BUILD and GUILD modes. In other modes it is twice the attack range,
		// truncated by the int cast: an attackRange of 1.6 gives 3.
		int range = 1;
		if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD)
		{
			range = (int)(_compTroopObject.troopObject.troopProductTable.attackRange * 2);
		}
		
		Vector3 destPosition = Vector3.zero;
		_compTroopObject.IsMoveableTarget = false;
		
		// A background object is approached at its center, with its inner tile size added to the
		// range so the path stops at its edge. Any other target counts as moveable. With no
		// target, a non-zero targetPosition is used; otherwise the destination stays at the
		// origin.
		if (_compTroopObject.targetObject is Player.Bg.BgObject)
		{
			destPosition = (_compTroopObject.targetObject as Player.Bg.BgObject).compBgObject.centerPoint;
			range += (_compTroopObject.targetObject as Player.Bg.BgObject).bgResourceTable.innerTileSize;
		}
		else if (_compTroopObject.targetObject != null)
		{
			_compTroopObject.IsMoveableTarget = true;
			destPosition = _compTroopObject.targetObject.attackablePosition;
		}
		else if (_compTroopObject.targetPosition != Vector3.zero)
		{
			destPosition = _compTroopObject.targetPosition;
		}

		_compTroopObject._moveHandler.targetReached = false;

		Vector3 from = _compTroopObject.transform.localPosition;
		// Both endpoints get their z negated, so the path finder receives start and goal in the
		// same convention.
		from.z = -from.z;

		Vector3 to = destPosition;
		to.z = -to.z;

		_token = Main.instance.quarterMapSubController.pathFinder.FindPath(from, to, range, FoundPath, ignoreWall);

		return _token;
	}
}
