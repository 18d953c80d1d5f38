/*
 * Window for evolving a chosen hero by consuming another. Init builds the target hero's model and
 * picks card art by grade. It then lists every other max-level hero of the same grade as a
 * candidate material. Clicking a list entry toggles its selection. A checked hero becomes the
 * material, after a confirmation popup if it carries equipment, and the evolved hero is previewed;
 * an unchecked one clears the material and preview. The combine button sends one CombineHero
 * request at a time, and its callback opens the result window. Close destroys the list entries and
 * all models.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroCombineWindow : BaseWindow
{
	public struct InitArguments
	{
		public Player.Hero.HeroObject selectedHero;
	}

	// 영웅합성(진화) UI하려면 필요한 수량
	private const int MAX_COUNT = 1;

	//----------------------------
	// Member Variables.
	//----------------------------
	private Player.Hero.HeroObject _targetHero;
	/// <summary>
	/// Model of the chosen material hero; null means none is chosen, which OnClickCombineButton
	/// treats as a reason to do nothing.
	/// </summary>
	private Player.Hero.HeroObject _materialHeroObject;
	/// <summary>
	/// Preview model of the evolved hero, built with an empty id; it is created once per selection
	/// and cleared by CancelClickListButton.
	/// </summary>
	private Player.Hero.HeroObject _resultHero;
	private List<CombineListButtonMsgHandler> _btnMsgHandlerList = new List<CombineListButtonMsgHandler>();
	/// <summary>
	/// The current and previous clicked list entries; comparing them tells a repeat click on one
	/// entry from a switch to another.
	/// </summary>
	private CombineListButtonMsgHandler _currentListButtonMsgHandler;
	private CombineListButtonMsgHandler _lastListButtonMsgHandler;
	/// <summary>
	/// Blocks repeat combine requests: it is cleared just before CombineHero and set again in
	/// CombineResultCallback.
	/// </summary>
	private bool _isCombineAllowed = true;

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
	public HeroGradeComponent leftHeroGradeComponent;
	public HeroGradeComponent rightHeroGradeComponent;
	public HeroGradeComponent resultHeroGradeComponent;

	public UIDraggablePanel availableHeroGridPanel;
	public Transform selectedHeroModel;
	public Transform materialHeroModel;
	public Transform resultHeroModel;

	public GameObject heroListComponentPrefab;

	//---------------------------
	// Methods.
	//---------------------------
	
	//-------------------
	// Override Method
	//-------------------
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// 인수 확인
		if (windowInitArg is InitArguments == false)
			return;
		InitArguments initArg = (InitArguments)windowInitArg;
		Player.Hero.HeroObject selectedHero = initArg.selectedHero;
		if (selectedHero == null)
			return;

		// 초기화
		_isCombineAllowed = true;
		// Clearing the material here makes the first ShowMaterialHeroModel create a model instead
		// of destroying a stale one.
		_materialHeroObject = null;

		// 목표 영웅 모델 생성
		_targetHero = Main.instance.myPlayerDataManager.playerData.heroData
			.CreateUIHero(selectedHeroModel.gameObject, selectedHero.heroProductTable, selectedHero.id, true);

		leftHeroGradeComponent.Init(_targetHero.heroProductTable, true);
		rightHeroGradeComponent.gameObject.SetActive(false);
		resultHeroGradeComponent.gameObject.SetActive(false);

		// Any grade other than the three named ones falls to default, which shows normal cards
		// with a copper result card.
		switch (_targetHero.heroProductTable.grade)
		{
			case Player.Hero.Grade.GOLD: // 전설
				selectedHeroCardImage.mainTexture =	// 전설
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				materialHeroCardImage.mainTexture =		// 전설
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				resultHeroCardImage.mainTexture =		// 전설
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				break;
			case Player.Hero.Grade.SILVER: // 희귀 -> 전설
				selectedHeroCardImage.mainTexture =	// 희귀
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				materialHeroCardImage.mainTexture =		// 희귀
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				resultHeroCardImage.mainTexture =		// 전설
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				break;
			case Player.Hero.Grade.UNIQUE: // 고급 -> 희귀
				selectedHeroCardImage.mainTexture =	// 고급
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				materialHeroCardImage.mainTexture =		// 고급
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				resultHeroCardImage.mainTexture =		// 희귀
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				break;
			default:
				selectedHeroCardImage.mainTexture =	// 일반
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
				materialHeroCardImage.mainTexture =		// 일반
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
				resultHeroCardImage.mainTexture =		// 고급
					ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				break;
		}

		// UI 초기화
		selectedHeroNameLabel.text = string.Format("{0}(lv{1})", 
			_targetHero.heroProductTable.name, _targetHero.heroProductTable.level);
		materialHeroNameLabel.text = string.Empty;
		resultHeroNameLabel.text = string.Empty;
		costLabel.text = "0";

		// 가능한 영웅 리스트 생성
		List<Player.Hero.HeroObject> availableHeroObjects = new List<Player.Hero.HeroObject>();
		// A candidate must differ in id from the target, share its grade and be at max level. For
		// example, with a SILVER target, a SILVER max-level hero is listed, while a SILVER hero
		// below max or a GOLD hero is not.
		foreach (Player.Hero.HeroObject ho in Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
		{
			if (_targetHero.id == ho.id)
				continue;

			if ((_targetHero.heroProductTable.grade == ho.heroProductTable.grade)
				&& (ho.isMaxLevel == true))
			{
				availableHeroObjects.Add(ho);
			}
		}

		// With no candidates the system message stays for 5 seconds and the combine button is
		// disabled. The list is never built, so Close has no entries to destroy.
		if (availableHeroObjects.Count == 0)
		{
			NguiController.instance.SystemMessage(
					LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.SystemMessage_NoRevolutionHero), 5.0f);

			combineButton.isEnabled = false;
			return;
		}

		// In NGUI, a zero drag scale stops the panel from dragging, so short lists of fewer than 5
		// entries stay fixed.
		if (availableHeroObjects.Count < 5)
		{
			availableHeroGridPanel.scale = Vector3.zero;
		}

		// 가능한 영웅 리스트 생성
		CreateHeroList(availableHeroObjects);
	}

	public override void Close()
	{
		base.Close();

		// 리스트 제거
		DestroyHeroList();

		DestroyHeroModel();
	}

	// 영웅 리스트 생성 (등급, 레벨 내림차순)
	private void CreateHeroList(List<Player.Hero.HeroObject> heroObjects)
	{
		// Only the references are cleared here; destroying the entry objects is DestroyHeroList's
		// job in Close.
		_btnMsgHandlerList.Clear();

		// Sorts descending: higher grade first, then higher level. Since every candidate shares
		// the target's grade, level decides in practice, so levels 10, 30 and 20 come out as 30,
		// 20, 10.
		heroObjects.Sort(delegate(Player.Hero.HeroObject left, Player.Hero.HeroObject right)
		{
			Player.Hero.HeroProductTable rightTable = right.heroProductTable;
			Player.Hero.HeroProductTable leftTable = left.heroProductTable;
			if (rightTable.grade == leftTable.grade)
				return rightTable.level.CompareTo(leftTable.level);

			return rightTable.grade.CompareTo(leftTable.grade);
		});

		for (int i = 0; i < heroObjects.Count; ++i)
		{
			// A failed instantiate or component add stops the loop. Entries made so far stay in
			// the list, but the grid is not asked to reposition.
			GameObject listGo = GameObject.Instantiate(heroListComponentPrefab) as GameObject;
			if (listGo == null)
				return;

			CombineListButtonMsgHandler msgHandler = listGo.AddComponent<CombineListButtonMsgHandler>();
			if (msgHandler == null)
				return;

			msgHandler.transform.parent = availableHeroGrid.transform;
			msgHandler.transform.localScale = Vector3.one;
			// Only z matters here: x and y are overwritten when UIGrid repositions its children,
			// which repositionNow requests for its next update.
			msgHandler.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
			msgHandler.Init(heroObjects[i], availableHeroGridPanel, availableHeroGrid);
			_btnMsgHandlerList.Add(msgHandler);
		}
		availableHeroGrid.repositionNow = true;
	}

	//-------------------
	// Public Interface
	//-------------------

	/// <summary>
	/// 소모 영웅 모델 생성 & 소모 영웅 정보 출력
	/// </summary>
	/// <param name="materialHero"> 생성할 영웅 오브젝트 </param>
	public void ShowMaterialHeroModel(Player.Hero.HeroObject materialHero)
	{
		// Both branches build the same model; the else branch first destroys the previous
		// material's model so only one stays under materialHeroModel.
		if (_materialHeroObject == null)
		{
			_materialHeroObject = Main.instance.myPlayerDataManager.playerData.heroData
				.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id, true);
		}
		else
		{
			_materialHeroObject.DestroyHeroGo();

			_materialHeroObject = Main.instance.myPlayerDataManager.playerData.heroData
				.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id, true);
		}

		materialHeroNameLabel.text = string.Format("{0}(lv{1})", 
			materialHero.heroProductTable.name, materialHero.heroProductTable.level);

		// A chosen material is the only thing that enables combining; CancelClickListButton
		// disables it again.
		combineButton.isEnabled = true;

		rightHeroGradeComponent.Init(materialHero.heroProductTable, true);
		rightHeroGradeComponent.gameObject.SetActive(true);
	}

	public void ShowResultHeroModel(Player.Hero.HeroProductTable heroProductTable)
	{
		// The preview is built only when none exists. A later call with another table would
		// relabel the name from the argument, while the grade still comes from the kept model's
		// table.
		if (_resultHero == null)
		{
			// 임시 결과 유닛 생성, 합성 결과에 따라 다시 생성
			_resultHero =
				Main.instance.myPlayerDataManager.playerData.heroData
					.CreateUIHero(resultHeroModel.gameObject, heroProductTable, string.Empty, true);
		}

		resultHeroNameLabel.text = string.Format("{0}(lv{1})", 
			heroProductTable.name, heroProductTable.level);

		resultHeroGradeComponent.Init(_resultHero.heroProductTable, true);
		resultHeroGradeComponent.gameObject.SetActive(true);
	}

	private void DeleteMaterialHeroList()
	{
		// 선택 영웅 제거
		CombineListButtonMsgHandler deleteMsgHandler = null;
		// Finds the entry whose hero id matches the material. A later match overwrites an earlier
		// one, and an entry with no hero ends the whole method without removing anything.
		for (int i = 0; i < _btnMsgHandlerList.Count; ++i)
		{
			Player.Hero.HeroObject ho = _btnMsgHandlerList[i].buttonHeroObject;
			if (ho == null)
				return;

			// 삭제 되어야할 리스트
			if (ho.id == _materialHeroObject.id)
			{
				deleteMsgHandler = _btnMsgHandlerList[i];
			}
		}
		// The entry is unparented first because Unity destroys objects only at the end of the
		// frame, and the grid reposition below should already skip it.
		deleteMsgHandler.transform.parent = null;
		GameObject.Destroy(deleteMsgHandler.gameObject);
		_btnMsgHandlerList.Remove(deleteMsgHandler);
		availableHeroGrid.repositionNow = true;
	}

	// 리스트 모두 제거
	private void DestroyHeroList()
	{
		for (int i = 0; i < _btnMsgHandlerList.Count; ++i)
		{
			GameObject.Destroy(_btnMsgHandlerList[i].gameObject);
		}
		_btnMsgHandlerList.Clear();
	}

	// 유닛 모델 제거
	private void DestroyHeroModel()
	{
		// Every model is null-checked, so Close works even when Init returned early before
		// building some of them.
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
	/// 리스트의 영웅 버튼 클릭하면 호출
	/// </summary>
	/// <param name="msgHandler"> 메시지 </param>
	public void OnClickCombineListButton(CombineListButtonMsgHandler msgHandler)
	{
		if (msgHandler == null)
			return;

		// The handler clicked before this one is remembered so its checkbox and material can be
		// cleared when a different entry is clicked.
		_lastListButtonMsgHandler = _currentListButtonMsgHandler;
		_currentListButtonMsgHandler = msgHandler;

		// Check 박스를 체크후, 아직 합성창에 있는지 확인
		if (_lastListButtonMsgHandler == _currentListButtonMsgHandler)
		{
			Player.Hero.HeroObject heroObj = _currentListButtonMsgHandler.buttonHeroObject;
			if (heroObj == null)
				return;

			// The checkbox state read here is the one after the click. Any early return in this
			// method also skips the click sound at the end.
			UICheckbox heroListCheckbox = _currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
			if (heroListCheckbox == null)
				return;

			// 체크되어 있고
			if (heroListCheckbox.isChecked == true)
			{
				if (heroObj.isEquipmentExist == true)
				{
					// The confirm button carries the hero object and the cancel and close buttons
					// carry the list handler, which matches the casts in ProceedClickListButton
					// and CancelClickListButton.
					TwoButtonPopup.InitArguments popupInitArg = new TwoButtonPopup.InitArguments();
					popupInitArg.titleText =
						LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.HeroCombineWindow_HeroEquipmentPopupTitle);

					popupInitArg.descText =
						LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.HeroCombineWindow_HeroEquipmentPopupDesc);

					popupInitArg.resourceType = BasePopup.ResourceType.NONE;

					// 1 button
					popupInitArg.firstButtonArg = heroObj;
					popupInitArg.firstButtonClickHandler += ProceedClickListButton;
					popupInitArg.firstButtonText =
						LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.Popup_Confirm);

					// 2 button
					popupInitArg.secondButtonArg = _currentListButtonMsgHandler;
					popupInitArg.secondButtonClickHandler += CancelClickListButton;
					popupInitArg.secondButtonText =
						LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.Popup_Cancel);

					// close Button
					popupInitArg.closeButtonArg = _currentListButtonMsgHandler;
					popupInitArg.closeButtonClilckHandler += CancelClickListButton;

					PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArg, BasePopup.PopupType.NORMAL);
				}
				else
				{
					ProceedClickListButton(heroObj);
				}

			}
			else
			{
				// A second click that unchecked the same entry clears the material and preview.
				CancelClickListButton(_currentListButtonMsgHandler);
			}
		}
		else // 타겟이 다르면, 이전 선택은 해제, 현재 선택은 설정해줌
		{
			// 이전 타겟 선택 해제
			if (_lastListButtonMsgHandler != null)
			{
				UICheckbox heroListCheckbox = _lastListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				if (heroListCheckbox == null)
					return;

				// Switching entries unchecks the previous one and clears the shared material and
				// result models before the new entry is handled.
				heroListCheckbox.isChecked = false;
				CancelClickListButton(_lastListButtonMsgHandler);
			}

			// 현재 영웅 설정
			if (_currentListButtonMsgHandler != null)
			{
				Player.Hero.HeroObject heroObj = _currentListButtonMsgHandler.buttonHeroObject;
				if (heroObj == null)
					return;

				UICheckbox heroListCheckbox = 
					_currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				if (heroListCheckbox == null)
					return;

				// 체크되어 있고
				if (heroListCheckbox.isChecked == true)
				{
					if (heroObj.isEquipmentExist == true)
					{
						// This popup setup repeats the one above for a newly clicked entry:
						// confirming proceeds with the hero, while cancel or close reverts that
						// entry.
						TwoButtonPopup.InitArguments popupInitArg = new TwoButtonPopup.InitArguments();
						popupInitArg.titleText =
							LocalizationSystem.LocalizationTable.instance.GetString(
								LocalizationSystem.LocalizationType.HeroCombineWindow_HeroEquipmentPopupTitle);

						popupInitArg.descText =
							LocalizationSystem.LocalizationTable.instance.GetString(
								LocalizationSystem.LocalizationType.HeroCombineWindow_HeroEquipmentPopupDesc);

						popupInitArg.resourceType = BasePopup.ResourceType.NONE;

						// 1 button
						popupInitArg.firstButtonArg = heroObj;
						popupInitArg.firstButtonClickHandler += ProceedClickListButton;
						popupInitArg.firstButtonText =
							LocalizationSystem.LocalizationTable.instance.GetString(
								LocalizationSystem.LocalizationType.Popup_Confirm);

						// 2 button
						popupInitArg.secondButtonArg = _currentListButtonMsgHandler;
						popupInitArg.secondButtonClickHandler += CancelClickListButton;
						popupInitArg.secondButtonText =
							LocalizationSystem.LocalizationTable.instance.GetString(
								LocalizationSystem.LocalizationType.Popup_Cancel);

						// close Button
						popupInitArg.closeButtonArg = _currentListButtonMsgHandler;
						popupInitArg.closeButtonClilckHandler += CancelClickListButton;

						PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArg, BasePopup.PopupType.NORMAL);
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

		// The sound plays only when the method reaches its end, with sound enabled and a valid
		// audio id.
		if (Settings.instance.sound && AudioController.IsValidAudioID("BgSelect"))
		{
			AudioController.Play("BgSelect");
		}
	}

	private void ProceedClickListButton(object arg)
	{
		PopupManager.instance.Dequeue();

		// Popup callbacks pass their argument as object, so anything other than a hero object is
		// ignored.
		Player.Hero.HeroObject heroObj = arg as Player.Hero.HeroObject;
		if (heroObj == null)
			return;

		// 재료 영웅 표시
		ShowMaterialHeroModel(heroObj);

		if (this._targetHero != null)
		{
			string combineTargetHeroTypeName = _targetHero.heroProductTable.heroType;
			// The evolved table is looked up by the target's hero type. A null result means no
			// further evolution, so no preview is shown, and OnClickCombineButton later reports
			// the max grade.
			Player.Hero.HeroProductTable combinedHPT =
				Player.Hero.HeroTable.instance.GetEvolveHeroProductTable(combineTargetHeroTypeName);

			// 합성 결과 영웅 표시
			if (combinedHPT != null)
			{
				ShowResultHeroModel(combinedHPT);
			}
		}
	}

	private void CancelClickListButton(object arg)
	{
		CombineListButtonMsgHandler msgHandler = arg as CombineListButtonMsgHandler;
		if (msgHandler == null)
			return;

		UICheckbox heroListCheckbox = msgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
		if (heroListCheckbox == null)
			return;

		// The entry is unchecked here too, so cancelling from the popup leaves the list matching
		// the cleared selection.
		heroListCheckbox.isChecked = false;

		PopupManager.instance.Dequeue();

		// 클릭 취소 : UI 초기화
		if (this._materialHeroObject != null)
		{
			this._materialHeroObject.DestroyHeroGo();
			this._materialHeroObject = null;
		}
		materialHeroNameLabel.text = string.Empty;
		combineButton.isEnabled = false;
		rightHeroGradeComponent.gameObject.SetActive(false);

		if (this._resultHero != null)
		{
			this._resultHero.DestroyHeroGo();
			this._resultHero = null;
		}
		resultHeroNameLabel.text = string.Empty;
		resultHeroGradeComponent.gameObject.SetActive(false);
	}

	void OnClickCombineButton()
	{
		if (_targetHero == null)
			return;

		if (_materialHeroObject == null)
			return;

		// 버튼 연속 중복 클릭 방지
		if (_isCombineAllowed == false)
			return;

		// 더이상 진화 할 수 없는 경우
		Player.Hero.HeroProductTable evolveHPT =
			Player.Hero.HeroTable.instance.GetEvolveHeroProductTable(_targetHero.heroProductTable.heroType);
		// Checked again at combine time because a missing evolve table only skips the preview; it
		// does not block the button.
		if (evolveHPT == null)
		{
			NguiController.instance.SystemMessage(
				LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.SystemMessage_MaxGradeHero), 5.0f);
			return;
		}

		// The flag is cleared only after every check passes, so an early return never leaves
		// combining locked.
		_isCombineAllowed = false;

		// 영웅 합성
		Main.instance.buildController.myPlayerData.heroData.CombineHero(
			this._targetHero, this._materialHeroObject, CombineResultCallback);
	}

	private void CombineResultCallback(object param)
	{
		// The flag is restored before the null check, so a failed combine still allows another
		// try.
		_isCombineAllowed = true;

		Player.Hero.HeroObject combinedHero = (Player.Hero.HeroObject)param;
		if (combinedHero == null)
			return;

		// 영웅 결과창 표시
		if ((_targetHero != null) && (_materialHeroObject != null))
		{
			// The result window gets this window's own target and material objects plus the
			// combined hero from the callback.
			HeroCombineResultWindow.InitArgument initArg;
			initArg.targetHeroObject = this._targetHero;
			initArg.materialHeroObject = this._materialHeroObject;
			initArg.combinedHeroObject = combinedHero;

			WindowManager.instance.PushWindow<HeroCombineResultWindow>
				(initArg, true);
		}
	}

	void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}
}
