/*
 * Fires pooled shots from a muzzle point found on the resource model at Init. AttackTarget spawns
 * the product table's shot at 0.2 scale and hands it this object and the current target.
 */
using UnityEngine;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using Player.Troop.Interface;

public sealed class CompBgGuildAirDefense : CompBgDefense
{
	#region Private Variables

	private BgGuildAirDefense _bgGuildAirDefense;
	private Vector3 _effectStartPoint;

	#endregion



	#region Public Methods

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	/// <param name="bgObject">BgObject</param>
	public override void Init(BgObject bgObject)
	{
		_bgGuildAirDefense = bgObject as BgGuildAirDefense;

		base.Init(bgObject);

		// The point is read once as a world position; without an "effectposition" child it stays
		// at the zero vector.
		if (resourceGo.transform.Find("effectposition") != null)
		{
			_effectStartPoint = resourceGo.transform.Find("effectposition/00").position;
		}
	}
	
	#endregion



	#region Protected Methods

	protected override void AttackTarget()
	{
		GameObject shot = JPool.instance.Spawn(
			_bgProductTable.shotName,
			_effectStartPoint,
			Quaternion.identity,
			Vector3.one * 0.2f);
		if (shot != null)
		{
			CompShot compShot = shot.GetComponent<CompShot>();
			compShot.Shoot(_bgObject, _targetObject);
		}
	}
	
	#endregion



	#region Unity Methods

	protected override void OnDestroy()
	{
		_bgGuildAirDefense = null;

		base.OnDestroy();
	}

	#endregion
}
