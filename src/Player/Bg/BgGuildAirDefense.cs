/*
 * Models a guild air-defense building on the shared defense base, adding only its own component
 * type and a touch handler. CreateBgObjectGo lets the base build the game object and then caches
 * the base's component cast to the specific type. A double touch opens the info window.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;



namespace Player.Bg
{
    public sealed class BgGuildAirDefense : BgDefense
    {
        // Component
        public CompBgGuildAirDefense compBgGuildAirDefense;
        public BgGuildAirDefense()
        {

        }
        #region Default
        public static BgObject CreateBgObject()
        {
            return new BgGuildAirDefense();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildAirDefense = this.compBgObject as CompBgGuildAirDefense;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // GetComponent runs first, so a game object that already has this component is not
            // given a second one.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildAirDefense>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildAirDefense>();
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
