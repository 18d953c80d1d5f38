/*
 * Base for popups that may set their own frame rate. Init applies a positive targetFrameRate and
 * Close restores the kernel's rate. Subclasses can clear _applyTargetFrameRate to skip both, and
 * must implement BackButton.
 */
using UnityEngine;

public abstract class BasePopup : MonoBehaviour {

	public enum PopupType { SYSTEM, NORMAL };
	public enum ResourceType { NECTAR, GOLD, GEM, TICKET, NONE };

	public PopupType popupType { get; set; }
	public bool enableCloseByUser = true;

	public bool restrictBackButtonInTutorial;
	protected bool _applyTargetFrameRate = true;
	public int targetFrameRate;
	
	public virtual void Init(object arg) {
		if(_applyTargetFrameRate && targetFrameRate > 0) {
			Application.targetFrameRate = targetFrameRate;
		}
	}

	public virtual void Close() {
		if(_applyTargetFrameRate && targetFrameRate > 0) {
			Application.targetFrameRate = Kernel.instance.targetFrameRate;
		}
	}

	abstract public void BackButton();
}
