/*
 * Runs a gift code dialog with three panels (input, confirmation and error), where each Open
 * method hides the other two, shows its own and then refreshes the UIPanel. On submit, a code of
 * at least 12 characters is lowercased and sent to the NetworkManager. Its reply callback shows
 * either the server's error text or the confirmation. Showing the confirmation also requests fresh
 * inbox data, and the build HUD's inbox count is updated when that arrives. The confirm and error
 * buttons both lead back to a cleared input panel.
 */
using System;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{
    public class GiftCodeInputWindow : BaseWindow
    {
        //=============================================================================
        // UIObject
        //=============================================================================
        public UIInput giftcodeInput;
        public UnityEngine.GameObject giftcodeInputPopup;
        public UnityEngine.GameObject giftcodeConfirmPopup;
        public UnityEngine.GameObject giftcodeErrorPopup;
        public UILabel giftcodeErrorDesc;
        public UILabel giftcodeConfirmDesc;

        //=============================================================================
        // event
        //=============================================================================
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            // Init always starts in the input state, so the window never reopens on a confirmation
            // or error panel left from before.
            OpenGiftCodeInputPopup();
        }

        //=============================================================================
        public override void Close()
        {
            base.Close();
            giftcodeInput.text = null;
        }

        public void OpenGiftCodeInputPopup()
        {
            // The placeholder is re-read from the localization table each time, and the field is
            // emptied so the placeholder shows.
            giftcodeInput.defaultText = LocalizationTable.instance.GetString(LocalizationType.GiftCodeInputwindow_DefaultInputText);
            giftcodeInput.text = string.Empty;

            // The popup references are null-checked because each may be unassigned, and SetActive
            // is only called when the popup is inactive.
            if (null != giftcodeInputPopup && false == giftcodeInputPopup.activeSelf)
            {
                giftcodeInputPopup.SetActive(true);
            }

            CloseGiftCodeConfirmPopup();
            CloseGiftCodeErrorPopup();
            // The panel is refreshed after the active popups change so it redraws with the new
            // set.
            GetComponent<UIPanel>( ).Refresh( );
        }

        public void OpenGiftCodeConfirmPopup()
        {
            CloseGiftCodeInputPopup();
            CloseGiftCodeErrorPopup();

            if (null != giftcodeConfirmPopup && false == giftcodeConfirmPopup.activeSelf)
            {
                // The message is written only when the popup goes from inactive to active, so an
                // already open confirmation keeps its text.
                giftcodeConfirmDesc.text = LocalizationTable.instance.GetString(LocalizationType.GiftCodeInputwindow_ConfirmMessage);
                giftcodeConfirmPopup.SetActive(true);
            }

            // Inbox data is requested again on each successful redemption, and
            // OnRefreshServerInboxData runs once the reply arrives.
            Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);
            GetComponent<UIPanel>( ).Refresh( );
        }

        public void OpenGiftCodeErrorPopup(string errorText)
        {
            CloseGiftCodeInputPopup();
            CloseGiftCodeConfirmPopup();

            if (null != giftcodeErrorPopup && false == giftcodeErrorPopup.activeSelf)
            {
                // Only an inactive error popup takes the new text, so a second error while it is
                // showing keeps the first message.
                giftcodeErrorDesc.text = errorText;
                giftcodeErrorPopup.SetActive(true);
            }
            GetComponent<UIPanel>( ).Refresh( );
        }

        //=============================================================================
        void OnRefreshServerInboxData()
        {
            NguiController.instance.buildHud.GetComponent<BuildHud>( ).CheckInboxCount( );
        }

        void CloseGiftCodeInputPopup()
        {
            if(null != giftcodeInputPopup)
                giftcodeInputPopup.SetActive(false);
        }

        void CloseGiftCodeErrorPopup()
        {
            if(null != giftcodeErrorPopup)
                giftcodeErrorPopup.SetActive(false);
        }

        void CloseGiftCodeConfirmPopup()
        {
            if(null != giftcodeConfirmPopup)
                giftcodeConfirmPopup.SetActive(false);
        }

        //=============================================================================
        // event
        //=============================================================================
        [SkipRename]
        void OnClickSubmitButton()
        {
            string giftcode = giftcodeInput.text;

            // An 11-character code is rejected here without any request, while 12 or more
            // characters go on to the server and no upper limit is checked.
            if (string.IsNullOrEmpty(giftcode) 
                || 12 > giftcode.Length)
            {
                OpenGiftCodeErrorPopup(LocalizationTable.instance.GetString(LocalizationType.GiftCodeInputwindow_LengthError));
                return;
            }

            // Lowercasing makes "AbC…" and "abc…" send the same request, and the result comes back
            // through DidOnClickSubmitButton.
            NetworkManager.instance.RequestGiftCodeUse(giftcode.ToLower(),DidOnClickSubmitButton);
        }

        void DidOnClickSubmitButton(ServerErrorType errorType, object param)
        {
            // Any value other than None counts as a failure, and the NetworkManager supplies the
            // message for that error type while param goes unused.
            if (errorType != ServerErrorType.None)
            {
                OpenGiftCodeErrorPopup(NetworkManager.instance.GetErrorMessage(errorType));
                return;
            }

            OpenGiftCodeConfirmPopup();
        }
        //=============================================================================
        [SkipRename]
        void OnClickGiftCodeConfirmButton()
        {
            // Going through OpenGiftCodeInputPopup also empties the field, so a redeemed code has
            // to be typed again.
            OpenGiftCodeInputPopup();
        }

        //=============================================================================
        [SkipRename]
        void OnClickGiftCodeErrorButton()
        {
            // After an error the user returns to an empty input field rather than the rejected
            // code.
            OpenGiftCodeInputPopup();
        }

        //=============================================================================
        [SkipRename]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }
    }
}
