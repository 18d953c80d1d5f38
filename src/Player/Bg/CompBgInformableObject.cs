/*
 * Keeps a BgObject and its IBgInformable view. Inform has an empty body, so calling it does
 * nothing.
 */
namespace Player.Bg
{
    public class CompBgInformableObject : Player.Bg.Interface.ICompBgInformable
    {
        BgObject _bgObject;
        Bg.Interface.IBgInformable _bgInformable;

        public CompBgInformableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            _bgInformable = bgObject as Bg.Interface.IBgInformable;
        }

        public void Inform()
        {
        }
    }
}
