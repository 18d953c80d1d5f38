/*
 * Defines the guild hero temple. On top of BgBuilding it adds a cached scene component, a slot
 * holding a guardian hero object, and a double-touch action. Double touch opens the guardian hero
 * placement window, passing this building and the guild controller's current town type.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Hero;

namespace Player.Bg
{
	public sealed class BgGuildHeroTemple : BgBuilding
	{
		public CompBgGuildHeroTemple compBgGuildHeroTemple;
		
		/// <summary>
		/// Any caller can set this, and nothing in this class reads it.
		/// </summary>
		public GuardianHeroObject representGuardianHeroObject { get; set; }
		
		
		#region Factory Method
		public static BgObject CreateBgObject()
		{
			return new BgGuildHeroTemple();
		}
		#endregion

		#region BgObject
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			
			compBgGuildHeroTemple = compBgObject as CompBgGuildHeroTemple;
		}
		#endregion

		#region AddComponent

        /// <summary>
        /// Reuses an existing CompBgGuildHeroTemple instead of attaching a duplicate.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var compBgObject = bgGo.GetComponent<CompBgGuildHeroTemple>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildHeroTemple>();
            }

            return compBgObject;
        }

		#endregion

		#region IBgTouchable
		public override void OnDoubleTouched()
		{
			GuardianHeroPlaceWindow.InitArguments param = new GuardianHeroPlaceWindow.InitArguments();
			param.selectedBgObject = this;
			param.guildTownType = Main.instance.guildController.townType;
			WindowManager.instance.PushWindow<GuardianHeroPlaceWindow>(param, true);
		}
		#endregion
	}
}
