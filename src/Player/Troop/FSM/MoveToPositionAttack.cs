/*
 * Keeps a stopped troop attacking its current target at a fixed interval, using a coroutine to
 * keep the time. Enter turns the troop to face the target on the horizontal plane, stops it, and
 * records an ATTACK command for replay. Each Act first checks the target: it must still be alive;
 * a movable target must also be within range, and for a fixed target the original target must
 * still be alive. If a check fails, the state moves to LOST_TARGET. Otherwise it runs the attack
 * cycle, in which Attack fires once per interval after the animation delay has passed.
 */
using System.Collections;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Bg;
using Player.Component;
using Player.Replay;
using UnityEngine;

namespace Player.Troop.FSM
{
	public class MoveToPositionAttack : BaseTroopFSM
	{
		private float _attackInterval;
		private float _attackAniTime;
		/// <summary>
		/// Starting at float.MaxValue makes the first Act after Init begin an attack cycle at once.
		/// </summary>
		private float _attackAccTime = float.MaxValue;
		private bool _attackTrigger;
		private float _attackIntervalWithdrawRate;

		public MoveToPositionAttack (CompTroopObject compTroopObject): base(compTroopObject)
		{
			stateId = TroopStateType.MOVE_TO_POSITION_ATTACK;

            _myPlayerData = compTroopObject.troopObject.troopData.playerData;
            _troopObject = compTroopObject.troopObject;
            _compTroopObject = compTroopObject;

            _attackIntervalWithdrawRate = 0;
			_attackInterval = _troopObject.troopProductTable.attackInterval;
			_attackAniTime = _troopObject.troopResourceTable.attackDelay;
			
			// An attackSpeedIncreaseRate above 1 shortens both times by the same share, with a
			// floor of 0.1; e.g. an interval of 1.0 at rate 1.2 becomes 1.0 - 0.2 = 0.8.
			_attackInterval = Mathf.Max (0.1f, _attackInterval - _attackInterval * (_troopObject.attackSpeedIncreaseRate - 1));
			_attackAniTime = Mathf.Max (0.1f, _attackAniTime - _attackAniTime * (_troopObject.attackSpeedIncreaseRate - 1));
		}

		public float attackIntervalWithdrawRate
		{
			get { return _attackIntervalWithdrawRate; }
			set { _attackIntervalWithdrawRate = value; }
		}

		public override void Init ()
		{
			base.Init();

			_attackAccTime = float.MaxValue;
		}
		
		public override void Enter ()
		{
			// set rotation
			if(_compTroopObject.targetObject != null)
			{
				var targetPosition = _compTroopObject.targetObject.attackablePosition;
				targetPosition.y = _compTroopObject.transform.localPosition.y;

				_compTroopObject.transform.LookAt(targetPosition);
			}

			_compTroopObject.Stop ();

			// Only the yaw is kept, so the troop stays upright whatever LookAt produced.
			_compTroopObject.transform.rotation = Quaternion.Euler(0, _compTroopObject.transform.rotation.eulerAngles.y, 0);

			ReplayManager.instance.Record (ReplayCommand.ATTACK, _compTroopObject, _compTroopObject.targetObject, _compTroopObject.transform.position);
		}
		
		public override void Act (params object[] args)
		{
			if (_compTroopObject.targetObject == null)
				return;
			
			if (!_compTroopObject.targetObject.isAlive)
			{
				_compTroopObject.CancelAttack ();

				// In replay mode the target is cancelled but no transition is issued from here.
				if(Main.instance.gameMode != Main.GameModeType.REPLAY)
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);

				return;
			}

			if (_compTroopObject.IsMoveableTarget == true)
			{
				float distance = Vector3.Distance (_compTroopObject.transform.localPosition, new Vector3(_compTroopObject.targetObject.attackablePosition.x, 0, _compTroopObject.targetObject.attackablePosition.z));
                // 2.0 is taken off the distance before the range test; e.g. a distance of 6
                // against a range of 4 becomes 4, which still counts as in range.
                distance -= 2.0f;
				//lost target if target is away from our attackable range

				if (distance > _compTroopObject.troopObject.attackRange)
				{
					if(Main.instance.gameMode != Main.GameModeType.REPLAY)
						_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);

					return;
				}
			}
			else
			{
				//  target is dead, then lost target
				if (_compTroopObject.originalTarget != null  &&  !_compTroopObject.originalTarget.isAlive)
				{
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
					return;
				}
			}

			// A new cycle resets the clock and re-arms the trigger; e.g. with interval 0.8 and
			// delay 0.3, Attack fires at about 0.3 s and the next cycle starts at about 0.8 s.
			if (_attackAccTime >= _attackInterval)
			{
				_attackAccTime = 0;
				_attackTrigger = false;

				_compTroopObject.StartCoroutine (AccumulateDeltaTime ());
				
				if (!_compTroopObject.targetObject.isAlive)
					_compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
			}
			else if (_attackAniTime < _attackAccTime && !_attackTrigger)
			{
				_attackTrigger = true;
				_compTroopObject.Attack ();
			}
		}

		public override void Exit ()
		{
			_compTroopObject.CancelAttack ();
		}

		private IEnumerator AccumulateDeltaTime ()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayAttack (OnAttackAnimFinished);

			// The loop stops once the clock passes the interval, so the next cycle is started by
			// Act's >= check, not here.
			while (_attackAccTime <= _attackInterval)
			{
				yield return null;

				_attackAccTime += Time.deltaTime;
			}
		}

		/// <summary>
		/// This method has no yield, so its body runs as soon as it is invoked: the troop plays
		/// idle, and null is returned.
		/// </summary>
		private IEnumerator OnAttackAnimFinished ()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle ();

			return null;
		}
	}
}
