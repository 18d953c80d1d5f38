/*
 * Shows the guild-war attacker's profile and the live destroyed rate, gold and nectar during a
 * replay. Each Update derives the plundered gold and nectar from the defender's destroyed rate. It
 * writes them back into the defender's GuildData, which ReplayModeGuildDefenceUserInfoUI also
 * reads to show what remains. Values are cached in _prev fields and widgets redraw only on change;
 * InitUI resets those caches to 0 and -1.
 */
using Player;
using UnityEngine;

public class ReplayModeGuildAttackUserInfoUI : PlayerInfoUI
{
  /************************************************************
   * field & property
   *
   ***********************************************************/
  public UILabel      attackUserGuildNameLabel;
  public UITexture    attackUserGuildImage;
  public UILabel      attackUserTrophyLabel;

  public UILabel      destoyedRateLabel;              // 파괴율 표시
  public UILabel      destoyedRateTitleLabel;         // 파괴율 타이틀
  public UISlider     destroyedRateBar;               // 파괴율 슬라이더
  public GameObject[] starUI;                         // 별 오브젝트



  /// <summary>
  /// Last destroyed rate drawn. After InitUI it is -1, so the first non-negative rate triggers a
  /// redraw.
  /// </summary>
  private float _prevDestroyedRate;
  private int   _prevStarts;

  protected override void Update()
  {
    Player.PlayerData playerData = Main.instance.currentReplayController.defenderPlayerData;
    // guildData is a shared reference, so the plundered totals assigned next are seen by every
    // other reader of this GuildData. Each total is destroyedRate percent of the plunderable
    // total, truncated toward zero: 12.5% of 999 gold gives 124, and 40% of 5000 gives 2000.
    GuildData guildData          = playerData.guildData;
          
    // 다시 계산
    guildData.guildWarTotalPlunderedGold   = (int)(playerData.bgData.destroyedRate / 100f * guildData.guildWarTotalPlunderableGold);
    guildData.guildWarTotalPlunderedNectar = (int)(playerData.bgData.destroyedRate / 100f * guildData.guildWarTotalPlunderableNectar);


    // The clamp keeps a negative plunderable total or rate from showing a negative amount.
    int totalPlunderedGold = Mathf.Max( guildData.guildWarTotalPlunderedGold, 0 );
    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = Mathf.Max( guildData.guildWarTotalPlunderedNectar, 0 );
    if ( _prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }

    if ( _prevDestroyedRate != playerData.bgData.destroyedRate )
    {
      _prevDestroyedRate = playerData.bgData.destroyedRate;
      UpdateDestroyedRateUI( _prevDestroyedRate );
    }
  }


  protected override void OnEnable()
  {
    base.OnEnable();

    playerId.text 	  = string.Format("{0}",   Main.instance.currentReplayController.attackerPlayerUserInfo.nickName);
    playerLevel.text 	= Main.instance.currentReplayController.attackerPlayerUserInfo.level.ToString();

    if(Main.instance.currentReplayController.attackerPlayerUserInfo.guildUid > 0)
    {
      attackUserGuildNameLabel.text = Main.instance.currentReplayController.attackerPlayerUserInfo.guildName;
      Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( attackUserGuildImage, Main.instance.currentReplayController.attackerPlayerUserInfo.guildSymbol );
    }
    else
    {
      Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo( attackUserGuildImage, attackUserGuildNameLabel );
    }
    
    if (attackUserTrophyLabel != null)
    {
      attackUserTrophyLabel.text = Main.instance.currentReplayController.attackerPlayerUserInfo.trophy.ToString();
    }
  }


  protected override void InitUI()
  {
    // -1 forces the current rate to be drawn below, as long as the stored rate is not itself -1.
    _prevDestroyedRate = -1;
    _prevStarts        = 0;
    if ( _prevDestroyedRate != Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate )
    {
      _prevDestroyedRate = Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
      UpdateDestroyedRateUI( _prevDestroyedRate );
    }


    int totalPlunderedGold = 0;
    if ( goldTween != null )
    {
      // Written directly because UpdateGoldUI below is skipped when _prevGold already holds 0.
      goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedGold.ToString();
    }
    if (_prevGold != totalPlunderedGold)
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = 0;
    if (nectarTween != null)
    {
      nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedNectar.ToString();
    }
    if (_prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }
  }


  public void UpdateDestroyedRateUI( float destroyedRate )
  {
    // _prevDestroyedRate must be set before calling, since the slider reads it rather than the
    // argument. A rate of 80 gives 0.8 on the slider and "80%" in the label.
    destroyedRateBar.sliderValue = _prevDestroyedRate / 100.0f;
    destoyedRateLabel.text       = string.Format("{0}%", destroyedRate);
  }
}
