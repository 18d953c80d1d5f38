/*
 * Shows the outcome of an attack battle: stars, destroyed rate, trophies, plundered gold and
 * nectar with event bonuses, hero experience gains, and the cost of fighting again right away.
 * Init resets or restores the UI, reads event and VIP state, and starts InitCoroutine, which
 * prices the next battle and plays the victory or defeat animation. Once AnimationEnd has set its
 * flag and the attack controller holds the server result, Update fills in the rewards exactly once
 * and may spawn the treasure box; EndOpeningBox then swaps to the after-selection view. The stored
 * InitArguments persist between Init calls, so a window reopened after the box step skips the
 * intro animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BattleController;

using ZALLELOR;
using ZALLELOR.FSM;
using LocalizationSystem;
using Player.Hero;
using Player.Bg;
using Player.Troop;

/// <summary>
/// Most work runs on the main thread through Unity callbacks and reads shared state from
/// Main.instance, chiefly the player data and the attack controller.
/// </summary>
public class AttackBattleResultWindow : BaseWindow
{
	private const float MINMULTIPLY = 1.5f;
	private const float MAXMULTIPLY = 1.5f;
	private const float MAXPRICE = 50000.0f;
	private const float MINPRICE = 25.0f;
	
	public GameObject treasureBoxPrefab;
	public GameObject rewardOneMoreButton;
	public UILabel rewardPriceLabel;
    public GameObject rewardButtonParent;
    public UILabel vipLabel;
	
	public GameObject animationEndCallbackGo;
	
	public GameObject closeButton;
	public GameObject nextBattleButton;
	
	public GameObject showAfterSelect;
	public GameObject showBeforeSelect;
	
	public Animator battleEndAnimator;
	public GameObject buttons;
	
	public GameObject obtainedResourcesGroup;
	public GameObject showInNormalBattle;
	public GameObject[] resultGo;
	
	public UILabel obtainedTrophy;
	
	public UILabel obtainedGold;
	public UILabel obtainedNectar;
	
	public UILabel obtainedGoldByLeague;
	public UILabel obtainedNectarByLeague;
	
	public GameObject rewardComponentPrefab;
	public UIGrid rewardGrid;
	
	public Animator bonusAnimationController;
	public UILabel bonusDescription;
	
	public AttackResultHeroComponent[] heroComponents;
	
	public UILabel nextBattleLabel;
	
	public GameObject nextFeverEffectGo;
	public GameObject homeFeverEffectGo;
	
	public GameObject remainingReviveItemCountGo;
	public UILabel remainingReviveItemCountLabel;
	
	public UILabel destroyedRateLabel;
	
	public GameObject[] starsGo;
    
    public GameObject discountEventGo;
    public UILabel discountEventLabel;
    
    public GameObject resourceBonusBattleEventGo;
    public GameObject heroExpBonusBattleEventGo;
    public UILabel bonusBattleLabel;
    public UILabel bonusGoldLabel;
    public UILabel bonusNectarLabel;
    public UILabel bonusExpLabel;

    public GameObject everyPlayUI;

	/// <summary>
	/// Arguments passed to Init; gold and nectar may be negative and are clamped to zero only when
	/// displayed.
	/// </summary>
	public class InitArguments
	{
        /// <summary>
        /// Decides the win path: treasure box, star animation and the back button being disabled
        /// until the box is opened.
        /// </summary>
        public bool alreadyWin;
		
        public int gold;
        public int nectar;
        public int trophy;
        public int destroyedRate;
        public int starCount;
		public bool isRevengeBattle;
		/// <summary>
		/// Set to true by Update once the reward step has run, and read by Init on the next call to
		/// choose between a fresh intro and restoring the finished state.
		/// </summary>
		public bool isOpened;
	}
	
	/// <summary>
	/// Kept between Init calls and replaced with a new instance only on leaving the battle or
	/// starting the next one, which clears isOpened for the next result.
	/// </summary>
	private InitArguments _initArguments = new InitArguments();

    /// <summary>
    /// Next-battle costs filled by CalcNextBattleCost; the discounted ones are what is actually
    /// charged in OnReviveHeroesAndTroops.
    /// </summary>
    private int _totalNeedNectar;
    private int _totalNeedGem;
    private int _totalDiscountNeedNectar;
    private int _totalDiscountNeedGem;
	
	/// <summary>
	/// The spawned treasure box instance; non-null only between ActivateThreeTreasureBox and
	/// EndOpeningBox, which also keeps a second box from being spawned.
	/// </summary>
	private GameObject _threeTreasureBox;
	/// <summary>
	/// Raised by AnimationEnd and cleared by Update when it consumes it, so the result UI is filled
	/// once per raise.
	/// </summary>
	private bool _isAnimationEnd = false;
	
	private bool _isRevengeBattle = false;
    
    /// <summary>
    /// Event lookups cached in Init and SetEvent; an eventId of null means that event is not
    /// running.
    /// </summary>
    private EventManager.appliedEventInfo _discountGemEventInfo;
    private EventManager.appliedEventInfo goldBonusEventInfo;
    private EventManager.appliedEventInfo nectarBonusEventInfo;
    private EventManager.appliedEventInfo heroExpBonusEventInfo;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		// Any other argument type leaves the window with only the base initialization done.
		if(!(windowInitArg is InitArguments))
		{
			return;
		}
		
		// Tests the stored arguments from the previous call, not the new ones, so a first open
		// takes this branch while a reopen after the box step keeps the old arguments.
		if(!_initArguments.isOpened)
		{
			InitStarUI();
			
			// Must happen before SetEvent and InitCoroutine, which read gold, nectar, stars and
			// the win flag from it.
			_initArguments = (InitArguments)windowInitArg;
			
			showBeforeSelect.SetActive(false);
			showAfterSelect.SetActive(false);
			
			ResetWinReward();
		}
		else
		{
			// On a reopen, each star animator and the bonus animator jump to normalized time 1.0,
			// the end of the state, so no intro plays again.
			for(int i = 0; i < starsGo.Length; i++)
			{
				starsGo[i].GetComponent<Animator>().Play("New State", 0, 1.0f);
				
				bonusAnimationController.Play("Bonus", 0, 1.0f);
			}
		}
		
		_isAnimationEnd = false;
		_isRevengeBattle = _initArguments.isRevengeBattle;
		
		if(_isRevengeBattle)
		{
			nextBattleLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_NextButton);
		}
		else
		{
			nextBattleLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_NextBattle);
		}
			
		
		nextFeverEffectGo.SetActive(false);
		homeFeverEffectGo.SetActive(false);
		
		// The revive item notice needs both at least one item and membership in a guild (guildUid
		// above zero).
		remainingReviveItemCountGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 &&
			                                 Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);
		
        if(remainingReviveItemCountGo.activeSelf)
        {
		    remainingReviveItemCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_ReviveDesc), Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount);
        }
        
        discountEventGo.SetActive(false);
        resourceBonusBattleEventGo.SetActive(false);
        heroExpBonusBattleEventGo.SetActive(false);
        
        bonusGoldLabel.gameObject.SetActive(false);
        bonusNectarLabel.gameObject.SetActive(false);
        
        Player.Vip.VipRewardTable vipRewardTable = Player.Vip.VipTable.instance.GetVipRewardTable(Main.instance.myPlayerDataManager.playerData.vipData.grade);
        // Shown only when the VIP effect is on, the grade has a reward table and that table grants
        // a box discount above zero.
        vipLabel.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.battleRewardBoxDiscount > 0);
        
        if(vipLabel.gameObject.activeSelf)
        {
            vipLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.VipInfo_Level);
        }
        
        //EVENT!
        goldBonusEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, "GOLD");
        // Fetched before SetEvent, which reads all three to show the bonus labels.
        nectarBonusEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, "NECTAR");
        heroExpBonusEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, "HEROEXP");

        SetEvent();

		// StartCoroutine runs the first step at once, so CalcNextBattleCost already sees the
		// discount event that SetEvent just loaded.
		StartCoroutine(InitCoroutine(windowInitArg));
	}

	/// <summary>
	/// Does all of its work in the first step; the final two-second wait has nothing after it.
	/// </summary>
	private IEnumerator InitCoroutine(object arg)
	{
		UpdateResultUI(_initArguments.starCount);

        CalcNextBattleCost();
        
        // Red means the discounted gem cost of fighting again exceeds the player's current gems.
        if(_totalDiscountNeedGem > Main.instance.myPlayerDataManager.playerData.basicData.gem)
        {
            nextBattleLabel.color = new Color(1, 0, 0);
        }
        else
        {
            nextBattleLabel.color = new Color(1, 1, 1);
        }
        
        UpdateDestroyedRateUI(_initArguments.destroyedRate);       

		AnimatorStateInfo stateInfo = battleEndAnimator.GetCurrentAnimatorStateInfo(0);

		if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
		{
			FiveRocksManager.instance.TrackAttackResult(FiveRocksManager.PARAM_ATTACK_TYPE.FEVER_MODE, _initArguments.alreadyWin);
		}
		else
		{
			FiveRocksManager.instance.TrackAttackResult(FiveRocksManager.PARAM_ATTACK_TYPE.NORMAL, _initArguments.alreadyWin);
		}

		FiveRocksManager.instance.SetUserTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);

		// The intro animation and back button setup run only on a first open.
		if(!_initArguments.isOpened)
		{
			if(_initArguments.alreadyWin)
			{
				// With no back button action, the player cannot leave until EndOpeningBox sets one
				// after the box step.
				Main.instance.backButtonAction = null;
				
				int idNum = _initArguments.starCount;
				// The animator flag follows the star count, for example 3 stars sets "Star3".
				string idString = "Star" + idNum.ToString();
				battleEndAnimator.SetBool(idString, true);
				battleEndAnimator.Play("VictoryDelay");
                
                if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
                {
                    // A three-star win in fever mode stores SHOW_REVIEW = 1 and saves player prefs
                    // immediately.
                    if(_initArguments.starCount == 3)
                    {
                        PlayerPrefs.SetInt("SHOW_REVIEW", 1);
                        PlayerPrefs.Save();
                    }
                }
                	
				bonusDescription.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				// A defeat has no treasure box step, so the back button can return home at once.
				Main.instance.backButtonAction = new Main.BackButtonAction(OnClickReturnHomeButton);
				
				battleEndAnimator.Play("DefeatDelay");

				bonusDescription.transform.parent.gameObject.SetActive(false);
			}
		}

		Main.instance.attackController.isSceneChangeAllowed = true;

		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// Spawns the box only for a win, only while the before-selection view is active, and only when
	/// none exists, so repeated calls create at most one.
	/// </summary>
	private void ActivateThreeTreasureBox(bool alreadyWin, AttackController.AttackResultServerParam param)
	{
		if(alreadyWin && showBeforeSelect.activeSelf && _threeTreasureBox == null)
		{
			_threeTreasureBox = Instantiate(treasureBoxPrefab) as GameObject;
			_threeTreasureBox.transform.parent = showBeforeSelect.transform;
			_threeTreasureBox.transform.localScale = Vector3.one * 300.0f;
			_threeTreasureBox.transform.localPosition = Vector3.zero;
			// The box receives the reward list from the server result.
			_threeTreasureBox.GetComponent<ThreeTreasureBox>().Init(param.rewards);
		}
	}
	
	public override void Close()
	{
		base.Close();
		
		// Hides this object along with the window.
		animationEndCallbackGo.SetActive(false);
	}

	/// <summary>
	/// Polls every frame until both the animation-end flag and the server attack result exist, then
	/// fills the result UI in a single pass.
	/// </summary>
	private void Update()
	{
		if(_isAnimationEnd && Main.instance.attackController.attackResult != null)
		{
			_isAnimationEnd = false;
			
			// The server's trophy change replaces the value passed to Init.
			_initArguments.trophy = Main.instance.attackController.attackResult.trophyToAdd;
			
			// The before-selection view is shown only for a win whose box step has not run; every
			// other case shows the after-selection view.
			showBeforeSelect.SetActive(_initArguments.alreadyWin && _initArguments.isOpened == false);
			showAfterSelect.SetActive(_initArguments.alreadyWin == false || _initArguments.isOpened == true);
			
			if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
			{
				nextFeverEffectGo.SetActive(true);
				
				// The home fever effect is shown only when fever mode is on now but was off before
				// this battle.
				if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode == false)
				{
					homeFeverEffectGo.SetActive(true);
				}
			}
			
			if(_initArguments.alreadyWin)
			{
				rewardPriceLabel.text = CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel).ToString();
			}

			// The box is spawned before isOpened is set to true, since ActivateThreeTreasureBox
			// needs showBeforeSelect, which was just activated from the old false value.
			if(_initArguments.isOpened == false)
			{
				ActivateThreeTreasureBox(_initArguments.alreadyWin, Main.instance.attackController.attackResult);
				_initArguments.isOpened = true;
			}
				
			SetResultWindow(_initArguments.gold, _initArguments.nectar);

            if(everyPlayUI != null && EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayUI.SetActive(true);
            }

			buttons.transform.localPosition = Vector3.back;
			nextBattleButton.SetActive(true);
			
			showInNormalBattle.SetActive(true);

			// UpdateObtainedTrophy applies the change to the player's trophy total, so it runs
			// only once per result through this guard.
			UpdateObtainedTrophy(_initArguments.trophy);
			UpdateHeroExp(Main.instance.attackController.attackResult);
			
			NguiController.instance.attackHud.GetComponent<AttackHud>().myInfo.GetComponent<AttackModeMyInfoUI>().SetResources(Main.instance.attackController.attackResult.finalGold, Main.instance.attackController.attackResult.finalNectar);

			rewardOneMoreButton.SetActive(true);
			rewardButtonParent.SetActive(false);
			rewardButtonParent.transform.localPosition = Vector3.back;
		}
	}
	
	private void SetResultWindow(int gold, int nectar)
	{
		UpdateObtainedResources(gold, nectar);
	}
	
	/// <summary>
	/// Only sets the flag; Update does the work once the server result is also present.
	/// </summary>
	private void AnimationEnd()
	{
		_isAnimationEnd = true;
	}

	/// <summary>
	/// Clamps the defender's town hall level into the config list and returns that entry, with the
	/// VIP box discount applied when the VIP effect is on. Example: with 10 entries, level 12
	/// becomes 10 (index 9) and level 0 becomes 1 (index 0).
	/// </summary>
	private int CalcOpenPrice(int townhallLevel)
	{
		if(townhallLevel >= ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel.Count)
		{
			townhallLevel = ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel.Count;
		}
		else if(townhallLevel < 1)
		{
			townhallLevel = 1;
		}
		
		int openPriceValue = ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel[townhallLevel - 1];
		
		//vip Event~
		Player.Vip.VipRewardTable vipRewardTable = Player.Vip.VipTable.instance.GetVipRewardTable(Main.instance.myPlayerDataManager.playerData.vipData.grade);

		if(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn && vipRewardTable != null)
		{
			return EventManager.instance.CalcDiscountedValue(openPriceValue, vipRewardTable.battleRewardBoxDiscount);
		}
		else
		{
			return openPriceValue;
		}
		
		
	}

	/// <summary>
	/// Asks the player to confirm spending gems on another box; the first button shows the price
	/// and calls DidClickOpenBox, the second only closes the popup.
	/// </summary>
	private void OpenOneMoreBox()
	{
		int openPrice = CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel);
		
		TwoButtonPopup.InitArguments argument;
		argument = new TwoButtonPopup.InitArguments();

		argument.titleText = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Title);
		argument.descText = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Desc);
		argument.firstButtonArg = null;
		argument.firstButtonClickHandler = DidClickOpenBox;
		argument.firstButtonText = openPrice.ToString();
		argument.secondButtonArg = null;
		argument.secondButtonClickHandler = ClosePopup;
		argument.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        argument.disableClose = true;
        argument.resourceType = BasePopup.ResourceType.GEM;
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(argument);
	}

	/// <summary>
	/// The popup is dequeued first so it closes whether or not the purchase succeeds.
	/// </summary>
	private void DidClickOpenBox(object arg)
	{
		PopupManager.instance.Dequeue();

		// If UseGem fails the box is not opened and nothing is tracked; the price is recomputed
		// here, so it reflects VIP state at click time.
		if(!Main.instance.myPlayerDataManager.playerData.basicData.UseGem(CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel)))
		{
			return;
		}

		FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.OPEN_BOX_ONE_MORE, CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel));

		_threeTreasureBox.GetComponent<ThreeTreasureBox>().OpenOneMoreBox();
	}

	private void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Ends the box step: switches to the after-selection view, removes the box, shows any
	/// end-of-attack bonus text and re-enables the back button to return home.
	/// </summary>
	public void EndOpeningBox()
	{
		showBeforeSelect.SetActive(false);
		showAfterSelect.SetActive(true);
		
		if(_threeTreasureBox != null)
		{
			// Detaching first takes the box off the view at once, since Destroy removes the object
			// only at the end of the frame.
			_threeTreasureBox.transform.parent = null;
			Destroy(_threeTreasureBox);
		}
			
		if(Main.instance.attackController.attackResult.eventType != BattleController.EventType.NONE)
		{
			bonusDescription.transform.parent.gameObject.SetActive(true);
		
			switch(Main.instance.attackController.attackResult.eventType)
			{
			// Shows half of the enemy's plundered totals, truncated to int; for example 1001 gold
			// shows as 500.
			case BattleController.EventType.AttackEndBonus_Resource1Half:
				bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()), 
					(int)(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold * 0.5f),
					(int)(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar * 0.5f));
				break;
			case BattleController.EventType.AttackEndBonus_Resource2:
				bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()), 
					Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold,
					Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar);
				break;
			default:
				// Other event types use their enum name as the localization key with no arguments.
				bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()));
				break;
			}
			
			bonusAnimationController.SetBool("Bonus", true);
		}
        else
        {
            bonusDescription.transform.parent.gameObject.SetActive(false);
        }
		
		Main.instance.backButtonAction = new Main.BackButtonAction(OnClickReturnHomeButton);
	}

	/// <summary>
	/// Removes every previously added reward entry from the grid, including inactive ones.
	/// </summary>
	public void ResetWinReward()
	{
		int num = 0;
		
		Transform[] children = rewardGrid.GetComponentsInChildren<Transform>(true);
		foreach(Transform child in children)
		{
			num++;
			
			// The first transform returned is the grid's own, which must stay; every later one,
			// nested children included, is detached and destroyed.
			if(num == 1)
			{
				continue;
			}
			
			child.parent = null;
			Destroy(child.gameObject);
		}
			
	}
	
	
	/// <summary>
	/// Adds one reward entry under the grid with a neutral local transform and asks the grid to lay
	/// itself out again.
	/// </summary>
	public void AddWinReward(AttackController.AttackReward reward)
	{
		GameObject go = Instantiate (rewardComponentPrefab) as GameObject;
		RewardComponent rewardComponent = go.GetComponent <RewardComponent>();
		
		rewardComponent.transform.parent = rewardGrid.transform;
		rewardComponent.transform.localPosition = Vector3.zero;
		rewardComponent.transform.localEulerAngles = Vector3.zero;
		rewardComponent.transform.localScale = Vector3.one;
		
		rewardComponent.Init(reward);

		rewardGrid.repositionNow = true;
	}
	
	public void UpdateObtainedResources(int gold, int nectar)
	{
        // Negative amounts display as zero, and the event bonus is then computed on the clamped
        // value.
        int calcGoldValue = Mathf.Max(gold, 0);
        int calcNectarValue = Mathf.Max(nectar, 0);
        
		// The label shows the base amount plus the event bonus; with no gold event the bonus comes
		// from the rate in an empty event info.
		obtainedGold.text = (calcGoldValue + EventManager.instance.CalcMultipliedValue(calcGoldValue, goldBonusEventInfo.rate)).ToString();
		obtainedNectar.text = (calcNectarValue + EventManager.instance.CalcMultipliedValue(calcNectarValue, nectarBonusEventInfo.rate)).ToString();
	}
	
	/// <summary>
	/// Displays the trophy change, applies it to the player's total and reports the new total to
	/// the leaderboard of the current store.
	/// </summary>
	public void UpdateObtainedTrophy(int trophy)
	{
		obtainedTrophy.text = trophy.ToString();

		Main.instance.myPlayerDataManager.playerData.basicData.ChangeTrophy(trophy);
		
		switch(ZALLELOR.instance.myIni.marketType)
		{
		case MyIni.MarketType.APPSTORE_GLOBAL:
			GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GameCenter, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
			break;
		case MyIni.MarketType.GOOGLE_GLOBAL:
			GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GooglePlay, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
			break;
		// Facebook canvas builds report nothing, and so does any market type not listed.
		case MyIni.MarketType.FACEBOOK_CANVAS:
			break;
		}

	}
	
	/// <summary>
	/// Two passes over the deployed heroes in dictionary key order, one hero per component slot:
	/// the first sums experience gained and counts max-level heroes, the second fills each slot.
	/// Heroes beyond the number of slots are skipped, and unused slots are hidden.
	/// </summary>
	public void UpdateHeroExp(AttackController.AttackResultServerParam result)
	{
		Dictionary<string, int> deployedHeroObjectExp = Main.instance.attackController.deployedHeroObjectExp;
		
		Player.Hero.HeroData itHeroData = Main.instance.myPlayerDataManager.playerData.heroData;
		
		var deployedHeroObjectKeys = Main.instance.attackController.deployedHeroObjectExp.Keys.ToList();
		
		//보너스 계산
		int maxLevelHeroCount = 0;
		int totalExpAddValue = 0;
		
		for(int i = 0; i < heroComponents.Count(); i++)
		{
			if(i < deployedHeroObjectKeys.Count)
			{
				// The first pass only counts heroes that have a slot, while the average below
				// divides by all deployed heroes.
				Player.Hero.HeroObject itHero = itHeroData.GetHeroObjectByHeroID(deployedHeroObjectKeys[i]);
			
				if(itHero.isMaxLevel)
				{
					maxLevelHeroCount++;
				}
				
				int currentExp = deployedHeroObjectExp[deployedHeroObjectKeys[i]];
				
				if(result.deployedHeroExpList.ContainsKey(deployedHeroObjectKeys[i]))
				{
					int goalExp = result.deployedHeroExpList[deployedHeroObjectKeys[i]];
					
					// The gain of max-level heroes is added to the total as well, and is then
					// spread over the heroes below max level.
					totalExpAddValue += goalExp - currentExp;
				}
			}
		}
		
		int averageBonusExp = 0;
		if(deployedHeroObjectKeys.Count - maxLevelHeroCount > 0)
		{
			// The average over heroes below max level is truncated. Example: 10 total over 3 such
			// heroes gives 3. Max-level heroes show this average as bonus experience; other heroes
			// show their own gain.
			averageBonusExp = (int)((float)totalExpAddValue / (float)(deployedHeroObjectKeys.Count - maxLevelHeroCount));
		}
		
		for(int i = 0; i < heroComponents.Count(); i++)
		{
			if(i < deployedHeroObjectKeys.Count)
			{
				Player.Hero.HeroObject itHero = itHeroData.GetHeroObjectByHeroID(deployedHeroObjectKeys[i]);
			
				int itHeroGrade = itHero.heroProductTable.grade;
				int currentExp = deployedHeroObjectExp[deployedHeroObjectKeys[i]];
				
				int currentLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(itHeroGrade, currentExp);
				
				int goalExp = 0;
				int goalLevel = 0;
				
				if(result.deployedHeroExpList.ContainsKey(deployedHeroObjectKeys[i]))
				{
					goalExp = result.deployedHeroExpList[deployedHeroObjectKeys[i]];
					goalLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(itHeroGrade, goalExp);
				}
				else
				{
					// A hero missing from the server list keeps its current experience, so it
					// shows a gain of zero.
					goalExp = currentExp;
					goalLevel = Player.Hero.HeroTable.instance.GetHeroLevelFromExp(itHeroGrade, currentExp);
				}

				int itBonusExp = 0;

				// A max-level hero shows the shared average as bonus and no gain of its own; every
				// other hero shows its own gain and no bonus.
				if(itHero.isMaxLevel)
				{
					itBonusExp = averageBonusExp;
				}
				
				int itPureExp = 0;
				if(itHero.isMaxLevel == false)
				{
					itPureExp = goalExp - currentExp;
				}
				
				heroComponents[i].gameObject.SetActive(true);
				heroComponents[i].Init(itHero, currentLevel, currentExp, goalLevel, goalExp, itBonusExp, itPureExp);
			}
			else
			{
				heroComponents[i].gameObject.SetActive(false);
			}
		}
	}
	
	public void UpdateDestroyedRateUI(int destroyedRate)
	{
		destroyedRateLabel.text = destroyedRate.ToString() + "%";
	}
	
	/// <summary>
	/// Index 0 is shown when at least one star was earned, index 1 otherwise; both entries must
	/// exist.
	/// </summary>
	public void UpdateResultUI(int stars)
	{
		if(stars > 0)
		{
			resultGo[0].SetActive(true);
			resultGo[1].SetActive(false);
		}
		else
		{
			resultGo[0].SetActive(false);
			resultGo[1].SetActive(true);
		}
	}
	
	
	/// <summary>
	/// Hides every star and both result objects before a fresh intro; null entries are skipped.
	/// </summary>
	protected void InitStarUI()
	{
		if(starsGo != null)
		{
			for(int i = 0; i < starsGo.Length; i++)
			{
				if(starsGo[i] != null)
				{
					starsGo[i].SetActive(false);
				}
			}
		}

        if(resultGo[0] != null)
        {
            resultGo[0].SetActive(false);
        }	
		
		if(resultGo[1] != null)
        {
            resultGo[1].SetActive(false);
        }	
	}

	/// <summary>
	/// Shows the close and next-battle buttons after a half-second delay.
	/// </summary>
	public IEnumerator ActivateButtons()
	{
		yield return new WaitForSeconds(0.5f);
		
		closeButton.SetActive(true);
		nextBattleButton.SetActive(true);
	}
	
	/// <summary>
	/// Hides only the close button and ends at once.
	/// </summary>
	public IEnumerator DeactivateButtons()
	{
		closeButton.SetActive(false);
		
		yield break;
	}

	/// <summary>
	/// Does nothing outside the attack and attack mission modes.
	/// </summary>
	private void OnClickReturnHomeButton()
	{
        if(Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
		{
            // When fever mode was already on before this battle, leaving asks for confirmation
            // first; otherwise the arguments are reset and the attack is closed right away.
            if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode)
            {
                TwoButtonPopup.InitArguments argument;
                
                argument = new TwoButtonPopup.InitArguments();

                argument.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_EndFever);
                argument.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_EndFeverDesc);
                argument.resourceType = BasePopup.ResourceType.NONE;
                

                argument.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                argument.firstButtonClickHandler = OnClickOk;
                argument.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                argument.secondButtonClickHandler = OnClickCancel;
            
                PopupManager.instance.Enqueue<TwoButtonPopup>(argument);
            }
            else
            {
                _initArguments = new InitArguments();
                Main.instance.attackController.Close();
            }
		}
	}
    
    /// <summary>
    /// Also used by the not-enough-gems popup in OnReviveHeroesAndTroops, so confirming there
    /// leaves the attack as well.
    /// </summary>
    public void OnClickOk(object arg)
    {
        if(Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
        {
            // Keeps prevFeverMode true when fever mode is on at the moment of leaving.
            Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
        }
        
        PopupManager.instance.Dequeue();
        _initArguments = new InitArguments();
        Main.instance.attackController.Close();
    }
    
    public void OnClickCancel(object arg)
    {
        PopupManager.instance.Dequeue();
    }

	/// <summary>
	/// Opens the next-battle window with the costs from CalcNextBattleCost; the buttons here stay
	/// disabled until one of its two handlers runs.
	/// </summary>
	private void OnClickNextBattleButton()
	{
		SetTouchEnable(false);
		
		string titleText = string.Empty;
		string descText = string.Empty;
		string firstButtonText = string.Empty;
		
		NextBattleWindow.InitArguments argument = new NextBattleWindow.InitArguments();
		if(_isRevengeBattle)
		{
			titleText = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_Title);
			// The description text takes the configured gem discount rate in either case.
			descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_Desc), ConfigDataTable.instance.nextBattleGemDiscountRate);
			firstButtonText = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_NextButton);
		}
		else
		{
			titleText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleTitle);
			descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleDesc), ConfigDataTable.instance.nextBattleGemDiscountRate);
			firstButtonText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NextButton);
		}

		argument.gem = _totalNeedGem;
		argument.discountGem = _totalDiscountNeedGem;
		argument.nectar = _totalNeedNectar;
		argument.discountNectar = _totalDiscountNeedNectar;
		
        argument.titleText = titleText;
        argument.descText = descText;
        argument.firstButtonText = firstButtonText;
        argument.firstButtonClickHandler = OnReviveHeroesAndTroops;
        argument.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        argument.secondButtonClickHandler = OnCancelReviveHeroesAndTroops;
        argument.isReviveItemChecked = false;
        argument.windowType = NextBattleWindow.WindowType.ATTACK_BATTLE_RESULT;

        WindowManager.instance.PushWindow<NextBattleWindow>(argument, true);
	}
	
	/// <summary>
	/// Computes what fighting again costs: nectar and train time for dead troops, gems for that
	/// time and for each sleeping temple hero's cool time, then config discounts and the
	/// instant-attack event discount on the gem cost.
	/// </summary>
	private void CalcNextBattleCost()
	{
		_totalNeedGem = _totalNeedNectar = 0;
		
		int trainTotalTime = 0;
		
		if(Main.instance.attackController.deadTroopObjects != null)
		{
			foreach(TroopObject deadTroopObject in Main.instance.attackController.deadTroopObjects)
			{
				// External and donated troops are not charged.
				if(deadTroopObject.isExternal)
				{
					continue;
				}
			
				if(deadTroopObject.troopType == Player.Troop.TroopType.DONATION)
				{
					continue;
				}
				
				_totalNeedNectar += deadTroopObject.troopProductTable.trainNectar;
				trainTotalTime += deadTroopObject.troopProductTable.trainTime;
			}
		}
		
		_totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(trainTotalTime);

		if(Main.instance.attackController.heroObjectsInHeroTemple != null)
		{
			for(int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
			{
				// A hero counts as sleeping when sleepStartTime is nonzero; its full cool time is
				// charged, not what remains.
				if(Main.instance.attackController.heroObjectsInHeroTemple[i].sleepStartTime != 0)
				{
					_totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(Main.instance.attackController.heroObjectsInHeroTemple[i].heroProductTable.coolTime);
				}
			}
		}
		
		_totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalNeedGem, ConfigDataTable.instance.nextBattleGemDiscountRate);
		_totalDiscountNeedNectar = EventManager.instance.CalcDiscountedValue(_totalNeedNectar, ConfigDataTable.instance.nextBattleNectarDiscountRate);

        //EVENT
        _totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalDiscountNeedGem, _discountGemEventInfo.rate);
        
		// Nectar the player lacks is moved into the gem cost. Example: needing 800 with 500 stored
		// charges 500 nectar and converts the 300 shortfall to gems.
		if(_totalDiscountNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
		{
			int insufficientNectar = _totalDiscountNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			_totalDiscountNeedNectar -= insufficientNectar;
			_totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(insufficientNectar, NguiController.CostType.NECTAR);
		}
	}
	
	/// <summary>
	/// Handler for the next-battle window; arg must be a boolean telling whether the revive item
	/// was chosen.
	/// </summary>
	private void OnReviveHeroesAndTroops(object arg)
	{
		SetTouchEnable(true);
        
        Player.PlayerData itPlayerData = Main.instance.myPlayerDataManager.playerData;
        
        bool useReviveItem = (bool) arg;
        
        if(useReviveItem)
		{
			// The revive item makes the gem cost zero and is consumed, but the nectar cost still
			// applies.
			if(itPlayerData.basicData.reviveItemCount > 0)
            {
                //Use Revive Item...
                _totalDiscountNeedGem = 0;
                Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount--;
            }
        }
		
		// The gem check uses the cost left after the revive item; without enough gems a popup
		// appears, and confirming it closes the attack.
		if(_totalDiscountNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
		{
			itPlayerData.bgData.SpendNectar(_totalDiscountNeedNectar);
			itPlayerData.basicData.UseGem(_totalDiscountNeedGem);
            
            //Event Check
            EventManager.appliedEventInfo instantBattleDiscountEvent;
            instantBattleDiscountEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
            
            // Gem use is tracked only when gems were actually spent, while the start of the battle
            // is always tracked.
            if(_totalDiscountNeedGem > 0)
            {
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalDiscountNeedGem, instantBattleDiscountEvent.eventId);
            }
			
			FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountNeedGem);
			FiveRocksManager.instance.TrackNextBattleRightNowWithUsedGem(FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.ATTACK, _totalDiscountNeedGem);
			
		
            // Loading the troop snapshot restores the army, and temple heroes are woken and
            // undeployed so they can fight again.
            itPlayerData.troopData.LoadSnapshot();
            
            if(itPlayerData.troopData.trojanHorseHousingSpace > 0)
            {
                BgTrojanHorse bgTrojanHorse = itPlayerData.bgData.cachedTrojanHorse;
                if(bgTrojanHorse != null)
                {
                    ((Player.Bg.Interface.IBgRebuildable)bgTrojanHorse).isRebuilt = true;
                }
            }

			if(Main.instance.attackController.heroObjectsInHeroTemple != null)
			{
				for(int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
				{
					Main.instance.attackController.heroObjectsInHeroTemple[i].sleepStartTime = 0;
					Main.instance.attackController.heroObjectsInHeroTemple[i].isDeployed = false;
				}
			}
			
			// Fresh arguments make the next Init take the first-open path.
			_initArguments = new InitArguments();

			NetworkManager.instance.RequestActionLogImmediateBattle(useReviveItem, _discountGemEventInfo.eventId);

			// A revenge battle exits the attack controller; a normal one refreshes it with the
			// "revive" flag set.
			if(_isRevengeBattle)
			{
                Main.instance.attackController.Exit();
			}
			else
			{
                Dictionary<string, object> argument = new Dictionary<string, object>();
                argument.Add("revive", true);
                
                Main.instance.attackController.Refresh(argument);
			}
		}
		else
		{
			OneButtonPopup.InitArguments argument;
			
			argument = new OneButtonPopup.InitArguments();
			argument.titleText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemTitle);
			argument.descText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemDesc);
			argument.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			argument.buttonClickHandler = OnClickOk;
			argument.buttonArg = null;
			argument.resourceType = BasePopup.ResourceType.NONE;
            argument.disableClose = true;
			
			PopupManager.instance.Enqueue<OneButtonPopup>(argument);
		}
	}

	/// <summary>
	/// Cancelling only re-enables the buttons that OnClickNextBattleButton disabled.
	/// </summary>
	private void OnCancelReviveHeroesAndTroops(object arg)
	{
		SetTouchEnable(true);
	}
    
    /// <summary>
    /// Shows the labels for the running attack events; the bonus amounts are computed from the
    /// clamped gold and nectar in the current arguments.
    /// </summary>
    private void SetEvent()
    {
        _discountGemEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
        if(_discountGemEventInfo.eventId != null)
        {
            discountEventGo.SetActive(true);
            discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_instantCompleteDiscount2), _discountGemEventInfo.rate);
        }

        if(goldBonusEventInfo.eventId != null)
        {
            resourceBonusBattleEventGo.SetActive(true);
            
            bonusGoldLabel.gameObject.SetActive(true);
            bonusGoldLabel.text = string.Format("(+{0})", EventManager.instance.CalcMultipliedValue(Mathf.Max(_initArguments.gold, 0), goldBonusEventInfo.rate));
            bonusBattleLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldBonus), goldBonusEventInfo.rate);
        }
        
        if(nectarBonusEventInfo.eventId != null)
        {
            resourceBonusBattleEventGo.SetActive(true);
            
            bonusNectarLabel.gameObject.SetActive(true);
            bonusNectarLabel.text = string.Format("(+{0})", EventManager.instance.CalcMultipliedValue(Mathf.Max(_initArguments.nectar, 0), nectarBonusEventInfo.rate));
            
            if(goldBonusEventInfo.eventId != null)
            {
                // With both gold and nectar events running, the combined text overwrites the
                // gold-only text and uses the nectar rate.
                bonusBattleLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldNectarBonus), nectarBonusEventInfo.rate);
            }
            else
            {
                bonusBattleLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_NectarBonus), nectarBonusEventInfo.rate);
            }
        }
        
        if(heroExpBonusEventInfo.eventId != null)
        {
            heroExpBonusBattleEventGo.SetActive(true);
            bonusExpLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_HeroExp), heroExpBonusEventInfo.rate);
        }
    }

	/// <summary>
	/// Applies to every image button under this window, inactive ones included.
	/// </summary>
	public void SetTouchEnable(bool isEnable)
	{
		UIImageButton[] imageButtons = GetComponentsInChildren<UIImageButton>(true);
		
		foreach(UIImageButton imageButton in imageButtons)
		{
			imageButton.isEnabled = isEnable;
		}
	}
}
