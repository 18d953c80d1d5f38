/*
 * Represents the wizard hand defense. It attaches or reuses a CompBgWizardHand on its game object
 * and keeps a typed reference to it. Double touching opens the building info window filled with
 * this object.
 */
using UnityEngine;

using Player.Bg.Interface;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;

using RenriVo.GUI.Windows;

namespace Player.Bg
{
	/// <summary>
	/// 마법사 팔을 나타내는 클래스.
	/// </summary>
	public sealed class BgWizardHand : BgDefense
	{
		public CompBgWizardHand compBgWizardHand;

		public static BgObject CreateBgObject()
		{
			return new BgWizardHand();
		}

		public override void CreateBgObjectGo() {
			base.CreateBgObjectGo();
			// The cast leaves compBgWizardHand null if the component created by the base class is
			// not a CompBgWizardHand.
			compBgWizardHand = this.compBgObject as CompBgWizardHand;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgWizardHand = bgGo.GetComponent<CompBgWizardHand>();
			if(compBgWizardHand == null)
				return bgGo.AddComponent<CompBgWizardHand>();
			else
				return compBgWizardHand;
		}

		public override void OnDoubleTouched()
		{
			BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow<BgInfoWindow>();
			bgInfoWindow.SetBgInfoWindow(this);
		}
	}
}
