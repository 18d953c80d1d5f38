/*
 * Settings window that, on Init, shows the flag for the current language, shows the gift code
 * button only when the server message's couponFlag is set, and shows GracGameObject only when
 * Base.Settings.isKoreaUser is true. Its buttons either open a page through
 * UnityPluginManager.ShowWebview or push another window. CloseWebView clears the inherited
 * isAnyButtonClicked flag so the buttons respond again.
 */
using UnityEngine;
using RenriVo.Controller;

namespace RenriVo.GUI.Windows
{
    public class FacebookSettingWindow : BaseSettingWindow
    {
        public GameObject GracGameObject;

        public GameObject giftCodeButtonGo;

        public UITexture nationFlagTexture; // language = nation = flag

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            {
                string currLanguageCode = LocalizationSystem.LocalizationTable.instance.languageCode.ToString();
                // The first table whose language code equals the current one supplies the flag; if
                // none matches, the texture is left as it was.
                foreach (var pair in Player.Language.GlobalLanguageTable.instance.globalLanguageInfoTables)
                {
                    var globalLanguageInfoTable = pair.Value;
                    if (globalLanguageInfoTable.languageCode == currLanguageCode)
                    {
                        nationFlagTexture.mainTexture = (Texture)globalLanguageInfoTable.languageTexture;
                        break;
                    }
                }
            }

            if (AssistantSystem.J.JWWW.instance.serverMessage.couponFlag == true)
            {
                giftCodeButtonGo.SetActive(true);
            }
            else
            {
                giftCodeButtonGo.SetActive(false);
            }

            // SetActive takes the flag directly, so the object is hidden for every other user.
            this.GracGameObject.SetActive(Base.Settings.isKoreaUser);
        }

        [Beebyte.Obfuscator.SkipRename]
        protected override void OnCafe()
        {
            string url = "https://social.example/game-official";
            UnityPluginManager.instance.ShowWebview(url);
        }

        public override void CloseWebView(string msg)
        {
            isAnyButtonClicked = false;
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickAgreementButton()
        {
            string url = "https://support.example/a/game/?s=term-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
            UnityPluginManager.instance.ShowWebview(url);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickQuestionButton()
        {
            string url = "https://support.example/a/game/";
            UnityPluginManager.instance.ShowWebview(url);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickGiftCodeButton()
        {
            BaseSystem.WindowManager.instance.PushWindow<GiftCodeInputWindow>();
        }

        #region delete button

        [Beebyte.Obfuscator.SkipRename]
        void OnClickLanguageButton()
        {
            // The flag on this window is set only in Init, so it changes only when Init runs
            // again.
            BaseSystem.WindowManager.instance.PushWindow<GlobalLanguageWindow>();
        }

        #endregion
    }
}
