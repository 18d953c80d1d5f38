/*
 * Typed face object; all setup, clicking, touch effect and cleanup come from CompBgExternalObject.
 */
using Player;
using Player.Bg;
using UnityEngine;

public sealed class CompBgFace : CompBgExternalObject
{
	private BgFace _bgFace;

	public override void Init(BgObject bgObject)
	{
		_bgFace = bgObject as BgFace;

		base.Init(bgObject);
	}

	protected override void OnDestroy()
	{
		_bgFace = null;

		base.OnDestroy();
	}
}
