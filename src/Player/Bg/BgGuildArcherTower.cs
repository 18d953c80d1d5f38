/*
 * Models a guild archer tower. It reuses the defense base for behavior and only supplies its own
 * component type, caching that component after the base creates the game object. A double touch
 * opens the building info window.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;



namespace Player.Bg
{
    public sealed class BgGuildArcherTower : BgDefense
    {
        // Component
        public CompBgGuildArcherTower compBgGuildArcherTower;
        public BgGuildArcherTower()
        {

        }
        #region Default
        public static BgObject CreateBgObject()
        {
            return new BgGuildArcherTower();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildArcherTower = this.compBgObject as CompBgGuildArcherTower;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Looks up an existing component first, so repeated calls return the same instance
            // instead of adding another.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildArcherTower>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildArcherTower>();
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
