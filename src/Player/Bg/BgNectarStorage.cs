/*
 * Defines a storage building that holds nectar only: its nectar capacity comes from the current
 * product table, and every other resource capacity is zero. A double touch opens the info window.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Bg
{
	public sealed class BgNectarStorage : BgStorage
	{
		public override int nectarCapacity
		{
			get
			{
				// Reads the capacity from the current bgProductTable, so the value follows
				// whatever table the object holds at that moment.
				return this.bgProductTable.capacity;
			}
		}
		
		/// <summary>
		/// The gold, star and aether capacities below are all fixed at zero.
		/// </summary>
		public override int goldCapacity
		{
			get
			{
				return 0;
			}
		}
		
		public override int starCapacity
		{
			get
			{
				return 0;
			}
		}
		
		public override int aetherCapacity
		{
			get
			{
				return 0;
			}
		}

		public CompBgNectarStorage compBgNectarStorage;

		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgNectarStorage();
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgNectarStorage = compBgObject as CompBgNectarStorage;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgNectarStorage>();
			// An existing CompBgNectarStorage is reused.
			if (null == ret)
				return bgGo.AddComponent<CompBgNectarStorage>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			// The info window is pushed first and then given this storage to display.
			BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			bgInfoWindow.SetBgInfoWindow(this);
		}

		#endregion
	}
}
