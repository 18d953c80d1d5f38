/*
 * Shared base for troop states that need the troop component, its troop data and its owner's
 * player data. The base methods do nothing. CheckPath walks a path found to the target and stops
 * at the first tile that blocks it. There it retargets the troop to that tile, or to a wall chosen
 * from the troop data, and cuts the path so that the troop stops short of the blocking tile.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Component;
using Player.Troop;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Bg;
using RenriVo.AssistantSystem.J;

namespace Player.Troop.FSM
{
	public class BaseTroopFSM : State<TroopTransitionType, TroopStateType>
	{
		protected CompTroopObject _compTroopObject = null;
		protected TroopObject _troopObject = null;
		protected PlayerData _myPlayerData = null;
		public 	BaseTroopFSM(CompTroopObject compTroopObject)
		{	
			_compTroopObject = compTroopObject;
			_troopObject = compTroopObject.troopObject;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
		}

		public override void Enter(){}
		public override void Act(params object[] args){}
		public override void Exit(){}
		
		//목표물 탐색할 때 벽이 있는지 확인한다.
		public bool CheckPath(ref List<Vector3> path)
		{
			if(path == null)
			{
				return false;
			}
			BgObject foundBgObject = null;
			// Index 0 is skipped because it is the starting point.
			for (int i = 1; i < path.Count; i++)
			{
				Vector3 index = path[i];
				int currX = (int)index.x;
				// Map z grows toward negative tile rows, so it is negated to get the row index.
				int currY = (int)(-index.z);
				// The penalty grid has twice the resolution of the tile grid, which is why the
				// coordinates are doubled. A penalty other than 1 marks a blocked cell.
				int penalty = Main.instance.quarterMapSubController.pathFinder.GetPenalty(currX * 2, currY * 2);
				// 쿼터로 움직이므로 오브젝트 타일 정보는 두배의 위치에만 잇으니 두배로 들어감.
				if (penalty != 1)	//벽이 나왔다면
				{
					BgTileObject bgObject 														= _myPlayerData.enemyPlayerData.bgData.GetTile(currX, currY);
					IDestructible iDestructibleBgObject 										= null;
					if(bgObject != null)
					{
						iDestructibleBgObject 													= bgObject as IDestructible;
						if(foundBgObject == null && bgObject is BgWall)
						{
							foundBgObject 														= bgObject;
						}
							
						// If the troop is already attacking this same wall, the path is left as it
						// is.
						if(foundBgObject != null && _compTroopObject.targetObject == foundBgObject) //연달아 걸리는 벽이 같은 벽일 때
						{
							break;
						}
							
                        // Remembers the real target so that AttackTarget can give up once it dies,
                        // and so that the wall lookup can use it.
                        _compTroopObject.originalTarget = _compTroopObject.targetObject;
                        _compTroopObject.SetTarget(iDestructibleBgObject);
						if(_compTroopObject.targetObject is BgWall)
						{
							BgWall attackWall 													= _compTroopObject.targetObject as BgWall;
							// Asks the troop data for a wall within the configured ground range
							// for this original target. If one is found, a new path search is
							// started toward it, and the current path is dropped by returning
							// false.
							BgObject attackableBgWall 											= 
							_troopObject.troopData.GetAttackableBgWall(attackWall, ConfigDataTable.instance.groundTroopAttackableWallRange, _compTroopObject.originalTarget);
							
							if(attackableBgWall != null)
							{
								_compTroopObject.SetTargetAndFindPath(attackableBgWall as IDestructible);
								return false;
							}
							else
							{
								// No other wall was available, so this wall is recorded against
								// the original target.
								_troopObject.troopData.AddAttackableBgWall(attackWall, _compTroopObject.originalTarget);
							}
							
						}
							
						if(i != 1)
						{
							// Pulls the last kept point back toward the point before it, by the
							// attack range or by the length of the segment if that is shorter.
							// Example: points (0,0,0) and (4,0,0) with a range of 1.5 give
							// (2.5,0,0).
							float 	attackableRange 												= Mathf.Min((path[i - 2] - path[i - 1]).magnitude, _compTroopObject.troopObject.attackRange);
							path[i - 1] 															= 
							path[i - 1] + (path[i - 2] - path[i - 1]).normalized * attackableRange;
						}
							
						// Drops the blocked point and every point after it.
						path.RemoveRange(i, path.Count - i);
						break;
					}
				}
			}
			return true;
		}
	}
}
