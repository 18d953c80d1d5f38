/*
 * A defense building whose double touch opens the building info window for it. Like the other tile
 * objects, it creates or reuses its own CompBgTesla component and keeps a typed reference to it.
 */
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg
{
    public sealed class BgTesla : BgDefense
    {
        public CompBgTesla compBgTesla;

        public static BgObject CreateBgObject()
        {
            return new BgTesla();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgTesla = compBgObject as CompBgTesla;
        }

        /// <summary>
        /// Reuses any CompBgTesla already on the GameObject instead of adding a duplicate.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgTesla>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgTesla>();
            else
                return compBgObject;
        }

        public override void OnDoubleTouched()
        {
            // Pushes a BgInfoWindow through the window manager, then fills it with this building's
            // data.
            var window = RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }
    }
    // End of file.
}
