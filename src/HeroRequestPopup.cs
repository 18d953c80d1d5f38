/*
 * A two-button popup whose title, input hint, button texts and handlers come from InitArguments.
 * popupType picks one of three layouts: "request" shows the request description; "waiting" shows
 * the waiting description, puts the gem cost on the first button and shows the resource sprite;
 * "warn" shows the warning description. The first button passes the typed message to its handler,
 * while the second button and the back key pass the stored second argument.
 */
using UnityEngine;
using JWWW;

public class HeroRequestPopup : BasePopup {

	public struct InitArguments {
		
		public ResourceType resourceType;
		public string titleText;
		public string defaultMessage;
		public string remainTime;
		public string popupType;
		public int gem;
		
		public string firstButtonText;
		public string secondButtonText;
		
		public FirstButtonClickDelegate firstButtonClickHandler;
		public object firstButtonArg;
		
		public SecondButtonClickDelegate secondButtonClickHandler;
		public object secondButtonArg;
		
	};


	public UILabel titleLabel;	
	public GameObject waitingDescGo;
	public GameObject warnDescGo;
	public GameObject requestDescGo;
	public UILabel remainTimeLabel;
	public UIInput requestInputMessage;
	public UISprite resourceSprite;
	public UILabel requestGem;
	
	public UIImageButton firstButton;
	public UIImageButton secondButton;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;
	
	public delegate void FirstButtonClickDelegate(object arg);
	public delegate void SecondButtonClickDelegate(object arg);
	
	private object _firstDelegateParam;
	private object _secondDelegateParam;
	
	public event FirstButtonClickDelegate firstButtonClickHandler;
	public event SecondButtonClickDelegate secondButtonClickHandler;
	
	
	public override void Init (object arg)
	{
		base.Init (arg);
		
		if( arg is InitArguments == false ) return;
		InitArguments initArguments = (InitArguments)arg;
		
		if (titleLabel != null) 
		{
			titleLabel.text = initArguments.titleText;
		}
		
		if (requestInputMessage != null)
		{
			requestInputMessage.text = string.Empty;
			requestInputMessage.defaultText = initArguments.defaultMessage;
		}
		
		if (firstButton != null)
		{
			firstButtonLabel.text = initArguments.firstButtonText;
			
			_firstDelegateParam = initArguments.firstButtonArg;
			// Assigning with = replaces any handler already on the event, so after Init only the
			// handler from the arguments remains.
			firstButtonClickHandler = initArguments.firstButtonClickHandler;
		}
		
		if (secondButton != null)
		{
			secondButtonLabel.text = initArguments.secondButtonText;
			
			_secondDelegateParam = initArguments.secondButtonArg;
			secondButtonClickHandler = initArguments.secondButtonClickHandler;
		}
		
		
		
		// popupType must not be null, since Equals is called on it. Any other value leaves the
		// description objects as they were.
		if (initArguments.popupType.Equals("request"))
		{
			requestDescGo.SetActive(true);
			waitingDescGo.SetActive(false);
			warnDescGo.SetActive(false);
			resourceSprite.gameObject.SetActive(false);
		}
		else if (initArguments.popupType.Equals("waiting"))
		{
			requestDescGo.SetActive(false);
			waitingDescGo.SetActive(true);
			warnDescGo.SetActive(false);
			// This overwrites the first button text set above with the gem count.
			firstButtonLabel.text = initArguments.gem.ToString();
			resourceSprite.gameObject.SetActive(true);
		}
		else if (initArguments.popupType.Equals("warn"))
		{
			requestDescGo.SetActive(false);
			waitingDescGo.SetActive(false);
			warnDescGo.SetActive(true);
			resourceSprite.gameObject.SetActive(false);
		}
	}
	
	
	public override void Close ()
	{
		base.Close ();
		
		titleLabel.text = null;
		
		firstButtonLabel.text = null;
		secondButtonLabel.text = null;
		
		requestInputMessage.text = null;
	}
	
	
	public override void BackButton ()
	{
		// The back key acts like the second button.
		OnClickSecondButton();
	}
	
	
	private void OnClickFirstButton()
	{
		if( firstButtonClickHandler != null ) {
			// The handler receives the current input text, not the firstButtonArg stored at Init.
			_firstDelegateParam = requestInputMessage.text;
			firstButtonClickHandler(_firstDelegateParam);
		}
	}
	
	private void OnClickSecondButton()
	{
		if( secondButtonClickHandler != null ) {
			secondButtonClickHandler(_secondDelegateParam);
		}
	}	
}
