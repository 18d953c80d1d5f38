/*
 * Keeps a BgGoldStorage-typed reference to the object given to Init, set before base setup runs
 * and cleared on destroy.
 */
using UnityEngine;

namespace Player
{
	namespace Bg
	{
		public sealed class CompBgGoldStorage : CompBgStorage
		{
			BgGoldStorage _bgGoldStorage;

			public override void Init (BgObject bgObject)
			{
				_bgGoldStorage = bgObject as BgGoldStorage;

				base.Init (bgObject);
			}

			protected override void OnDestroy ()
			{
				_bgGoldStorage = null;

				base.OnDestroy ();
			}
		}
	}
}
