/*
 * Defines the shared base for hero buildings. Each instance owns three helper objects for
 * informing, repairing and upgrading, built in Init with the instance as owner. Every interface
 * property reads or writes one of these helpers. Every action first updates the helper and then,
 * if a view component exists and implements the matching ICompBg interface, repeats the action on
 * that view. Init must run before ArrangeData, ResetGamePlayData, Serialize, Deserialize or any
 * delegated member, because the helpers are null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg.Interface;
using RenriVo.Controller;

namespace Player.Bg
{
	public abstract class BgHero : BgExternalObject, IBgInformable, IBgRepairable, IBgUpgradable
	{
		/// <summary>
		/// Set in CreateBgObjectGo by casting compBgObject; it stays null when the attached
		/// component is not a CompBgHero.
		/// </summary>
		public CompBgHero compBgHero;


		#region private members

		private BgInformableObject _bgInformableObject;

		private BgRepairableObject _bgRepairableObject;

		private BgUpgradableObject _bgUpgradableObject;

		#endregion


		#region inherited functions

		//init
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			// The base state is initialised before the helpers are constructed, so the owner
			// passed to each helper already carries its id, table and data.
			base.Init(id, bgProductTable, bgData);

			this._bgInformableObject = new BgInformableObject(this);
			this._bgRepairableObject = new BgRepairableObject(this);
			this._bgUpgradableObject = new BgUpgradableObject(this);
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			// The `as` cast yields null instead of throwing when the component is another type.
			compBgHero = compBgObject as CompBgHero;
		}

		public override void ArrangeData(bool isMine)
		{
			// This does not call the base ArrangeData; it sets isMine directly and then lets each
			// helper arrange its own data.
			this.isMine = isMine;

			this._bgInformableObject.ArrangeData();
			this._bgRepairableObject.ArrangeData();
			this._bgUpgradableObject.ArrangeData();
		}

		//reset Game play data
		public override void ResetGamePlayData()
		{
			// No base call here either; only the three helpers are reset.
			this._bgInformableObject.ResetGamePlayData();
			this._bgRepairableObject.ResetGamePlayData();
			this._bgUpgradableObject.ResetGamePlayData();
		}

		//serialize
		public override Dictionary<string, object> Serialize()
		{
			// The helpers add their entries into the dictionary built by the base, so all state
			// ends up in one flat dictionary. The informable helper writes nothing.
			Dictionary<string, object> ret = base.Serialize();

			this._bgRepairableObject.Serialize( ret);
			this._bgUpgradableObject.Serialize( ret);

			return ret;
		}

		//de-serialize
		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			// The base reads its keys first, then the repairable and upgradable helpers read
			// theirs from the same dictionary.
			base.Deserialize(bgObjectInfo);
			
			this._bgRepairableObject.Deserialize( bgObjectInfo);
			this._bgUpgradableObject.Deserialize( bgObjectInfo);
		}

		#endregion


		#region IBgInformable implements
		
		public void Inform()
		{
			// The data helper is updated before the view. The null check plus the `as` cast lets
			// objects with no view, or with a view that cannot be informed, skip the visual step.
			this._bgInformableObject.Inform();

			if(compBgObject != null)
			{
				ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
				if(compBgInformable != null) compBgInformable.Inform();
			}
		}

		#endregion


		#region IBgRepairable implements

		#region IBgRepairable properties
		
		/// <summary>
		/// The repair properties below pass straight through to the repairable helper. Only
		/// isRepaired and repairStartTime can be written.
		/// </summary>
		public BgProductTable nextRepairableBgProductTable
		{
			get{return this._bgRepairableObject.nextRepairableBgProductTable;}
		}

		public bool repairable
		{
			get{return this._bgRepairableObject.repairable;}
		}

		public bool isRepaired
		{
			get{return this._bgRepairableObject.isRepaired;}
			set{this._bgRepairableObject.isRepaired = value;}
		}

		public bool isBeingRepaired
		{
			get{return this._bgRepairableObject.isBeingRepaired;}
		}

		public long repairStartTime
		{
			get{return this._bgRepairableObject.repairStartTime;}
			set{this._bgRepairableObject.repairStartTime = value;}
		}

		public string remainingRepairTimeString
		{
			get{return this._bgRepairableObject.remainingRepairTimeString;}
		}

		public long remainingRepairTime
		{
			get{return this._bgRepairableObject.remainingRepairTime;}
		}

		public float progressRepair
		{
			get{return this._bgRepairableObject.progressRepair;}
		}

		#endregion


		#region IBgRepairable functions

		/// <summary>
		/// Repair this instance.
		/// </summary>
		public bool Repair(long startTime = 0)
		{
			// startTime defaults to 0 and is passed to the helper unchanged. The view is told to
			// repair only when the helper returns true, and that same result is returned.
			bool ret = this._bgRepairableObject.Repair(startTime);

			if(ret)
			{
				if(compBgObject != null)
				{
					ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
					if(compBgRepairable != null) compBgRepairable.Repair();
				}
			}

			return ret;
		}

		/// <summary>
		/// Cancel repair.
		/// </summary>
		public void CancelRepair()
		{
			// Unlike Repair, cancelling always notifies the view, whatever state the helper was
			// in.
			this._bgRepairableObject.CancelRepair();

			if(compBgObject != null)
			{
				ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
				if(compBgRepairable != null) compBgRepairable.CancelRepair();
			}
		}

		/// <summary>
		/// Finishs the repair now.
		/// </summary>
		public void FinishRepairNow()
		{
			// The helper completes the repair first, then the view is told to finish without any
			// arguments.
			this._bgRepairableObject.FinishRepairNow();
			
			if(compBgObject != null)
			{
				ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
				if(compBgRepairable != null) compBgRepairable.FinishRepairNow();
			}
		}

		#endregion

		#endregion


		#region IBgUpgradable implements

		#region IBgUpgradable properties
		
		/// <summary>
		/// The upgrade properties below pass through to the upgradable helper. upgradeStartTime and
		/// nextLevelBgProductTable can be written.
		/// </summary>
		public bool isBeingUpgraded
		{
			get{return this._bgUpgradableObject.isBeingUpgraded;}
		}
		
		public long upgradeStartTime
		{
			get{return this._bgUpgradableObject.upgradeStartTime;}
			set{this._bgUpgradableObject.upgradeStartTime = value;}
		}
		
		public BgProductTable nextLevelBgProductTable
		{
			get{return this._bgUpgradableObject.nextLevelBgProductTable;}
			set{this._bgUpgradableObject.nextLevelBgProductTable = value;}
		}
		
		public string remainingUpgradeTimeString
		{
			get{return this._bgUpgradableObject.remainingUpgradeTimeString;}
		}
		
		public long remainingUpgradeTime
		{
			get{return this._bgUpgradableObject.remainingUpgradeTime;}
		}
		
		public float progressUpgrade
		{
			get{return this._bgUpgradableObject.progressUpgrade;}
		}
		
		/// <summary>
		/// Exposes the helper instance itself, so callers can act on upgrade state without going
		/// through these wrappers.
		/// </summary>
		public BgUpgradableObject cachedBgUpgradableObject
		{
			get{return this._bgUpgradableObject;}
		}
		
		#endregion
		
		
		#region IBgUpgradable functions
		
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
			// All three flags reach the helper. The view's Upgrade is called with no arguments,
			// and only when the helper returns true.
			bool ret = this._bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
			
			if(ret)
			{
				if(compBgObject != null)
				{
					ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
					if(compBgUpgradable != null) compBgUpgradable.Upgrade();
				}
			}
			
			return ret;
		}
		
		
		public void CancelUpgrade()
		{
			this._bgUpgradableObject.CancelUpgrade();
			
			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null) compBgUpgradable.CancelUpgrade();
			}
		}
		
		public void FinishUpgradeNow(bool isUpgradeOnly = true)
		{
			// isUpgradeOnly goes to the helper only; the view's FinishUpgradeNow receives nothing.
			this._bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
			
			if(compBgObject != null)
			{
				ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
				if(compBgUpgradable != null) compBgUpgradable.FinishUpgradeNow();
			}
		}
		
		#endregion
		
		#endregion
	}
}
