/*
 * Keeps a BgFace-typed reference to the object given to Init, set before base setup runs and
 * cleared on destroy.
 */
using UnityEngine;

namespace Player
{
	namespace Bg
	{
		public sealed class CompBgFace : CompBgExternalObject
		{
			BgFace _bgFace;

			public override void Init (BgObject bgObject)
			{
				_bgFace = bgObject as BgFace;

				base.Init (bgObject);
			}

			protected override void OnDestroy ()
			{
				_bgFace = null;

				base.OnDestroy ();
			}
		}
	}
}
