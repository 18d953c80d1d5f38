/*
 * Base for popups: Init may apply a per-popup frame rate and settles the animator, Close restores
 * the Kernel default, and subclasses supply BackButton.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
	public abstract class BasePopup : MonoBehaviour
	{
		[Beebyte.Obfuscator.Skip]
		public enum PopupType
		{
			SYSTEM = 0,
			NORMAL = 1
		}

		[Beebyte.Obfuscator.Skip]
		public enum ResourceType
		{
			NONE = 0,
			AETHER,
			NECTAR,
			GOLD,
			GEM,
			TICKET,
			STAR
		}

		public bool restrictBackButtonInTutorial = false;
		public int targetFrameRate = 0;

		public bool enableCloseByUser = true;

		protected bool _applyTargetFrameRate = true;

		public PopupType popupType { get; set; }

		public virtual void Init(object arg)
		{
			if (_applyTargetFrameRate && targetFrameRate > 0)
				Application.targetFrameRate = targetFrameRate;

			// One Update with the current frame delta applies the animator's starting state right
			// away rather than on the next frame.
			var animator = GetComponent<Animator>();
			if (animator != null)
				animator.Update(Time.deltaTime);
		}

		public abstract void BackButton();

		public virtual void Close()
		{
			if (_applyTargetFrameRate && targetFrameRate > 0)
				Application.targetFrameRate = Kernel.instance.targetFrameRate;
		}
	}
}
