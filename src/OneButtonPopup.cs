/*
 * A reusable single-action popup. Init fills the title, description, button label and resource
 * icon from InitArguments, and stores the button and close callbacks with their arguments.
 * disableClose turns off closing by the user and hides the close button, and in that case no close
 * callback is kept. The main button only calls its handler, while close and back both dequeue the
 * popup before calling the close handler.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup;

public class OneButtonPopup : BasePopup
{
	public UILabel titleLabel;
	public UILabel descLabel;
	
	public UIImageButton mainButton;
	public UISprite mainButtonResourceSprite;
	public UILabel mainButtonLabel;
	public UIImageButton closeButton;
	
	public delegate void OneButtonClickDelegate(object arg);
	public delegate void CloseButtonClickDelegate(object arg);
	
	public event OneButtonClickDelegate buttonClickHandler;
	public event CloseButtonClickDelegate closeButtonClilckHandler;

	private object _delegateParam;
	private object _closeDelegateParam;

	public struct InitArguments
	{
		public BasePopup.ResourceType resourceType;
		public string titleText;
		public string descText;
		public string buttonText;
		public OneButtonClickDelegate buttonClickHandler;
		public object buttonArg;
		public bool disableClose;
		public CloseButtonClickDelegate closeButtonClilckHandler;
		public object closeButtonArg;
	}
	
	public override void Init(object arg)
	{
		base.Init(arg);
		if (arg is InitArguments == false)
		{
			return;
		}
		
		InitArguments baseArg = (InitArguments) arg;
		if (titleLabel != null)
		{
			titleLabel.text = baseArg.titleText;
		}
		
		if (descLabel != null)
		{
			descLabel.text = baseArg.descText;
		}
		
		if (mainButton != null)
		{
			switch (baseArg.resourceType)
			{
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
			mainButtonLabel.text = baseArg.buttonText;
		}
		
		buttonClickHandler = baseArg.buttonClickHandler;
		_delegateParam = baseArg.buttonArg;

		// Inverts disableClose, so a default InitArguments leaves closing enabled.
		enableCloseByUser = !baseArg.disableClose;
		
		if(closeButton != null)
		{
			closeButton.gameObject.SetActive(enableCloseByUser);
		}
		
		// Cleared first so a callback from an earlier Init never carries over to a popup that does
		// not set one.
		closeButtonClilckHandler = null;
		_closeDelegateParam = null;
		if(enableCloseByUser == true)
		{
			if (baseArg.closeButtonClilckHandler != null)
			{
				_closeDelegateParam = baseArg.closeButtonArg;
				closeButtonClilckHandler = baseArg.closeButtonClilckHandler;
			}
		}
	}
	
	public override void Close()
	{
		base.Close();
		
		if (titleLabel != null) titleLabel.text = null;
		if (descLabel != null) descLabel.text = null;
		mainButtonResourceSprite.spriteName = null;
		mainButtonLabel.text = null;
	}
	
	public override void BackButton()
	{
		OnClickCloseButton();
	}
	
	/// <summary>
	/// Does not dequeue the popup; whether it closes is left to the handler.
	/// </summary>
	private void OnClickOkButton()
	{
		if (buttonClickHandler != null)
		{
			buttonClickHandler(_delegateParam);
		}
	}
	
	private void OnClickCloseButton()
	{
		// The close callback runs only after the popup has been dequeued.
		PopupManager.instance.Dequeue();
		if (closeButtonClilckHandler != null)
		{
			closeButtonClilckHandler(_closeDelegateParam);
		}
	}
}
