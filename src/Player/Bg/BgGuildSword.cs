/*
 * Models the guild sword as an external object with info and repair state and no damage or upgrade
 * support. Init creates both helpers and must precede ArrangeData, ResetGamePlayData,
 * serialisation and the forwarding members, which all use them. Each action updates its helper and
 * then, when a matching scene component is attached, repeats on it. Repair only does so when the
 * helper succeeds, and only repair state is serialised.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg.Interface;

namespace Player.Bg
{
    /// <summary>
    /// Same shape as the high altar, differing only in its component type.
    /// </summary>
    public class BgGuildSword : BgExternalObject, IBgInformable, IBgRepairable
    {
        /// <summary>
        /// Assigned in CreateBgObjectGo. It is null before that, or when the attached component is
        /// a different type.
        /// </summary>
        public CompBgGuildSword compBgGuildSword;

        /// <summary>
        /// Both helpers stay null until Init builds them with this sword as owner.
        /// </summary>
        private BgInformableObject _bgInformableObject = null;
        private BgRepairableObject _bgRepairableObject = null;

        #region Factory Method

        public static BgObject CreateBgObject()
        {
            return new BgGuildSword();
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

            compBgGuildSword = compBgObject as CompBgGuildSword;
        }

        public override void ArrangeData(bool isMine)
        {
            // isMine is set before the helpers arrange their data.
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
        /// Returns any CompBgGuildSword already on the GameObject, so repeated calls do not add
        /// duplicates.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildSword>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildSword>();
            }

            return compBgObject;
        }

        #endregion

        #region IBgSerializable

        public override Dictionary<string, object> Serialize()
        {
            // After the base entries, only the repair helper writes keys, and informable state is
            // not saved.
            Dictionary<string, object> bgObjectInfo = base.Serialize();

            _bgRepairableObject.Serialize(bgObjectInfo);

            return bgObjectInfo;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Same order as Serialize: base entries, then repair state.
            base.Deserialize(bgObjectInfo);

            _bgRepairableObject.Deserialize(bgObjectInfo);
        }

        #endregion 

        #region IBgInformable

        public void Inform()
        {
            // Helper first, then the ICompBgInformable component when one is attached.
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
        /// Each IBgRepairable member below reads or writes the repair helper directly.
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
            // startTime passes through unchanged. The component is told only if the helper returns
            // true.
            bool result = _bgRepairableObject.Repair(startTime);

            if (result && compBgObject != null)
            {
                // The local compBgObject is the ICompBgRepairable cast of the field.
                var compBgObject = this.compBgObject as ICompBgRepairable;
                if (compBgObject != null)
                    compBgObject.Repair();
            }

            return result;
        }

        public void CancelRepair()
        {
            // Cancel and finish have no result, so the component is notified whenever the cast
            // succeeds.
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
        /// Empty override, so double touch does nothing for the sword.
        /// </summary>
        public override void OnDoubleTouched()
        {

        }

        #endregion

    }
}
