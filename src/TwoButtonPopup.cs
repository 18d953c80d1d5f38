/*
 * Shows a two-button popup with an optional close button, set up from an InitArguments value
 * passed to Init. Init fills the labels, chooses the first button's resource icon, stores each
 * button's handler with its argument, and decides whether the user may close the popup, calling
 * the base Init last. Clicks then call the stored handlers with those arguments. The back button
 * takes the same path as the close button, which dequeues the popup before running its handler.
 */
using UnityEngine;

public class TwoButtonPopup : BasePopup
{
	public UILabel titleLabel;
	public UILabel descLabel;
	public UIImageButton firstButton;
	public UIImageButton secondButton;
	public UIImageButton closeButton;
	public UISprite buttonResourceSprite;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;

	public delegate void FirstButtonClickDelegate(object arg);

	public delegate void SecondButtonClickDelegate(object arg);

	public delegate void CloseButtonClickDelegate(object arg);

	private object _firstDelegateParam;
	private object _secondDelegateParam;
	private object _closeDelegateParam;

	public event FirstButtonClickDelegate firstButtonClickHandler;
	public event SecondButtonClickDelegate secondButtonClickHandler;
	public event CloseButtonClickDelegate closeButtonClilckHandler;

	public override void Init(object arg)
	{
		
		// A wrong argument type returns before base.Init, so the base is not initialized by this
		// call.
		if (!(arg is InitArguments))
			return;

		InitArguments getArg = (InitArguments) arg;

		//지속 시킬 popup일 경우 option으로 지정해줌.
		_applyTargetFrameRate = !getArg.dontApplyTargetFrame;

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
			// Chooses the first button's icon: GOLD, NECTAR and GEM show the sprite with their
			// icon name, and NONE hides it.
			switch (getArg.resourceType)
			{
			case ResourceType.GOLD:
				buttonResourceSprite.gameObject.SetActive (true);
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
				break;
			case ResourceType.NECTAR:
				buttonResourceSprite.gameObject.SetActive (true);
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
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
			// Plain assignment replaces any handler from an earlier Init, so each button keeps one
			// handler.
			firstButtonClickHandler = getArg.firstButtonClickHandler;
		}

		//Second Button
		if (secondButton != null)
		{
			secondButtonLabel.text = getArg.secondButtonText;

			_secondDelegateParam = getArg.secondButtonArg;
			secondButtonClickHandler = getArg.secondButtonClickHandler;
		}

		//close button
		enableCloseByUser = !getArg.disableClose;

		// For example, disableClose true gives enableCloseByUser false, and the close button
		// object is made inactive.
		if (closeButton != null)
		{
			closeButton.gameObject.SetActive(enableCloseByUser);	
		}

		// When closing is disabled or no handler is given, a handler from an earlier Init is cleared.
		if (enableCloseByUser && getArg.closeButtonClilckHandler != null)
		{
			_closeDelegateParam = getArg.closeButtonArg;
			closeButtonClilckHandler = getArg.closeButtonClilckHandler;
		}
		else
		{
			_closeDelegateParam = null;
			closeButtonClilckHandler = null;
		}

		// Called last so that _applyTargetFrameRate and enableCloseByUser already hold this call's
		// values when the base Init runs.
		base.Init (arg);
	}	

	public override void Close ()
	{
		base.Close();

		// Labels and the sprite name are emptied after the base Close; handlers and their
		// arguments are left for the next Init to replace.
		titleLabel.text = null;
		descLabel.text = null;
		buttonResourceSprite.spriteName = null;
		firstButtonLabel.text = null;
		secondButtonLabel.text = null;
	}

	public override void BackButton()
	{
		// Back behaves as the close button: it dequeues the popup and then runs any close handler.
		OnClickCloseButton();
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

	private void OnClickCloseButton()
	{
		// Dequeue runs whether or not a close handler is set, and it runs before the handler is
		// called.
		PopupManager.instance.Dequeue ();

		if(closeButtonClilckHandler != null)
			closeButtonClilckHandler(_closeDelegateParam);
	}

	/// <summary>
	/// Holds the system popup's fields plus disableClose and dontApplyTargetFrame. Both flags
	/// default to false, so a default value allows closing and applies the target frame rate.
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
		public bool disableClose;
		public CloseButtonClickDelegate closeButtonClilckHandler;
		public object closeButtonArg;
		public bool dontApplyTargetFrame;
	}
}
