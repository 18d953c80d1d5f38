/*
 * Builds one entry of the hero management list in one of two looks and reports taps to the
 * HeroManageWindow. Init rejects a null hero or a missing HeroListComponent and returns false.
 * Otherwise it records the button type, then runs CreateButtonLayout for the texture, label,
 * badges and selection highlight, then CreateRadiobutton for the grade frame, the radio group and
 * click routing. The click handler finds the window through WindowManager and passes this handler
 * to it. Its buttonHeroObject and buttonType properties tell the window which entry was tapped.
 */
using UnityEngine;

using Player.Hero;
using NGUI_UTIL;

public class ManageListButtonMsgHandler : MonoBehaviour {

	/// <summary>
	/// Chooses the layout: CombiningListButton shows a fixed texture and label, while
	/// NormalListButton shows the hero itself.
	/// </summary>
	public enum ButtonType
	{
		CombiningListButton = 0,
		NormalListButton = 1,
	}

	private HeroObject _buttonHeroObject;
	public HeroObject buttonHeroObject{get{return _buttonHeroObject;}}
	
	private HeroListComponent _heroListComponent;
	public HeroListComponent heroListComponent{get{return _heroListComponent;}}

	private ButtonType _buttonType;
	public ButtonType buttonType{get{return _buttonType;}}

	public bool Init(HeroObject buttonHeroObject, UICircularContents draggableGrid, ButtonType buttonType, HeroObject selectHero)
	{	
		if(buttonHeroObject == null)
			return false;

		_buttonHeroObject = buttonHeroObject;
		
		_heroListComponent = gameObject.GetComponent<HeroListComponent>();
		
		if(_heroListComponent == null)
			return false;
			
		_buttonType = buttonType;	

		CreateButtonLayout(selectHero);

		CreateRadiobutton(draggableGrid);

		return true;
	}
	
	void CreateButtonLayout(HeroObject selectedHeroObejct)
	{
		// This look still needs a real hero, because the grade component and the frame below read
		// that hero's product table.
		if(_buttonType == ButtonType.CombiningListButton)	// 조합하기 버튼이면
		{
			_heroListComponent.mainTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/HudBgMenuIcon_achillesA");
			_heroListComponent.nameLabel.text = "조합 상태";

			_heroListComponent.checkboxGo.SetActive(true);
			_heroListComponent.imageButtonGo.SetActive(false);

			_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
			_heroListComponent.sleepingGo.SetActive(false);
		}
		else if(_buttonType == ButtonType.NormalListButton)	// 일반버튼이면
		{
			_heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
			_heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);

			// A hero at max level reads, for example, "Lv30[MAX]".
			if (_buttonHeroObject.isMaxLevel) 
			{
				_heroListComponent.nameLabel.text += "[MAX]";
			}

			_heroListComponent.checkboxGo.SetActive(true);
			_heroListComponent.imageButtonGo.SetActive(false);

			// 수면도표시
			if(_buttonHeroObject.state == HeroState.SLEEPING)
			{
				_heroListComponent.sleepingGo.SetActive(true);
			}
			else
			{
				_heroListComponent.sleepingGo.SetActive(false);
			}

			// "배치됨" 도 표시
			if(_buttonHeroObject.currentBgHeroTemple != null && _buttonHeroObject.currentBgHeroTempleId != string.Empty)
			{
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
			}
			else
			{
				if(_buttonHeroObject.isNewHero)
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
					_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
				}
				else
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
				}
			}
		}
		
		_heroListComponent.mainTexture.MakePixelPerfect();
		
		_heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

		// With no selected hero the highlight is left as it was; otherwise it is on only when the
		// ids match.
		if (selectedHeroObejct != null) 
		{
			if (_buttonHeroObject.id == selectedHeroObejct.id) 
			{
				_heroListComponent.selectedEffectGo.SetActive(true);
			}
			else 
			{
				_heroListComponent.selectedEffectGo.SetActive(false);
			}
		}
	}
	
	void CreateRadiobutton(UICircularContents draggableGrid)
	{
		// bg컬러로 체크박스 색상 결정하자
		UISprite OffSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		UISprite OnSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();

		switch(_buttonHeroObject.heroProductTable.grade)
		{
		case 6:
			OffSprite.spriteName = "CommonButton_BigBase_Hero";
			// Grades 4 to 6 build the checked sprite by adding a suffix, so grade 6 gives
			// "CommonButton_BigBase_Hero_Pressed"; other grades use a fixed checked sprite.
			OnSprite.spriteName = OffSprite.spriteName + "_Pressed";
			break;
		case 5:
			OffSprite.spriteName = "CommonButton_BigBase_HeroSilver";
			OnSprite.spriteName = OffSprite.spriteName + "_Pressed";
			break;
		case 4:
			OffSprite.spriteName = "CommonButton_BigBase_HeroBronze";
			OnSprite.spriteName = OffSprite.spriteName + "_Pressed";
			break;
		default:
			OffSprite.spriteName = "CommonButton_BigBase_NoRim_normal";
			OnSprite.spriteName = "CommonButton_BigBase_NoShadow_Pressed";
			break;
		}	
		
		UICheckbox radioButton = _heroListComponent.checkboxGo.GetComponent<UICheckbox>();
		// NGUI unchecks the other checkboxes under this root when one is checked, so all entries
		// in the grid act as one radio group.
		radioButton.radioButtonRoot = draggableGrid.transform;

		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		// The message is delivered by name, so this string must match OnClickManageListButton
		// below.
		sendMessage.functionName = "OnClickManageListButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	void OnDestroy()
	{
		_heroListComponent = null;
	}
			
	void OnClickManageListButton()
	{
		HeroManageWindow	heroManageWindow = WindowManager.instance.GetWindow<HeroManageWindow>();
		heroManageWindow.OnClickManageListButton(this);
	}
}
