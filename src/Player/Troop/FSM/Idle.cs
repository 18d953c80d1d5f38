/*
 * Parks a troop: it faces its target if it has one, plays the idle animation and stops. Nothing
 * happens per frame or on exit.
 */
using UnityEngine;
using RenriVo.AssistantSystem.FSM;
using Player.Component;
using Player.Troop;
using RenriVo.Controller;
using Player.Component.Interface;
using Player.Common.Interface;


namespace Player.Troop.FSM
{
	public class Idle : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;

		public Idle(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.IDLE;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
		}
		
		public override void Enter ()
		{
			if(_compTroopObject != null)
			{
				if(_compTroopObject.targetObject != null)
				{
					Vector3 target = _compTroopObject.targetObject.attackablePosition;
					// Unlike AttackTarget, this LookAt keeps the target's height, so the troop may
					// tilt toward it.
					_compTroopObject.transform.LookAt(target);
				}
				
				_compTroopObject.compTroopAnimatorInterface.PlayIdle();
				
				_compTroopObject.Stop();
			}
		}
		
		public override void Act (params object[] args)
		{
		}
		
		public override void Exit ()
		{
			
		}
	}
}
