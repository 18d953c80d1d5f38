/*
 * Creates the mortar defense: the factory builds it, its CompBgMortar view is cached after the
 * GameObject is created, and a double touch shows its info window.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Bg
{
	public sealed class BgMortar : BgDefense
	{
		public CompBgMortar compBgMortar;


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgMortar();
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgMortar = compBgObject as CompBgMortar;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgMortar>();
			// Any existing CompBgMortar is reused.
			if (null == ret)
				return bgGo.AddComponent<CompBgMortar>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			// PushWindow returns the window instance, which is filled with this mortar's data
			// right after it opens.
			BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			bgInfoWindow.SetBgInfoWindow(this);
		}

		#endregion
	}
}
