/*
 * Lets the player add a message to the captured screenshot and post it to Facebook through
 * GameServiceManager. _isWaiting blocks posting, back and close while a share is in flight. The
 * share callback clears it, hides the progress dialog, and either closes with a confirmation
 * message or stays open with a failure message.
 */
using UnityEngine;

public class FacebookPhotoSharePopup : BasePopup
{
	#region Public member variables

	public UIInput postMessageInput;
	public UITexture postPhotoTexture;

	#endregion

	#region Public sub-types

	public class InitArguments
	{
		public SocialShareArgs			shareArgs;
	}

	#endregion

	#region private member variables

	SocialShareArgs _socialShareArgs;
	bool _isWaiting;

	#endregion

	#region Public methods

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		_isWaiting = false;

		postMessageInput.label.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookSharePopup_InputMsg);


		if(windowInitArg != null)
		{
			// A non-null argument must be an InitArguments; otherwise the as-cast yields null and
			// reading shareArgs throws.
			_socialShareArgs = (windowInitArg as InitArguments).shareArgs;
			if(_socialShareArgs != null)
			{
				// The screenshot preview is shown only when share args were supplied.
				postPhotoTexture.mainTexture = UnityPluginManager.instance.screenshotTexture;
			}
		}
	}

	public override void BackButton()
	{
		if(_isWaiting)
			return;

		PopupManager.instance.Dequeue();
	}

	public void OnClickPostButton()
	{
		if(_isWaiting)
			return;

		_isWaiting = true;

		// This relies on Init having set _socialShareArgs.
		_socialShareArgs.message = postMessageInput.text;

		NguiController.instance.ShowProgressDialog();
		GameServiceManager.instance.Share(GameServiceManager.GameServiceType.Facebook, _socialShareArgs,
			(success, type) => {
				NguiController.instance.HideProgressDialog();
				// The flag is cleared before OnClickCloseButton runs, because that method returns
				// early while waiting.
				_isWaiting = false;
				if(success)
				{
					OnClickCloseButton();
					NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.FacebookScreenShot_ConfirmSystemMessage), 5.0f);
				}
				else
				{
					NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.FacebookScreenShot_FailSystemMessage), 5.0f);
				}
		});
	}

	public void OnClickCloseButton()
	{
		if(_isWaiting)
			return;

		PopupManager.instance.Dequeue();
	}

	#endregion
}
