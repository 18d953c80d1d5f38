/*
 * Models the hell gate as an external building that can be upgraded, repaired and inspected. Init
 * builds the informable, upgradable and repairable helpers that most other members forward to, so
 * it must come before ArrangeData, ResetGamePlayData, serialization and the forwarded calls. Each
 * action updates its helper first and then, when the scene component implements the matching
 * component interface, repeats the action there. Both upgrade and repair progress are saved:
 * Serialize and Deserialize pass one dictionary to the upgrade helper and then to the repair
 * helper.
 */
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using Player.Bg.Interface;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Bg
{
    public sealed class BgHellGate : BgExternalObject,
        IBgInformable, IBgRepairable, IBgUpgradable
    {
        public BgHellGate() : base()
        {
        }

        /// <summary>
        /// Base setup comes first so the helpers are built around an initialized object; calling
        /// Init again replaces all three helpers.
        /// </summary>
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgRepairableObject = new BgRepairableObject(this);
        }

        public static BgObject CreateBgObject()
        {
            return new BgHellGate();
        }

        /// <summary>
        /// Keeps a typed reference to the scene component; the cast gives null when the component
        /// is not a CompBgHellGate.
        /// </summary>
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgHellGate = compBgObject as CompBgHellGate;
        }

        /// <summary>
        /// Sets ownership before the helpers arrange their data, so the flag is current when they
        /// run.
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
        /// Reuses an existing CompBgHellGate and adds one only when none is present, so components
        /// do not stack.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var comp = bgGo.GetComponent<CompBgHellGate>();
            if(comp == null)
                return bgGo.AddComponent<CompBgHellGate>();
            else
                return comp;
        }

        #region IBgInformable
        public void Inform()
        {
            _bgInformableObject.Inform();
            if (compBgObject != null)
            {
                var compBgInformable = compBgObject as Interface.ICompBgInformable;
                if (compBgInformable != null) compBgInformable.Inform();
            }
        }
        #endregion

        /// <summary>
        /// Acts only in BUILD game mode, where it calls the build HUD's OnClickSpecialDefense; in
        /// every other mode a double touch does nothing. The HUD is fetched with GetComponent on
        /// each touch.
        /// </summary>
        public override void OnDoubleTouched()
        {
            if (global::RenriVo.Controller.Main.instance.gameMode == global::RenriVo.Controller.Main.GameModeType.BUILD)
            {
                NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickSpecialDefense();
            }
        }

        #region IBgUpgradable
        public bool isBeingUpgraded
        {
            get { return _bgUpgradableObject.isBeingUpgraded; }
        }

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

        public string remainingUpgradeTimeString
        {
            get { return _bgUpgradableObject.remainingUpgradeTimeString; }
        }

        public long remainingUpgradeTime
        {
            get { return _bgUpgradableObject.remainingUpgradeTime; }
        }

        public float progressUpgrade
        {
            get { return _bgUpgradableObject.progressUpgrade; }
        }

        /// <summary>
        /// Exposes the helper so callers can reach upgrade members that are not forwarded here.
        /// </summary>
        public BgUpgradableObject cachedBgUpgradableObject
        {
            get { return _bgUpgradableObject; }
        }

        /// <summary>
        /// Returns the helper's result, and the component starts its upgrade display only when that
        /// result is true.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            var result = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

            if (result == true && compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.Upgrade();
            }

            return result;
        }

        /// <summary>
        /// Cancel and finish are forwarded to the component without a result check, because the
        /// helper methods return nothing.
        /// </summary>
        public void CancelUpgrade()
        {
            _bgUpgradableObject.CancelUpgrade();
            if(compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.CancelUpgrade();
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.FinishUpgradeNow();
            }
        }
        #endregion IBgUpgradable

        #region IBgRepairable
        /// <summary>
        /// Repair state is owned by the repair helper; these properties read or write it directly.
        /// </summary>
        public BgProductTable nextRepairableBgProductTable
        {
            get { return _bgRepairableObject.nextRepairableBgProductTable; }
        }

        public bool repairable
        {
            get { return _bgRepairableObject.repairable; }
        }

        public bool isRepaired
        {
            get { return _bgRepairableObject.isRepaired; }
            set { _bgRepairableObject.isRepaired = value; }
        }

        public bool isBeingRepaired
        {
            get { return _bgRepairableObject.isBeingRepaired; }
        }

        public long repairStartTime
        {
            get { return _bgRepairableObject.repairStartTime; }
            set { _bgRepairableObject.repairStartTime = value; }
        }

        public string remainingRepairTimeString
        {
            get { return _bgRepairableObject.remainingRepairTimeString; }
        }

        public long remainingRepairTime
        {
            get { return _bgRepairableObject.remainingRepairTime; }
        }

        public float progressRepair
        {
            get { return _bgRepairableObject.progressRepair; }
        }

        /// <summary>
        /// isRepaired is read after the helper's Repair call. The component's Repair therefore runs
        /// only when the helper reported success and the gate is still not marked repaired, while
        /// the helper's result is returned either way. Example: if the call succeeds but leaves
        /// isRepaired true, the component is not told.
        /// </summary>
        public bool Repair(long startTime = 0)
        {
            var result = _bgRepairableObject.Repair(startTime);
            if (isRepaired == false && result == true && compBgObject != null)
            {
                var compBgRepairable = compBgObject as Interface.ICompBgRepairable;
                if (compBgRepairable != null) compBgRepairable.Repair();
            }

            return result;
        }

        /// <summary>
        /// Cancel and finish are forwarded without a result check; the component is told whenever
        /// it implements ICompBgRepairable.
        /// </summary>
        public void CancelRepair()
        {
            _bgRepairableObject.CancelRepair();
            if (compBgObject != null)
            {
                var compBgRepairable = compBgObject as Interface.ICompBgRepairable;
                if (compBgRepairable != null) compBgRepairable.CancelRepair();
            }
        }

        public void FinishRepairNow()
        {
            _bgRepairableObject.FinishRepairNow();
            if (compBgObject != null)
            {
                var compBgRepairable = compBgObject as Interface.ICompBgRepairable;
                if (compBgRepairable != null) compBgRepairable.FinishRepairNow();
            }
        }

        #endregion IBgRepairable

        /// <summary>
        /// The upgrade entries are written before the repair entries, into the dictionary the base
        /// produced.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dictionary = base.Serialize();
            _bgUpgradableObject.Serialize(dictionary);
            _bgRepairableObject.Serialize(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Reads the same dictionary back: base fields, then upgrade, then repair.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
            _bgUpgradableObject.Deserialize(bgObjectInfo);
            _bgRepairableObject.Deserialize(bgObjectInfo);
        }

        /// <summary>
        /// Set in CreateBgObjectGo; null before that, or when the component is of another type.
        /// </summary>
        public CompBgHellGate compBgHellGate;

        private BgInformableObject _bgInformableObject;
        private BgUpgradableObject _bgUpgradableObject;
        private BgRepairableObject _bgRepairableObject;
    }
}
