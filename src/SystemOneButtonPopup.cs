/*
 * Shows a one-button system popup with a title, a description, an optional resource icon on the
 * button and a caller-supplied click handler. Init copies the arguments into labels and fields and
 * starts a coroutine. While an update delegate is set, that coroutine lets the caller rewrite the
 * description once per second; Close clears the delegate.
 */
using UnityEngine;
using System.Collections;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup;

public class SystemOneButtonPopup : BasePopup {
	public delegate void OneButtonClickDelegate(object arg);
	public delegate void OneButtonUpdateDelegate (UILabel descLabel);

	public event OneButtonClickDelegate buttonClickHandler;
	public OneButtonUpdateDelegate popupUpdateHandler;

	public struct InitArguments {
		public BasePopup.ResourceType resourceType;

		public string titleText;
		public string descText;
		public string buttonText;

		public OneButtonClickDelegate buttonClickHandler;
		public object buttonArg;

		public OneButtonUpdateDelegate updateDelegate;
	}
	
	public UILabel titleLabel;
	public UILabel descLabel;
	public UIImageButton mainButton;
	public UISprite mainButtonResourceSprite;
	public UILabel mainButtonLabel;

	private object _delegateParam;
	
	public override void Init (object arg) {
		base.Init (arg);
		
		if (!(arg is InitArguments))
			return;
		
		InitArguments initArg = (InitArguments)arg;
		
		if (titleLabel != null)
			titleLabel.text = initArg.titleText;
		
		if (descLabel != null) 
			descLabel.text = initArg.descText;
		
		if (mainButton != null) {
			// GOLD, NECTAR and GEM each show their icon sprite and NONE hides it; any other value
			// leaves the icon as it was.
			switch (initArg.resourceType) {
			case BasePopup.ResourceType.GOLD:
				mainButtonResourceSprite.gameObject.SetActive(true);
				mainButtonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
				break;
			case BasePopup.ResourceType.NECTAR:
				mainButtonResourceSprite.gameObject.SetActive(true);
				mainButtonResourceSprite.spriteName = "CommonIcon_Resource_Foodstorage";
				break;
			case BasePopup.ResourceType.GEM:
				mainButtonResourceSprite.gameObject.SetActive(true);
				mainButtonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				break;
			case BasePopup.ResourceType.NONE:
				mainButtonResourceSprite.gameObject.SetActive(false);
				break;
			}
			mainButtonLabel.text = initArg.buttonText;
		}

		// Assigning the event replaces any earlier subscribers, so only the caller's handler runs
		// on click.
		buttonClickHandler = initArg.buttonClickHandler;
		_delegateParam = initArg.buttonArg;

		popupUpdateHandler = initArg.updateDelegate;
		StartCoroutine(PopupUpdate());
	}

	public override void Close () {
		base.Close();
		
		titleLabel.text = null;
		descLabel.text = null;
		mainButtonResourceSprite.spriteName = null;
		mainButtonLabel.text = null;
		popupUpdateHandler = null;
	}

	public override void BackButton() {
		OnClickOkButton();
	}

	/// <summary>
	/// The loop condition is tested before each one-second wait, so with no update delegate the
	/// coroutine ends at once.
	/// </summary>
	private IEnumerator PopupUpdate () {
		while (popupUpdateHandler != null) {
			yield return new WaitForSeconds (1f);

			popupUpdateHandler.Invoke (descLabel);
		}
	}
	
	/// <summary>
	/// The popup does not dequeue itself here; closing is left to the handler, and the back button
	/// takes this same path.
	/// </summary>
	private void OnClickOkButton() {
		if (buttonClickHandler != null) {
			buttonClickHandler.Invoke(_delegateParam);
		}
	}
}
