/*
 * Walks builders and villagers back to the town hall door and hides them on arrival. Troops of
 * other types do nothing in this state. The town hall is looked up once, in the constructor, and
 * the constructor also marks the troop as not alive. Enter raises the speed to 7 and asks for a
 * path to the door. The path comes back through a callback tagged with a token, and _waiting holds
 * Act back until that path has arrived.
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
	public class ComebackTownHall : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;

		public ComebackTownHall(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.COMEBACK_TOWNHALL;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
            // Cached once. Each Enter uses this reference.
            _townHall = _myPlayerData.bgData.cachedBgTownHall;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
            // Runs when the state object is built, not when the state is entered.
            _compTroopObject.isAlive = false;
		}
		
		private const float TimeIntervalMin = 3.0f;
		private const float TimeIntervalMax = 5.0f;
		bool _waiting = false;
		bool _fromBarrack = false;
        BgObject _townHall = null;
		/// <summary>
		/// Token of the pending path request. Exit resets it to -1 so that a late path is ignored.
		/// </summary>
		int _token 							= -1;

        bool _disappear = false;
		float _elapsedTime = 0.0f;

		public override void Enter ()
		{
			if(_troopObject.troopType == TroopType.BUILDER || _troopObject.troopType == TroopType.VILLAGER)
			{
				_compTroopObject.SetSpeed(7.0f);
				_elapsedTime = 0.0f;
                //field에서 돌아가는 boy/girl/villager은 모두 타운홀로 돌아옴.
                SetTownHallPosition();
			}
		}

		public override void Act (params object[] args)
		{
			if(_troopObject.troopType == TroopType.BUILDER || _troopObject.troopType == TroopType.VILLAGER)
			{          
				// _waiting stays true until FoundPath runs. This keeps the troop from being hidden
				// at the spot it was standing on.
				if(!_waiting && _compTroopObject.IsReachedDestination())
				{
					_compTroopObject.Stop();
					// Set on arrival together with the deactivation.
					_disappear = true;
					_compTroopObject.gameObject.SetActive(false);
				}
			}

		}

		public override void Exit ()
		{
			_token = -1;
		}
		
        void SetTownHallPosition()
        {
			if(_troopObject.troopType == TroopType.BUILDER || _troopObject.troopType == TroopType.VILLAGER)
			{
				_waiting = true;
				_compTroopObject.Stop();
				// The door position is turned into a ground position before it is used as the
				// destination.
				Vector3 targetPosition 							= Main.instance.quarterMapSubController.GetGroundPosition(_townHall.compBgObject.doorPos);
				_compTroopObject.SetTargetByPosition(targetPosition);
				_token 											= _compTroopObject.FindPath(FoundPath);
            }   
        }

		void FoundPath(int token, List<Vector3> path)
		{
			// A reply whose token differs from the latest request, or that arrives after Exit, is
			// dropped.
			if(_token == token)
			{
				_waiting = false;
				_compTroopObject.SetPath(path);
				_compTroopObject.Move();
			}
		}
	}
}
