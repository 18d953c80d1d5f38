/*
 * Fills one slot of the player's hero list. With no hero it shows an empty placeholder; with a
 * hero it shows the face, level, badge and grade frame. The active flag controls whether the face,
 * label and badge are shown and whether the checkbox responds, so a slot can be drawn but not
 * selectable. The checkbox joins the grid's radio group, and its click is routed by name to
 * OnClickMyHeroListButton, which passes this handler to MyHeroWindow.
 */
using UnityEngine;

using Player.Hero;

public class MyHeroListButtonMsgHandler : MonoBehaviour {
	
	public HeroObject buttonHeroObject{get; private set;}

	private bool _active;
	
	public HeroListComponent buttonHeroListComponent{get; private set;}

	public void Init(HeroObject heroObject, UICircularContents draggableGrid, HeroObject seletedHero, bool active = false)
	{	
		buttonHeroListComponent = gameObject.GetComponent<HeroListComponent>();

		if(buttonHeroListComponent == null)
			return;
		
		// A null hero turns the slot into the empty button and hides the checkbox, the image
		// button and the grade.
		if(heroObject == null)	// 없으면 빈칸
		{
			buttonHeroListComponent.emptyButtonGo.SetActive(true);
			buttonHeroListComponent.checkboxGo.SetActive(false);
			buttonHeroListComponent.imageButtonGo.SetActive(false);
			buttonHeroListComponent.heroGradeComponent.gameObject.SetActive(false);
		}
		else
		{
			buttonHeroListComponent.checkboxGo.SetActive(true);
			buttonHeroListComponent.imageButtonGo.SetActive(false);
			buttonHeroListComponent.emptyButtonGo.SetActive(false);	
			buttonHeroListComponent.heroGradeComponent.gameObject.SetActive(true);
		}
		
		// 버튼상태만 초기화
		buttonHeroListComponent.sleepingGo.gameObject.SetActive(false);
		buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(active);
		buttonHeroListComponent.mainTexture.gameObject.SetActive(active);
		buttonHeroListComponent.nameLabel.gameObject.SetActive(active);
		// The highlight is cleared first, then turned on only when both heroes exist and their ids
		// match.
		buttonHeroListComponent.selectedEffectGo.SetActive(false);
		  
		if(seletedHero != null && heroObject != null)
		{
			if(seletedHero.id == heroObject.id)
				buttonHeroListComponent.selectedEffectGo.SetActive(true);
		}

		UICheckbox radioButton = buttonHeroListComponent.checkboxGo.GetComponent<UICheckbox>();
		radioButton.enabled = active;
		// The radio root is set before the empty-slot return, so empty slots also join the radio
		// group.
		radioButton.radioButtonRoot = draggableGrid.transform;
		
		// 영웅이 보유되어있지않으면 리턴
		if(heroObject == null)
			return;
			
		buttonHeroObject = heroObject;	
			
		// When active is false the texture and label are still filled in, but their objects stay
		// hidden.
		buttonHeroListComponent.mainTexture.mainTexture = buttonHeroObject.heroResourceTable.heroFaceTexture;
		buttonHeroListComponent.mainTexture.MakePixelPerfect();
		
		buttonHeroListComponent.nameLabel.text = string.Format("Lv{0}", buttonHeroObject.heroProductTable.level);

		if (buttonHeroObject.isMaxLevel) 
		{
			buttonHeroListComponent.nameLabel.text += "[MAX]";
		}
		
		// "배치됨" 도 표시
		if(buttonHeroObject.currentBgHeroTemple != null && buttonHeroObject.currentBgHeroTempleId != string.Empty)
		{
			buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(active);
			buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
		}
		else
		{
			buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
		}
		
		// This check runs after the placed check, so a hero that is both placed and new ends up
		// showing the new sprite.
		if(buttonHeroObject.isNewHero)
		{
			buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(active);
			buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
		}

		buttonHeroListComponent.heroGradeComponent.Init(buttonHeroObject.heroProductTable, true);
		
		// bg컬러로 체크박스 색상 결정하자
		UISprite OffSprite = buttonHeroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		UISprite OnSprite = buttonHeroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
		
		// Grades 4 to 6 add "_Pressed" to the frame name for the checked sprite, so grade 4 gives
		// "CommonButton_BigBase_HeroBronze_Pressed".
		switch(buttonHeroObject.heroProductTable.grade)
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

		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = buttonHeroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		// NGUI delivers this message by name, so it must match the method name below.
		sendMessage.functionName = "OnClickMyHeroListButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	void OnClickMyHeroListButton()
	{
		MyHeroWindow myHeroWindow = WindowManager.instance.GetWindow<MyHeroWindow>();
		myHeroWindow.OnClickMyHeroListButton(this);
	}
}
