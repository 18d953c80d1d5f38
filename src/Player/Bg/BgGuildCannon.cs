/*
 * Models a guild cannon on the defense base. Beyond the base, it only names its component type,
 * caches that component after CreateBgObjectGo, and pushes the building info window on a double
 * touch.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;



namespace Player.Bg
{
    public sealed class BgGuildCannon : BgDefense
    {
        // Component
        public CompBgGuildCannon compBgGuildCannon;
        public BgGuildCannon()
        {

        }
        #region Default
        public static BgObject CreateBgObject()
        {
            return new BgGuildCannon();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildCannon = this.compBgObject as CompBgGuildCannon;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Returns the component already on the object if there is one and otherwise adds it,
            // so calling this twice does not stack components.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildCannon>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildCannon>();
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
