/*
 * Ties the aether storage data object to the shared storage component: Init caches it as
 * BgAetherStorage before the base setup, and OnDestroy clears it before the base teardown.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using LocalizationSystem;

namespace Player.Bg
{
	public sealed class CompBgAetherStorage : CompBgStorage
	{
		private BgAetherStorage _bgAetherStorage;
		
		public override void Init(BgObject bgObject)
		{
			_bgAetherStorage = bgObject as BgAetherStorage;
			base.Init(bgObject);
		}
		
		protected override void OnDestroy()
		{
			_bgAetherStorage = null;
			
			base.OnDestroy();
		}
	}
}
