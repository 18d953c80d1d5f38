/*
 * Represents a wall building tied to a CompBgWall view. That view decides whether jumping over the
 * wall is allowed and carries out the multi-select tile arrangement calls. Double touching opens
 * the building info window for this wall.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Bg.Interface;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	/// <summary>
	/// 벽。
	/// 	MVCT 적용. (V: MonoBehaviour Wall, C: Script Wall, M: This, T: nothing)
	/// </summary>
	public class BgWall : BgBuilding, IBgMultiSelectable
	{
		public CompBgWall compBgWall;

		/// <summary>
		/// True only when the view exists and its penaltyModifier is zero or less. For example, a
		/// modifier of 0 allows jumping, 1 forbids it, and a wall whose view is not yet created
		/// never allows it.
		/// </summary>
		public virtual bool isJumpAllowed
		{
			get 
			{ 
				if(compBgWall != null)
				{
					if(compBgWall.penaltyModifier <= 0)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}

		public static BgObject CreateBgObject()
		{
			return new BgWall();
		}

		public override void CreateBgObjectGo() {
			base.CreateBgObjectGo();
			compBgWall = this.compBgObject as CompBgWall;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgWall = bgGo.GetComponent<CompBgWall>();
			if(compBgWall == null)
				return bgGo.AddComponent<CompBgWall>();
			else
				return compBgWall;
		}

		#region IBgMultiSelectable

		public virtual bool isActiveMultiSelect { get; set; }

		public virtual bool didCheckConnecting { get; set; }

		public virtual IntVector2 relativeCoodPosFromStandard { get; set; }
		
		/// <summary>
		/// These calls go straight to compBgWall, so CreateBgObjectGo must have set it first.
		/// </summary>
		public virtual void ArrangeByList(List<IntVector2> selectedTilePosList)
		{
			compBgWall.ArrangeByList(selectedTilePosList);
		}
		
		public virtual void ArrangeByTileCoordinate(IntVector2 coordinate)
		{
			compBgWall.ArrangeByTileCoordinate(coordinate);
		}

		public virtual void ArrangeToInitialTile()
		{
			compBgWall.ArrangeToInitialTile();
		}

		#endregion IBgMultiSelectable

		#region IBgEditable

		public override void OnDoubleTouched()
		{
			BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			bgInfoWindow.SetBgInfoWindow(this);
		}
		
		#endregion IBgEditable
	}
}
