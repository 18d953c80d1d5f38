/*
 * Shows one hero in a training battle roster as a checkbox and forwards check changes to the
 * TrainingBattleWindow. Init draws the level and grade; for a dead hero it uses the gray face and
 * forces the box off. On a click, a dead hero is unchecked again and a localized message is shown.
 * A live hero asks the window to change the battle hero, and its box is unchecked if the window
 * refuses.
 */
using UnityEngine;

using Player.Hero;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility;

public class TrainingHeroListButtonMsgHandler : MonoBehaviour {
	
	private HeroObject _heroObject;
	public HeroObject buttonHeroObject{get; private set;}
	
	public HeroListComponent buttonHeroListComponent{get; private set;}
	
	private TrainingBattleWindow _guildWarBattleWindow;
	
	private UICheckbox _checkBox;

	private bool _isDead;

	public void Init(TrainingBattleWindow guildWarBattleWindow, HeroObject heroObject, bool isChecked, bool isDead)
	{	
		_guildWarBattleWindow = guildWarBattleWindow;

		_heroObject = heroObject;		
		
		_isDead = isDead;

		buttonHeroListComponent = gameObject.GetComponent<HeroListComponent>();
  
        buttonHeroListComponent.nameLabel.text = string.Format("Lv{0}", _heroObject.heroProductTable.level);
		
		buttonHeroListComponent.heroGradeComponent.Init(_heroObject.heroProductTable, true);

        buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
		
		buttonHeroListComponent.sleepingGo.SetActive(false);
		
		buttonHeroListComponent.imageButtonGo.SetActive(false);
		buttonHeroListComponent.checkboxGo.SetActive(true);
		
		_checkBox = buttonHeroListComponent.checkboxGo.GetComponent<UICheckbox>();

		if(isDead)
		{
			// A dead hero ignores isChecked and always starts unchecked.
			_checkBox.isChecked = false;
			buttonHeroListComponent.mainTexture.mainTexture =  _heroObject.heroResourceTable.heroFaceGrayTexture;
		}
		else
		{
			_checkBox.isChecked = isChecked;
			buttonHeroListComponent.mainTexture.mainTexture =  _heroObject.heroResourceTable.heroFaceTexture;
		}  

		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = buttonHeroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		sendMessage.functionName = "OnClickCheckButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}
	
	void OnClickCheckButton()
	{
		if(_isDead)
		{
			_checkBox.isChecked = false;	//  체크박스 강제로 꺼줌
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarBattleWindow_DeadHeroDesc), 5f);
			return;
		}

		// Without a window the tap makes no call, whatever the checkbox shows.
		if(_guildWarBattleWindow != null)
		{
			// Passes the checkbox state as it stands when the message arrives.
			bool success = _guildWarBattleWindow.ChangeBattleHero(_heroObject, _checkBox.isChecked);
			
			// A false result sets the box back to unchecked, so it matches the window's decision.
			if(success == false)
			{
				_checkBox.isChecked = false;	//  체크박스 강제로 꺼줌
			}
		}
	}
}
