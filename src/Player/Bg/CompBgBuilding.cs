/*
 * Abstract base for buildings that can be damaged, show information and be upgraded. Each
 * interface call is forwarded to one of three helper objects created in Init. Starting an upgrade
 * stops the building's animation, and cancelling or finishing the upgrade at once restarts it. The
 * helpers exist only between Init and OnDestroy, so a forwarded call outside that span meets a
 * null helper.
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
using Player.Hero;
using Player.Troop;

namespace Player.Bg
{
public abstract class CompBgBuilding : CompBgTileObject, ICompBgDestructible, ICompBgInformable, ICompBgUpgradable
{
	private BgBuilding _bgBuilding;

	private CompBgDestructibleObject _compBgDestructibleObject;

	private CompBgInformableObject _compBgInformableObject;

	private CompBgUpgradableObject _compBgUpgradableObject;

	protected CompBgBuilding()
	{
	}

	public override void Init(BgObject bgObject)
	{
		// The typed reference is set before base.Init, and the helpers are built after it from the
		// same bgObject.
		this._bgBuilding = (bgObject as BgBuilding);
		base.Init(bgObject);
		this._compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
		this._compBgInformableObject = new CompBgInformableObject(bgObject);
		this._compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
	}

	public override void Arrange()
	{
		base.Arrange();
		this._compBgDestructibleObject.Arrange();
	}

	/// <summary>
	/// Virtual, so a subclass can override how damage is handled; the other forwards here cannot be
	/// overridden.
	/// </summary>
	public virtual void Damage(int damage, Vector3 attackDirection)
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

	public void Upgrade()
	{
		this._compBgUpgradableObject.Upgrade();
		// The animation stops after the helper starts the upgrade; CancelUpgrade and
		// FinishUpgradeNow restart it in the same order.
		this.AnimationStop();
	}

	public void CancelUpgrade()
	{
		this._compBgUpgradableObject.CancelUpgrade();
		this.AnimationStart();
	}

	public void FinishUpgradeNow()
	{
		this._compBgUpgradableObject.FinishUpgradeNow();
		this.AnimationStart();
	}

	public void HideBgUpgradableSign()
	{
		this._compBgUpgradableObject.HideBgUpgradableSign();
	}

	public void CheckBgUpgradableSign()
	{
		this._compBgUpgradableObject.CheckBgUpgradableSign();
	}

	protected override void OnDestroy()
	{
		_bgBuilding = null;
		_compBgDestructibleObject = null;
		_compBgInformableObject = null;
		_compBgUpgradableObject = null;
		base.OnDestroy();
	}
}
}
