/*
 * Shows a guild member's profile and lets the user pick a guild role for them. Init stores the
 * InitArguments, and CreateUserInfo fills the labels and the guild symbol. The role label's own
 * text is the selection state, which the previous and next buttons replace through the player
 * data's role helpers. Confirm passes that text to the caller's handler without closing the popup.
 */
using UnityEngine;
using LocalizationSystem;
using Player.Guild;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    [Beebyte.Obfuscator.Skip]
    public class GuildPositionSettingPopup : GUI.BaseSystem.BasePopup
    {
        public UILabel titleLabel;
        public UILabel nicknameLabel;
        public UILabel levelLabel;
        public UILabel trophyLabel;
        public UILabel guildnameLabel;
        public UITexture guildSymbol;
        public UIImageButton confirmButton;
        public UILabel guildPositionLabel;

        private object _confirmPositionDelegateParam;

        private GuildUserInfo _userInfo;
        private InitArguments _initArgs;

        #region Property
        public event ConfirmPositionDelegate confirmPositionClickHandler;
        #endregion

        public struct InitArguments
        {
            public ConfirmPositionDelegate confirmPositionClickHandler;
            public GuildUserInfo userInfo;
            public object confirmButtonArg;
            public string currentRole;
        }

        public override void Init(object arg)
        {
            base.Init(arg);

            if (arg is InitArguments == false)
                return;

            _initArgs = (InitArguments)arg;
            _userInfo = _initArgs.userInfo;
            this.CreateUserInfo();
        }

        /// <summary>
        /// Reads _userInfo and _initArgs, so it depends on Init having stored them first.
        /// </summary>
        public void CreateUserInfo()
        {
            if (nicknameLabel != null)
            {
                nicknameLabel.text = _userInfo.nickName;
            }

            if (levelLabel != null)
            {
                levelLabel.text = _userInfo.level.ToString();
            }

            if (trophyLabel != null)
            {
                trophyLabel.text = _userInfo.trophy.ToString();
            }

            if (guildnameLabel != null)
            {
                // A positive guildUid counts as being in a guild; zero or less shows the no-guild
                // state instead.
                if (_userInfo.guildUid > 0)
                {
                    guildnameLabel.text = _userInfo.guildName;

                    Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _userInfo.guildIconName);
                }
                else
                {
                    Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
                }
            }

            // With an empty guildStatus the label keeps its previous text, which the role buttons
            // and confirm then start from.
            if(guildPositionLabel != null && string.IsNullOrEmpty(_userInfo.guildStatus) == false)
            {
                guildPositionLabel.text = _initArgs.currentRole;
            }
		
            if (confirmButton != null)
            {
                // Replaces any earlier subscribers with the handler from the arguments. Without a
                // confirmButton, no handler is set and confirm does nothing.
                this.confirmPositionClickHandler = _initArgs.confirmPositionClickHandler;
            }
        }

        public override void Close()
        {
            base.Close();

            // These labels are dereferenced without null checks, so they must be assigned.
            // guildPositionLabel is not cleared.
            titleLabel.text = null;
            nicknameLabel.text = null;
            guildnameLabel.text = null;
            levelLabel.text = null;
            trophyLabel.text = null;

        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickConfirmButton()
        {
            if (this.confirmPositionClickHandler != null)
            {
				// The role is read from the label at click time, so it reflects any presses of the
				// role buttons.
				_confirmPositionDelegateParam = guildPositionLabel.text;
                this.confirmPositionClickHandler(_confirmPositionDelegateParam);
            }
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickPrevPositionTypeButton()
        {
            // The role cycle is driven entirely by the label text: the current text goes in and
            // the returned role replaces it.
            guildPositionLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetPrevGuildRole(guildPositionLabel.text);
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickNextPositionTypeButton()
        {
            guildPositionLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetNextGuildRole(guildPositionLabel.text);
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
        /// 팝업 종료
        /// </summary>
        /// <param name="arg"></param>
        private void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        public delegate void ConfirmPositionDelegate(object arg);
    }
}
