/*
 * Defines the guild mortar as a BgDefense that adds only its own scene component type and a
 * double-touch action. Double touch pushes the building info window and gives it this mortar.
 */
using Player.Common.Interface;
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Bg
{
    public sealed class BgGuildMortar : BgDefense
    {
        public CompBgGuildMortar compBgGuildMortar;

        #region Factory Method

        public static BgObject CreateBgObject()
        {
            return new BgGuildMortar();
        }

        #endregion

        #region BgObject

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            // The as-cast leaves the field null if compBgObject is not a CompBgGuildMortar.
            compBgGuildMortar = compBgObject as CompBgGuildMortar;
        }
        #endregion

        #region AddComponent

        /// <summary>
        /// Reuses an existing CompBgGuildMortar on the GameObject, because Unity's AddComponent
        /// would otherwise attach a second one.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildMortar>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildMortar>();
            }

            return compBgObject;
        }

        #endregion

        #region IBgTouchable

        public override void OnDoubleTouched()
        {
            // The window is pushed with null arguments and then given this building through
            // SetBgInfoWindow.
            RenriVo.GUI.Windows.BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<RenriVo.GUI.Windows.BgInfoWindow>(null, true);
            bgInfoWindow.SetBgInfoWindow(this);
        }

        #endregion

    }
}
