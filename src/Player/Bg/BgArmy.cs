/*
 * Builds army buildings from three helper objects, for information, repair and upgrade, which Init
 * creates and every other member forwards to. Each action first changes the helper's data, then
 * tells the view when a view component exists and implements the matching interface. Repair and
 * Upgrade notify the view only on success; the cancel and finish calls always do. Serialization
 * stores upgrade and repair state after the base data. BgArmyShip is the concrete ship, and a
 * double touch on it opens the donation window.
 */
using UnityEngine;

using System.Collections.Generic;

using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;


using RenriVo.AssistantSystem.J;





using Player.Bg.Interface;


using Player.Troop;

using RenriVo.Controller;

using RenriVo.Manager;

using RenriVo.Base;


using LocalizationSystem;

namespace Player.Bg
{
	/// <summary>
	/// A plain holder that pairs a barrack with a troop type and an elapsed time; it has no logic
	/// of its own.
	/// </summary>
	public class TrainningTroopInfo
	{
		public BgBarrack bgBarrack {get; set;}
		
		public TroopType troopType
		{
			get;
			set;
		}
		
		public long elapsedTime
		{
			get;
			set;
		}
	}
	
	public abstract class BgArmy : BgExternalObject, IBgInformable, IBgRepairable, IBgUpgradable
	{
		public CompBgArmy compBgArmy;
		
		/// <summary>
		/// Created in Init. Every member below dereferences these fields, so calling any of them
		/// before Init throws a NullReferenceException.
		/// </summary>
		private BgInformableObject _bgInformableObject = null;
		private BgRepairableObject _bgRepairableObject = null;
		private BgUpgradableObject _bgUpgradableObject = null;
		
		/// <summary>
		/// Read from the product table on each access, so it follows whichever table is current.
		/// </summary>
		public int troopCapacity
		{
			get
			{
				return bgProductTable.capacity;
			}
		}
		
		/// <summary>
		/// A plain settable value; nothing in this class writes it.
		/// </summary>
		public int totalTroopHousingSpace {get; set;}

		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			// The base Init runs before the helpers are built, so they are constructed around an
			// object that already has its id, table and data.
			base.Init(id, bgProductTable, bgData);

			_bgInformableObject = new BgInformableObject(this);
			_bgUpgradableObject = new BgUpgradableObject(this);
			_bgRepairableObject = new BgRepairableObject(this);
		}
		
		public override void CreateBgObjectGo()
		{
             base.CreateBgObjectGo();

			compBgArmy = compBgObject as CompBgArmy;
		}

		public override void ArrangeData(bool isMine)
		{
			// isMine is set before the helpers rebuild their state, so it is already current when
			// they run.
			this.isMine = isMine;
			
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
            _bgRepairableObject.ArrangeData();
		}

		public override void ResetGamePlayData()
		{
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
            _bgRepairableObject.ResetGamePlayData();
		}
		
        /// <summary>
        /// Information state is not persisted. Upgrade and repair entries are added to the
        /// dictionary the base filled, and Deserialize reads them back in the same order.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            var serializedBgObject = base.Serialize();
            
            _bgUpgradableObject.Serialize(serializedBgObject);
            _bgRepairableObject.Serialize(serializedBgObject);
            
            return serializedBgObject;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo) 
		{
			base.Deserialize(bgObjectInfo);

            _bgUpgradableObject.Deserialize(bgObjectInfo);
            _bgRepairableObject.Deserialize(bgObjectInfo);
		}
		
		public void Inform()
        {
            _bgInformableObject.Inform();
            
            // The view is told only when the component implements ICompBgInformable; otherwise
            // only the data side runs.
            if (compBgObject != null)
            {
                ICompBgInformable compBgInfomable = compBgObject as ICompBgInformable;
                    
                if (compBgInfomable != null) compBgInfomable.Inform();
            }
        }

        //IBgRepairable
		public BgProductTable nextRepairableBgProductTable
		{
			get
			{
				return _bgRepairableObject.nextRepairableBgProductTable;
			}
		}

		public bool repairable
		{
			get
			{
				return _bgRepairableObject.repairable;
			}
		}

		public bool isRepaired
		{
			get
			{
				return _bgRepairableObject.isRepaired;
			}

			set
			{
				_bgRepairableObject.isRepaired = value;
			}
		}

		public bool isBeingRepaired
		{
			get
			{
				return _bgRepairableObject.isBeingRepaired;
			}
		}

		public long repairStartTime
		{
			get
			{
				return _bgRepairableObject.repairStartTime;
			}
			
			set
			{
				_bgRepairableObject.repairStartTime = value;
			}
		}

		public string remainingRepairTimeString
		{
			get
			{
				return _bgRepairableObject.remainingRepairTimeString;
			}
		}

		public long remainingRepairTime
		{
			get
			{
				return _bgRepairableObject.remainingRepairTime;
			}
		}

		public float progressRepair
		{
			get
			{
				return _bgRepairableObject.progressRepair;
			}
		}

		/// <summary>
		/// The view is notified only after the helper accepts the repair, so a refused repair
		/// leaves the display unchanged.
		/// </summary>
		public bool Repair(long startTime = 0)
		{
			bool isSucceed = _bgRepairableObject.Repair(startTime);
            
			if (isSucceed && compBgObject != null)
	        {
	            ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
		            	
	            if (compBgRepairable != null) compBgRepairable.Repair();
	        }
	        
			return isSucceed;
		}

		/// <summary>
		/// Cancel and finish notify the view whatever the helper did, because the helper returns no
		/// result to check.
		/// </summary>
		public void CancelRepair()
		{
			_bgRepairableObject.CancelRepair();
            
            if (compBgObject != null)
	        {
	            ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
		            	
	            if (compBgRepairable != null) compBgRepairable.CancelRepair();
	        }
		}

		public void FinishRepairNow()
		{
			_bgRepairableObject.FinishRepairNow();
            
            if (compBgObject != null)
	        {
	            ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
		            	
	            if (compBgRepairable != null) compBgRepairable.FinishRepairNow();
	        }
		}
		
		//IBgUpgradable
		public bool isBeingUpgraded
		{
			get
			{
				return _bgUpgradableObject.isBeingUpgraded;
			}
		}

		public long upgradeStartTime
		{
			get
			{
				return _bgUpgradableObject.upgradeStartTime;
			}
			
			set
			{
				_bgUpgradableObject.upgradeStartTime = value;
			}
		}

		public BgProductTable nextLevelBgProductTable
		{
			get
			{
				return _bgUpgradableObject.nextLevelBgProductTable;
			}
			
			set
			{
				_bgUpgradableObject.nextLevelBgProductTable = value;
			}
		}

		public string remainingUpgradeTimeString
		{
			get
			{
				return _bgUpgradableObject.remainingUpgradeTimeString;
			}
		}

		public long remainingUpgradeTime
		{
			get
			{
				return _bgUpgradableObject.remainingUpgradeTime;
			}
		}

		public float progressUpgrade
		{
			get
			{
                return _bgUpgradableObject.progressUpgrade;
			}
		}
		
		/// <summary>
		/// Exposes the helper itself for callers that need more than the forwarded members.
		/// </summary>
		public BgUpgradableObject cachedBgUpgradableObject
        {
            get
            {
                return _bgUpgradableObject;
            }
        }

		/// <summary>
		/// Same pattern as Repair: the view's Upgrade runs only when the helper reports success.
		/// </summary>
		public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
		{
            bool isSucceed = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

            if (isSucceed && compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                	
                if (compBgUpgradable != null) compBgUpgradable.Upgrade();
            }
            
            return isSucceed;
		}

		public void CancelUpgrade()
		{
            _bgUpgradableObject.CancelUpgrade();

            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                	
                if (compBgUpgradable != null) compBgUpgradable.CancelUpgrade();
            }
		}

		public void FinishUpgradeNow(bool isUpgradeOnly = true)
		{
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);

            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                	
                if (compBgUpgradable != null) compBgUpgradable.FinishUpgradeNow();
            }
		}
	}

	public sealed class BgArmyShip : BgArmy
	{
		public CompBgArmyShip compBgArmyShip;
		
		public static BgObject CreateBgObject()
		{
			return new BgArmyShip();
		}
		
		public override void CreateBgObjectGo()
		{
             base.CreateBgObjectGo();

			compBgArmyShip = compBgObject as CompBgArmyShip;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			// Reuses a CompBgArmyShip already on the GameObject and adds one only when none is
			// present.
			CompBgObject compBgArmyShip = bgGo.GetComponent<CompBgArmyShip>();
			
			if(compBgArmyShip == null)
			{
				return bgGo.AddComponent<CompBgArmyShip>();
			}
			else
			{
				return compBgArmyShip;
			}
		}
        
        /// <summary>
        /// Opens the donation window on its shipping tab for bgData.cachedTrojanHorse; when that is
        /// null, a double touch does nothing.
        /// </summary>
        public override void OnDoubleTouched()
        {
            if (bgData.cachedTrojanHorse != null)
            {
                DonationWindow.InitArguments initArguments = new DonationWindow.InitArguments();
                initArguments.trojanHorse = bgData.cachedTrojanHorse;
                initArguments.startWithShippingWindowTab = true;
                
                WindowManager.instance.PushWindow<DonationWindow>(initArguments);
            }
        }
	}
}
