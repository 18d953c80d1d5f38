/*
 * Runs the global settings window. Init shows the player's user id and marks at most one linked
 * game service with its icon, checking in a fixed order and recording the result in
 * _currentIntegratedType. It also picks one of the two bottom button rows from the server's coupon
 * flag. That recorded service then decides the text of the disconnect popup, what gets detached,
 * and whether logout shows an extra guest warning. Linking and unlinking run as coroutines whose
 * replies go to Main's response handlers. Links open according to the build's market type through
 * SetGlobalSettingUrl. Logout optionally syncs the action log first, then sends the server logout
 * request, and ends in Main.DidLogout.
 */
using System.Collections.Generic;
using UnityEngine;
using GameEvent;
using Player;
using Player.Cash;
using RenriVo.Base;
using LocalizationSystem;

/// <summary>
/// global setting window.
/// </summary>
public class GlobalSettingWindow : BaseSettingWindow
{
    /// <summary>
    /// Sprite names assigned to disconnectIcon.spriteName, which picks a sprite from the icon's
    /// atlas by name, so they have to match names present in that atlas.
    /// </summary>
    private static string GAMECENTER_ICON_NAME = "GameCenter";
    private static string GOOGLEPLUS_ICON_NAME = "googleplaygames";
    private static string FACEBOOK_ICON_NAME = "facebookicon";

    #region mono variables

    /// <summary>
    /// connect connect button.
    /// </summary>
    public GameObject connectButton;

    /// <summary>
    /// disconnect button.
    /// </summary>
    public GameObject disconnectButton;

    /// <summary>
    /// current icon.
    /// </summary>
    public UISprite disconnectIcon;

    /// <summary>
    /// user id label.
    /// </summary>
    public UILabel userIdLabel;

    /// <summary>
    /// toggle button game object.
    /// </summary>
    public GameObject bottomButtonsGo;

    /// <summary>
    /// toggle button game object.
    /// </summary>
    public GameObject bottomButtonsWithCouponButtonGo;

    #endregion

    #region private variables

    /// <summary>
    /// current integrated type.
    /// </summary>
    private GameServiceManager.GameServiceType _currentIntegratedType;

    #endregion

    #region public methods

    /// <summary>
    /// init window.
    /// </summary>
    /// <param name="windowInitArg">argument.</param>
    public override void Init (object windowInitArg)
    {
        base.Init (windowInitArg);

        // The id comes from the player data held by Main. CheckIntegrated then sets the connect
        // and disconnect buttons before the bottom rows are chosen.
        userIdLabel.text = Main.instance.myPlayerDataManager.playerData.userId.ToString ();
        CheckIntegrated ();

        // Exactly one bottom row is active afterwards: the row with the coupon button when the
        // server message's couponFlag is true, the plain row otherwise.
        if (JWWW.instance.serverMessage.couponFlag == true) {
            bottomButtonsWithCouponButtonGo.SetActive (true);
            bottomButtonsGo.SetActive (false);
        } else {
            bottomButtonsWithCouponButtonGo.SetActive (false);
            bottomButtonsGo.SetActive (true);
        }
    }
        
    /// <summary>
    /// global top bar cafe button click action.
    /// </summary>
    protected override void OnCafe ()
    {
        // Passes the cafe web view title. On markets other than the editor and the two store
        // builds, SetGlobalSettingUrl opens nothing for this button.
        string url = "http://www.facebook.com/renrivoofficial";
        SetGlobalSettingUrl(url, LocalizationType.WebView_CafeTitle);
    }

    /// <summary>
    /// EventFunction.<br />
    /// CloseWebView.
    /// </summary> 
    /// <param name="msg">msg.</param>
    public override void CloseWebView (string msg)
    {
        // Reached as the web view's close callback, by method name. It clears the base window's
        // isAnyButtonClicked flag once the view is gone.
        isAnyButtonClicked = false;
    }

    /// <summary>
    /// game service integrated delegate.
    /// </summary> 
    /// <param name="type">type.</param>
    /// <param name="success">successed.</param>
    private void GameServiceIntegratedDelegate (GameServiceManager.GameServiceType type, bool success)
    {
        if (!success) {
            return;
        }
    }

    /// <summary>
    /// check integrated.
    /// </summary>
    private void CheckIntegrated ()
    {
        // Editor builds skip the service checks: the connect button stays visible but disabled,
        // disconnect is hidden, and _currentIntegratedType keeps whatever value it already had.
        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR) {
            connectButton.SetActive (true);
            connectButton.GetComponent<UIImageButton> ().isEnabled = false;
            disconnectButton.SetActive (false);
            return;
        }

        bool isIntegrated = false;

        // Services are checked in a fixed order, Game Center, then Google Play, then Facebook, and
        // the first linked one wins. If both Google Play and Facebook report linked, the icon
        // shows Google Play and only that service is offered for disconnecting.
        isIntegrated = GameServiceManager.instance.GetIntegrated (GameServiceManager.GameServiceType.GameCenter);

        if (isIntegrated) {
            connectButton.SetActive (false);
            disconnectButton.SetActive (true);
            disconnectIcon.spriteName = GAMECENTER_ICON_NAME;
            _currentIntegratedType = GameServiceManager.GameServiceType.GameCenter;
            return;
        }
            
        isIntegrated = GameServiceManager.instance.GetIntegrated (GameServiceManager.GameServiceType.GooglePlay);

        if (isIntegrated) {
            connectButton.SetActive (false);
            disconnectButton.SetActive (true);
            disconnectIcon.spriteName = GOOGLEPLUS_ICON_NAME;
            _currentIntegratedType = GameServiceManager.GameServiceType.GooglePlay;
            return;
        }

        isIntegrated = GameServiceManager.instance.GetIntegrated (GameServiceManager.GameServiceType.Facebook);

        if (isIntegrated) {
            connectButton.SetActive (false);
            disconnectButton.SetActive (true);
            disconnectIcon.spriteName = FACEBOOK_ICON_NAME;
            _currentIntegratedType = GameServiceManager.GameServiceType.Facebook;
            return;
        }

        // Reached only when none of the three services reports linked. The player is recorded as
        // None, which makes the logout flow show its guest warning.
        if (isIntegrated == false) {
            connectButton.SetActive (true);
            disconnectButton.SetActive (false);
            _currentIntegratedType = GameServiceManager.GameServiceType.None;
        }
    }
    
    /// <summary>
    /// on click agreement button.
    /// </summary>
    private void OnClickAgreementButton ()
    {
        string url = "https://support.example/a/renrivo/?s=term-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
            
        // Opens the terms page under the localized agreement title, through the same market switch
        // as the cafe link.
        SetGlobalSettingUrl (url, LocalizationType.GlobalSettingWindow_AgreementTitle);
    }

    /// <summary>
    /// on click question button.
    /// </summary>
    private void OnClickQuestionButton ()
    {
        // Hands off entirely to HelpShiftManager's FAQ screen; nothing in this window changes.
        HelpShiftManager.instance.ShowFAQs ();
    }

    /// <summary>
    /// on click gift code button.
    /// </summary>
    private void OnClickGiftCodeButton ()
    {
        WindowManager.instance.PushWindow<GiftCodeInputWindow> (null, true);
    }

    /// <summary>
    /// set global setting url.
    /// </summary>
    /// <param name="url">url.</param>
    /// <param name="iosWebViewTitle">ios web view title.</param>
    private void SetGlobalSettingUrl (string url, LocalizationType iosWebViewTitle)
    {
        // The editor opens the URL in the system browser. The Google and App Store builds open an
        // in-app web view that reports back to this object's name through "CloseWebView". The
        // Facebook canvas build and any other market type open nothing.
        switch (JWWW.instance.myIni.marketType) {
        case JWWW.MyIni.MarketType.EDITOR:
            Application.OpenURL (url);
            break;

        case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
            // The title argument is the localized string for iosWebViewTitle, and this
            // GameObject's name is passed so the web view can call back into it. The App Store
            // case passes the same arguments.
            UnityPluginManager.instance.ShowWebview (url, LocalizationTable.instance.GetString (iosWebViewTitle), name, "CloseWebView");
            break;

        case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            UnityPluginManager.instance.ShowWebview (url, LocalizationTable.instance.GetString (iosWebViewTitle), name, "CloseWebView");
            break;

        case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// on click connect button.
    /// </summary>
    private void OnClickConnectButton ()
    {	
        // Arguments for the login window: the guest choice is blocked, Facebook remains
        // selectable, and the window can be closed.
        GlobalLoginWindow.InitArguments arg = new GlobalLoginWindow.InitArguments ();

        arg.cannotChoiceGuest = true;
        arg.cannotChoiceFacebook = false;
        arg.cannotClose = false;

        // Called back by the login window with the signed-in service and a success flag. On
        // success, Main.RequestIntegrateGID runs on Main's coroutine runner, so the request goes
        // on even if this window's GameObject is disabled.
        arg.loginCallback = delegate (GameServiceManager.GameServiceType type, bool success) {
            if (success) {
                Main.instance.StartCoroutine (
                    Main.instance.RequestIntegrateGID (
                        type,
                        delegate (ServerErrorType errType, Dictionary<string, object> dic) {
                            // skipHideProgressDialog is cleared before HideProgressDialog is
                            // called, both here and in the failed sign-in branch below. The server
                            // reply is then passed to Main.ResponseIntegrateGID.
                            NguiController.instance.skipHideProgressDialog = false;
                            NguiController.instance.HideProgressDialog (false);

                            Main.instance.ResponseIntegrateGID (errType, dic);

                            // Only NONE counts as success: a 5-second success message is shown and
                            // WindowManager.PopWindow is called. Any other error shows a 5-second
                            // failure message and pops nothing.
                            if (errType == ServerErrorType.NONE) {
                                NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (LocalizationType.AuthIntegration_Succeed), 5f);

                                WindowManager.instance.PopWindow ();
                            } else {
                                NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (LocalizationType.ServerError_AuthIntegrationFail), 5f);
                            }
                        }
                    )
                );
            } else {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog (false); 
                NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (LocalizationType.GameCenter_LoginFail), 5f);
            }
        };
        	
        // The loginCallback built above runs from GlobalLoginWindow after this push.
        GlobalLoginWindow window = WindowManager.instance.PushWindow<GlobalLoginWindow> (arg, true);
    }
        

    /// <summary>
    /// on click disconnect button.
    /// </summary>
    private void OnClickDisconnectButton ()
    {
        // The popup is built for whichever service CheckIntegrated last recorded; None leaves the
        // service name empty.
        ShowGuestWarningPopup (_currentIntegratedType);
    }

    /// <summary>
    /// on click logout button.
    /// </summary>
    private void OnClickLogoutButton ()
    {
        // Builds a two-step confirmation. Confirming the first popup logs a linked player out at
        // once. A guest (None) gets a second popup with a warning text instead and logs out only
        // if that one is confirmed too.
        SystemTwoButtonPopup.InitArguments popupArg = new SystemTwoButtonPopup.InitArguments ();

        popupArg.titleText = LocalizationTable.instance.GetString (LocalizationType.LogoutPopup_Title);
        popupArg.descText = LocalizationTable.instance.GetString (LocalizationType.LogoutPopup_Desc);
        popupArg.resourceType = BasePopup.ResourceType.NONE;

        popupArg.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
        popupArg.firstButtonClickHandler = delegate (object arg) {
            if (_currentIntegratedType == GameServiceManager.GameServiceType.None) {
                // The first popup is dequeued before the guest warning is enqueued in its place.
                PopupManager.instance.Dequeue ();

                SystemTwoButtonPopup.InitArguments guestArg = new SystemTwoButtonPopup.InitArguments ();

                guestArg.titleText = LocalizationTable.instance.GetString (LocalizationType.LogoutPopup_Title);
                guestArg.descText = LocalizationTable.instance.GetString (LocalizationType.LogoutPopup_DescGuestWarning);
                guestArg.resourceType = BasePopup.ResourceType.NONE;

                guestArg.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
                guestArg.firstButtonClickHandler = delegate (object guestDelegateParam) {
                    PopupManager.instance.Dequeue ();
                    // Logout starts only here or in the linked-player branch below; every cancel
                    // handler just dequeues its popup.
                    SendActionLog ();                  
                };
                guestArg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
                guestArg.secondButtonClickHandler = delegate (object guestDelegateParam) {
                    PopupManager.instance.Dequeue ();
                };

                PopupManager.instance.Enqueue<SystemTwoButtonPopup> (guestArg, BasePopup.PopupType.NORMAL);
            } else {
                PopupManager.instance.Dequeue ();
                SendActionLog ();
            }
        };

        popupArg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
        popupArg.secondButtonClickHandler = delegate (object arg) {
            PopupManager.instance.Dequeue ();
        };

        PopupManager.instance.Enqueue<SystemTwoButtonPopup> (popupArg, BasePopup.PopupType.NORMAL);
    }

    /// <summary>
    /// on click language button.
    /// </summary>
    private void OnClickLanguageButton ()
    {
        WindowManager.instance.PushWindow<GlobalLanguageWindow> (null, true);
    }

    /// <summary>
    /// send action log.
    /// </summary>
    private void SendActionLog ()
    {
        // With action logging on, pending action log data is synced first and
        // RequestGameLogoutGlobal is passed as its completion callback. Otherwise the logout
        // request goes out at once with a null item, which RequestGameLogoutGlobal does not read.
        if (NetworkManager.instance.isActionLog) {
            Main.instance.myPlayerDataManager.SyncActionLogData (RequestGameLogoutGlobal, true, false, true);
        } else {
            RequestGameLogoutGlobal (null);
        }
    }

    /// <summary>
    /// game logout.
    /// </summary>
    /// <param name="item">www item.</param>
    private void GameLogout (JWWW.WWWItem item)
    {
        // Tells Main the player logged out, passing true and an empty string. It is reached only
        // from the logout request's reply below.
        Main.instance.DidLogout (true, string.Empty);
    }

    /// <summary>
    /// request game logout.
    /// </summary>
    /// <param name="item">www item.</param>
    private void RequestGameLogoutGlobal (JWWW.WWWItem item)
    {
        // The reply's errorType and data are not inspected: GameLogout runs for whatever error
        // type comes back. The push token is sent along with the request.
        NetworkManager.instance.RequestLogoutGlobal (	delegate(ServerErrorType errorType, Dictionary<string, object> dic) {
            GameLogout (null);
        }, UnityPluginManager.instance.pushToken
        );
    }

    /// <summary>
    /// show guest warning popup.
    /// </summary>
    private void ShowGuestWarningPopup (GameServiceManager.GameServiceType type)
    {
        // For None or any type not listed, windowName stays empty and the format strings below are
        // filled with an empty name.
        string windowName = string.Empty;

        switch (type) {
        case GameServiceManager.GameServiceType.GameCenter:
            windowName = LocalizationTable.instance.GetString (LocalizationType.SettingWindow_GameCenterText);
            break;
        case GameServiceManager.GameServiceType.GooglePlay:
            windowName = LocalizationTable.instance.GetString (LocalizationType.SettingWindow_GooglePlusText);
            break;
        case GameServiceManager.GameServiceType.Facebook:
            windowName = LocalizationTable.instance.GetString (LocalizationType.SettingWindow_FaceBookText);
            break;
        default:
            break;
        }

        SystemTwoButtonPopup.InitArguments arg = new SystemTwoButtonPopup.InitArguments ();
        
        // Both localized strings are used as format strings and receive the service's localized
        // display name.
        string title = string.Format (LocalizationTable.instance.GetString (LocalizationType.GameServiceDisconncetPopup_Title), windowName);
        string desc = string.Format (LocalizationTable.instance.GetString (LocalizationType.GameServiceDisconncetPopup_Desc), windowName);

        arg.titleText = title;
        arg.descText = desc;
        arg.resourceType = global::BasePopup.ResourceType.NONE;

        arg.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
        arg.firstButtonClickHandler = delegate (object popupArg) {
            PopupManager.instance.Dequeue ();
            // Confirm dequeues the popup and starts Main.RequestDetach on this window's own
            // coroutine, with ResponseDetachinSettingWindow getting the reply. Because it runs on
            // this MonoBehaviour, Unity stops it if the window's GameObject is deactivated or
            // destroyed first.
            StartCoroutine (Main.instance.RequestDetach (type, ResponseDetachinSettingWindow));

            // Only Facebook also gets a GameServiceManager.Disconnect call, with an empty
            // callback; the other services return here after the detach request starts.
            if (type != GameServiceManager.GameServiceType.Facebook) {
                return;
            }

            GameServiceManager.instance.Disconnect (GameServiceManager.GameServiceType.Facebook, delegate (bool success, GameServiceManager.GameServiceType type1) {

            });
        };

        arg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
        arg.secondButtonClickHandler = delegate (object popupArg) {
            PopupManager.instance.Dequeue ();
        };

        PopupManager.instance.Enqueue<SystemTwoButtonPopup> (arg, BasePopup.PopupType.NORMAL);
    }

    /// <summary>
    /// response integration.
    /// </summary> 
    /// <param name="errorType">err type.</param>
    /// <param name="data">data.</param>
    private void ResponseIntegrateGIDinSettingWindow (ServerErrorType errorType, Dictionary<string, object> data)
    {
        // Main handles the integration reply first. CheckIntegrated then re-reads each service's
        // link state so the buttons and _currentIntegratedType follow it.
        Main.instance.ResponseIntegrateGID (errorType, data);

        CheckIntegrated ();
    }

    /// <summary>
    /// response detach in setting window.
    /// </summary> 
    /// <param name="errorType">errortype.</param>
    /// <param name="data">data.</param>
    private void ResponseDetachinSettingWindow (ServerErrorType errorType, Dictionary<string, object> data)
    {
        // Main.ResponseDetach handles the reply first. The following CheckIntegrated switches back
        // to the connect button and None when no service still reports linked.
        Main.instance.ResponseDetach (errorType, data);

        CheckIntegrated ();
    }

    #endregion
        
    public class InitArguments
    {
        public bool cannotChoiceFacebook;
    }
}
