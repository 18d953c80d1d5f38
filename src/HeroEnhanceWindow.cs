/*
 * Lets the player feed experience stones and other heroes into one target hero, previews the
 * resulting level, experience percentage and prices, and submits the enhancement. Init fills a
 * shared backing list (_materialHeroObjectList) from owned stones and eligible heroes, and the
 * bottom circular grid shows it through reused cells. Clicks go through
 * OnClickHeroEnhanceListButton into the add and delete methods, which keep the top list, the
 * selection count, the expected experience and the bottom stone counters in step;
 * UpdateEnhanceWindowUI then recomputes the preview. EnhanceHero checks gems or nectar, sets a
 * busy flag and submits, and EnhanceResultCallback clears the flag, empties the top list and
 * pushes a result window with before and after snapshots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LocalizationSystem;
using Player.Hero;
using Player.ExpStones;
using Player.Common.Interface;

/// <summary>
/// Window driven by WindowManager: Init runs on open and Close on pop, while Update ticks the event
/// countdown banners every frame.
/// </summary>
public class HeroEnhanceWindow : BaseWindow
{
	/// <summary>
	/// Cap on _currCheckCount, the number of entries in the top list; OnClickHeroEnhanceListButton
	/// refuses new materials once it is reached.
	/// </summary>
	public const int MAX_COUNT = 4;
	public GameObject bonusHeroEnchantEventGo;
	public UILabel bonusHeroEnchantEventLabel;
	public UILabel bonusHeroEnchantRemainingTimeLabel;
	public GameObject enchantEventGo;
	public UILabel enchantEventLabel;
	public UILabel enchantEventRemainingTimeLabel;
	
	public GameObject helpButton;
	public Transform heroModel;
	public UITexture heroCardImage;
	public GameObject availableHeroListComponentPrefab;
	public GameObject selectedHeroListComponentPrefab;
	public GameObject beforeSelectionFrameGo;
	public GameObject afterSelectionFrameGo;
	public GameObject starSpritePrefab;
	public UIDraggablePanel availableHeroGridPanel;
	public UICircularContents bottomHeroEnhanceMaterialGrid;
	public UIGrid topHeroEnhanceMaterialGrid;
	public	HeroGradeComponent heroGradeComponent;
	public UISlider beforeExpBar;
	public UISlider afterExpBar;
	public UILabel controlModelLabel;
	public UILabel premiumPriceLabel;
	public UILabel normalPriceLabel;
	public UILabel beforeLevelLabel;
	public UILabel afterLevelLabel;
	public UILabel beforePercentLabel;
	public UILabel afterPercentLabel;
	public UILabel vipPremiumButtonLabel;
	
	/// <summary>
	/// Instantiated cells under the bottom grid, never more than the grid's panel capacity; the
	/// circular grid reuses them and rebinds each one to an index of _materialHeroObjectList
	/// through OnItemChangeHandler.
	/// </summary>
	private List<HeroEnhanceMaterial>		_bottomHeroEnhanceMaterialList	= new List<HeroEnhanceMaterial>();
	/// <summary>
	/// Selected materials, one cell per stone unit or per hero, so picking three stones of one
	/// grade makes three cells; it is the source for experience sums, prices and the list sent on
	/// submit.
	/// </summary>
	private List<HeroEnhanceMaterial>		_topHeroEnhanceMaterialList		= new List<HeroEnhanceMaterial>();
	/// <summary>
	/// Backing data for the bottom grid: one ExpStone per grade with a positive count, then every
	/// other hero whose grade is not above the target's. Hero entries leave it when submitted, and
	/// stone entries leave and return as their displayed counters reach zero or come back.
	/// </summary>
	private List<IHeroEnhanceMaterial>		_materialHeroObjectList;
	/// <summary>
	/// UI model of the target hero created under heroModel; its id is used to look the hero up
	/// again in player data for each preview.
	/// </summary>
	private HeroObject 						_targetHero;
	
	/// <summary>
	/// Snapshot taken before the first enhancement; after each result it is overwritten with the
	/// after snapshot, so consecutive enhancements compare against the latest state.
	/// </summary>
	private HeroInfoContainer				_beforeEnhanceHeroInfo;
	private HeroInfoContainer				_afterEnhanceHeroInfo;
		
	/// <summary>
	/// Busy flag: false from submission until EnhanceResultCallback runs, so EnhanceHero returns
	/// early and a second request cannot be sent while one is pending.
	/// </summary>
	private bool							_isHeroEnhanceAllowed			= true;
	/// <summary>
	/// Count of top-list entries; it drives the selection frame swap (zero shows the before frame)
	/// and the MAX_COUNT check, and is reset to 0 by Init, Close and
	/// DestroyAllHeroEnhanceMaterialInTopList.
	/// </summary>
	private int 							_currCheckCount;
	
	/// <summary>
	/// Prices written by UpdateEnhanceWindowUI for the current top list and read when the player
	/// presses an enhance button or confirms a nectar purchase.
	/// </summary>
	private int								_normalEnhanceCostInNectar;
	private int								_premiumEnhanceCostInGem;
	/// <summary>
	/// Running estimate that starts at the target's exp, rises and falls as materials are added and
	/// removed, is zeroed when the top list is destroyed, and is set to the server's enhanceExp
	/// after a result.
	/// </summary>
	private float							_totalExpectedHeroExp;
	
	/// <summary>
	/// At most one of these two events is set after Init, because the regular event is only looked
	/// up when no bonus event applies.
	/// </summary>
	private	HeroEnchant					_enchantEvent			= null;
	private	BonusHeroEnchant				_bonusHeroEnchantEvent	= null;
	
	private InitArguments					_initArgs;
	
	/// <summary>
	/// Last value written to the countdown label; starting at -1 guarantees the first positive
	/// remaining time is written, and later frames skip formatting until the value changes.
	/// </summary>
	private long	_oldEnhanceEventRemainingTime = -1;
	private long	_oldbonusHeroEnchantEventRemainingTime = -1;
	/// <summary>
	/// Grade to owned stone count, rebuilt in each Init.
	/// </summary>
	private Dictionary<int, int>			_expStoneCount = new Dictionary<int, int>();

	/// <summary>
	/// Resets event banners, builds the material backing list, creates the target model and, only
	/// when the target is below max level, prepares the grids, bars and before snapshot.
	/// </summary>
	public override void Init (System.Object windowInitArg)
	{
		base.Init (windowInitArg);
		
		// The help button is hidden on every open.
		helpButton.SetActive(false);
		
		// Any other argument type ends Init right after the base call, leaving the lists and
		// target hero as they were.
		if (!(windowInitArg is InitArguments))
			return;
		
		EventManager.appliedEventInfo appliedEvent = new EventManager.appliedEventInfo();
		_isHeroEnhanceAllowed = true;
		
		_enchantEvent			= null;
		_bonusHeroEnchantEvent	= null;
		
		enchantEventGo.SetActive(false);
		bonusHeroEnchantEventGo.SetActive(false);
		
		// The bonus event takes precedence; only when none applies is the regular enchant event
		// checked, so at most one banner is active.
		appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS);
		bonusHeroEnchantEventGo.SetActive(appliedEvent.eventId != null);
		
		if(bonusHeroEnchantEventGo.activeSelf)
		{
			// Bonus events come from heroEvent and regular ones from buildModeEvent, both keyed by
			// the applied event id.
			_bonusHeroEnchantEvent = EventManager.instance.heroEvent[appliedEvent.eventId] as BonusHeroEnchant;
			// The applied rate is placed into the localized bonus text.
			bonusHeroEnchantEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BonusEvent_Bonus), appliedEvent.rate);
		}
		else
		{
			appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.HERO_HEROENCHANT);
			enchantEventGo.SetActive(appliedEvent.eventId != null);
			
			if(enchantEventGo.activeSelf)
			{
				_enchantEvent = EventManager.instance.buildModeEvent[appliedEvent.eventId] as HeroEnchant;
				enchantEventLabel.text = LocalizationTable.instance.GetString( LocalizationType.HeroEnhanceWindow_EventTitle);
			}

		}
		
		_initArgs = (InitArguments)windowInitArg;
		// Cleared first because Dictionary.Add throws on a duplicate key and Init can run again on
		// a reopened window.
		_expStoneCount.Clear();
		
		_materialHeroObjectList = new List<IHeroEnhanceMaterial>();
		
		ExpStonesData myExpStones = Main.instance.myPlayerDataManager.playerData.expStonesData;
		
		// Stone keys are converted to int grades; grades with a zero count are recorded in the
		// dictionary but get no entry in the backing list.
		foreach(var key in myExpStones.expStones)
		{
			int expStoneGrade = Convert.ToInt32(key.Key);
			int count = key.Value;
			
			_expStoneCount.Add(expStoneGrade, count);
				
			if(count > 0)
			{
				var expStone = new ExpStone(expStoneGrade);
				_materialHeroObjectList.Add(expStone);
			}	
		}
		
		HeroData myHeroData = Main.instance.myPlayerDataManager.playerData.heroData;
		HeroObject targetHeroObject = myHeroData.GetHeroObjectByHeroID(_initArgs.targetHeroObjectId);
		// The model is built from the stored hero's product table and id so it mirrors the owned
		// hero.
		_targetHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, targetHeroObject.heroProductTable, targetHeroObject.id);
				
		// A hero qualifies as material when its grade is not above the target's; the target itself
		// is skipped by id so it cannot be fed to itself.
		foreach(HeroObject myHeroObject in Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
		{
			if(myHeroObject.heroProductTable.grade <= _targetHero.heroProductTable.grade)
			{
				if(_targetHero.id == myHeroObject.id)
					continue;
						
				_materialHeroObjectList.Add(myHeroObject);		
			}
		}
		
		if(targetHeroObject != null)
		{	
			// A hero already at max level gets no grade display, card image, grids or snapshot, so
			// nothing can be selected.
			if(!targetHeroObject.isMaxLevel)
			{
				_totalExpectedHeroExp = _targetHero.exp;
				
				heroGradeComponent.gameObject.SetActive(true);
				heroGradeComponent.Init(_targetHero.heroProductTable);
				
				// The card background follows the grade; any grade other than gold, silver or
				// copper uses the normal card.
				switch(_targetHero.heroProductTable.grade)
				{
					case HeroTable.Grade.GOLD:
						heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
						break;
					case HeroTable.Grade.SILVER:
						heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
						break;
					case HeroTable.Grade.COPPER:
						heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
						break;
					default:
						heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
						break;
				}
				
				// Per-open selection state is reset before the grids are rebuilt so nothing from a
				// previous session leaks in.
				_currCheckCount = 0;
				
				_beforeEnhanceHeroInfo = new HeroInfoContainer();
				_afterEnhanceHeroInfo = new HeroInfoContainer();
				
				// Horizontal-only drag to begin with; CreateBottomHeroEnhanceMaterialList replaces
				// this scale once it knows how many cells exist.
				availableHeroGridPanel.scale = new Vector3(1, 0, 0);
				availableHeroGridPanel.SetDragAmount(0, 0, false);
				
				beforeExpBar.sliderValue = 0f;
				afterExpBar.sliderValue= 0f;
				
				_bottomHeroEnhanceMaterialList.Clear();
				_topHeroEnhanceMaterialList.Clear();
				
				beforeSelectionFrameGo.SetActive(true);
				afterSelectionFrameGo.SetActive(false);
				vipPremiumButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level);
				// Called while the top list is empty, so the preview shows the current level and
				// percentage on both sides with the base prices.
				UpdateEnhanceWindowUI(_targetHero.id);
				CreateBottomHeroEnhanceMaterialList(_materialHeroObjectList);

				_beforeEnhanceHeroInfo.level = _targetHero.heroProductTable.level;
				_beforeEnhanceHeroInfo.hp = _targetHero.heroProductTable.hp;
				_beforeEnhanceHeroInfo.dmg = _targetHero.heroProductTable.attackDamage;
				// The percentage is rounded to four decimals, e.g. 0.123456 becomes
				// Round(1234.56)/10000 = 0.1235.
				_beforeEnhanceHeroInfo.barPercent = Mathf.Round(Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCurrentExpPercentage(_targetHero)*10000)/10000;
			}
		}
	}

	/// <summary>
	/// Tears down in a fixed order: model, bottom cells, top cells, then the caller's close
	/// callback, which is invoked at most once because it is nulled afterwards.
	/// </summary>
	public override void Close ()
	{
		base.Close();
		
		_currCheckCount = 0;
		heroGradeComponent.gameObject.SetActive(false);
		if(_targetHero != null){
			_targetHero.DestroyHeroGo();
			_targetHero = null;
		}

		DestroyAllHeroEnhanceMaterialInBottomList();
		DestroyAllHeroEnhanceMaterialInTopList();		
		
		if (_initArgs.callbackObject != null)
		{
			_initArgs.callbackObject();
			_initArgs.callbackObject = null;
		}
	}

	/// <summary>
	/// Per-frame countdown for whichever event banner is shown; a banner is hidden as soon as its
	/// remaining time reaches zero and is not shown again until the next Init.
	/// </summary>
	void Update()
	{		
		if(_enchantEvent != null && enchantEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_enchantEvent.endTime);
			
			if(remainingTime > 0)
			{
				if(_oldEnhanceEventRemainingTime != remainingTime)
				{
					_oldEnhanceEventRemainingTime = remainingTime;
					enchantEventRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldEnhanceEventRemainingTime));
				}
			}
			else
			{
				enchantEventGo.SetActive(false);
			}
		}

		if(_bonusHeroEnchantEvent != null && bonusHeroEnchantEventGo.activeSelf)
		{
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_bonusHeroEnchantEvent.endTime);
			
			if(remainingTime > 0)
			{
				if(_oldbonusHeroEnchantEventRemainingTime != remainingTime)
				{
					_oldbonusHeroEnchantEventRemainingTime = remainingTime;
					bonusHeroEnchantRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldbonusHeroEnchantEventRemainingTime));
				}
			}
			else
			{
				bonusHeroEnchantEventGo.SetActive(false);
			}
		}
		
	}
	
	/// <summary>
	/// Creates a UI model for the given hero and stores it as the target; a null hero leaves the
	/// current target untouched.
	/// </summary>
	public void CreateHeroModel(HeroObject heroObject)
	{
		if(heroObject == null)
			return;
		
		_targetHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id);		
	}
	
	
	private void CreateDataHeroEnhanceMaterialList()
	{	
		
	}
	/// <summary>
	/// Sorts the list in place and creates at most one panel's worth of bottom cells: heroes as
	/// checkbox cells with count 0, stones as image-button cells with their owned count. A cell
	/// whose Init returns false is destroyed and not tracked.
	/// </summary>
	private void CreateBottomHeroEnhanceMaterialList(List<IHeroEnhanceMaterial> heroObjectsMaterial)
	{	
		SortHeroObjectList(heroObjectsMaterial);
		
		// The count comes from _materialHeroObjectList, which is the list Init passes in, capped
		// by how many cells the panel can hold; the circular grid rebinds these cells for the
		// remaining entries.
		int count = Mathf.Min(_materialHeroObjectList.Count, bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel());
		for(int i = 0; i < count; i++)
		{
			
			if(heroObjectsMaterial[i] is HeroObject){
				var heroMaterial = heroObjectsMaterial[i] as HeroObject;
				GameObject go = Instantiate(availableHeroListComponentPrefab) as GameObject;
				var enhanceMaterial = go.AddComponent<HeroEnhanceMaterial>();
				
				if (enhanceMaterial == null)
				{
					return;
				}
				enhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
				enhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
				enhanceMaterial.transform.localPosition = Vector3.zero;
					
				if(enhanceMaterial.Init(heroMaterial, 0, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS)){
					_bottomHeroEnhanceMaterialList.Add(enhanceMaterial);
				}else{
					Destroy(go);
					go = null;
				}
			}else{
				var material = heroObjectsMaterial[i] as ExpStone;
				GameObject go = Instantiate(availableHeroListComponentPrefab) as GameObject;
							
				var enhanceMaterial = go.AddComponent<HeroEnhanceMaterial>();
							
				if (enhanceMaterial == null)
				{
					return;
				}
					
				enhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
				enhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
				enhanceMaterial.transform.localPosition = Vector3.zero;
				int count2 = Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(material.grade);
				if(enhanceMaterial.Init(material, count2, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS)){
					_bottomHeroEnhanceMaterialList.Add(enhanceMaterial);
				}else{
					Destroy(go);
					go = null;
				}
			}
			
		}
		
		// From here the grid asks OnItemChangeHandler to rebind cells as they scroll into view.
		this.bottomHeroEnhanceMaterialGrid.onItemChangeHandler = new UICircularContents.OnItemChangeHandler(OnItemChangeHandler);

		// With fewer than five cells the panel scale is zeroed so it cannot be dragged; five or
		// more allow horizontal dragging.
		if(_bottomHeroEnhanceMaterialList.Count < 5){
			availableHeroGridPanel.scale = Vector3.zero;
		}else{
			availableHeroGridPanel.scale = Vector3.right;
		}
		bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(0);
		
	}
	
	/// <summary>
	/// Returns whether the target, fed the materials already in the top list, would still end below
	/// its max level, so another material may be added. Stones add their value for the target's
	/// grade and heroes add GetExpectedHeroExp; the candidate being added is not counted, so only
	/// selections after the one that reaches max level are refused.
	/// </summary>
	public bool isEnhance(){
		HeroData myHeroData = Main.instance.myPlayerDataManager.playerData.heroData;
		HeroObject heroObject = myHeroData.GetHeroObjectByHeroID(_targetHero.id);
		// A target missing from player data counts as not enhanceable.
		if(heroObject == null){
			return false;
		}
		int currentGrade = heroObject.heroProductTable.grade;
		float currentExp = heroObject.exp;
		float afterExp = 0;
		float increasedExp = 0f;
		
		for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++){
			if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStone)
			{
				var expStone = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStone;		
				increasedExp += expStone.GetHeroEnhanceMaterialValue(currentGrade);
			}
			else if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
			{
				var materialHeroObject = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
				currentExp += myHeroData.GetExpectedHeroExp(heroObject, materialHeroObject);
			}	
		}
		afterExp = currentExp + increasedExp;
		int afterLevel = HeroTable.instance.GetHeroLevelFromExp(currentGrade, afterExp);
		
		if(afterLevel >= heroObject.maxLevel){
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Recomputes the preview from the stored hero and the top list. Hero materials are summed into
	/// beforExp and stones into increasedExp so the cost call gets them apart: exp 100, one hero
	/// worth 50 and one stone worth 30 give beforExp 150, increasedExp 30, afterExp 180, and
	/// GetHeroEnhanceCost receives 50 and 30.
	/// </summary>
	public void UpdateEnhanceWindowUI(string targetHeroObjectId)
	{
		HeroData myHeroData = Main.instance.myPlayerDataManager.playerData.heroData;
		HeroObject heroObject = myHeroData.GetHeroObjectByHeroID(targetHeroObjectId);
		
		// An unknown id leaves every label and bar unchanged.
		if(heroObject == null)
			return;
		
		int currHeroGrade = heroObject.heroProductTable.grade;
		int beforeLevel = heroObject.level;
		int afterLevel = 0;
		
		float beforExp = heroObject.exp;
		float increasedExp = 0f;
		float afterExp = 0;
		
		float beforeExpPercent = 0f;
		float afterExpPercent = 0f;
		
		beforeExpPercent = myHeroData.GetHeroCurrentExpPercentage(heroObject);

		for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
		{
			if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStone)
			{
				var expStone = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStone;	
				increasedExp += expStone.GetHeroEnhanceMaterialValue(heroObject.heroProductTable.grade);
			}
			else if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject)
			{
				var materialHeroObject = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
				beforExp += myHeroData.GetExpectedHeroExp(heroObject, materialHeroObject);
			}	
		}
		
		afterExp = beforExp + increasedExp;
		
		int afterPremiumPrice;
		int afterPrice;
		
		// The hero part passed in is beforExp minus the stored exp, i.e. only what the hero
		// materials add.
		myHeroData.GetHeroEnhanceCost(heroObject, beforExp - heroObject.exp, increasedExp, out afterPremiumPrice, out afterPrice);
		_premiumEnhanceCostInGem = afterPremiumPrice;
		_normalEnhanceCostInNectar = afterPrice;
				
		afterLevel = HeroTable.instance.GetHeroLevelFromExp(currHeroGrade, afterExp);
		// At or beyond max level the level is clamped, the bar is full and the label later reads
		// MAX instead of a percentage.
		if(afterLevel >= heroObject.maxLevel){
			afterLevel = heroObject.maxLevel;
			afterExpPercent = 1f;
		}else{
			afterExpPercent = myHeroData.GetHeroCurrentExpPercentage(currHeroGrade, afterLevel, afterExp);
		}
		
		controlModelLabel.text = string.Format("{0}(lv{1}/{2})", heroObject.heroProductTable.name, heroObject.heroProductTable.level, heroObject.maxLevel);		
		beforeLevelLabel.text = string.Format("Lv{0}", beforeLevel);
		afterLevelLabel.text = string.Format("Lv{0}", afterLevel);
		
		// Percentages are floored to two decimals so they never read higher than reached, e.g.
		// 0.123456 gives Floor(1234.56)/100 = 12.34%.
		beforePercentLabel.text = string.Format("{0}%", Mathf.Floor(beforeExpPercent * 10000) / 100);
		afterPercentLabel.text = string.Format("{0}%", Mathf.Floor(afterExpPercent * 10000) / 100);
		
		if(afterLevel == heroObject.maxLevel){
			afterPercentLabel.text = "MAX";
		}
		//	리소스 체크
		if(_normalEnhanceCostInNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			normalPriceLabel.text = string.Format("[FF0000]{0}[-]",_normalEnhanceCostInNectar);
		else
			normalPriceLabel.text = _normalEnhanceCostInNectar.ToString();
		
		// The [FF0000]...[-] markup is NGUI colour syntax that shows the price in red when the
		// player's gems fall short.
		if(_premiumEnhanceCostInGem > Main.instance.myPlayerDataManager.playerData.basicData.gem)
			premiumPriceLabel.text = string.Format("[FF0000]{0}[-]",_premiumEnhanceCostInGem);
		else
			premiumPriceLabel.text = _premiumEnhanceCostInGem.ToString();
		
		// A hero already at max level shows both bars full whatever the materials.
		if (heroObject.isMaxLevel)
		{
			beforeExpBar.sliderValue = 1;
			afterExpBar.sliderValue = 1;
		}
		else
		{
			beforeExpBar.sliderValue = Mathf.Round(beforeExpPercent*10000)/10000;
			afterExpBar.sliderValue = Mathf.Round(afterExpPercent*10000)/10000;
		}
		// Repositioning is deferred through a coroutine instead of being set here directly.
		StartCoroutine(UpdateHeroEnhanceGrid());
	}
	
	/// <summary>
	/// Waits one frame so cells passed to Destroy this frame, which Unity removes only at the end
	/// of the frame, are gone before the top grid repositions.
	/// </summary>
	private IEnumerator UpdateHeroEnhanceGrid()
	{
		yield return null;
		this.topHeroEnhanceMaterialGrid.repositionNow = true;		
	}
	
	/// <summary>
	/// Submits the top list if the player can pay. With enough gems (premium) or nectar (normal) it
	/// drops submitted heroes from the backing list, sets the busy flag and calls the hero data's
	/// EnhanceHero with EnhanceResultCallback; otherwise it queues a popup whose confirm goes to
	/// OnClickOkButtonForBuyResource with isPremium as its argument.
	/// </summary>
	private void EnhanceHero(bool isPremium)
	{
		if(_isHeroEnhanceAllowed == false)
						return;
						
		if(_targetHero == null)
			return;
		
		if(_topHeroEnhanceMaterialList.Count == 0)
			return;
		
		// Material references are copied out so the list sent to the server is independent of the
		// top-list cells that the callback destroys later.
		List<IHeroEnhanceMaterial> materialList = new List<IHeroEnhanceMaterial>();
		
		for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
		{
			IHeroEnhanceMaterial tmp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial;
			materialList.Add(tmp);
		}
		
		if(isPremium == true)
		{
			if(Main.instance.myPlayerDataManager.playerData.basicData.gem >= _premiumEnhanceCostInGem)
			{
				foreach(IHeroEnhanceMaterial material in materialList)
				{
					// Stones stay in the backing list because their entry stands for a whole grade
					// whose counter is managed separately.
					if(material is ExpStone){
					}else{
						var materialHeroObject = material as HeroObject;
						_materialHeroObjectList.Remove(materialHeroObject);
					}
				}
				_isHeroEnhanceAllowed = false;
				Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, materialList, isPremium, EnhanceResultCallback);
			}
			else
			{
				TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();
				
				popupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem);	
				popupArgs.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem_Desc);
				
				popupArgs.resourceType = BasePopup.ResourceType.NONE;	
				
				popupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				popupArgs.firstButtonClickHandler = OnClickOkButtonForBuyResource;
				popupArgs.firstButtonArg = isPremium;
	
				popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				popupArgs.secondButtonClickHandler = OnClickCancelButtonForBuyResource;
				
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
			}
		}
		else
		{
			// When the nectar cost exceeds storage capacity, buying the shortfall could not help,
			// so only a message is shown.
			if(Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity < _normalEnhanceCostInNectar)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
			}
			else
			{	
				if(Main.instance.myPlayerDataManager.playerData.bgData.totalNectar >= _normalEnhanceCostInNectar)
				{
					foreach(IHeroEnhanceMaterial material in materialList)
					{
						if(material is ExpStone){					
						}else{
							var materialHeroObject = material as HeroObject;
							_materialHeroObjectList.Remove(materialHeroObject);
						}
					}
					_isHeroEnhanceAllowed = false;
					Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, materialList, isPremium, EnhanceResultCallback);
				}
				else
				{
					// Despite its name this is the nectar shortfall, e.g. cost 1200 with 1000 held
					// gives 200, which CalcResourceToGem turns into a gem price.
					int changedGem = _normalEnhanceCostInNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
					int needGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(changedGem, NguiController.CostType.NECTAR);
					
					string msgResourceType =  LocalizationTable.instance.GetString(LocalizationType.Resource_Nectar);
					// The "#,0" format adds group separators, e.g. 12345 becomes "12,345" under a
					// culture that uses commas.
					string msgResourceCount = string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_NectarCount), changedGem.ToString("#,0"));
		
					TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();
					
					popupArgs.titleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource), msgResourceType);
					popupArgs.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource_Desc), msgResourceCount);
					popupArgs.resourceType = BasePopup.ResourceType.GEM;
					// The gem price on the confirm button turns red when the player cannot afford
					// the conversion either.
					if(Main.instance.myPlayerDataManager.playerData.basicData.gem < needGem){
						popupArgs.firstButtonText = "[FF0000]" + needGem.ToString("#,0");
					}else{
						popupArgs.firstButtonText = needGem.ToString("#,0");
					}
					popupArgs.firstButtonClickHandler = OnClickOkButtonForBuyResource;
					popupArgs.firstButtonArg = isPremium;
	
					popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					popupArgs.secondButtonClickHandler = OnClickCancelButtonForBuyResource;
					
					PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
				}
			}
			
		}
		
		
	}
	
	/// <summary>
	/// A hero counts as placed when it is assigned to a temple; selecting such a hero first asks
	/// for confirmation.
	/// </summary>
	private bool IsPlacedHeroObject(HeroObject heroObject)
	{
		if(heroObject.currentBgHeroTemple != null)
		{return true;}
		
		return false;
	}
	
	public void DeleteHeroEnhanceMaterialInBottomList(HeroObject materialHeroObject)
	{		
	}
	
	/// <summary>
	/// Destroys every bottom cell and clears the list; the backing data list is left as is.
	/// </summary>
	private void DestroyAllHeroEnhanceMaterialInBottomList()
	{
		for(int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
		{
			if(_bottomHeroEnhanceMaterialList[i].gameObject != null){
				Destroy(_bottomHeroEnhanceMaterialList[i].gameObject);
			}	
		}
		_bottomHeroEnhanceMaterialList.Clear();		
	}
	
	/// <summary>
	/// Adds one selected cell for a stone or a hero, swaps to the after-selection frame and shows
	/// the VIP label only when the VIP effect is on and the player's VIP grade grants a hero
	/// enhance bonus. Each call adds exactly one entry and increments _currCheckCount, and a stone
	/// also lowers its bottom counter by one.
	/// </summary>
	public void AddHeroEnhanceMaterialInTopList(IHeroEnhanceMaterial heroEnhanceMaterial)
	{
		if(heroEnhanceMaterial is ExpStone)
		{
			var expStone = heroEnhanceMaterial as ExpStone;
			
			if(expStone == null)
				return;
			
			_currCheckCount++;
			beforeSelectionFrameGo.SetActive(false);
			afterSelectionFrameGo.SetActive(true);
			
			var myVipData = Main.instance.myPlayerDataManager.playerData.vipData;
			var vipInfo = Player.Vip.VipTable.instance.GetVipRewardTable(myVipData.grade);
			vipPremiumButtonLabel.gameObject.SetActive(myVipData.isVipEffectOn && vipInfo != null && vipInfo.heroEnhanceExpBonus >0);
			GameObject go = Instantiate(selectedHeroListComponentPrefab) as GameObject;			
			
			var enhanceMaterial = go.AddComponent<HeroEnhanceMaterial>();
			enhanceMaterial = go.GetComponent<HeroEnhanceMaterial>();
			
			enhanceMaterial.transform.parent = topHeroEnhanceMaterialGrid.transform;
			// Selected cells are drawn at 70% size in the top grid.
			enhanceMaterial.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			enhanceMaterial.transform.localPosition = Vector3.zero;
			
			// A selected stone cell always represents one stone.
			enhanceMaterial.Init(expStone, 1, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS);
				
			_topHeroEnhanceMaterialList.Add(enhanceMaterial);
			topHeroEnhanceMaterialGrid.repositionNow = true;
			
			_totalExpectedHeroExp += expStone.GetHeroEnhanceMaterialValue(_targetHero.heroProductTable.grade);
			
			// Keeps the bottom cell's counter equal to owned minus selected; the cell may be
			// removed when it hits zero.
			DelExpStoneCounterInBottomList(heroEnhanceMaterial as ExpStone);
			
		}else if(heroEnhanceMaterial is HeroObject)
		{
			var materialHeroObject = heroEnhanceMaterial as HeroObject;
			
			if(materialHeroObject == null)
				return;
			
			_currCheckCount++;
			beforeSelectionFrameGo.SetActive(false);
			afterSelectionFrameGo.SetActive(true);
			
			var myVipData = Main.instance.myPlayerDataManager.playerData.vipData;
			var vipInfo = Player.Vip.VipTable.instance.GetVipRewardTable(myVipData.grade);
			vipPremiumButtonLabel.gameObject.SetActive(myVipData.isVipEffectOn && vipInfo != null && vipInfo.heroEnhanceExpBonus >0);
			
			GameObject go = Instantiate(selectedHeroListComponentPrefab) as GameObject;
			
			
			var enhanceMaterial = go.AddComponent<HeroEnhanceMaterial>();
			enhanceMaterial = go.GetComponent<HeroEnhanceMaterial>();
			
			enhanceMaterial.transform.parent = topHeroEnhanceMaterialGrid.transform;
			enhanceMaterial.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			enhanceMaterial.transform.localPosition = Vector3.zero;
			
			// Hero cells carry a count of 0 and change nothing in the bottom list, where the
			// checkbox already shows the selection.
			enhanceMaterial.Init(materialHeroObject, 0, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS);
				
			_topHeroEnhanceMaterialList.Add(enhanceMaterial);
			topHeroEnhanceMaterialGrid.repositionNow = true;
			
			_totalExpectedHeroExp += materialHeroObject.heroData.GetExpectedHeroExp(_targetHero, materialHeroObject);
		}		
	}
	
	/// <summary>
	/// Removes one matching top entry: stones match by grade and heroes by id, and when several
	/// match the last one scanned is removed. It then undoes what the add did to the expected
	/// experience, the stone counter, the selection count and the frames.
	/// </summary>
	public void DeleteHeroEnhanceMaterialInTopList(IHeroEnhanceMaterial heroEnhanceMaterial)
	{
		HeroEnhanceMaterial toDestroy = null;
		
		for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
		{
			if(heroEnhanceMaterial is ExpStone){
				var target = heroEnhanceMaterial as ExpStone;
				if(target == null)
					return;
				if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStone){
					var tmp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as ExpStone;
					if(tmp == null)
						return;
					if(target.grade == tmp.grade){
						toDestroy = _topHeroEnhanceMaterialList[i];
					}
				}
			}else if(heroEnhanceMaterial is HeroObject){
				var target = heroEnhanceMaterial as HeroObject;
				if(target == null)
					return;
			
			
				if(_topHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject){
					var tmp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
					if(tmp == null)
						return;
					if(tmp.id == target.id)
					{
						toDestroy = _topHeroEnhanceMaterialList[i];
					}
				}
			}
			
		}

		if (toDestroy != null)
		{
			// Detached before Destroy so the grid reposition requested below does not lay out a
			// cell that only disappears at the end of the frame.
			toDestroy.transform.parent = null;	
			Destroy(toDestroy.gameObject);
			
			_topHeroEnhanceMaterialList.Remove(toDestroy);
			topHeroEnhanceMaterialGrid.repositionNow = true;
			
			
			
			if(toDestroy.heroEnhanceMaterial is ExpStone){
				var target = toDestroy.heroEnhanceMaterial as ExpStone;
				
				_totalExpectedHeroExp -= target.GetHeroEnhanceMaterialValue(_targetHero.heroProductTable.grade);
				
				// Runs after the entry left the top list, so the counter logic sees the remaining
				// selection.
				AddExpStoneCounterInBottomList(target);
			}
			else if(toDestroy.heroEnhanceMaterial is HeroObject)
			{
				var target = toDestroy.heroEnhanceMaterial as HeroObject;
				
				_totalExpectedHeroExp -= target.heroData.GetExpectedHeroExp(_targetHero, target);
			}
			
			// When the last selection goes, the before-selection frame comes back.
			_currCheckCount--;
			if(_currCheckCount == 0)
			{
				beforeSelectionFrameGo.SetActive(true);
				afterSelectionFrameGo.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Destroys every selected cell and resets the count and the expected experience to 0, without
	/// touching bottom counters or checkboxes.
	/// </summary>
	public void DestroyAllHeroEnhanceMaterialInTopList()
	{
		for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
		{
			Destroy(_topHeroEnhanceMaterialList[i].gameObject);
		}
		_currCheckCount = 0;
		_totalExpectedHeroExp = 0f;
		
		_topHeroEnhanceMaterialList.Clear();
	}
	
	/// <summary>
	/// Unchecks the bottom checkbox of the hero with the same id, used when that hero is removed
	/// from the top grid.
	/// </summary>
	public void UncheckHeroEnhanceMaterialInBottomList(HeroObject heroObject)
	{
		for(int i = 0; i < _bottomHeroEnhanceMaterialList.Count; i++)
		{
			if(_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial is ExpStone){
				continue;
			}else if(_bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial is HeroObject){
				var tmpHeroObject = _bottomHeroEnhanceMaterialList[i].heroEnhanceMaterial as HeroObject;
			
				if(tmpHeroObject == null)
					return;
				
				if(tmpHeroObject.id == heroObject.id)
				{
					_bottomHeroEnhanceMaterialList[i].heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
				} 
			}
			
		}
	}
	
	/// <summary>
	/// Gives one stone back to the bottom list after a deselection. expStonesTopCount starts at 1
	/// so it equals the number selected before this removal; if that equals the owned count, the
	/// grade had dropped out of the backing list and is re-added once (the Exists check blocks
	/// duplicates). Otherwise the existing cell's counter goes up by one, never past the owned
	/// count.
	/// </summary>
	private void AddExpStoneCounterInBottomList(ExpStone expStone){
		var myExpStonesData = Main.instance.myPlayerDataManager.playerData.expStonesData;
		int expStonesBaseCount = myExpStonesData.GetExpStonesCount(expStone.grade);
		int expStonesTopCount = 1;
		foreach (var item in _topHeroEnhanceMaterialList)
		{
			if(item.heroEnhanceMaterial is ExpStone){
				var tmp = item.heroEnhanceMaterial as ExpStone;
				if(tmp.grade == expStone.grade){
					++expStonesTopCount;
				}
			}
		}
		// E.g. 3 owned, all 3 selected, one removed: 2 remain in the top list, the count is 3,
		// equal to owned, so the grade returns to the list.
		if(expStonesTopCount == expStonesBaseCount && !_materialHeroObjectList.Exists(m => m is ExpStone && (m as ExpStone).grade == expStone.grade)){
			_materialHeroObjectList.Add(expStone);			
			// A new cell is made only while the backing list still fits in one panel; past that
			// the circular grid's reused cells just need a re-sort and refresh.
			if(_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel()){
				GameObject go = Instantiate(availableHeroListComponentPrefab) as GameObject;
			
				var enhanceMaterial = go.AddComponent<HeroEnhanceMaterial>();
				
				if (enhanceMaterial == null)
				{
					return;
				}
				enhanceMaterial.transform.parent = bottomHeroEnhanceMaterialGrid.transform;
				enhanceMaterial.transform.localScale = new Vector3(1, 1, 1);
				enhanceMaterial.transform.localPosition = Vector3.zero;
					
				if(enhanceMaterial.Init(expStone, 0, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS)){
					_bottomHeroEnhanceMaterialList.Add(enhanceMaterial);
					enhanceMaterial.count = 0;
					SortHeroObjectList(_materialHeroObjectList);
					bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_bottomHeroEnhanceMaterialList.Count);
					bottomHeroEnhanceMaterialGrid.Refresh();
					
				}else{
					Destroy(go);
					go = null;
				}		
			}else{
				SortHeroObjectList(_materialHeroObjectList);
				bottomHeroEnhanceMaterialGrid.Refresh();
			}
			
		}else{
			foreach (var item in _bottomHeroEnhanceMaterialList)
			{
				if(item.heroEnhanceMaterial is ExpStone){
					var tmp = item.heroEnhanceMaterial as ExpStone;
					if(expStone.grade == tmp.grade){
						item.count++;
						if(item.count >= expStonesBaseCount){
							item.count = expStonesBaseCount;
						}
					}
				}	
			}	
		}
	}
	
	/// <summary>
	/// Takes one stone from the bottom counter of that grade. At zero the grade leaves the backing
	/// list; if the list then fits in one panel the cell is destroyed, otherwise the reused cells
	/// are re-sorted and refreshed.
	/// </summary>
	private void DelExpStoneCounterInBottomList(ExpStone expStone){
		HeroEnhanceMaterial heroEnhanceMaterial = null;
		foreach (var item in _bottomHeroEnhanceMaterialList)
			{
				if(item.heroEnhanceMaterial is ExpStone){
					var tmp = item.heroEnhanceMaterial as ExpStone;
					if(expStone.grade == tmp.grade){
						item.count--;
						if(item.count == 0){
							_materialHeroObjectList.Remove(item.heroEnhanceMaterial);
							if(_materialHeroObjectList.Count <= bottomHeroEnhanceMaterialGrid.GetMaxObjectCountIndPanel()){
								heroEnhanceMaterial = item;
							}else{
								SortHeroObjectList(_materialHeroObjectList);
								bottomHeroEnhanceMaterialGrid.Refresh();
							}
						}
						
					}
				}
				
			}
			// The cell is removed only after the foreach ends, because removing from a List during
			// enumeration throws InvalidOperationException.
			if(heroEnhanceMaterial != null){
				_bottomHeroEnhanceMaterialList.Remove(heroEnhanceMaterial);	
				heroEnhanceMaterial.transform.parent = null;	
				Destroy(heroEnhanceMaterial.gameObject);
				bottomHeroEnhanceMaterialGrid.ArrangeChildObjects(_materialHeroObjectList.Count);
				SortHeroObjectList(_materialHeroObjectList);
				
				bottomHeroEnhanceMaterialGrid.Refresh();
			
			}
	}
	
	/// <summary>
	/// Sorts in place: all stones before all heroes, stones from highest grade down, heroes by
	/// ascending grade, then table level, then name, then id. E.g. stones of grade 3 and 1 come out
	/// 3 then 1.
	/// </summary>
	private void SortHeroObjectList(List<IHeroEnhanceMaterial> list){
		
		list.Sort(delegate(IHeroEnhanceMaterial cmp1, IHeroEnhanceMaterial cmp2) {
			if(cmp1 is ExpStone && cmp2 is ExpStone){
				return (cmp2 as ExpStone).grade.CompareTo((cmp1 as ExpStone).grade);	
			}else if(cmp1 is HeroObject && cmp2 is HeroObject){
				var heroProductTable1 = (cmp1 as HeroObject).heroProductTable;
				var heroProductTable2 = (cmp2 as HeroObject).heroProductTable;
				if(heroProductTable1.grade == heroProductTable2.grade){
					if(heroProductTable1.level == heroProductTable2.level){
						if(heroProductTable1.name == heroProductTable2.name){
							return (cmp1 as HeroObject).id.CompareTo((cmp2 as HeroObject).id);
						}else{
							return heroProductTable1.name.CompareTo(heroProductTable2.name);
						}			
					}else{
						return heroProductTable1.level.CompareTo(heroProductTable2.level);
					}					
				}else{
					return heroProductTable1.grade.CompareTo(heroProductTable2.grade);
				}				
			}else if(cmp1 is ExpStone){
				return -1;
			}else if(cmp2 is ExpStone){
				return 1;
			}
			return 0;
		});	
	}
	
	/// <summary>
	/// Server reply handler: the busy flag is cleared first so even a failed (null) result allows
	/// another attempt. On success it records the after snapshot, removes every used material from
	/// the top list, refreshes the preview for the result hero and opens the result window.
	/// </summary>
	private void EnhanceResultCallback(HeroObject enhanceResultHeroObject, float enhanceExp, string jackpotId, bool isPremium)
	{
		_isHeroEnhanceAllowed = true;
		
		if(enhanceResultHeroObject == null)
		{
			return;
		}
		
		if(_targetHero != null)
		{
			// The old model is destroyed, but _targetHero keeps its reference so its id can still
			// be read.
			_targetHero.DestroyHeroGo();
		}
		
		_afterEnhanceHeroInfo.level = enhanceResultHeroObject.heroProductTable.level;
		_afterEnhanceHeroInfo.hp = enhanceResultHeroObject.heroProductTable.hp;
		_afterEnhanceHeroInfo.dmg = enhanceResultHeroObject.heroProductTable.attackDamage;
		_afterEnhanceHeroInfo.barPercent = Mathf.Round(Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCurrentExpPercentage(enhanceResultHeroObject)*10000)/10000;
		
		// Materials are collected before deletion because DeleteHeroEnhanceMaterialInTopList
		// mutates _topHeroEnhanceMaterialList, and the same list is handed to the result window.
		List<IHeroEnhanceMaterial> materialList = new List<IHeroEnhanceMaterial>();
		foreach(var item in _topHeroEnhanceMaterialList){
			if(item.heroEnhanceMaterial is ExpStone){
				var tmp = item.heroEnhanceMaterial as ExpStone;
				if(tmp == null)
					return;
				materialList.Add(tmp);
			}else if(item.heroEnhanceMaterial is HeroObject){
				var tmp = item.heroEnhanceMaterial as HeroObject;
				if(tmp == null)
					return;
				materialList.Add(tmp);
			}
		}
		
		for(int i = 0; i < materialList.Count; i++)
		{
			if(materialList[i] is ExpStone){
				var expStone = materialList[i] as ExpStone;
				DeleteHeroEnhanceMaterialInTopList(expStone);
			}else if(materialList[i] is HeroObject){
				var materialHeroObject = materialList[i] as HeroObject;

				DeleteHeroEnhanceMaterialInTopList(materialHeroObject);
			}
			
		}
		
		
		
		bottomHeroEnhanceMaterialGrid.Refresh();
		
		_totalExpectedHeroExp = enhanceExp;
		
		UpdateEnhanceWindowUI(enhanceResultHeroObject.id);
		
		availableHeroGridPanel.SetDragAmount(0, 0, false);
		
		HeroEnhanceResultWindow.InitArguments initArgs = new HeroEnhanceResultWindow.InitArguments();
		initArgs.beforeEnhanceHeroInfo = _beforeEnhanceHeroInfo;
		initArgs.afterEnhanceHeroInfo = _afterEnhanceHeroInfo;
		// HeroInfoContainer is a struct, so this copies the after values and the result window
		// keeps its own before copy.
		_beforeEnhanceHeroInfo = _afterEnhanceHeroInfo;
		initArgs.targetHeroObject = enhanceResultHeroObject;
		initArgs.materialHeroObjects = materialList;
		initArgs.jackpotId = jackpotId;
		initArgs.isPremium = isPremium;
		
		WindowManager.instance.PushWindow<HeroEnhanceResultWindow>(initArgs, true);
	}
	
	/// <summary>
	/// Closes the current popup and opens the shop on its gem page.
	/// </summary>
	private void OnClickOkButtonForBuyGem(System.Object arg)
	{
		PopupManager.instance.Dequeue();
		WindowManager.instance.PushWindow<ShopWindow>(null, true);

		WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
	}
	
	private void OnClickCancelButtonForBuyGem(System.Object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	private void OnClickNormalEnhanceButton()
	{
		EnhanceHero(false);
	}
	
	private void OnClickPremiumEnhanceButton()
	{
		EnhanceHero(true);
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
	
	/// <summary>
	/// Confirm handler for the warning about a placed or higher-level hero: the hero joins the top
	/// list here. OnClickHeroEnhanceListButton refreshed the preview before the popup was answered,
	/// so it is refreshed again.
	/// </summary>
	public void OnClickOkButtonForPlacedHeroEnhancement(System.Object arg)
	{
		var materialHeroObject = arg as HeroObject;
		
		if(materialHeroObject == null)
			return;
		
		AddHeroEnhanceMaterialInTopList(materialHeroObject);
		UpdateEnhanceWindowUI(_targetHero.id);
		
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Cancel handler for the same popup: reverts the checkbox that the click had set, so the
	/// bottom cell no longer looks selected.
	/// </summary>
	public void OnClickCancelButtonForPlacedHeroEnhancement(System.Object arg)
	{
		UICheckbox checkbox = arg as UICheckbox;
		
		if(checkbox == null)
			return;
		
		checkbox.isChecked = false;
		
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Confirm handler for the resource popup; the argument is the isPremium flag stored in the
	/// popup. Premium opens the gem shop. Normal recomputes the nectar shortfall, and if gems cover
	/// its gem price it spends them locally, logs the conversion and submits the same way as
	/// EnhanceHero; otherwise it queues a popup that leads to the gem shop.
	/// </summary>
	private void OnClickOkButtonForBuyResource(System.Object arg)
	{
		bool isPremium = (bool)arg;
		
		if(isPremium)
		{
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}
		else
		{
			int changedGem = _normalEnhanceCostInNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			int needGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(changedGem, NguiController.CostType.NECTAR);
			
			if(Main.instance.myPlayerDataManager.playerData.basicData.gem >= needGem)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem(needGem);
				NetworkManager.instance.RequestActionLogGemToNectar(changedGem);
				
				List<IHeroEnhanceMaterial> materialList = new List<IHeroEnhanceMaterial>();
				
				for(int i = 0; i < _topHeroEnhanceMaterialList.Count; i++)
				{
					IHeroEnhanceMaterial tmp = _topHeroEnhanceMaterialList[i].heroEnhanceMaterial;
					materialList.Add(tmp);
				}
				
				foreach(IHeroEnhanceMaterial material in materialList)
				{
					// Only hero materials are dropped from the backing list, matching EnhanceHero.
					if(material is HeroObject){
						var materialHeroObject = material as HeroObject;
						_materialHeroObjectList.Remove(materialHeroObject);
					}
				}
				_isHeroEnhanceAllowed = false;
				Main.instance.buildController.myPlayerData.heroData.EnhanceHero(_targetHero, materialList, false, EnhanceResultCallback);
			}
			else
			{
				TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();
				
				popupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem);	
				popupArgs.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem_Desc);
				
				popupArgs.resourceType = BasePopup.ResourceType.NONE;	
				
				popupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				popupArgs.firstButtonClickHandler = OnClickOkButtonForBuyGem;
	
				popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				popupArgs.secondButtonClickHandler = OnClickCancelButtonForBuyGem;
				
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
			}
		}
				
		// The popup that called this handler is dequeued on every path.
		PopupManager.instance.Dequeue();
	}
	
	private void OnClickCancelButtonForBuyResource(System.Object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	/// <summary>
	/// Click entry point for every material cell; the parent grid tells a bottom cell (add) from a
	/// top cell (remove). Stones in the bottom grid are added when under MAX_COUNT and isEnhance
	/// allows. For bottom heroes the checkbox state is read as the choice being made: checked adds,
	/// directly or after a confirm popup, and unchecked removes. A top hero is removed and its
	/// bottom checkbox cleared.
	/// </summary>
	public void OnClickHeroEnhanceListButton(HeroEnhanceMaterial enhanceMaterial)
	{
		if(enhanceMaterial.heroEnhanceMaterial is ExpStone){
			
			var expStoneMaterial = enhanceMaterial.heroEnhanceMaterial as ExpStone;
			if(expStoneMaterial == null)
				return;
			if(bottomHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
			{
				if(_currCheckCount < MAX_COUNT)
				{
					if(isEnhance()){
						AddHeroEnhanceMaterialInTopList(expStoneMaterial);
					}else{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
					}
				}
				else if(_currCheckCount >= MAX_COUNT)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
				}
			}
			else if(topHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
			{
				DeleteHeroEnhanceMaterialInTopList(expStoneMaterial);
			}else{		
			}
		}else if(enhanceMaterial.heroEnhanceMaterial is HeroObject){
			
			if(bottomHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
			{
				var checkbox = enhanceMaterial.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				if(checkbox == null)
					return;
				
				var materialHeroObject = enhanceMaterial.heroEnhanceMaterial as HeroObject;
				
				if(materialHeroObject == null)
					return;
				
				// Over the cap the new check is refused and reverted at once.
				if(_currCheckCount >= MAX_COUNT && checkbox.isChecked == true)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
					checkbox.isChecked = false;
					return;
				}
				else
				{
					if(checkbox.isChecked == true)
					{
						if(isEnhance()){
							// Heroes assigned to a temple need confirmation before they can be
							// consumed.
							if(IsPlacedHeroObject(materialHeroObject))
							{
								TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();
								
								popupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.ReinforceHeroPopup_PlacedTitle);	
								popupArgs.descText = LocalizationTable.instance.GetString(LocalizationType.ReinforceHeroPopup_PlacedDesc);
								
								popupArgs.resourceType = BasePopup.ResourceType.NONE;	
								
								popupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
								popupArgs.firstButtonClickHandler = OnClickOkButtonForPlacedHeroEnhancement;
								popupArgs.firstButtonArg = materialHeroObject;
	
								popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
								popupArgs.secondButtonArg = checkbox;
								popupArgs.secondButtonClickHandler = OnClickCancelButtonForPlacedHeroEnhancement;
								popupArgs.disableClose = true;
								PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
							}
							else if(_targetHero.heroProductTable.grade == materialHeroObject.heroProductTable.grade && _targetHero.level < materialHeroObject.level)
							{
								TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();
								
								popupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Title);	
								popupArgs.descText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Desc);
								
								popupArgs.resourceType = BasePopup.ResourceType.NONE;	
								
								popupArgs.firstButtonText = LocalizationTable.instance.GetString( LocalizationType.EnhanceHeroPopup_Confirm);
								popupArgs.firstButtonClickHandler = OnClickOkButtonForPlacedHeroEnhancement;
								popupArgs.firstButtonArg = materialHeroObject;
	
								popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Cancel);
								popupArgs.secondButtonArg = checkbox;
								popupArgs.secondButtonClickHandler = OnClickCancelButtonForPlacedHeroEnhancement;
								popupArgs.disableClose = true;
								PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
							}
							else
							{
								AddHeroEnhanceMaterialInTopList(materialHeroObject);
							}
						}else{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NomorePlus), 5f);
							checkbox.isChecked = false;
							return;
						}
					}
					else
					{
						DeleteHeroEnhanceMaterialInTopList(materialHeroObject);
					}
				}
			}
			else if(topHeroEnhanceMaterialGrid.transform == enhanceMaterial.transform.parent)
			{
				var materialHeroObject = enhanceMaterial.heroEnhanceMaterial as HeroObject;
				
				if(materialHeroObject == null)
					return;
				
				DeleteHeroEnhanceMaterialInTopList(materialHeroObject);
				UncheckHeroEnhanceMaterialInBottomList(materialHeroObject);
			}
		}
		
		// Runs after every branch that does not return early, so the preview always matches the
		// top list.
		UpdateEnhanceWindowUI(_targetHero.id);
		
		// The select sound plays only when sound is enabled and the clip id is registered.
		if (!Settings.instance.sound || !AudioController.IsValidAudioID("BgSelect"))
			return;
		
		AudioController.Play("BgSelect");
	}

	/// <summary>
	/// Circular grid callback that binds a reused cell to backing-list index; an index past the end
	/// returns false. A hero already in the top list is bound with an extra true argument, any
	/// other hero as a plain checkbox cell, and a stone with its remaining count.
	/// </summary>
	private bool OnItemChangeHandler(GameObject obj, int index)
	{
		if (index < _materialHeroObjectList.Count)
		{
			if(_materialHeroObjectList[index] is HeroObject){
				foreach(var items in _topHeroEnhanceMaterialList)
				{
					if(items.heroEnhanceMaterial is HeroObject){
						var tmpHeroObject = items.heroEnhanceMaterial as HeroObject;
						if(tmpHeroObject.id == (_materialHeroObjectList[index] as HeroObject).id)
						{
							obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS, true);	
							return true;
						}
					}
				}
			}else{
				var expStone = _materialHeroObjectList[index] as ExpStone;				
				int count = 0;
				foreach(var item in _topHeroEnhanceMaterialList)
				{
					if(item.heroEnhanceMaterial is ExpStone){
						var expStonePlus = item.heroEnhanceMaterial as ExpStone;
						if(expStonePlus.grade == expStone.grade){
							count++;
						}
					}
				}
				// Shown stone count is the owned count minus how many of that
				// grade sit in the top list, e.g. 5 owned and 2 selected shows 3.
				obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(expStone.grade) - count, HeroEnhanceMaterial.ContentsType.IMAGEBUTTON_CONTENTS);	
				return true;				
				
			}
			obj.GetComponent<HeroEnhanceMaterial>().Init(_materialHeroObjectList[index], 0, HeroEnhanceMaterial.ContentsType.CHECKBOX_CONTENTS);	
			return true;
		}	
		return false;
	}	
	
	/// <summary>
	/// Signature of the close callback carried in InitArguments and run by Close.
	/// </summary>
	public delegate void CloseButtonClickDelegate();

	public enum SummonType : int
	{
		PREMIUM,
		NORMAL,		
	}
	
	/// <summary>
	/// Value-type snapshot of a hero's level, hp, damage and experience bar fraction, shown before
	/// and after an enhancement.
	/// </summary>
	public struct HeroInfoContainer
	{
		public int level;
		public int hp;
		public int dmg;
		
		/// <summary>
		/// Fraction from 0 to 1, rounded to four decimals where it is filled.
		/// </summary>
		public float barPercent;
	}
	
	/// <summary>
	/// Window argument: the id of the hero to enhance, looked up in player data by Init, and an
	/// optional callback run once when the window closes.
	/// </summary>
	public struct InitArguments
	{
		public string targetHeroObjectId;
		public CloseButtonClickDelegate callbackObject ;
		
	}
}
