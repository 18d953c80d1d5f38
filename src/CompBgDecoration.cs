/*
 * Serves as the base for decoration tiles that can be sold, damaged, destroyed and inspected. Init
 * builds one helper per capability. Every action forwards to the matching helper, so Init must run
 * before any of them.
 */
using Player;
using Player.Bg;
using Player.Common;
using Player.Common.Interface;
using UnityEngine;

public abstract class CompBgDecoration : CompBgTileObject, Player.Bg.Interface.ICompBgDestructible, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgSellable
{
	private BgDecoration _bgDecoration;

	private CompBgSellableObject _compBgSellableObject;
	private CompBgDestructibleObject _compBgDestructibleObject;
	private CompBgInformableObject _compBgInformableObject;

	public override void Init(BgObject bgObject)
	{
		_bgDecoration = bgObject as BgDecoration;

		base.Init(bgObject);

		_compBgSellableObject = new CompBgSellableObject(bgObject);
		_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
		_compBgInformableObject = new CompBgInformableObject(bgObject);
	}

	public override void Arrange()
	{
		base.Arrange();

		// The destructible helper arranges itself only after the base tile placement has run.
		_compBgDestructibleObject.Arrange();
	}

	/// <summary>
	/// Nectar and gold amounts are passed through unchanged; the caller decides them.
	/// </summary>
	public void Sell(int nectar, int gold)
	{
		_compBgSellableObject.Sell(nectar,gold);
	}

	public void Damage(int damage, Vector3 attackDirection)
	{
		_compBgDestructibleObject.Damage(damage, attackDirection);
	}

	public void Destruct()
	{
		_compBgDestructibleObject.Destruct();
	}

	public void OnSetTarget()
	{
		_compBgDestructibleObject.OnSetTarget();
	}

	public void ShowResource()
	{
		_compBgDestructibleObject.ShowResource();
	}

	public void RemoveWreckage()
	{
		_compBgDestructibleObject.RemoveWreckage();
	}

	public void ShowDamagedBgObject()
	{
		_compBgDestructibleObject.ShowDamagedBgObject();
	}

	public void Inform()
	{
		_compBgInformableObject.Inform();
	}

	protected override void OnDestroy()
	{
		_bgDecoration = null;
		_compBgSellableObject = null;
		_compBgDestructibleObject = null;
		_compBgInformableObject = null;

		// Helpers are dropped before the base teardown runs.
		base.OnDestroy();
	}
}
