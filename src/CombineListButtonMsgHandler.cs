/*
 * Fills a hero list entry for the combine screen and sends its checkbox tap back to the window
 * that built it. Init stores the window and the hero, finds the HeroListComponent on the same
 * GameObject, and only then lays out the face, level, grade frame and badges. CreateButtonLayout
 * points the checkbox's UIButtonMessage at this object by method name. NGUI's click then reaches
 * OnClickCombineListButton, which passes this handler to the window's OnClickCombineListButton.
 */
using UnityEngine;

using Player.Hero;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility;


public class CombineListButtonMsgHandler : MonoBehaviour {

	private HeroObject _buttonHeroObject;
	public HeroObject buttonHeroObject{get{return _buttonHeroObject;}}
	
	private HeroListComponent _heroListComponent;
	public HeroListComponent heroListComponent{get{return _heroListComponent;}}

	// The window that made this button (a combine or an evolution window) receives its taps.
	private HeroCombineWindow _heroCombineWindow;

	public void Init(HeroCombineWindow heroCombineWindow, HeroObject buttonHeroObject, UIDraggablePanel draggablePanel, UIGrid draggableGrid )
	{	
		_heroCombineWindow = heroCombineWindow;
		_buttonHeroObject = buttonHeroObject;
		
		// A null hero or a missing HeroListComponent ends Init before any layout, so the entry
		// keeps the look the prefab gave it.
		if(_buttonHeroObject == null)
			return;
		
		_heroListComponent = gameObject.GetComponent<HeroListComponent>();
		
		if(_heroListComponent == null)
			return;
		
		CreateButtonLayout(draggablePanel);
	}
	
	public void CreateButtonLayout(UIDraggablePanel draggablePanel)
	{
		_heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
		_heroListComponent.mainTexture.MakePixelPerfect();
		
		_heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
		
		_heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

		// Lets a drag that starts on the checkbox scroll the given panel, so the button does not
		// absorb the drag.
		_heroListComponent.checkboxGo.GetComponent<UIDragPanelContents>().draggablePanel = draggablePanel;

		// The placed badge takes priority over the new badge; when the hero is neither, the badge
		// object is hidden.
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

		// 버튼상태만 초기화
		_heroListComponent.imageButtonGo.SetActive(false);
		_heroListComponent.checkboxGo.SetActive(true);
		_heroListComponent.sleepingGo.SetActive(false);
		
		// Child 0 of the checkbox is its unchecked sprite and child 1 is its checked sprite, so
		// the prefab must keep that child order.
		UISprite OffSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		UISprite OnSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
		OnSprite.spriteName = "CommonButton_BigBaseSelect";

		// The grade picks the frame: grade 5 gives the silver frame, and grade 3 falls through to
		// the plain no-rim frame.
		switch(_buttonHeroObject.heroProductTable.grade)
		{
		case 6:
			OffSprite.spriteName = "CommonButton_BigBase_Hero";
			break;
		case 5:
			OffSprite.spriteName = "CommonButton_BigBase_HeroSilver";
			break;
		case 4:
			OffSprite.spriteName = "CommonButton_BigBase_HeroBronze";
			break;
		default:
			OffSprite.spriteName = "CommonButton_BigBase_NoRim_normal";
			break;
		}

		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		// The message is delivered by name, so this string must match the method below exactly.
		sendMessage.functionName = "OnClickCombineListButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}
	
	void OnDestroy()
	{
		_heroListComponent = null;
	}
			
	void OnClickCombineListButton()
	{
		_heroCombineWindow.OnClickCombineListButton(this);
	}
	
	/// <summary>
	/// Nothing in this class calls it, so it runs only through a message that names it.
	/// </summary>
	void OnClickInfoButton()
	{
		WindowManager.instance.PushWindow<HeroInfoWindow>(_buttonHeroObject, true);
	}
}
