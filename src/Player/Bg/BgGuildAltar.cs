/*
 * Models a guild altar that can show a notice and be repaired, with both behaviors held in helper
 * objects built in Init. Each repair member forwards to the repairable helper and then, when a
 * component implementing the matching interface exists, mirrors the change on it; Inform does the
 * same with the informable helper. Serialization extends the base dictionary with the repair state
 * only. Init must run before any other member, because the helpers are null until then. A double
 * touch does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg.Interface;

namespace Player.Bg
{
    public class BgGuildAltar : BgExternalObject, IBgInformable, IBgRepairable
    {
        // Component
        public CompBgGuildAltar compBgGuildAltar;

        // Game Data
        private BgInformableObject _bgInformableObject;
        /// <summary>
        /// Owns all repair state; every IBgRepairable member below reads or writes through it.
        /// </summary>
        private BgRepairableObject _bgRepairableObject;

        public static BgObject CreateBgObject()
        {
            return new BgGuildAltar();
        }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            _bgInformableObject = new BgInformableObject(this);
            _bgRepairableObject = new BgRepairableObject(this);
        }


        #region Component Data
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildAltar = this.compBgObject as CompBgGuildAltar;
        }
        #endregion

        public override void ArrangeData(bool isMine)
        {
            // Only the flag and the two helpers are touched here; base.ArrangeData is not invoked.
            this.isMine = isMine;
            _bgInformableObject.ArrangeData();
            _bgRepairableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgInformableObject.ResetGamePlayData();
            _bgRepairableObject.ResetGamePlayData();
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildAltar>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildAltar>();
            }
            return compBgObject;
        }


        public override Dictionary<string, object> Serialize()
        {
            // The repair helper adds its entries to the dictionary the base built, so base keys
            // and repair keys share one flat map. Deserialize reads them back in the same order.
            var serializedData = base.Serialize();
            _bgRepairableObject.Serialize(serializedData);
            return serializedData;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
            _bgRepairableObject.Deserialize(bgObjectInfo);

        }

        #region IBgInformable
        public void Inform()
        {
            _bgInformableObject.Inform();
            // The null check lets notices work before the game object exists, and the as cast
            // skips components that do not implement ICompBgInformable.
            if (this.compBgObject != null)
            {
                var notice = this.compBgObject as ICompBgInformable;
                if (notice != null)
                {
                    notice.Inform();
                }
            }
        }

        #endregion

        #region IBgRepairable

        public BgProductTable nextRepairableBgProductTable
        {
            // These properties are views of the helper's state. Only isRepaired and
            // repairStartTime have setters, and both write straight through.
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
            // The return value comes from the helper, and the component plays the repair only when
            // that call reports true, so a refused repair sends nothing to it.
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
            // Unlike Repair, the component is notified regardless of the helper's outcome, since
            // this call yields no result to test.
            _bgRepairableObject.CancelRepair();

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
        #region Touched
        /// <summary>
        /// A double touch on the altar has no effect.
        /// </summary>
        public override void OnDoubleTouched()
        {
            
        }
        #endregion
    }
}
