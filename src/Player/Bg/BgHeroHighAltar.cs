/*
 * Creates the high altar: it starts out already repaired, caches its CompBgHeroHighAltar view
 * after the GameObject is created, and opens the hero collection window on a double touch.
 */
using UnityEngine;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
	public sealed class BgHeroHighAltar : BgHero
	{
		public CompBgHeroHighAltar compBgHeroHighAltar;


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgHeroHighAltar();
		}

		//set initial data
		public override void SetInitialData()
		{
			// Does not call the base SetInitialData. The write goes through BgHero.isRepaired into
			// the repairable helper, so Init must already have built that helper or this throws.
			isRepaired = true;
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgHeroHighAltar = compBgObject as CompBgHeroHighAltar;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgHeroHighAltar>();
			// Reuses an existing CompBgHeroHighAltar rather than adding a duplicate.
			if (null == ret)
				return bgGo.AddComponent<CompBgHeroHighAltar>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			WindowManager.instance.PushWindow<HeroCollectionWindow>();
		}

		#endregion
	}
}
