/*
 * Announces the god league, plays the level-up sound when sound is enabled, and clears the
 * player's isGodLeagueViewAllowed flag as soon as it initialises. The OK button swaps this popup
 * for a one-button guide popup. The back button only dequeues, so no guide follows.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    /// <summary>
    /// 갓리그 획득시 갓리그 팝업
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class GodLeaaguePopup : BaseSystem.BasePopup
    {
        public override void Init(object arg)
        {
            base.Init(arg);

            if (Base.Settings.instance.sound)
                AudioController.Play("LevelUp");

            // Cleared in Init, so the flag is already off even if the popup is left with the back
            // button.
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.isGodLeagueViewAllowed = false;
        }

        public override void Close()
        {
            base.Close();
        }

        public override void BackButton()
        {
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickOkButton()
        {
            // This popup is dequeued first, then the guide is enqueued as a NORMAL popup.
            PopupManager.instance.Dequeue();

            OneButtonPopup.InitArguments infoMessage = new OneButtonPopup.InitArguments();
            infoMessage.titleText = LocalizationTable.instance.GetString(LocalizationType.GodLeaguePopup_GuideTitle);
            infoMessage.descText = LocalizationTable.instance.GetString(LocalizationType.GodLeaguePopup_GuideDesc);
            infoMessage.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
            // The guide's only button dequeues the guide itself, and disableClose is set on it.
            infoMessage.buttonClickHandler = delegate(object arg)
            {
                PopupManager.instance.Dequeue();
            };
            infoMessage.buttonArg = null;
            infoMessage.disableClose = true;

            PopupManager.instance.Enqueue<OneButtonPopup>(infoMessage, BaseSystem.BasePopup.PopupType.NORMAL);
        }
    }
}
