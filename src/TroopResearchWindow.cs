/*
 * Shows the next research upgrade for one troop type and starts that research in the laboratory.
 * Init takes a TroopType, looks for a running troop-upgrade discount, gets the player's laboratory
 * and troop data, and greys out the research button while the laboratory is busy. It then fills
 * the labels through SetResearchInfoData, which calls SetTroopInfoBar and SetProperty. Update
 * refreshes the discount countdown. Research recomputes the cost and checks the discount,
 * laboratory state, level and resources before starting; Close restores the button sprites that
 * Init replaced.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player.Troop;
using Player.Bg;
using LocalizationSystem;

public class TroopResearchWindow : BaseWindow
{
	/// <summary>
	/// Keys into _researchButtonSpriteNameBackupDic for the three button sprites that Init swaps
	/// out.
	/// </summary>
	private const string NORMAL_SPRITE = "normalSprite";
	private const string HOVER_SPRITE = "hoverSprite";
	private const string PRESSED_SPRITE = "pressedSprite";

	public UILabel researchInfoTitle;

	public UITexture troopImage;
	public UILabel researchTimeLabel;
	public UILabel researchCostLabel;
	public UISprite researchCostType;
	public UIImageButton researchButton;

	public GameObject dpsGo;
	public GameObject hpGo;
	public GameObject trainingCostGo;

	public UILabel favoriteTarget;
	public UILabel damageType;
	public UILabel target;
	public UILabel housingSpace;
	public UILabel trainingTime;
	public UILabel movementSpeed;

	/// <summary>
	/// Top values of the three stat bars, taken in SetTroopInfoBar from the last level row of the
	/// troop's table.
	/// </summary>
	private int _maxDps = 0;
	private int _maxHp = 0;
	private int _maxTrainingCost = 0;

	private TroopData _troopData;
	private TroopType _currentTroopType;
	private BgLaboratory _bgLaboratory;

	public GameObject discountResearchEventGo;
	public UILabel discountResearchEventLabel;
	public UILabel eventRemainingTimeLabel;

	/// <summary>
	/// Set only when Init finds a discount event running now; _discountRate copies its rate for the
	/// cost display.
	/// </summary>
	private DiscountTroopUpgrade _discountEvent = null;
	private int _discountRate = 0;

	/// <summary>
	/// Last countdown value written to the label; -1 makes the first Update with a positive
	/// remaining time write it.
	/// </summary>
	private long _oldRemainingTime = -1;

	/// <summary>
	/// Holds the button's own sprite names while Init shows the disabled sprite; when empty, Close
	/// has nothing to restore.
	/// </summary>
	private Dictionary<string, string> _researchButtonSpriteNameBackupDic = new Dictionary<string, string>();

	/// <summary>
	/// Ignores any argument that is not a TroopType. The discount state is cleared first, since the
	/// event-ended popup in Research calls Init again on this same window.
	/// </summary>
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		if (windowInitArg is TroopType)
		{
			_discountEvent = null;
			_discountRate = 0;

			discountResearchEventGo.SetActive(false);
			// Takes the first build-mode event whose start is before now, whose end is after now
			// and whose type is the troop-upgrade discount; its rate fills the localized discount
			// text.
			foreach(KeyValuePair<string, BaseEvent> item in EventManager.instance.buildModeEvent)
			{
				if( item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					&& item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					&& item.Value.eventType == BaseEvent.EventType.DISCOUNT_TROOPUPGRADE )
				{
					_discountEvent = item.Value as DiscountTroopUpgrade;
					discountResearchEventGo.SetActive(true);
					_discountRate = _discountEvent.rate;
					discountResearchEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _discountRate);
					break;
				}
			}



			TroopType troopType = (TroopType) windowInitArg;

			// Uses the first laboratory among the player's buildings.
			_bgLaboratory = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.LABORATORY).ElementAt(0) as Player.Bg.BgLaboratory;
			_troopData = Main.instance.myPlayerDataManager.playerData.troopData;

			_currentTroopType = troopType;

			// Re-enabled on every Init. The busy state below is shown through sprites, not
			// isEnabled, so the button still takes clicks and Research then reports that the
			// laboratory is busy.
			if (researchButton != null)
				researchButton.isEnabled = true;

			if (_bgLaboratory != null && _bgLaboratory.isResearching && researchButton != null)
			{
				// Cleared before the Adds, which would throw on keys left from an earlier Init.
				_researchButtonSpriteNameBackupDic.Clear();
				_researchButtonSpriteNameBackupDic.Add(NORMAL_SPRITE, researchButton.normalSprite);
				_researchButtonSpriteNameBackupDic.Add(HOVER_SPRITE, researchButton.hoverSprite);
				_researchButtonSpriteNameBackupDic.Add(PRESSED_SPRITE, researchButton.pressedSprite);
				researchButton.normalSprite = researchButton.disabledSprite;
				researchButton.hoverSprite = researchButton.disabledSprite;
				researchButton.pressedSprite = researchButton.disabledSprite;
				// The visible target sprite is set as well, and MakePixelPerfect resizes it to
				// that sprite's native size.
				researchButton.target.spriteName = researchButton.disabledSprite;
				researchButton.target.MakePixelPerfect();
			}

			SetResearchInfoData();
		}
	}

	/// <summary>
	/// Puts back each saved sprite name and empties the backup, so a later Close after a non-busy
	/// Init changes nothing.
	/// </summary>
	public override void Close()
	{
		base.Close();

		if (researchButton != null && _researchButtonSpriteNameBackupDic.Count > 0)
		{
			// 버튼 쪽 복구
			if (_researchButtonSpriteNameBackupDic.ContainsKey(NORMAL_SPRITE))
				researchButton.normalSprite = _researchButtonSpriteNameBackupDic[NORMAL_SPRITE];
			if (_researchButtonSpriteNameBackupDic.ContainsKey(HOVER_SPRITE))
				researchButton.hoverSprite = _researchButtonSpriteNameBackupDic[HOVER_SPRITE];
			if (_researchButtonSpriteNameBackupDic.ContainsKey(PRESSED_SPRITE))
				researchButton.pressedSprite = _researchButtonSpriteNameBackupDic[PRESSED_SPRITE];
			_researchButtonSpriteNameBackupDic.Clear();
		}
	}

	/// <summary>
	/// Rewrites the countdown only when the remaining time is positive and has changed, so at 0 the
	/// label keeps its last text.
	/// </summary>
	private void Update()
	{
		if (_discountEvent != null && discountResearchEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
			if (remainingTime > 0 && _oldRemainingTime != remainingTime )
			{
				_oldRemainingTime = remainingTime;
				eventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
			}
		}
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	/// <summary>
	/// The cost comes from the next level row: gold when upgradeGold is non-zero, otherwise nectar.
	/// E.g. upgradeGold 0 and upgradeNectar 5000 give the nectar icon and 5000, discounted first
	/// when a rate is set.
	/// </summary>
	private void SetResearchInfoData()
	{
		int id;
		bool isGold;

		TroopProductTable result = _troopData.GetCurrentLevelTroopProductTable(_currentTroopType);
		TroopProductTable nextUpgradeResult = _troopData.GetNextUpgradeTroopProductTable(_currentTroopType);

		if (nextUpgradeResult.upgradeGold != 0)
		{
			id = nextUpgradeResult.upgradeGold;
			researchCostType.spriteName = "CommonIcon_Resource_Gold";
			isGold = true;
		}
		else
		{
			id = nextUpgradeResult.upgradeNectar;
			researchCostType.spriteName = "CommonIcon_Resource_Nectar";
			isGold = false;
		}

		if (_discountRate > 0)
			id = EventManager.instance.CalcDiscountedValue(id, _discountRate);

		researchCostLabel.text = id.ToString();

		troopImage.mainTexture = nextUpgradeResult.troopPose;

		// The title shows the troop name, the level stored for this troop in the laboratory's
		// levelList, and that level plus one.
		researchInfoTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LaboratoryWindow_TroopTitle), result.name, _bgLaboratory.levelList[_currentTroopType], _bgLaboratory.levelList[_currentTroopType] + 1);
		long researchTime = nextUpgradeResult.upgradeTime;

		researchTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(researchTime);

		// Compared with the discounted cost, so a discount can turn a red label white.
		if (isGold)
			researchCostLabel.color = id <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold ? Color.white : Color.red;
		else
			researchCostLabel.color = id <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;

		SetTroopInfoBar(_currentTroopType);

		SetProperty(result);
	}

	/// <summary>
	/// Each bar gets the current value, the next-level value and the maximum. DPS is attackDamage
	/// divided by attackInterval, rounded, e.g. damage 30 every 2 gives 15.
	/// </summary>
	private void SetTroopInfoBar(TroopType troopType)
	{
		TroopProductTable result = _troopData.GetCurrentLevelTroopProductTable(troopType);
		TroopProductTable nextUpgradeResult = _troopData.GetNextUpgradeTroopProductTable(troopType);
		
		// The maximum comes from the last of these filtered rows, so it relies on
		// troopProductTables enumerating this troop's levels in ascending order.
		IEnumerable<TroopProductTable> ss = Player.Troop.TroopTable.instance.troopProductTables.Where(troopInfos => troopInfos.Value.troopResourceTable.troopType == troopType).Select(troopInfos => troopInfos.Value);
		List<TroopProductTable> troopResultList = ss.ToList<TroopProductTable>();
		
		// Max 수치를 TroopTable의 제일 마지막 레벨에서 미리 파싱.
		_maxDps = Mathf.RoundToInt(troopResultList[troopResultList.Count - 1].attackDamage / troopResultList[troopResultList.Count - 1].attackInterval);
		_maxHp = troopResultList[troopResultList.Count - 1].hp;
		_maxTrainingCost = troopResultList[troopResultList.Count - 1].trainNectar;
		
		dpsGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(Mathf.RoundToInt(result.attackDamage / result.attackInterval), Mathf.RoundToInt(nextUpgradeResult.attackDamage / nextUpgradeResult.attackInterval), _maxDps);
		hpGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(result.hp, nextUpgradeResult.hp, _maxHp);
		trainingCostGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(result.trainNectar, nextUpgradeResult.trainNectar, _maxTrainingCost);
	}

	/// <summary>
	/// Fills the stat labels from one level row. A target category not listed here leaves
	/// favoriteTarget with its previous text.
	/// </summary>
	public void SetProperty(TroopProductTable currentTroopProductTalbe)
	{
		switch (currentTroopProductTalbe.favoriteTargetBgCategory)
		{
		case Player.Bg.BgTargetCategoryType.NORMAL:
			favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_TargetNormal);
			break;
		case Player.Bg.BgTargetCategoryType.DEFENSE:
			favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_TargetDefense);
			break;
		case Player.Bg.BgTargetCategoryType.RESOURCE:
			favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_TargetResource);
			break;
		case Player.Bg.BgTargetCategoryType.WALL:
			favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_TargetWall);
			break;
		default:
			break;
		}
		
		damageType.text = currentTroopProductTalbe.isSplashAttack ? LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle);
		
		// Air and ground shows Both, air alone shows Air, and anything without air shows Ground.
		if (currentTroopProductTalbe.isAttackAir)
			target.text = currentTroopProductTalbe.isAttackGround ? LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeBoth) : LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAir);
		else
			target.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeGround);
		
		housingSpace.text = currentTroopProductTalbe.housingSpace.ToString();
		
		trainingTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentTroopProductTalbe.trainTime);
		
		movementSpeed.text = currentTroopProductTalbe.movementSpeed.ToString();
	}

	public void Research()
	{
		// The discount ran out while the window was open. The popup's confirm re-runs Init with
		// the current troop type, so the window is set up again without the discount.
		if( _discountEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountEvent.endTime )
		{
			OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();

			arg.titleText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Title);
			arg.descText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Desc);
			arg.resourceType = BasePopup.ResourceType.NONE;
			arg.buttonClickHandler = Init;
			arg.buttonArg = _currentTroopType;
			arg.buttonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			
			PopupManager.instance.Enqueue<OneButtonPopup>(arg);

			return;
		}


		// Recomputes the cost the same way SetResearchInfoData does instead of reading it from the
		// label.
		TroopProductTable nextUpgradeResult = _troopData.GetNextUpgradeTroopProductTable(_currentTroopType);

		bool isGold = false;
		int needResource;
		if (nextUpgradeResult.upgradeGold != 0)
		{
			needResource = nextUpgradeResult.upgradeGold;
			isGold = true;
		}
		else
		{
			needResource = nextUpgradeResult.upgradeNectar;
			isGold = false;
		}

		if (_discountEvent != null)
		{
			needResource = EventManager.instance.CalcDiscountedValue(needResource, _discountRate);
		}

		// Checks in order that the laboratory is idle, that its level is high enough and that the
		// resource is affordable; each failure shows its own message or popup.
		if (_bgLaboratory.isResearching == false)
		{
			if (nextUpgradeResult.upgradeRequiredLaboratoryLevel <= _bgLaboratory.bgProductTable.level)
			{
				if (needResource <= (isGold ? Main.instance.myPlayerDataManager.playerData.bgData.totalGold : Main.instance.myPlayerDataManager.playerData.bgData.totalNectar))
				{
					// The troop type is set before the call so the laboratory's Research sees the
					// chosen troop; on success this window closes and the laboratory window marks
					// that troop as researching.
					_bgLaboratory.researchingTroopType = _currentTroopType;
					if(((Player.Bg.Interface.IBgResearchable)_bgLaboratory).Research())
					{
						WindowManager.instance.PopWindow();
						WindowManager.instance.GetWindow<LaboratoryWindow>().SetResearchingStatus(_currentTroopType);

						// 연구 시작 SystemMessage
						NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Research), nextUpgradeResult.name), 5.0f);
					}
				}
				else
				{
					// 필요한 이상의 용량을 요구하는 상황. 아예 연구 불가
					if (needResource > (isGold ? Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity : Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity))
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(isGold ? LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold : LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
					}
					else
					{
						// 부족한 경우 팝업
						int lack = needResource - (isGold ? Main.instance.myPlayerDataManager.playerData.bgData.totalGold : Main.instance.myPlayerDataManager.playerData.bgData.totalNectar);
						
						// E.g. a cost of 5000 with 3200 gold owned gives a lack of 1800. Research
						// itself is passed as the popup's callback, so if it is invoked every
						// check runs again.
						PopupHelper.instance.NeedResourcePopup(lack, isGold ? NguiController.CostType.GOLD : NguiController.CostType.NECTAR, Research);
					}
				}
			}
			else
			{
				// 실험실 레벨이 부족하여 연구 불가능
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeLaboratory), nextUpgradeResult.upgradeRequiredLaboratoryLevel), 5.0f);
			}
		}
		else
		{
			// 연구중 실패
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Researching), 5.0f);
		}
	}
}
