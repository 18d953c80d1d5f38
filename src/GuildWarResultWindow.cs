/*
 * Shows the outcome of a guild war attack and offers to start the next battle at once. Init only
 * resets the star and result widgets. Update then polls the guild war controller every frame until
 * its attack result exists and starts InitCoroutine once, which fills the score, destruction rate,
 * hero experience and resources and plays the victory or defeat animation. Below full destruction,
 * the back button opens GuildNextBattleWindow with the cost from CalcNextBattleCost. That window's
 * confirm and cancel handlers here either charge the player and restore troops or just leave the
 * war, and every path ends in guildWarController.Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Guild;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Troop;
using UnityEngine;

public class GuildWarResultWindow : BaseWindow
{
	#region CONST VARIABLE

	#endregion

	#region PUBLIC MEMBER VARIABLE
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
	/// <summary>
	/// Fixed slots, one per deployed hero in the order of the controller's experience keys; slots
	/// left over are hidden.
	/// </summary>
	public AttackResultHeroComponent[] heroComponents;

	//next battle
	int _totalNeedNectar;
	/// <summary>
	/// Gem cost for the next battle; set by CalcNextBattleCost and zeroed by OnReviveTroops when a
	/// revive item is used.
	/// </summary>
	int _totalNeedGem;

	public UILabel destroyedRateLabel;
	public GameObject[] starsGo;
	public GameObject everyPlayUI;
	#endregion

	#region PRIVATE MEMBER VARIABLE
	/// <summary>
	/// Set once the result has been handled, so Update starts InitCoroutine only once; AnimationEnd
	/// also sets it.
	/// </summary>
	bool _isAnimationEnd;
	#endregion

	#region PRIVATE INNER TYPE

	#endregion


	#region PUBLIC MEMBER METHOD
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		InitStarUI();

		showAfterSelect.SetActive(false);
		_isAnimationEnd = false;
	}

	private IEnumerator InitCoroutine(object arg)
	{
		if (Main.instance.guildWarController.attackResult != null)
		{
			GuildWarController.GuildWarAttackResultServerParam param = Main.instance.guildWarController.attackResult;

			CalcNextBattleCost();
			UpdateDestroyedRateUI(param.destruction_rate);
			// Only full destruction counts as victory: the back button is cleared and the
			// three-star flag is set before VictoryDelay plays.
			if (param.destruction_rate == 100)
			{
				Main.instance.backButtonAction = null;
				int idNum = 3;
				string idString = "Star" + idNum;
				battleEndAnimator.SetBool(idString, true);
				battleEndAnimator.Play("VictoryDelay");
			}
			else
			{
				// Any lower rate sends the back button to the next-battle offer.
				Main.instance.backButtonAction = OnClickReturnHomeButton;
				battleEndAnimator.Play("DefeatDelay");
			}

			obtainedScore.text = param.score.ToString();

			UpdateHeroExp(param);

			UpdateObtainedResources(param.finalGold, param.finalNectar);

			NguiController.instance.attackHud.GetComponent<AttackHud>().myInfo.GetComponent<AttackModeMyInfoUI>().SetResources(param.finalGold, param.finalNectar);
			// Marks scene changes as allowed once the result has been applied.
			Main.instance.attackController.isSceneChangeAllowed = true;
		}
		yield return new WaitForSeconds(2f);
	}

	public override void Close()
	{
		base.Close();
		animationEndCallbackGo.SetActive(false);
	}

	private void Update()
	{
		if (!_isAnimationEnd && Main.instance.guildWarController.attackResult != null)
		{
			_isAnimationEnd = true;
			StartCoroutine(InitCoroutine(null));
		}
	}

	private void AnimationEnd()
	{
		_isAnimationEnd = true;
		showAfterSelect.SetActive(true);
		// Places the buttons at local position (0, 0, -1).
		buttons.transform.localPosition = Vector3.back;
		showInNormalBattle.SetActive(true);

		UpdateHeroExp(Main.instance.guildWarController.attackResult);
	}

	public void UpdateObtainedResources(int gold, int nectar)
	{
		// Negative totals show as 0, so -20 gold displays "0".
		int Gold = Mathf.Max(gold, 0);
		int Nectar = Mathf.Max(nectar, 0);
		obtainedGold.text = Gold.ToString();
		obtainedNectar.text = Nectar.ToString();
	}


	/// <summary>
	/// Pairs slot i with the i-th hero ID in the controller's experience dictionary. The stored
	/// value is the experience before battle and the server result gives the new value, so a hero
	/// missing from the result shows no gain.
	/// </summary>
	public void UpdateHeroExp(GuildWarController.GuildWarAttackResultServerParam result)
	{
		Dictionary<string, int> deployedHeroObjectExp = Main.instance.guildWarController.deployedHeroObjectExp;
		HeroData hd = Main.instance.myPlayerDataManager.playerData.heroData;
		List<string> deployedHeroObjectExpList = Main.instance.guildWarController.deployedHeroObjectExp.Keys.ToList<string>();

		for (int i = 0; i < heroComponents.Count(); i++)
		{
			if (i < deployedHeroObjectExpList.Count)
			{
				HeroObject ho = hd.GetHeroObjectByHeroID(deployedHeroObjectExpList[i]);
				int grade = ho.heroProductTable.grade;
				int prevExp = deployedHeroObjectExp[deployedHeroObjectExpList[i]];
				int prevLevel = HeroTable.instance.GetHeroLevelFromExp(grade, prevExp);

				int currExp = 0;
				int currLevel = 0;
				if (result.deployedHeroExpList.ContainsKey(deployedHeroObjectExpList[i]))
				{
					currExp = result.deployedHeroExpList[deployedHeroObjectExpList[i]];
					currLevel = HeroTable.instance.GetHeroLevelFromExp(grade, currExp);
				}
				else
				{
					currExp = prevExp;
					currLevel = HeroTable.instance.GetHeroLevelFromExp(grade, prevExp);
				}

				heroComponents[i].gameObject.SetActive(true);
				heroComponents[i].Init(ho, prevLevel, prevExp, currLevel, currExp);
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
	/// A result with at least one star shows resultGo[0]; zero stars shows resultGo[1].
	/// </summary>
	public void UpdateResultUI(int stars)
	{
		if (stars > 0)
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
	/// Hides every star and both result objects; null star entries are skipped.
	/// </summary>
	protected void InitStarUI()
	{
		if (starsGo != null)
		{
			for (int i = 0; i < starsGo.Length; i++)
			{
				if (starsGo[i] != null)
				{
					starsGo[i].SetActive(false);
				}
			}
		}

		if (resultGo[0] != null)
		{
			resultGo[0].SetActive(false);
		}
		if (resultGo[1] != null)
		{
			resultGo[1].SetActive(false);
		}
	}

	#endregion


	#region PRIVATE MEMBER METHOD
	/// <summary>
	/// Shows the close button after half a second.
	/// </summary>
	public IEnumerator ActivateButtons()
	{
		yield return new WaitForSeconds(0.5f);
		closeButton.SetActive(true);
	}

	public IEnumerator DeactivateButtons()
	{
		closeButton.SetActive(false);
		yield break;
	}
	
	/// <summary>
	/// Builds the next-battle window arguments from the cost stored by CalcNextBattleCost, which
	/// InitCoroutine runs before this handler is installed on the back button.
	/// </summary>
	void OnClickReturnHomeButton()
	{
		GuildNextBattleWindow.InitArguments initArg = new GuildNextBattleWindow.InitArguments();

		string nextBattleTitle = null;
		string nextBattleDesc = null;
		string nextBattleConfirm = null;
	
		nextBattleTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_InstantBattleTitle);
		nextBattleDesc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_InstantBattleDesc), ConfigDataTable.instance.nextBattleGemDiscountRate);
		nextBattleConfirm = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_NextButton);

		initArg.gem = _totalNeedGem;
		initArg.nectar = _totalNeedNectar;

		initArg.firstButtonClickHandler = OnReviveTroops;
		initArg.secondButtonClickHandler = OnCancelReviveHeroesAndTroops;
		initArg.isReviveItemChecked = false;

		initArg.windowType = GuildNextBattleWindow.WindowType.ATTACK_BATTLE_RESULT;

		WindowManager.instance.PushWindow<GuildNextBattleWindow>(initArg);
	}

	/// <summary>
	/// Sums the train nectar of dead troops, skipping external and DONATION ones, and converts
	/// their summed train time to gems. If the player holds 300 nectar and 500 is needed, 300 stays
	/// as nectar and the missing 200 is priced in gems.
	/// </summary>
	private void CalcNextBattleCost()
	{
		_totalNeedNectar = _totalNeedGem = 0;
		int totalWaitingTime = 0;

		if (Main.instance.guildWarController.deadTroopObjects != null)
		{
			foreach (TroopObject troopObject in Main.instance.guildWarController.deadTroopObjects)
			{
				if (troopObject.isExternal)
					continue;

				if (troopObject.troopType == TroopType.DONATION)
					continue;

				_totalNeedNectar += troopObject.troopProductTable.trainNectar;
				totalWaitingTime += troopObject.troopProductTable.trainTime;
			}
		}

		_totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(totalWaitingTime);

		//넥타 부족시 젬으로 대신 소모 시키는 부분
		if (_totalNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
		{
			//넥타나누기
			int NectarToPay = _totalNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			//넥타를 뺀다
			_totalNeedNectar -= NectarToPay;
			//넥타를 뺀 만큼의 금액을 젬으로 추가한다.
			_totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(NectarToPay, NguiController.CostType.NECTAR);
		}
	}

	/// <summary>
	/// Called by GuildNextBattleWindow with the checkbox state. A checked box with an item in stock
	/// zeroes the gem cost and uses up one item. The purchase then goes through only if the player
	/// has enough gems; otherwise a popup appears whose OK also leaves the war.
	/// </summary>
	private void OnReviveTroops(object arg)
	{
		SetTouchEnable(true);
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		bool wasReveliItemChecked = (bool)arg;

		if (wasReveliItemChecked)
		{
			if (playerData.basicData.reviveItemCount > 0)
			{
				_totalNeedGem = 0;
				Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount--;
			}
		}

		if (_totalNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
		{
			// Nectar was capped at the player's stock when the cost was calculated.
			playerData.bgData.SpendNectar(_totalNeedNectar);
			playerData.basicData.UseGem(_totalNeedGem);

			EventManager.appliedEventInfo tempEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
			if (_totalNeedGem > 0)
			{
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalNeedGem, tempEventInfo.eventId);
			}
			FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalNeedGem);
			FiveRocksManager.instance.TrackNextBattleRightNowWithUsedGem(FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.ATTACK, _totalNeedGem);

			//bg를 스냅샷으로 복구해준다.
			playerData.troopData.LoadSnapshot();

			//트로이목마 크기로 재배치 시켜준다.
			if (playerData.troopData.trojanHorseHousingSpace > 0)
			{
				// With troops in the trojan horse, the cached trojan horse is flagged as rebuilt
				// after the snapshot reload.
				BgTrojanHorse trojan = playerData.bgData.cachedTrojanHorse;
				if (trojan != null)
				{
					trojan.isRebuilt = true;
				}
			}

			// Logs whether the revive item was used, before leaving the war.
			NetworkManager.instance.RequestActionLogImmediateBattle(wasReveliItemChecked);

			Main.instance.guildWarController.Exit();
		}
		else
		{
			OneButtonPopup.InitArguments initArg;
			initArg = new OneButtonPopup.InitArguments();
	
			initArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_NeedGemTitle);
			initArg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_NeedGemDesc);
			initArg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			// OnClickOk dequeues this popup and exits the war.
			initArg.buttonClickHandler = OnClickOk;
			initArg.buttonArg = null;
			initArg.resourceType = BasePopup.ResourceType.NONE;
			initArg.disableClose = true;
			
			PopupManager.instance.Enqueue<OneButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
		}
	}

	/// <summary>
	/// Cancel path: re-enables the buttons and leaves the war without charging anything.
	/// </summary>
	private void OnCancelReviveHeroesAndTroops(object arg)
	{
		SetTouchEnable(true);
		Main.instance.guildWarController.Exit();
	}

	public void OnClickOk(object arg)
	{
		if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
		{
			Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
		}
		PopupManager.instance.Dequeue();
		Main.instance.guildWarController.Exit();
	}

	/// <summary>
	/// Toggles every UIImageButton under this window, inactive ones included.
	/// </summary>
	public void SetTouchEnable(bool isEnable)
	{
		UIImageButton[] buttons = this.GetComponentsInChildren<UIImageButton>(true);
		foreach(UIImageButton button in buttons)
		{
			button.isEnabled = isEnable;
		}
	}
	#endregion
}
