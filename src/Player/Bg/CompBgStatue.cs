/*
 * Statue decoration that only keeps a typed BgStatue reference, set in Init and cleared in
 * OnDestroy before the base cleanup.
 */
using UnityEngine;

namespace Player.Bg
{
    // Statue decoration.
    public sealed class CompBgStatue : CompBgDecoration
    {
        private BgStatue _bgStatue;

        public override void Init(BgObject bgObject)
        {
            _bgStatue = bgObject as BgStatue;
            base.Init(bgObject);
        }

        protected override void OnDestroy()
        {
            _bgStatue = null;
            base.OnDestroy();
        }
    }
}
