/*
 * Models the guild high altar as an external object that has info and repair state but no hit
 * points or upgrades. Init builds the two helpers, and ArrangeData, ResetGamePlayData, Serialize,
 * Deserialize and the forwarding members all rely on them, so Init has to run first. Actions
 * update the helper and then, if a matching scene component is attached, replay on it. Repair
 * reaches the component only on success.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg.Interface;

namespace Player.Bg
{
    /// <summary>
    /// Not sealed, unlike the guild hall. Both interfaces are satisfied by delegation to the helper
    /// fields.
    /// </summary>
    public class BgGuildHighAltar : BgExternalObject, IBgInformable, IBgRepairable
    {
        /// <summary>
        /// Filled by CreateBgObjectGo. It is null before that, or if the attached component is
        /// another type.
        /// </summary>
        public CompBgGuildHighAltar compBgGuildHighAltar;

        /// <summary>
        /// Both helpers are null until Init, and each is built with this altar as owner.
        /// </summary>
        private BgInformableObject _bgInformableObject = null;
        private BgRepairableObject _bgRepairableObject = null;

        #region Factory Method

        public static BgObject CreateBgObject()
        {
            return new BgGuildHighAltar();
        }

        #endregion

        #region BgObject

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            // The base fields are set before the helpers are built from this.
            base.Init(id, bgProductTable, bgData);

            _bgInformableObject = new BgInformableObject(this);
            _bgRepairableObject = new BgRepairableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgGuildHighAltar = compBgObject as CompBgGuildHighAltar;
        }

        public override void ArrangeData(bool isMine)
        {
            // isMine is stored before the helpers arrange their data.
            this.isMine = isMine;

            _bgInformableObject.ArrangeData();
            _bgRepairableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgInformableObject.ResetGamePlayData();
            _bgRepairableObject.ResetGamePlayData();
        }

        #endregion

        #region AddComponent

        /// <summary>
        /// Returns an existing CompBgGuildHighAltar if one is present, so repeated calls never
        /// stack components.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildHighAltar>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildHighAltar>();
            }

            return compBgObject;
        }

        #endregion

        #region IBgSerializable

        public override Dictionary<string, object> Serialize()
        {
            // Only repair state is added after the base entries, and informable state is not
            // written.
            Dictionary<string, object> bgObjectInfo = base.Serialize();

            _bgRepairableObject.Serialize(bgObjectInfo);

            return bgObjectInfo;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Mirrors Serialize: base entries first, then the repair helper reads its keys.
            base.Deserialize(bgObjectInfo);

            _bgRepairableObject.Deserialize(bgObjectInfo);
        }

        #endregion 

        #region IBgInformable

        public void Inform()
        {
            // Helper first, then the ICompBgInformable component if attached.
            _bgInformableObject.Inform();

            if (compBgObject != null)
            {
                var compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                    compBgInformable.Inform();
            }
        }

        #endregion

        #region IBgRepairable

        /// <summary>
        /// Every IBgRepairable member below reads or writes the repair helper, and the altar holds
        /// no copy.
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

        public bool Repair(long startTime = 0)
        {
            // The component's Repair runs only when the helper returns true and it implements
            // ICompBgRepairable.
            bool result = _bgRepairableObject.Repair(startTime);

            if (result && compBgObject != null)
            {
                // The local compBgObject holds the cast of the field this.compBgObject.
                var compBgObject = this.compBgObject as ICompBgRepairable;
                if (compBgObject != null)
                    compBgObject.Repair();
            }

            return result;
        }

        public void CancelRepair()
        {
            // The local named compBgUpgradable holds the ICompBgRepairable cast, and it is
            // notified whenever it is non-null.
            _bgRepairableObject.CancelRepair();

            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as ICompBgRepairable;
                if (compBgUpgradable != null)
                    compBgUpgradable.CancelRepair();
            }
        }

        public void FinishRepairNow()
        {
            _bgRepairableObject.FinishRepairNow();

            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as ICompBgRepairable;
                if (compBgUpgradable != null)
                    compBgUpgradable.FinishRepairNow();
            }
        }

        #endregion

        #region IBgTouchable

        /// <summary>
        /// Overrides the base handler with an empty body, so double touch has no effect on this
        /// altar.
        /// </summary>
        public override void OnDoubleTouched()
        {

        }

        #endregion

    }
}
