/*
 * Component for the high hero altar that only keeps a typed BgHeroHighAltar reference, set before
 * base setup and cleared on destroy; all other behaviour comes from CompBgHero.
 */
using UnityEngine;

namespace Player.Bg
{
    public sealed class CompBgHeroHighAltar : CompBgHero
    {
        private BgHeroHighAltar _bgHeroHighAltar;

        public CompBgHeroHighAltar()
        {

        }
        
        public override void Init( BgObject bgObject ){
            _bgHeroHighAltar = bgObject as BgHeroHighAltar;
            base.Init( bgObject );
        }
        
        protected override void OnDestroy()
        {
            _bgHeroHighAltar = null;

            base.OnDestroy();
        }
    
    }
}
