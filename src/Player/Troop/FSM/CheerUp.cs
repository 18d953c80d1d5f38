/*
 * Troop state that plays the cheer-up animation, counts frame time from zero on entry, and fires
 * ENDED_WAITING_TIME once more than 0.5 seconds have built up.
 */
using UnityEngine;
using Player.Component;

namespace Player.Troop.FSM
{
	public class CheerUp : BaseTroopFSM
	{
		float accTime;
		float waitingTime = 0.5f;
	
		public CheerUp(CompTroopObject compTroopObject) : base(compTroopObject)
		{
			stateId = TroopStateType.CHEER_UP;
			
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
		}

		override public void Enter()
		{
			_compTroopObject.compTroopAnimatorInterface.CheerUp();
			
			accTime = 0f;
		}
		
		override public void Act(params object[] args)
		{
			accTime += Time.deltaTime;
			
			// The comparison is strict, so with 0.2 s frames the transition fires on the third
			// Act, when the total reaches 0.6.
			if (accTime > waitingTime)
			{
				_compTroopObject.fsm.PerformTransition(TroopTransitionType.ENDED_WAITING_TIME, true);
			}
		}

		override public void Exit()
		{
		}
	}	
}
