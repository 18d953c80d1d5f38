/*
 * Fills one replay chat entry from a ReplayMsgInfo and its BattleLog, and turns its buttons into
 * replay, profile and visit actions. Awake records the resting Y of the frame and of the replay
 * panel, and Init must run after it because every layout shift is measured from those values. Init
 * writes the sender and the battle results into the labels, then places the info button and the
 * status label depending on whether the sender is the current player. The replay click waits for a
 * loading HUD, then hands the stored BattleLog to the controller that matches the current game
 * mode.
 */
using UnityEngine;
using System;
using System.Collections;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Popup;
using RenriVo.Controller;
using RenriVo.Base;
using LocalizationSystem;
using static Player.Basic.BasicData;
using Player.BattleLog;

namespace RenriVo.GUI.Components.Guild
{
    public class ReplayComponent : MonoBehaviour
    {
        public GameObject infoButton;
        public GameObject replayInfoGo;
        public UISprite userBackgroundImage;
        public UILabel targetGuideLabel;
        public UILabel targetUserNameLabel;
        public UITexture targetGuildIcon;
        public UILabel targetGuildNameLabel;
        public UILabel destroyedRateLabel;
        public UILabel changedTrophyLabel;
        public GameObject[] starsGo;
        public GameObject replayButton;

        public UILabel nicknameLabel;
        public UILabel messageLabel;
        public UILabel posttimeLabel;
        public UILabel levelLabel;
        public UILabel guildStatusLabel;

        private ReplayMsgInfo _chatInfo;
        private BattleLog _battleLog = null;

        /// <summary>
        /// Resting Y of the background frame, read once in Awake so that each Init offsets from the
        /// same base and not from an earlier shift.
        /// </summary>
        private float defaultFrameY;
        private float defaultReplayY;
		
        void Awake()
        {
            defaultFrameY = userBackgroundImage.transform.localPosition.y;
            defaultReplayY = replayInfoGo.transform.localPosition.y;
        }

        public void Init(ReplayMsgInfo info)
        {
            _chatInfo = info;
            _battleLog = _chatInfo.log;

            nicknameLabel.text = _chatInfo.userInfo.nickName;
            levelLabel.text = _chatInfo.userInfo.level.ToString();
            guildStatusLabel.text = "(" + _chatInfo.userInfo.guildStatus + ")";
            // The message text is used as sent, so braces in chat text are shown literally.
            messageLabel.text = RenriVoUtility.regEx.Replace(_chatInfo.msg, string.Empty);

            // Elapsed time since the message was created, in short form. When it comes back empty,
            // the post time label keeps whatever text it already had.
            string passedTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(_chatInfo.createdTime), false);

            if (!string.IsNullOrEmpty(passedTimeStr))
            {
                posttimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_BattleTime), passedTimeStr);
            }

            // Own messages are recognised here by comparing nicknames, while the info button logic
            // further down compares user ids.
            if (info.userInfo.nickName == Main.instance.myPlayerDataManager.playerData.basicData.nickname)
            {
                nicknameLabel.color = new Color(254 / 255f, 191 / 255f, 0);
            }
            else
            {
                nicknameLabel.color = new Color(151 / 255f, 204 / 255f, 237 / 255f);
            }

            // Rendered message height is local scale times relative size. With the 30 unit
            // single-line height, a message 75 units tall gives extraY 45, so the frame and the
            // replay panel both sit 45 units below their resting Y. A message of one line leaves
            // extraY at 0, and the frame is not moved.
            float lineHeight = messageLabel.transform.localScale.y * messageLabel.relativeSize.y;
            float defaultLineHeight = 30f;
            float extraY = 0f;

            if (lineHeight > defaultLineHeight)
            {
                extraY = lineHeight - defaultLineHeight;
                userBackgroundImage.transform.localPosition = new Vector3(userBackgroundImage.transform.localPosition.x, defaultFrameY - extraY, userBackgroundImage.transform.localPosition.z);
            }

            float destinationY = defaultReplayY - extraY;
            replayInfoGo.transform.localPosition = new Vector3(replayInfoGo.transform.localPosition.x, destinationY, replayInfoGo.transform.localPosition.z);

            if (_battleLog.isDefenseLog)
            {
                targetGuideLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_DefenceTarget);
            }
            else
            {
                targetGuideLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_AttackTarget);
            }

            // Hands the sender's name, level, ids and guild details to the battle log, so that a
            // replay started from this entry carries them.
            _battleLog.InitReplayUser(_chatInfo.userInfo.nickName, _chatInfo.userInfo.level, _chatInfo.userInfo.uid, _chatInfo.userInfo.guildUid, _chatInfo.userInfo.guildName, _chatInfo.userInfo.guildIconName);

            destroyedRateLabel.text = string.Format("{0}%", _battleLog.destroyedRate);

            targetUserNameLabel.text = _battleLog.enemyNickname;

            // Gains get a leading plus sign. Zero and losses print as they are, for example 0 or
            // -5.
            if (_battleLog.acquiredTrophy > 0)
            {
                changedTrophyLabel.text = "+" + _battleLog.acquiredTrophy.ToString();
            }
            else
            {
                changedTrophyLabel.text = _battleLog.acquiredTrophy.ToString();
            }

            // A positive enemy guild uid means the opponent had a guild. Otherwise the icon and
            // the name label show the no-guild state.
            if (_battleLog.enemyGuildUid > 0)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(targetGuildIcon, _battleLog.enemyGuildSymbol);
                targetGuildNameLabel.text = _battleLog.enemyGuildName;
            }
            else
            {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(targetGuildIcon, targetGuildNameLabel);
            }

            // Each star object is on only when its index is below the earned count. With
            // starsFromBattle 2 and three stars, indices 0 and 1 turn on and index 2 turns off.
            for (int i = 0; i < starsGo.Length; i++)
            {
                starsGo[i].SetActive(_battleLog.starsFromBattle > i);
            }

            // Button width is its own X scale times its first child's X scale. It is used to push
            // the button past the end of the nickname.
            float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;

            // On the current player's own entry the info button is hidden and the replay button's
            // state is left as it was. The status label is placed 10 units right of the nickname's
            // rendered end.
            if (Main.instance.myPlayerDataManager.playerData.userId == _chatInfo.userInfo.uid)
            {
                infoButton.SetActive(false);
                float x = nicknameLabel.transform.localPosition.x + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10;
                guildStatusLabel.transform.localPosition = new Vector3(x, guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);
            }
            else
            {
                // Info button X is the nickname start plus the button width plus the rendered
                // nickname width. The status label then goes 25 units to the right of the button's
                // new X.
                float x = nicknameLabel.transform.localPosition.x + infoButtonWidth + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
                infoButton.transform.localPosition = new Vector3(x, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
                infoButton.SetActive(true);

                float y = infoButton.transform.localPosition.x + 25f;
                guildStatusLabel.transform.localPosition = new Vector3(y, guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);
                guildStatusLabel.gameObject.SetActive(true);

                // The replay button is shown only while the server reports time left before the
                // log's expiration.
                long timeRemain = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);

                if (timeRemain > 0)
                {
                    replayButton.SetActive(true);
                }
                else
                {
                    replayButton.SetActive(false);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickReplayButton()
        {
            StartCoroutine(MoveToReplayMode());
        }

        /// <summary>
        /// The mode exit runs only after the ATTACK loading HUD coroutine has finished. Build mode,
        /// guild and guild fort modes, and guild war mode each pass REPLAY and the log to their own
        /// controller. In any other mode no controller is exited.
        /// </summary>
        IEnumerator MoveToReplayMode()
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                Main.instance.buildController.Exit(Main.GameModeType.REPLAY, _battleLog);
            }
            else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                Main.instance.guildController.Exit(Main.GameModeType.REPLAY, _battleLog);
            }
            else if (Main.instance.gameMode == Main.GameModeType.GUILD_WAR)
            {
                Main.instance.guildWarController.Exit(Main.GameModeType.REPLAY, _battleLog);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickInfoButton()
        {
            // Opens the profile popup for the message sender. Its visit button is wired to
            // OnClickVisitButton, with the sender's uid as the argument.
            UserInfoPopup.InitArguments args = new UserInfoPopup.InitArguments();
            args.visitButtonArg = _chatInfo.userInfo.uid;
            args.visitUserButtonClickHandler = OnClickVisitButton;
            PopupManager.instance.Enqueue<UserInfoPopup>(args, BasePopup.PopupType.NORMAL);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickVisitButton(object arg)
        {
            // The visit starts through the active controller, and the top popup closes straight
            // away without waiting for the visit coroutine to finish.
            StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_chatInfo.userInfo.uid));
            PopupManager.instance.Dequeue();
        }
    }
}
