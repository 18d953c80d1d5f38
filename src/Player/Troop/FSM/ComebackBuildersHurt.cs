/*
 * Sends a builder back to its builder's hut and hides it once it arrives. Troops of other types do
 * nothing in this state. Enter asks for a path to the hut's ground centre, and the path comes back
 * through a callback tagged with a token. The _waiting flag keeps Act from treating the old
 * destination as reached before the new path arrives. When the builder was working on an external
 * object, it is moved straight to the hut and hidden without walking.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.FSM;
using Player.Component;
using Player.Troop;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Bg;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Troop.FSM
{
	public class ComebackBuildersHurt : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;

		public ComebackBuildersHurt(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.COMEBACK_BUILDERSHURT;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
		}
		
		private const float TimeIntervalMin = 3.0f;
		private const float TimeIntervalMax = 5.0f;
		bool _waiting = false;
		bool _fromBarrack = false;
		/// <summary>
		/// Token of the path request still pending. Exit resets it to -1, so a path that arrives
		/// after the state has been left is ignored.
		/// </summary>
		int _token 							= -1;

		public override void Enter ()
		{
			if(_troopObject.troopType == TroopType.BUILDER)
			{
				// Without a hut, Enter starts no move and _waiting stays false.
				if(_troopObject.compTroopObject.myBuildersHut != null)
				{
					SetTargetPosition();
				}
			}
		}

		public override void Act (params object[] args)
		{
			if(_troopObject.troopType == TroopType.BUILDER)
			{
				// Stops the troop and deactivates its GameObject on arrival.
				if(!_waiting && _compTroopObject.IsReachedDestination())
				{
					_compTroopObject.Stop();
					_compTroopObject.gameObject.SetActive(false);
					return;
				}
			}

		}

		public override void Exit ()
		{
			_token = -1;
		}
		
		void SetTargetPosition()
		{
			if(_troopObject.troopType == TroopType.BUILDER)
			{
				// Set before the path request is made, and cleared in FoundPath.
				_waiting = true;
				_compTroopObject.Stop();
				Vector3 targetPosition = Main.instance.quarterMapSubController.GetGroundPosition(_troopObject.compTroopObject.myBuildersHut.compBgObject.centerPoint);
				if(_troopObject.compTroopObject.targetWorkBgObject != null)
				{
					BgExternalObject bgExternalObject = _troopObject.compTroopObject.targetWorkBgObject as BgExternalObject;
					if(bgExternalObject != null)
					{
						// The builder is moved straight to the hut point and hidden. No path is
						// requested, and _waiting stays true.
						_compTroopObject.cachedTransform.position 	= targetPosition;
						_compTroopObject.Stop();
						_compTroopObject.gameObject.SetActive(false);
						return;
					}
				}
				_compTroopObject.SetTargetByPosition(targetPosition);
				_token = _compTroopObject.FindPath(FoundPath);
			}
		}

		void FoundPath(int token, List<Vector3> path)
		{
			// Only the reply to the latest request is used.
			if(_token == token)
			{
				_waiting = false;
				// The work object is cleared only when the walk home actually starts.
				_compTroopObject.targetWorkBgObject 		= null;
				_compTroopObject.SetPath(path);
				_compTroopObject.Move();
			}
		}
	}
}
