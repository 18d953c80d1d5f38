/*
 * Holds a troop for a random delay between zero and the configured fsmNextStateDelay, then
 * requests ENDED_WAITING_TIME.
 */
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Bg;
using Player.Component;
using UnityEngine;

namespace Player.Troop.FSM
{
	public class WaitNextState : BaseTroopFSM
	{
		private bool _foundTarget;
		private float remaining;
		private float endWaitingTime;

		public WaitNextState (CompTroopObject _compTroopObject) : base (_compTroopObject)
		{
			stateId = TroopStateType.WAIT_NEXT_STATE;
		}

		public override void Enter ()
		{
			remaining = 0f;
			// A new delay is drawn on every entry; if the draw is 0, the first Act transitions at
			// once.
			endWaitingTime = Random.Range(0.0f, ConfigDataTable.instance.fsmNextStateDelay);
		}
		
		public override void Act (params object[] args)
		{
			// Time builds up frame by frame; once it reaches the drawn delay, each Act requests
			// the transition.
			if (remaining < endWaitingTime)
				remaining += Time.deltaTime;
			else
				_compTroopObject.fsm.PerformTransition (TroopTransitionType.ENDED_WAITING_TIME, true);
		}

		public override void Exit ()
		{
		}
	}
}
