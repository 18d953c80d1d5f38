/*
 * Storage component for nectar storage that only holds a typed BgNectarStorage reference, set
 * before base setup and cleared on destroy; all storage behaviour comes from CompBgStorage.
 */
using UnityEngine;

namespace Player.Bg
{
    public sealed class CompBgNectarStorage : CompBgStorage
    {
        private BgNectarStorage _bgNectarStorage;

        public CompBgNectarStorage()
        {

        }
        
        public override void Init( BgObject bgObject ){
            _bgNectarStorage = bgObject as BgNectarStorage;
            
            base.Init( bgObject );
        }
    
        protected override void OnDestroy()
        {
            _bgNectarStorage = null;

            base.OnDestroy();
        }
    }
}
