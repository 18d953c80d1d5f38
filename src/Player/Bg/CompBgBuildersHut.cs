/*
 * Gives a builder's hut tile destructible and informable behaviour by forwarding each interface
 * call to a helper object built in Init. Init must run before any other call, since the helpers
 * are null until then and are set to null again in OnDestroy. Arrange runs the tile's own
 * arrangement and then the destructible helper's.
 */
using UnityEngine;
using RenriVo.AssistantSystem;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.Controller;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using LocalizationSystem;

namespace Player.Bg
{
public sealed class CompBgBuildersHut : CompBgTileObject, ICompBgDestructible, ICompBgInformable
{
	private BgBuildersHut _bgBuildersHut;

	private CompBgDestructibleObject _compBgDestructibleObject;

	private CompBgInformableObject _compBgInformableObject;

	public override void Init(BgObject bgObject)
	{
		this._bgBuildersHut = (bgObject as BgBuildersHut);
		base.Init(bgObject);
		// The helpers are created after base.Init and receive the same bgObject.
		this._compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
		this._compBgInformableObject = new CompBgInformableObject(bgObject);
	}

	public override void Arrange()
	{
		base.Arrange();
		this._compBgDestructibleObject.Arrange();
	}

	public void Damage(int damage, Vector3 attackDirection)
	{
		this._compBgDestructibleObject.Damage(damage, attackDirection);
	}

	public void Destruct()
	{
		this._compBgDestructibleObject.Destruct();
	}

	public void OnSetTarget()
	{
		this._compBgDestructibleObject.OnSetTarget();
	}

	public void ShowResource()
	{
		this._compBgDestructibleObject.ShowResource();
	}

	public void RemoveWreckage()
	{
		this._compBgDestructibleObject.RemoveWreckage();
	}

	public void ShowDamagedBgObject()
	{
		this._compBgDestructibleObject.ShowDamagedBgObject();
	}

	public void Inform()
	{
		this._compBgInformableObject.Inform();
	}

	protected override void OnDestroy()
	{
		_bgBuildersHut = null;
		_compBgDestructibleObject = null;
		_compBgInformableObject = null;
		base.OnDestroy();
	}
}
}
