/*
 * Scrolls the nearest draggable NGUI panel above this object so that this grid cell lands at the
 * panel's clip centre. It does this once when centerNow is set, or every frame while
 * centerNowPermanently is set. Start must find the grid, the panel and the clip panel before
 * Update can use them.
 */
using UnityEngine;

public class AutoCenter : MonoBehaviour {
	public	bool	centerNow				= false;
	public	bool	centerNowPermanently	= false;

	UIDraggablePanel	_uiDraggablePanel	= null;
	UIPanel				_uiPanel			= null;
	UIGrid				_uiGrid				= null;

	void Start () {
		// 부모관계에서 가장 가까운 UIDraggablePanel, UIPanel, UIGrid 찾기
		Transform		parent		= transform.parent;
		// The first ancestor that has a UIGrid wins. The UIDraggablePanel is then searched only
		// strictly above that grid, and the UIPanel is read from the same object as the draggable
		// panel.
		while (parent != null) {
			if (_uiGrid == null) {
				_uiGrid				= parent.GetComponent<UIGrid>();
			} else {
				_uiDraggablePanel	= parent.GetComponent<UIDraggablePanel>();

				if (_uiDraggablePanel != null) {
					_uiPanel		= parent.GetComponent<UIPanel>();
					break;
				}
			}

			parent					= parent.parent;
		}

		// parent is null only when the walk ran out of ancestors without finding a draggable
		// panel.
		if (parent == null) {
			LogManager.instance.Log("*AutoCenter::Start() Can not find __UIDraggablePanel__ __UIPanel__ __UIGrid__");
		}
	}

	void Update() {
		if (centerNow == true || centerNowPermanently == true) {
			centerNow					= false;

			float		clipSizeX		= _uiPanel.clipRange.z;
			float		clipSizeXHalf	= clipSizeX * 0.5F;

			// This maps the cell's centre from content space to a 0..1 drag range. With cellWidth
			// 100, 10 children, a clip width of 300 and x = 500, the result is (50 + 500 − 150) /
			// (1000 − 300) ≈ 0.571.
			float		dragAmountX		= (_uiGrid.cellWidth*0.5f + transform.localPosition.x - clipSizeXHalf) / (_uiGrid.transform.childCount * _uiGrid.cellWidth - clipSizeX);
			_uiDraggablePanel.SetDragAmount(dragAmountX, 0, false);
		}
	}

	void OnDestroy() {
		_uiGrid				= null;
		_uiDraggablePanel	= null;
		_uiPanel			= null;
	}
}
