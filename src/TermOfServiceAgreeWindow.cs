/*
 * Runs the terms-of-service step. While open, the window sits at a fixed depth, and one button
 * opens the terms in a web view. Next runs the caller's callback only once the agree checkbox is
 * ticked, and otherwise shows a one-button system popup.
 */
using UnityEngine;

public class TermOfServiceAgreeWindow : BaseWindow
{
	public UIImageButton showDetailButton;
	public UILabel agreeLabel;
	public UICheckbox agreeCheckbox;
	public UIImageButton nextButton;

	private Vector3																_originalLocalPosition = Vector3.zero;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// 화면내에서 자리를 숨겨놓고 보여준다.
		_originalLocalPosition = this.gameObject.transform.localPosition;
		// Keeps x and y and sets z to -1090; Close puts back the position stored just above.
		Vector3 notDrawnLocalPosition = new Vector3(_originalLocalPosition.x, _originalLocalPosition.y, -1090);
		this.gameObject.transform.localPosition = notDrawnLocalPosition;

		nextButton.isEnabled = true;

		if(windowInitArg != null)
		{
			InitArguments initArg = windowInitArg as InitArguments;
			// Callback that OnClickNext runs once the box is checked.
			_nextButtonCallback = initArg.nextButtonCallback;
		}
	}

	public override void Close()
	{
		base.Close();

		// Restores the position saved by Init, then resets the stored value.
		this.gameObject.transform.localPosition = _originalLocalPosition;
		_originalLocalPosition = Vector3.zero;
	}

	public void OnClickShowDetail()
	{
		string url 		= "https://support.example/a/game/?s=term-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
		string title 	= "Term of Service and Privacy Policy";
		// Opens the terms page in a web view under a fixed title.
		UnityPluginManager.instance.ShowWebview(url, title, "", "");

	}

	public void OnClickAgree(bool isCheck)
	{

	}

	public void OnClickNext()
	{
		if(agreeCheckbox.isChecked == true)
		{
			if(_nextButtonCallback != null)
			{
				_nextButtonCallback();
			}
		}
		else // if not agreed, show error (not agreed read notice)
		{
			SystemOneButtonPopup.InitArguments popupArguments = new SystemOneButtonPopup.InitArguments();
			popupArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
			popupArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			popupArguments.descText =  LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Terms_ServiceDescPopup);
			// The popup's only button dequeues it, leaving this window open so the player can tick
			// the box.
			popupArguments.buttonClickHandler = delegate(object args)
			{
				PopupManager.instance.Dequeue();
			};

			PopupManager.instance.Enqueue<SystemOneButtonPopup>(popupArguments, BasePopup.PopupType.SYSTEM);
		}
	}

	public delegate				void		NextButtonCallbackFunction();

	public class				InitArguments
	{
		public NextButtonCallbackFunction						nextButtonCallback;
	}

	private NextButtonCallbackFunction								_nextButtonCallback;
}
