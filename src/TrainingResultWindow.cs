/*
 * Shows the result screen after a training battle. Init hands InitArguments to a coroutine that
 * fills the destruction-rate bar and label, lights the earned stars, builds the grid of deployed
 * hero and troop icons, and shows a win or defeat banner only in guild training mode. The return
 * button restores the troop snapshot and leaves training. The replay button checks the nectar cost
 * and opens a confirmation popup, and StartRetry then spends the nectar, restores troops and
 * either refreshes the training controller at once or, in guild training, re-reads the opponent
 * from the server and refreshes in the callback. Close clears the stars so the next opening starts
 * with none lit.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Bg.Building;
using Player.Bg.Defense;
using Player.Bg.Interface;
using Player.Bg.StaticObject;
using Player.Bg.Trap;
using Player.Bg.Trap.DiskTraps;
using Player.Bg.Trap.LandTraps;
using Player.Bg.TrojanHouse_Trap;
using Player.Bg.TrojanHouse_Trap.DiskTraps;
using Player.Bg.TrojanHouse_Trap.LandTraps;
using Player.Buff;
using Player.Resource;
using Player.Time;
using Player.Troop;
using StringKey;
using WebServerProtocol;
using Random = UnityEngine.Random;

public class TrainingResultWindow: BaseWindow 
{
	/// <summary>
	/// Data the caller passes to Init. starCount sets the lit stars and, in guild mode, win versus
	/// defeat; isGuildTrainingMode also picks the retry cost and the retry path.
	/// </summary>
	public struct InitArguments
	{
		public bool alreadyWin;
		public bool isAttackUserMe;
		public int destroyedRate;
		public int starCount;
		
		/// <summary>
		/// Keyed by troop type; each entry supplies the type, count and level shown on one troop
		/// icon.
		/// </summary>
		public Dictionary<Player.Troop.TroopType, BattleLog.DeployedTroopInfo> deployedTroopObjectsCountByTroopType;
		public List<BattleLog.DeployedHeroInfo> deployedHeroInfoList;

		public bool isGuildTrainingMode;
	}

	public GameObject returnButton;
	public GameObject retryButton;

	public UILabel destroyedRateLabel;
	public UISlider destroyedRateBar;
	public GameObject[] starsGo;
	public GameObject winGo;
	public GameObject defeatGo;

	public UIGrid deployedUnitGridGo;
	public GameObject heroComponentPrefab;
	public GameObject troopComponentPrefab;
	
	/// <summary>
	/// Kept so the replay handlers can read the mode and cost source after Init has returned.
	/// </summary>
	private InitArguments _initArguments;
	
	public override void Init (System.Object windowInitArg)
	{
		base.Init (windowInitArg);
		
		// Any other argument type starts no coroutine and leaves the window's UI as it was.
		if( windowInitArg is InitArguments )
		{
			StartCoroutine( InitCoroutine(windowInitArg) );
		}
	}

	IEnumerator InitCoroutine(object arg)
	{
		_initArguments = (InitArguments)arg;
		
		UpdateDestroyedRateUI(_initArguments.destroyedRate);
		UpdateStarUI(_initArguments.starCount);
		SetTroopList();

		// Only guild training shows a banner: one or more stars counts as a win, zero stars as a
		// defeat.
		if (_initArguments.isGuildTrainingMode)
		{
			winGo.SetActive(_initArguments.starCount > 0);
			defeatGo.SetActive(_initArguments.starCount == 0);
		}
		else
		{
			winGo.SetActive(false);
			defeatGo.SetActive(false);
		}
		
		yield return new WaitForSeconds(2f);
	}
	
	public override void Close ()
	{
		base.Close ();
		
		// UpdateStarUI only ever switches stars on, so they are hidden here to start clear on the
		// next opening.
		InitStarUI();
	}

	void SetTroopList ()
	{
		// Old icons are removed and x is reset to 0 first, because the centering shift below is
		// subtracted from the current x and would otherwise build up across openings.
		RenriVoUtility.DeleteChildObject(deployedUnitGridGo.gameObject, true);
		deployedUnitGridGo.transform.localPosition = new Vector3(0f, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);

		foreach (BattleLog.DeployedHeroInfo deployedHeroInfo in _initArguments.deployedHeroInfoList)
		{
			GameObject deployedHeroGo = (GameObject) Instantiate(heroComponentPrefab);
			BattleLogHeroComponent deployedHeroComponent = deployedHeroGo.GetComponent<BattleLogHeroComponent>();
			deployedHeroComponent.transform.parent = deployedUnitGridGo.transform;
			deployedHeroGo.transform.localScale = Vector3.one;
			deployedHeroGo.transform.localPosition = Vector3.zero;
			deployedHeroComponent.Init(deployedHeroInfo.heroProductTableID);
		}
		
		foreach (KeyValuePair<Player.Troop.TroopType, BattleLog.DeployedTroopInfo> deployedTroop in _initArguments.deployedTroopObjectsCountByTroopType)
		{
			// Heroes are added first with no cap. Troops stop once the grid holds 8 children in
			// total, so with 3 heroes at most 5 troop types appear.
			if (deployedUnitGridGo.transform.childCount >= 8)
			{
				break;
			}

			GameObject deployedTroopGo = (GameObject) Instantiate(troopComponentPrefab);
			BattleLogTroopComponent deployedTroopComponent = deployedTroopGo.GetComponent<BattleLogTroopComponent>();
			deployedTroopComponent.transform.parent = deployedUnitGridGo.transform;
			deployedTroopComponent.transform.localScale = Vector3.one;
			deployedTroopComponent.transform.localPosition =  Vector3.zero;
			deployedTroopComponent.Init(deployedTroop.Value.troopType, deployedTroop.Value.deployedCount, deployedTroop.Value.level);
		}
		
		// Asks the grid to lay out its children again at cellWidth spacing.
		deployedUnitGridGo.repositionNow = true;

		// Shifts the grid left by half the span from the first cell to the last so the row is
		// centered. For example, cellWidth 100, 5 children and scale 1 give 100 * 0.5 * 4 = 200,
		// so x moves from 0 to -200.
		float modifiedPositionValueX = deployedUnitGridGo.cellWidth * 0.5f * (deployedUnitGridGo.transform.childCount - 1) * deployedUnitGridGo.transform.localScale.x;
		deployedUnitGridGo.transform.localPosition = new Vector3(deployedUnitGridGo.transform.localPosition.x - modifiedPositionValueX, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);
	}

	public void UpdateDestroyedRateUI(int destroyedRate)
	{
		// The rate is a percentage, so 75 gives a slider value of 0.75 and the label 75%.
		destroyedRateBar.sliderValue = destroyedRate / 100f;
		destroyedRateLabel.text = destroyedRate.ToString() + "%";
	}


	public void UpdateStarUI(int gainedStarCount)
	{
		// The first gainedStarCount entries of starsGo are switched on and none are switched off;
		// InitStarUI is what clears them.
		for( int i = 0 ; i < gainedStarCount ; i++ )
		{
			if( !starsGo[i].activeSelf )
			{
				starsGo[i].SetActive(true);
			}
		}
	}

	protected void InitStarUI()
	{
		for (int i = 0; i < starsGo.Length; i++)
		{
			starsGo[i].SetActive(false);
		}
	}
	
	void OnClickReturnHomeButton()
	{
		// Lets the training controller change scene and restores troop data from its saved
		// snapshot before leaving.
		Main.instance.trainingController.isSceneChangeAllowed = true;
		Main.instance.myPlayerDataManager.playerData.troopData.LoadSnapshot();

		// When the restored data has Trojan horse housing space, the cached Trojan horse object,
		// if there is one, is flagged as rebuilt.
		if (Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace > 0)
		{
			BgTrojanHorse bgTrojanHorse = Main.instance.myPlayerDataManager.playerData.bgData.cachedTrojanHorse;
			if(bgTrojanHorse != null)
				((IBgRebuildable)bgTrojanHorse).isRebuilt = true;
		}

		Main.instance.trainingController.Exit(null);
	}
	
	void OnClickReplayButton()
	{
		TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();

		// Normal training costs the town hall's capacity value in nectar, and guild training costs
		// the configured guildTraningNectar. If the player holds less than the cost, a system
		// message shows for 5 seconds and no popup opens.
		if (!_initArguments.isGuildTrainingMode)
		{
			BgObject townHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall;
            if (townHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectarResource), 5f);
				return;
			}

			
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Desc);
			initArguments.firstButtonArg = null;
			initArguments.firstButtonClickHandler = StartRetry;
            // The cost is shown with thousands separators, so 12000 reads as 12,000; the guild
            // branch prints the raw number.
            initArguments.firstButtonText = townHall.bgProductTable.capacity.ToString("#,0");
			initArguments.secondButtonArg = null;
			initArguments.secondButtonClickHandler = ClosePopup;
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			initArguments.resourceType = BasePopup.ResourceType.NECTAR;
			initArguments.disableClose = false;
			initArguments.closeButtonArg = null;
			initArguments.closeButtonClilckHandler = ClosePopup;
		}
		else
		{
			if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectarResource), 5f);
				return;
			}
			
			
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Desc);
			initArguments.firstButtonArg = null;
			initArguments.firstButtonClickHandler = StartRetry;
			initArguments.firstButtonText = ConfigDataTable.instance.guildTraningNectar.ToString();
			initArguments.secondButtonArg = null;
			initArguments.secondButtonClickHandler = ClosePopup;
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			initArguments.resourceType = BasePopup.ResourceType.NECTAR;
			initArguments.disableClose = false;
			initArguments.closeButtonArg = null;
			initArguments.closeButtonClilckHandler = ClosePopup;
		}
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
	}

	void StartRetry(object arg)
	{
		// The confirmation popup is closed first, so it goes away even when SpendNectar fails and
		// nothing else happens.
		PopupManager.instance.Dequeue();

		// The cost is worked out again from the same sources as in OnClickReplayButton, and the
		// retry goes ahead only when SpendNectar returns true.
		if (Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_initArguments.isGuildTrainingMode ? ConfigDataTable.instance.guildTraningNectar :
            Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.capacity))
		{
			Main.instance.trainingController.isSceneChangeAllowed = true;
			Main.instance.myPlayerDataManager.playerData.troopData.LoadSnapshot();
			if (Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace > 0)
			{
				BgTrojanHorse bgTrojanHorse = Main.instance.myPlayerDataManager.playerData.bgData.cachedTrojanHorse;
				if(bgTrojanHorse != null)
					((IBgRebuildable)bgTrojanHorse).isRebuilt = true;
			}

			// Normal training logs the action to the server and refreshes at once. Guild training
			// first re-reads the current enemy by user id and refreshes in
			// DidLoadTrainingGuildUserPlayerData.
			if (!_initArguments.isGuildTrainingMode)
			{
				NetworkManager.instance.RequestActionLogTrainingMode();
				Main.instance.trainingController.Refresh();
			}
			else
			{
				NetworkManager.instance.RequestTrainingMatchingRead(DidLoadTrainingGuildUserPlayerData, Main.instance.myPlayerDataManager.playerData.enemyPlayerData.userId);
			}
		}
	}
	
	void ClosePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	void DidLoadTrainingGuildUserPlayerData(ServerErrorType errorType, object enemyPlayerData)
	{
		// On any server error the window stays as it is, with no tracking and no refresh.
		if (errorType != ServerErrorType.NONE)
		{
			return;
		}

		//길드 로그트래킹 
		FiveRocksManager.instance.TrackGuildMemberSparring(Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel());
		
		Main.instance.trainingController.Refresh();
	}
}
