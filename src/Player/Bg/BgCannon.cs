/*
 * A defense object that attaches or reuses a CompBgCannon on its scene object, keeps a typed
 * reference to it, and opens the info window for itself on double-touch.
 */
using UnityEngine;
using Player;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
	public sealed class BgCannon : BgDefense
    {
        public CompBgCannon compBgCannon;


        public BgCannon() { }

        public static BgObject CreateBgObject()
        {
            return new BgCannon();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgCannon = compBgObject as CompBgCannon;
        }

        /// <summary>
        /// Reusing an existing CompBgCannon keeps a GameObject from holding two of them.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
			CompBgObject compBgObject = bgGo.GetComponent<CompBgCannon>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgCannon>();
            return compBgObject;
        }

        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow
            <BgInfoWindow>();
            bgInfoWindow.SetBgInfoWindow(this);
        }
    }
}
