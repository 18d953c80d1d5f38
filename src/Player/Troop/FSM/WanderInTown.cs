/*
 * Cycles a troop between random deploy positions and the town hall door. The loop runs: WANDER to
 * a random point; on arrival it becomes REACHED_TARGET, waits 1 s, and heads to the door as
 * COMEBACK. On reaching the door it becomes REACHED_TOWNHALL, and the next Act hides resourceGo
 * and sets STAY_TOWNHALL. After 1 s it becomes LEAVE_TOWNHALL and resourceGo is shown again; Act
 * then picks a new random point. Arrival is handled by the pause coroutine, while Act drives the
 * town hall steps. Exit bumps _run so that a pause already running stops at its wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using Player.Bg;
using Player.Component;
using UnityEngine;

namespace Player.Troop.FSM
{
	public class WanderInTown : State<TroopTransitionType, TroopStateType>
	{
		private const float TimeInterval = 1;
		private const int _intervalTownHall = 30;

		private CompTroopObject _compTroopObject;
		private TroopObject _troopObject;
		private PlayerData _myPlayerData;
		private bool _waiting;
		private BgObject _townHall;
		private float _alpha;
		private float _elapsedTime;
		private float _alphaTime =  0.8f;
		private int _token = -1;
		private int _run;

		/// <summary>
		/// This initial value is replaced at once, because Enter calls SetRandomPos, which sets
		/// WANDER.
		/// </summary>
		private CurrentState _cureentState = CurrentState.REACHED_TARGET;

		/// <summary>
		/// States of the wander loop, tracked apart from the FSM's own state.
		/// </summary>
		[Beebyte.Obfuscator.Skip]
		public enum CurrentState
		{
			WANDER,
			COMEBACK,
			REACHED_TOWNHALL,
			LEAVE_TOWNHALL,
			REACHED_TARGET,
			STAY_TOWNHALL
		}

		public WanderInTown (CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.WANDER_IN_ARMYSHIP;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			if(_myPlayerData.bgData.cachedBgTownHall != null)
			{
				_townHall =  _myPlayerData.bgData.cachedBgTownHall;
			}
			else
			{
				// Without a cached town hall, the first MISSIONTOWNHALL object is used; this needs
				// at least one to exist.
				_townHall = _myPlayerData.bgData.GetBgObjectsByBgType(BgType.MISSIONTOWNHALL).ElementAt(0);
			}
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;

		}

		public override void Enter ()
		{
			SetRandomPos();
		}

		public override void Act (params object[] args)
		{
			if (!_waiting && _compTroopObject.IsReachedDestination ()){
				_compTroopObject.StartCoroutine (SetNewPositionInterval ());
			}

			// REACHED_TOWNHALL lasts only one Act before becoming STAY_TOWNHALL, and
			// LEAVE_TOWNHALL ends once SetRandomPos sets WANDER.
			if(_cureentState == CurrentState.REACHED_TOWNHALL ||  _cureentState == CurrentState.LEAVE_TOWNHALL)
			{
				_elapsedTime += Time.deltaTime;
				if(_cureentState == CurrentState.REACHED_TOWNHALL)
				{
					_alpha = Mathf.Lerp(_alpha, 0, _elapsedTime / _alphaTime);
					_cureentState = CurrentState.STAY_TOWNHALL;
					_troopObject.resourceGo.SetActive(false);
				}

				if(_cureentState == CurrentState.LEAVE_TOWNHALL)
				{
					_alpha = Mathf.Lerp(_alpha, 1, _elapsedTime / _alphaTime);
					SetRandomPos();
				}
			}
		}
		
		public override void Exit ()
		{
			_waiting = false;
			_token = -1;
			_run++;
		}
		
		private IEnumerator SetNewPositionInterval ()
		{
			// The run number is captured so that, if Exit runs during the wait, the coroutine ends
			// instead of changing the state.
			var run = _run;
			_compTroopObject.Stop ();
			

			if(_cureentState == CurrentState.COMEBACK)
			{
				_alpha = 1;
				_elapsedTime = 0;
				_cureentState = CurrentState.REACHED_TOWNHALL;
			}

			if(_cureentState == CurrentState.WANDER)
			{
				_cureentState = CurrentState.REACHED_TARGET;
			}
			
			_waiting = true;
			yield return new WaitForSeconds (TimeInterval);
			if (run != _run)
				yield break;

			if(_cureentState == CurrentState.STAY_TOWNHALL)
			{
				_alpha = 0;
				_elapsedTime = 0;
				_troopObject.resourceGo.SetActive(true);
				_cureentState = CurrentState.LEAVE_TOWNHALL;
			}
			else if(_cureentState == CurrentState.REACHED_TARGET)
			{
				SetTownHallPosition();
			}
		}
		
		private void SetRandomPos ()
		{
			_cureentState = CurrentState.WANDER;
			var randomPos = Vector3.zero;
			// Attack missions pass the deploy area's size to the random pick; other modes pass 0
			// and 0.
			if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION) {
				var width = Main.instance.attackController.deployAreaWidth;
				var height = Main.instance.attackController.deployAreaHeight;
				randomPos = _myPlayerData.bgData.GetDeployRandomPos (width, height);
			} else {
				randomPos = _myPlayerData.bgData.GetDeployRandomPos (0, 0);
			}
			
			// A zero result counts as no position found: the state is WANDER, so the pause turns
			// it into REACHED_TARGET, and after 1 s the troop heads for the town hall instead.
			if (randomPos == Vector3.zero){
				_compTroopObject.StartCoroutine (SetNewPositionInterval ());
				return;
			}
			
			_troopObject.resourceGo.SetActive(true);
			_compTroopObject.SetTargetByPosition (randomPos);

			_token = _compTroopObject.FindPath (FoundPath, true);
		}

		private void SetTownHallPosition()
		{
			_cureentState = CurrentState.COMEBACK;
			// The door position of the town hall is converted to a ground position before it is
			// used as the target.
			var townHallPos = Main.instance.quarterMapSubController.GetGroundPosition(_townHall.compBgObject.doorPos);
			_troopObject.resourceGo.SetActive(true);
			_compTroopObject.SetTargetByPosition(townHallPos);

			_token = _compTroopObject.FindPath (FoundPath, true);
		}

		private void FoundPath (int token, List<Vector3> path)
		{
			if(_token == token)
			{
				_waiting = false;
				_compTroopObject.SetPath (path);
				_compTroopObject.Move ();
			}
		}
	}
}
