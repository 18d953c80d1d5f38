/*
 * Shows a system popup with a title, a description and two buttons, set up from an InitArguments
 * value passed to Init. Init copies the texts into the labels, picks the first button's resource
 * icon, and stores each button's handler with the argument it will be called with. The click
 * methods later call those handlers with the stored arguments. If an update delegate is given, a
 * coroutine hands it the description label once a second until the handler field is cleared, which
 * Close does. The back button acts as the second button.
 */
using System.Collections;
using UnityEngine;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup;

public class SystemTwoButtonPopup : BasePopup
{
	public UILabel titleLabel;
	public UILabel descLabel;
	public UIImageButton firstButton;
	public UIImageButton secondButton;
	public UISprite buttonResourceSprite;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;

	public delegate void FirstButtonClickDelegate(object arg);

	public delegate void SecondButtonClickDelegate(object arg);

	public delegate void CloseButtonClickDelegate(object arg);

	public delegate void TwoButtonUpdateDelegate(UILabel descLabel);

	/// <summary>
	/// Each is saved by Init and handed to the matching handler when its button is clicked.
	/// </summary>
	private object _firstDelegateParam;
	private object _secondDelegateParam;
	private object _closeDelegateParam;

	public event FirstButtonClickDelegate firstButtonClickHandler;
	public event SecondButtonClickDelegate secondButtonClickHandler;
	public event CloseButtonClickDelegate closeButtonClilckHandler;
	public event TwoButtonUpdateDelegate popupUpdateHandler;

	public override void Init(object arg)
	{
		// The base Init runs first, even when arg is not an InitArguments; in that case the method
		// then returns with labels and handlers left as they were.
		base.Init(arg);

		if (!(arg is InitArguments))
			return;

		InitArguments getArg = (InitArguments) arg;


		//Title Label
		if (titleLabel != null)
		{
			titleLabel.text = getArg.titleText;
		}

		//Descript Label
		if (descLabel != null)
		{
			descLabel.text = getArg.descText;
		}

		//First Button
		if (firstButton != null)
		{
			// Picks the icon on the first button: for example, GEM turns the sprite on with the
			// gem icon name, and NONE hides it.
			switch (getArg.resourceType)
			{
			case ResourceType.GOLD:
				buttonResourceSprite.gameObject.SetActive (true);
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
				break;
			case ResourceType.NECTAR:
				buttonResourceSprite.gameObject.SetActive (true);
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Foodstorage";
				break;
			case ResourceType.GEM:
				buttonResourceSprite.gameObject.SetActive (true);
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				break;
			case ResourceType.NONE:
				buttonResourceSprite.gameObject.SetActive (false);
				break;
			}

			firstButtonLabel.text = getArg.firstButtonText;

			_firstDelegateParam = getArg.firstButtonArg;
			// Plain assignment replaces any handler set by an earlier Init rather than adding to
			// it.
			firstButtonClickHandler = getArg.firstButtonClickHandler;
		}

		//Second Button
		if (secondButton != null)
		{
			secondButtonLabel.text = getArg.secondButtonText;

			_secondDelegateParam = getArg.secondButtonArg;
			secondButtonClickHandler = getArg.secondButtonClickHandler;
		}

		// With no close handler given, any handler from an earlier Init is cleared.
		if (getArg.closeButtonClilckHandler != null)
		{
			_closeDelegateParam = getArg.closeButtonArg;
			closeButtonClilckHandler = getArg.closeButtonClilckHandler;
		}
		else
		{
			_closeDelegateParam = null;
			closeButtonClilckHandler = null;
		}

		// Each Init starts a new PopupUpdate coroutine; with a null delegate it ends at once
		// without calling anything.
		popupUpdateHandler = getArg.updateDelegate;
		StartCoroutine (PopupUpdate ());
	}	

	public override void Close ()
	{
		base.Close();

		titleLabel.text = null;
		descLabel.text = null;
		buttonResourceSprite.spriteName = null;
		firstButtonLabel.text = null;
		secondButtonLabel.text = null;

		// Clearing this makes the PopupUpdate loop condition fail on its next check.
		popupUpdateHandler = null;
	}

	public override void BackButton()
	{
		// Back acts like pressing the second button and does not dequeue the popup itself.
		OnClickSecondButton();
	}

	private void OnClickFirstButton()
	{		
		if (firstButtonClickHandler != null)
			firstButtonClickHandler(_firstDelegateParam);
	}

	private void OnClickSecondButton()
	{		
		if (secondButtonClickHandler != null)
			secondButtonClickHandler(_secondDelegateParam);
	}

	private IEnumerator PopupUpdate()
	{
		// The delegate is first called one second after Init and then once a second, each time
		// with descLabel so it can change the text while the popup is open.
		while (popupUpdateHandler != null)
		{
			yield return new WaitForSeconds(1f);

			popupUpdateHandler(descLabel);
		}
	}

	private void OnClickCloseButton()
	{
		// Dequeue is called before the close handler runs, and it is called even when no handler
		// is set.
		PopupManager.instance.Dequeue ();

		if(closeButtonClilckHandler != null)
			closeButtonClilckHandler(_closeDelegateParam);
	}

	/// <summary>
	/// Filled by the caller and boxed into Init's object argument; the text fields go straight to
	/// the labels, and each handler is paired with the argument that follows it.
	/// </summary>
	public struct InitArguments
	{
		public ResourceType resourceType;
		public string titleText;
		public string descText;
		public string firstButtonText;
		public string secondButtonText;
		public FirstButtonClickDelegate firstButtonClickHandler;
		public object firstButtonArg;
		public SecondButtonClickDelegate secondButtonClickHandler;
		public object secondButtonArg;
		public CloseButtonClickDelegate closeButtonClilckHandler;
		public object closeButtonArg;
		public TwoButtonUpdateDelegate updateDelegate;
	}
}
