/*
 * Keeps a builder troop working at its targetWorkBgObject. For a BgExternalObject, the builder is
 * placed at that object's dummyBuilderPos and plays its attack animation, and isStart is cleared
 * so it does nothing more. For other objects it moves between inner positions 0 and 1 in turn. On
 * each arrival it faces the building's center, plays the attack animation for 7 to 10 seconds, and
 * then moves again. The pause coroutine's handle is kept so that any new pause, or an outside call
 * to SetNewPosition, stops the one already pending. Troops that are not builders never set
 * isStart, so Act does nothing for them.
 */
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using Player.Bg;
using Player.Component;
using UnityEngine;

namespace Player.Troop.FSM 
{
	public class WorkBgTarget : State<TroopTransitionType, TroopStateType>
	{
		private const float TimeIntervalMin = 7.0f;
		private const float TimeIntervalMax = 10.0f;
		private CompTroopObject _compTroopObject;
		private TroopObject _troopObject;
		private PlayerData _myPlayerData;
		private bool _waiting;
		private bool _fromBarrack;
		public bool isStart = false;
		private int _token = -1;
		private Coroutine _coroutineForSetNewPositionInterval;
		public int randomIndex = 0;

		public WorkBgTarget (CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.WORK_BG_TARGET;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;

			_compTroopObject = compTroopObject;
		}

		public override void Enter ()
		{
			// Only builders start; for other troops, isStart stays false and every Act returns at
			// once.
			if (_troopObject.troopType == TroopType.BUILDER)
			{			   
					isStart = true;
					_compTroopObject.Stop();
					SetNewPosition ();
			}
		}
		
		public override void Act (params object[] args)
		{
			if(!isStart)
			{
				return;
			}
			// _waiting is set by the pause and cleared only by FoundPath, so a single arrival
			// starts at most one pause.
			if (_troopObject.troopType == TroopType.BUILDER && !_waiting &&  _compTroopObject.IsReachedDestination ())
			{
				if(_coroutineForSetNewPositionInterval != null)
				{
					_compTroopObject.StopCoroutine(_coroutineForSetNewPositionInterval);
					_coroutineForSetNewPositionInterval = null;
				}
				_coroutineForSetNewPositionInterval = _compTroopObject.StartCoroutine (SetNewPositionInterval ());
			}
		}
		
		public override void Exit ()
		{
			// Exit does not stop the pause coroutine; with isStart cleared, its final
			// SetNewPosition call returns without moving the troop.
			isStart = false;
			_token = -1;
		}
		
		private IEnumerator SetNewPositionInterval ()
		{
			_waiting = true;
			_compTroopObject.Stop ();
			_compTroopObject.cachedTransform.LookAt(_troopObject.compTroopObject.targetWorkBgObject.compBgObject.centerPoint);
			_compTroopObject.compTroopAnimatorInterface.PlayAttack ();
			
			yield return new WaitForSeconds (Random.Range (TimeIntervalMin, TimeIntervalMax));
			SetNewPosition ();
		}
		
		public void SetNewPosition ()
		{
			// Any pending pause is stopped first, so an outside call is not followed by a second
			// move when that pause's wait ends.
			if(_coroutineForSetNewPositionInterval != null)
			{
				_compTroopObject.StopCoroutine(_coroutineForSetNewPositionInterval);
				_coroutineForSetNewPositionInterval = null;
			}

			if(!isStart)
			{
				return;
			}

			if (_troopObject.troopType == TroopType.BUILDER &&  _troopObject.compTroopObject.targetWorkBgObject != null)
			{

				var externalObj = _troopObject.compTroopObject.targetWorkBgObject as BgExternalObject;
		
				var bgObjectCenterWorldPos = Vector3.zero;

				if (externalObj != null)
				{
					// Clearing isStart here makes later Acts and SetNewPosition calls do nothing,
					// leaving the builder fixed at dummyBuilderPos.
					isStart = false;
					bgObjectCenterWorldPos = externalObj.dummyBuilderPos;
					_compTroopObject.cachedTransform.position = bgObjectCenterWorldPos;
					_compTroopObject.cachedTransform.LookAt (bgObjectCenterWorldPos);
					_compTroopObject.Stop ();
					_compTroopObject.compTroopAnimatorInterface.PlayAttack ();

					if(!_compTroopObject.isRenderer)
						_compTroopObject.isRenderer = true;
				}
				else
				{
					bgObjectCenterWorldPos = Main.instance.quarterMapSubController.GetGroundPosition(_troopObject.compTroopObject.targetWorkBgObject.compBgObject.GetRandomInnerPosition(randomIndex));

					// randomIndex alternates: 0 is used and becomes 1, then 1 is used and becomes
					// 2, which the check below resets to 0.
					randomIndex++;

					// When a refresh is flagged, the builder is snapped onto the point at once and
					// the flag is cleared; a path to that point is still requested below.
					if(_compTroopObject.isRefreshBuilder)
					{
						_compTroopObject.isRefreshBuilder = false;
                        _compTroopObject.cachedTransform.position = bgObjectCenterWorldPos;
                        _compTroopObject.cachedTransform.LookAt(bgObjectCenterWorldPos);
                        _compTroopObject.Stop();
                        _compTroopObject.compTroopAnimatorInterface.PlayAttack();

                        if(!_compTroopObject.isRenderer)
						    _compTroopObject.isRenderer = true;
					}

					if(randomIndex > 1)
					{
						randomIndex = 0;
					}

					_compTroopObject.SetTargetByPosition (bgObjectCenterWorldPos);
					_token = _compTroopObject.FindPath (FoundPath, true);
				}
			}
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
