using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// 특수 방어 임무에서 사용 되는 HUD(UI)
/// </summary>
public class SpecialDefenseHud : BaseDefenseHud
{

  /************************************************************
   * field & properity
   *
   ***********************************************************/
  public GameObject    treasureBoxPrefab;        // 보물 상자 프리팹
  public UIGrid        treasureBoxGrid;          // 보물 상자 그리드
  public GameObject    frameGo;



  public UILabel       enemyDeathRateLabel;      // 현재 웨이브 적 몬스터 사망률(적 몬스터 사망수/적 몬스터 전부 사망 했을때 총 몬스터 수)
  public UILabel       remainingTimeLabel;       // 임무시간내 마지막 웨이브 까지 남은 시간(임무 종료 제한 시간 내에 동시 발생)
  public UILabel       rewardGoldLabel;          // 웨이브 보상되는 골드 량
  public UILabel       rewardNectarLabel;        // 웨이브 보상되는 따뜻한 고블린 방울 량
  public UILabel       rewardHeroExpLabel;       // 웨이브 보상되는 영웅 경험치
    
  public GameObject    missionStartGo;           // 웨이브 시작시
  public GameObject    waveClearGo;              // 특수 임무 웨이브 종료시 보상
  public UILabel       waveClearNameLabel;       // 임무 이름 텍스트
  public UILabel       missionStartTitleLabel;   // 임무 시작시 이름 텍스트
  public UILabel       waveTitleLabel;           // 특수 임무의 웨이브 이름(임무 시작시 이름 동일)

  public GameObject    everyPlayHud;             // everyplay Hud

  /// <summary>
  /// Current wave table, set by OnWaveChanged; the old table below holds the wave just cleared, for
  /// the reward popup.
  /// </summary>
  private Player.Mission.DefenseMissionWave            _defenseMissionWaveTable;      // 현재 웨이브 테이블(맨 첫 웨이브는 2로) - (DefenseMissionController.cs)
  private Player.Mission.DefenseMissionWave            _oldDefenseMissionWaveTable;   // 이전 웨이브 테이블
  private Player.Mission.SpecialMissionInfoTable       _currentMissionInfoTable;      // 현재 임무(1개 적용)  

  private UIPanel[] _uiPanels;

  private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>(); // 영웅버튼, 버프아이템버튼
  private bool hideHud = false;

  #region Init
  /// <summary>
  /// Hud(UI) 초기 설정
  /// </summary>
  public override void Init()
  {
    base.Init();

    currentHero = null;

    // 현재 임무 가져옴
    if(Main.instance.defenseMissionController.currentMissionTable.missionType == Player.Mission.MissionType.SPECIAL_DEFENSE)
    {
      // The cast gives null if the table is not a SpecialMissionInfoTable; only an error is
      // logged, and the title access further down would then fail.
      _currentMissionInfoTable = Main.instance.defenseMissionController.currentMissionTable as Player.Mission.SpecialMissionInfoTable;

      if(_currentMissionInfoTable == null)
      {
        JDebug.LogError("SpecialDefenseHud.cs Error: DefenseMissionTable is either null or the Cast failed!");
      }
    }

    // The end button is always shown on this screen and the back button runs the same end handler.
    endBattleButtonGo.SetActive( true );

    // 게이지
    missionProgressBar.sliderValue = 0;



    // 임무 세팅
    StartCoroutine( WaitForRefresh() );

    // 특수 웨이브는 임무 타이틀 적용 필요
    // 맨 첫 웨이브인 만큼 첫 보상으로 설정
    if(_currentMissionInfoTable.missionTitle != null)
      missionTitleLabel.text = _currentMissionInfoTable.missionTitle;

    // Index 0 is the first wave's reward; the labels are left unchanged if no reward is returned.
    DefenseMissionController.DefenseReward rewardTable = Main.instance.defenseMissionController.GetWaveReward(0);
    if ( rewardTable != null )
    {
      rewardGoldLabel.text   = rewardTable.gold.ToString();
      rewardNectarLabel.text = rewardTable.nectar.ToString();
    }

    // Back Button Action 설정
    Main.instance.backButtonAction = OnClickEndBattleButton;


    // Runs after all labels and handlers are set, so listeners see a finished HUD.
    if(onInitFinishedHandler != null)
    {
      onInitFinishedHandler();
    }

    if ( everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled() )
      everyPlayHud.SetActive( true );
  }
  #endregion

  #region Control

  public void SortAttackDeploybuttons()
  {
  }



  public void ControlKeyboard()
  {
  }
  #endregion


  #region MonoBehaviour Functions
  public override void Update()
  {
    base.Update();

    UpdateSpecialMissionProgressUI();

    // 키보드 제어
    ControlKeyboard();
  }
  #endregion




  #region UI Functions

  /// <summary>
  /// 적 팩션이 죽었을 때
  /// </summary>
  public override void OnTroopInfoChanged( int aliveAttackerTroopCount )
  {
    DefenseMissionController.WaveTroopInfo troopInfo = Main.instance.defenseMissionController.GetCurrentWaveAttackerTroopInfo();
    // The label gets alive and total counts, and the bar shows the alive fraction, so it empties
    // as enemies die. A total of 0 would divide by zero.
    enemyDeathRateLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.SpecialDefenseHud_EnemyDeathRate ), troopInfo.aliveTroopCount, troopInfo.totalTroopCount );
    
    // 게이지
    missionProgressBar.sliderValue = (float)troopInfo.aliveTroopCount / (float)troopInfo.totalTroopCount;
  }
  

  /// <summary>
  /// 일반 방어전 임무에서 웨이브가 끝났을 때 호출
  /// </summary>
  public override void OnWaveEnd( Player.Mission.DefenseMissionWave waveTable, BaseDefenseHud.StartNextWaveDelegate startNextWaveCallback )
  {
    // 다음 임무 웨이브 시작
    if ( startNextWaveCallback != null )
    {
      // The new instance is overwritten at once; only the reference to waveTable is kept.
      _oldDefenseMissionWaveTable = new Player.Mission.DefenseMissionWave();
      _oldDefenseMissionWaveTable = waveTable;
      _startNextWaveHandler       = startNextWaveCallback;
         
      // The popup is only shown when a next-wave callback exists, because closing it is what
      // starts the next wave.
      ShowWaveClearPopup();
    }
  }
  
  
  /// <summary>
  /// 일반 방어전 임무의 웨이브가 바뀌었을 때
  /// </summary>
  /// <param name="waveTable"></param>
  public override void OnWaveChanged( Player.Mission.DefenseMissionWave waveTable )
  {
    _defenseMissionWaveTable = waveTable;
  
    if ( _defenseMissionWaveTable != null )
    {
      // Hidden again after 2 seconds by OffMissionStartGo.
      missionStartGo.SetActive( true );
      Invoke( "OffMissionStartGo", 2f );
      waveTitleLabel.text            = LocalizationSystem.LocalizationTable.instance.GetString( waveTable.name );
      missionStartTitleLabel.text    = LocalizationSystem.LocalizationTable.instance.GetString( waveTable.name ); ;
  
      // 새로운 웨이브
      DefenseMissionController.WaveTroopInfo troopInfo = Main.instance.defenseMissionController.GetCurrentWaveAttackerTroopInfo();
      enemyDeathRateLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.SpecialDefenseHud_EnemyDeathRate ), troopInfo.aliveTroopCount, troopInfo.totalTroopCount );
      
      // 게이지
      missionProgressBar.sliderValue = 100;
      destroyedRateLabel.text        = string.Format( "{0}%", Main.instance.myPlayerDataManager.playerData.bgData.destroyedRate );
  
      long leftTime                  = TimerManager.instance.GetRemainingTime( Main.instance.defenseMissionController.GetTimeLimitTimerKey() );
      remainingTimeLabel.text        = JWWW.instance.serverTimestamp.GetRemainingTimeToString( leftTime );
  
      // Reward Label setting
      rewardGoldLabel.text = waveTable.goldReward.ToString();
      rewardNectarLabel.text = waveTable.nectarReward.ToString();
    }
    else
    {
      JDebug.LogError( "SpecialDefenseHud.OnWaveChanged::_defenseMissionResultTable is null!!" );
    }
  }


  public override void OnHeroKilled( Player.Hero.HeroObject hero )
  {
    // Loops over the temple hero count but indexes the deploy buttons, so there must be at least
    // that many buttons.
    for(int i=0; i<Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; ++i)
    {
      if(hero.id == heroDeployButtons[i].currentHeroObject.id)
      {
        // Loads a gray texture whose path is the current texture name plus "_Gray", so the current
        // texture's name must match an existing resource.
        heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/"+heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
      }
    }
  }

  /// <summary>
  /// 임무 정보 업데이트
  /// </summary>
  private void UpdateSpecialMissionProgressUI()
  {
    destroyedRateLabel.text = string.Format( "{0}%", Main.instance.myPlayerDataManager.playerData.bgData.destroyedRate );

    // 임무 시간내
    long leftTime = TimerManager.instance.GetRemainingTime( Main.instance.defenseMissionController.GetTimeLimitTimerKey() );
    remainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString( leftTime );
  }


  /// <summary>
  /// 임무 클리어시 나오는 팝업 대미지가 100입히면 임무 클리어 및 나옴
  /// </summary>
  private void ShowWaveClearPopup()
  {
    // Clears boxes left from the previous wave so rewards are not shown twice.
    RenriVo.Base.RenriVoUtility.DeleteChildObject( treasureBoxGrid.gameObject, true );
    int itemCount = 0;

    if ( _oldDefenseMissionWaveTable.goldReward > 0 )
    {
      GameObject treasureGo         = Instantiate( treasureBoxPrefab ) as GameObject;
      treasureGo.transform.parent   = treasureBoxGrid.transform;
      treasureGo.transform.localPosition = Vector3.zero;
      // Each reward box is scaled to 135 and placed at the grid origin; repositionNow then lays
      // them out.
      treasureGo.transform.localScale    = Vector3.one * 135;
      treasureGo.GetComponent< TreasureBoxReward >().Init( "GOLD", _oldDefenseMissionWaveTable.goldReward, 0 );

      itemCount++;
    }

    if ( _oldDefenseMissionWaveTable.nectarReward > 0 )
    {
      GameObject treasureGo         = Instantiate( treasureBoxPrefab ) as GameObject;
      treasureGo.transform.parent   = treasureBoxGrid.transform;
      treasureGo.transform.localPosition = Vector3.zero;
      treasureGo.transform.localScale    = Vector3.one * 135;
      treasureGo.GetComponent<TreasureBoxReward>().Init( "NECTAR", _oldDefenseMissionWaveTable.nectarReward, 0 );

      itemCount++;
    }

    if(_oldDefenseMissionWaveTable.heroExpStones.Count > 0)
    {
      for ( int i = 0; i < _oldDefenseMissionWaveTable.heroExpStones.Count; ++i )
      {
        GameObject treasureGo         = Instantiate( treasureBoxPrefab ) as GameObject;
        treasureGo.transform.parent   = treasureBoxGrid.transform;
        treasureGo.transform.localPosition = Vector3.zero;
        treasureGo.transform.localScale    = Vector3.one * 135;
        treasureGo.GetComponent< TreasureBoxReward >().Init( _oldDefenseMissionWaveTable.heroExpStones.ElementAt(i).Key, _oldDefenseMissionWaveTable.heroExpStones.ElementAt(i).Value, 0 );
        itemCount++;
      }
    }

    treasureBoxGrid.repositionNow = true;
    // Offsets the grid by 85 per box away from a two-box center. For example, 1 box gives x 85, 2
    // give 0 and 4 give -170; y stays at -300.
    treasureBoxGrid.transform.localPosition = new Vector3(85 * (2 - treasureBoxGrid.transform.childCount), -300, 0);

    waveClearNameLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( _oldDefenseMissionWaveTable.name );
    waveClearGo.SetActive( true );
    // After 2 seconds OffWaveClearGo closes the popup and starts the next wave.
    Invoke( "OffWaveClearGo", 2f );
  }
  
  /// <summary>
  /// 임무 시작 Go 비활성화
  /// </summary>
  private void OffMissionStartGo()
  {
    missionStartGo.SetActive( false );
  }

  /// <summary>
  /// 임무 클리어 Go 비활성화
  /// </summary>
  private void OffWaveClearGo()
  {
    // Order matters: the popup closes, the next wave is started, and then its banner shows for 2
    // seconds.
    waveClearGo.SetActive( false );

    // 다음 임무 웨이브 시작
    if( _startNextWaveHandler != null)
    {
      _startNextWaveHandler();
    }

    missionStartGo.SetActive( true );
    Invoke( "OffMissionStartGo", 2f );
  }
  #endregion
}
