/*
 * Scene component for aether storage. Init keeps the data object cast to BgAetherStorage before
 * base setup, and OnDestroy clears that reference.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

public sealed class CompBgAetherStorage : CompBgStorage
{
	private Player.Bg.BgAetherStorage _bgAetherStorage;
	
	public override void Init(Player.Bg.BgObject bgObject)
	{
		_bgAetherStorage = bgObject as Player.Bg.BgAetherStorage;
		base.Init(bgObject);
	}

	protected override void OnDestroy()
	{
		_bgAetherStorage = null;
		base.OnDestroy();
	}
}
