/*
 * Guild wizard hand as a BgDefense variant. It stores a typed CompBgGuildWizardHand once the scene
 * object is built, reuses or adds that component on the GameObject, and shows the info window on
 * double touch.
 */
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg {
    public sealed class BgGuildWizardHand : BgDefense {
        public CompBgGuildWizardHand compBgGuildWizardHand;

        public static BgObject CreateBgObject() {
            return new BgGuildWizardHand();
        }

        public override void CreateBgObjectGo() {
            base.CreateBgObjectGo();
            compBgGuildWizardHand = compBgObject as CompBgGuildWizardHand;
        }

        /// <summary>
        /// Reuses an existing component instead of adding a second one.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo) {
            var comp = bgGo.GetComponent<CompBgGuildWizardHand>();
            if (comp == null)
                return bgGo.AddComponent<CompBgGuildWizardHand>();
            else
                return comp;
        }

        public override void OnDoubleTouched() {
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }
    }
}
