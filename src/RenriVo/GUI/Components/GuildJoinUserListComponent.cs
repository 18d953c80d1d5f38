/*
 * Fills one row of the guild member list with rank, rank change, nickname, level, role, trophies
 * and troop counts. It sets up the info button for anyone other than the current player. The info
 * click opens a user profile popup, and that popup's visit button calls back into
 * OnClickVisitButton, which starts the visit and closes the popup.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using Beebyte.Obfuscator;
using Player.Guild;

namespace RenriVo.GUI.Components
{
    public class GuildJoinUserListComponent : MonoBehaviour
    {
        public GameObject userBackgroundGo;
        public GameObject myBackgroundGo;
        public GameObject infoButton;

        public UILabel rankLabel;
        public UILabel changedRankLabel;
        public UILabel nicknameLabel;
        public UILabel levelLabel;
        public UILabel trophyLabel;
        public UILabel troopTakeCountLabel;
        public UILabel troopDonationCountLabel;
        public UILabel guildStatusLabel;
        public GameObject banImageGo;
        
        private GuildUserInfo _guildUserInfo;

        public void Init(GuildUserInfo info)
        {
            _guildUserInfo = info;
            levelLabel.text = info.level.ToString();
            
            rankLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), _guildUserInfo.rank);
            changedRankLabel.text = _guildUserInfo.changedRank.ToString();

            // Nicknames longer than 8 characters are cut to 8 characters plus three dots and
            // written back into the info object. Later reads, such as the access limit message,
            // therefore see the shortened form. For example, a 10 character name becomes 8
            // characters plus three dots.
            if(_guildUserInfo.nickName.Length > 8)
            {
                _guildUserInfo.nickName = _guildUserInfo.nickName.Substring(0, 8) + "...";
            }

            nicknameLabel.text = _guildUserInfo.nickName;
            guildStatusLabel.text = _guildUserInfo.guildStatus;
            trophyLabel.text = _guildUserInfo.trophy.ToString();
            troopTakeCountLabel.text = _guildUserInfo.troopTakeCount.ToString();
            troopDonationCountLabel.text = _guildUserInfo.troopDonationCount.ToString();

            // The current player's own row swaps to its own background and has no info button.
            if (Main.instance.myPlayerDataManager.playerData.userId == _guildUserInfo.uid)
            {
                infoButton.SetActive(false);

                myBackgroundGo.SetActive(true);
                userBackgroundGo.SetActive(false);
            }
            else
            {
                // Info button X is the nickname start plus the button width (its scale times its
                // first child's scale) plus the rendered nickname width.
                float width = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
                float x = nicknameLabel.transform.localPosition.x + width + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;

                infoButton.transform.localPosition = new Vector3(x, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);

                infoButton.SetActive(true);
                myBackgroundGo.SetActive(false);
                userBackgroundGo.SetActive(true);

                // The ban mark shows while the server's current timestamp is earlier than the
                // member's blockTime.
                if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _guildUserInfo.blockTime)
                {
                    banImageGo.SetActive(true);
                }
                else
                {
                    banImageGo.SetActive(false);
                }

                // When the current player is the guild master, the cached social info for this
                // member is dropped.
                if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
                {
                    Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(info.uid);
                }
            }
        }
        
        [SkipRename]
        void OnClickInfoButton()
        {
            // A blocked member triggers a five-second system message, but the profile popup still
            // opens after it.
            if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _guildUserInfo.blockTime)
            {
                string systemMessage = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AccessLimit), _guildUserInfo.nickName);
                NguiController.instance.SystemMessage(systemMessage, 5f);
            }

            GUI.Popup.UserInfoPopup.InitArguments args = new GUI.Popup.UserInfoPopup.InitArguments();
            args.visitButtonArg = _guildUserInfo.uid;
            args.visitUserButtonClickHandler = OnClickVisitButton;
            GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.UserInfoPopup>(args, GUI.BaseSystem.BasePopup.PopupType.NORMAL);
        }
        
        [SkipRename]
        void OnClickVisitButton(object arg)
        {
            // The visit starts only when member info and an active controller both exist. The
            // popup closes in either case.
            if(_guildUserInfo != null && Main.instance.currentController != null)
            {
                StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_guildUserInfo.uid));
            }

            PopupManager.instance.Dequeue();
        }
    }
}
