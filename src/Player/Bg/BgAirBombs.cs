/*
 * Defines two trap buildings that take all their behaviour from BgTrap and differ only in the view
 * component they attach. For each, AddComponent reuses a component already on the GameObject when
 * there is one, so the GameObject never gets a second copy. CreateBgObjectGo keeps a typed
 * reference to that component, and a double touch opens the building info window.
 */
using UnityEngine;

using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;

namespace Player.Bg
{
	public sealed class BgAirBigBomb : BgTrap
	{
		public CompBgAirBigBomb compBgAirBigBomb;
		
		public static BgObject CreateBgObject()
		{
			return new BgAirBigBomb();
		}

		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();

			// The as-cast leaves this field null when compBgObject is not a CompBgAirBigBomb.
			compBgAirBigBomb = compBgObject as CompBgAirBigBomb;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgAirBigBomb = bgGo.GetComponent<CompBgAirBigBomb>();

			// GetComponent returns null when no such component is present, and that is the only
			// case in which one is added.
			if(compBgAirBigBomb == null)
			{
				return bgGo.AddComponent<CompBgAirBigBomb>();
			}
			else
			{
				return compBgAirBigBomb;
			}
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}

	public sealed class BgAirBomb : BgTrap
	{
		public CompBgAirBomb compBgAirBomb;
		
		public static BgObject CreateBgObject()
		{
			return new BgAirBomb();
		}

		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();

			compBgAirBomb = compBgObject as CompBgAirBomb;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgAirBomb = bgGo.GetComponent<CompBgAirBomb>();
			
			if(compBgAirBomb == null)
			{
				return bgGo.AddComponent<CompBgAirBomb>();
			}
			else
			{
				return compBgAirBomb;
			}
		}
        
        public override void OnDoubleTouched()
        {
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
            
            bgInfoWindow.SetBgInfoWindow(this);
        }
	}
}
