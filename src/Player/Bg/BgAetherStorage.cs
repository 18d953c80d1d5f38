/*
 * Describes a storage building that holds only aether: its nectar, gold and star capacities are 0,
 * and its aether capacity comes from the product table. Unlike the trap and defense types,
 * AddComponent always adds a fresh CompBgAetherStorage instead of reusing one already on the
 * GameObject. A double touch opens the building info window.
 */
using UnityEngine;

using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;



using RenriVo.Manager;

using RenriVo.Controller;

using RenriVo.Base;


using RenriVo.AssistantSystem.J;

using Player.Bg.Interface;

using Player.Obstacle;

namespace Player.Bg
{
	public sealed class BgAetherStorage : BgStorage
	{
		public CompBgAetherStorage compBgAetherStorage = null;
				
		public override int nectarCapacity
		{
			get
			{
				return 0;
			}
		}
		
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
				return bgProductTable.capacity;
			}
		}
		
		public static BgObject CreateBgObject()
		{
			return new BgAetherStorage();
		}
		
		public override void CreateBgObjectGo()
		{
             base.CreateBgObjectGo();

			 // The as-cast leaves this field null when compBgObject is not a CompBgAetherStorage.
			 compBgAetherStorage = compBgObject as CompBgAetherStorage;
		}
		
		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			return bgGo.AddComponent<CompBgAetherStorage>();
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}
}
