/*
 * Shows one guild war attack log entry: the enemy, the score, destruction before and after the
 * attack, and how long ago the battle ended. Init fills everything from the log and enables replay
 * only until the log's expiration time. A replay click checks that replay data exists, records a
 * tracking event and leaves the guild war controller for replay mode with this log.
 */
using System.Collections;
using System.Collections.Generic;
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



namespace RenriVo.GUI.Components
{
    public class GuildWarBattleLogComponent : MonoBehaviour
    {
        public UISprite battleLogTypeSprite;        
        public UISprite oldProgressBarSprite;
        public UISprite curProgressBarSprite;
        public UILabel oldPercentageLabel;
        public UILabel curPercentageLabel;
        public UILabel usernameLabel;
        public UILabel userLevelLabel;
        public UILabel pointLabel;
        public UILabel battleEndTimeLabel;
        public UIImageButton replayButton;


        private Player.BattleLog.GuildAttackLog _battleLog;

        public void Init(Player.BattleLog.GuildAttackLog battleLog)
        {
            _battleLog = battleLog;

            // The earlier rate is the total minus this attack's share; with a total of 70 and this
            // attack at 25, the labels read 45% and 70%, and the bars below fill to 0.45 and 0.70.
            oldPercentageLabel.text = (_battleLog.totalDestructionRate - _battleLog.thisDestructionRate).ToString() + "%";
            curPercentageLabel.text = _battleLog.totalDestructionRate.ToString() + "%";
            usernameLabel.text = _battleLog.enemyNickname;
            userLevelLabel.text = _battleLog.enemyLevel.ToString();
            pointLabel.text = _battleLog.acquiredScore.ToString();
            oldProgressBarSprite.fillAmount = (_battleLog.totalDestructionRate - _battleLog.thisDestructionRate) / 100f;            
            curProgressBarSprite.fillAmount = _battleLog.totalDestructionRate / 100f;            
            // Shows the time elapsed since the battle ended, using the remaining-time formatter.
            battleEndTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(JWWW.instance.serverTimestamp.GetDuration(_battleLog.battleEndTime), false);

            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);

            // Replay stays enabled only while the expiration time lies in the future; zero or less
            // disables it.
            if (remainingTime <= 0L)
            {
                replayButton.isEnabled = false;
            }
            else
            {
                replayButton.isEnabled = true;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickReplayButton()
        {
            // With no log or no replay URL, a localized message shows for 5 seconds and nothing
            // else happens.
            if (_battleLog == null || string.IsNullOrEmpty(_battleLog.replayURL))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_NoReplayData), 5f);
                return;
            }
            // The attack counts as offense when the defender's guild is not the player's own
            // guild.
            bool isOffense = _battleLog.defenderInfo.guildUid != Main.instance.guildDataManager.myGuildData.guildUid;
            FiveRocksManager.instance.TrackGuildWarReplay(isOffense, _battleLog.guildTownType, Main.instance.guildDataManager.guildWarStatus);
            StartCoroutine(MoveToReplayMode());
        }

        IEnumerator MoveToReplayMode()
        {
            // Exits the guild war controller into replay mode and hands it this log.
            Main.instance.guildWarController.Exit(Main.GameModeType.REPLAY, _battleLog);

            yield return null;
        }
    }
}
