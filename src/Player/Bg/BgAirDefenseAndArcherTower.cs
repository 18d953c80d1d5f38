/*
 * Defines two defense buildings that take all combat, damage and upgrade behaviour from BgDefense
 * and differ only in their view component. AddComponent reuses a component of the right type
 * already on the GameObject and adds one only when none exists. CreateBgObjectGo keeps a typed
 * reference, which stays null if the stored component is of another type. A double touch opens the
 * building info window.
 */
using UnityEngine;


using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;

using RenriVo.Manager;

namespace Player.Bg
{
	public sealed class BgAirDefense : BgDefense
	{
		public CompBgAirDefense compBgAirDefense;
		
		public static BgObject CreateBgObject()
		{
			return new BgAirDefense();
		}

		public override void CreateBgObjectGo()
		{
             base.CreateBgObjectGo();
             
			compBgAirDefense = compBgObject as CompBgAirDefense;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgAirDefense = bgGo.GetComponent<CompBgAirDefense>();

			// Reusing the existing component avoids putting two components of the same type on one
			// GameObject.
			if(compBgAirDefense == null)
			{
				return bgGo.AddComponent<CompBgAirDefense>();
			}
			else
			{
				return compBgAirDefense;
			}
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}

	public sealed class BgArcherTower : BgDefense
	{
		public CompBgArcherTower compBgArcherTower;
		
		public static BgObject CreateBgObject()
		{
			return new BgArcherTower();
		}

		public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgArcherTower = compBgObject as CompBgArcherTower;
        }

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgArcherTower = bgGo.GetComponent<CompBgArcherTower>();

			if(compBgArcherTower == null)
			{
				return bgGo.AddComponent<CompBgArcherTower>();
			}
			else
			{
				return compBgArcherTower;
			}
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}
}
