/*
 * Shows the player's heroes in a scrolling grid and a 3D preview of the chosen hero. Init sets the
 * summon and reward badges, sorts a copy of the hero list, pads it with empty slots, and creates
 * only as many list items as the grid panel holds. OnItemChangeHandler then rebinds those items to
 * other list indices. Clicking an item calls OnClickMyHeroListButton, which moves the highlight
 * and rebuilds the preview, name, grade and card texture. _curHeroObject is the preview model made
 * by CreateUIHero, not the list entry, and Close destroys it together with the list items.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MyHeroWindow : BaseWindow
{
	////////////////////////
	// Constants
	////////////////////////
	private const int MAX_COUNT = 9;

	////////////////////////
	// Public variables
	////////////////////////

	public GameObject		helpButton;

	public GameObject		remainingSummonCount;
	
	public UILabel			remainingSummonCountLabel;

	public GameObject		remainingRewardCount;
	
	public UILabel			remainingRewardCountLabel;

	public GameObject		heroManageButton;

	public Transform		heroModel;

	public UITexture		heroCardImage;
	
	public GameObject		heroListComponentPrefab;

	public UILabel			heroNumberLabel;

	public UILabel			HeroNameLabel;

	public UIDraggablePanel heroListDraggablePanel;
	
	public UICircularContents	heroListGrid;
	
	public HeroGradeComponent heroGradeComponent;

	public UILabel selectHeroLabel;

	public GameObject summonEventGo;

	////////////////////////
	// Private variables
	////////////////////////

	private Player.Hero.HeroObject _curHeroObject;

	/// <summary>
	/// Sorted, padded copy of the player's heroes, in which null marks an empty slot.
	/// </summary>
	private List<Player.Hero.HeroObject> myHeroObjects;

	/// <summary>
	/// Previously highlighted item, kept so its highlight can be turned off.
	/// </summary>
	private MyHeroListButtonMsgHandler	_oldBtnMsgHandler		= null;
	private MyHeroListButtonMsgHandler	_curBtnMsgHandler		= null;
	/// <summary>
	/// Items created in Init; Close destroys their game objects and clears the list.
	/// </summary>
	private List<MyHeroListButtonMsgHandler>	_myHeroBtnHanlderList = new List<MyHeroListButtonMsgHandler>();
	
	////////////////////////
	// Public methods
	////////////////////////

	public override void Init(object windowInitArg) 
	{
		base.Init(windowInitArg);

		helpButton.SetActive(false);

		// Each opening starts with no selection, so list items receive null as the current hero.
		_curHeroObject	= null;

		Player.Hero.HeroData heroData	= Main.instance.myPlayerDataManager.playerData.heroData;

		remainingSummonCount.SetActive(heroData.remainingSummonCount > 0);
		
		if (remainingSummonCount.activeSelf)
		{
			remainingSummonCountLabel.text = heroData.remainingSummonCount.ToString();
		}

		remainingRewardCount.SetActive(heroData.heroCollectionRewardCount > 0);

		if (remainingRewardCount.activeSelf)
		{
			remainingRewardCountLabel.text = heroData.heroCollectionRewardCount.ToString();			
		}

		summonEventGo.SetActive(false);

		// The summon-event marker lights if any discount or probability summon event is live now;
		// both comparisons are strict, so an event at its exact start or end time does not count.
		foreach(var hEvent in EventManager.instance.heroEvent)
		{
			if(hEvent.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON ||
			   hEvent.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
			{
				if(hEvent.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
				   hEvent.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					summonEventGo.SetActive(true);
				}
			}
		}

		heroGradeComponent.gameObject.SetActive(false);
		HeroNameLabel.text = string.Empty;
		
		selectHeroLabel.gameObject.SetActive(true);
		
		// The gold card is shown by default until a hero is selected.
		heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");

		heroManageButton.SetActive(false);

		RefreshHeroCount();
	
		// A copy, so sorting and padding never reorder heroData.heroObjects.
		myHeroObjects = new List<Player.Hero.HeroObject>(heroData.heroObjects);




		// The parameters are declared in swapped order (cmp2 first), so each comparison of cmp1
		// against cmp2 sorts in descending order. New heroes come first, then larger grade, then
		// larger level, then larger heroType. For example, grade 3 sorts before grade 1.
		myHeroObjects.Sort((Player.Hero.HeroObject cmp2, Player.Hero.HeroObject cmp1) =>
		                   {
			if(cmp1.isNewHero ^ cmp2.isNewHero) {
				if(cmp1.isNewHero) { return 1; }
				if(cmp2.isNewHero) { return -1; }
			}

			Player.Hero.HeroProductTable CMP1 = cmp1.heroProductTable;
			Player.Hero.HeroProductTable CMP2 = cmp2.heroProductTable;

			if(CMP1.grade == CMP2.grade) {
				if(CMP1.level == CMP2.level) {
					return CMP1.heroType.CompareTo(CMP2.heroType);
				}
				
				return CMP1.level.CompareTo(CMP2.level);
			}
			
			return CMP1.grade.CompareTo(CMP2.grade);
		});

		// At nine or more heroes, Count % 3 nulls are appended; for example, 10 heroes get one
		// null, giving 11 entries. Below nine the list is filled to exactly nine, so 4 heroes get
		// 5 nulls.
		if (myHeroObjects.Count >= MAX_COUNT) {
			int check = myHeroObjects.Count % 3;
			for(int i=0; i<check; i++) {
				myHeroObjects.Add(null);
			}
		}
		else 
		{
			int lackCount = MAX_COUNT - myHeroObjects.Count;
			for(int i=0; i<lackCount; i++) {
				myHeroObjects.Add(null);
			}
		}

		
		// Only as many item objects as the panel can show are created; further indices reuse them
		// through OnItemChangeHandler.
		int count = Mathf.Min(myHeroObjects.Count, heroListGrid.GetMaxObjectCountIndPanel());
	
		
		for (int i = 0; i < count; i++)
			
		{
			GameObject heroListComponent = Instantiate(heroListComponentPrefab) as GameObject;

			// A failed instantiation or component add stops creating the remaining items.
			if (heroListComponent == null)
			{
				break;
			}
			
			MyHeroListButtonMsgHandler msgHandler = heroListComponent.AddComponent<MyHeroListButtonMsgHandler>(); 
			
			if (msgHandler == null)
			{
				break;
			}
			
			heroListComponent.transform.parent		= heroListGrid.transform;
			heroListComponent.transform.localScale	= Vector3.one;
			heroListComponent.transform.localPosition	= Vector3.zero;
			
			// The last argument is true only for slots that hold a hero.
			msgHandler.Init(

					myHeroObjects[i],

					heroListGrid,
					_curHeroObject,
					myHeroObjects[i] != null ? true : false);

			_myHeroBtnHanlderList.Add(msgHandler);
		}
		
		// The handler is set before ArrangeChildObjects so the grid can rebind items from the
		// start.
		heroListGrid.onItemChangeHandler = OnItemChangeHandler;
		
		heroListGrid.ArrangeChildObjects();
	}
	
	public override void Close() 
	{
		base.Close();

		// Viewing the window clears every hero's new flag, so those heroes no longer sort first on
		// the next opening.
		for(int j=0 ; j< myHeroObjects.Count; j++){
			if(myHeroObjects != null &&  j < myHeroObjects.Count && myHeroObjects[j] != null){
				myHeroObjects[j].isNewHero = false;
			}
		}

		DestroyHeroModel(_curHeroObject);

		foreach(var btnHandler in _myHeroBtnHanlderList)
		{
			Destroy(btnHandler.gameObject);
		}

		_myHeroBtnHanlderList.Clear();
	}

	private void DestroyHeroModel(Player.Hero.HeroObject heroObject)
	{
		if (heroObject != null)
		{
			heroObject.DestroyHeroGo();
			
			heroObject = null;
		}
	}

	public void OnClickMyHeroListButton(MyHeroListButtonMsgHandler btnMsgHandler)
	{	
		// The current item becomes the old one before the new one is stored, so exactly the old
		// highlight is turned off.
		_oldBtnMsgHandler = _curBtnMsgHandler;
		_curBtnMsgHandler = btnMsgHandler;

		if (_oldBtnMsgHandler != null)
		{
			_oldBtnMsgHandler.buttonHeroListComponent.selectedEffectGo.SetActive(false);
		}
		
		if(_curBtnMsgHandler != null)
		{
			_curBtnMsgHandler.buttonHeroListComponent.selectedEffectGo.SetActive(true);
		}
	
		// The manage button appears once a real hero is chosen, and it stays visible if an empty
		// slot is clicked afterwards.
		if (heroManageButton.activeSelf == false && btnMsgHandler.buttonHeroObject != null)
		{
			heroManageButton.SetActive(true);
		}

		Player.Hero.HeroObject heroObject = btnMsgHandler.buttonHeroObject;

		// An empty slot clears the preview and name and shows the select prompt again.
		if (heroObject == null)
		{
			DestroyHeroModel(_curHeroObject);
			HeroNameLabel.text = string.Empty;

			selectHeroLabel.gameObject.SetActive(true);
		}
		else
		{
			selectHeroLabel.gameObject.SetActive(false);

			// Selecting a new hero clears its flag and hides its marker straight away.
			if (heroObject.isNewHero)
			{
				heroObject.isNewHero = false;

				btnMsgHandler.buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
			}

			// Both branches build a fresh preview model; the else branch first destroys the
			// previous one. The ControlModel on this window is reset after each build.
			if (_curHeroObject == null)
			{
				_curHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id,true);
				this.gameObject.GetComponent<ControlModel>().Reset();
				// The name reads like "Name(Lv3/10)", where the maximum level depends on the
				// hero's grade.
				HeroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _curHeroObject.heroProductTable.name, _curHeroObject.level, Player.Hero.HeroTable.instance.GetHeroMaxLevel(_curHeroObject.heroProductTable.grade));
			}
			else
			{
				DestroyHeroModel(_curHeroObject);
				
				_curHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id,true);
				this.gameObject.GetComponent<ControlModel>().Reset();

				HeroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _curHeroObject.heroProductTable.name, _curHeroObject.level, Player.Hero.HeroTable.instance.GetHeroMaxLevel(_curHeroObject.heroProductTable.grade));
			
			}

			heroGradeComponent.gameObject.SetActive(true);	
			heroGradeComponent.Init(_curHeroObject.heroProductTable,true);
		
			// The card texture follows the grade, and unknown grades get the normal card.
			switch (_curHeroObject.heroProductTable.grade)
			{
				case (int)Player.Hero.HeroGrade.GOLD:
					heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
					break;
				case (int)Player.Hero.HeroGrade.SILVER:
					heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
					break;
				case (int)Player.Hero.HeroGrade.BRONZE:
					heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
					break;
				default:
					heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
					break;
			}

		}

	}
	

	////////////////////////
	// Private methods
	////////////////////////
	private void OnClickCloseButton()
	{
		WindowManager.instance.PopAllWindow();
	}
	
	private void OnClickCollectionTabButton()
	{
		// Switching tabs pops this window before pushing the other, so the two are not stacked.
		WindowManager.instance.PopWindow();
		
		WindowManager.instance.PushWindow<HeroCollectionWindow>(null, true);
	}
	
	private void OnClickSummonTabButton()
	{
		WindowManager.instance.PopWindow();
		
		WindowManager.instance.PushWindow<HeroSummonWindow>(null, true);
	}
	
	private void OnClickManageButton()
	{
		HeroManageWindow.InitArguments initArg	= new HeroManageWindow.InitArguments();

		// Relies on a hero being selected, which is the only way the manage button becomes
		// visible.
		initArg.selectedHeroObjectId			= _curHeroObject.id;
		initArg.isWindowWithList = false;

		WindowManager.instance.PushWindow<HeroManageWindow>(initArg, true);
	}


	private void OnClickHeroSlotButton()
	{
		// Once the purchase completes, RefreshHeroCount updates the slot label.
		NguiController.instance.ShowPurchaseHeroSlotPopup(1,RefreshHeroCount);
	}
	
	public void RefreshHeroCount()
	{
		Player.Hero.HeroData heroData	= Main.instance.myPlayerDataManager.playerData.heroData;

		// Used slots are the slot count minus free space: 20 slots with 5 free show "(15/20)".
		heroNumberLabel.text = string.Format("({0}/{1})", heroData.heroSlotCount - heroData.availableSpace, heroData.heroSlotCount);
	}
	
	////////////////////////
	// Event handler
	////////////////////////
	private bool OnItemChangeHandler(GameObject obj, int index)
	{
		// Returns false for indices beyond the padded list, so no item is bound there.
		if (index < myHeroObjects.Count)
		{
			obj.GetComponent<MyHeroListButtonMsgHandler>().Init(myHeroObjects[index], heroListGrid, _curHeroObject, myHeroObjects[index] != null ? true : false);
			
			return true;
		}	
		
		return false;
	}
}
