/*
 * Fires shots for a guild air-defense object. Init reads the world position of the
 * effectposition/00 child when effectposition exists, and each attack spawns the product table's
 * shot from the pool there and aims it from this object at the current target.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller.SubController;
using Player.Component;

namespace Player
{
	namespace Bg
	{
		public sealed class CompBgGuildAirDefense : CompBgDefense
		{
			BgGuildAirDefense _bgGuildAirDefense;
			/// <summary>
			/// If the effectposition child is absent, this stays Vector3.zero, the world origin.
			/// </summary>
			Vector3 _effectStartPoint;

			public override void Init (BgObject bgObject)
			{
				_bgGuildAirDefense = bgObject as BgGuildAirDefense;

				base.Init (bgObject);

				if (resourceGo.transform.Find ("effectposition") != null)
					_effectStartPoint = resourceGo.transform.Find ("effectposition/00").position;
			}

			protected override void AttackTarget ()
			{
				GameObject o = JPool.instance.Spawn (_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f);
				
				if (o != null) {
					// The shared shot counter is raised only when the pool returns an object.
					++BgDefense.shotCount;
					
					// Shoot enemy
					CompShot shot = o.GetComponent<CompShot> ();
					shot.Shoot(_bgObject, _targetObject);
				}
			}

			protected override void OnDestroy ()
			{
				_bgGuildAirDefense = null;

				base.OnDestroy ();
			}
		}
	}
}
