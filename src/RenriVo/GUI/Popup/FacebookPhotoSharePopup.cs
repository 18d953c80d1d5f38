/*
 * Lets the player add a message to a captured screenshot and share both to Facebook through
 * GameServiceManager. While a share request is outstanding, _isWaiting makes post, close and back
 * do nothing, and a progress dialog is shown. The completion callback clears the flag, closes the
 * popup on success, and reports the result as a five-second system message.
 */
using UnityEngine;

using Facebook.MiniJSON;

using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using LocalizationSystem;
using RenriVo.Manager.GameService;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup
{
	public class FacebookPhotoSharePopup : BasePopup
	{
		public class InitArguments
		{
			public SocialShareArgs shareArgs;
		}

		public UIInput postMessageInput;

		public UITexture postPhotoTexture;

		private bool _isWaiting;

		private SocialShareArgs _socialShareArgs;

		public override void Init (object windowInitArg)
		{
			base.Init ( windowInitArg );

			this._isWaiting = false;

			postMessageInput.label.text = LocalizationTable.instance.GetString(LocalizationType.FacebookSharePopup_InputMsg);

			if ( windowInitArg != null )
			{
				this._socialShareArgs = (windowInitArg as InitArguments).shareArgs;
				if (this._socialShareArgs != null)
				{
					// 이미지 들어가는 부분
					postPhotoTexture.mainTexture = UnityPluginManager.instance.screenshotTexture;				
				}
			}
		}

		public override void BackButton ()
		{
			if ( this._isWaiting )
				return;

			PopupManager.instance.Dequeue();
		}


		[Beebyte.Obfuscator.SkipRename]
		public void OnClickPostButton()
		{
			if ( this._isWaiting )
				return;

			// Set before the request so repeated taps cannot send a second share.
			this._isWaiting = true;

			this._socialShareArgs.message = postMessageInput.text;

			NguiController.instance.ShowProgressDialog();
			GameServiceManager.instance.Share( GameServiceManager.GameServiceType.Facebook, this._socialShareArgs, delegate( bool success, GameServiceManager.GameServiceType type )
			{
				NguiController.instance.HideProgressDialog();
				// Cleared before OnClickCloseButton, which would otherwise return early and leave
				// the popup open.
				this._isWaiting = false;

				if( success )
				{
					OnClickCloseButton();
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FacebookScreenShot_ConfirmSystemMessage), 5f);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FacebookScreenShot_FailSystemMessage), 5f);
				}
			} );
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickCloseButton()
		{
			if ( this._isWaiting )
				return;

			PopupManager.instance.Dequeue();
		}
	}
}
