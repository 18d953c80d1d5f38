using UnityEngine;

namespace Player
{
	namespace Bg
	{
		/// <summary>
		/// Keeps the object cast to BgFlag for this decoration.
		/// </summary>
		public sealed class CompBgFlag : CompBgDecoration
		{
			BgFlag _bgFlag;

			public override void Init (BgObject bgObject)
			{
				_bgFlag = bgObject as BgFlag;

				base.Init (bgObject);
			}

			protected override void OnDestroy ()
			{
				_bgFlag = null;

				base.OnDestroy ();
			}
		}
	}
}
