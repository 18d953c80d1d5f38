/*
 * Moves a troop from its army building toward its place and then hands it over through
 * REACHED_ARMYSHIP. A troop coming from a barrack first walks to a ground point and then through a
 * list of waypoints. At the end, a ground troop plays a jump animation while parented to the
 * animated object, and an air troop hands over at once. A troop not from a barrack idles for 3 to
 * 5 seconds at each arrival before handing over. Each move goes through a coroutine that changes
 * the search handler, waits a frame and requests a path. A token ignores replies to older
 * requests, and _waiting holds Act back meanwhile.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Controller;
using RenriVo.AssistantSystem.FSM;
using RenriVo.Manager;
using Player.Common.Interface;
using Player.Component;
using Player.Troop;
using Player.Component.Interface;

namespace Player.Troop.FSM 
{
	public class FollowArmyship : State<TroopTransitionType, TroopStateType>
	{
		CompTroopObject _compTroopObject = null;
		TroopObject _troopObject = null;
		PlayerData _myPlayerData = null;

		public FollowArmyship(CompTroopObject compTroopObject)
		{
			stateId = TroopStateType.FOLLOW_ARMYSHIP;
			_myPlayerData = compTroopObject.troopObject.troopData.playerData;
			_troopObject = compTroopObject.troopObject;
			_compTroopObject = compTroopObject;
			// Troops not from a barrack always use the air search handler.
			if(!_compTroopObject.fromBarrack)
			{
				_compTroopObject.ChangeFindHandler(FindTargetHandlerType.AIR);
			}
		}
		
		private const float TimeIntervalMin = 3.0f;
		private const float TimeIntervalMax = 5.0f;
		bool _waiting = false;
		/// <summary>
		/// Jump animation. It is set by Jump, and Act watches it to notice when the jump has
		/// finished.
		/// </summary>
		Animation ani;
		int _token = -1;

		/// <summary>
		/// Waypoints still to visit. Act removes each one once its move has been started.
		/// </summary>
		List<Vector3> dummyPath = new List<Vector3>();
		public override void Enter ()
		{
			if(_compTroopObject.fromBarrack)
			{
				if(_compTroopObject.troopProductTable.isGroundTroop)
				{
					// Ground and air troops are given the same waypoint list. They differ only in
					// the search handler used for the first leg to the ground point.
					dummyPath = _troopObject.myBgArmy.dummyAirPosList;
					_compTroopObject.StartCoroutine (SetDummyPosition (FindTargetHandlerType.GROUND, Main.instance.quarterMapSubController.GetGroundPosition (_troopObject.myBgArmy.dummyGroundPos)));

				}
				else
				{
					dummyPath = _troopObject.myBgArmy.dummyAirPosList;
					_compTroopObject.StartCoroutine (SetDummyPosition (FindTargetHandlerType.AIR, Main.instance.quarterMapSubController.GetGroundPosition (_troopObject.myBgArmy.dummyGroundPos)));
				}
			}
			else
			{
				SetNewPosition();
			}
		}

		public override void Act (params object[] args)
		{
			// Once the jump animation stops, the troop goes back under the common troop parent
			// before the jump object is destroyed, so that it is not destroyed along with it.
			if(ani != null && !ani.isPlaying)
			{
				_compTroopObject.cachedTransform.parent = ResourceManager.instance.troopObjectsParent;
				UnityEngine.Object.Destroy(ani.gameObject.transform.parent.gameObject);
				SetNewPosition();
			}
			if(!_waiting && _compTroopObject.IsReachedDestination() && _compTroopObject.gameObject.activeSelf)
			{
				if(_compTroopObject.fromBarrack)
				{
					if(dummyPath.Count == 0)
					{
						// Cleared first, so that the following arrivals take the path not from a
						// barrack.
						_compTroopObject.fromBarrack = false;
						if(_compTroopObject.troopProductTable.isGroundTroop)
						{
							_compTroopObject.StartCoroutine(Jump());
						}
						else
						{
							SetNewPosition();
						}
					}
					else
					{
						// The first waypoint is read before it is removed. The coroutine keeps the
						// position it was given.
						_compTroopObject.StartCoroutine (SetDummyPosition (FindTargetHandlerType.AIR, Main.instance.quarterMapSubController.GetGroundPosition (dummyPath[0])));
						dummyPath.RemoveAt(0);

					}
				}
				else
				{
					_compTroopObject.StartCoroutine(SetNewPositionInterval());
				}
			}
		}

		public override void Exit ()
		{
			_token = -1;
		}

		IEnumerator SetNewPositionInterval()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();
			_compTroopObject.Stop();
			// Blocks Act from starting more coroutines while the troop is waiting.
			_waiting = true;
			yield return new WaitForSeconds( UnityEngine.Random.Range (TimeIntervalMin, TimeIntervalMax) );
			SetNewPosition();
		}

		//점프
		IEnumerator Jump ()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();
			_compTroopObject.Stop();
			_waiting = true;
			yield return null;		//한프레임 쉬어줌. Stop()과 같이 처리할때 끊기는 현상때문에..
			GameObject jumpGo = Main.instance.buildController.CreateJumpAniObject(_compTroopObject.cachedTransform.position);
			if(jumpGo != null)
			{
				ani = jumpGo.GetComponentInChildren<Animation>();
				// Plays once at double speed, so that isPlaying becomes false and Act can finish
				// the jump.
				ani ["troopjump"].wrapMode = WrapMode.Once;
				ani ["troopjump"].speed = 2.0f;
				// While parented to the animated transform, the troop moves with the jump.
				_compTroopObject.cachedTransform.parent = ani.gameObject.transform;
			}
		}

		IEnumerator SetDummyPosition(FindTargetHandlerType type, Vector3 pos)
		{
			// Set before the frame wait, so that Act does not see the old destination as reached
			// in the meantime.
			_waiting = true;
			_compTroopObject.ChangeFindHandler(type);
			yield return null;		//한프레임 쉬어줌. Stop()과 같이 처리할때 끊기는 현상때문에..
			_compTroopObject.SetTargetByPosition(pos);
			_token = _compTroopObject.FindPath(FoundPath);
		}

		void SetNewPosition()
		{
			// Leaves the state. This is how it hands over after idling, after a jump, or at the
			// end of an air troop's waypoints.
			_compTroopObject.fsm.PerformTransition (TroopTransitionType.REACHED_ARMYSHIP, true);
		}
		
		void FoundPath(int token, List<Vector3> path)
		{
			// A reply from an older request, or one that arrives after Exit, is ignored.
			if(_token == token)
			{
				_waiting = false;

				_compTroopObject.SetPath(path);
				_compTroopObject.Move();
			}
		}
	}
}
