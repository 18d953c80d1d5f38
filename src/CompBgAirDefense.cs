/*
 * Air defense tower that fires pooled shots at its current target from one fixed emitter point.
 * Init caches that point, and AttackTarget spawns a shot there, handing it the shooter and the
 * target.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using Player.Bg.States;
using Player.Troop;

public sealed class CompBgAirDefense : CompBgDefense
{
	private BgAirDefense _bgAirDefense;

	private Vector3 _effectStartPoint;

	//! Init
	public override void Init(Player.Bg.BgObject bgObject)
	{
		_bgAirDefense = bgObject as BgAirDefense;
		base.Init(bgObject);

		if(resourceGo.transform.Find("effectposition") != null)
		{
			// The world position is copied once at Init; without an "effectposition" child the
			// point stays Vector3.zero.
			_effectStartPoint = resourceGo.transform.Find("effectposition/00").position;
		}
	}

	//!---------------------------------------------------------------------------
	//! CompBgAirDefense
	//!---------------------------------------------------------------------------
	protected override void AttackTarget()
	{
		// Spawned at one fifth scale; a null from the pool skips the shot.
		GameObject effObj = JPool.instance.Spawn(_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
		if (effObj != null)
		{
			CompShot shot = effObj.GetComponent<CompShot>();
			shot.Shoot(_bgObject, _targetObject);
		}
	} // AttackTarget

	//! OnDestroy
	protected override void OnDestroy()
	{
		_bgAirDefense = null;
		base.OnDestroy();
	}
}
