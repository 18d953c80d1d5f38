/*
 * Pairs a BgObject with the IBgInformable contract. Inform, ArrangeData and ResetGamePlayData are
 * empty, so calling them has no effect.
 */
namespace Player.Bg
{
    using Player.Bg.Interface;

    public class BgInformableObject : IBgInformable
    {
        private BgObject _bgObject;
        private IBgInformable _bgInformable;

        public BgInformableObject(BgObject bgObject)
        {
            this._bgObject = bgObject;
            // The as cast leaves this null when the BgObject does not implement IBgInformable.
            this._bgInformable = bgObject as IBgInformable;
        }

        public void ArrangeData()
        {
        }

        public void Inform()
        {
        }

        public void ResetGamePlayData()
        {
        }
    }
}
