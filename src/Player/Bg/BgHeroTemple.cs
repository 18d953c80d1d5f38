/*
 * Defines a building that holds one placed hero. The currentHero setter stores the hero, resolving
 * a UI copy to the matching hero in player data, and keeps currentHeroId in step. A double touch
 * opens the hero placement window with this temple and a close callback.
 */
using UnityEngine;
using Player.Common;
using Player.Common.Interface;
using Player.Bg.Interface;
using Player.Hero;

namespace Player.Bg
{
	public sealed class BgHeroTemple : BgBuilding
	{
		public CompBgHeroTemple compBgHeroTemple;

		#region private members
		
		private HeroObject _currentHero;

		/// <summary>
		/// Public, yet written by the currentHero setter: the hero's id, or string.Empty when there
		/// is none. Writing it directly does not change _currentHero.
		/// </summary>
		public string currentHeroId;

		#endregion


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgHeroTemple();
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgHeroTemple = compBgObject as CompBgHeroTemple;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgHeroTemple>();
			if (null == ret)
				return bgGo.AddComponent<CompBgHeroTemple>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			RenriVo.GUI.Windows.PlaceHeroWindow.InitArguments openArgs = new RenriVo.GUI.Windows.PlaceHeroWindow.InitArguments();
			openArgs.selectedBgObject = this;
			// When the placement window closes, the background menu's CheckHeroTemple is called.
			openArgs.callbackObject = new RenriVo.GUI.Windows.PlaceHeroWindow.CloseButtonClickDelegate( 
					RenriVo.GUI.NguiController.instance.bgMenuUi.CheckHeroTemple);
			RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.PlaceHeroWindow>( openArgs);
		}
		
		#endregion


		// public

		public HeroObject currentHero
		{
			set
			{
				if(value != null)
				{
					// A UI hero is swapped for the hero with the same id from player hero data. If
					// heroData is null, _currentHero keeps its previous value, and currentHeroId
					// is then set from that previous hero.
					if(value._isUIHero == true)
					{
						if(bgData.playerData.heroData != null)
							this._currentHero = bgData.playerData.heroData.GetHeroObjectByHeroID(value.id);
					}
					else
					{
						this._currentHero = value;
					}
				}
				else
				{
					this._currentHero = value;
				}

				// Assigning null clears both values: currentHeroId becomes string.Empty.
				if(this._currentHero != null)
					currentHeroId = _currentHero.id;
				else
					currentHeroId = string.Empty;
			}
			get
			{
				return this._currentHero;
			}
		}
	}
}
