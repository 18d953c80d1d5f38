/*
 * A trap that reports how far its activation timer has run, reading a timer keyed by its id, and
 * opens an info window for itself on double-touch.
 */
using UnityEngine;
using Player;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
    public sealed class BgCampfire : BgTrap
    {
        public CompBgCampfire compBgCampfire;
        /// <summary>
        /// Zero means not activated, and progressDuration returns 0 while it stays zero.
        /// </summary>
        public long trapActivatedTime = 0;

        public BgCampfire()
            : base() { }

        public float progressDuration
        {
            get
            {
                if (trapActivatedTime != 0 && TimerManager.instance.IsTimerExist(id))
                {
                    long remainingTime = TimerManager.instance.GetRemainingTime(id);
                    // attackDamage times 1000 is used as the total length. For example,
                    // attackDamage 30 gives 30000, and with 12000 remaining the progress is (30000
                    // − 12000) / 30000 = 0.6.
                    long totalDuration = bgProductTable.attackDamage * 1000;
                    return (float)(totalDuration - remainingTime) / (float)totalDuration;
                }
                return 0;
            }
        }

        public static BgObject CreateBgObject()
        {
            return new BgCampfire();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgCampfire = compBgObject as CompBgCampfire;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgCampfire>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgCampfire>();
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
