/*
 * Keeps the placed object cast as BgFlag from Init until OnDestroy clears it; all other behavior
 * comes from CompBgDecoration.
 */
using Player.Bg;
using UnityEngine;

public sealed class CompBgFlag : CompBgDecoration
{
	#region Private Variables

	private Player.Bg.BgFlag _bgFlag;

	#endregion



	#region Public Methods

	public override void Init (BgObject bgObject)
	{
		_bgFlag = bgObject as BgFlag;

		base.Init(bgObject);
	}
	
	#endregion



	#region Unity Methods

	protected override void OnDestroy()
	{
		_bgFlag = null;

		base.OnDestroy();
	}

	#endregion
}
