/*
 * Component for the hero temple building that stores a typed BgHeroTemple reference before base
 * setup and clears it on destroy; all other behaviour comes from CompBgBuilding.
 */
using UnityEngine;

namespace Player.Bg
{
    public sealed class CompBgHeroTemple : CompBgBuilding
    {
        private BgHeroTemple _bgHeroTemple;


        public CompBgHeroTemple()
        {

        }
        
        public override void Init( BgObject bgObject ){

            _bgHeroTemple = bgObject as BgHeroTemple;

            base.Init(bgObject);
        }

        protected override void OnDestroy()
        {
            _bgHeroTemple = null;

            base.OnDestroy();
        }

    }
}
