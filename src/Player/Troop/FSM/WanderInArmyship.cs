/*
 * Makes a troop roam inside its own army building: it picks a random point near the building's
 * center, paths there, idles for 3 to 5 seconds on arrival, and repeats. Enter switches the troop
 * to the AIR find handler before picking the first point. The _waiting flag is set while the troop
 * idles and cleared by FoundPath, so each arrival starts one pause. Exit stops all coroutines and
 * drops the pending path token.
 */
using System.Collections;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Controller;
using Player.Bg;
using Player.Component;
using UnityEngine;

namespace Player.Troop.FSM 
{
	public class WanderInArmyship : State<TroopTransitionType, TroopStateType>
	{
		private const float TimeIntervalMin = 3.0f;
		private const float TimeIntervalMax = 5.0f;
		private CompTroopObject _compTroopObject;
		private TroopObject _troopObject;
		private PlayerData _myPlayerData;
		private bool _waiting;
		private int _token = -1;
		
		public WanderInArmyship (CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.WANDER_IN_ARMYSHIP;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
		}

		public override void Enter ()
		{
			_compTroopObject.ChangeFindHandler (Player.Component.Interface.FindTargetHandlerType.AIR);
			SetNewPosition ();
		}
		
		public override void Act (params object[] args)
		{
			// _waiting stops a second pause coroutine from starting while one is already waiting.
			if (!_waiting && _compTroopObject.IsReachedDestination ()){
				_compTroopObject.StartCoroutine (SetNewPositionInterval ());
			}
		}
		
		public override void Exit ()
		{
			_compTroopObject.StopAllCoroutines ();
			_compTroopObject.Stop ();
			// With the token reset to -1, path callbacks that arrive after exit no longer match.
			_token = -1;
		}
		
		private IEnumerator SetNewPositionInterval ()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle ();
			_compTroopObject.Stop ();
			
			_waiting = true;
			yield return new WaitForSeconds (Random.Range (TimeIntervalMin, TimeIntervalMax));
			SetNewPosition ();
		}

		private void SetNewPosition ()
		{
			// Without an army building or its component, no target is set and the troop stays
			// where it is.
			if (_troopObject.myBgArmy != null && _troopObject.myBgArmy.compBgObject != null) {
				
				var radiusX = _troopObject.myBgArmy.bgResourceTable.tileSize / 2;

				var bgObjectCenterWorldPos = Main.instance.quarterMapSubController.GetGroundPosition (_troopObject.myBgArmy.compBgObject.centerPoint);

				// The offset range is lopsided; e.g. a radiusX of 3 gives x and z in [-2.2, 2.6]
				// around the center.
				float minPos = radiusX - 0.8f;
				float maxPos = radiusX - 0.4f;

				var randomPos = new Vector3(Random.Range(-minPos, maxPos), 0, Random.Range(-minPos, maxPos));

				_compTroopObject.SetTargetByPosition (bgObjectCenterWorldPos + randomPos);

				_token = _compTroopObject.FindPath (FoundPath, true);
			}
		}

		private void FoundPath (int token, System.Collections.Generic.List<UnityEngine.Vector3> path)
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
