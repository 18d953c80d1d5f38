/*
 * Shows the result screen of a guild attack once the guild attack controller has a server result,
 * then lets the player pay to revive dead troops or leave. Update polls each frame until the
 * result appears and then, once, computes the revival cost, fills in the destruction rate, score,
 * resources and hero experience, and picks a victory or defeat animation. A full destruction runs
 * AnimationEnd a second later; otherwise the back button opens the next-battle window with the
 * stored costs. The chosen handler spends or skips the cost and exits the guild attack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class GuildAttackResultWindow : BaseWindow
{
	/// <summary>
	/// Hidden on Close.
	/// </summary>
	public GameObject animationEndCallbackGo;

	public GameObject closeButton;
	public GameObject showAfterSelect;
	public Animator battleEndAnimator;
	public GameObject buttons;

	public GameObject obtainedResourcesGroup;
	public GameObject showInNormalBattle;


	public GameObject[] resultGo;
	public UILabel obtainedScore;
	public UILabel obtainedGold;
	public UILabel obtainedNectar;
	public AttackResultHeroComponent[] heroComponents;

	
	/// <summary>
	/// Undiscounted revival costs from CalcNextBattleCost; the gem figure is also what the
	/// analytics calls report.
	/// </summary>
	private int _totalNeedNectar;
	private int _totalNeedGem;

	/// <summary>
	/// Discounted costs offered in the next-battle window and spent by OnReviveTroops.
	/// </summary>
	private int _totalDiscountNeedNectar;
	private int _totalDiscountNeedGem;

	public UILabel destroyedRateLabel;
	public UISlider destroyedProgress;

    public GameObject everyPlayUI;

	/// <summary>
	/// Set once the result has been handled, so Update does its work a single time; Init clears it
	/// so a reopened window handles the next result.
	/// </summary>
	private bool _isAnimationEnd = false;
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		showAfterSelect.SetActive(false);
		_isAnimationEnd = false;
	}
	
	public override void Close()
	{
		base.Close();

		animationEndCallbackGo.SetActive(false);
	}

	void Update()
	{
		// attackResult stays null until the server answers, so the window keeps polling until
		// then.
		if(_isAnimationEnd == false && Main.instance.guildAttackController.attackResult != null)
		{
			_isAnimationEnd = true;
			GuildAttackController.GuildAttackResultServerParam result = Main.instance.guildAttackController.attackResult;

			// Must run before the back button is assigned, because OnClickReturnHomeButton reads
			// the costs it stores.
			CalcNextBattleCost();
			
			// UI 처리
			UpdateDestroyedRateUI(result.destruction_rate);
			
			// 100% 파괴면 더이상 진행 불가하도록 버튼 제거
			if (result.destruction_rate >= 100)
			{
				// 새 SceneUI로 옮겼기 때문에 여기서 수정하기에는 어려운 부분이 있으나, Escape버튼이 다시 이전 전투로 돌아가지 않게 처리하기 위해 여기서 핸들러를 초기화하도록 함
				Main.instance.backButtonAction = null;
				// 승리 후 딜레이
				battleEndAnimator.Play("VictoryDelay");
				// Calls AnimationEnd by name after one second, only on the 100% path.
				Invoke("AnimationEnd", 1.0f);
			}
			else
			{
				// On a partial destruction, back opens the revive-or-leave choice instead of the
				// normal back action.
				Main.instance.backButtonAction = OnClickReturnHomeButton;
				// 패배 후 딜레이
				battleEndAnimator.Play("DefeatDelay");
			}

			// 획득 자원 UI
			obtainedScore.text = result.score.ToString();

			// Run again in AnimationEnd, which rebuilds the hero rows from the same stored result.
			UpdateHeroExp(result);
			
			UpdateObtainedResources(result.finalGold, result.finalNectar );

			// Pushes the same final amounts into the attack HUD's own resource display.
			NguiController.instance.attackHud.GetComponent<AttackHud>().myInfo.GetComponent<AttackModeMyInfoUI>().SetResources(result.finalGold, result.finalNectar) ;
		}
	}
	
	/// <summary>
	/// 연출 종료
	/// </summary>
	void AnimationEnd()
	{
		// Already true from Update; setting it again changes nothing.
		_isAnimationEnd = true;

		showAfterSelect.SetActive(true);
		// Vector3.back is (0, 0, -1), so the buttons move to the local origin one unit toward the
		// camera.
		buttons.transform.localPosition = Vector3.back;

		showInNormalBattle.SetActive(true);

		UpdateHeroExp(Main.instance.guildAttackController.attackResult);
	}
	
	public void UpdateObtainedResources(int gold,int nectar)
	{
		// Negative amounts show as 0 and positive ones pass through unchanged.
		int tempGold = Mathf.Max(gold,0);
		int tempNectar = Mathf.Max(nectar,0);
		// 획득 자원
		obtainedGold.text = tempGold.ToString();
		obtainedNectar.text = tempNectar.ToString();
	}
	
	public void UpdateHeroExp(GuildAttackController.GuildAttackResultServerParam result)
	{
		// Experience each deployed hero had before the battle, keyed by hero ID; its keys give
		// both the hero order and the row order.
		var prevExpList		= Main.instance.guildAttackController.deployedHeroObjectExp;
		var heroData		= Main.instance.myPlayerDataManager.playerData.heroData;
		var heroList		= Main.instance.guildAttackController.deployedHeroObjectExp.Keys.ToList();
		
		int maxCount		= 0;	// 맥스 레벨인 용사의 수
		int additionalExp	= 0;	// 획득한 경험치 총합
		
		// First pass only gathers the total gain and the number of max-level heroes; rows are set
		// in the second pass.
		for (int i = 0; i < heroComponents.Count(); ++i)
		{
			// 현재 보유한 용사보다 이번 렌더링 할 위치가 클 수 있다
			if (i < heroList.Count)
			{
				// 이미 있는 용사
				var heroObject = heroData.GetHeroObjectByHeroID(heroList[i]);
				// Max-level heroes are counted but their gain still adds to additionalExp, so it
				// can be shared out later.
				if (heroObject.isMaxLevel)
				{
					++maxCount;
				}
				
				// 기존 경험치 계산
				int prevExp = prevExpList[heroList[i]];
				
				// 경험치를 획득해 결과 배열에 있는 Dictionary에 잘못된 키값이 있을수 있다
				if (result.deployedHeroExpList.ContainsKey(heroList[i]))
				{
					// 획득한 경험치 총합 계산
					int newExp	= result.deployedHeroExpList[heroList[i]];
					// Heroes absent from the server list add nothing, which matches treating their
					// experience as unchanged below.
					additionalExp += (newExp - prevExp);
				}
			}
		}
		
		// 레벨이 MAX이면 남은 용사 수로 나누어 풀게이지 차는 경험치 균등 배분
		var devidedEvenlyExp = 0;
		// If every hero is at max level, the share stays 0 and the division is skipped.
		if (heroList.Count - maxCount > 0)
		{
			// Even share of the total gain among heroes below max level, truncated. Example: 250
			// gained across 3 such heroes gives 83 each.
			devidedEvenlyExp = (int)(additionalExp / (float)(heroList.Count - maxCount));
		}
		
		// Each slot gets the hero at the same index; slots past the deployed heroes are hidden.
		for (int i = 0; i < heroComponents.Count(); ++i)
		{
			// 현재 보유한 용사보다 이번 렌더링 할 위치가 클 수 있다
			if (i < heroList.Count)
			{
				// 이미 있는 용사
				var heroObject = heroData.GetHeroObjectByHeroID(heroList[i]);
				int heroGrade = heroObject.heroProductTable.grade;
				
				// 기존 경험치 게이지
				int prevExp = prevExpList[heroList[i]];
				
				// Level before the battle, from the pre-battle experience and the hero's grade.
				int nowLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(heroGrade, prevExp);
				
				// 경험치를 획득해 결과 배열에(서버)에 있는 Dictionary에 잘못된 키값이 있을수 있다
				int updatedExp;
				int updatedLevel;
				if (result.deployedHeroExpList.ContainsKey(heroList[i]))
				{
					updatedExp = result.deployedHeroExpList[heroList[i]];
					updatedLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(heroGrade, updatedExp);
				}
				else
				{
					updatedExp	 = prevExp;
					updatedLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(heroGrade, prevExp);
				}
				
				// 풀 레벨인 경우에만 보너스 경험치를 강제로 채워준다
				int maxBonusExp =  (heroObject.isMaxLevel ? devidedEvenlyExp : 0);
				// Example: a max-level hero shows getExp 0 and maxBonusExp equal to the even
				// share; a hero going from 400 to 520 shows getExp 120 and no bonus.
				int getExp			= (heroObject.isMaxLevel ? 0 : (updatedExp - prevExp));
				
				// 용사 정보 초기화
				heroComponents[i].gameObject.SetActive(true);
				heroComponents[i].Init (heroObject, nowLevel, prevExp, updatedLevel, updatedExp, maxBonusExp, getExp);
			}
			else
			{
				// 용사가 존재하지 않으면 비활성화
				heroComponents[i].gameObject.SetActive(false);
			}
		}
	}

	public void UpdateDestroyedRateUI(int destroyedRate)
	{
		// Only the top is clamped; 100 or less passes through.
		if(destroyedRate > 100)
			destroyedRate = 100;

		destroyedRateLabel.text = destroyedRate.ToString() + "%";
		// Maps percent to the slider's 0–1 range, e.g. 75 gives 0.75.
		destroyedProgress.sliderValue = (float)destroyedRate * 0.01f;
	}

	public void UpdateResultUI(int stars)
	{
		if(stars > 0)
		{
			// Any positive star count counts as a victory; 0 or fewer shows the defeat object.
			resultGo[0].SetActive(true); // Victory
			resultGo[1].SetActive(false); // Defeat
		}
		else
		{
			resultGo[0].SetActive(false); // Victory
			resultGo[1].SetActive(true); // Defeat
		}
	}
	
	/// <summary>
	/// Coroutine: shows the close button after half a second.
	/// </summary>
	public System.Collections.IEnumerator ActivateButtons()
	{
		yield return new WaitForSeconds(0.5f);

		closeButton.SetActive(true);
	}

	/// <summary>
	/// Coroutine: hides the close button at once and ends without waiting.
	/// </summary>
	public System.Collections.IEnumerator DeactivateButtons()
	{
		closeButton.SetActive(false);

		yield break;
	}
	
	void OnClickReturnHomeButton()
	{
		GuildAttackNextBattleWindow.InitArguments arg = new GuildAttackNextBattleWindow.InitArguments();
		
		string title = null;
		string description = null;
		string withoutReviveTroopText = null;
		
		title = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarNextBattleWindow_Title);
		description = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarNextBattleWindow_Desc);
		withoutReviveTroopText = LocalizationSystem.LocalizationTable.instance.GetString(
			LocalizationSystem.LocalizationType.GuildWarNextBattleWindow_ReturnWithRevival);
		
		// Both full and discounted prices go to the window; OnReviveTroops spends the discounted
		// ones.
		arg.gem = _totalNeedGem;
		arg.discountGem = _totalDiscountNeedGem;
		arg.nectar = _totalNeedNectar;
		arg.discountNectar = _totalDiscountNeedNectar;

		// The first handler gets an object that OnReviveTroops casts to bool to decide whether a
		// revive item is used.
		arg.firstButtonClickHandler = OnReviveTroops;
		arg.secondButtonClickHandler = OnCancelReviveHeroesAndTroops;
		arg.isReviveItemChecked = false;
		arg.windowType = GuildAttackNextBattleWindow.WindowType.GUILD_BATTLE_RESULT;
		WindowManager.instance.PushWindow<GuildAttackNextBattleWindow>(arg, true);
	}

	void CalcNextBattleCost()
	{
		// The discounted fields are not reset here because both are overwritten below.
		_totalNeedGem = _totalNeedNectar = 0;
		int worktime = 0;
		
		if(Main.instance.currentBattleController.deadTroopObjects != null)
		{
			foreach(Player.Troop.TroopObject troop in Main.instance.currentBattleController.deadTroopObjects)
			{
				if (troop.isExternal == true)
				{	
					// 감옥갇힌 트룹은 포함시키지 않는다(서버에서 시키지 않기 때문에)
				}
				else
				{
					// Donated troops are left out, so they add neither nectar nor time.
					if(troop.troopType == Player.Troop.TroopType.DONATION)
						continue;
					
					_totalNeedNectar += troop.troopProductTable.trainNectar;

					// Train times are summed and turned into gems as one total instead of per
					// troop.
					worktime += troop.troopProductTable.trainTime;
				}
			}
		}

		// Cast to int, so any fraction of a gem from CalculateGemByTime is dropped.
		_totalNeedGem += (int)Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(worktime);
		
		// The discounted values are the ones compared with the player's nectar below and are
		// what OnReviveTroops actually spends.
		_totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalNeedGem, ConfigDataTable.instance.nextBattleGemDiscountRate);
		_totalDiscountNeedNectar = EventManager.instance.CalcDiscountedValue(_totalNeedNectar, ConfigDataTable.instance.nextBattleNectarDiscountRate);

		// #23078 [클라] 넥타르 보유량이 소지가능넥타르양보다 범해버릴경우
		if (_totalDiscountNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
		{
			// 초과 되어버린 양
			int exceedNectar = (_totalDiscountNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar);
			
			// 다이아로 대체해줌
			_totalDiscountNeedNectar -= exceedNectar;
			// Example: 1000 nectar needed with 700 held leaves 700 nectar, and the 300 extra
			// becomes gems through CalcResourceToGem.
			_totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(exceedNectar, NguiController.CostType.NECTAR);
		}
	}
	
	private void OnReviveTroops(object arg)
	{
		// Input is re-enabled first so the window works again whichever branch runs.
		SetTouchEnable(true);

		Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

		// 예외처리
		var doReviveTroops = (bool)arg;
		// The cast throws if arg is not a boxed bool.
		if (doReviveTroops)
		{
			if (playerData.basicData.reviveItemCount > 0)
			{
				// A revive item removes the gem cost entirely, the undiscounted figure too, so no
				// gem use is tracked below.
				_totalNeedGem = 0;
				_totalDiscountNeedGem = 0;
				
				Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount -= 1;
			}
		}
		
		// Only the discounted gem price is checked; the nectar price was already capped to what
		// the player holds in CalcNextBattleCost.
		if(_totalDiscountNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
		{
			playerData.bgData.SpendNectar(_totalDiscountNeedNectar);
			playerData.basicData.UseGem(_totalDiscountNeedGem);

			EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
			
			if(_totalNeedGem > 0)
			{
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalNeedGem, appliedEvent.eventId);
			}
			
			// Both calls report the undiscounted gem figure, which is 0 after a revive item.
			FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalNeedGem);
			FiveRocksManager.instance.TrackNextBattleRightNowWithUsedGem(FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.ATTACK, _totalNeedGem);
			
			// Restores the troop data from its saved snapshot, giving back the troops lost in the
			// battle.
			playerData.troopData.LoadSnapshot();

			// A non-zero Trojan Horse housing space marks the cached Trojan Horse building as
			// rebuilt, if one is cached.
			if (playerData.troopData.trojanHorseHousingSpace > 0)
			{
				Player.Bg.BgTrojanHorse trojanHorse = playerData.bgData.cachedTrojanHorse;
				if (trojanHorse != null) trojanHorse.isRebuilt = true;
			}
			
			NetworkManager.instance.RequestActionLogImmediateBattle(doReviveTroops);
			
			// Leaving the attack follows a successful revival; the else branch leaves through
			// OnClickOk instead.
			Main.instance.guildAttackController.Exit();
		}
		else
		{
			OneButtonPopup.InitArguments popupArgs2;
			popupArgs2 = new OneButtonPopup.InitArguments();
			popupArgs2.titleText	 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_NeedGemTitle);
			popupArgs2.descText		 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_NeedGemDesc);
			
			popupArgs2.buttonText		= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			popupArgs2.buttonClickHandler = OnClickOk;
			popupArgs2.buttonArg		 = null;
			popupArgs2.resourceType		 = BasePopup.ResourceType.NONE;

            // [BIACSS-409] 다이아 부족, 구매팝업을 비활성시킨다 (팝업이 겹쳐서 나오니까)
            popupArgs2.disableClose = true;
            // The popup's only button leads to OnClickOk, which also exits without reviving.
            PopupManager.instance.Enqueue<OneButtonPopup>	(popupArgs2);
		}
	}
	
	private void OnCancelReviveHeroesAndTroops(object arg)
	{
		// Nothing is spent on this path.
		SetTouchEnable(true);

		Main.instance.guildAttackController.Exit();
	}

	public void OnClickOk(object arg)
	{
		// Flags fever mode as already seen before leaving.
		if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
		{
			// 나가는 타이밍이 늦어 OnSuccess_Logout()를 통한 Dialog가 과도하게 오버랩되는 경우가 있다.
			Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
		}

        // Removes the gem-shortage popup before exiting.
        PopupManager.instance.Dequeue();

        Main.instance.guildAttackController.Exit();
    }
	
	public void SetTouchEnable(bool isEnable)
	{
        // Passing true includes buttons on inactive children, so hidden buttons are switched too.
        UIImageButton[] allButtons = GetComponentsInChildren<UIImageButton>(true);

		foreach(UIImageButton button in allButtons)
		{
			button.isEnabled = isEnable;
		}
	}
}
