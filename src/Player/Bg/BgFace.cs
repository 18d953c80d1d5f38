/*
 * Face object bound to a dock; on top of its base's dock placement it adds only a CompBgFace
 * component and a typed handle to it.
 */
namespace Player.Bg
{
    using UnityEngine;

    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Controller;
    using RenriVo.GUI.BaseSystem;
    using RenriVo.GUI.Windows;
    using RenriVo.GUI;
    using RenriVo.Manager;
    using RenriVo;

    public sealed class BgFace : BgExternalObject
    {
        //Definition=============================================

        public static BgObject CreateBgObject()
        {
            return new BgFace();
        }

        public CompBgFace compBgFace;

        //Info===================================================
       
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            // Null if the component created by the base is not a CompBgFace.
            compBgFace = compBgObject as CompBgFace;
        }

        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
        }

        /// <summary>
        /// Left empty: there is no game-play state to reset, and a double tap does nothing.
        /// </summary>
        public override void ResetGamePlayData()
        {
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Reuses a CompBgFace already on the GameObject, so repeated creation does not stack
            // components.
            CompBgObject comp = bgGo.GetComponent<CompBgFace>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgFace>();
            }
            return comp;
        }

        public override void OnDoubleTouched()
        {
        }
    }
}
