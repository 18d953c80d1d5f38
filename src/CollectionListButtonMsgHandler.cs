/*
 * Fills one hero collection list entry. Init stores the entry, finds the HeroListComponent on the
 * same GameObject and looks up the player's own collection entry for that hero type.
 * CreateButtonLayout then sets the face, the new badge, the reward badge and the grade.
 * CreateRadiobutton sets the rim sprite and wires the checkbox click back to this handler, which
 * passes itself to HeroCollectionWindow; the public getters expose the entry, the list component
 * and the button type.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility;

public class CollectionListButtonMsgHandler : MonoBehaviour 
{
	public enum ButtonType
	{
		NormalListButton,
	}

	/// <summary>
	/// The entry this button shows; _heroCollectionObject below is the player's own entry for the
	/// same hero type and is read only for the gray-face check.
	/// </summary>
	HeroCollectionObject _buttonHeroCollectionObject;
	HeroListComponent _heroListComponent;
	ButtonType _buttonType;

	HeroCollectionObject _heroCollectionObject;

	 
	public HeroCollectionObject buttonHeroCollectionObject
	{
		get { return _buttonHeroCollectionObject; }
	}

	public HeroListComponent heroListComponent
	{
		get { return _heroListComponent; }
	}

	public ButtonType buttonType
	{
		get { return _buttonType; }
	}

	public void Init(HeroCollectionObject buttonHeroCollectionObject, ButtonType buttonType)
	{
		// Activating first means a later call with a real entry shows an object that an earlier
		// null call hid.
		gameObject.SetActive(true);

		if (buttonHeroCollectionObject == null)
		{
			gameObject.SetActive(false);
			return;
		}

		_buttonHeroCollectionObject = buttonHeroCollectionObject;

		
		_heroListComponent = gameObject.GetComponent<HeroListComponent>();
		// Without a HeroListComponent on this GameObject nothing is drawn and no click is wired,
		// though the entry has already been stored.
		if (_heroListComponent == null)
			return;
		
		_buttonType = buttonType;
		string heroType = _buttonHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.heroType;
		// Must be set before CreateButtonLayout, which reads its get state.
		_heroCollectionObject = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects[heroType];

		
		CreateButtonLayout();

		if (_buttonHeroCollectionObject != null)
		{
			CreateRadiobutton();

		}
	}

	
	void CreateButtonLayout()
	{
		if (_buttonType == ButtonType.NormalListButton)
		{
			// The face is drawn in gray while the player's own entry reports the get reward as
			// Impossible.
			if (_heroCollectionObject.get == HeroCollectionObject.CompensateState.Impossible)
			{
				_heroListComponent.mainTexture.mainTexture = _buttonHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.heroResourceTable.heroFaceGrayTexture;
				
			}
			else
			{
				_heroListComponent.mainTexture.mainTexture = _buttonHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.heroResourceTable.heroFaceTexture;
			}

			_heroListComponent.checkboxGo.SetActive(true);
			// The flag is cleared right after the badge is shown, so the next layout of this entry
			// hides the badge.
			if (_buttonHeroCollectionObject.isNew)
			{
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
				_buttonHeroCollectionObject.isNew = false;
			}
            else
            {
                _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

			// Counts the rewards in the Possible state; for example, get and isMaxLevel Possible
			// with fullEquipment not Possible gives 2, which shows the notification badge.
			int possibleQuestCount = 0;
			if(_buttonHeroCollectionObject.get == HeroCollectionObject.CompensateState.Possible)
			{
				possibleQuestCount ++;
			}
			if(_buttonHeroCollectionObject.fullEquipment == HeroCollectionObject.CompensateState.Possible)
			{
				possibleQuestCount ++;
			}
			if(_buttonHeroCollectionObject.isMaxLevel == HeroCollectionObject.CompensateState.Possible)
			{
				possibleQuestCount ++;
			}

			UpdateRewardCount(possibleQuestCount);

		}

		_heroListComponent.mainTexture.MakePixelPerfect();
		int grade = _buttonHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade;
		var type = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable( _buttonHeroCollectionObject.heroCollectionTable.heroType);
		bool isEpicHero = type.isEpicHero;
		_heroListComponent.heroGradeComponent.Init(grade,isEpicHero);

	}

	void CreateRadiobutton()
	{
		UISprite backgroundUISprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		// Grades 6, 5 and 4 get their own rim sprites; any other grade, such as 3, falls to the
		// base without a rim.
		switch (_buttonHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade)
		{
			case 6:
				backgroundUISprite.spriteName = "CommonButton_BigBase_Hero";
				break;
			case 5:
				backgroundUISprite.spriteName = "CommonButton_BigBase_HeroSilver";
				break;
			case 4:
				backgroundUISprite.spriteName = "CommonButton_BigBase_HeroBronze";
				break;
			default:
				backgroundUISprite.spriteName = "CommonButton_BigBase_NoRim_normal";
				break;
		}

		UIButtonMessage uiButtonMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		// Clicking the checkbox sends OnClickCollectionListButton to this GameObject, which
		// reaches the private handler below.
		uiButtonMessage.target = gameObject;
		uiButtonMessage.functionName = "OnClickCollectionListButton";
		uiButtonMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}

	void OnDestroy()
	{
		_heroListComponent = null;
	}

	void OnClickCollectionListButton()
	{
		HeroCollectionWindow heroCollectionWindow = WindowManager.instance.GetWindow<HeroCollectionWindow>();
		heroCollectionWindow.OnClickCollectionListButton(this);
	}

	/// <summary>
	/// Only shows or hides the badge; the count is not written to any label here, so every positive
	/// value looks the same.
	/// </summary>
	public void UpdateRewardCount(int rewardCount)
	{
		if (rewardCount > 0)
		{
			_heroListComponent.RewardNotificationCountGo.SetActive(true);
		}
		else
		{
			_heroListComponent.RewardNotificationCountGo.SetActive(false);
		}
	}
}
