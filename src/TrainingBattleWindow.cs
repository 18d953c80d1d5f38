/*
 * Builds the setup screen for a training battle: against the player's own base when the init
 * argument is 0, or against a guild member when it holds that member's id. Init resets all
 * selection state and rebuilds the troop and hero lists. Troop buttons move one unit at a time
 * from the bottom list into the army ship grid, and then, after the bar is switched, between the
 * army ship and the trojan horse grids, with capacity counters gating each move. The attack button
 * checks nectar and confirms through a popup, then spends the nectar and loads the enemy data. A
 * coroutine then serializes the player data with the chosen troops and heroes and leaves build
 * mode for training.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;
using Player.Hero;
using Player.Bg;
using Player.Troop;

public class TrainingBattleWindow : BaseWindow
{
	private const int fixedUiSize = 127;
	
	public UIGrid trojanHorseTroopsGrid;
	public UIGrid armyShipTroopsGrid;
	public UIGrid selectTroopsGrid;
	public GameObject troopGridContentPrefab;
	public UILabel armyShipTroopCountLabel;
	public UILabel trojanHorseTroopCountLabel;
	public GameObject troopCountLabelSetNormal;
	
	public UIGrid heroGrid;
	public GameObject heroGridContentPrefab;
	public UILabel heroCountLabel;
	/// <summary>
	/// Hero slot widgets. Slots below _heroTempleCount are unlocked, and ChangeSerializedTroopData
	/// reads each slot's heroObject when building the attack hero list.
	/// </summary>
	public GuildWarBattleWindowHeroComponent[] guildWarBattleWindowComponents;
	
	/// <summary>
	/// Slides between local y 0 (army ship mode) and y -100 (trojan horse mode), and OnMoveUpdate
	/// follows it by adjusting the two panels' clip ranges.
	/// </summary>
	public GameObject troopBarGo;
	public UIPanel trojanBarPanel;
	public UIPanel troopsBarPanel;
	
	public UILabel windowTitleLabel;

	private Player.PlayerData _myPlayerData = null;
	/// <summary>
	/// Holds one stacked grid item per troop type, whose TroopComponent.count is the number of that
	/// type; ChangeSerializedTroopData serializes these counts.
	/// </summary>
	private Dictionary<TroopType, GameObject> _trojanHorseTroopObject = new Dictionary<TroopType, GameObject>();
	private Dictionary<TroopType, GameObject> _armyShipTroopObject = new Dictionary<TroopType, GameObject>();
	/// <summary>
	/// Every selectable button in the bottom list, re-checked against capacity by
	/// CheckTrainingTroopButtons.
	/// </summary>
	private List<SelectTroopListButtonMsgHandler> _bottomTroopMsgComponentList = new List<SelectTroopListButtonMsgHandler>();

	/// <summary>
	/// Number of hero temples not being upgraded; it bounds every loop over hero slots.
	/// </summary>
	private int _heroTempleCount = 0;
	/// <summary>
	/// Total housing space of all selected troops, in both grids: moving a troop between the army
	/// ship and the trojan horse leaves it unchanged, and only removing it from the army ship in
	/// on-board mode lowers it.
	/// </summary>
	private int armyShipCapacity = 0;
	/// <summary>
	/// Housing space of the troops currently in the trojan horse, kept at or below
	/// cachedTrojanHorse.troopCapacity.
	/// </summary>
	private int trojanHorseCapacity = 0;

	/// <summary>
	/// 0 selects self-training; the attack button takes the guild path only for values above 0,
	/// while the title uses any nonzero value.
	/// </summary>
	private long targetUID = 0;
	/// <summary>
	/// Blocks the change button while the bar tween runs; OnMoveComplete clears it.
	/// </summary>
	private bool _isPanelMove = false;
	/// <summary>
	/// True means bottom-list clicks add troops to the army ship; false means army ship clicks move
	/// troops into the trojan horse.
	/// </summary>
	private bool isArmyShipOnBoard = true;

    /// <summary>
    /// The argument must be a boxed long, because the unboxing cast throws for any other type,
    /// including a boxed int.
    /// </summary>
    public override void Init(object windowInitArg)
	{
        base.Init(windowInitArg);

		targetUID = (long)windowInitArg;
		windowTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(targetUID != 0 ? LocalizationSystem.LocalizationType.TrainingHallTitle_Sparring : LocalizationSystem.LocalizationType.TrainingHallTitle_Training);
		_myPlayerData = Main.instance.myPlayerDataManager.playerData;

		_trojanHorseTroopObject.Clear();
		_armyShipTroopObject.Clear();
		_bottomTroopMsgComponentList.Clear();
		_isPanelMove = false;
		isArmyShipOnBoard = true;
		
		// The bar is reset to y 0 and OnMoveUpdate is called before the lists are built, so the
		// clip ranges match army ship mode from the start.
		troopBarGo.transform.localPosition = Vector3.zero;

		armyShipCapacity = 0;
		trojanHorseCapacity = 0;
		OnMoveUpdate();
		
		InitTroopList();
		InitHeroList();
    }
	
	public override void Close()
	{
		base.Close();
	}

	/// <summary>
	/// Both close paths empty the hero slots before popping the window.
	/// </summary>
	private void OnClickCloseButton()
	{
		DestroyHeroModel();
		WindowManager.instance.PopWindow(null);
	}
	
	private void DidOnClickCloseButton(object arg)
	{
		DestroyHeroModel();
		WindowManager.instance.PopWindow(null);
	}
	
	#region troop button

	/// <summary>
	/// Clears all three grids, finds the highest barrack level, and then creates one selectable
	/// button per troop type the barracks unlock.
	/// </summary>
	private void InitTroopList()
	{
		RenriVo.Base.RenriVoUtility.DeleteChildObject(selectTroopsGrid.gameObject, true);
		RenriVo.Base.RenriVoUtility.DeleteChildObject(armyShipTroopsGrid.gameObject, true);
		RenriVo.Base.RenriVoUtility.DeleteChildObject(trojanHorseTroopsGrid.gameObject, true);

		// With no barracks this stays 0, so only troop types whose required level is 0 get
		// buttons.
		int lastHouseLevel = 0;
		for (int i = 0; i < _myPlayerData.bgData.cachedBgBarracks.Count; i++)
		{
			if (_myPlayerData.bgData.cachedBgBarracks[i].bgProductTable.level > lastHouseLevel)
				lastHouseLevel = _myPlayerData.bgData.cachedBgBarracks[i].bgProductTable.level;
		}
		
		// Casts 0 through count-1 to TroopType in value order. Reaching TROJANHORSE ends the loop,
		// so no later type gets a button.
		int troopTypeCount = System.Enum.GetValues(typeof(TroopType)).Length;
		for (int type = 0; type < troopTypeCount; type++)
		{
			TroopType troopType = (TroopType)type;
			if (troopType == TroopType.TROJANHORSE)
				break;
			
			TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);
			if (troopProductTable.requiredBarrackLevel > lastHouseLevel)
				continue;
				
			GameObject gameObjcet = Instantiate(troopGridContentPrefab) as GameObject;
			TroopComponent component = gameObjcet.GetComponent<TroopComponent>();
			// Count 0 with the count label hidden, since bottom-list items are a source and carry
			// no stack count.
			component.Init(0, _myPlayerData.troopData.troopLevels[troopType]);
			component.troopImage.spriteName = troopProductTable.iconName;
			// The zero-padded level prefix keeps string order equal to level order, so a level 3
			// troop is named "03_" and sorts before a level 12 one named "12_".
			gameObjcet.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
			
			component.troopCountLabel.gameObject.SetActive(false);
			component.troopCountBackgroundImg.gameObject.SetActive(false);
			
			component.transform.parent = selectTroopsGrid.transform;
			component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
			component.transform.localPosition = Vector3.zero;

			SelectTroopListButtonMsgHandler troopListButtonMsg = gameObjcet.GetComponent<SelectTroopListButtonMsgHandler>();
			troopListButtonMsg.Init(this.OnClickTrainingTroopButton, troopType);
			_bottomTroopMsgComponentList.Add(troopListButtonMsg);
		}

		selectTroopsGrid.repositionNow = true;
		// Scrolls the list back to its start.
		selectTroopsGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
		
		// Begins at 0 because Init has just zeroed armyShipCapacity.
		string armyShipTroopCount = string.Format("{0}/{1}", 0, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
		armyShipTroopCountLabel.text = armyShipTroopCount;
		
		string trojanHorseTroopCount = string.Format("{0}/{1}", trojanHorseCapacity, Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
		trojanHorseTroopCountLabel.text = trojanHorseTroopCount;
		
		// Sets the initial enabled look of each button from the capacity now free.
		CheckTrainingTroopButtons();
	}

	#endregion

	#region hero button

	/// <summary>
	/// Counts usable temples, locks slots at or above that count, and then walks every hero. Heroes
	/// assigned to a temple fill the free slots in order and are listed checked; the rest are
	/// listed unchecked.
	/// </summary>
	private void InitHeroList()
	{
		RenriVo.Base.RenriVoUtility.DeleteChildObject(heroGrid.gameObject, true);
		// Runs before _heroTempleCount is recounted, so it clears as many slots as the previous
		// count.
		DestroyHeroModel();

		_heroTempleCount = 0;
		List<BgHeroTemple> heroTempleList = _myPlayerData.bgData.cachedBgHeroTemple;
		for (int i = 0; i < heroTempleList.Count; i++)
		{
			if (!heroTempleList[i].isBeingUpgraded)
				++_heroTempleCount;
		}
		
		int index = 0;
		for (int i = 0; i < guildWarBattleWindowComponents.Length; ++i)
		{
			// With 2 usable temples, slots 0 and 1 are unlocked and slot 2 onward is locked.
			bool isLock = (_heroTempleCount - i > 0) ? false : true;
			guildWarBattleWindowComponents[i].Init(null, isLock);
		}
		
		int slotCount = 0;
		foreach (HeroObject heroObject in _myPlayerData.heroData.heroObjects)
		{
			if (heroObject.currentBgHeroTemple != null)
			{
				// Once every usable slot is filled, further temple heroes are still listed, but
				// unchecked.
				if (_heroTempleCount <= slotCount)
				{
					CreateHeroComponent(index++, heroObject, false);
				}
				else
				{
					guildWarBattleWindowComponents[slotCount].Init(heroObject, true);
					CreateHeroComponent(index++, heroObject, true);
					
					++slotCount;
				}
			}
			else
			{
				CreateHeroComponent(index++, heroObject, false);
			}
		}
		
		// Shows slotted heroes over all listed heroes; 2 slotted out of 5 gives "2/5".
		string heroCount = string.Format("{0}/{1}", slotCount, index);
		heroCountLabel.text = heroCount;
		
		heroGrid.repositionNow = true;
		heroGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
	}
	
	/// <summary>
	/// Adds the click handler at runtime and passes this window so the handler can call
	/// ChangeGuildWarHero. The name is the index padded to three digits, 7 becomes "007", so names
	/// follow creation order.
	/// </summary>
	private void CreateHeroComponent(int index, HeroObject heroObject, bool isChecked, bool isDead = false)
	{
		GameObject gameObjcet = Instantiate(heroGridContentPrefab) as GameObject;
		TrainingHeroListButtonMsgHandler component = gameObjcet.AddComponent<TrainingHeroListButtonMsgHandler>();
		component.Init(this, heroObject, isChecked, isDead);

		gameObjcet.transform.parent = heroGrid.transform;
		gameObjcet.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
		gameObjcet.transform.localPosition = Vector3.zero;
		gameObjcet.name = index.ToString ("D3");
	}

	#endregion
	
	#region Btn callback.
	
	/// <summary>
	/// Both paths first check that nectar storage can hold the cost, and then that current nectar
	/// covers it. A shortfall opens a resource popup, and its callback starts the battle; otherwise
	/// a confirm popup is queued.
	/// </summary>
	private void OnClickAttackButton()
	{
		TwoButtonPopup.InitArguments initArg = new TwoButtonPopup.InitArguments();
		
		// 길드전투.
		if (targetUID > 0)
		{
			// The guild cost is the configured guildTraningNectar. The self-training cost is the
			// town hall's product capacity.
			if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedNectarStorage), 5.0f);
				return;
			}
			else if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				// Passes the shortfall; a cost of 500 with 300 held asks for 200. The callback
				// syncs the action log before starting.
				PopupHelper.instance.NeedResourcePopup((int)(ConfigDataTable.instance.guildTraningNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar), NguiController.CostType.NECTAR, delegate() {
					Main.instance.myPlayerDataManager.SyncActionLogData(OnClickGuildUserAttackStart);
				});
				return;
			}
			
			initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Title);
			initArg.descText = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringPopup_Desc);
			
			initArg.firstButtonArg = null;
			initArg.firstButtonClickHandler = (obj) => { OnClickGuildUserAttackStart(null); };
			initArg.firstButtonText = ConfigDataTable.instance.guildTraningNectar.ToString();
			initArg.secondButtonArg = null;
			initArg.secondButtonClickHandler = ClosePopup;
			initArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			
			initArg.resourceType = BasePopup.ResourceType.NECTAR;
			
			initArg.disableClose = false;
			initArg.closeButtonArg = null;
			initArg.closeButtonClilckHandler = ClosePopup;
		}
		else
		{
			if (_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedNectarStorage), 5.0f);
				return;
			}
			else if (_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				// Here the callback is OnClickSelfAttackStart directly, which performs its own
				// action log sync.
				PopupHelper.instance.NeedResourcePopup((int)(_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar), NguiController.CostType.NECTAR, OnClickSelfAttackStart);
				return;
			}
			
			initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Title);
			initArg.descText = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Desc);
			
			initArg.firstButtonArg = null;
			initArg.firstButtonClickHandler = (obj) =>
			{
				OnClickSelfAttackStart();
			};
			initArg.firstButtonText = _myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity.ToString("#,0");
			initArg.secondButtonArg = null;
			initArg.secondButtonClickHandler = ClosePopup;
			initArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			
			initArg.resourceType = BasePopup.ResourceType.NECTAR;
			
			initArg.disableClose = false;
			initArg.closeButtonArg = null;
			initArg.closeButtonClilckHandler = ClosePopup;
		}

		// Reached only when both nectar checks pass.
		PopupManager.instance.Enqueue<TwoButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
	}

	/// <summary>
	/// Closes the popup and deducts the nectar locally, then requests the opponent's data, which is
	/// handled by DidLoadTrainingGuildUserPlayerData.
	/// </summary>
	private void OnClickGuildUserAttackStart(object obj)
	{
		PopupManager.instance.Dequeue();
		_myPlayerData.bgData.SpendNectar((int)ConfigDataTable.instance.guildTraningNectar);
		NetworkManager.instance.RequestTrainingMatchingRead(DidLoadTrainingGuildUserPlayerData, targetUID);
	}

	/// <summary>
	/// Deducts the town hall cost, sends the training action log request, and then syncs. The sync
	/// callback starts the battle against the player's own data.
	/// </summary>
	private void OnClickSelfAttackStart()
	{
		PopupManager.instance.Dequeue();
		_myPlayerData.bgData.SpendNectar((int)_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity);
		NetworkManager.instance.RequestActionLogTrainingMode();
		Main.instance.myPlayerDataManager.SyncActionLogData(DidLoadTrainingSelfAttackPlayerData);
	}

	#endregion
	
	#region for train and combat system.
	
	/// <summary>
	/// Toggles between army ship and trojan horse modes. It is refused while a tween runs or while
	/// the trojan horse is unrepaired.
	/// </summary>
	private void OnClickChangeButton()
	{
		if (_isPanelMove == false && troopBarGo != null)
		{
			if (_myPlayerData.bgData.cachedTrojanHorse.isRepaired == false)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShippingWindow_TrojanNeedRepairDesc), 5.0f);
				return;
			}
			
			// Any y at or above -90 counts as army ship mode; y 0 goes to -100, and y -100 returns
			// to 0.
			if (troopBarGo.transform.localPosition.y >= -90.0f)
			{
				isArmyShipOnBoard = false;
				// In trojan mode the army ship buttons are re-evaluated against the trojan horse's
				// free space before the slide.
				CheckArmyShipTroopButtons();
				iTween.MoveTo(troopBarGo, iTween.Hash("position", new Vector3(0, -100.0f, 0), "islocal", true, "time", 0.3f,
																"oncomplete", "OnMoveComplete", "oncompletetarget", gameObject,
				                                "easetype", iTween.EaseType.easeOutBack, "onupdate", "OnMoveUpdate", "onupdatetarget", gameObject));
			}
			else
			{
				isArmyShipOnBoard = true;
				// Returning to army ship mode refreshes the bottom list and re-enables every army
				// ship button.
				CheckTrainingTroopButtons();
				CheckArmyShipTroopButtons();
				iTween.MoveTo(troopBarGo, iTween.Hash("position", new Vector3(0, 0, 0), "islocal", true, "time", 0.3f,
																"oncomplete", "OnMoveComplete", "oncompletetarget", gameObject,
				                                "easetype", iTween.EaseType.easeOutBack, "onupdate", "OnMoveUpdate", "onupdatetarget", gameObject));
			}
			
			// Set after the tween starts; iTween sends "OnMoveComplete" to this gameObject to
			// clear it.
			_isPanelMove = true;
		}
	}
	
	private void OnMoveComplete()
	{
		_isPanelMove = false;
	}
	
	/// <summary>
	/// Sets each panel's clip centre y from the bar's negated y. At y 0 the troops clip is at 0 and
	/// the trojan clip at -100; at y -100 they are at 100 and 0.
	/// </summary>
	private void OnMoveUpdate()
	{
		trojanBarPanel.clipRange = new Vector4(trojanBarPanel.clipRange.x, -troopBarGo.transform.localPosition.y - 100, trojanBarPanel.clipRange.z, 
												trojanBarPanel.clipRange.w);
		
		troopsBarPanel.clipRange = new Vector4(troopsBarPanel.clipRange.x, -troopBarGo.transform.localPosition.y,troopsBarPanel.clipRange.z, 
											troopsBarPanel.clipRange.w);
	}
	
	private void ClosePopup(object obj)
	{
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Appends the slotted heroes to guildAttackHeroList without clearing it first. It then
	/// serializes the player data and replaces its troop entries with the counts from the two
	/// grids.
	/// </summary>
	private Dictionary<string, object> ChangeSerializedTroopData()
	{
		// 영웅 셋팅.
		for (int i = 0; i < guildWarBattleWindowComponents.Length; i++)
		{
			if (guildWarBattleWindowComponents[i].heroObject != null)
			{
				_myPlayerData.heroData.guildAttackHeroList.Add(guildWarBattleWindowComponents[i].heroObject);
			}
		}
		
		// The "troopData" entry must be a Dictionary<string, object>; otherwise the as-cast gives
		// null and the index writes below throw.
		Dictionary<string, object> parameters = Main.instance.myPlayerDataManager.playerData.Serialize();
		
		// 병사 저장.
		Dictionary<string, object> troopData = parameters["troopData"] as Dictionary<string, object>;
		
		Dictionary<string, object> armyShipTroopObjectsParams = new Dictionary<string, object>();
		foreach (KeyValuePair<TroopType, GameObject> objects in _armyShipTroopObject)
		{
			// Keys are the troop type's enum name and values its stack count, so two units of one
			// type become {name: 2}. Troops moved into the trojan horse appear only in the second
			// map.
			armyShipTroopObjectsParams.Add(objects.Key.ToString (), objects.Value.GetComponent<TroopComponent>().count);
		}
		
		troopData["TROOPOBJECTS"] = armyShipTroopObjectsParams;
		
		Dictionary<string, object> trojanHorseTroopObjectsParams = new Dictionary<string, object>();
		foreach (KeyValuePair<TroopType, GameObject> objects in _trojanHorseTroopObject)
		{
			trojanHorseTroopObjectsParams.Add(objects.Key.ToString (), objects.Value.GetComponent<TroopComponent>().count);
		}
		
		troopData["TROOPOBJECTS_IN_TROJANHORSE"] = trojanHorseTroopObjectsParams;

		// 길드전투 병력은클라상에서만 하고. 서버로 데이터 전송하지 않음.
		if (troopData.ContainsKey("TROOPOBJECTS_IN_GUILDHALL"))
		{
			troopData.Remove("TROOPOBJECTS_IN_GUILDHALL");
		}
				
		return parameters;
	}
	
	// 길드원 복수전
	private void DidLoadTrainingGuildUserPlayerData(ServerErrorType errorType, object enemyPlayerData)
	{
		if (errorType != ServerErrorType.OK)
		{
			return;
		}
		
		FiveRocksManager.instance.TrackGuildMemberSparring(Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel());
		
		// The as-cast yields null if the enemy data is not a string-keyed dictionary.
		StartCoroutine(MoveToTrainingMode(enemyPlayerData as Dictionary<string, object>));
	}
	
	// 단체전
	private void DidLoadTrainingSelfAttackPlayerData(object obj)
	{
		if(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall != null){
			FiveRocksManager.instance.TrackTryTrainingMode(
				Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.level);
		}
		
		Dictionary<string, object> parameters = _myPlayerData.Serialize();
		parameters.Add("uid", 0);
		
		StartCoroutine(MoveToTrainingMode(parameters));
	}
	
	/// <summary>
	/// Waits for the attack loading HUD, then serializes the selection and exits build mode into
	/// training with both data sets.
	/// </summary>
	private IEnumerator MoveToTrainingMode(Dictionary<string, object> enemyData)
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0));
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("PLAYER_DATA" , ChangeSerializedTroopData());
		parameters.Add("ENEMY_DATA" , enemyData);
		
		Main.instance.buildController.Exit(Main.GameModeType.TRAINING, parameters);
	}
	
	private void CancelGuildAttack(object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	#endregion

	#region for Guild attack

	/// <summary>
	/// Re-initialises each of the first _heroTempleCount slots with no hero.
	/// </summary>
	private void DestroyHeroModel()
	{
		for (int i = 0; i < _heroTempleCount; i++)
		{
			if (guildWarBattleWindowComponents[i] != null)
			{
				guildWarBattleWindowComponents[i].Init(null, true);
			}
		}
	}

	/// <summary>
	/// Checking puts the hero into the first empty unlocked slot and returns false when none is
	/// empty; with 2 usable temples both full, it fails. Unchecking asks every unlocked slot to
	/// drop that hero and always returns true.
	/// </summary>
	public bool ChangeGuildWarHero(HeroObject heroObject, bool isChecked)
	{
		bool isSuccess = false;
		if (isChecked == true)
		{
			for (int i = 0; i < _heroTempleCount; i++)
			{
				if(guildWarBattleWindowComponents[i] != null){
					isSuccess = guildWarBattleWindowComponents[i].isEmptyHeroObject;
					if (isSuccess == true)
					{
						guildWarBattleWindowComponents[i].Init(heroObject, true);
						break;
					}
				}
				
			}
		}
		else
		{
			for (int i = 0; i < _heroTempleCount; i++)
			{
				if(guildWarBattleWindowComponents[i] != null){
					guildWarBattleWindowComponents[i].DestroyHeroModel(heroObject);
				}
			}
			
			isSuccess = true;
		}
		
		return isSuccess;
	}
	
	#endregion
	
	#region trojanHorse move

	/// <summary>
	/// Works only in trojan horse mode. It takes one unit off the trojan stack and adds it to the
	/// army ship stack, creating the stack if needed. armyShipCapacity stays the same because the
	/// unit remains selected.
	/// </summary>
	public void OnClickTrojanHorseTroopButton(GameObject obj, TroopType troopType)
	{
		if (isArmyShipOnBoard == true)
		{
			return;
		}
		
		if (_trojanHorseTroopObject.ContainsKey(troopType))
		{
			TroopComponent component =  _trojanHorseTroopObject[troopType].GetComponent<TroopComponent>();
			--component.count;
			component.troopCountLabel.text = "x" + component.count.ToString();
			
			if (component.count == 0)
			{
				GameObject.Destroy(component.gameObject);
				// Unity's Destroy is deferred to the end of the frame, so the item is unparented
				// now to keep it out of this repositioning.
				component.gameObject.transform.parent = null;
				
				_trojanHorseTroopObject.Remove(troopType);
				trojanHorseTroopsGrid.repositionNow = true;
			}
		}
		else
		{
			
		}
		
		TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);
		
		if (_armyShipTroopObject.ContainsKey(troopType))
		{
			TroopComponent component = _armyShipTroopObject[troopType].GetComponent<TroopComponent>();
			++component.count;
			component.troopCountLabel.text = "x" + component.count.ToString();
		}
		else
		{
			GameObject gameObjcet = Instantiate(troopGridContentPrefab) as GameObject;
			TroopComponent component = gameObjcet.GetComponent<TroopComponent>();
			component.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
			component.troopImage.spriteName = troopProductTable.iconName;
			gameObjcet.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
			component.transform.parent = armyShipTroopsGrid.transform;
			component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
			component.transform.localPosition = Vector3.zero;
			
			_armyShipTroopObject.Add(troopType, gameObjcet);
			
			SelectTroopListButtonMsgHandler troopListButtonMsg = gameObjcet.GetComponent<SelectTroopListButtonMsgHandler>();
			troopListButtonMsg.Init(this.OnClickArmyShipTroopButton, troopType);
			
			armyShipTroopsGrid.repositionNow = true;
		}
		
		// Frees the unit's housing space in the trojan horse and then refreshes which army ship
		// units still fit.
		trojanHorseCapacity -= troopProductTable.housingSpace;
		CheckArmyShipTroopButtons();
		
		string trojanHorseTroopCount = string.Format("{0}/{1}", trojanHorseCapacity, Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
		trojanHorseTroopCountLabel.text = trojanHorseTroopCount;
	}
	
	/// <summary>
	/// In army ship mode a click removes one unit from the selection entirely. In trojan mode it
	/// moves one unit into the trojan horse if it fits, and otherwise nothing changes.
	/// </summary>
	public void OnClickArmyShipTroopButton(GameObject obj, TroopType troopType)
	{
		TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);
		
		if (isArmyShipOnBoard == true)
		{
			// Clamped at 0 so the counter never shows a negative total.
			armyShipCapacity -= troopProductTable.housingSpace;
			if (armyShipCapacity < 0)
			{
				armyShipCapacity = 0;
			}
			
			string armyShipTroopCount = string.Format("{0}/{1}", armyShipCapacity, _myPlayerData.bgData.totalTroopCapacity);
			armyShipTroopCountLabel.text = armyShipTroopCount;
			
			if (_armyShipTroopObject.ContainsKey(troopType))
			{
				TroopComponent component = _armyShipTroopObject[troopType].GetComponent<TroopComponent>();
				--component.count;
				component.troopCountLabel.text = "x" + component.count.ToString();
				
				if (component.count == 0)
				{
					GameObject.Destroy(component.gameObject);
					component.gameObject.transform.parent = null;

					_armyShipTroopObject.Remove(troopType);
					armyShipTroopsGrid.repositionNow = true;
				}
			}
			else
			{
				
			}

			// Freed space may re-enable bottom-list buttons that were greyed out.
			CheckTrainingTroopButtons();
		}
		else
		{
			// Fits when the new total is at most the limit: with a limit of 20 and 15 used, a
			// 5-space unit fits and a 6-space unit does not.
			if (_myPlayerData.bgData.cachedTrojanHorse.troopCapacity >= trojanHorseCapacity + troopProductTable.housingSpace)
			{
				trojanHorseCapacity += troopProductTable.housingSpace;
				
				if (_armyShipTroopObject.ContainsKey(troopType))
				{
					TroopComponent component = _armyShipTroopObject[troopType].GetComponent<TroopComponent>();
					--component.count;
					component.troopCountLabel.text = "x" + component.count.ToString();
					
					if (component.count == 0)
					{
						GameObject.Destroy(component.gameObject);
						component.gameObject.transform.parent = null;

						_armyShipTroopObject.Remove(troopType);
						armyShipTroopsGrid.repositionNow = true;
					}
				}
				else
				{
					
				}
				
				if (_trojanHorseTroopObject.ContainsKey(troopType))
				{
					TroopComponent component = _trojanHorseTroopObject[troopType].GetComponent<TroopComponent>();
					++component.count;
					component.troopCountLabel.text = "x" + component.count.ToString();
				}
				else
				{
					GameObject gameObjcet = Instantiate(troopGridContentPrefab) as GameObject;
					TroopComponent component = gameObjcet.GetComponent<TroopComponent>();
					component.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
					component.troopImage.spriteName = troopProductTable.iconName;
					gameObjcet.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
					component.transform.parent = trojanHorseTroopsGrid.transform;
					component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
					component.transform.localPosition = Vector3.zero;
					
					_trojanHorseTroopObject.Add(troopType, gameObjcet);
					
					SelectTroopListButtonMsgHandler troopListButtonMsg = gameObjcet.GetComponent<SelectTroopListButtonMsgHandler>();
					troopListButtonMsg.Init(this.OnClickTrojanHorseTroopButton, troopType);
				
					trojanHorseTroopsGrid.repositionNow = true;
				}
				
				string trojanHorseTroopCount = string.Format("{0}/{1}", trojanHorseCapacity, Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
				trojanHorseTroopCountLabel.text = trojanHorseTroopCount;
				
				CheckArmyShipTroopButtons();
			}
		}
	}
	
	/// <summary>
	/// Adds one unit to the army ship only in army ship mode and only when it fits. With a total of
	/// 50 and 45 used, a 5-space unit is accepted and a 6-space unit is ignored. The capacity test
	/// itself is the guard; the button's enabled flag is not read.
	/// </summary>
	public void OnClickTrainingTroopButton(GameObject obj, TroopType troopType)
	{
		if (isArmyShipOnBoard == false)
		{
			return;
		}
		
		TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);
		if (_myPlayerData.bgData.totalTroopCapacity >= armyShipCapacity + troopProductTable.housingSpace)
		{
			armyShipCapacity += troopProductTable.housingSpace;
			
			if (_armyShipTroopObject.ContainsKey(troopType))
			{
				TroopComponent component = _armyShipTroopObject[troopType].GetComponent<TroopComponent>();
				++component.count;
				component.troopCountLabel.text = "x" + component.count.ToString();
			}
			else
			{
				GameObject gameObjcet = Instantiate(troopGridContentPrefab) as GameObject;
				TroopComponent component = gameObjcet.GetComponent<TroopComponent>();
				component.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
				component.troopImage.spriteName = troopProductTable.iconName;
				gameObjcet.name = troopProductTable.requiredBarrackLevel.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
				component.transform.parent = armyShipTroopsGrid.transform;
				component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
				component.transform.localPosition = Vector3.zero;
				
				_armyShipTroopObject.Add(troopType, gameObjcet);
				
				SelectTroopListButtonMsgHandler troopListButtonMsg = gameObjcet.GetComponent<SelectTroopListButtonMsgHandler>();
				troopListButtonMsg.Init(this.OnClickArmyShipTroopButton, troopType);
				
				armyShipTroopsGrid.repositionNow = true;
			}
			
			string armyShipTroopCount = string.Format("{0}/{1}", armyShipCapacity, _myPlayerData.bgData.totalTroopCapacity);
			armyShipTroopCountLabel.text = armyShipTroopCount;
			
			CheckTrainingTroopButtons();
		}
	}
	
	/// <summary>
	/// Includes inactive children. In army ship mode every item is enabled, since removing is
	/// always allowed; in trojan mode, items that no longer fit in the trojan horse are greyed out.
	/// </summary>
	private void CheckArmyShipTroopButtons()
	{
		SelectTroopListButtonMsgHandler[] troopListButtons = armyShipTroopsGrid.GetComponentsInChildren<SelectTroopListButtonMsgHandler>(true);
		if (isArmyShipOnBoard == true)
		{
			for (int i = 0; i < troopListButtons.Count(); i++)
			{
				if (troopListButtons[i].IsButtonEnable == false)
				{
					SetTrainingButtonEnable(troopListButtons[i]);
				}
			}
		}
		else
		{
			for (int i = 0; i < troopListButtons.Count(); i++)
			{
				TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopListButtons[i].troopType);
				
				if (_myPlayerData.bgData.cachedTrojanHorse.troopCapacity < trojanHorseCapacity + troopProductTable.housingSpace)
				{
					if (troopListButtons[i].IsButtonEnable == true)
					{
						SetTrainingButtonDisable(troopListButtons[i]);
					}
				}
				else
				{
					if (troopListButtons[i].IsButtonEnable == false)
					{
						SetTrainingButtonEnable(troopListButtons[i]);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Greys out each bottom button whose housing space would push the army ship total past
	/// totalTroopCapacity, and restores the others.
	/// </summary>
	private void CheckTrainingTroopButtons()
	{
		for (int i = 0; i < _bottomTroopMsgComponentList.Count(); i++)
		{
			TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(_bottomTroopMsgComponentList[i].troopType);
			if (_myPlayerData.bgData.totalTroopCapacity < armyShipCapacity + troopProductTable.housingSpace)
			{
				if (_bottomTroopMsgComponentList[i].IsButtonEnable == true)
				{
					SetTrainingButtonDisable(_bottomTroopMsgComponentList[i]);
				}
			}
			else
			{
				if (_bottomTroopMsgComponentList[i].IsButtonEnable == false)
				{
					SetTrainingButtonEnable(_bottomTroopMsgComponentList[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces the icon with a sprite named from the lowercased type name plus "B"; a type named X
	/// becomes "TroopCircleButton_xB".
	/// </summary>
	private void SetTrainingButtonDisable(SelectTroopListButtonMsgHandler troopMsgComponent)
	{
		troopMsgComponent.IsButtonEnable = false;
		
		TroopComponent component = troopMsgComponent.GetComponent<TroopComponent>();
		if (component != null)
		{
			component.troopImage.spriteName = "TroopCircleButton_" + troopMsgComponent.troopType.ToString().ToLower() + "B";
		}
	}
	
	/// <summary>
	/// Uses the same name without the "B" suffix, which replaces the iconName sprite set when the
	/// item was created.
	/// </summary>
	private void SetTrainingButtonEnable(SelectTroopListButtonMsgHandler troopMsgComponent)
	{
		troopMsgComponent.IsButtonEnable = true;
		
		TroopComponent component = troopMsgComponent.GetComponent<TroopComponent>();
		if (component != null)
		{
			component.troopImage.spriteName = "TroopCircleButton_" + troopMsgComponent.troopType.ToString().ToLower();
		}
	}
	#endregion
}
