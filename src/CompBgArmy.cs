/*
 * Abstract base for army buildings that adds information, repair and upgrade behaviour by
 * forwarding each interface call to a helper object. Each helper is built from the same data
 * object. Init must run before any of these calls, since the helpers are created there after
 * base.Init. OnDestroy releases them before the base cleanup. Subclasses inherit the forwarding as
 * is.
 */
using Player.Bg;
using Player.Bg.Interface;
using Player.Bg.States;

public abstract class CompBgArmy : CompBgExternalObject, ICompBgInformable, ICompBgRepairable, ICompBgUpgradable
{
	private BgArmy _bgArmy;

	private CompBgInformableObject _compBgInformableObject;
	private CompBgRepairableObject _compBgRepairableObject;
	private CompBgUpgradableObject _compBgUpgradableObject;

	//! Init
	public override void Init(BgObject bgObject)
	{
		_bgArmy = bgObject as BgArmy;
		base.Init(bgObject);

		// Each helper wraps the same data object. They are created after base.Init, so calling an
		// interface method before Init or after OnDestroy throws on a null helper.
		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgRepairableObject = new CompBgRepairableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
	}

	//!---------------------------------------------------------------------------
	//! CompBgArmy
	//!---------------------------------------------------------------------------
	public override void Arrange()
	{
		// Defers entirely to the base arrangement.
		base.Arrange();
	} // Arrange

	//!---------------------------------------------------------------------------
	//! Implements ICompBgInformable
	//!---------------------------------------------------------------------------
	public void Inform()
	{
		// Information display is handled wholly by the informable helper.
		_compBgInformableObject.Inform();
	} // Inform

	//!---------------------------------------------------------------------------
	//! Implements ICompBgRepairable
	//!---------------------------------------------------------------------------
	public void Repair()
	{
		// Repair, cancel and instant finish all go to the one repairable helper, so repair state
		// lives there, not in this class.
		_compBgRepairableObject.Repair();
	} // Repair

	//!---------------------------------------------------------------------------
	//! Implements ICompBgRepairable
	//!---------------------------------------------------------------------------
	public void CancelRepair()
	{
		_compBgRepairableObject.CancelRepair();
	} // CancelRepair

	//!---------------------------------------------------------------------------
	//! Implements ICompBgRepairable
	//!---------------------------------------------------------------------------
	public void FinishRepairNow()
	{
		_compBgRepairableObject.FinishRepairNow();
	} // FinishRepairNow

	//!---------------------------------------------------------------------------
	//! Implements ICompBgUpgradable
	//!---------------------------------------------------------------------------
	public void Upgrade()
	{
		// Upgrade calls, including the upgradable sign checks, share one upgradable helper.
		_compBgUpgradableObject.Upgrade();
	} // Upgrade

	//!---------------------------------------------------------------------------
	//! Implements ICompBgUpgradable
	//!---------------------------------------------------------------------------
	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
	} // CancelUpgrade

	//!---------------------------------------------------------------------------
	//! Implements ICompBgUpgradable
	//!---------------------------------------------------------------------------
	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
	} // FinishUpgradeNow

	//!---------------------------------------------------------------------------
	//! Implements ICompBgUpgradable
	//!---------------------------------------------------------------------------
	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	} // HideBgUpgradableSign

	//!---------------------------------------------------------------------------
	//! Implements ICompBgUpgradable
	//!---------------------------------------------------------------------------
	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	} // CheckBgUpgradableSign

	//! OnDestroy
	protected override void OnDestroy()
	{
		// After these assignments, any interface call throws NullReferenceException because the
		// helpers are gone.
		_bgArmy = null;
		_compBgInformableObject = null;
		_compBgRepairableObject = null;
		_compBgUpgradableObject = null;

		base.OnDestroy();
	} // OnDestroy

} // CompBgArmy
