/*
 * Moves a troop to a set position along a path it requests, then either hands over to the attack
 * transition or goes idle and reports arrival. Enter requests the path under a token, and
 * FoundPath applies a result only if its token is the latest and the state is still waiting. Act
 * polls for arrival and latches once it arrives.
 */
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
	public class MoveToPosition : BaseTroopFSM
	{
		private int _token;
		private bool _waitingForPath = false;
		private bool isReached = false;
        private Vector3 _cachedPosition = Vector3.zero;

        public MoveToPosition (CompTroopObject compTroopObject) : base (compTroopObject)
		{
			stateId = TroopStateType.MOVE_TO_POSITION;
		}

		public override void Enter ()
		{
            // A zero targetPosition is read as no new target, so the position cached on an earlier
            // entry is restored instead.
            if(_compTroopObject.targetPosition != Vector3.zero)
			    _cachedPosition = _compTroopObject.targetPosition;
            else
                _compTroopObject.SetTargetByPosition(_cachedPosition);

            isReached = false;

			_waitingForPath = true;
			// The returned token marks this request; FoundPath drops callbacks that carry any
			// other token.
			_token = _compTroopObject.findTargetHandler.FindPath(FoundPath, false, 2);
		}
		
		public override void Act (params object[] args)
		{
			if (isReached)
				return;
			
			// isReached latches, so the transition or the reached handler fires only once per
			// entry.
			if (_compTroopObject.IsReachedDestination ()){
				isReached = true;

                if (_compTroopObject.targetObject != null)
                {
                    _compTroopObject.fsm.PerformTransition(TroopTransitionType.REACHED_TARGET, true);
                }
                else
                {
                    _compTroopObject.compTroopAnimatorInterface.PlayIdle ();
					_compTroopObject.onTargetReachedHandler (_compTroopObject);
				}
			}
		}

		public override void Exit ()
		{
			// Clearing the flag makes path results that arrive after exit be ignored.
			_waitingForPath = false;
			_compTroopObject.Stop ();
		}

		public void FoundPath (int token, List<Vector3> path)
		{
			if (!_waitingForPath || token != _token)
				return;

			CheckPath(ref path);
			_compTroopObject.SetPath (path);
			_compTroopObject.Move ();
		}

		private bool IsWallOnPath (ref List<Vector3> _path)
		{
			// The check starts at index 1, skipping the first point. Coordinates are truncated
			// before doubling; e.g. (3.7, 0, -2.6) gives tile (6, 4). Any penalty other than 1
			// counts as a wall.
			for(int i = 1; i < _path.Count; i++)
			{
				var pos = _path[i];

				int x = (int)pos.x;
				int y = (int)-pos.z;

				var index = Main.instance.quarterMapSubController.pathFinder.GetPenalty(x * 2, y * 2);

				if (index != 1)
					return true;
			}

			return false;
		}
	}
}
