/*
 * Builds one entry of the hero placement list and reports taps to the PlaceHeroWindow. Init
 * returns false for a null hero or a missing HeroListComponent. Otherwise CreateButtonLayout draws
 * the face, level, grade, placed or new badge and selection highlight. CreateRadiobutton then sets
 * the checkbox, sleeping mark, grade frame, radio group and click routing. Both layout methods are
 * public but read fields that Init sets, so they need a successful Init first.
 */
using UnityEngine;

using Player.Hero;
using NGUI_UTIL;

public class PlaceListButtonMsgHandler : MonoBehaviour {

	private HeroObject _buttonHeroObject;
	public HeroObject buttonHeroObject{get{return _buttonHeroObject;}}
	
	private HeroListComponent _heroListComponent;
	public HeroListComponent heroListComponent{get{return _heroListComponent;}}

	public bool Init(HeroObject buttonHeroObject, UICircularContents draggableGrid, HeroObject selectedHeroObejct)
	{	
		if(buttonHeroObject == null)
			return false;
			
		_buttonHeroObject = buttonHeroObject;
		
		_heroListComponent = gameObject.GetComponent<HeroListComponent>();
		
		if(_heroListComponent == null)
			return false;
		
		CreateButtonLayout(selectedHeroObejct);
		
		CreateRadiobutton(draggableGrid);
		
		return true;
	}

	public void CreateButtonLayout(HeroObject selectedHeroObejct)
	{
		_heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
		_heroListComponent.mainTexture.MakePixelPerfect();
		_heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);

		// A hero at max level reads, for example, "Lv12[MAX]".
		if (_buttonHeroObject.isMaxLevel) 
		{
			_heroListComponent.nameLabel.text += "[MAX]";
		}

		_heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

		// The badge is turned on first and hidden again only when the hero is neither placed nor
		// new; placed takes priority over new.
		_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
		
		// "배치됨" 도 표시
		if(_buttonHeroObject.currentBgHeroTemple != null && _buttonHeroObject.currentBgHeroTempleId != string.Empty)
		{
			_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
		}
		else
		{
			if(_buttonHeroObject.isNewHero)
			{
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
			}
			else
			{
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
			}
		}

		// A null selection leaves the highlight as it was.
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

	
	public void CreateRadiobutton(UICircularContents draggableGrid)
	{
		// 버튼상태만 초기화
		_heroListComponent.imageButtonGo.SetActive(false);
		_heroListComponent.checkboxGo.SetActive(true);
		
		if(_buttonHeroObject.state == HeroState.SLEEPING)
		{
			_heroListComponent.sleepingGo.SetActive(true);
		}
		else
		{
			_heroListComponent.sleepingGo.SetActive(false);
		}
		
		// bg컬러로 체크박스 색상 결정하자
		UISprite OffSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		UISprite OnSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
		
		switch(_buttonHeroObject.heroProductTable.grade)
		{
		case 6:
			OffSprite.spriteName = "CommonButton_BigBase_Hero";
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
		// Under NGUI, checkboxes that share this root act as one radio group, so checking one
		// entry unchecks the others.
		radioButton.radioButtonRoot = draggableGrid.transform;
		
		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		// The message is delivered by name, so this string must match OnClickPlaceListButton
		// below.
		sendMessage.functionName = "OnClickPlaceListButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	void OnDestroy()
	{
		_heroListComponent = null;
	}
			
	void OnClickPlaceListButton()
	{
		PlaceHeroWindow placeHeroWindow = WindowManager.instance.GetWindow<PlaceHeroWindow>();
		placeHeroWindow.OnClickPlaceListButton(this);
	}

	/// <summary>
	/// Opens the hero info window for this entry's hero. Nothing in this class calls it, so it runs
	/// only through a message that names it.
	/// </summary>
	void OnClickInfoButton()
	{
		WindowManager.instance.PushWindow<HeroInfoWindow>(_buttonHeroObject, true);
	}
}
