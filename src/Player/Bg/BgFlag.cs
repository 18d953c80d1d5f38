/*
 * Flag decoration that adds a CompBgFlag component and keeps a typed handle to it; a double tap
 * does nothing.
 */
namespace Player.Bg
{
    using UnityEngine;

    using RenriVo.Controller;
    using RenriVo.Manager;
    using RenriVo.GUI;
    using RenriVo.Base;

    public sealed class BgFlag : BgDecoration
    {
        //Definition=============================================

        public CompBgFlag compBgFlag;

        public BgFlag() { }

        public static BgObject CreateBgObject()
        {
            return new BgFlag();
        }

        //Info===================================================

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            // Null when the base created a component of another type.
            compBgFlag = compBgObject as CompBgFlag;
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Reuses an existing CompBgFlag, so creation can run again on the same GameObject
            // without adding another.
            CompBgObject comp = bgGo.GetComponent<CompBgFlag>();

            if (comp == null)
            {
                return bgGo.AddComponent<CompBgFlag>();
            }

            return comp;
        }

        public override void OnDoubleTouched()
        {
        }
    }
}
