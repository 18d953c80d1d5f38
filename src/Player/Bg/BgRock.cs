/*
 * A rock obstacle marked as unmovable: it creates or reuses a CompBgRock on its GameObject, keeps
 * a typed reference to it, and ignores double touches.
 */
using UnityEngine;

namespace Player.Bg
{
    public sealed class BgRock : BgObstacle, Interface.IBgUnMovable
    {
        public CompBgRock compBgRock;

        public static BgObject CreateBgObject()
        {
            return new BgRock();
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgRock = compBgObject as CompBgRock;
        }

        /// <summary>
        /// GetComponent runs first, so an existing CompBgRock is reused and repeated calls never
        /// stack a second one.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgRock>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgRock>();
            else
                return compBgObject;
        }

        public override void OnDoubleTouched() { }
    }
}
