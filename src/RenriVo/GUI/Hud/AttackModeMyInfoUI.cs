/*
 * Keeps the attacking player's own HUD in step with the battle: resource totals that grow with
 * plundered loot and league bonus up to storage capacity, the destruction percentage and its
 * slider, earned stars, the win message, shield messages and league bonus pop-ups. InitUI resets
 * the cached _prev values to sentinels, loads storage capacities before resources, and loads the
 * league table last. Update then polls the player data every frame and redraws an element only
 * when its value differs from the cache. Which branch runs depends on the training and attack
 * controller states. The two shield message flags last one battle and are cleared by InitUI.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;
using Player.Obstacle;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem.Buttons;
using LocalizationSystem;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.Base;

namespace RenriVo.GUI.Hud
{
  public class AttackModeMyInfoUI : PlayerInfoUI
  {
    public SpeedUpButton speedUpButton;                    ///< 진격 버튼 (attackHud에 있는거 복사)
    public UILabel destoyedRateLabel;
    public UILabel destoyedRateTitleLabel;
    public UnityEngine.GameObject[] starUI;                ///< 별 UI
    public UnityEngine.GameObject winMessageGo;
    public UILabel winMessageLabel;
    
    public UnityEngine.GameObject leagueBonusDummyGo;      ///< 리그별 보너스 UI 생성될 Dummy GameObject
    [GameObjectWeakRef]
    public string leagueBonusPrefab;                       ///< 리그별 보너스 UI Prefab.
    
    private float _prevDestroyedRate = 0f;                 ///< 갱신전의 파괴율
    /// <summary>
    /// Star count last drawn; InitUI resets it to 0 so every star gained afterwards triggers a
    /// redraw.
    /// </summary>
    private int _prevStarCount = 0;
    /// <summary>
    /// These flags let each shield message appear at most once until InitUI clears them.
    /// </summary>
    private bool _12hourMsgShowed = false;
    private bool _16hourMsgShowed = false;
    /// <summary>
    /// Loaded at the end of InitUI; Update adds league bonus pop-ups only when it is non-null.
    /// </summary>
    private Player.Social.LeagueTable _leagueTable;        ///< 내 리그테이블 데이터
    
    
    #region 갱신들
    
    /// <summary>
    /// UI 갱신
    /// </summary>
    protected override void Update()
    {
      // Training battles track only destruction and stars. Resources and league bonus pop-ups
      // update only while the attack controller is in BATTLE, and gems only after a win or loss.
      if(Main.instance.trainingController.state == TrainingController.StateType.BATTLE)
      {
        //파괴율 갱신
        if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
        {
          _prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
          UpdateDestroyedRateUI(_prevDestroyedRate);
        }
        
        //별 갱신
        if(_prevStarCount != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle)
        {
          _prevStarCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
          UpdateStarUI(_prevStarCount);
          UpdateWinMessage(_prevStarCount); 
        }
      }
      else if(Main.instance.attackController.state == AttackController.StateType.BATTLE)
      {
        //골드 갱신
        int gainedGold = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalGold + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalLeagueBonusGold, _currentGoldCapacity);
        // The shown amount is own stock plus plundered loot plus league bonus, capped at storage:
        // 8000 + 3000 + 500 with a capacity of 10000 shows 10000. The bar's maximum uses
        // _prevGoldCapacity, which InitUI sets equal to the cap.
        if (_prevGold != gainedGold)
        {
          _prevGold = gainedGold;
          UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
        }
        
        //영양분 갱신
        int gainedNectar = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalNectar + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalLeagueBonusNectar, _currentNectarCapacity);
        if (_prevNectar != gainedNectar)
        {
          _prevNectar = gainedNectar;
          UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
        }
        
        //에테르 갱신
        int gainedAether = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalAether + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedAether + Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalLeagueBonusAether, _currentAetherCapacity);
        if (_prevAether != gainedAether)
        {
          _prevAether = gainedAether;
          UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
        }
        
        //파괴율 갱신
        if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
        {
          _prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
          UpdateDestroyedRateUI(_prevDestroyedRate);
        }
        
        //별 갱신
        if(_prevStarCount != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle)
        {
          _prevStarCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
          UpdateStarUI(_prevStarCount);
          // A league bonus pop-up is added only in ATTACK mode, for a positive star count, once
          // the league table has been loaded.
          UpdateWinMessage(_prevStarCount); 
          
          //리그 보너스 UI 추가.
          if(_prevStarCount > 0 && _leagueTable != null && Main.instance.gameMode == Main.GameModeType.ATTACK)
	          CreateLeagueBonusNubmer(_prevStarCount);
        }
      }
      else if(Main.instance.attackController.state == AttackController.StateType.WIN || Main.instance.attackController.state == AttackController.StateType.LOSE)
      {
        // After the battle ends, only the gem display is kept current.
        int currentGem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
        if(_prevGem != currentGem)
        {
          _prevGem = currentGem;
          UpdateGemUI(_prevGem);
        }
      }
    }
    
    /// <summary>
    /// 리그 보너스 자원수 생성.
    /// </summary>
    public void CreateLeagueBonusNubmer(int starCount)
    {
        // Nothing is created when the league table holds no bonus for any star count.
        if(_leagueTable.star1BonusList.Count == 0 && _leagueTable.star2BonusList.Count == 0 &&_leagueTable.star3BonusList.Count == 0)
            return;
        
        // The prefab is loaded by its stored name and spawned far off-screen. It is then
        // re-parented under the dummy with zero local position and unit scale, so it appears at
        // the dummy's spot and scale.
        var leagueBonusGo = Instantiate(RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>(leagueBonusPrefab), new Vector3(-1000f,-1000f,0f), Quaternion.identity) as GameObject;
        leagueBonusGo.transform.parent = leagueBonusDummyGo.transform;
        leagueBonusGo.transform.localPosition = Vector3.zero;
        leagueBonusGo.transform.localScale = Vector3.one;
        
        // 리그 보너스 숫자 UI.
        var leagueBonusScript = leagueBonusGo.GetComponentInChildren<UILeagueBonus>();
        
        // Each star count picks its own bonus list and passes its first two entries to Init, so a
        // non-empty list is expected to hold at least two values.
        switch(starCount)
        {
          case 1:
            if(_leagueTable.star1BonusList.Count > 0)
            {
              leagueBonusScript.Init(_leagueTable.star1BonusList[0], _leagueTable.star1BonusList[1]);
            }
            break;
            
          case 2:
            if(_leagueTable.star2BonusList.Count > 0)
            {
              leagueBonusScript.Init(_leagueTable.star2BonusList[0], _leagueTable.star2BonusList[1]);
            }
            break;
            
          case 3:
            if(_leagueTable.star3BonusList.Count > 0)
            {
              leagueBonusScript.Init(_leagueTable.star3BonusList[0], _leagueTable.star3BonusList[1]);
            }
            break;
        }
    }
    #endregion
    
    protected override void OnEnable()
    {
      base.OnEnable();
    }
    
    /// <summary>
    /// UI 초기화
    /// </summary>
    override protected void InitUI()
    {
      // -1 is a sentinel: the comparison below then differs for any non-negative rate, so the rate
      // is drawn on every initialization.
      _prevDestroyedRate = -1f;
      _prevStarCount = 0;
      
      #region 파괴율 초기화
      if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
      {
        _prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
        UpdateDestroyedRateUI(_prevDestroyedRate);
      }
      #endregion
      
      #region 골드 저장 용량 초기화
      // Capacities are loaded before resources because the bar updates below and in Update scale
      // against the cached capacity. _currentGoldCapacity also caps the amount Update shows.
      _currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
      if (_prevGoldCapacity != _currentGoldCapacity)
      {
        _prevGoldCapacity = _currentGoldCapacity;
        UpdateGoldMaxUI(_currentGoldCapacity);
      }
      #endregion
      
      #region 영양분 저장 용량 초기화
      _currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
      if (_prevNectarCapacity != _currentNectarCapacity)
      {
        _prevNectarCapacity = _currentNectarCapacity;
        UpdateNectarMaxUI(_currentNectarCapacity);
      }
      #endregion
      
      #region 에테르 저장 용량 초기화
      _currentAetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
      if (_prevAetherCapacity != _currentAetherCapacity)
      {
        _prevAetherCapacity = _currentAetherCapacity;
        UpdateAetherMaxUI(_currentAetherCapacity);
      }
      #endregion

      // Resetting the caches to -1 forces labels and bars to redraw even when an amount equals one
      // left from an earlier battle. The shield flags and the win message are reset here for the
      // new battle.
      _prevGold = -1;
      _prevNectar = -1;
      _prevAether = -1;
      _12hourMsgShowed = false;
      _16hourMsgShowed = false;
      winMessageGo.SetActive(false);
      
      #region 골드 초기화
      int myGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
      if (goldTween != null)
      {
        // The label under the tween object is set directly so the starting amount shows at once.
        // The label and bar are then redrawn from the cache.
        goldTween.GetComponentsInChildren<UILabel>(true)[0].text = myGold.ToString();
      }
      
      if (_prevGold != myGold)
      {
        _prevGold = myGold;
        UpdateGoldUI(_prevGold);
        UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
      }
      #endregion
      
      #region 영양분 초기화
      int myNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
      if (nectarTween != null)
      {
        nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = myNectar.ToString();
      }
      
      if (_prevNectar != myNectar)
      {
        _prevNectar = myNectar;
        UpdateNectarUI(_prevNectar);
        UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
      }
      #endregion
      
      #region 에테르 초기화
      int myAether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
      if (aetherTween != null)
      {
        aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = myAether.ToString();
      }
      
      if (_prevAether != myAether)
      {
        _prevAether = myAether;
        UpdateAetherUI(_prevAether);
        UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
      }
      #endregion
      
      #region 젬 초기화
      // Gems are redrawn here unconditionally; Update refreshes them only after the battle ends.
      UpdateGemUI(Main.instance.myPlayerDataManager.playerData.basicData.gem);
      #endregion
      
      #region 별 초기화
      // All stars are hidden here, since UpdateStarUI only ever turns them on.
      InitStarUI();
      #endregion
      
      #region 리그 보너스 테이블
      _leagueTable = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable();
	  #endregion
    }
    
    
    /// <summary>
    /// 자원 UI를 한꺼번에 갱신.
    /// </summary>
    public void SetResources(int gold, int nectar, int aether = 0)
    {
      // Draws the given amounts without updating the _prev caches. They stay on screen until
      // Update computes a total that differs from its cache.
      UpdateGoldUI(gold);
      UpdateGoldBarUI(gold, _prevGoldCapacity);
      
      UpdateNectarUI(nectar);
      UpdateNectarBarUI(nectar, _prevNectarCapacity);
      
      // Aether is skipped when zero or below, which is also the default, so two-argument calls
      // leave the aether display unchanged.
      if (aether > 0)
      {
        UpdateAetherUI(aether);
        UpdateAetherBarUI(aether, _prevAetherCapacity);
      }
    }
    
    /// <summary>
    /// 파괴율 갱신
    /// </summary>
    public void UpdateDestroyedRateUI(float destroyedRate)
    {
      if(Main.instance.gameMode == Main.GameModeType.TRAINING)
      {
        var trainingHud = NguiController.instance.trainingHud;
        if(trainingHud != null)
        {
          TrainingHud trainingHudScript = trainingHud.GetComponent<TrainingHud>();
          if(trainingHudScript!= null && trainingHudScript.destroyedRateBar != null)
          {
            // The slider reads the cached _prevDestroyedRate rather than the parameter, scaled
            // from percent to 0..1: 45 becomes 0.45. Both callers in this class pass that same
            // cache.
            trainingHudScript.destroyedRateBar.sliderValue = (_prevDestroyedRate / 100f);
          }
        }
      }
      else
      {
        var battleHud = NguiController.instance.attackHud;
        if(battleHud != null)
        {
          AttackHud battleHudScript = battleHud.GetComponent<AttackHud>();
          if(battleHudScript != null && battleHudScript.destroyedRateBar != null)
          {
            battleHudScript.destroyedRateBar.sliderValue = (_prevDestroyedRate / 100f);
          }
        }
      }
      
      if(destoyedRateLabel != null)
      {
        // The label shows the parameter as a percentage, so 45 gives "45%".
        destoyedRateLabel.text = string.Format("{0}%", destroyedRate);
      }
      
      if(Main.instance.gameMode == Main.GameModeType.ATTACK)
      {
        //40% 이상 또는 시청 파괴 시 방어막 메시지
		bool hasTownHall = false;
        
        // An opponent VIP grade of 3 or more selects the VIP wording for both shield messages.
        Player.Vip.VipData vipData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.vipData;
        int vipGrade = vipData.grade;
        
        List<BgObject> destroyedBgObjects = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.GetDestroyedBgObjects();
        // Scans every destroyed object of the opponent for a town hall; destroying one triggers
        // the first shield message on its own, at any rate.
        foreach (var destroyedBgObject in destroyedBgObjects)
        {
          if (destroyedBgObject.bgType == BgType.TOWNHALL)
            hasTownHall = true;
        }
        
      	if (destroyedRate >= 40f || (hasTownHall))
        {
          // The first message fires once when the rate reaches 40 or the town hall falls.
          // shield_40_time is formatted into the localized text, which is shown for 5 seconds.
          if (!_12hourMsgShowed)
          {
            _12hourMsgShowed = true;
            
            if (vipGrade >= 3)
            {
              string systemMessage = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.VipInfo_SystemMessage_Shield_Vip), ConfigDataTable.instance.shield_40_time);
              NguiController.instance.SystemMessage(systemMessage, 5.0f);
            }
            else
            {
              string systemMessage = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Shield), ConfigDataTable.instance.shield_40_time);
              NguiController.instance.SystemMessage(systemMessage, 5.0f);
            }
          }        
        }

        //90% 이상 파괴 시 방어막 메시지
        if (destroyedRate >= 90f && !_16hourMsgShowed)
        {
          // The 90 percent message has its own flag, so a single jump from below 40 to 90 or more
          // shows both messages in the same call.
          _16hourMsgShowed = true;
          
          if (vipGrade >= 3)
          {
            string systemMessage = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.VipInfo_SystemMessage_Shield_Vip), ConfigDataTable.instance.shield_90_time);
            NguiController.instance.SystemMessage(systemMessage, 5.0f);
          }
          else
          {
            string systemMessage = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Shield), ConfigDataTable.instance.shield_90_time);
            NguiController.instance.SystemMessage(systemMessage, 5.0f);
          }
        }
      }
    }
    
    /// <summary>
    /// 별 갱신
    /// </summary>
    private void UpdateStarUI(int gainedStarCount)
    {
      // Turns on stars 0 through count-1 and never turns any off, so the count must not exceed the
      // length of starUI.
      for (int i = 0; i < gainedStarCount; i++)
      {
        if(starUI[i].activeSelf == false)
        {
          starUI[i].SetActive(true);
        }
      }
      
      // Once the star count reaches the configured threshold, the speed-up button is unlocked.
      // Checking the lock sprite keeps SetSpeedUpAllowed from being called again for later stars.
      if(gainedStarCount >= ConfigDataTable.instance.speedUpAllowedStarCount)
      {
        if (speedUpButton != null && speedUpButton.lockSpriteGo.activeSelf)
        {
          speedUpButton.SetSpeedUpAllowed(true);
        }
      }
    }

    /// <summary>
    /// 별 개수에 따라서 승리 메시지 띄우기.
    /// </summary>
    private void UpdateWinMessage(int gainedStarCount)
    {
      // The message shows by default. Only an ATTACK-mode attack that is not a multi-search asks
      // battleData whether this star count qualifies.
      bool isWinWinningStreakMode = true;

      if(Main.instance.gameMode == Main.GameModeType.ATTACK && Main.instance.myPlayerDataManager.isMultiSearchAttack == false)
      {
        isWinWinningStreakMode = Main.instance.myPlayerDataManager.playerData.battleData.isWinWinningStreakMode(gainedStarCount);
      }

      if(isWinWinningStreakMode == true)
      {
        // Disabling and then enabling the object makes Unity run its components' OnDisable and
        // OnEnable again, so the message replays for each new star.
        winMessageGo.SetActive(false);
        winMessageGo.SetActive(true);

        // Star counts outside 1 to 3 keep the previous text.
        if(gainedStarCount == 1)
        {
          winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_FirstStar);
        }
        else if(gainedStarCount == 2)
        {
          winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_TwoStar);
        }
        else if(gainedStarCount == 3)
        {
          winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_ThreeStar);
        }
      }
    }

    protected void InitStarUI()
    {
      // Every element of starUI is expected to be assigned.
      for (int i = 0; i < starUI.Length; i++)
      {
        starUI[i].SetActive(false);
      }
    }
  	
  }
}
