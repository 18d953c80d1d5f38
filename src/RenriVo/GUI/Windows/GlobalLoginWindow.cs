/*
 * Presents a choice of login methods. Init sets the window's local z to -1900, adds a large
 * collider behind its content, shows buttons by market type, and applies optional InitArguments.
 * The Google Play and Facebook handlers can run the terms-of-service flow first, then connect
 * through GameServiceManager with a progress dialog kept up. They report success to the caller's
 * LoginCallbackFunction and show a fail popup otherwise. The guest button confirms through a
 * system popup and reports the user's choice to the same callback. While enabled, a coroutine
 * probes the network at an interval; on error it shows a popup and pauses probing until the popup
 * is dismissed.
 */
using System;
using System.Collections;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class GlobalLoginWindow : BaseWindow
	{
		/// <summary>
		/// Options read once by Init. cannotClose defaults to true, so a default-constructed
		/// instance hides the close button and blocks closing by the user. enableNetworkCheck
		/// defaults to false, so passing arguments without setting it turns probing off, while a
		/// null argument leaves _enableNetworkCheck at its current value.
		/// </summary>
		public class InitArguments
		{
			public bool cannotChoiceGuest;
			public bool cannotChoiceFacebook;
			public bool cannotClose = true;
			public bool showTermOfService;
			public bool enableNetworkCheck;

			public LoginCallbackFunction loginCallback;
		}

		/// <summary>
		/// when login finished, call callback function.
		/// </summary>
		public delegate void LoginCallbackFunction( GameServiceManager.GameServiceType type, bool success );

		public GameObject backColliderPrefab;

		public UIButton _gamecenterBtn;
		public UIButton _googlePlayBtn;
		public UIButton _microsoftLiveBtn;
		public UIButton _facebookBtn;
		public UIButton _guestBtn;
		public GameObject _closeBtn;

		private GameObject _cachedBackCollider;	// 뒤로 통신이 가지 않도록 만든 콜라이더 입니다

		private LoginCallbackFunction _loginCallback;
		private bool _showTermOfService;

		/// <summary>
		/// Saved by Init and restored by Close, which then sets it to zero.
		/// </summary>
		private Vector3 _originalLocalPosition = Vector3.zero;

		/// <summary>
		/// Gates both starting the probe coroutine and each probe inside it. The coroutine clears
		/// it on failure, and the failure popup's button sets it again.
		/// </summary>
		private bool _enableNetworkCheck = true;
		/// <summary>
		/// Seconds waited between loop passes, including passes skipped while probing is paused.
		/// </summary>
		private float _networkCheckInterval = 1.0f;

		public override void Init( object windowInitArg )
		{
			base.Init( windowInitArg );

			// 가까이에 있는 윈도우를 클릭하여 나타나는 문제 수정
			_originalLocalPosition = this.gameObject.transform.localPosition;
			// Keeps x and y; only z changes, and Close puts the saved position back.
			Vector3 offsetForTemporary = new Vector3( _originalLocalPosition.x, _originalLocalPosition.y, -1900 );
			this.gameObject.transform.localPosition = offsetForTemporary;

			// cache inactive collider
			if( _cachedBackCollider == null )
			{
				// Built only while the cached reference is null. Close destroys it, and because
				// Unity's == treats destroyed objects as null, the next Init builds a fresh one.
				_cachedBackCollider = (GameObject)Instantiate( backColliderPrefab );
				_cachedBackCollider.SetActive( true );
				_cachedBackCollider.transform.parent = this.transform;
				// Scaled to 1500 by 1000 and placed at local z 1, so it covers a wide area one
				// depth unit behind the window's own content.
				_cachedBackCollider.transform.localScale = new Vector3( 1500, 1000, 1 );
				_cachedBackCollider.transform.localPosition = new Vector3( 0, 0, 1 );
			}

			// Each listed market shows Facebook and guest plus at most one platform button. A
			// market type not listed leaves every button's active state as it already was.
			switch( JWWW.instance.myIni.marketType )
			{
				case JWWW.MyIni.MarketType.EDITOR:
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					_gamecenterBtn.gameObject.SetActive( false );
					_googlePlayBtn.gameObject.SetActive( false );
					_microsoftLiveBtn.gameObject.SetActive( false );
					_facebookBtn.gameObject.SetActive( true );
					_guestBtn.gameObject.SetActive( true );
					break;
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					_gamecenterBtn.gameObject.SetActive( true );
					_googlePlayBtn.gameObject.SetActive( false );
					_microsoftLiveBtn.gameObject.SetActive( false );
					_facebookBtn.gameObject.SetActive( true );
					_guestBtn.gameObject.SetActive( true );
					break;
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					_gamecenterBtn.gameObject.SetActive( false );
					_googlePlayBtn.gameObject.SetActive( true );
					_microsoftLiveBtn.gameObject.SetActive( false );
					_facebookBtn.gameObject.SetActive( true );
					_guestBtn.gameObject.SetActive( true );
					break;
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
					_gamecenterBtn.gameObject.SetActive( false );
					_googlePlayBtn.gameObject.SetActive( false );
					_microsoftLiveBtn.gameObject.SetActive( true );
					_facebookBtn.gameObject.SetActive( true );
					_guestBtn.gameObject.SetActive( true );
					break;
			}

			// Forbidden guest or Facebook choices stay visible but are disabled through isEnabled.
			if( windowInitArg != null )
			{
				var initArguments = windowInitArg as InitArguments;
				_guestBtn.isEnabled = !initArguments.cannotChoiceGuest;
				_facebookBtn.isEnabled = !initArguments.cannotChoiceFacebook;
				_closeBtn.SetActive( !initArguments.cannotClose );
				this.enableCloseByUser = !initArguments.cannotClose;

				_loginCallback = initArguments.loginCallback;
				_showTermOfService = initArguments.showTermOfService;

				_enableNetworkCheck = initArguments.enableNetworkCheck;
			}
			else
			{
				_guestBtn.isEnabled = true;
				_facebookBtn.isEnabled = true;
				_closeBtn.SetActive( false );
				_loginCallback = null;
			}

			// Probing starts only when the check is enabled at the time of Init.
			if( _enableNetworkCheck )
			{
				StartCoroutine( coCheckNetworkConnection() );
			}
		}

		/// <summary>
		/// Restores the position saved in Init and destroys the back collider, so the next Init
		/// recreates it.
		/// </summary>
		public override void Close()
		{
			base.Close();

			// 좌표 원복
			this.gameObject.transform.localPosition = _originalLocalPosition;
			_originalLocalPosition = Vector3.zero;

			// 임시 콜링바깥 쪽 콜라이더 제거
			GameObject.Destroy( _cachedBackCollider );
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		/// <summary>
		/// When terms display is requested, the platform step runs only after agreement. Refusing
		/// does nothing, and the window stays open.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickGameCenterButton()
		{
			if( _showTermOfService )
			{
				Main.instance.StartShowTermOfService( ( bool agree ) => {
					// 거부한 경우
					if( agree == false )
					{
						// nothing to do.
					}
					// 약관 동의한 경우
					else
					{
						DidAgreeTermOfServiceForGameCenter();
					}
				} );
			}
			else
			{
				DidAgreeTermOfServiceForGameCenter();
			}
		}

		private void DidAgreeTermOfServiceForGameCenter()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickGooglePlayButton()
		{
			if( _showTermOfService )
			{
				Main.instance.StartShowTermOfService( ( bool agree ) => {
					// 거부한 경우
					if( agree == false )
					{
						// nothing to do.
					}
					// 약관 동의한 경우
					else
					{
						DidAgreeTermOfServiceForGooglePlay();
					}
				} );
			}
			else
			{
				DidAgreeTermOfServiceForGooglePlay();
			}
		}
		/// <summary>
		/// Shows the progress dialog and sets skipHideProgressDialog before connecting. On failure
		/// the flag is cleared and the dialog hidden before the fail popup with code "0x002". On
		/// success the dialog is not hidden here; only _loginCallback, if set, is called with the
		/// service type.
		/// </summary>
		private void DidAgreeTermOfServiceForGooglePlay()
		{
			// success to login of Google Play
			var connectSuccessDelegate = new Action<bool, GameServiceManager.GameServiceType>( ( success, type ) => {
				if( success )
				{
					if( _loginCallback != null )
					{
						// call login callback, if login not complete from login callback, not closed popup
						_loginCallback( type, success );
					}
				}
				// fail to login of Google Play
				else
				{
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog();
					// show fail to login popup
					Main.instance.StartCoroutine( Main.instance.ShowGameServiceLoginFailPopup( GameServiceManager.GameServiceType.GooglePlay, "0x002" ) );
				}
			} );

			NguiController.instance.ShowProgressDialog();
			NguiController.instance.skipHideProgressDialog = true;
			GameServiceManager.instance.Connect( GameServiceManager.GameServiceType.GooglePlay, connectSuccessDelegate );
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickMicrosoftLiveButton()
		{
			if( _showTermOfService )
			{
				Main.instance.StartShowTermOfService( ( bool agree ) => {
					// 거부한 경우
					if( agree == false )
					{
						// nothing to do.
					}
					// 약관 동의한 경우
					else
					{
						DidAgreeTermOfServiceForMicrosoftLive();
					}
				} );
			}
			else
			{
				DidAgreeTermOfServiceForMicrosoftLive();
			}
		}

		private void DidAgreeTermOfServiceForMicrosoftLive()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFacebookButton()
		{
			if( _showTermOfService )
			{
				Main.instance.StartShowTermOfService( ( bool agree ) => {
					// 거부한 경우
					if( agree == false )
					{
						// nothing to do.
					}
					// 약관 동의한 경우
					else
					{
						DidAgreeTermOfServiceForFacebook();
					}
				} );
			}
			else
			{
				DidAgreeTermOfServiceForFacebook();
			}
		}

		/// <summary>
		/// Same flow as Google Play, but it goes through AutoConnect with true, and the fail code
		/// appends GameServiceManager's lastErrorMessage.
		/// </summary>
		private void DidAgreeTermOfServiceForFacebook()
		{
			// success to login of Facebook
			var connectSuccessDelegate = new Action<bool, GameServiceManager.GameServiceType>( ( success, type ) => {
				if( success )
				{
					if( _loginCallback != null )
					{
						// call login callback, if login not complete from login callback, not closed popup
						_loginCallback( type, success );
					}
				}
				// fail to login of Facebook
				else
				{
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog();
					// show fail to login popup
					Main.instance.StartCoroutine( Main.instance.ShowGameServiceLoginFailPopup( GameServiceManager.GameServiceType.Facebook, "0x003 : " + GameServiceManager.instance.lastErrorMessage ) );
				}
			} );

			NguiController.instance.ShowProgressDialog();
			NguiController.instance.skipHideProgressDialog = true;
			GameServiceManager.instance.AutoConnect( GameServiceManager.GameServiceType.Facebook, true, connectSuccessDelegate );
		}

		/// <summary>
		/// Shows a warning system popup first. Confirm removes it, then reports (None, true) to the
		/// callback, after the terms flow when enabled; refusing the terms reports nothing. Cancel
		/// removes it and reports (None, false).
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickGuestButton()
		{
			SystemTwoButtonPopup.InitArguments args = new SystemTwoButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString( LocalizationType.GuestWarningPopup_Title );
			args.descText = LocalizationTable.instance.GetString( LocalizationType.GuestWarningPopup_Desc );
			args.resourceType = BasePopup.ResourceType.NONE;

			args.firstButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Confirm );
			args.firstButtonClickHandler = delegate ( object arg )
			{
				PopupManager.instance.Dequeue();

				// login with guest account
				if( _showTermOfService )
				{
					Main.instance.StartShowTermOfService( ( bool agree ) => {
						// 거부한 경우
						if( agree == false )
						{
							// nothing to do.
						}
						// 약관 동의한 경우
						else
						{
							if( _loginCallback != null )
							{
								// call login callback, if login not complete from login callback, not closed popup
								_loginCallback( GameServiceManager.GameServiceType.None, true );
							}
						}
					} );
				}
				else if( _loginCallback != null )
				{
					// call login callback, if login not complete from login callback, not closed popup
					_loginCallback( GameServiceManager.GameServiceType.None, true );
				}
			};

			args.secondButtonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Cancel );
			args.secondButtonClickHandler = delegate ( object arg )
			{
				PopupManager.instance.Dequeue();

				// cancel login callback
				if( _loginCallback != null )
				{
					// call login callback, if login not complete from login callback, not closed popup
					_loginCallback( GameServiceManager.GameServiceType.None, false );
				}
			};
			PopupManager.instance.Enqueue<SystemTwoButtonPopup>( args, BasePopup.PopupType.SYSTEM );
		}

		/// <summary>
		/// Loops forever and ends only when Unity stops the coroutine. Each pass with checking on
		/// makes a web request, and a non-null error turns checking off before queuing the popup,
		/// so one popup is queued per failure. For example, with a 1 s interval: a failure at 0 s
		/// queues the popup, passes then only wait 1 s each until it is dismissed, and the next
		/// pass probes again.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private IEnumerator coCheckNetworkConnection()
		{
			while( true )
			{
				if( _enableNetworkCheck == true )
				{
					// The using block disposes the WWW after each probe, whatever its outcome.
					using( WWW www = new WWW( "https://www.google.com" ) )
					{
						yield return www;

						if( www.error != null )
						{
							_enableNetworkCheck = false;

							SystemOneButtonPopup.InitArguments resetPopup = new SystemOneButtonPopup.InitArguments();
							resetPopup.resourceType = BasePopup.ResourceType.NONE;
							resetPopup.titleText = LocalizationTable.instance.GetString( LocalizationType.NetworkError_Title );
							resetPopup.descText = LocalizationTable.instance.GetString( LocalizationType.NetworkLogin_LinkError );
							resetPopup.resourceType = BasePopup.ResourceType.NONE;
							resetPopup.buttonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Confirm );
							resetPopup.buttonClickHandler = delegate ( object args )
							{
								PopupManager.instance.Dequeue();

								// 네트워크 체크 재활성화
								_enableNetworkCheck = true;
							};

							PopupManager.instance.Enqueue<SystemOneButtonPopup>( resetPopup, BasePopup.PopupType.SYSTEM );
						}
					}
				}

				yield return new WaitForSeconds( _networkCheckInterval );
			}
		}
	}
}
