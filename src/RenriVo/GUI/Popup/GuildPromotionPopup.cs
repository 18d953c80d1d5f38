/*
 * Shows the player's own guild together with the price and cooldown of a guild advert, and sends
 * the advert request. Init fills the labels from the guild data manager and the config table. The
 * ad button checks the player's gems against the advert price before calling NetworkManager, and
 * DidRequestGuildAd applies the result. Gems are deducted locally only when the server reports the
 * advert as registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Guild;
using LocalizationSystem;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    /// <summary>
    /// 길드 홍보 팝업
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class GuildPromotionPopup : BaseSystem.BasePopup
    {
        public UILabel requiredGemLabel;
        public UILabel guildPromotionDesc;
        public UILabel guildnameLabel;
        public UILabel trophyLabel;
        public UILabel guildStatusLabel;
        public UILabel guildTypeLabel;
        public UITexture guildIconTexture;
        private string _requiredGemText;

        public override void Init(object arg)
        {
            base.Init(arg);

            GuildData guildData = Controller.Main.instance.guildDataManager.myGuildData;

            guildPromotionDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_AdDesc), Base.ConfigDataTable.instance.guildAdCoolTime);
            requiredGemLabel.text = Base.ConfigDataTable.instance.guildAdPrice.ToString();
            guildnameLabel.text = guildData.guildName;

            // The type's text is lowercased before comparison, so any casing of "public" shows the
            // open label and every other value shows closed.
            if (guildData.guildType.ToString().ToLower().Equals("public"))
            {
                guildTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
            }
            else
            {
                guildTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
            }
            guildIconTexture.mainTexture = (Texture)guildData.guildSymbolTexture;
            // Capacity is fixed at 50 here; for example, 12 members show as "12/50".
            guildStatusLabel.text = string.Format("{0}/{1}", guildData.memberCount.ToString(), 50);
            trophyLabel.text = guildData.totalTrophy.ToString();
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
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildAdButton()
        {
            // Checked against the player's own gem balance. A shortfall shows a message and sends
            // no request.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem >= Base.ConfigDataTable.instance.guildAdPrice)
            {
                NetworkManager.instance.RequestGuildAd(DidRequestGuildAd);
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
            }
        }

        private void DidRequestGuildAd(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            // Only the dictionary is read. A null dictionary leaves the popup open and changes
            // nothing.
            if (dic != null)
            {
                bool isRegister = false;
                // A missing is_register key counts as not registered.
                if (dic.ContainsKey("is_register"))
                {
                    isRegister = dic.GetBool("is_register");
                }
                if (isRegister)
                {
                    // Gems are deducted on the client only after the server confirms registration.
                    Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(Base.ConfigDataTable.instance.guildAdPrice);

                    // Tracking is skipped when there is no current guild data.
                    if (Controller.Main.instance.guildDataManager.myGuildData != null)
                    {
                        FiveRocksManager.instance.TrackGuildAd(Controller.Main.instance.guildDataManager.myGuildData.memberCount, Base.ConfigDataTable.instance.guildAdPrice);
                    }

                    NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdComplete), Base.ConfigDataTable.instance.guildAdCoolTime), 5f);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdCoolTimeNotice), 5f);
                }

                // Dequeued after either message, so the popup closes whether or not the advert was
                // registered.
                PopupManager.instance.Dequeue();
            }
        }
    }
}
