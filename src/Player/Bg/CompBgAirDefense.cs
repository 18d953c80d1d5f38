/*
 * Anti-air defence that fires pooled shots from a point read once in Init from the model's
 * "effectposition/00" child; without an "effectposition" child that point stays at the zero
 * vector.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Component;
using Player.Troop;
using UnityEngine;


namespace Player.Bg
{
	public sealed class CompBgAirDefense : CompBgDefense
	{
		BgAirDefense _bgAirDefense;

		Vector3 _effectStartPoint;

		public override void Init(BgObject bgObject)
		{
			_bgAirDefense = bgObject as BgAirDefense;
			base.Init(bgObject);

			if (resourceGo.transform.Find("effectposition") != null)
			{
				_effectStartPoint = resourceGo.transform.Find("effectposition/00").position;
			}
		}

		protected override void AttackTarget()
		{
			// The shot counter rises only when the pool returns an object, which is then fired at
			// the current target.
			GameObject go = JPool.instance.Spawn(_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one*0.2f);

			if (go != null)
			{	
				BgDefense.shotCount++;
				
				CompShot compShot = go.GetComponent<CompShot>();
				compShot.Shoot(_bgObject, _targetObject);
			}
		}

		protected override void OnDestroy()
		{
			_bgAirDefense = null;

			base.OnDestroy();
		}
	}
}
