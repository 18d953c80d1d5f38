/*
 * Fills one battle-log row from a BattleLog passed to Init. It shows the opponent, guild, result,
 * trophies, stars, plundered resources, deployed units and battle time. It also decides which
 * action buttons appear: revenge, share, replay and claim reward. Every setter reads the
 * _battleLog field, so Init must store it before calling them. The click handlers send their
 * requests to the popup, window and network managers. ResponseDefenseReward applies the server's
 * answer to the local player data. RefreshButtonState redraws the buttons after the reward state
 * changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Controller;
using Player.Troop;
using RenriVo.Base;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using Player.BattleLog;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using Player.Hero;
using Player.Guild;

namespace RenriVo.GUI.Components
{
    public class BattlelogComponent : MonoBehaviour
    {
        #region Variables (Public)

        public GameObject infoButton = null;
        public GameObject shareButton = null;
        public GameObject replayButton = null;
        public GameObject replayDisabledButton = null;
        public GameObject revengeButton = null;
        public GameObject getRewardButton = null;
        /// <summary>
        /// One medal object per possible star, switched on by index against the log's star count in
        /// SetBattleResult.
        /// </summary>
        public GameObject[] medals = null;
        public GameObject winMarkerGo = null;
        /// <summary>
        /// Parent of the hero and troop icons built by SetDeployedUnitList; its UIGrid, if any,
        /// lays them out.
        /// </summary>
        public GameObject deployedUnitGridGo = null;
        public GameObject heroComponentPrefab = null;
        public GameObject troopComponentPrefab = null;
        public UILabel defenseRewardLabel = null;
        public GameObject defenseRewardSprite = null;

        public UILabel resultLabel = null;
        public UILabel nicknameLabel = null;
        public UITexture guildIcon = null;
        public UILabel guildnameLabel = null;
        public UILabel trophyLabel = null;
        public UILabel destroyedRateLabel = null;
        public UILabel goldLabel = null;
        public UILabel nectarLabel = null;
        public UILabel aetherLabel = null;
        public UILabel timeLabel = null;

        public GameObject hermesTrophyGo = null;
        public GameObject winningStreakGo = null;

        #endregion

        #region Variables (Private)

        /// <summary>
        /// The log this row displays. It is set once in Init and then read by every setter and
        /// click handler, so none of them may run before Init.
        /// </summary>
        BattleLog _battleLog = null;

        #endregion

        #region Event Handler (Public)

        /// <summary>
        /// The log is stored before any setter runs because each one reads _battleLog.
        /// </summary>
        public void Init(BattleLog battleLog)
        {
            _battleLog = battleLog;
            // Records the local player's nickname, level, id and guild details on the log as its
            // replay user, before the row shows the opponent's data.
            SetPublisherInfo();
            SetNickname();
            SetGuildInfo();
            SetBattleResult();
            SetResources();
            SetDeployedUnitList();
            SetTime();
        }

        void SetPublisherInfo()
        {
            _battleLog.InitReplayUser(Main.instance.myPlayerDataManager.playerData.basicData.nickname,
                Main.instance.myPlayerDataManager.playerData.basicData.level,
                Main.instance.myPlayerDataManager.playerData.userId,
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid,
                Main.instance.myPlayerDataManager.playerData.basicData.guildName,
                Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);
        }

        /// <summary>
        /// Puts the opponent's nickname in the label and moves the info button to its right edge.
        /// The new x is the label's x plus the button's width plus the label's scaled text width.
        /// For example, a label at x 10 with scale 20 and relativeSize 5 spans 100; a button width
        /// of 30 places the button at 140.
        /// </summary>
        void SetNickname()
        {
            nicknameLabel.text = _battleLog.enemyNickname;
            
            // The button's width is its own x scale times its first child's x scale.
            float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            float nicknameLabelWidth = (nicknameLabel.transform.localPosition.x) + infoButtonWidth + ((nicknameLabel.transform.localScale.x) * (nicknameLabel.relativeSize.x));
            infoButton.transform.localPosition = new Vector3(nicknameLabelWidth, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
        }

        /// <summary>
        /// A guild uid above zero means the opponent has a guild. Zero or less gets the shared
        /// no-guild icon and text.
        /// </summary>
        void SetGuildInfo()
        {
            if (_battleLog.enemyGuildUid > 0)
            {
                guildnameLabel.text = _battleLog.enemyGuildName;

                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildIcon, _battleLog.enemyGuildSymbol);
            }
            else
            {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildIcon, guildnameLabel);
            }

            // The info button is placed again by the same formula as in SetNickname, so it ends at
            // the nickname label's right edge.
            float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            float nicknameLabelWidth = (nicknameLabel.transform.localPosition.x) + infoButtonWidth + ((nicknameLabel.transform.localScale.x) * (nicknameLabel.relativeSize.x));
            infoButton.transform.localPosition = new Vector3(nicknameLabelWidth, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
        }

        /// <summary>
        /// Redraws the result text, markers, counters and the four action buttons from the log's
        /// current fields. RefreshButtonState calls it again after a reward claim, so it sets every
        /// button both on and off and keeps no state of its own.
        /// </summary>
        void SetBattleResult()
        {
            winMarkerGo.SetActive(_battleLog.isWon);

            // A defense log can offer revenge, but only after its reward has been claimed and
            // while the log has not been revenged yet. An attack log never shows the revenge
            // button.
            if (_battleLog.isDefenseLog)
            {
                if (_battleLog.isWon)
                {
                    resultLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_DefenseWin);
                }
                else
                {
                    resultLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_DefenseLost);
                }

                if(_battleLog.IsGetReward == false)
                {
                    revengeButton.gameObject.SetActive(false);
                }
                else
                {
                    if(_battleLog.revenged == false)
                    {
                        revengeButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        //게임룰이 변경되어 되갚기 한번하면 날아감.
                        revengeButton.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                if(_battleLog.isWon)
                {
                    resultLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_AttackWin);
                }
                else
                {
                    resultLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_AttackLost);
                }
                revengeButton.gameObject.SetActive(false);
            }

            // The winning-streak marker depends only on this exact, case-sensitive mode string. Any
            // other value, including null, shows the trophy marker instead.
            if (!string.Equals(_battleLog.gameMode, "WinningStreakChallenge"))
            {
                hermesTrophyGo.SetActive(true);
                winningStreakGo.SetActive(false);
            }
            else
            {
                hermesTrophyGo.SetActive(false);
                winningStreakGo.SetActive(true);
            }

            trophyLabel.text = _battleLog.acquiredTrophy.ToString();

            // Each medal lights when its index is below the star count. With 2 stars and 3 medals,
            // indexes 0 and 1 light and index 2 stays dark.
            for (int count = 0; count < medals.Length; count++)
            {
                medals[count].SetActive(_battleLog.starsFromBattle > count);
            }

            destroyedRateLabel.text = string.Format("{0}%", _battleLog.destroyedRate);

            // Time left before the log expires, from the server clock. Zero or less counts as
            // expired for both the share button and the replay button.
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);

            // Sharing needs the reward already claimed, the local player in a guild (uid above
            // zero) and a log that has not expired.
            if(_battleLog.IsGetReward == false)
            {
                shareButton.SetActive(false);
            }
            else
            {
                if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && remainTime > 0)
                {
                    shareButton.SetActive(true);
                }
                else
                {
                    shareButton.SetActive(false);
                }
            }

            // Until the reward is claimed, neither replay button is shown. After that, an empty
            // replay URL or an expired log shows the disabled button, which only reports expiry.
            if(_battleLog.IsGetReward == false)
            {
                replayButton.SetActive(false);
                replayDisabledButton.SetActive(false);
            }
            else
            {
                if(_battleLog.replayURL.Length == 0 || remainTime <= 0)
                {
                    replayButton.SetActive(false);
                    replayDisabledButton.SetActive(true);
                }
                else
                {
                    replayButton.SetActive(true);
                    replayDisabledButton.SetActive(false);
                }
            }

            // The claim button, the gem amount and its sprite are all shown only while the reward
            // is unclaimed.
            getRewardButton.SetActive(_battleLog.IsGetReward == false);
            defenseRewardLabel.text = string.Format("{0}", _battleLog.acquiredDefenceWinRewardGem);
            defenseRewardLabel.gameObject.SetActive(_battleLog.IsGetReward == false);
            defenseRewardSprite.SetActive(_battleLog.IsGetReward == false);
        }

        void SetResources()
        {
            goldLabel.text = _battleLog.plunderedGold.ToString();
            nectarLabel.text = _battleLog.plunderedNectar.ToString();
            aetherLabel.text = _battleLog.plunderedAether.ToString();
        }

        /// <summary>
        /// Rebuilds the unit icons. All heroes are added first, then troops, until the grid holds 8
        /// children.
        /// </summary>
        void SetDeployedUnitList()
        {
            deployedUnitGridGo.DeleteChildObject(true);

            foreach (DeployedHeroInfo deployedHeroInfo in _battleLog.deployedHeroInfoList)
            {
                GameObject heroComponentGo = Instantiate(heroComponentPrefab) as GameObject;
                BattleLogHeroComponent heroComponent = heroComponentGo.GetComponent<BattleLogHeroComponent>();

                heroComponent.transform.parent = deployedUnitGridGo.transform;
                heroComponentGo.transform.localScale = Vector3.one;
                heroComponentGo.transform.localPosition = Vector3.zero;

                heroComponent.Init(deployedHeroInfo.heroProductTableID);
            }

            foreach(KeyValuePair<TroopType, DeployedTroopInfo > deployedTroopInfo in _battleLog.deployedTroopObjectsCountByTroopType)
            {
                // The cap counts every child present at that moment, heroes included. With 3
                // heroes, at most 5 troop icons follow, and further troop types are dropped.
                if(deployedUnitGridGo.transform.childCount >= 8)
                {
                    break;
                }

                GameObject troopComponentGo = Instantiate(troopComponentPrefab) as GameObject;
                BattleLogTroopComponent troopComponent = troopComponentGo.GetComponent<BattleLogTroopComponent>();

                // Each icon is parented under the grid, then its scale and position are reset so
                // it starts at unit size at the grid origin before the grid arranges it.
                troopComponent.transform.parent = deployedUnitGridGo.transform;
                troopComponent.transform.localScale = Vector3.one;
                troopComponent.transform.localPosition = Vector3.zero;

                troopComponent.Init(deployedTroopInfo.Value.troopType, deployedTroopInfo.Value.deployedCount, deployedTroopInfo.Value.level);
            }

            // The grid is told to reposition only if one is attached; without it the icons stay
            // stacked at zero.
            UIGrid deployedUnitGrid = deployedUnitGridGo.GetComponent<UIGrid>();
            if (deployedUnitGrid != null)
            {
                deployedUnitGrid.repositionNow = true;
            }
        }

        void SetTime()
        {
            // Formats the time elapsed since the battle started into the localized battle-time
            // template.
            timeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_BattleTime), JWWW.instance.serverTimestamp.GetRemainingTimeToString(JWWW.instance.serverTimestamp.GetDuration(_battleLog.battleStartTime), false));
        }

        /// <summary>
        /// Reapplies SetBattleResult so the buttons follow whatever reward and revenge state the
        /// log now holds.
        /// </summary>
        public void RefreshButtonState()
        {
            SetBattleResult();
        }

        #region Events (OnClicks)

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickInfoButton()
        {
            UserInfoPopup.InitArguments userInfoPopupArg = new UserInfoPopup.InitArguments();
            userInfoPopupArg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
            // The enemy uid travels through the popup and comes back as the argument to
            // OnClickVisitButtonInPopup.
            userInfoPopupArg.visitButtonArg = (long)_battleLog.enemyUid;

            PopupManager.instance.Enqueue<UserInfoPopup>(userInfoPopupArg, BasePopup.PopupType.NORMAL );
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickVisitButtonInPopup(object arg)
        {
            StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));

            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnReplayButtonClick()
        {
            // Expiry is checked again at click time, because the button state was set earlier and
            // the log may have expired since then.
            long reaminTime = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);

            if (reaminTime <= 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_expiredDate), 5f);
                return;
            }

            StartCoroutine(MoveToReplayMode());
        }

        /// <summary>
        /// Waits until the attack loading HUD has finished activating before leaving the build
        /// screen in replay mode with this log.
        /// </summary>
        IEnumerator MoveToReplayMode()
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
            Main.instance.buildController.Exit(Main.GameModeType.REPLAY, _battleLog);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnReplayDisabledButtonClick()
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_expiredDate), 5f);
        }

        #region OnClickRevengeButton
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickRevengeButton()
        {
            // Opens the revenge window for this log's id.
            WindowManager.instance.PushWindow<RevengeBattleWindow>(_battleLog.battleLogId, true);
        }

        #endregion

        #region OnClickGetRewardButton

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickGetRewardButton()
        {
            if (ConfigDataTable.instance.DefenseSuccessDailyReward <= Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_OutOfMax), 5f);
                return;
            }
            else
            {
                NetworkManager.instance.RequestDefenseReward(_battleLog.battleLogId, ResponseDefenseReward);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ButtonClickCancelRevenge(System.Object arg)
        {
            PopupManager.instance.Dequeue();
        }

        #endregion

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnShareButtonClick()
        {
            HeroRequestPopup.InitArguments requestPopupArgs = new HeroRequestPopup.InitArguments();
            requestPopupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.ReplaySharePopup_Title);
            requestPopupArgs.defaultMessage = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
            requestPopupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.ReplaySharePopup_Share);
            requestPopupArgs.firstButtonClickHandler = ShareReplay;
            requestPopupArgs.popupType = "request";
            requestPopupArgs.resourceType = BasePopup.ResourceType.NONE;
            requestPopupArgs.secondButtonClickHandler = CloseCurrentPopup;
            requestPopupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.ReplaySharePopup_Cancel);

            PopupManager.instance.Enqueue<HeroRequestPopup>(requestPopupArgs, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Closes the popup first, then cleans the typed message. Banned words are filtered and
        /// newlines become spaces. An empty result, or the unchanged guide text, is replaced by the
        /// default share text. The message is then posted to the player's guild chat as a
        /// battle-log message that refers to this log's id.
        /// </summary>
        void ShareReplay(object arg)
        {
            CloseCurrentPopup(null);

            string message = (string)arg;
            message = Player.BanWords.BanWordsTable.instance.FilterBanMsg(message);
            message = message.Replace("\n", " ");

            if (string.IsNullOrEmpty(message) ||
                message.Equals(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide)))
            {
                message = LocalizationTable.instance.GetString(LocalizationType.ReplaySharePopup_DefaultInputText);
            }

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
            param.Add("msg_text", message);
            // The message type is sent as the enum name in lower case.
            param.Add("msg_type", GuildMsgType.BATTLELOG.ToString().ToLower());
            param.Add("battle_id", _battleLog.battleLogId);

            NetworkManager.instance.RequestGuildChatSend(param, DidOnClickMsgSendButton);
        }

        /// <summary>
        /// On failure it shows the server error and returns, so the chat send time is reset only
        /// after a successful post.
        /// </summary>
        void DidOnClickMsgSendButton(ServerErrorType errorType, object data)
        {
            if (errorType != ServerErrorType.Succeed)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5);
                return;
            }

            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ReplayShare_Message), 5f);
            //자기한테 올린것도 일단 3초 룰에 적용 시킨다.
            Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
        }

        void CloseCurrentPopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }


        /// <summary>
        /// Handles the server's answer to a defense reward claim. Each known error type shows its
        /// own localized message.
        /// </summary>
        public void ResponseDefenseReward(ServerErrorType errorType, Dictionary<string, object> data)
        {
            switch (errorType)
            {
                case ServerErrorType.Succeed:
                    {
                        int receivedBattleLogId = data.GetInt("battle_id");
                        int rewardGems = data.GetInt("reward_gem");
                        int currentReceivedGems = data.GetInt("today_received_gem");

                        // Changes apply only when the answer is for this row's log, so a reply
                        // meant for another log changes nothing here.
                        if (receivedBattleLogId == _battleLog.battleLogId)
                        {
                            NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DefenseRewardOK), rewardGems), 5f);
                            // The log's gem amount is zeroed and today's count is taken from the
                            // server. The gems are then added to the local balance.
                            _battleLog.acquiredDefenceWinRewardGem = 0;

                            Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday = currentReceivedGems;
                            Main.instance.myPlayerDataManager.playerData.basicData.AddGems(rewardGems);
                            // Reaching the daily limit refreshes the whole battle log window, if
                            // it is the current window, and shows a confirmation popup. Below the
                            // limit, only this row's buttons are redrawn.
                            if (ConfigDataTable.instance.DefenseSuccessDailyReward <= Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday)
                            {
                                BattlelogWindow window = WindowManager.instance.curWindow as BattlelogWindow;
                                if(window is RenriVo.GUI.Windows.BattlelogWindow)
                                {
                                    window.RefreshAllComponentInDefenceLogWindow();
                                }

                                SystemOneButtonPopup.InitArguments argument = new SystemOneButtonPopup.InitArguments();
                                argument.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
                                argument.descText = LocalizationTable.instance.GetString(LocalizationType.DefenseDailyReward_Clear);
                                argument.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                                argument.buttonClickHandler = (arg) => { PopupManager.instance.Dequeue(); };
                                PopupManager.instance.Enqueue<SystemOneButtonPopup>(argument, BasePopup.PopupType.SYSTEM);
                            }
                            else
                            {
                                RefreshButtonState();
                            }
                        }
                        else
                        {
                            NguiController.instance.SystemMessage("No match battle log id!", 5f);
                        }
                        break;
                    }
                case ServerErrorType.DefenseRewardError:
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_DefenseRewardError), 5f);
                        break;
                    }
                case ServerErrorType.DefenseRewardDuplicated:
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_DefenseRewardDuplicated), 5f);
                        break;
                    }
                case ServerErrorType.DefenseRewardInvalid:
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_DefenseRewardInvalid), 5f);
                        break;
                    }
                case ServerErrorType.DefenseRewardOutOfMax:
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_DefenseRewardOutOfMax), 5f);
                        break;
                    }
                default:
                    {
                        NguiController.instance.SystemMessage("Unknown Error!!!!!!", 5f);
                        break;
                    }
            }
        }

        #endregion

        #endregion
    }
}
