/*
 * Guild wall variant of BgWall that keeps a typed CompBgGuildWall reference, reuses or attaches
 * that component on its GameObject, and opens the building info window on double touch.
 */
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg {
    public sealed class BgGuildWall : BgWall {
        public CompBgGuildWall compBgGuildWall;

        public static BgObject CreateBgObject() {
            return new BgGuildWall();
        }

        public override void CreateBgObjectGo() {
            base.CreateBgObjectGo();
            compBgGuildWall = compBgObject as CompBgGuildWall;
        }

        protected override CompBgObject AddComponent(GameObject bgGo) {
            var comp = bgGo.GetComponent<CompBgGuildWall>();
            if (comp == null)
                return bgGo.AddComponent<CompBgGuildWall>();
            else
                return comp;
        }

        /// <summary>
        /// Pushes a BgInfoWindow and fills it from this wall.
        /// </summary>
        public override void OnDoubleTouched() {
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }
    }
}
