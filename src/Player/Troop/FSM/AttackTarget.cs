/*
 * Runs a troop's attack loop against its current target, one swing per attack interval and one hit
 * per swing. The constructor scales the interval and the hit delay by the troop's attack speed.
 * Enter faces the target and stops the troop. Each Act first checks that the target is still
 * alive, in range and targetable, and leaves the state through LOST_TARGET if not. It then starts
 * a new swing once the accumulated time reaches the interval, and calls Attack once per swing
 * after the hit delay has passed. A coroutine started on the troop component advances the
 * accumulated time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Component;
using Player.Troop;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Replay;

using RenriVo.AssistantSystem.J;

namespace Player.Troop.FSM
{
	public class AttackTarget : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;
		/// <summary>
		/// Both timings shrink as attackSpeedIncreaseRate rises above 1.0. A rate below 1.0 makes
		/// them longer.
		/// </summary>
		public AttackTarget(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.ATTACK_TARGET;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
			_attackIntervalWithdrawRate = 0.0f;
			
			_attackInterval = _troopObject.troopProductTable.attackInterval;
			_attackAniTime = _troopObject.troopResourceTable.attackDelay;
						
			// Example: an interval of 1.0 with a rate of 1.25 gives 1.0 - 0.25 = 0.75. A rate of
			// 2.0 or more would give zero or less, so the 0.1 floor applies.
			_attackInterval = Mathf.Max(0.1f, _attackInterval - _attackInterval * (_troopObject.attackSpeedIncreaseRate - 1.0f));
			_attackAniTime = Mathf.Max(0.1f, _attackAniTime - _attackAniTime * (_troopObject.attackSpeedIncreaseRate - 1.0f));
		}

		public float attackIntervalWithdrawRate
		{
			get
			{
				return _attackIntervalWithdrawRate;
			}
			set
			{
				_attackIntervalWithdrawRate = value;
			}
		}
		/// <summary>
		/// Time since the current swing started. Starting at float.MaxValue makes the first Act
		/// after Init start a swing at once.
		/// </summary>
		float _attackAccTime = float.MaxValue;
		float _attackInterval = 0.0f;
		float _attackAniTime = 0.0f;
		float _attackIntervalWithdrawRate = 0.0f;
		
		/// <summary>
		/// Only Init resets the swing timer. Enter leaves it alone, so re-entering this state keeps
		/// the timing of the previous swing.
		/// </summary>
		public override void Init ()
		{
			base.Init ();
            _attackAccTime = float.MaxValue;
		}
		
		public override void Enter ()
		{
			if (_compTroopObject.targetObject != null)
			{
				// The target height is replaced with the troop's own height, so LookAt turns the
				// troop only around the vertical axis.
				Vector3 target = _compTroopObject.targetObject.attackablePosition;
				target.y = _compTroopObject.cachedTransform.localPosition.y;
				_compTroopObject.cachedTransform.LookAt(target);
			}

			_compTroopObject.Stop();
            // Keeps only the yaw from LookAt, so the troop stands upright even when the target
            // point is higher or lower.
            _compTroopObject.cachedTransform.rotation = Quaternion.Euler(0.0f, _compTroopObject.cachedTransform.rotation.eulerAngles.y, 0.0f);
			// Lets a slime's first hit after each Enter check once more that the target is
			// targetable.
			slimeAttack = false;

			RenriVo.Manager.ReplayManager.instance.Record (ReplayCommand.ATTACK, _compTroopObject, _compTroopObject.targetObject, _compTroopObject.cachedTransform.position);
		}
		/// <summary>
		/// Set by the first slime hit of each Enter and cleared again by Enter.
		/// </summary>
		bool slimeAttack = false;
		
		/// <summary>
		/// Set when the hit of the current swing has been dealt, so Attack runs at most once per
		/// swing. It is cleared when a new swing starts.
		/// </summary>
		bool _attackTrigger = false;

		/// <summary>
		/// Started at each new swing. It plays the attack animation, which switches back to idle
		/// when it finishes, and then adds each frame's delta time. Once the time passes the
		/// interval, the next Act starts another swing.
		/// </summary>
		IEnumerator AccumulateDeltaTime(){
			if(_attackAccTime != 0)
			{
				RenriVoUtility.SaveAttack("5");
				RenriVoUtility.SaveHp(5);
			}
			_compTroopObject.compTroopAnimatorInterface.PlayAttack(OnAttackAnimFinished);

			while (_attackAccTime <= _attackInterval)
			{
				yield return null;
				_attackAccTime += Time.deltaTime;
			}	
		}

		IEnumerator OnAttackAnimFinished()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();
			return null;
		}
		
		/// <summary>
		/// The checks run in this order: no target, dead target, out of range, dead original
		/// target, untargetable target, and then swing timing. Each failing check except the first
		/// leaves through LOST_TARGET.
		/// </summary>
		public override void Act (params object[] args)
		{
			if (_compTroopObject.targetObject == null)
			{
				return;
			}
			if (!_compTroopObject.targetObject.isAlive)
			{
				_compTroopObject.CancelAttack();
				_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
				return;
			}
			// Horizontal distance to the target's attack point, with 3 units of slack taken off.
			// Example: 4.5 units away gives 1.5, which stays in range for an attackRange of 2.
			float distance = Vector3.Distance(_compTroopObject.cachedTransform.localPosition, new Vector3(_compTroopObject.targetObject.attackablePosition.x, 0.0f, _compTroopObject.targetObject.attackablePosition.z));
            distance-= 3f;
			if (distance > _compTroopObject.troopObject.attackRange ) 
			{
				// During replay, leaving the state on range is left to the recorded commands. The
				// troop stays here and only skips this frame.
				if(Main.instance.gameMode != Main.GameModeType.REPLAY)
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
				}
				return;
			}

			// originalTarget is the target that was held before CheckPath switched to a blocking
			// wall. If it has died, attacking the wall no longer serves a purpose.
			if(_compTroopObject.originalTarget != null)
			{
				if(!_compTroopObject.originalTarget.isAlive)
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
					return;
				}
            }
            if (!_compTroopObject.targetObject.isTargetable && Main.instance.gameMode != Main.GameModeType.REPLAY)
            {
                // Slimes keep attacking a target that is not targetable. Every other troop cancels
                // and looks for a new target.
                if (_compTroopObject.troopObject is TroopObjectSlime)
                {
                    //슬라임은 타겟이 배리어 일 경우 무시하고 때림.
                }
                else
                {
                    _compTroopObject.CancelAttack();
                    _compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, true);
                    return;
                }
            }

			// Starts a new swing: the timer goes back to zero and the hit flag is cleared before
			// the coroutine starts counting.
			if (_attackAccTime >= _attackInterval)
			{
				_attackAccTime = 0.0f;
                _attackTrigger = false;
                _compTroopObject.StartCoroutine(AccumulateDeltaTime());

				if(!_compTroopObject.targetObject.isAlive)
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
				}
			}
			else if(_attackAniTime < _attackAccTime && !_attackTrigger)
			{
				// Deals the hit of the current swing on the first frame on which the elapsed time
				// passes the hit delay. Example: with a delay of 0.4 and an interval of 1.0, the
				// hit lands just after 0.4 seconds and the next swing starts once the time passes
				// 1.0.
				_attackTrigger = true;
				//슬라임 특수공격
				if(_compTroopObject.troopObject is TroopObjectSlime && !slimeAttack)
				{
					if(!_compTroopObject.targetObject.isTargetable)
					{
						_compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, true);
						return;
					}
					slimeAttack = true;
				}
				
				// Runs only if the slime check above did not leave the state.
				_compTroopObject.Attack ();
				
			}
		}
		
		public override void Exit ()
		{
			// Leaving the state by any transition cancels an attack that is still pending.
			_compTroopObject.CancelAttack ();
		}
	}
}
