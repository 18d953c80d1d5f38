/*
 * Presents a login window that offers Line, Facebook and guest entry, and reports the outcome
 * through a callback supplied in the init arguments. Init pushes the window to a fixed depth, adds
 * a scaled back collider once, applies the argument flags and can start a coroutine that checks
 * network reachability at a set interval. Line and Facebook logins first ask for terms-of-service
 * agreement, then show a progress dialog and connect through GameServiceManager. On success the
 * window is popped and the callback receives the service type; on failure the progress dialog is
 * hidden and a failure popup may follow. The guest path runs through two warning popups before the
 * callback fires with type None.
 */
using Beebyte.Obfuscator;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager.GameService;
using LocalizationSystem;
using System;
using System.Collections;
using UnityEngine;
namespace RenriVo.GUI.Windows
{
    public class LineLoginWindow : BaseWindow
    {
        public GameObject _backColliderPrefab;
        public UIGrid _uiGrid;
        public UIButton _lineButton;
        public UIButton _facebookButton;
        public UIButton _guestButton;
        public GameObject _closeButton;

        /// <summary>
        /// Receives the service that was used and whether login succeeded; the guest path passes
        /// None.
        /// </summary>
        public delegate void LoginCallbackFunction(GameServiceManager.GameServiceType type, bool success);

        public class InitArguments
        {
            public bool showGuestButton;
            public bool showNicknameDisplayPopupAfterLogin;
            public bool showCloseButton;
            public bool enableNetworkCheck;
            public bool hideFacebookButton;
            public LineLoginWindow.LoginCallbackFunction loginCallback;
        }

        private LineLoginWindow.LoginCallbackFunction _loginCallback;
        private bool _showNicknameDisplayPopupAfterLogin;
        private GameObject _cachedBackCollider;
        /// <summary>
        /// Gates every request of the network loop. It is turned off while the network error popup
        /// is open and back on when that popup is confirmed, so one failure queues one popup rather
        /// than one per interval.
        /// </summary>
        private bool _enableNetworkCheck = true;
        /// <summary>
        /// Seconds the network loop waits after each pass, whether or not a request ran in that
        /// pass.
        /// </summary>
        private float _networkCheckInterval = 1f;
        private bool _hideFacebookButton;
        /// <summary>
        /// Set once Update has placed the Line button, so that placement happens once after each
        /// Init.
        /// </summary>
        private bool _facebookButtonPositionSet;
        /// <summary>
        /// Local position from before Init forced z to -1900; Close puts the window back there.
        /// </summary>
        private UnityEngine.Vector3 _originalLocalPosition = UnityEngine.Vector3.zero;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            // User closing stays off unless the arguments ask for the close button, which also
            // turns it back on.
            this.enableCloseByUser = false;

            _originalLocalPosition = gameObject.transform.localPosition;
            Vector3 newPosition = new Vector3(
                _originalLocalPosition.x,
                _originalLocalPosition.y,
                -1900);
            gameObject.transform.localPosition = newPosition;

            // The collider is built only on the first Init and reused afterwards, because it stays
            // a child of this window. It is scaled to 1500 by 1000 and placed one unit further
            // along z than the window's origin.
            if (_cachedBackCollider == null)
            {
                _cachedBackCollider = (GameObject)UnityEngine.Object.Instantiate(_backColliderPrefab);
                _cachedBackCollider.SetActive(true);

                _cachedBackCollider.transform.parent = this.transform;
                _cachedBackCollider.transform.localScale = new Vector3(1500, 1000, 1);
                _cachedBackCollider.transform.localPosition = new Vector3(0, 0, 1);
            }

            // A non-null argument must be InitArguments, or the cast throws. With null, only the
            // callback is cleared; the other flags keep their values from the previous Init or
            // their field defaults.
            if (windowInitArg != null)
            {
                InitArguments arg = (InitArguments)windowInitArg;
                _loginCallback = arg.loginCallback;
                _showNicknameDisplayPopupAfterLogin = arg.showNicknameDisplayPopupAfterLogin;
                _guestButton.gameObject.SetActive(arg.showGuestButton);
                _closeButton.SetActive(arg.showCloseButton);
                enableCloseByUser = arg.showCloseButton;
                _enableNetworkCheck = arg.enableNetworkCheck;
                this._hideFacebookButton = arg.hideFacebookButton;
            }
            else
            {
                _loginCallback = null;
            }

            // When Facebook is hidden, grid repositioning is left off so that Update can place the
            // Line button itself.
            _facebookButton.gameObject.SetActive(_hideFacebookButton ? false : true);
            _guestButton.gameObject.SetActive(false);
            _uiGrid.repositionNow = _hideFacebookButton ? false : true;
            _facebookButtonPositionSet = false;

            if (_enableNetworkCheck)
            {
                StartCoroutine(coCheckNetworkConnection());
            }
        }

        protected override void Update()
        {
            base.Update();
            // On the first Update after Init with Facebook hidden, this sets the Line button's y
            // to minus one cell height, for example -100 for a cellHeight of 100. Repositioning
            // stays off so the grid does not move the button again.
            if (_hideFacebookButton && !_facebookButtonPositionSet)
            {
                this._lineButton.transform.localPosition = new Vector3(this._lineButton.transform.localPosition.x,
                    -this._uiGrid.cellHeight,
                    this._lineButton.transform.localPosition.z);
                _facebookButtonPositionSet = true;
                _uiGrid.repositionNow = false;
            }

        }
        public override void Close()
        {
            base.Close();
            // Undoes the z shift made in Init.
            gameObject.transform.localPosition = _originalLocalPosition;
            _originalLocalPosition = Vector3.zero;
        }

        #region USER INTERFACE
        [SkipRename]
        private void OnClickCloseButton()
        {
            RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow(null);
        }

        [SkipRename]
        private void OnClickLineButton()
        {
            // Login starts only after agreement; refusing does nothing and leaves the window open.
            RenriVo.Controller.Main.instance.StartShowTermOfService(delegate (bool agree)
            {
                if (agree)
                {
                    this.DidAgreeTermOfServiceForLine();
                }
            }
            );
        }

        private void DidAgreeTermOfServiceForLine()
        {
            NguiController.instance.ShowProgressDialog();
            // The flag keeps the progress dialog up through the connect. Only the failure branch
            // clears the flag and hides the dialog; on success neither is done here.
            NguiController.instance.skipHideProgressDialog = true;
            GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.Line, delegate (bool success, GameServiceManager.GameServiceType type)
            {
                if (success)
                {
                    WindowManager.instance.PopWindow(null);
                    // With the nickname popup on, the callback waits until that popup's button is
                    // pressed, and the popup is then dequeued.
                    if (_showNicknameDisplayPopupAfterLogin)
                    {
                        OneButtonPopup.InitArguments initArguments;
                        initArguments = new OneButtonPopup.InitArguments();
                        initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.LineNickNamePopUp_Title);
                        initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.LineNickNamePopUp_Desc);
                        initArguments.resourceType = BasePopup.ResourceType.NONE;
                        initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                        initArguments.buttonClickHandler = delegate (object arg)
                        {
                            if (_loginCallback != null)
                            {
                                _loginCallback.Invoke(type, success);
                            }
                            PopupManager.instance.Dequeue();
                        };
                        PopupManager.instance.Enqueue<OneButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                    }
                    else if (_loginCallback != null)
                    {
                        _loginCallback.Invoke(type, success);
                    }
                }
                else
                {
                    NguiController.instance.skipHideProgressDialog = false;
                    NguiController.instance.HideProgressDialog(false);
                    // A failure popup appears only when the manager left an error message;
                    // otherwise the failure only hides the progress dialog.
                    if (!string.IsNullOrEmpty(GameServiceManager.instance.lastErrorMessage))
                    {
                        string desc = LocalizationTable.instance.GetString(LocalizationType.Login_InputError);
                        RenriVo.Controller.Main.instance.StartCoroutine(RenriVo.Controller.Main.instance.ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType.Line, desc, null));
                    }
                }
            });
        }

        [SkipRename]
        private void OnClickGuestButton()
        {
            // This is the first guest warning. Its first button leads to a second warning, and its
            // second button dequeues the popup and starts the Line login flow instead.
            SystemTwoButtonPopup.InitArguments initArguments;
            initArguments = new SystemTwoButtonPopup.InitArguments();
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_Title);
            initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_LineLoginSuggestion);
            initArguments.resourceType = BasePopup.ResourceType.NONE;
            initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_GuestLoginButton);
            initArguments.firstButtonClickHandler = new SystemTwoButtonPopup.FirstButtonClickDelegate(ShowSecondGuestWarningPopup);
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_LineLoginButton);
            initArguments.secondButtonClickHandler = delegate (object arg)
            {
                // 두번째 버튼은 라인으로 게임시작
                PopupManager.instance.Dequeue();
                OnClickLineButton();
            };
            RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
        }

        /// <summary>
        /// This is the second guest warning. Confirm dequeues it, asks for terms agreement and, on
        /// agreement, pops this window and reports a successful login with type None. Cancel
        /// dequeues it and reports None with false, leaving the window open.
        /// </summary>
        private void ShowSecondGuestWarningPopup(object argument)
        {
            RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
            SystemTwoButtonPopup.InitArguments initArguments;
            initArguments = new SystemTwoButtonPopup.InitArguments();
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_Title);
            initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuestWarningPopup_AgainSuggestion);
            initArguments.resourceType = BasePopup.ResourceType.NONE;
            initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            initArguments.firstButtonClickHandler = delegate (object arg)
            {
                // 확인은 계정설정없는 게스트로 과거처럼 게임시작
                RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
                RenriVo.Controller.Main.instance.StartShowTermOfService(delegate (bool agree)
                {
                    if (agree)
                    {
                        RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow(null);
                        _loginCallback.Invoke(GameServiceManager.GameServiceType.None, true);
                    }
                });
            };
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initArguments.secondButtonClickHandler = delegate (object arg)
            {
                RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
                if (_loginCallback != null)
                {
                    _loginCallback.Invoke(GameServiceManager.GameServiceType.None, false);
                }
            };
            RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
        }

        [SkipRename]
        private void OnClickFacebookButton()
        {
            RenriVo.Controller.Main.instance.StartShowTermOfService(delegate (bool agree)
            {
                if (agree)
                {
                    this.DidAgreeTermOfServiceForFacebook();
                }
            }
            );
        }

        private void DidAgreeTermOfServiceForFacebook()
        {
            NguiController.instance.ShowProgressDialog();
            NguiController.instance.skipHideProgressDialog = true;
            // Unlike Line, success here never shows the nickname popup. Failure always shows a
            // popup whose text puts a fixed code before the manager's last error message.
            GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, true, delegate (bool success, GameServiceManager.GameServiceType type)
            {
                if (success)
                {
                    WindowManager.instance.PopWindow(null);
                    if (_loginCallback != null)
                        _loginCallback.Invoke(type, success);
                }
                else
                {
                    NguiController.instance.skipHideProgressDialog = false;
                    NguiController.instance.HideProgressDialog(false);
                    RenriVo.Controller.Main.instance.StartCoroutine(RenriVo.Controller.Main.instance.ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType.Facebook, "0x021 : " + GameServiceManager.instance.lastErrorMessage, null));
                }
            });
        }
        #endregion USER INTERFACE

        #region NETWORK_CHECK
        [SkipRename]
        private IEnumerator coCheckNetworkConnection()
        {
            // The loop has no exit of its own. Each pass sends one request when checking is
            // enabled, waits for the request to finish, then waits the interval.
            while (true)
            {
                if (_enableNetworkCheck)
                {
                    using (var www = new WWW("https://www.google.com"))
                    {
                        yield return www;
                        // Any request error turns checking off and queues one network error popup.
                        // Confirming that popup turns checking back on, so the next pass tries
                        // again.
                        if (www.error != null)
                        {
                            _enableNetworkCheck = false;
                            RenriVo.GUI.Popup.SystemOneButtonPopup.InitArguments initArguments = new RenriVo.GUI.Popup.SystemOneButtonPopup.InitArguments();
                            initArguments.resourceType = BasePopup.ResourceType.NONE;
                            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.NetworkError_Title);
                            initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.NetworkLogin_LinkError);
                            initArguments.resourceType = BasePopup.ResourceType.NONE;
                            initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                            initArguments.buttonClickHandler = delegate (object args)
                            {
                                PopupManager.instance.Dequeue();
                                _enableNetworkCheck = true;
                            };
                            PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
                        }
                    }
                }
                yield return new WaitForSeconds(_networkCheckInterval);
            }
        }
        #endregion //NEWWORK_CHECK
    }

}
