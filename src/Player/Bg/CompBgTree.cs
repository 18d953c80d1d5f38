/*
 * Keeps a typed BgTree reference from Init and clears it before the obstacle base cleanup.
 */
using UnityEngine;

namespace Player.Bg
{
	public sealed class CompBgTree : CompBgObstacle
	{
		private BgTree _bgTree;

		public override void Init(BgObject bgObject)
		{
			this._bgTree = bgObject as BgTree;
			base.Init(bgObject);
		}

		protected override void OnDestroy()
		{
			this._bgTree = null;

			base.OnDestroy();
		}


	}
}
