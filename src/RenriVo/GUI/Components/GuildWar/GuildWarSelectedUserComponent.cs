/*
 * Shows one guild member as a selectable row with level, name and guild position, plus a checkbox
 * and an info button. Init stores the member and fills the labels. Ticking the checkbox asks the
 * owner's handler whether the new state is allowed before it changes. The info button opens a user
 * popup whose visit callback travels back into this row with the member's uid.
 */
using System;
using UnityEngine;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

using RenriVo.GUI.Hud;
using Player.Hero;
using Player;
using RenriVo.AssistantSystem;
using RenriVo.Base;
using RenriVo.GUI.Popup;



namespace RenriVo.GUI.Components.GuildWar
{
    public class GuildWarSelectedUserComponent : MonoBehaviour
    {
        /// <summary>
        /// Receives the state the checkbox would move to and returns whether that change may
        /// happen.
        /// </summary>
        public delegate bool OnClickCheckboxHandler(bool isChecked);

        public UILabel rankLabel;
        public UILabel levelLabel;
        public UILabel nameLabel;
        public UILabel positionLabel;
        public UIImageButton imageButton;
        public GameObject checkingObjectImage;
        /// <summary>
        /// The owner assigns this; with no handler set, clicks never change the checkbox.
        /// </summary>
        public OnClickCheckboxHandler onClickCheckboxHandler;

        private Player.Guild.GuildUserInfo _guildUserInfo;

        /// <summary>
        /// The check state lives only in whether the check image is active, so there is no separate
        /// flag that could drift from what is shown.
        /// </summary>
        public bool isChecked
        {
            get { return checkingObjectImage.activeSelf; }
            set { checkingObjectImage.SetActive(value); }
        }

        public void Init(Player.Guild.GuildUserInfo info)
        {
            _guildUserInfo = info;
            // For the local player the level comes from live player data rather than the guild
            // snapshot, which may be older.
            if(info.uid == Main.instance.myPlayerDataManager.playerData.userId)
            {
                levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
            }
            else
            {
                levelLabel.text = info.level.ToString();
            }

            rankLabel.text = string.Empty;

            // Names of 8 or more characters are shown cut to 8 and get "..." added, e.g. a
            // 10-character name shows as 8 plus "...". The stored info keeps the full nickname.
            string displayName = _guildUserInfo.nickName;
            if (displayName.Length >= 8)            
            {
                displayName = displayName.Substring(0, 8)+ "...";                
            }
            nameLabel.text = displayName;            
            positionLabel.text = _guildUserInfo.guildStatus;            
        }

        //받은 callback에 따라 나의 isCheck 여부를 바꿔줌.
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickCheckBox()
        {
            // The handler is asked about the opposite of the current state, and the toggle happens
            // only when it returns true, so the owner can refuse a selection.
            if (onClickCheckboxHandler != null && onClickCheckboxHandler(!isChecked))
            {
                isChecked = !isChecked;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickVisitButtonInPopup(object arg)
        {
            // The argument is the uid set as visitButtonArg in OnClickInfoButton, unboxed as
            // Int64. The pending "CheckTime" invoke is cancelled before the visit coroutine
            // starts, and the popup is then dequeued.
            CancelInvoke("CheckTime");
            StartCoroutine(Main.instance.currentController.OnClickFriendVisit((System.Int64)arg));
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickInfoButton()
        {
            // The popup gets this row's visit handler and the member uid, so a visit pressed in
            // the popup comes back through OnClickVisitButtonInPopup.
            UserInfoPopup.InitArguments initArg = new UserInfoPopup.InitArguments();
            initArg.visitUserButtonClickHandler=new UserInfoPopup.VisitUserDelegate(OnClickVisitButtonInPopup);
            initArg.visitButtonArg=_guildUserInfo.uid;
            PopupManager.instance.Enqueue<UserInfoPopup>(initArg, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Returns the member passed to the last Init, or null before Init.
        /// </summary>
        public Player.Guild.GuildUserInfo GetGuildUserInfo()
        {
            return _guildUserInfo;
        }
    }
}
