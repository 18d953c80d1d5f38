/*
 * A trap building that reuses or attaches a CompBgBomb on its GameObject, keeps a typed reference
 * to it once created, and opens the shared info window for itself when double-touched.
 */
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace Player.Bg
{
	public sealed class BgBomb : BgTrap
	{
		public CompBgBomb compBgBomb;
		public static new BgObject CreateBgObject()
		{
			return new BgBomb();
		}
		
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			
			// The as-cast leaves the field null if the base created another component type.
			compBgBomb = compBgObject as CompBgBomb;
		}
		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgObject = bgGo.GetComponent<CompBgBomb>();
			
			if (compBgObject == null) 
			{
				return bgGo.AddComponent<CompBgBomb>();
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
