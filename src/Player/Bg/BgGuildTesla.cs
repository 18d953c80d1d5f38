/*
 * Defines the guild tesla as a BgDefense that adds only its own scene component type and a
 * double-touch action. Double touch pushes the building info window and hands it this tesla.
 */
using Player.Common.Interface;
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Bg
{
    public sealed class BgGuildTesla : BgDefense
    {
        public CompBgGuildTesla compBgGuildTesla;

        #region Factory Method

        public static BgObject CreateBgObject()
        {
            return new BgGuildTesla();
        }

        #endregion

        #region BgObject

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            // The as-cast leaves the field null when compBgObject is not a CompBgGuildTesla.
            compBgGuildTesla = compBgObject as CompBgGuildTesla;
        }
        #endregion

        #region AddComponent

        /// <summary>
        /// Reuses an existing CompBgGuildTesla, because Unity's AddComponent would attach another
        /// one.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildTesla>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildTesla>();
            }

            return compBgObject;
        }

        #endregion

        #region IBgTouchable

        public override void OnDoubleTouched()
        {
            // The window is pushed with null arguments, then bound to this building through
            // SetBgInfoWindow.
            RenriVo.GUI.Windows.BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<RenriVo.GUI.Windows.BgInfoWindow>(null, true);
            bgInfoWindow.SetBgInfoWindow(this);
        }

        #endregion

    }
}
