/*
 * Fills one guild war battle-log row from a GuildAttackLog and sends the player into replay mode
 * when the row's replay button is clicked. Init draws the earlier and current destruction bars and
 * decides whether a replay can still be opened. The click handler checks for replay data, records
 * a tracking event, and then hands the same log object to the war controller's Exit.
 */
using System.Collections;
using Map;
using Player;
using Player.BattleLog;
using Player.Guild;
using UnityEngine;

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

  private GuildAttackLog _battleLog;

  public void Init(GuildAttackLog battleLog)
  {
    _battleLog = battleLog;

    // The earlier rate is the total minus this battle's share. For example, total 60 and this
    // battle 25 show 35% before and 60% after, with fill amounts 0.35 and 0.60.
    oldPercentageLabel.text = (_battleLog.totalDestructionRate- _battleLog.thisDestructionRate).ToString() + "%";
    curPercentageLabel.text = _battleLog.totalDestructionRate.ToString() + "%";
    usernameLabel.text = _battleLog.enemyNickname;
    userLevelLabel.text = _battleLog.enemyLevel.ToString();
    pointLabel.text = _battleLog.acquiredScore.ToString();
    oldProgressBarSprite.fillAmount = (_battleLog.totalDestructionRate - _battleLog.thisDestructionRate) / 100.0f;
    curProgressBarSprite.fillAmount = _battleLog.totalDestructionRate / 100.0f;

    battleEndTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(JWWW.instance.serverTimestamp.GetDuration(_battleLog.battleEndTime));

    // Replay stays enabled only while the log's expiration time is still ahead of server time; a
    // remaining time of zero or less turns it off.
    long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);
    if (remainTime <= 0) {
      replayButton.isEnabled = false;
    }
    else {
      replayButton.isEnabled = true;
    }
  }

  #region OnClick Event
  void OnClickReplayButton() {
    // With no log or no replay URL, a system message is shown and replay mode is not entered.
    if (_battleLog == null || string.IsNullOrEmpty(_battleLog.replayURL)) {
      NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarBattleLogPopup_NoReplayData), 5);
      return;
    }

    // The attack counts as conquered when the defender's guild is not the player's own guild.
    bool isConquered = _battleLog.defenderInfo.guildUid != Main.instance.guildDataManager.myGuildData.guildUid;
    FiveRocksManager.instance.TrackGuildWarReplay(isConquered, _battleLog.guildTownType, Main.instance.guildDataManager.guildWarStatus);

    StartCoroutine(MoveToReplayMode());
  }

  IEnumerator MoveToReplayMode() {
    Main.instance.guildWarController.Exit(Main.GameModeType.REPLAY,_battleLog);
    yield return null;
  }
  #endregion
}
