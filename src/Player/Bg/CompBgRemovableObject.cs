/*
 * Manages a building's removal progress bar. The constructor calls Remove at once if removal is
 * already under way, and CancelRemove and FinishRemoveNow each drop the bar by building id.
 */
namespace Player.Bg
{
    using RenriVo.GUI;
    using Player.Common.Interface;
    using Player.Bg.Interface;


    public class CompBgRemovableObject : ICompBgRemovable
    {
        BgObject _bgObject;
        IBgRemovable _bgRemovable;

        public CompBgRemovableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            // bgObject must implement IBgRemovable, since isBeingRemove is read from the cast
            // result without a null check.
            _bgRemovable = bgObject as IBgRemovable;

            if (_bgRemovable.isBeingRemove)
            {
                Remove();
            }
        }

        public void Remove()
        {
            UIProgressInfo hpbar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.REMOVE, _bgObject, string.Empty);
            // Hiding applies only to an IDestructible building whose progressHP differs from 1.
            if (hpbar != null && _bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1f)
            {
                hpbar.Hide(true);
            }
        }

        public void CancelRemove()
        {
            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.REMOVE, _bgObject.id);

            
        }

        public void FinishRemoveNow( int reward )
        {
            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.REMOVE, _bgObject.id);
        }
    }
}
