/*
 * Rock obstacle that only keeps a typed BgRock reference, set in Init and cleared in OnDestroy;
 * removal comes from CompBgObstacle.
 */
using UnityEngine;

namespace Player.Bg
{
    // Rock obstacle.
    public sealed class CompBgRock : CompBgObstacle
    {
        private BgRock _bgRock;

        public override void Init(BgObject bgObject)
        {
            _bgRock = bgObject as BgRock;
            base.Init(bgObject);
        }

        protected override void OnDestroy()
        {
            _bgRock = null;
            base.OnDestroy();
        }
    }
}
