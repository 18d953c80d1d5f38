/*
 * Models a guild buff statue, a building whose repair behavior is held in a helper created in
 * Init, so Init must precede any other call. ArrangeData and ResetGamePlayData run the building
 * base first and the helper second. Serialization appends the helper's repair entries to the base
 * dictionary. Each repair action updates the helper first and then mirrors it on the component
 * when one exists and implements ICompBgRepairable. A double touch does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg.Interface;

namespace Player.Bg
{
    public sealed class BgGuildBuffStatue : BgBuilding, IBgRepairable
    {
        // Component
        public CompBgGuildBuffStatue compBgGuildBuffStatue;

        // Game Data
        private BgRepairableObject _bgRepairableObject;

        public static BgObject CreateBgObject()
        {
            return new BgGuildBuffStatue();
        }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            // Until this line runs the helper is null, so the repair properties, Serialize and
            // Deserialize throw a NullReferenceException if called before Init.
            _bgRepairableObject = new BgRepairableObject(this);
        }


        #region Component Data
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildBuffStatue = this.compBgObject as CompBgGuildBuffStatue;
        }
        #endregion

        public override void ArrangeData(bool isMine)
        {
            // Base runs before the helper, matching the order used by Serialize and Deserialize.
            base.ArrangeData(isMine);
            _bgRepairableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            base.ResetGamePlayData();
            _bgRepairableObject.ResetGamePlayData();
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildBuffStatue>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildBuffStatue>();
            }
            return compBgObject;
        }

        #region Touched
        public override void OnDoubleTouched()
        {

        }
        #endregion

        #region IBgRepairable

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
            // Writes straight to the helper without telling the component, unlike Repair.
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
            // The default startTime of 0 is passed through unchanged, and its meaning is up to the
            // helper. The component is told to repair only when the helper returns true.
            bool isRepaired = _bgRepairableObject.Repair(startTime);

            if (isRepaired && this.compBgObject != null)
            {
                var compBgRepairable = this.compBgObject as ICompBgRepairable;
                if (compBgRepairable != null)
                {
                    compBgRepairable.Repair();
                }
            }

            return isRepaired;
        }

        public void CancelRepair()
        {
            _bgRepairableObject.CancelRepair();

            // Cancel is forwarded to the component without checking the helper, because
            // CancelRepair returns nothing to check.
            if (this.compBgObject != null)
            {
                var compBgRepairable = this.compBgObject as ICompBgRepairable;
                if (compBgRepairable != null)
                {
                    compBgRepairable.CancelRepair();
                }
            }
        }

        public void FinishRepairNow()
        {
            _bgRepairableObject.FinishRepairNow();

            // Follows the same pattern as CancelRepair: the helper acts first, then the component
            // if it is present and repairable.
            if (this.compBgObject != null)
            {
                var compBgRepairable = this.compBgObject as ICompBgRepairable;
                if (compBgRepairable != null)
                {
                    compBgRepairable.FinishRepairNow();
                }
            }
        }


        #endregion

        public override Dictionary<string, object> Serialize()
        {
            var serializedData = base.Serialize();
            // Repair entries go into the same dictionary the base produced, so the caller gets one
            // combined map.
            _bgRepairableObject.Serialize(serializedData);
            return serializedData;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
            // Base data is restored before the repair helper reads its entries from the same
            // dictionary.
            _bgRepairableObject.Deserialize(bgObjectInfo);
        }
    }
}
