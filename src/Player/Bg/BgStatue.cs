/*
 * A decorative statue: it creates or reuses a CompBgStatue on its GameObject, keeps a typed
 * reference to it, and does nothing on a double touch.
 */
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg
{
    /// <summary>
    /// 동상
    /// </summary>
    public sealed class BgStatue : BgDecoration
    {
        public CompBgStatue compBgStatue;

        public static BgObject CreateBgObject()
        {
            return new BgStatue();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            // Null when the created component is not a CompBgStatue.
            compBgStatue = compBgObject as CompBgStatue;
        }

        /// <summary>
        /// An existing CompBgStatue is reused instead of adding a second one to the same
        /// GameObject.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgStatue>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgStatue>();
            else
                return compBgObject;
        }

        public override void OnDoubleTouched( ) { }
    }
    // End of file.
}
