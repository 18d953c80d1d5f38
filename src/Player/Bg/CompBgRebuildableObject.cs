/*
 * Manages a building's rebuild progress bar. The constructor calls Rebuild at once if the building
 * is already rebuilding, and both CancelRebuild and FinishRebuildNow simply remove that bar by
 * building id.
 */
namespace Player.Bg
{
    using RenriVo.GUI;
    using Player.Common.Interface;
    using Player.Bg.Interface;
    using UnityEngine;

    public class CompBgRebuildableObject : ICompBgRebuildable
    {
        BgObject _bgObject;
        IBgRebuildable _bgRebuildable;

        public CompBgRebuildableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            // bgObject must implement IBgRebuildable, since the result of this cast is read
            // without a null check.
            _bgRebuildable = bgObject as IBgRebuildable;

            if (_bgRebuildable.isRebuilding)
            {
                Rebuild();
            }
        }

        public void Rebuild()
        {
            UIProgressInfo hpbar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.REBUILD, _bgObject, string.Empty);
            // The bar is hidden only when the building is IDestructible and its progressHP is not
            // exactly 1.
            if (hpbar != null && _bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1f)
            {
                hpbar.Hide(false);
            }
        }

        public void CancelRebuild()
        {
            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.REBUILD, _bgObject.id);
            
        }

        public void FinishRebuildNow()
        {
            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.REBUILD, _bgObject.id);
        }
    }
}
