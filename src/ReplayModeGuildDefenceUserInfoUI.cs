/*
 * Shows the guild-war defender's profile and how much gold and nectar the defender has left during
 * a replay. Update computes the remaining amounts as the guild-war plunderable total minus the
 * plundered total in the defender's GuildData, clamped at 0, and redraws only when they change.
 * InitUI starts from the full plunderable totals, as if nothing had been taken yet.
 */
using Player;
using UnityEngine;

public class ReplayModeGuildDefenceUserInfoUI : PlayerInfoUI
{
  /************************************************************
   * field & property
   *
   ***********************************************************/
  public UILabel      defenceUserGuildNameLabel;
  public UITexture    defenceUserGuildImage;
  public UILabel      defenceUserTrophyLabel;

  protected override void Update()
  {
    Player.PlayerData playerData = Main.instance.currentReplayController.defenderPlayerData;
    GuildData guildData          = playerData.guildData;

    // The plundered fields read here are the ones that ReplayModeGuildAttackUserInfoUI's Update
    // recomputes from the destroyed rate. With 5000 plunderable and 2000 plundered, this shows
    // 3000.
    int totalPlunderedGold = guildData.guildWarTotalPlunderableGold - guildData.guildWarTotalPlunderedGold;
    totalPlunderedGold = Mathf.Max( 0, totalPlunderedGold );

    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = guildData.guildWarTotalPlunderableNectar - guildData.guildWarTotalPlunderedNectar;
    totalPlunderedNectar = Mathf.Max( 0, totalPlunderedNectar );

    if ( _prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }
  }


  protected override void OnEnable()
  {
    base.OnEnable();

    playerId.text 	  = string.Format("{0}", Main.instance.currentReplayController.defenderPlayerUserInfo.nickName);    
    playerLevel.text 	= Main.instance.currentReplayController.defenderPlayerUserInfo.level.ToString();

    // A guildUid of 0 or less falls back to SetNoGuildUserInfo for both the image and the label.
    if(Main.instance.currentReplayController.defenderPlayerUserInfo.guildUid > 0)
    {
      defenceUserGuildNameLabel.text = Main.instance.currentReplayController.defenderPlayerUserInfo.guildName;
      Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( defenceUserGuildImage, Main.instance.currentReplayController.defenderPlayerUserInfo.guildSymbol );
    }
    else
    {
      Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo( defenceUserGuildImage, defenceUserGuildNameLabel );
    }

    if (defenceUserTrophyLabel != null)
    {
      defenceUserTrophyLabel.text = Main.instance.currentReplayController.defenderPlayerUserInfo.trophy.ToString();
    }
  }


  protected override void InitUI()
  {
    // The full plunderable total is shown at start rather than a difference. It is written to the
    // label directly because UpdateGoldUI is skipped when _prevGold already matches.
    int totalPlunderedGold = Main.instance.currentReplayController.defenderPlayerData.guildData.guildWarTotalPlunderableGold;
    if ( goldTween != null )
    {
      goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedGold.ToString();
    }
    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = Main.instance.currentReplayController.defenderPlayerData.guildData.guildWarTotalPlunderableNectar;
    if ( nectarTween != null )
    {
      nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedNectar.ToString();
    }
    if ( _prevNectar != totalPlunderedNectar )
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }
  }
}
