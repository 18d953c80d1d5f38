/*
 * Builds straight-line paths for flying heroes instead of running a path search, and hands each
 * path to the caller's callback one frame later. FindPath picks the goal from the current target
 * (a building or another attackable object) or from a bare destination, and stores each point with
 * z negated. It then starts CallEventAfterYield on the hero component. That coroutine waits one
 * frame and calls FoundPath, which negates z back, clears the stored callback and invokes it with
 * token 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Component;
using Player.Troop.FSM;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Hero;
using Player.Bg;
using RenriVo.AssistantSystem.PathFinder;

namespace Player.Hero.Handler
{
	
	public class AirFindTargetHero : FindTargetHandler
	{
		/// <summary>
		/// Largest random turn, in degrees either way, applied to the approach direction around a
		/// building.
		/// </summary>
		const float AIR_SPREAD_ANGLE = 15.0f;

		PathFinder.FindPathFinished _findPathFinished;
		/// <summary>
		/// Matched against the token in FoundPath; FindPath returns 0 and the coroutine delivers 0.
		/// </summary>
		protected int _token = 0;

		public AirFindTargetHero(BaseHeroObject baseHeroObject):base(baseHeroObject){}
		
		public override int FindPath(PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1 )
		{
			// An inactive hero gets no path and no callback.
			if(!_compHeroObject.gameObject.activeSelf) return 0;

			_findPathFinished = findPathCompleteEvent;
			float radius = _compHeroObject.baseHeroObject.heroProductTable.attackRange * 2;
			List<Vector3> path = new List<Vector3>();
			Vector3 targetPosition = Vector3.zero;
			_compHeroObject.IsMoveableTarget = false;

			if(_compHeroObject.targetObject is BgObject)
			{
				targetPosition = (_compHeroObject.targetObject as BgObject).compBgObject.centerPoint;
				path.Add(new Vector3(_compHeroObject.transform.position.x, 0.0f, -_compHeroObject.transform.position.z));
				Vector3 dir = (_compHeroObject.transform.position - targetPosition).normalized;
				// The approach point sits radius away from the centre on the hero's side. For
				// example, attackRange 3 gives radius 6, so a hero due east of a centre at
				// (20,0,-20) lands near (26,0,-20), turned by up to 15 degrees.
				dir = Quaternion.AngleAxis(Random.Range(-AIR_SPREAD_ANGLE,AIR_SPREAD_ANGLE),Vector3.up) *dir;
				// Within radius the path holds only the start point.
				if(Vector3.Distance(_compHeroObject.transform.position, targetPosition) > radius)
				{
					Vector3 evalutePosition = new Vector3(targetPosition.x,0,targetPosition.z) + dir*radius;

					// The clamps keep the point within 1..41 on x and -41..-1 on z before z is
					// negated.
					path.Add(new Vector3(Mathf.Clamp(evalutePosition.x,1f,41f),0,-Mathf.Clamp(evalutePosition.z,-41f,-1f)));
				}
			}
			else if(_compHeroObject.targetObject != null)
			{
				targetPosition = _compHeroObject.targetObject.attackablePosition;
				path.Add(new Vector3(_compHeroObject.transform.position.x, 0.0f, -_compHeroObject.transform.position.z));
				path.Add(new Vector3(targetPosition.x, 0.0f, -targetPosition.z));
				_compHeroObject.IsMoveableTarget = true;
			}
			else if(_compHeroObject.targetPosition != Vector3.zero)
			{
				// No target. move to the destination
				targetPosition = _compHeroObject.targetPosition;
				path.Add(new Vector3(_compHeroObject.transform.position.x,0.0f, -_compHeroObject.transform.position.z));
				path.Add(new Vector3(targetPosition.x,0.0f, -targetPosition.z));
			}

			if(_findPathFinished != null)
			{
				_compHeroObject.StartCoroutine(CallEventAfterYield(path));
			}

			return 0;

		}

		public IEnumerator CallEventAfterYield(List<Vector3> path)
		{
			yield return null;
			FoundPath(0,path);
		}

		private void FoundPath(int token,List<Vector3> path)
		{
			if(_token == token)
			{
				for (int ii=0; ii<path.Count; ++ii)
				{
					Vector3 v = path[ii];
					path[ii] = new Vector3(v.x,v.y,-v.z);
				}

				if(_findPathFinished != null)
				{
					// Copied to a local so the field can be cleared first; a FindPath issued from
					// inside the callback then keeps its new callback.
					PathFinder.FindPathFinished finished = _findPathFinished;
					// Cleared before delivery so each request fires its callback only once.
					_findPathFinished = null;
					finished(token, path);
				}
			}
		}

	}
}
