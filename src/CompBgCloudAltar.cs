/*
 * Binds a cloud altar map object to three helper objects that carry out its inform, repair and
 * upgrade actions. It also shows or hides the altar's effect child according to the game mode.
 * Init creates the helpers, so every interface method depends on Init having run; each method only
 * forwards to one helper.
 */
using Player;
using Player.Bg;
using Player.Common;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;
using UnityEngine;

public sealed class CompBgCloudAltar : CompBgExternalObject, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgRepairable, Player.Bg.Interface.ICompBgUpgradable
{
	private BgCloudAltar _bgCloudAltar;

	private GameObject _effectGo;

	private CompBgInformableObject _compBgInformableObject;
	private CompBgRepairableObject _compBgRepairableObject;
	private CompBgUpgradableObject _compBgUpgradableObject;

	public override void Init(BgObject bgObject)
	{
		_bgCloudAltar = bgObject as BgCloudAltar;

		base.Init(bgObject);

		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgRepairableObject = new CompBgRepairableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);

		Transform effectTrans = resourceGo.transform.Find("Effect_Prefab");
		// Without an Effect_Prefab child, neither the altar effect nor the map's cloud object is
		// touched here.
		if (effectTrans != null)
		{
			_effectGo = effectTrans.gameObject;

			switch (Main.instance.gameMode)
			{

				// In BUILD the effect follows the repair state, and a repaired altar also hides
				// the map's cloud object. Every other mode hides both.
				case Main.GameModeType.BUILD:
					{
						if (_bgCloudAltar.isRepaired)
						{
							Main.instance.quarterMapSubController.activeCloudGo = false;
							activeCloudAltarEffect = true;
						}
						else
						{
							activeCloudAltarEffect = false;
						}
						break;
					}

				default:
					{
						Main.instance.quarterMapSubController.activeCloudGo = false;
						activeCloudAltarEffect = false;
						break;
					}
			}
		}
	}

	/// <summary>
	/// Write-only switch for the effect child; it does nothing when no effect child was found.
	/// </summary>
	public bool activeCloudAltarEffect
	{
		set
		{
			if (_effectGo != null)
				_effectGo.SetActive(value);
		}
	}

	public void Inform()
	{
		_compBgInformableObject.Inform();
	}

	public void Repair()
	{
		_compBgRepairableObject.Repair();
	}

	public void CancelRepair()
	{
		_compBgRepairableObject.CancelRepair();
	}

	public void FinishRepairNow()
	{
		_compBgRepairableObject.FinishRepairNow();
	}

	public void Upgrade()
	{
		_compBgUpgradableObject.Upgrade();
	}

	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
	}

	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
	}

	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	}

	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	}

	protected override void OnDestroy()
	{
		_bgCloudAltar = null;
		_effectGo = null;
		_compBgInformableObject = null;
		_compBgRepairableObject = null;
		_compBgUpgradableObject = null;

		// References are cleared first, and the base teardown runs last.
		base.OnDestroy();
	}
}
