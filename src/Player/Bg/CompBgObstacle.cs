/*
 * Obstacle base that adds removal to a tile object by creating a CompBgRemovableObject helper in
 * Init and forwarding Remove, CancelRemove and FinishRemoveNow to it. Those calls throw if made
 * before Init.
 */
using Player.Bg.Interface;
using UnityEngine;

namespace Player.Bg
{
    // Symbol of a blocking object that stops units in the game.
    public abstract class CompBgObstacle : CompBgTileObject, ICompBgRemovable
    {
        private BgObstacle _bgObstacle;
        private CompBgRemovableObject _compBgRemovableObject;

        public override void Init(BgObject bgObject)
        {
            // Yields null when the object is not a BgObstacle; it is set before base.Init runs.
            _bgObstacle = bgObject as BgObstacle;
            base.Init(bgObject);

            _compBgRemovableObject = new CompBgRemovableObject(bgObject);
        }
        
        public void Remove()
        {
            _compBgRemovableObject.Remove();
        }

        public void CancelRemove()
        {
            _compBgRemovableObject.CancelRemove();
        }

        public void FinishRemoveNow(int reward)
        {
            _compBgRemovableObject.FinishRemoveNow(reward);
        }

        /// <summary>
        /// Drops the local references first, then lets the base remove the UI.
        /// </summary>
        protected override void OnDestroy()
        {
            _bgObstacle = null;
            _compBgRemovableObject = null;
            base.OnDestroy();
        }
    }
}
