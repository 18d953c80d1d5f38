/*
 * Archer tower that fires pooled shots from whichever of its emitter points lies nearest the
 * target. Init collects up to eight emitter positions. AttackTarget caches the chosen point and
 * searches again only when the target's attackable position changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using Player.Bg.States;
using Player.Troop;

public sealed class CompBgArcherTower : CompBgDefense
{
	private BgArcherTower _bgArcherTower;
	
	private Vector3 _lastAttackPos;
	private Vector3 _lastEffectStartPoint;
	/// <summary>
	/// World positions of whichever children effectposition/00 to effectposition/07 exist, in index
	/// order.
	/// </summary>
	private List<Vector3> _effectStartPoints = new List<Vector3>();
	
	//! Init
	public override void Init(Player.Bg.BgObject bgObject)
	{
		_bgArcherTower = bgObject as BgArcherTower;
		base.Init(bgObject);
		
		_lastAttackPos = Vector3.zero;
		
		if(resourceGo.transform.Find("effectposition") != null)
		{
			for(int nIdx = 0 ; nIdx < 8 ; ++nIdx)
			{
				string effecPositionString = "effectposition/0" + nIdx;
				Transform effecPosition = resourceGo.transform.Find(effecPositionString);
				if(effecPosition != null)
				{
					_effectStartPoints.Add(effecPosition.position);
				}
			}
		}
	}
	
	//!---------------------------------------------------------------------------
	//! CompBgArcherTower
	//!---------------------------------------------------------------------------
	protected override void AttackTarget()
	{
		// The search is repeated only when the target point has moved, so a stationary target
		// reuses the cached emitter.
		if(_lastAttackPos != _targetObject.attackablePosition)
		{
			//Cache last attack position
			_lastAttackPos = _targetObject.attackablePosition;
			
			Vector3 temp = Vector3.zero;
			float tempDistance = float.MaxValue;
			// Find the effect start position nearest to the target position
			for(int nIdx = 0 ; nIdx < _effectStartPoints.Count ; ++nIdx)
			{
				float distance = Vector3.Distance(_effectStartPoints[nIdx], _targetObject.attackablePosition);
				// Using <= lets a later point win a tie; with no emitters, the start point becomes
				// Vector3.zero.
				if(distance <= tempDistance)
				{
					tempDistance = distance;
					
					temp = _effectStartPoints[nIdx];
				}
			}
			_lastEffectStartPoint = temp;
		}
		
		// Shots spawn at one fifth scale, and a null from the pool skips the shot.
		GameObject effObj = JPool.instance.Spawn(_bgProductTable.shotName, _lastEffectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
		if (effObj != null)
		{
			CompShot shot = effObj.GetComponent<CompShot>();
			shot.Shoot(_bgObject, _targetObject);
		}
	} // AttackTarget

	//! OnDestroy
	protected override void OnDestroy()
	{
		_bgArcherTower = null;
		base.OnDestroy();
	}
} // CompBgArcherTower
