/*
 * Tower component that holds a typed BgTower reference, set in Init and cleared in OnDestroy;
 * everything else comes from CompBgExternalObject.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;

using Player.Bg.Interface;

namespace Player.Bg
{
	public sealed class CompBgTower : CompBgExternalObject
	{
		private BgTower _bgTower;
		
		public override void Init(BgObject bgObject)
		{
			_bgTower = bgObject as BgTower;
			
			base.Init(bgObject);
		}
		
		protected override void OnDestroy()
		{
			_bgTower = null;
			
			base.OnDestroy();
		}
	}
}
