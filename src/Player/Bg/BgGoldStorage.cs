/*
 * Models a storage building whose only nonzero capacity is gold. The gold capacity is read from
 * its product table, and the nectar, star and aether capacities are fixed at zero. After the base
 * creates the game object, its component is cast to the gold-storage type and cached in a typed
 * field. AddComponent reuses a component that is already present. A double touch opens the
 * building info window for this storage.
 */
using RenriVo.GUI.Windows;
using UnityEngine;
using RenriVo.GUI.BaseSystem;



namespace Player.Bg
{
    public sealed class BgGoldStorage : BgStorage
    {
        // Component
        public CompBgGoldStorage compBgGoldStorage;
        public BgGoldStorage()
        {

        }
        #region Mine
        public override int nectarCapacity
        {
            get
            {
                return 0;
            }
        }

        public override int goldCapacity
        {
            get
            {
                // The table is read on every access, so the value follows whichever table the
                // building holds at that moment.
                return bgProductTable.capacity;
            }
        }

        public override int starCapacity
        {
            get
            {
                return 0;
            }
        }
        public override int aetherCapacity
        {
            get
            {
                return 0;
            }
        }
        #endregion
        #region Default
        public static BgObject CreateBgObject()
        {
            return new BgGoldStorage();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGoldStorage = this.compBgObject as CompBgGoldStorage;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGoldStorage>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGoldStorage>();
            }
            return compBgObject;
        }

        public override void OnDoubleTouched()
        {
            var window = WindowManager.instance.PushWindow<BgInfoWindow>();
            window.SetBgInfoWindow(this);
        }
        #endregion
    }

}
