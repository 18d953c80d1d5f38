/*
 * Abstract base for army buildings that forwards information, repair and upgrade actions to three
 * helper objects built in Init from the same data object. Init must run before any of these
 * methods, since each one calls its helper directly; OnDestroy drops the helpers before the base
 * teardown.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;

namespace Player.Bg
{
	public abstract class CompBgArmy : CompBgExternalObject, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgRepairable, Player.Bg.Interface.ICompBgUpgradable
	{
		private BgArmy _bgArmy;

		private CompBgInformableObject _compBgInformableObject;
		private CompBgRepairableObject _compBgRepairableObject;
		private CompBgUpgradableObject _compBgUpgradableObject;

		public override void Init(BgObject bgObject)
		{
			_bgArmy = bgObject as BgArmy;
			base.Init(bgObject);

			// Helpers are made after base.Init, each wrapping the same data object.
			_compBgInformableObject = new CompBgInformableObject(bgObject);
			_compBgRepairableObject = new CompBgRepairableObject(bgObject);
			_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
		}
		public override void Arrange()
		{
			base.Arrange();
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

		/// <summary>
		/// Clearing the helpers means any later action call fails on a null reference.
		/// </summary>
		protected override void OnDestroy()
		{
			_bgArmy = null;
			
			_compBgInformableObject = null;
			_compBgRepairableObject = null;
			_compBgUpgradableObject = null;
			
			base.OnDestroy();
		}
	}
}
