/*
 * Creates the summoning altar: the static factory builds it, CreateBgObjectGo caches its
 * CompBgHeroAltar view, and a double touch opens the hero summon window.
 */
using UnityEngine;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
	public sealed class BgHeroAltar : BgHero
	{
		public CompBgHeroAltar compBgHeroAltar;


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgHeroAltar();
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgHeroAltar = compBgObject as CompBgHeroAltar;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgHeroAltar>();
			// An existing CompBgHeroAltar is reused, so calling this again on the same GameObject
			// never attaches a second one.
			if (null == ret)
				return bgGo.AddComponent<CompBgHeroAltar>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			// Opens HeroSummonWindow without passing this object.
			WindowManager.instance.PushWindow<HeroSummonWindow>();
		}

		#endregion
	}
}
