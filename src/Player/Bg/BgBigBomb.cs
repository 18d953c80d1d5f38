/*
 * A trap building that reuses or attaches a CompBgBigBomb on its GameObject, keeps a typed
 * reference to it once created, and opens the shared info window for itself when double-touched.
 */
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg
{
	public sealed class BgBigBomb : BgTrap
	{
		public CompBgBigBomb compBgBigBomb;
		public static new BgObject CreateBgObject()
		{
			return new BgBigBomb();
		}
		
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();

			// The as-cast leaves the field null if the base created another component type.
			compBgBigBomb = compBgObject as CompBgBigBomb;
		}
		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgObject = bgGo.GetComponent<CompBgBigBomb>();
			
			if (compBgObject == null) 
			{
				return bgGo.AddComponent<CompBgBigBomb>();
			}
			
			return compBgObject;
		}
		
		public override void OnDoubleTouched()
		{
			var bgInfoWindow = RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
			bgInfoWindow.SetBgInfoWindow(this);
		}
	}
}
