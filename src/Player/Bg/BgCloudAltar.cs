/*
 * An inspectable, repairable and upgradable object that derives from BgExternalObject rather than
 * BgTileObject. It is composed of three helpers that each receive this owner. Init creates the
 * helpers, so it must run before ArrangeData, ResetGamePlayData, Serialize, Deserialize or any
 * forwarded member. Serialization chains base keys, then upgrade data, then repair data into one
 * dictionary, and Deserialize reads them back in that order. Starting a repair or upgrade reaches
 * the scene component only on success, while cancel and finish-now calls always reach it when it
 * exists and implements the matching interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player;
using Player.Bg.Interface;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
    public sealed class BgCloudAltar : BgExternalObject, IBgInformable, IBgRepairable, IBgUpgradable
    {
        /// <summary>
        /// Typed view of compBgObject. It is null before CreateBgObjectGo, or when the component is
        /// not a CompBgCloudAltar.
        /// </summary>
        public CompBgCloudAltar compBgCloudAltar;

        private BgInformableObject _bgInformableObject;
        private BgRepairableObject _bgRepairableObject;
        private BgUpgradableObject _bgUpgradableObject;

        public BgCloudAltar() { }

        public override void Init(string id, BgProductTable bgProductTable,
            BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgRepairableObject = new BgRepairableObject(this);
        }

        public static BgObject CreateBgObject()
        {
            return new BgCloudAltar();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgCloudAltar = compBgObject as CompBgCloudAltar;
        }

        /// <summary>
        /// isMine is set first so helpers reading it through the owner see the new value; the
        /// helpers then run in the same order used by Init.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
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
        /// Returns the existing CompBgCloudAltar when present, else adds one, so no GameObject
        /// holds two.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgCloudAltar>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgCloudAltar>();
            return compBgObject;
        }

        public override void OnDoubleTouched()
        {
            // Unlike the tile objects, this opens its own window and passes no reference to
            // itself.
            WindowManager.instance.PushWindow<CloudAltarWindow>();
        }

        /// <summary>
        /// The base dictionary is extended first by the upgrade helper and then by the repair
        /// helper, and the same dictionary is returned.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> bgObjectInfo = base.Serialize();
            _bgUpgradableObject.Serialize(bgObjectInfo);
            _bgRepairableObject.Serialize(bgObjectInfo);
            return bgObjectInfo;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Reads in the same order Serialize writes: base, then upgrade, then repair.
            base.Deserialize(bgObjectInfo);
            _bgUpgradableObject.Deserialize(bgObjectInfo);
            _bgRepairableObject.Deserialize(bgObjectInfo);
        }

        // IBgInformableImplementation
        public void Inform()
        {
            _bgInformableObject.Inform();

            // With no scene object only the informable helper is updated.
            if (compBgObject != null)
            {
                ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                    compBgInformable.Inform();
            }
        }

        // IBgRepairableImplementation
        public BgProductTable nextRepairableBgProductTable { get { return _bgRepairableObject.nextRepairableBgProductTable; } }
        /// <summary>
        /// The IBgRepairable members forward to the repair helper; isRepaired and repairStartTime
        /// are settable so saved or server state can be put back.
        /// </summary>
        public bool repairable { get { return _bgRepairableObject.repairable; } }
        public bool isRepaired
        {
            get { return _bgRepairableObject.isRepaired; }
            set { _bgRepairableObject.isRepaired = value; }
        }
        public bool isBeingRepaired { get { return _bgRepairableObject.isBeingRepaired; } }
        public long repairStartTime
        {
            get { return _bgRepairableObject.repairStartTime; }
            set { _bgRepairableObject.repairStartTime = value; }
        }
        public string remainingRepairTimeString { get { return _bgRepairableObject.remainingRepairTimeString; } }
        public long remainingRepairTime { get { return _bgRepairableObject.remainingRepairTime; } }
        public float progressRepair { get { return _bgRepairableObject.progressRepair; } }
        /// <summary>
        /// startTime passes unchanged to the helper. The component's Repair runs only when the
        /// helper reports success, so a refused repair leaves the scene component untouched.
        /// </summary>
        public bool Repair(long startTime = 0)
        {
            bool bSuccess = _bgRepairableObject.Repair(startTime);
            if (bSuccess)
            {
                if (compBgObject != null)
                {
                    ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
                    if (compBgRepairable != null)
                        compBgRepairable.Repair();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Cancelling needs no result check; the component is told whenever it exists and
        /// implements ICompBgRepairable.
        /// </summary>
        public void CancelRepair()
        {
            _bgRepairableObject.CancelRepair();

            if (compBgObject != null)
            {
                ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
                if (compBgRepairable != null)
                    compBgRepairable.CancelRepair();
            }
        }

        /// <summary>
        /// The data is finished first, then the component's FinishRepairNow runs if a matching
        /// component is present.
        /// </summary>
        public void FinishRepairNow()
        {
            _bgRepairableObject.FinishRepairNow();

            if (compBgObject != null)
            {
                ICompBgRepairable compBgRepairable = compBgObject as ICompBgRepairable;
                if (compBgRepairable != null)
                    compBgRepairable.FinishRepairNow();
            }
        }

        // IBgUpgradable
        public bool isBeingUpgraded { get { return _bgUpgradableObject.isBeingUpgraded; } }
        /// <summary>
        /// The IBgUpgradable members forward to the upgrade helper, which holds the start time and
        /// next-level table.
        /// </summary>
        public long upgradeStartTime
        {
            get { return _bgUpgradableObject.upgradeStartTime; }
            set { _bgUpgradableObject.upgradeStartTime = value; }
        }
        public BgProductTable nextLevelBgProductTable
        {
            get { return _bgUpgradableObject.nextLevelBgProductTable; }
            set { _bgUpgradableObject.nextLevelBgProductTable = value; }
        }
        public String remainingUpgradeTimeString { get { return _bgUpgradableObject.remainingUpgradeTimeString; } }
        public long remainingUpgradeTime { get { return _bgUpgradableObject.remainingUpgradeTime; } }
        public float progressUpgrade { get { return _bgUpgradableObject.progressUpgrade; } }
        /// <summary>
        /// Exposes the helper itself for members not mirrored on this class.
        /// </summary>
        public BgUpgradableObject cachedBgUpgradableObject { get { return _bgUpgradableObject; } }
        /// <summary>
        /// All arguments pass unchanged to the helper; the component hears about the upgrade only
        /// when the helper returns true.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            bool bSuccess = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
            if (bSuccess)
            {
                if (compBgObject != null)
                {
                    ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                    if (compBgUpgradable != null)
                        compBgUpgradable.Upgrade();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// The helper is cancelled first; the component is then told regardless of any outcome,
        /// because no result is returned.
        /// </summary>
        public void CancelUpgrade()
        {
            _bgUpgradableObject.CancelUpgrade();
            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                    compBgUpgradable.CancelUpgrade();
            }
        }

        /// <summary>
        /// isUpgradeOnly reaches only the helper; the component's FinishUpgradeNow takes no
        /// argument.
        /// </summary>
        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                    compBgUpgradable.FinishUpgradeNow();
            }
        }
    }
}
