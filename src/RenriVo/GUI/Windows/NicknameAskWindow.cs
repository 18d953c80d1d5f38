/*
 * Asks the player for a nickname, either prefilled with one fetched from the server or left blank
 * for typing, depending on the tutorial controller's useDefaultNickname flag. Init takes a
 * SubmitButtonClickedDelegate as its argument, shows the input popup, and hides the confirm and
 * error popups. The submit and skip buttons both call that delegate with a dictionary holding
 * "nickname" and "useDefaultNickname". The public OpenNicknameConfirmPopup and
 * OpenNicknameErrorPopup switch which of the three popups is visible, and the error button returns
 * to the input popup.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class NicknameAskWindow : BaseWindow
    {
        public UIInput nicknameInput;
        public GameObject nicknameInputPopup;
        public GameObject nicknameConfirmPopup;
        public GameObject nicknameErrorPopup;
        public GameObject defaultNicknameGo;
        public GameObject nodefaultNicknameGo;
        public UILabel nicknameErrorDescLabel;
        public GameObject imageForBeforeNameRegistration;
        public GameObject imageForNameRegistrationSuccess;

        /// <summary>
        /// Filled from the server's response. It stays null if the request fails, if the key is
        /// absent, or if no default was requested.
        /// </summary>
        private string _defulatNickname;

        /// <summary>
        /// The cast throws if the argument is some other non-null type. A null argument returns
        /// after the nickname setup, with the popups left as they were.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            defaultNicknameGo.SetActive(Main.instance.tutorialController.useDefaultNickname);
            nodefaultNicknameGo.SetActive(!Main.instance.tutorialController.useDefaultNickname);

            if (Main.instance.tutorialController.useDefaultNickname)
            {

                // The request is asynchronous. The window is moved and the input is filled only
                // when ResponseDefaultNickname succeeds.
                NetworkManager.instance.RequestDefualtNickname(ResponseDefaultNickname);
            }
            else//커스텀 이미지를 활성화한 상태이기 때문에 ngui상의 튜토리얼 이미지들을 전부 화면 밖으로 옮긴다.
            {
                transform.localPosition = new Vector3(0,0, -1000f);
                nicknameInput.label.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NicknameAskWindow_InputMsg);

                nicknameInput.text = string.Empty;

            }

            // Assigning the event here replaces any earlier subscriber.
            buttonClickedHandler = (SubmitButtonClickedDelegate)windowInitArg;

            if (buttonClickedHandler == null)
                return;

            if (nicknameInputPopup != null && nicknameInputPopup.activeSelf == false)
            {
                nicknameInputPopup.SetActive(true);
            }

            CloseNicknameConfirmPopup();
            CloseNicknameErrorPopup();

            SetImageForBeforeNicknameRegistration(true);
            SetImageForNicknameRegistrationSuccess(false);
        }

        public override void Close()
        {
            base.Close();

            nicknameInput.text = null;
        }

        public delegate void SubmitButtonClickedDelegate(object arg);
        public delegate void ConfirmButtonClickedDelegate(object arg);

        public event SubmitButtonClickedDelegate buttonClickedHandler;
        public event ConfirmButtonClickedDelegate confirmButtonHandler;

        /// <summary>
        /// On an error, this shows the server message and returns, so the window is not moved. On
        /// success without a "nickname" key, it still moves the window and fills the input with the
        /// previous value of _defulatNickname.
        /// </summary>
        private void ResponseDefaultNickname(ServerErrorType errorType, object result)
        {
            if (errorType != ServerErrorType.Success)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            var resultDict = result as Dictionary<string, object>;

            if (resultDict != null && resultDict.ContainsKey("nickname"))
            {
                _defulatNickname = resultDict.GetString("nickname");
            }


            transform.localPosition = new Vector3(0, 0, -1000f);
            nicknameInput.label.text = _defulatNickname;

            nicknameInput.text = _defulatNickname;

        }

        /// <summary>
        /// The callback is stored only when the confirm popup was inactive. If the popup is already
        /// open, the earlier callback is kept.
        /// </summary>
        public void OpenNicknameConfirmPopup(ConfirmButtonClickedDelegate callback)
        {
            SetImageForBeforeNicknameRegistration(false);
            SetImageForNicknameRegistrationSuccess(true);

            CloseNicknameInputPopup();
            CloseNicknameErrorPopup();

            if (nicknameConfirmPopup != null && nicknameConfirmPopup.activeSelf == false)
            {
                nicknameConfirmPopup.SetActive(true);
                confirmButtonHandler = callback;
            }

            // Refreshes the panel so the toggled popups redraw.
            GetComponent<UIPanel>().Refresh();
        }

        /// <summary>
        /// A non-empty banwords string takes priority over the error type for the message.
        /// </summary>
        public void OpenNicknameErrorPopup(ServerErrorType type, string banwords = null)
        {
            if (banwords != null && banwords.Length > 0)
            {
                SetErrorDescriptionWithBanWord(banwords);
            }
            else
            {
                SetErrorDescriptionLabel(type);
            }

            CloseNicknameInputPopup();
            CloseNicknameConfirmPopup();

            if (nicknameErrorPopup != null && nicknameErrorPopup.activeSelf == false)
            {
                nicknameErrorPopup.SetActive(true);
            }

            GetComponent<UIPanel>().Refresh();
        }

        private void SetErrorDescriptionLabel(ServerErrorType type)
        {
            nicknameErrorDescLabel.text = NetworkManager.instance.GetErrorMessage(type);
        }

        private void SetErrorDescriptionWithBanWord(string banWord)
        {
            nicknameErrorDescLabel.text
                = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NicknameAskWindow_BanWordError), banWord);
        }

        private void CloseNicknameInputPopup()
        {
            if (nicknameInputPopup != null)
            {
                nicknameInputPopup.SetActive(false);
            }
        }

        private void CloseNicknameErrorPopup()
        {
            if (nicknameErrorPopup != null)
            {
                nicknameErrorPopup.SetActive(false);
            }
        }

        private void CloseNicknameConfirmPopup()
        {
            if (nicknameConfirmPopup != null)
            {
                nicknameConfirmPopup.SetActive(false);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickSubmitButton()
        {
            if (buttonClickedHandler != null)
            {
                // Removes whatever RenriVoUtility.regEx matches before submitting. The result may
                // be empty.
                var nickname = RenriVoUtility.regEx.Replace(nicknameInput.text, string.Empty);

                var arg = new Dictionary<string,object>();
                arg.Add("nickname", nickname);
                arg.Add("useDefaultNickname", Main.instance.tutorialController.useDefaultNickname);

                buttonClickedHandler(arg);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickSkipButton()
        {
            // Sends the fetched default nickname and ignores the typed text. The value is null
            // when no default was fetched.
            if (buttonClickedHandler != null)
            {
                var arg = new Dictionary<string, object>();
                arg.Add("nickname", _defulatNickname);
                arg.Add("useDefaultNickname", Main.instance.tutorialController.useDefaultNickname);

                buttonClickedHandler(arg);
            }
        }

        /// <summary>
        /// The confirm callback is always called with null.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickNicknameConfirmButton()
        {
            if (confirmButtonHandler != null)
            {
                confirmButtonHandler(null);
            }
        }

        /// <summary>
        /// Hides the error and confirm popups and shows the input popup again so the player can
        /// retry.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickNicknameErrorButton()
        {
            CloseNicknameErrorPopup();
            CloseNicknameConfirmPopup();

            if (nicknameInputPopup != null && nicknameInputPopup.activeSelf == false)
            {
                nicknameInputPopup.SetActive(true);
            }

            GetComponent<UIPanel>().Refresh();
        }

        private void SetImageForBeforeNicknameRegistration(bool isActive)
        {
            if (imageForBeforeNameRegistration != null)
            {
                imageForBeforeNameRegistration.SetActive(isActive);
            }
        }

        private void SetImageForNicknameRegistrationSuccess(bool isActive)
        {
            if (imageForNameRegistrationSuccess != null)
            {
                imageForNameRegistrationSuccess.SetActive(isActive);
            }
        }
    }
}
