/*
 * Shows the attacker's profile and the live battle results during a replay. OnEnable fills the
 * attacker's name, level, guild and trophies once. InitUI resets the counters and stars, and
 * Update polls the defender's battle data every frame. Each value is cached in a _prev field, and
 * its widget is redrawn only when the polled value differs, so InitUI has to run before Update for
 * the caches to start from a known state.
 */
using UnityEngine;

public class ReplayModeAttackUserInfoUI : PlayerInfoUI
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
  /// Last destroyed rate drawn. InitUI sets it to -1, so the first comparison against a rate of 0
  /// or more triggers a redraw.
  /// </summary>
  private float _prevDestroyedRate;
  /// <summary>
  /// Last star count drawn, compared against starsFromBattle so that stars are activated only when
  /// the count changes.
  /// </summary>
  private int   _prevStarts;


  protected override void Update()
  {
    // Plundered gold is clamped to 0, so a negative value in the battle data is displayed as 0.
    int totalPlunderedGold = Mathf.Max( Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold, 0 );
    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = Mathf.Max( Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar, 0 );
    if ( _prevNectar != totalPlunderedNectar)
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }

    // Float equality serves as the change test, so any difference at all in the stored rate causes
    // a redraw.
    if ( _prevDestroyedRate != Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate )
    {
      _prevDestroyedRate = Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
      UpdateDestroyedRateUI( _prevDestroyedRate );
    }

    if ( _prevStarts != Main.instance.currentReplayController.defenderPlayerData.bgData.starsFromBattle )
    {
      _prevStarts = Main.instance.currentReplayController.defenderPlayerData.bgData.starsFromBattle;
      UpdateStarUI( _prevStarts );
    }
  }


  protected override void OnEnable()
  {
    base.OnEnable();

    playerId.text 	  = string.Format("{0}", Main.instance.currentReplayController.attackerPlayerUserInfo.nickName);    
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
    // -1 differs from any non-negative rate, so the current rate is drawn immediately below.
    _prevDestroyedRate = -1;
    // Matches InitStarUI hiding every star, so Update activates stars again as soon as
    // starsFromBattle is above 0.
    _prevStarts        = 0;
    if ( _prevDestroyedRate != Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate )
    {
      _prevDestroyedRate = Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
      UpdateDestroyedRateUI( _prevDestroyedRate );
    }


    int totalPlunderedGold = 0;
    if ( goldTween != null )
    {
      // The first UILabel under the tween, inactive ones included, is written directly because
      // UpdateGoldUI below is skipped when _prevGold already holds 0.
      goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedGold.ToString();
    }
    if ( _prevGold != totalPlunderedGold )
    {
      _prevGold = totalPlunderedGold;
      UpdateGoldUI( _prevGold );
    }

    int totalPlunderedNectar = 0;
    if ( nectarTween != null )
    {
      nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalPlunderedNectar.ToString();
    }
    if ( _prevNectar != totalPlunderedNectar )
    {
      _prevNectar = totalPlunderedNectar;
      UpdateNectarUI( _prevNectar );
    }

    InitStarUI();
  }



  public void UpdateDestroyedRateUI( float destroyedRate )
  {
    // The slider reads the cached field rather than the argument, so _prevDestroyedRate must be
    // set first. A rate of 45 gives a slider value of 0.45 and the text "45%".
    destroyedRateBar.sliderValue = _prevDestroyedRate / 100.0f;
    destoyedRateLabel.text       = string.Format("{0}%", destroyedRate);
  }



  /* 
   *  별 UI 갱신
   */
  public void UpdateStarUI( int gainedStarCount )
  {
    if ( starUI == null || starUI.Length == 0 )
    {
      return;
    }
    
    // Stars are only activated here and never hidden, so the visible count can grow but not shrink
    // until InitStarUI runs. gainedStarCount must not exceed starUI.Length.
    for ( int i=0; i<gainedStarCount; i++ )
    {
      if ( starUI[ i ].activeSelf == false )
      {
        starUI[ i ].SetActive( true );
      }
    }
  }



  /* 
   *  별 UI 초기화
   */
  protected void InitStarUI()
  {
    if ( starUI == null || starUI.Length == 0 )
    {
      return;
    }
    
    for ( int i=0; i<starUI.Length; i++ )
    {
      starUI[ i ].SetActive( false );
    }
  }
}
