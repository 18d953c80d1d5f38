/*
 * Moves the troop along its path to the target and decides each frame whether it has arrived or
 * lost the target. Arrival comes when the path ends for a target that does not move. It also comes
 * when the troop is within attackRange + 1, measured horizontally, of the target's attack point. A
 * slime heading for a target that does not move walks the full path. For a moving target, the end
 * of the path counts only for an air troop that is within that range. A ground troop in that case,
 * or any troop whose target is dead or not targetable, leaves through LOST_TARGET so that it
 * searches again.
 */
using UnityEngine;
using RenriVo.AssistantSystem.FSM;
using Player.Component;
using Player.Troop;
using Player.Component.Interface;
using Player.Common.Interface;

namespace Player.Troop.FSM
{
	public class FollowTarget : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;

		public FollowTarget(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.FOLLOW_TARGET;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
		}
		IDestructible _target;
		public override void Enter ()
		{
			// Starts walking along the path set by FindTarget.
			_compTroopObject.Move();
			_target = _compTroopObject.targetObject;
		}
		
		public override void Act (params object[] args)
		{
			if(_compTroopObject.targetObject != null)
			{
				if(_compTroopObject.targetObject.isAlive && _compTroopObject.targetObject.isTargetable)
				{
					if(_compTroopObject.IsReachedDestination())
					{
						if(_compTroopObject.IsMoveableTarget)
						{
							if(!_compTroopObject.isGroundType)
							{
								if(Vector3.Distance(_compTroopObject.cachedTransform.localPosition, new Vector3(_compTroopObject.targetObject.attackablePosition.x, 0.0f, _compTroopObject.targetObject.attackablePosition.z)) < _compTroopObject.troopObject.attackRange + 1f )
								{
									_compTroopObject.fsm.PerformTransition (TroopTransitionType.REACHED_TARGET, true);
								}
								else
								{
									_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
								}
							}
							else
							{
								// A ground troop that reaches the end of its path to a moving
								// target has reached a point the target has left, so it searches
								// again.
								_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
							}
						}
						else
						{
							_compTroopObject.fsm.PerformTransition (TroopTransitionType.REACHED_TARGET, true);
						}
					}
					else
					{
						//슬라임은 이동중인 공격대상이 아니면 경로가 변경되지 않고 도착했을 때따려야만 함./ 그냥 땅을 한 번 때림...
						if(_compTroopObject.troopObject is TroopObjectSlime && !_compTroopObject.IsMoveableTarget)
						{
						}
						else
						{
							// Arrives early when in range before the path ends. Example: an
							// attackRange of 2 gives arrival at a horizontal distance under 3.
							if(Vector3.Distance(_compTroopObject.cachedTransform.localPosition, new Vector3(_compTroopObject.targetObject.attackablePosition.x, 0.0f, _compTroopObject.targetObject.attackablePosition.z)) < _compTroopObject.troopObject.attackRange + 1f )
							{
								_compTroopObject.fsm.PerformTransition (TroopTransitionType.REACHED_TARGET, true);
								return;
							}
						}
					}
				}
				else
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
				}
			}
			else
			{
				// With no target, the troop finishes its path and then asks for a new one.
				if(_compTroopObject.IsReachedDestination())
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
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
