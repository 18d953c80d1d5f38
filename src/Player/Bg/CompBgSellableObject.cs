/*
 * Keeps the building together with its IBgSellable view, taken by an as-cast that yields null when
 * the building lacks that interface.
 */
namespace Player.Bg
{
    using Player.Bg.Interface;
    using RenriVo.Base;
    using Player.Common;

    public class CompBgSellableObject : ICompBgSellable
    {
        BgObject _bgObject;
        IBgSellable _bgSellable;

        public CompBgSellableObject( BgObject bgObject )
        {
            _bgObject = bgObject;
            _bgSellable = _bgObject as IBgSellable;
        }

        public void Sell( int nectar, int gold )
        {
        }
    }
}
