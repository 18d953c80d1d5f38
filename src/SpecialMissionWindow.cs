/*
 * Drives the hell-portal special mission window. It has a category frame of portals and a
 * subcategory frame listing the missions of the chosen portal, plus a key counter and an optional
 * mission-gem discount banner. Init reads the player's special mission data and the first hell
 * gate building, sizes the key slots to that building's capacity and shows the category frame.
 * Update then keeps the key timer, key images, discount countdown and rotation reset in step each
 * frame. Starting a mission passes through the hero preparation callback, PlayMission, the server
 * start request and a loading coroutine before leaving for the defense mode, with two flags
 * blocking repeated starts. When no key is left, a purchase popup appears, and a successful
 * purchase reruns the start click through a stored callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayerData = Player.PlayerData;
using Player.Bg;
using System.Collections;

public class SpecialMissionWindow : BaseWindow
{
	public class InitArguments
	{
		public Dictionary<string, long> myClearTimeList;
	}

	public UnityEngine.GameObject helpButton;
	public UnityEngine.GameObject closeButton;

	public UnityEngine.GameObject 	specialMissionCategoryGo;
	public UnityEngine.GameObject 	specialMissionSubcategoryGo;

	/// <summary>
	/// One slot per possible key. Init hides slots at or beyond the hell gate capacity, and Update
	/// lights one image per remaining key; e.g. capacity 3 with 2 keys lights slots 0 and 1, leaves
	/// slot 2 as a bare background and hides slots 3 and 4.
	/// </summary>
	public UnityEngine.GameObject[] keyImages = new UnityEngine.GameObject[5];
	public UnityEngine.GameObject[] keyBackgrounds = new UnityEngine.GameObject[5];
	public UILabel keyRemainingTimeLabel;

	public UnityEngine.GameObject missionStartButtonGo;

	public UILabel portalTitleLabel;
	public UILabel remainingResetTimeLabel;

	public UnityEngine.GameObject purchaseKeyPopupGo;

	/// <summary>
	/// Indexed in step with the name-sorted mission buttons in ActivateSpecialMission, so label i
	/// describes button i.
	/// </summary>
	public UILabel[] missionTitleLabel = new UILabel[5];
	public UILabel[] recommendedLevelLabel = new UILabel[5];
	
	public UnityEngine.GameObject discountEventGo;
	public UILabel discountEventLabel;
	public UILabel discountRemainingTimeLabel;
	/// <summary>
	/// Set in Init only when the applied discount event is found among the build mode events;
	/// Update reads its end time while the banner is active.
	/// </summary>
	protected DiscountMissionGem 			discountEvent;
	protected int							_discountRate;
	/// <summary>
	/// Applied discount event; its rate feeds every key price shown, checked and charged through
	/// CalcDiscountedValue.
	/// </summary>
	EventManager.appliedEventInfo eventInfo = new EventManager.appliedEventInfo();
	/// <summary>
	/// Last countdown value drawn, so Update rewrites the discount label only when the value
	/// changes.
	/// </summary>
	private long							_oldDiscountRemainingTime = -1;

	/// <summary>
	/// Action rerun after a successful key purchase; set only when a start is blocked for lack of a
	/// key, and cleared whenever ClosePopup runs.
	/// </summary>
	private PurchaseKeyDelegate				_purchaseCallback;

	private SpecialMissionButton			_oldMissionButton;

	public SpecialMissionButton				curMissionButton { get; private set; }

	private SpecialMissionButton			_availableMissionButton;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		helpButton.SetActive(false);

		InitArguments args = windowInitArg as InitArguments;

		// A call without InitArguments stops after base setup and hiding help, leaving the rest of
		// the window as it was.
		if(args == null)
			return;

		purchaseKeyPopupGo.SetActive(false);
				
		_oldMissionButton = null;
		curMissionButton = null;

		// The banner shows only when an event applies and its id is found among the build mode
		// events; otherwise it is hidden and Update skips the countdown.
		eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_MISSIONGEM, null);
		discountEventGo.SetActive(eventInfo.eventId != null);
		if(discountEventGo.activeSelf)
		{
			if(EventManager.instance.buildModeEvent.ContainsKey(eventInfo.eventId))
			{
				discountEvent = EventManager.instance.buildModeEvent[eventInfo.eventId] as DiscountMissionGem;
				discountEventLabel.text = 	string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.DiscountEvent_Discount),
						eventInfo.rate);
			}
			else 
			{
				discountEventGo.SetActive(false);
			}
		}
		//	initialize
		_initArguments = (InitArguments)windowInitArg;

		_specialMissionData = Main.instance.myPlayerDataManager.playerData.specialMissionData;
		// Takes the first hell gate building; its product table capacity is the key maximum used
		// for the slot layout, the MAX label and the purchase check.
		_bgHellGate = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HELLGATE).ElementAt(0) as BgHellGate;

		for(int i = 0; i < keyBackgrounds.Length; i++)
		{
			if(i >= _bgHellGate.bgProductTable.capacity)
			{
				keyImages[i].SetActive(false);
				keyBackgrounds[i].SetActive(false);
			}
			else 
			{
				keyBackgrounds[i].SetActive(true);	
			}
		}
		// -1 makes the first Update see a changed count and redraw the key images, unless the
		// count is itself -1.
		_prevKeyCount = -1;
		_isKeyFull = (_specialMissionData.remainingKeyCount >= _bgHellGate.bgProductTable.capacity);
		if(_isKeyFull)
		{
			keyRemainingTimeLabel.text = "MAX";
		}
		else 
		{
			// Below capacity the label counts down to the next key charge.
			keyRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_specialMissionData.GetRemainingTimeToNextTicketCountCharge());
		}

		InitSpecialMissionCategoryFrame();

		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	public override void Close()
	{
		base.Close();

		// Hiding the subcategory frame and clearing the checkbox and ring leave no stale selection
		// visible the next time the window opens.
		specialMissionSubcategoryGo.SetActive(false);

		if(curMissionButton != null)
		{
			UICheckbox checkbox = curMissionButton.gameObject.GetComponent<UICheckbox>();
			checkbox.isChecked = false;
			curMissionButton.selectedRingGo.SetActive(false);
		}
}

	/// <summary>
	/// Runs every frame while the window is active.
	/// </summary>
	private void	Update()
	{		
		var currentRemainingKeyCount = _specialMissionData.remainingKeyCount;

		// Below capacity the label shows the countdown to the next charge; at or above capacity it
		// reads MAX.
		if(currentRemainingKeyCount < _bgHellGate.bgProductTable.capacity)
		{
			var remainingTime = _specialMissionData.GetRemainingTimeToNextTicketCountCharge();
			
			string	remainingTimeText = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
			keyRemainingTimeLabel.text = remainingTimeText;
		
		}
		else 
		{
			keyRemainingTimeLabel.text = "MAX";	
		}

		// Key images are redrawn only when the remaining count changes.
		if(_prevKeyCount != currentRemainingKeyCount)
		{
			_prevKeyCount = currentRemainingKeyCount;			
			for(int i = 0; i < keyImages.Length; i++)
			{
				if(i < _prevKeyCount)
				{
					keyImages[i].SetActive(true);
				}
				else 
				{
					keyImages[i].SetActive(false);
				}
			}		
		}

		// Once server time reaches the next rotation, the window re-runs Init and drops back to
		// the category frame.
		if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= _specialMissionData.nextRotateBaseTime)
		{
			OnClickBackButton();
		}
		if(discountEventGo.activeSelf)
		{
			long discountRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(discountEvent.endTime);

			// A countdown at or below zero hides the banner, which also skips this block on later
			// frames.
			if(discountRemainingTime > 0)
			{
				if(_oldDiscountRemainingTime != discountRemainingTime)
				{
					_oldDiscountRemainingTime = discountRemainingTime;

					discountRemainingTimeLabel.text =  string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain),
	                                                                 JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._oldDiscountRemainingTime));
				}
			}
			else 
			{			
				discountEventGo.SetActive(false);
			}		
		}
	}

	private void InitSpecialMissionCategoryFrame()
	{
		specialMissionCategoryGo.SetActive(true);
		specialMissionSubcategoryGo.SetActive(false);

		// From the category frame the close button closes the whole window; the subcategory frame
		// rewires it to OnClickBackButton.
		closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
	}

	private void InitSpecialMissionSubcategoryFrame(PortalType portalType)
	{
		//	if mission available
		if(portalType != PortalType.NONE)
		{
			// The start button stays hidden until OnClickMissionButton selects a mission.
			missionStartButtonGo.SetActive(false);

			specialMissionCategoryGo.SetActive(false);
			specialMissionSubcategoryGo.SetActive(true);

			// In the subcategory frame the close button returns to the categories instead of
			// closing the window.
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";

			ActivateSpecialMission(portalType);
		}
		else 
		{
			// NONE marks a portal with no missions; the second and third portal clicks both land
			// here.
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UnderConstruction), 5.0f);
		}
	}
		
	private void	ActivateSpecialMission(PortalType portalType)
	{
		// The reset countdown is nextRotateBaseTime minus the current server time; e.g. 5000 minus
		// 4400 gives 600, formatted as a short string.
		remainingResetTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_StageResetTimeTitle), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_specialMissionData.nextRotateBaseTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
		// Includes inactive children, so hidden buttons can be set up and shown.
		List<SpecialMissionButton> cmps = specialMissionSubcategoryGo.transform.GetComponentsInChildren<SpecialMissionButton>(true).ToList();	
		// Sorting by GameObject name gives a fixed order, so button i lines up with mission table
		// i and with the title and level labels at i.
		cmps.Sort((SpecialMissionButton cmp1, SpecialMissionButton cmp2) => 
		          {
			return cmp1.gameObject.name.CompareTo(cmp2.gameObject.name);
		});
		string serverNextAvailableMissionId = Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId;	
			
		// Missions of the event linked to the chosen portal type.
		List<Player.Mission.SpecialMissionInfoTable> missionTables = Player.Mission.MissionTable.instance.GetSpecialMissionInfoTablesByMissionEventId(_specialMissionData.GetSpecialMissionEventId(portalType));			
		if(missionTables.Count > 0)
		{
			// Only min(buttons, tables) entries are filled; e.g. five buttons and three tables set
			// up buttons 0 to 2 and leave the rest untouched.
			for (int i = 0; i < UnityEngine.Mathf.Min(cmps.Count, missionTables.Count); i++)
			{
				cmps [i].gameObject.SetActive(true);
				var uiButtonMessage = cmps [i].gameObject.GetComponent<UIButtonMessage>();
				uiButtonMessage.target = cmps [i].gameObject;
				uiButtonMessage.functionName = "OnClickMissionButton";
				
				cmps [i].Init(missionTables.ElementAt(i).id);
				missionTitleLabel[i].text = missionTables.ElementAt(i).missionTitle;
				recommendedLevelLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_RecommendTHWLv), missionTables.ElementAt(i).recommendedLevel);
				
				string cmpsMissionId = cmps[i].missionId;
				// Remembers the button whose mission the server reports as next available.
				if(serverNextAvailableMissionId == cmpsMissionId)
				{
					_availableMissionButton = cmps[i];
				}
			}		
		}

		// Without a match, the last button in name order is used.
		if(_availableMissionButton == null)
		{
			_availableMissionButton = cmps[cmps.Count - 1];
		}
	}	
	
	private void OnClickPurchaseKey()
	{
		purchaseKeyPopupGo.SetActive(false);
		
		// Buying is offered only below capacity; at capacity a key-full message is shown instead.
		if(_specialMissionData.remainingKeyCount < _bgHellGate.bgProductTable.capacity)
		{
			TwoButtonPopup.InitArguments popupArguments = new TwoButtonPopup.InitArguments();
			popupArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Title);
			popupArguments.descText =
				string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_BuyKeyDesc),
				              EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate));
			popupArguments.resourceType = TwoButtonPopup.ResourceType.GEM;		
			popupArguments.firstButtonText = EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate).ToString();
			// Confirm goes to PurchaseKey; cancel and close both go to ClosePopup, which dequeues
			// the popup.
			popupArguments.firstButtonClickHandler = PurchaseKey;
			popupArguments.firstButtonArg = null;		
			popupArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Cancel);
			popupArguments.secondButtonClickHandler = ClosePopup;
			popupArguments.secondButtonArg = null;
			popupArguments.closeButtonClilckHandler = ClosePopup;
			popupArguments.closeButtonArg = null;
			
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArguments);
		}
		else 
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_HellPortalKeyFull), 5.0f);
		}
	}
	
	
	private void PurchaseKey(object arg)
	{
		// The gem check runs locally against the discounted next key price; too few gems replace
		// this popup with the need-gem popup without any server request.
		if(EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate) <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
		{			
			_specialMissionData.RequestPurchaseKey(ResponsePurchaseKey);
		}
		else 
		{
			PopupManager.instance.Dequeue();
			PopupHelper.instance.NeedGemPopup();
		}
	}
	
	private void ResponsePurchaseKey(ServerErrorType error)
	{
		// On a server error the popup stays open and no gems are deducted locally.
		if (error != ServerErrorType.SERVER_SUCCESS)
		{
			NetworkManager.instance.ShowSystemMessageServerError(error, 5.0f);
			return;
		}
		// Only after the server confirms are the discounted key price recorded and the gems
		// deducted locally.
		FiveRocksManager.instance.TrackUsedGemInBuyingKey(EventManager.instance.CalcDiscountedValue(_specialMissionData.keyPrice,eventInfo.rate));

		Main.instance.myPlayerDataManager.playerData.basicData.UseGem(EventManager.instance.CalcDiscountedValue(_specialMissionData.keyPrice, eventInfo.rate));

		// Runs the stored start action, if any, before ClosePopup clears it and dequeues the
		// popup.
		if (_purchaseCallback != null)
			_purchaseCallback(); 	
		
		ClosePopup(null);
	}
	
	private void ClosePopup(object arg)
	{
		_purchaseCallback = null;
		PopupManager.instance.Dequeue();
	}
	
	private void OnClickFirstPortal()
	{
		// Only the first portal has missions, listed under the hero experience portal type.
		InitSpecialMissionSubcategoryFrame(PortalType.HEROEXP);
		portalTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_HeroExpPortalName);
	}
	
	private void OnClickSecondPortal()
	{
		InitSpecialMissionSubcategoryFrame(PortalType.NONE);
	}
	
	private void OnClickThirdPortal()
	{
		InitSpecialMissionSubcategoryFrame(PortalType.NONE);
	}
	
	/// <summary>
	/// Moves the selection from the previous button to this one and reveals the start button; Init
	/// and Close clear the selection.
	/// </summary>
	public void OnClickMissionButton(SpecialMissionButton missionButton)
	{	
		_oldMissionButton = curMissionButton;
		curMissionButton = missionButton;
			
		if(_oldMissionButton != null)
			_oldMissionButton.SetSelected(false);
		if(curMissionButton != null)
		{
			curMissionButton.SetSelected(true);
			missionStartButtonGo.SetActive(true);
		}
	}
	
	/// <summary>
	/// Last step before the server: asks the special mission data to start missionId, with the
	/// reply handled in ResponseSpecialMissionStart.
	/// </summary>
	private void 	OnClickActivateMissionDefense(string missionId, JWWW.WWWItem item)
	{	
		_specialMissionData.RequestStart(missionId, ResponseSpecialMissionStart);
	}

	private void	ResponseSpecialMissionStart(ServerErrorType errorType)
	{
		// On failure both start flags are cleared, so the player can press start again.
		if(errorType != ServerErrorType.SERVER_SUCCESS)
		{
			_isOnHeroPreparedCallbackCalled = false;
			_isStartMissionButtonPressed = false;
			return;
		}		

		// Snapshot of the player data that StartSpecialMissionInterval hands to the defense
		// mission mode.
		Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();
		_isOnHeroPreparedCallbackCalled = false;
		
		StartCoroutine(StartSpecialMissionInterval());
	}

	/// <summary>
	/// Waits for the attack loading HUD to finish activating, then leaves build mode for the
	/// defense mission with the player snapshot and the mission table chosen in PlayMission.
	/// </summary>
	private IEnumerator 	StartSpecialMissionInterval()
	{
	
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
		param.Add("MISSION_INFO_TABLE", _missionTable);
		
		_isStartMissionButtonPressed = false;
		Main.instance.buildController.Exit(Main.GameModeType.DEFENSE_MISSION, param);
	}

	/// <summary>
	/// Start button handler. _isStartMissionButtonPressed blocks re-entry while a start is in
	/// progress, and each early exit clears it again. Checks run in order: a selection, an unlocked
	/// mission, a known SPECIAL_DEFENSE mission, then a key.
	/// </summary>
	private void OnClickActivateMissionButton()
	{
		if(_isStartMissionButtonPressed)
		{
			return;
		}

		_isStartMissionButtonPressed = true;
		
		if(curMissionButton == null)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialMissionWindow_CannotPlayMissionNoSelect), 5.0f);
			_isStartMissionButtonPressed = false;
			return;
		}
		if(curMissionButton.locked)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialMissionWindow_CannotPlayMissionLocked), 5.0f);
			_isStartMissionButtonPressed = false;
			return;
		}
		if(IsPreparedForMission(curMissionButton.missionId) == false)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_CannotPlayMission), 5.0f);
			_isStartMissionButtonPressed = false;
		}
		else if(this._specialMissionData.remainingKeyCount > 0)
		{
			// Hero preparation reports back through OnHeroPreparedForBattle or
			// OnHeroPrepareCancel, and the pressed flag stays set until then.
			Main.instance.buildController.PrepareHeroForBattle(OnHeroPreparedForBattle, curMissionButton.missionId, OnHeroPrepareCancel);
		}
		else 
		{			
			// With no key left, a successful purchase calls this method again through
			// ResponsePurchaseKey.
			this._purchaseCallback = OnClickActivateMissionButton;
			
			TwoButtonPopup.InitArguments popupArguments = new TwoButtonPopup.InitArguments();
			popupArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_BuyKey);
			popupArguments.descText =
				string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_NoKeyDesc),
				              EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate));
			popupArguments.resourceType = TwoButtonPopup.ResourceType.GEM;		
			popupArguments.firstButtonText = EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate).ToString();
			popupArguments.firstButtonClickHandler = PurchaseKey;
			popupArguments.firstButtonArg = null;		
			popupArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Cancel);
			popupArguments.secondButtonClickHandler = ClosePopup;
			popupArguments.secondButtonArg = null;
			popupArguments.closeButtonClilckHandler = ClosePopup;
			popupArguments.closeButtonArg = null;
			
			PopupManager.instance.Enqueue<TwoButtonPopup>(popupArguments);
			
			// Cleared so the rerun after a purchase is not stopped by the re-entry guard.
			_isStartMissionButtonPressed = false;
		}
	}
	
	private void 	OnHeroPreparedForBattle(object arg)
	{
		// Only the first preparation callback per start plays the mission; the flag is cleared
		// again after the server reply.
		if(this._isOnHeroPreparedCallbackCalled == true)
			return;
		
		this._isOnHeroPreparedCallbackCalled = true;
		
		// The callback argument carries the mission id; a non-string argument gives null.
		string hereoPreparedMissionId = arg as string;
		
		this.PlayMission(hereoPreparedMissionId);
	}
	
	private void 	OnHeroPrepareCancel(object arg)
	{
		this._isStartMissionButtonPressed = false;
	}
	
	/// <summary>
	/// True only when missionId is in the special mission tables and its type is SPECIAL_DEFENSE;
	/// an unknown id returns false.
	/// </summary>
	private bool IsPreparedForMission(string missionId)
	{
		Player.Mission.SpecialMissionInfoTable missionTable = 	null;
		if(Player.Mission.MissionTable.instance.specialMissionInfoTables.ContainsKey(missionId))
		{
			missionTable = Player.Mission.MissionTable.instance.specialMissionInfoTables[missionId];
		}
		else 
		{
			return false;
		}
		
		if(missionTable.missionType == Player.Mission.MissionType.SPECIAL_DEFENSE )
		{			
			return true;
		}
		return false;
	}
	
	private	void	PlayMission(string missionId)
	{
		if(Player.Mission.MissionTable.instance.specialMissionInfoTables.ContainsKey(missionId))
		{
			// Stores the table for the loading coroutine and records the attempt.
			_missionTable = Player.Mission.MissionTable.instance.specialMissionInfoTables[missionId];
			FiveRocksManager.instance.TrackMissionId(missionId);
			FiveRocksManager.instance.TrackTrySpecialMission();
		}
		
		if(_missionTable != null)
		{	
			Player.Mission.MissionType missionType = _missionTable.missionType;		
			switch(missionType)
			{
				case Player.Mission.MissionType.SPECIAL_DEFENSE:
					
					//	훈련 마저
					foreach(var bgBarrack in Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks)
					{
						// Barracks that are upgrading, or whose training is not stopped, are left
						// alone.
						if(bgBarrack.isBeingUpgraded) continue;
						if(bgBarrack.isStoped == false) continue;
						
						bgBarrack.isStoped = false;
						// Restarts training with its progress kept: the start time becomes now
						// minus the time already trained, e.g. now 1000 and elapsed 120 give 880.
						bgBarrack.trainStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
					}
					
					OnClickActivateMissionDefense(missionId, null);
					break;
			}
		}
		else 
		{
			Debugger.LogMessage("s_tab에 등록되지 않은 npc 미션 입니다", missionId);
		}
	}
	
	/// <summary>
	/// Mission table chosen in PlayMission and passed to the defense mode as MISSION_INFO_TABLE.
	/// </summary>
	private	Player.Mission.SpecialMissionInfoTable				_missionTable;

	private	PortalType 											_portalType;
	private	bool												_isStartMissionButtonPressed = false;
	private	bool												_isOnHeroPreparedCallbackCalled = false;
	private	Player.SpecialMissionData							_specialMissionData;
	private BgHellGate											_bgHellGate;

	private	bool												_isKeyFull;
	private int													_prevKeyCount;

	private void	OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}

	private List<Player.Mission.SpecialMissionInfoTable>	_missionTables = new List<Player.Mission.SpecialMissionInfoTable>();

	private void	OnClickBackButton()
	{
		// Re-running Init clears the selection, refreshes the key display and discount banner, and
		// shows the category frame again.
		Init(_initArguments);
	}

	public enum PortalType
	{
		HEROEXP,
		NONE,		
	};

	public delegate void PurchaseKeyDelegate();

	private InitArguments _initArguments = new InitArguments();
}
