/*
 * Scrolls the enclosing draggable panel so that this grid cell sits in the middle of the clip
 * area. Start walks up the parents to find the grid, then the first draggable panel above it
 * together with its UIPanel. centerNow recenters once and resets itself, while
 * centerNowPermanently recenters every frame.
 */
using RenriVo.GUI.BaseSystem;

using UnityEngine;

namespace RenriVo.GUI.Components
{
	public class AutoCenter : MonoBehaviour
	{
		#region	Attribute
		public bool centerNow;
		public bool centerNowPermanently;		/// 특정 detail popup에서 영웅 피드 slot 중앙 정렬 이슈로 임시 추가, 조건문 걸어서 해당 popup에서만 사용할 것
		
		private UIDraggablePanel _uiDraggablePanel;
		private UIPanel _uiPanel;
		private UIGrid _uiGrid;
		#endregion Attribute
		
		#region	Inherited Function
		private void Start()
		{
			Transform parentTransform = transform.parent;
			
			for ( ; parentTransform != null; parentTransform = parentTransform.parent)
			{
				if (_uiGrid == null)
				{
					// Every ancestor is checked for a grid until one is found. The panel search
					// begins only with the ancestor above the grid.
					_uiGrid = parentTransform.GetComponent<UIGrid>();
					continue;
				}
				
				_uiDraggablePanel = parentTransform.GetComponent<UIDraggablePanel>();
				
				if (_uiDraggablePanel != null)
				{
					_uiPanel = parentTransform.GetComponent<UIPanel>();
					break;
				}
			}
		}
		
		private void Update()
		{
			if (centerNow || centerNowPermanently)
			{
				centerNow = false;
				
				float clipWidth					= _uiPanel.clipRange.z;
				float halfClipWidth				= clipWidth * 0.5f;
				// Cell centre minus half the clip, over the scrollable width. For example,
				// cellWidth 100, 10 children, clip 400 and x 500 give (550−200)/(1000−400) ≈ 0.58.
				float targetDragAmountXValue	= ((transform.localPosition.x + _uiGrid.cellWidth * 0.5f) - halfClipWidth) / ((_uiGrid.transform.childCount * _uiGrid.cellWidth) - clipWidth);
				_uiDraggablePanel.SetDragAmount(targetDragAmountXValue, 0f, false);
			}
		}

		private void OnDestroy()
		{
			_uiGrid				= null;
			_uiDraggablePanel	= null;
			_uiPanel			= null;
		}
		#endregion Inherited Function
	}
}
