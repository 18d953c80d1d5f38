/*
 * Batches deployable-area refreshes: BgData instances registered during a frame are each refreshed
 * once in LateUpdate, and the list is then emptied. hideMode starts true and is passed negated to
 * UpdateCanDeployArea, so the deployable area is drawn only after hideMode is set false.
 */
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;


namespace RenriVo.Manager
{
    public class TileRefreshManager : MonoBehaviour
    {
        private static TileRefreshManager _instance;
        public static TileRefreshManager instance
        {
            get
            {
                return _instance;
            }
        }

        public bool hideMode { get; set; }

        private bool _isRefreshDeployArea;
        private List<Player.Bg.BgData> _bgDataListForRefreshArea = new List<Player.Bg.BgData>();
        public void RegisterRefreshDeployArea(Player.Bg.BgData refreshEntity)
        {
            // A duplicate registration is ignored, so many requests for one BgData in a frame
            // cause a single refresh.
            if (!_bgDataListForRefreshArea.Contains(refreshEntity))
            {
                _isRefreshDeployArea = true;
                _bgDataListForRefreshArea.Add(refreshEntity);
            }
        }

        public void Log(string message)
        {
        }

        public void Log(string tag, string message)
        {
        }

        void Awake()
        {
            _instance = this;
            hideMode = true;

            _bgDataListForRefreshArea.Clear();
        }

        void LateUpdate()
        {
            // The flag lets frames with no registration skip the loop.
            if (_isRefreshDeployArea)
            {
                foreach (var iter in _bgDataListForRefreshArea)
                {
                    if (iter != null)
                    {
                        iter.RefreshDeployableArea();
                        iter.UpdateCanDeployArea(!hideMode);
                    }
                }

                // Cleared after the loop, so every registration is handled once and must be made
                // again for a later refresh.
                _bgDataListForRefreshArea.Clear();
                _isRefreshDeployArea = false;
            }
        }

        void OnDestroy()
        {
            _instance = null;
        }
    }
}
