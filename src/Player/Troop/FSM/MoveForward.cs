/*
 * Moves a troop forward while it looks for something nearby to attack, and enters the attack state
 * through REACHED_TARGET once a target is in range. When it has no target, it scans the
 * quarter-grid cells around itself for opposing troops from the battle's tracking map and for map
 * tiles. It takes the first candidate that is alive, targetable and of a kind it can hit. A ground
 * troop also needs the obstacle check to pass. When it has a target, it drops it on death or
 * beyond 12 units, and otherwise checks the distance against attackRange plus the target's size
 * allowance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using Player.Component;
using Player.Troop;
using Player.Bg;
using Player.Component.Interface;
using Player.Common.Interface;
using RenriVo.Controller;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;

namespace Player.Troop.FSM
{
	public class MoveForward : BaseTroopFSM
	{
		public MoveForward(CompTroopObject compTroopObject) : base(compTroopObject)
		{
			stateId = TroopStateType.MOVE_FORWARD;
			_myPlayerData = _compTroopObject.troopObject.troopData.playerData;
			// Number of cell offsets to scan: roughly the area of a circle with the configured
			// radius. Example: a radius of 3 gives 3 × 3 × π ≈ 28.27, which truncates to 28
			// entries of the DeltaCache tables.
			deltaRange = (int)(ConfigDataTable.instance.hadesMissionTroopAttackRange * ConfigDataTable.instance.hadesMissionTroopAttackRange * Mathf.PI);
		}
		float repeatTime = 0.5f;
		float accumulateTime = 0f;
		int deltaRange;

		/// <summary>
		/// Reused for each scan and cleared at the start of each one.
		/// </summary>
		List<IDestructible> targetList = new List<IDestructible>();
		public override void Enter ()
		{
			accumulateTime = 0f;
			_compTroopObject.Move();
		}
        /// <summary>
        /// Size allowance of the chosen target. It is set when a target is picked and used by the
        /// range check on the following frames.
        /// </summary>
        float fixedRange;

		public override void Act (params object[] args)
		{
			if(_compTroopObject != null && _compTroopObject.targetObject == null)
			{
				//타겟을 못찾았을 때,
				if(accumulateTime > repeatTime)
				{
					accumulateTime += Time.deltaTime;
					return;
				}
				else
				{
					accumulateTime = 0f;
				}
				
				// The troop's quarter-grid cell: position doubled, with z negated for the row.
				IntVector2 currentIndex = new IntVector2((int)(_compTroopObject.cachedTransform.localPosition.x * 2), -(int)(_compTroopObject.cachedTransform.localPosition.z * 2));
				targetList.Clear();
				for(int i = 0; i < deltaRange; i++)
				{
					TrackingData trackingData = Main.instance.currentBattleController.trackMap.GetTrankingDataOnTile( currentIndex.x + DeltaCache.CacheX[i],  currentIndex.y + DeltaCache.CacheY[i]);

					if(_compTroopObject.isAttacker)
					{
						targetList.AddRange(trackingData.compDefenderObjectList);
					}
					else
					{
						targetList.AddRange(trackingData.compAttackerObjectList);
					}

					// Map tiles are looked up only on odd offsets, at half the quarter-grid
					// coordinates. Mission walls and tiles already in the list are skipped.
					if( i % 2 != 0 )
					{
						BgTileObject bgTileObject = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject( 
							new IntVector2( (currentIndex.x + DeltaCache.CacheX[i] ) / 2 , ( currentIndex.y + DeltaCache.CacheY[i] ) / 2 ) 
						);
                        if (bgTileObject != null&& bgTileObject.bgType != BgType.MISSIONWALL &&  !targetList.Contains(bgTileObject as IDestructible) )
						{
							targetList.Add(bgTileObject as IDestructible);
						}
					}
				}
				
				
				if(_troopObject != null && targetList.Count > 0 )
				{
					for(int i = 0; i < targetList.Count; i++)
					{
						if(targetList[i] != null)
						{
                            if (!targetList[i].isAlive || !targetList[i].isTargetable)
                            {
                                continue;
                            }
							// Ground targets need isAttackGround, and air targets need
							// isAttackAir.
							if( _troopObject.troopProductTable.isAttackGround && targetList[i].isGroundType
                                || _troopObject.troopProductTable.isAttackAir && !targetList[i].isGroundType )
							{
								
								if(targetList[i] is BgObject)
								{
									
									BgObject targetBgObject = targetList[i] as BgObject;
									// A map object does not move. Its allowance is half of its
									// inner tile size plus twice the troop's attack range.
									_compTroopObject.IsMoveableTarget = false;
									fixedRange = 1f;
									if(targetBgObject != null)
										fixedRange = (targetBgObject.bgResourceTable.innerTileSize + _compTroopObject.troopProductTable.attackRange *2) /2;
									
								}
								else
								{
									_compTroopObject.IsMoveableTarget = true;
									fixedRange = 1f;
								}
								
								if(_compTroopObject.isGroundType)
								{
									// A ground troop keeps a candidate only when HasObstacleOnPath
									// returns true for the segment from the troop to a point
									// fixedRange short of the target. Otherwise it tries the next
									// candidate.
									if(!Main.instance.quarterMapSubController.pathFinder.HasObstacleOnPath(_compTroopObject.transform.position, targetList[i].attackablePosition + (_compTroopObject.transform.position - targetList[i].attackablePosition ).normalized * fixedRange, false))
									{
										continue;
									}
								}
							
								// The first candidate that passes every check becomes the target,
								// and the scan stops.
								_compTroopObject.targetObject = targetList[i];
								break;
							}
						}	
					}
				}
			}
			else
			{
				if(!_compTroopObject.targetObject.isAlive)
				{
					_compTroopObject.targetObject = null;
					return;
				}
				float distance = Vector3.Distance(_compTroopObject.attackablePosition, _compTroopObject.targetObject.attackablePosition);
				// Example: an attackRange of 2 with a fixedRange of 1 enters the attack state at
				// distances below 3.
				if(distance < _compTroopObject.troopObject.attackRange + fixedRange)
				{
					_compTroopObject.fsm.PerformTransition(TroopTransitionType.REACHED_TARGET, true);
				}
				else
				{
					// A target farther than 12 units is dropped, so the next frame scans again
					// from the current position.
					if(distance > 12f)
					{
						_compTroopObject.targetObject = null;
						return;
					}
				}
			}
		}
		
		public override void Exit ()
		{
			// Leaving the state by any transition halts movement.
			_compTroopObject.Stop();
		}
	}
}
