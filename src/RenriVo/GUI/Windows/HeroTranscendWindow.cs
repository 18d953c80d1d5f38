/*
 * Lets the player pick a material hero to transcend a selected hero. Init builds the target's
 * model, shows the cost, and fills a sorted list of eligible material heroes with one
 * TranscendListButtonMsgHandler row each. Clicking a row goes through OnClickCombineListButton,
 * which either selects the material directly or first asks for confirmation in a two-button popup.
 * Selecting shows the material and an evolved result preview and enables the combine button;
 * cancelling clears both. The combine button checks resources and sends the transcend request, and
 * on success the cost is spent and HeroTranscendResultWindow is pushed.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using RenriVo.Base;

using Player;

using RenriVo.GUI;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;


using Player.Hero;

namespace RenriVo.GUI.Windows {
public class HeroTranscendWindow : RenriVo.GUI.BaseSystem.BaseWindow {
	private const int MAX_COUNT = 1;
	public struct InitArguments
	{
		public Player.Hero.HeroObject selectedHero;
	}
	
	public UIImageButton combineButton;
	public UITexture selectedHeroCardImage;
	public UITexture materialHeroCardImage;
	public UITexture resultHeroCardImage;
	public UILabel selectedHeroNameLabel;
	public UILabel materialHeroNameLabel;
	public UILabel resultHeroNameLabel;
	public UILabel costLabel;
	public UISprite costTypeSprite;
	public UIGrid availableHeroGrid;
	public RenriVo.GUI.Components.HeroGradeComponent leftHeroGradeComponent;
	public RenriVo.GUI.Components.HeroGradeComponent rightHeroGradeComponent;
	public RenriVo.GUI.Components.HeroGradeComponent resultHeroGradeComponent;
	
	public UIDraggablePanel availableHeroGridPanel;
	
	public Transform selectedHeroModel;
	public Transform materialHeroModel;
	public Transform resultHeroModel;

	public GameObject heroListComponentPrefab;
	
	public UILabel currentLevelLabel;
	public UILabel nextLevelLabel;
	public UILabel descLabel;

	public GameObject combinePanelGo;

	/// <summary>
	/// Holds one handler per list row, in sorted order. DestroyHeroList destroys exactly these
	/// rows.
	/// </summary>
	private System.Collections.Generic.List<RenriVo.GUI.Components.ListComponentUtility.TranscendListButtonMsgHandler> _btnMsgHandlerList = new System.Collections.Generic.List<RenriVo.GUI.Components.ListComponentUtility.TranscendListButtonMsgHandler>();

	/// <summary>
	/// These are the models in the left, material and result slots. Each is null while its slot is
	/// empty, and DestroyHeroModel and the combine checks rely on that.
	/// </summary>
	private Player.Hero.HeroObject _targetHero = null;
	private Player.Hero.HeroObject _materialHeroObject = null;
	private Player.Hero.HeroObject _resultHero = null;

	/// <summary>
	/// The previous and current clicked rows let a repeat click on the same row be told apart from
	/// a switch to another row.
	/// </summary>
	private RenriVo.GUI.Components.ListComponentUtility.TranscendListButtonMsgHandler _currentListButtonMsgHandler = null;
	private RenriVo.GUI.Components.ListComponentUtility.TranscendListButtonMsgHandler _lastListButtonMsgHandler = null;

	/// <summary>
	/// Filled by GetTranscendingCost in Init and reused unchanged by the resource check and by
	/// SpendResource after a successful request.
	/// </summary>
	private HeroTranscend.CostType costType;
	private int costValue;

	public HeroTranscendWindow()
	{
	}
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		// Without an InitArguments that carries a hero, the window stays empty and no list is
		// built.
		if (windowInitArg is InitArguments == false)
		{
			return;
		}

		InitArguments initArg = (InitArguments)windowInitArg;
		Player.Hero.HeroObject selectedHero = initArg.selectedHero;
		if (selectedHero == null)
		{
			return;
		}
		
		// Selection state is cleared before anything is built, so a stale material or clicked row
		// does not carry into this session.
		_materialHeroObject = null;
		_currentListButtonMsgHandler = null;
		_lastListButtonMsgHandler = null;
		
		_targetHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(selectedHeroModel.gameObject, selectedHero.heroProductTable, selectedHero.id, true);
		leftHeroGradeComponent.Init(_targetHero.heroProductTable);
		rightHeroGradeComponent.gameObject.SetActive(false);
		resultHeroGradeComponent.gameObject.SetActive(false);
		
		selectedHeroNameLabel.text = string.Format("{0}(lv{1})", _targetHero.heroName, _targetHero.heroProductTable.level);
		materialHeroNameLabel.text = string.Empty;
		resultHeroNameLabel.text = string.Empty;

		// The cost label and sprite are only updated when a cost is found.
		if (HeroTranscend.GetTranscendingCost(_targetHero, out costType, out costValue)) {
			costLabel.text = costValue.ToString();
			costTypeSprite.spriteName = HeroTranscend.GetTranscendingCostSpriteName(costType);
		}

		System.Collections.Generic.List<Player.Hero.HeroObject> heroObjectList = new System.Collections.Generic.List<Player.Hero.HeroObject>();
		// A hero qualifies as material only if all of these hold: it is not the target itself, not
		// limited, not a term-type hero, and not in the HERO_SHIP state; it has the target's
		// grade; and it shares the target's heroType or is a joker type. For example, a grade-4
		// joker of another type passes, but a grade-4 non-joker of another type does not.
		foreach (Player.Hero.HeroObject heroObject in Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroObjects) {
			if (_targetHero.id == heroObject.id) {
				continue;
			}

			if (heroObject.isLimited || heroObject.isTermHeroType || heroObject.state == HeroState.HERO_SHIP) {
				continue;
			}

			if (_targetHero.heroProductTable.grade != heroObject.heroProductTable.grade) {
				continue;
			}

			if (!heroObject.heroProductTable.heroTypeInfoTable.isJoker && _targetHero.heroProductTable.heroType != heroObject.heroProductTable.heroType) {
				continue;
			}

			heroObjectList.Add(heroObject);
		}
		
		// With no candidates, the combine panel is hidden and a system message is shown for 5
		// seconds before returning.
		if (heroObjectList.Count == 0)
		{
			combinePanelGo.SetActive(false);
			NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_NoTranscendingHero), 5f);
			return;
		}
		
		combinePanelGo.SetActive(true);
		// With fewer than 5 rows, the draggable panel's scale is zeroed, so drag input does not
		// move the list.
		if(heroObjectList.Count < 5)
		{
			availableHeroGridPanel.scale = new Vector3(0f, 0f, 0f);
		}
	
		CreateHeroList(heroObjectList);

		// The combine button stays disabled until a material is picked.
		combineButton.isEnabled = false;
		
		int curLevel = 0;
		int nextLevel = 0;
		if (HeroTranscend.GetLevelInfo(_targetHero, out curLevel, out nextLevel))
		{
			currentLevelLabel.text = curLevel.ToString();
			nextLevelLabel.text = nextLevel.ToString();
		}
		descLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Transcend_SelectHero);
	}
	
	public override void Close()
	{
		base.Close();
		
		DestroyHeroList();
		DestroyHeroModel();
	}
	
	private void CreateHeroList(System.Collections.Generic.List<Player.Hero.HeroObject> heroObjects)
	{
		// Only the handler list is cleared here. Row GameObjects are destroyed by DestroyHeroList
		// on Close.
		_btnMsgHandlerList.Clear();

		// Uses the same reversed comparison as the support list: descending by grade, then
		// descending by level.
		heroObjects.Sort(delegate(HeroObject cmp2, HeroObject cmp1) {
			HeroProductTable ht1 = cmp1.heroProductTable;
			HeroProductTable ht2 = cmp2.heroProductTable;
			if(ht1.grade == ht2.grade) {
				return ht1.level.CompareTo(ht2.level);
			}
			return ht1.grade.CompareTo(ht2.grade);
		});

		for (int i = 0; i < heroObjects.Count; i++)
		{
			// A failed Instantiate or AddComponent stops the loop, leaving only the rows created
			// so far.
			GameObject heroListCompInst = GameObject.Instantiate(heroListComponentPrefab) as GameObject;
			if (heroListCompInst == null)
			{
				return;
			}
			
			Components.ListComponentUtility.TranscendListButtonMsgHandler buttonMsgHandler = heroListCompInst.AddComponent<Components.ListComponentUtility.TranscendListButtonMsgHandler>();
			if (buttonMsgHandler == null)
			{
				return;
			}
			
			buttonMsgHandler.transform.parent = availableHeroGrid.transform;
			buttonMsgHandler.transform.localScale = Vector3.one;
			buttonMsgHandler.transform.localPosition = new Vector3(0f, 0f, -1f);
			
			buttonMsgHandler.Init(heroObjects[i], availableHeroGridPanel, availableHeroGrid);
			_btnMsgHandlerList.Add(buttonMsgHandler);
		}
		
		// Asks the grid to reposition once all rows are parented to it.
		availableHeroGrid.repositionNow = true;
	}

	/// <summary>
	/// Any existing material model is destroyed and replaced by one for materialHero. The name is
	/// shown as "name(lvN)", the right grade is shown, and combine is enabled.
	/// </summary>
	public void ShowMaterialHeroModel(Player.Hero.HeroObject materialHero)
	{
		if (_materialHeroObject == null)
		{
			_materialHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id, true);
		}
		else
		{
			_materialHeroObject.DestroyHeroGo();
			_materialHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id, true);
		}
		materialHeroNameLabel.text = string.Format("{0}(lv{1})", materialHero.heroName, materialHero.heroProductTable.level);
		combineButton.isEnabled = true;
		
		rightHeroGradeComponent.Init(materialHero.heroProductTable);
		rightHeroGradeComponent.gameObject.SetActive(true);
	}

	/// <summary>
	/// The result model is created only once, with an empty id. If it already exists, the name
	/// comes from the existing model while the level comes from the argument table.
	/// </summary>
	public void ShowResultHeroModel(Player.Hero.HeroProductTable heroProductTable)
	{
		if (_resultHero == null)
		{
			_resultHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(resultHeroModel.gameObject, heroProductTable, string.Empty, true);
		}
		resultHeroNameLabel.text = string.Format("{0}(lv{1})", this._resultHero.heroName, heroProductTable.level);
		
		resultHeroGradeComponent.Init(_resultHero.heroProductTable);
		resultHeroGradeComponent.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Finds the row whose hero id matches the current material (the last match wins), destroys it,
	/// removes it from the list and repositions the grid. It returns without removing anything if
	/// it reaches a row with no hero first, and it needs _materialHeroObject to be set.
	/// </summary>
	private void DeleteMaterialHeroList()
	{
		Components.ListComponentUtility.TranscendListButtonMsgHandler materialHeroBtnMsgHandler = null;
		for (int i = 0; i < _btnMsgHandlerList.Count; i++)
		{
			Player.Hero.HeroObject heroObject = _btnMsgHandlerList[i].buttonHeroObject;
			if (heroObject == null)
			{
				return;
			}
			
			if (heroObject.id == _materialHeroObject.id)
			{
				materialHeroBtnMsgHandler = _btnMsgHandlerList[i];
			}
		}
		
		materialHeroBtnMsgHandler.transform.parent = null;
		GameObject.Destroy(materialHeroBtnMsgHandler.gameObject);
		
		_btnMsgHandlerList.Remove(materialHeroBtnMsgHandler);
		
		availableHeroGrid.repositionNow = true;
	}
	
	private void DestroyHeroList()
	{
		// Destroys every row GameObject and empties the list, but leaves the grid itself in place.
		for (int i = 0; i < _btnMsgHandlerList.Count; i++)
		{
			GameObject.Destroy(_btnMsgHandlerList[i].gameObject);
		}
		_btnMsgHandlerList.Clear();
	}
	
	private void DestroyHeroModel()
	{
		// Each model is destroyed and nulled, so later null checks, or a second call, see empty
		// slots.
		if (_targetHero != null)
		{
			_targetHero.DestroyHeroGo();
			_targetHero = null;
		}
		if (_materialHeroObject != null)
		{
			_materialHeroObject.DestroyHeroGo();
			_materialHeroObject = null;
		}
		if (_resultHero != null)
		{
			_resultHero.DestroyHeroGo();
			_resultHero = null;
		}
	}
	
	/// <summary>
	/// Worked case: clicking A first sets last=null and current=A, and takes the switch branch with
	/// nothing to clear. Clicking B then sets last=A and current=B, so A is unchecked and
	/// cancelled, clearing the material, before B is handled. Clicking B again sets last=current=B
	/// and takes the first branch, where B's checkbox state decides between selecting and
	/// cancelling.
	/// </summary>
	public void OnClickCombineListButton(Components.ListComponentUtility.TranscendListButtonMsgHandler msgHandler)
	{
		if (msgHandler == null)
		{
			return;
		}
		
		_lastListButtonMsgHandler = _currentListButtonMsgHandler;
		_currentListButtonMsgHandler = msgHandler;
		
		// On a repeat click on the same row, the row's current checkbox state decides whether the
		// hero is selected or deselected.
		if (_lastListButtonMsgHandler == _currentListButtonMsgHandler)
		{
			Player.Hero.HeroObject heroObj = _currentListButtonMsgHandler.buttonHeroObject;
			if (heroObj == null)
			{
				return;
			}
			
			UICheckbox checkbox = _currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
			if (checkbox == null)
			{
				return;
			}

			if (checkbox.isChecked)
			{
				// A candidate that has equipment, or has already transcended at least one step,
				// needs confirmation before it becomes the material. Any other candidate is
				// selected immediately.
				bool hasOtherWear = heroObj.isEquipmentExist;
				if (!hasOtherWear)
				{
					hasOtherWear = (0 < heroObj.transcendStep);
				}

				if (hasOtherWear)
				{
					TwoButtonPopup.InitArguments twoBtnPopupInitArgs = new TwoButtonPopup.InitArguments();
					twoBtnPopupInitArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroCombineWindow_EquipmentPopupTitle);
					twoBtnPopupInitArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Transcend_Warning);
					twoBtnPopupInitArgs.resourceType = BaseSystem.BasePopup.ResourceType.NONE;
					
					// Confirm passes the hero to ProceedClickListButton. Cancel and the close
					// button pass the row handler to CancelClickListButton, because that path
					// needs the row's checkbox.
					twoBtnPopupInitArgs.firstButtonArg = heroObj;
					twoBtnPopupInitArgs.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(ProceedClickListButton);
					twoBtnPopupInitArgs.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
					
					twoBtnPopupInitArgs.secondButtonArg = _currentListButtonMsgHandler;
					twoBtnPopupInitArgs.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(CancelClickListButton);
					twoBtnPopupInitArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
					
					twoBtnPopupInitArgs.closeButtonArg = _currentListButtonMsgHandler;
					twoBtnPopupInitArgs.closeButtonClilckHandler = new TwoButtonPopup.ButtonClickDelegate(CancelClickListButton);
					
					BaseSystem.PopupManager.instance.Enqueue<TwoButtonPopup>(twoBtnPopupInitArgs, BaseSystem.BasePopup.PopupType.NORMAL);

				}
				else
				{
					ProceedClickListButton(heroObj);
				}
			}
			else
			{
				CancelClickListButton(_currentListButtonMsgHandler);
			}
		}
		else
		{
			// When switching rows, the previous row is unchecked and cancelled first, which clears
			// the material slot before the new row is handled.
			if(_lastListButtonMsgHandler != null)
			{
				UICheckbox checkbox = _lastListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				if (checkbox == null)
				{
					return;
				}
				checkbox.isChecked = false;
				CancelClickListButton(_lastListButtonMsgHandler);
			}

			if (_currentListButtonMsgHandler != null)
			{
				Player.Hero.HeroObject heroObj = _currentListButtonMsgHandler.buttonHeroObject;
				if (heroObj == null)
				{
					return;
				}
				UICheckbox checkbox = _currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				if (checkbox == null)
				{
					return;
				}
				if (checkbox.isChecked)
				{
					// Uses the same confirmation rule and popup wiring as the repeat-click branch
					// above.
					bool hasOtherWear = heroObj.isEquipmentExist;
					if (!hasOtherWear)
					{
						hasOtherWear = (0 < heroObj.transcendStep);
					}
					if (hasOtherWear)
					{
						TwoButtonPopup.InitArguments twoBtnPopupInitArgs = new TwoButtonPopup.InitArguments();
						twoBtnPopupInitArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroCombineWindow_EquipmentPopupTitle);
						twoBtnPopupInitArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Transcend_Warning);
						twoBtnPopupInitArgs.resourceType = BaseSystem.BasePopup.ResourceType.NONE;
						
						twoBtnPopupInitArgs.firstButtonArg = heroObj;
						twoBtnPopupInitArgs.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(ProceedClickListButton);
						twoBtnPopupInitArgs.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
						
						twoBtnPopupInitArgs.secondButtonArg = _currentListButtonMsgHandler;
						twoBtnPopupInitArgs.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(CancelClickListButton);
						twoBtnPopupInitArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
						
						twoBtnPopupInitArgs.closeButtonArg = _currentListButtonMsgHandler;
						twoBtnPopupInitArgs.closeButtonClilckHandler = new TwoButtonPopup.ButtonClickDelegate(CancelClickListButton);
						
						BaseSystem.PopupManager.instance.Enqueue<TwoButtonPopup>(twoBtnPopupInitArgs, BaseSystem.BasePopup.PopupType.NORMAL);
					}
					else
					{
						ProceedClickListButton(heroObj);
					}
				}
				else
				{
					CancelClickListButton(_currentListButtonMsgHandler);
				}
			}
		}
		// The click sound plays only when none of the early returns above was taken.
		if (Settings.instance.sound) {
			AudioController.Play("BgSelect");
		}
	}
	
	private void ProceedClickListButton(object arg)
	{
		// Dequeue is called every time, including when selection skipped the popup. The argument
		// must be a HeroObject or nothing else happens.
		BaseSystem.PopupManager.instance.Dequeue();
		
		Player.Hero.HeroObject materialHero = arg as HeroObject;
		if (materialHero == null)
		{
			return;
		}
		
		ShowMaterialHeroModel(materialHero);
		
		if (_targetHero != null)
		{
			string baseHeroTypeString = _targetHero.heroProductTable.heroType;
			// The preview result comes from the evolve table for the target's heroType. With no
			// evolve entry, no result model is shown, but combine is still enabled.
			Player.Hero.HeroProductTable evolveHeroProductTable = Player.Hero.HeroTable.instance.GetEvolveHeroProductTable(baseHeroTypeString);
			if(evolveHeroProductTable != null)
			{
				ShowResultHeroModel(evolveHeroProductTable);
			}
		}
		
		combineButton.isEnabled = true;
		descLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Transcend_Ask);
	}
	
	private void CancelClickListButton(object arg)
	{
		// Expects a row handler. A missing handler or checkbox returns before the popup is
		// dequeued or any slot is cleared.
		RenriVo.GUI.Components.ListComponentUtility.TranscendListButtonMsgHandler msgHandler = arg as Components.ListComponentUtility.TranscendListButtonMsgHandler;
		if (msgHandler == null)
		{
			return;
		}
		
		UICheckbox checkbox = msgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
		if (checkbox == null)
		{
			return;
		}
		// From here on, the material and result slots are emptied, combine is disabled and the
		// select prompt is restored.
		checkbox.isChecked = false;
		
		BaseSystem.PopupManager.instance.Dequeue();
			
		if (_materialHeroObject != null)
		{
			_materialHeroObject.DestroyHeroGo();
			_materialHeroObject = null;
		}
		materialHeroNameLabel.text = string.Empty;
		combineButton.isEnabled = false;
		
		rightHeroGradeComponent.gameObject.SetActive(false);
		
		if (_resultHero != null)
		{
			_resultHero.DestroyHeroGo();
			_resultHero = null;
		}
		resultHeroNameLabel.text = string.Empty;
		resultHeroGradeComponent.gameObject.SetActive(false);
		combineButton.isEnabled = false;
		descLabel.text = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Transcend_SelectHero);
	}
	
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void OnClickCombineButton()
	{
		// A combine needs both a target and a material.
		if (_targetHero == null)
		{
			return;
		}
		if (_materialHeroObject == null)
		{
			return;
		}

		// CheckNotEnoughResource returns true when the stored cost cannot be paid. In that case
		// the request is not sent, and this method is passed along as its callback.
		if (Player.Hero.HeroTranscend.CheckNotEnoughResource(costType, costValue, true, OnClickCombineButton) == true) {
			return;
		}

		// The server result arrives in CombineResultCallback.
		Player.Hero.HeroTranscend.RequestTranscendHero(_targetHero, _materialHeroObject, CombineResultCallback);
	}

	private void CombineResultCallback(object param)
	{
		// A null result returns here, so the cost is spent only after the request yields a hero.
		Player.Hero.HeroObject hero = (Player.Hero.HeroObject)param;
		if (hero == null) {
			return;
		}

		Player.Hero.HeroTranscend.SpendResource(costType, costValue);

		// The result window receives the current target and material models together with the
		// returned hero.
		if (_targetHero != null && _materialHeroObject != null) {
			HeroTranscendResultWindow.InitArgument initArg;
			initArg = new HeroTranscendResultWindow.InitArgument();
			initArg.targetHeroObject = _targetHero;
			initArg.materialHeroObject = _materialHeroObject;
			initArg.combinedHeroObject = hero;
			
			BaseSystem.WindowManager.instance.PushWindow<Windows.HeroTranscendResultWindow>(initArg, true);
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void OnClickCloseButton()
	{
		RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
	}
}
}
