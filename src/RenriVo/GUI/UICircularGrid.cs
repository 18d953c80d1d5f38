using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI
{
    /// <summary>
    /// A grid for long lists that keeps only the rows the clip area of its panel can show. The
    /// rows are laid out one cell apart from the first shown list index on; when the list is
    /// scrolled (the panel's clip area moves) rows are reused for the new indices and filled
    /// through onItemChangeHandler. The grid runs along x when its draggable panel drags along x,
    /// else along y (downwards).
    /// </summary>
    public class UICircularGrid : MonoBehaviour
    {
        /// <summary>
        /// Fills a reused row with the list item at index; false when there is no item there, and
        /// the row is then hidden.
        /// </summary>
        public delegate bool OnItemChangeHandler(GameObject obj, int index);

        /// <summary>
        /// Called with the drag offset (in list space, positive towards the end of the list) when
        /// a drag of the panel ends.
        /// </summary>
        public delegate void OnEndDragingHandler(Vector2 delta);

        public float cellWidth = 200f;
        public float cellHeight = 200f;

        /// <summary>
        /// Lays the rows out again on the next frame, for the current item count.
        /// </summary>
        public bool excuteNow = false;

        public OnItemChangeHandler onItemChangeHandler;

        private OnEndDragingHandler _onEndDragingHandler;

        private List<Transform> _rows = new List<Transform>();
        private int _totalCount = 0;
        private int _currentIndex = 0;
        private UIPanel _panel;
        private Vector4 _lastClipRange;
        private Vector3 _dragStartPanelPosition;
        private bool _isDragging = false;

        /// <summary>
        /// The list index of the first row shown.
        /// </summary>
        public int currentIndex
        {
            get { return _currentIndex; }
        }

        private bool isHorizontal
        {
            get
            {
                UIDraggablePanel draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
                return draggablePanel != null && draggablePanel.scale.x != 0f;
            }
        }

        private float cellSize
        {
            get { return isHorizontal ? cellWidth : cellHeight; }
        }

        private UIPanel panel
        {
            get
            {
                if (_panel == null)
                {
                    _panel = NGUITools.FindInParents<UIPanel>(gameObject);
                }

                return _panel;
            }
        }

        /// <summary>
        /// How many rows it takes to fill the clip area of the panel while it is scrolled between
        /// two cells: the cells that fit, plus one.
        /// </summary>
        public int GetMaxObjectCountIndPanel()
        {
            if (panel == null || cellSize <= 0f)
            {
                return 1;
            }

            float clipSize = isHorizontal ? panel.clipRange.z : panel.clipRange.w;
            if (clipSize <= 0f)
            {
                return 1;
            }

            return Mathf.CeilToInt(clipSize / cellSize) + 1;
        }

        /// <summary>
        /// Takes the current children as the rows and lays them out. totalCount is the length of
        /// the whole list (0 when the handler alone tells where it ends); resetPosition scrolls
        /// back to the first item, else the current index is kept.
        /// </summary>
        public void ArrangeChildObjects(int totalCount = 0, bool resetPosition = false)
        {
            _totalCount = totalCount;

            _rows.Clear();
            foreach (Transform child in transform)
            {
                _rows.Add(child);
            }

            if (resetPosition)
            {
                ScrollTo(0);
            }

            Arrange(ClampIndex(_currentIndex));
        }

        /// <summary>
        /// Fills every row again for the indices it shows.
        /// </summary>
        public void Refresh()
        {
            Arrange(ClampIndex(_currentIndex));
        }

        /// <summary>
        /// A list item was removed: the row goes to the end of the rows and every row is filled
        /// again for the new count, so the rows after the removed one move up.
        /// </summary>
        public void RefreshItem(GameObject go, int totalCount)
        {
            _totalCount = totalCount;

            if (go != null && _rows.Remove(go.transform))
            {
                _rows.Add(go.transform);
            }

            Arrange(ClampIndex(_currentIndex));
        }

        /// <summary>
        /// Scrolls so that the item at index is the first one shown.
        /// </summary>
        public void SetDragAmount(int index)
        {
            int first = ClampIndex(index);
            ScrollTo(first);
            Arrange(first);
        }

        public void SetEndDragingEvent(OnEndDragingHandler onEndDragingHandler)
        {
            _onEndDragingHandler = onEndDragingHandler;
        }

        private void Update()
        {
            if (excuteNow)
            {
                excuteNow = false;
                ArrangeChildObjects(_totalCount, false);
                return;
            }

            if (panel == null || _rows.Count == 0)
            {
                return;
            }

            if (panel.clipRange != _lastClipRange)
            {
                _lastClipRange = panel.clipRange;

                int first = ClampIndex(GetFirstShownIndex());
                if (first != _currentIndex)
                {
                    Arrange(first);
                }
            }
        }

        /// <summary>
        /// NGUI sends OnDrag/OnPress to the dragged contents; the drag offset is measured from the
        /// panel's position at the press.
        /// </summary>
        private void OnPress(bool isPressed)
        {
            if (panel == null)
            {
                return;
            }

            if (isPressed)
            {
                _isDragging = true;
                _dragStartPanelPosition = panel.transform.localPosition;
            }
            else if (_isDragging)
            {
                _isDragging = false;
                Vector3 moved = panel.transform.localPosition - _dragStartPanelPosition;

                if (_onEndDragingHandler != null)
                {
                    // The contents move against the scroll: towards the list end is -x, or +y
                    // for a list running downwards.
                    _onEndDragingHandler(new Vector2(-moved.x, moved.y));
                }
            }
        }

        /// <summary>
        /// The list index at the start edge of the clip area.
        /// </summary>
        private int GetFirstShownIndex()
        {
            Vector3 clipStart = new Vector3(panel.clipRange.x - panel.clipRange.z * 0.5f, panel.clipRange.y + panel.clipRange.w * 0.5f, 0f);
            Vector3 local = transform.InverseTransformPoint(panel.transform.TransformPoint(clipStart));
            float offset = isHorizontal ? local.x : -local.y;
            return Mathf.FloorToInt(offset / cellSize);
        }

        private int ClampIndex(int index)
        {
            int last = _totalCount > 0 ? Mathf.Max(0, _totalCount - _rows.Count) : index;
            return Mathf.Clamp(index, 0, last);
        }

        /// <summary>
        /// Moves the panel and its clip area so the item at index sits at the start edge.
        /// </summary>
        private void ScrollTo(int index)
        {
            if (panel == null)
            {
                _currentIndex = index;
                return;
            }

            int delta = index - GetFirstShownIndex();
            Vector3 shift = isHorizontal ? new Vector3(cellSize * delta, 0f, 0f) : new Vector3(0f, -cellSize * delta, 0f);
            Vector3 panelShift = panel.transform.InverseTransformPoint(transform.TransformPoint(shift)) - panel.transform.InverseTransformPoint(transform.TransformPoint(Vector3.zero));

            panel.transform.localPosition -= panelShift;
            Vector4 clip = panel.clipRange;
            panel.clipRange = new Vector4(clip.x + panelShift.x, clip.y + panelShift.y, clip.z, clip.w);
            _lastClipRange = panel.clipRange;
        }

        /// <summary>
        /// Puts row i at the cell of list index first + i and fills it; rows past the end of the
        /// list are hidden.
        /// </summary>
        private void Arrange(int first)
        {
            _currentIndex = first;

            for (int i = 0; i < _rows.Count; i++)
            {
                Transform row = _rows[i];
                int index = first + i;

                row.localPosition = isHorizontal
                    ? new Vector3(cellWidth * index, 0f, row.localPosition.z)
                    : new Vector3(0f, -cellHeight * index, row.localPosition.z);

                bool hasItem = _totalCount <= 0 || index < _totalCount;
                if (hasItem)
                {
                    row.gameObject.SetActive(true);
                    if (onItemChangeHandler != null)
                    {
                        hasItem = onItemChangeHandler(row.gameObject, index);
                    }
                }

                row.gameObject.SetActive(hasItem);
            }
        }
    }
}
