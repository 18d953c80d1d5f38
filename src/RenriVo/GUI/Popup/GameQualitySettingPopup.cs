/*
 * Lets the player choose among three graphics quality modes. Init marks the mode currently held in
 * Settings. Each mode button opens a Yes/No system popup instead of changing anything directly.
 * Confirming writes the chosen mode to PlayerPrefs and reloads through the main controller, while
 * declining only dequeues the confirmation.
 */
using UnityEngine;
using System;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    [Beebyte.Obfuscator.Skip]
    public class GameQualitySettingPopup : GUI.BaseSystem.BasePopup
    {
        public GameObject qualityCheckMarkGo;
        public GameObject standardCheckMarkGo;
        public GameObject fastCheckMarkGo;

        public override void Init(object arg)
        {
            base.Init(arg);

            SetCheckMark(Base.Settings.instance.gameQualityType);
        }

        public override void Close()
        {
            base.Close();
        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        /// <summary>
        /// Exactly one of the three check marks is active for each listed mode. A value outside the
        /// three cases leaves the marks as they were.
        /// </summary>
        private void SetCheckMark(Base.GameQualityType gameQualityType)
        {
            switch (gameQualityType)
            {
                case Base.GameQualityType.QUALITY:
                    qualityCheckMarkGo.SetActive(true);
                    standardCheckMarkGo.SetActive(false);
                    fastCheckMarkGo.SetActive(false);
                    break;
                case Base.GameQualityType.STANDARD:
                    qualityCheckMarkGo.SetActive(false);
                    standardCheckMarkGo.SetActive(true);
                    fastCheckMarkGo.SetActive(false);
                    break;
                case Base.GameQualityType.FAST:
                    qualityCheckMarkGo.SetActive(false);
                    standardCheckMarkGo.SetActive(false);
                    fastCheckMarkGo.SetActive(true);
                    break;
            }
        }

        private void OnClickCloseButton()
        {
            GUI.BaseSystem.PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Each mode button only asks for confirmation; the setting changes in the Yes handler
        /// built by ShowConfirmPopup.
        /// </summary>
        private void OnClickFastButton()
        {
            this.ShowConfirmPopup(Base.GameQualityType.FAST);
        }

        private void OnClickStandardButton()
        {
            this.ShowConfirmPopup(Base.GameQualityType.STANDARD);
        }

        private void OnClickQualityButton()
        {
            this.ShowConfirmPopup(Base.GameQualityType.QUALITY);
        }

        private void ShowConfirmPopup(Base.GameQualityType gameQualityType)
        {
            SystemTwoButtonPopup.InitArguments message = new SystemTwoButtonPopup.InitArguments();
            message.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameQualitySettingPopup_Title);

            // Starts empty, so a mode outside the three cases formats the description with an
            // empty name.
            string gameQualityTypeText = string.Empty;
            switch (gameQualityType)
            {
                case Base.GameQualityType.QUALITY:
                    gameQualityTypeText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameQualitySettingPopup_QualityMode);
                    break;
                case Base.GameQualityType.STANDARD:
                    gameQualityTypeText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameQualitySettingPopup_StandardMode);
                    break;
                case Base.GameQualityType.FAST:
                    gameQualityTypeText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameQualitySettingPopup_FastMode);
                    break;
            }
            message.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameQualitySettingPopup_Desc), gameQualityTypeText);
            message.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_Yes);
            // The lambda captures gameQualityType, so the Yes button stores the mode that was
            // clicked even though it runs later.
            message.firstButtonClickHandler = delegate(object o) {

                // Stores the lowercased enum name under the "gamequality" key; for example, FAST
                // is written as "fast". The key is written before Reload runs.
                PlayerPrefs.SetString("gamequality", gameQualityType.ToString().ToLower());

                Controller.Main.instance.Reload();
             };
            message.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_No);
            message.secondButtonClickHandler = delegate(object o) {
                PopupManager.instance.Dequeue();
             };

            // Enqueued with PopupType.SYSTEM. The quality popup itself is not dequeued at this
            // point.
            PopupManager.instance.Enqueue<SystemTwoButtonPopup>(message, BaseSystem.BasePopup.PopupType.SYSTEM);
        }
    }
}
