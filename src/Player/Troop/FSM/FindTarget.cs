/*
 * Looks for a target and a path to it, then moves to the follow state through FOUND_TARGET. Enter
 * clears the target and, outside replays, asks the troop's search handler to look across unlimited
 * range. If the search finds nothing, it tries again every 0.3 seconds while the troop is active.
 * Once a target is found, a path is requested. The finished path is checked for walls on ground
 * attackers, and its last point is then adjusted before it is handed to the troop.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using RenriVo.Controller;
using Player.Component;
using Player.Troop;
using Player.Bg;
using Player.Component.Interface;
using Player.Common.Interface;
using RenriVo.AssistantSystem.J;


namespace Player.Troop.FSM
{
	public class FindTarget : BaseTroopFSM
	{
		bool _isTargetFound = false;
		bool _isPathFound = false;
        /// <summary>
        /// Seconds to wait before searching again after a search has found nothing.
        /// </summary>
        float DELAY_TIME = 0.3f;
        public FindTarget(CompTroopObject compTroopObject) : base(compTroopObject)
		{
			stateId = TroopStateType.FIND_TARGET;
            isFirstSearching = true;
		}
		
		public override void Enter ()
		{
			_compTroopObject.targetObject = null;
			_isTargetFound = false;
			_isPathFound = false;


			RenriVo.Controller.Main.GameModeType gameMode = RenriVo.Controller.Main.instance.gameMode;


			// In replays, targets come from the recorded commands, so no search is made here.
			if(gameMode == Main.GameModeType.REPLAY)
			{
				return;
			}

			if (_compTroopObject.troopObject.isDeploy) 
			{		
				if(_compTroopObject.findTargetHandler != null)
				{
					_compTroopObject.SearchTarget(_compTroopObject.transform.localPosition, float.MaxValue, FoundTarget);
				}
				else
				{
					//셈마을에는 FindTargetHandler가 없음. 사냥에도 없슴.
				}
			} 
		}
		
		/// <summary>
		/// Set only in the constructor. OnTargeted is therefore sent once for the whole life of
		/// this state object, on its first successful path.
		/// </summary>
		bool isFirstSearching = false;

		public override void Act (params object[] args)
		{
		}
		
		public override void Exit ()
		{
			// Makes the troop visible again when the search ends.
			if(_compTroopObject != null && !_compTroopObject.isRenderer)
			{
				_compTroopObject.isRenderer = true;
			}
		}
		
		void FoundTarget(bool isFound)
		{
			if(isFound)
			{
				_isTargetFound = true;
				_compTroopObject.FindPath(FoundPath, !_compTroopObject.isAttacker || _compTroopObject.troopObject is TroopObjectSlime);
			}
			else
			{
				if(_compTroopObject.gameObject.activeSelf)
				{
					// Retries only while the GameObject is active, because coroutines need an
					// active object.
					_compTroopObject.StartCoroutine(WaitTarget());
				}
			}
		}
        System.Collections.IEnumerator WaitTarget()
        {
            yield return new WaitForSeconds(DELAY_TIME);
            
            // A troop deactivated during the wait is not searched for again.
            if (_compTroopObject.gameObject.activeSelf)
            {
                Enter();
            }
        }

		void FoundPath(int token, List<Vector3> path)
		{
			if(_troopObject == null || _compTroopObject == null)
			{
				return;
			}
			// Only ground attackers other than slimes are checked for walls. A false result from
			// CheckPath means the path was null or the troop was sent to another wall.
			if(_compTroopObject.isAttacker && _compTroopObject.isGroundType && !(_compTroopObject.troopObject is TroopObjectSlime) && !CheckPath(ref path))
			{
				_compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, true);
				return;
			}
			if(isFirstSearching)
			{
				isFirstSearching = false;
				if( _compTroopObject.targetObject != null )
				{
					_compTroopObject.targetObject.OnTargeted();
				}
			}
			
			//슬라임 마지막 패스를 센터에서 외곽으로 수정함.
			if(_compTroopObject.troopObject is TroopObjectSlime)
			{
				// Builds a two-point path from the troop to the target when the found path is too
				// short to have a separate last point.
				if(path.Count < 2)
				{
					path.Clear();
					path.Add(_compTroopObject.attackablePosition);
					path.Add(_compTroopObject.targetObject.attackablePosition + new Vector3(-1f, 0f , -1f));
				}
				if(_compTroopObject.targetObject is BgObject)
				{
					// A slime ends at the centre of a map object, offset by (-1, 0, -1), rather
					// than at the end point the path search chose.
					path[path.Count - 1] = (_compTroopObject.targetObject as BgObject).compBgObject.centerPoint + new Vector3(-1f, 0f ,-1f);
				}
				else
				{
					path[path.Count - 1] = _compTroopObject.targetObject.attackablePosition + new Vector3(-1f, 0f ,-1f);
				}
			}
			else
			{
				// Moves the end point by up to 0.15 in x and z, so that troops sent to the same
				// target do not end on exactly the same spot.
				path[path.Count - 1] = path[path.Count - 1] + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0f, UnityEngine.Random.Range(-0.15f, 0.15f));
			}
			_compTroopObject.SetPath(path);
			_compTroopObject.fsm.PerformTransition (TroopTransitionType.FOUND_TARGET, true);
		}
	}
}
