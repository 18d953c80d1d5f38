/*
 * Keeps the player's own battle panel (gold, nectar, gem, destroyed rate, stars, win message) in
 * step with player data during training and attack battles. Each frame Update polls the data and
 * redraws only values that differ from cached "_prev" values; some of these fields live in the
 * base class PlayerInfoUI. InitUI resets those caches and seeds the labels and bars. Changes to
 * the destroyed rate go through UpdateDestroyedRateUI, which also fires the one-time shield
 * messages. Changes to the star count light stars, may unlock the speed-up button and show the win
 * message.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using Player;
using Player.Bg;

public class AttackModeMyInfoUI : PlayerInfoUI
{
	public SpeedUpButton speedUpButton;
	
	public UILabel destoyedRateLabel;
	public UILabel destoyedRateTitleLabel;
	
	public GameObject[] starUI;
	
	public GameObject winMessageGo;
	public UILabel winMessageLabel;
	
	/// <summary>
	/// Capacities are read once in InitUI; Update uses them to clamp looted totals so the bars
	/// never show more than storage holds.
	/// </summary>
	private int _currentNectarCapacity;
	private int _currentGoldCapacity;
	
	/// <summary>
	/// Starts at -1 after InitUI, so the first real rate of 0 or above counts as a change and gets
	/// drawn.
	/// </summary>
	private float _prevDestroyedRate;
	private int _prevStarCount = 0;
	
	/// <summary>
	/// Each shield message is shown at most once between InitUI calls.
	/// </summary>
	private bool _12hourMsgShowed = false;
	private bool _16hourMsgShowed = false;
	
	/// <summary>
	/// The training controller is checked first, so its battle branch wins if both controllers
	/// report BATTLE. Gold and nectar are tracked only in the attack branch.
	/// </summary>
	protected override void Update ()
	{
		// 트레이닝
		if(Main.instance.trainingController.state == BattleController.StateType.BATTLE)
		{
			// 파괴율
			if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
			{
				_prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
				UpdateDestroyedRateUI(_prevDestroyedRate);
			}
			
			// 별점
			if(_prevStarCount != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle)
			{
				_prevStarCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
				UpdateStarUI(_prevStarCount);
				UpdateWinMessage(_prevStarCount);
			}
		}
		// 공격
		else if(Main.instance.attackController.state == BattleController.StateType.BATTLE)
		{
			// 골드
			int gold = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalGold +
							Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold,
							_currentGoldCapacity);
			// Example: totalGold 800 plus 500 plundered with capacity 1000 gives 1000. The bar max
			// is _prevGoldCapacity, which InitUI set to the same capacity.
			if(_prevGold != gold)
			{
				_prevGold = gold;
				UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
			}
			
			// 넥타
			int nectar = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalNectar +
							Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar,
							_currentNectarCapacity);
			if(_prevNectar != nectar)
			{
				_prevNectar = nectar;
				UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
			}
			
			// 파괴율
			if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
			{
				_prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
				UpdateDestroyedRateUI(_prevDestroyedRate);
			}
			
			// 별점
			if(_prevStarCount != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle)
			{
				_prevStarCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
				UpdateStarUI(_prevStarCount);
				UpdateWinMessage(_prevStarCount);
			}
		}
		else if(Main.instance.attackController.state == BattleController.StateType.WIN ||
				Main.instance.attackController.state == BattleController.StateType.LOSE)
		{
			// 젬
			int gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
			// The gem count is refreshed only after the attack ends in WIN or LOSE.
			if(_prevGem != gem)
			{
				_prevGem = gem;
				UpdateGemUI(_prevGem);
			}
		}
		
		return;
	}
	
	protected override void OnEnable ()
	{
		base.OnEnable();	
		
		return;
	}
	
	protected override void InitUI ()
	{
		// The -1 sentinel forces the destroyed-rate branch below to run. A star count of 0 matches
		// InitStarUI hiding every star.
		_prevDestroyedRate = -1;
		_prevStarCount = 0;
		
		// 파괴율
		if(_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
		{
			_prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
			UpdateDestroyedRateUI(_prevDestroyedRate);
		}
		
		// 골드용량
		_currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
		if(_prevGoldCapacity !=_currentGoldCapacity)
		{
			_prevGoldCapacity = _currentGoldCapacity;
			UpdateGoldMaxUI(_currentGoldCapacity);
		}
		
		// 넥타용량
		_currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
		if(_prevNectarCapacity !=_currentNectarCapacity)
		{
			_prevNectarCapacity = _currentNectarCapacity;
			UpdateNectarMaxUI(_currentNectarCapacity);
		}		
		
		// Setting -1 makes the later comparisons differ, so the starting gold and nectar are
		// drawn.
		_prevGold = -1;
		_prevNectar = -1;
		
		// 골드 (Object Pooling으로 초기화시 이전 잔재 값이 사라지지 않는 문제를 해결하기위한 코드)
		int gold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
		if(goldTween != null)
		{
			// This searches inactive children too and overwrites the first UILabel found with the
			// stored total.
			goldTween.GetComponentsInChildren<UILabel>(true)[0].text = gold.ToString();
		}
		
		if(_prevGold != gold)
		{
			_prevGold = gold;
    		UpdateGoldUI(_prevGold);
			UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
		}
		
		_12hourMsgShowed = false;
		_16hourMsgShowed = false;
		
		// The win message stays hidden until UpdateWinMessage runs on a star-count change.
		winMessageGo.SetActive(false);
		
		// 넥타 (Object Pooling으로 초기화시 이전 잔재 값이 사라지지 않는 문제를 해결하기위한 코드)
		int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
		if(nectarTween != null)
		{
			nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = nectar.ToString();
		}
		
		if(_prevNectar != nectar)
		{
			_prevNectar = nectar;
    		UpdateNectarUI(_prevNectar);
			UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
		}
		
		// 젬
		UpdateGemUI(Main.instance.myPlayerDataManager.playerData.basicData.gem);
		
		InitStarUI();
	}
	
	/// <summary>
	/// The _prev caches are not touched here. Values set this way stay on screen until Update
	/// computes a value that differs from its cache.
	/// </summary>
	public void SetResources(int gold, int nectar)
	{
		UpdateGoldUI(gold);
		UpdateGoldBarUI(gold, _prevGoldCapacity);
		UpdateNectarUI(nectar);
		UpdateNectarBarUI(nectar, _prevNectarCapacity);
	}
	
	public void UpdateDestroyedRateUI(float destroyedRate)
	{
		// 트레이닝
		if(Main.instance.gameMode == Main.GameModeType.TRAINING)
		{
			if(NguiController.instance.trainingHud != null)
			{
				TrainingHud trainingHud = NguiController.instance.trainingHud.GetComponent<TrainingHud>();
				if(trainingHud != null && trainingHud.destroyedRateBar != null)
				{
					// The slider takes a 0–1 fraction, so a rate of 45 becomes 0.45. Every caller
					// assigns _prevDestroyedRate just before calling, so it matches the parameter.
					trainingHud.destroyedRateBar.sliderValue = _prevDestroyedRate/100f;
				}
			}
		}
		// 공격
		else
		{
			if(NguiController.instance.attackHud != null)
			{
				AttackHud attackHud = NguiController.instance.attackHud.GetComponent<AttackHud>();
				if(attackHud  != null && attackHud.destroyedRateBar != null)
				{
					attackHud.destroyedRateBar.sliderValue = _prevDestroyedRate/100f;
				}
			}
		}
		
		if(destoyedRateLabel != null)
		{
			// The float is formatted as it stands, e.g. 45 gives "45%".
			destoyedRateLabel.text = string.Format("{0}%", destroyedRate);
		}
		
		// 보호막 시작
		if(Main.instance.gameMode == Main.GameModeType.ATTACK)
		{
			bool isTownhallDestroyed = false;
			// A destroyed townhall alone is enough to trigger the first shield message, whatever
			// the rate.
			List<BgObject> destroyedBgObjects = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.GetDestroyedBgObjects();
			
			foreach(BgObject bgObj in destroyedBgObjects)
			{
				if(bgObj.bgType == BgType.TOWNHALL)
				{
					isTownhallDestroyed = true;
				}
			}
			
			// A single jump straight to 95 passes both checks in the same call, so both shield
			// messages appear, first the shield_40_time one, then the shield_90_time one.
			if(destroyedRate >= 40 || isTownhallDestroyed)
			{
				if(_12hourMsgShowed == false)
				{
					_12hourMsgShowed = true;
					NguiController.instance.SystemMessage(
						string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Shield), ConfigDataTable.instance.shield_40_time)
						, 5f);
				}
			}
			
			if(destroyedRate >= 90)
			{
				if(_16hourMsgShowed == false)
				{
					_16hourMsgShowed = true;
					NguiController.instance.SystemMessage(
					string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Shield), ConfigDataTable.instance.shield_90_time)
					, 5f);
				}
			}				
		}
		// 보호막 끝
	}
	
	void UpdateStarUI(int gainedStarCount)
	{
		// Lights the first gainedStarCount stars, so starUI needs at least that many entries.
		// Stars are only switched on here; InitStarUI hides them.
		for (int i = 0; i < gainedStarCount; i++)
		{
			if (!starUI[i].activeSelf)
			{
				starUI[i].SetActive(true);
			}
		}

		// Checking lockSpriteGo means SetSpeedUpAllowed runs only while the button still shows its
		// lock sprite.
		if (gainedStarCount >= ConfigDataTable.instance.speedUpAllowedStarCount)
			if (speedUpButton != null)
			{
				if (speedUpButton.lockSpriteGo.activeSelf)
				{
					speedUpButton.SetSpeedUpAllowed(true);	
				}
			}
	}
	
	void UpdateWinMessage(int gainedStarCount)
	{
		// Turning the object off and back on makes it go through disable and enable again, even if
		// it was already showing.
		winMessageGo.SetActive(false);
		winMessageGo.SetActive(true);
		
		// A count outside 1–3 keeps the previous label text.
		if (gainedStarCount == 1)
		{
			winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_FirstStar);
		}
		else if (gainedStarCount == 2)
		{
			winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_TwoStar);
		}
		else if (gainedStarCount == 3)
		{
			winMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackWin_ThreeStar);
		}
	}
	
	protected void InitStarUI()
	{
		// Runs from InitUI so stars left on from a previous battle are cleared.
		for (int i = 0; i < starUI.Length; i++)
		{
			starUI[i].SetActive(false);
		}
	}
}
