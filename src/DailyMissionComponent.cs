/*
 * Fills one daily-mission row from a DailyMissionItem and passes reward claims back to the mission
 * window. Init copies the item's text and progress into the labels and slider, then picks the
 * visible step and loads the two icons. It must run before SetComponentState, which reads the
 * stored item. SetComponentState is public, so it can be called again later to switch steps
 * without reloading the row. A click on the receive button hands this component to
 * DailyMissionWindow, which can read the item through the dailyMissionItem property.
 */
using UnityEngine;

public class DailyMissionComponent : MonoBehaviour
{
	#region public variables.
	
	public GameObject 	receiveButtonGo;
	public GameObject	progressStepGo;
	public GameObject	completeStepGo;
	public GameObject	doneStepGo;	
	
	public UILabel		titleLabel;
	public UILabel		descLabel;
	public UILabel		processCountLabel;
	public UILabel		rewardCountLabel;
	
	public UITexture	missionTexture;
	public UITexture 	rewardTexture;
	
	public UISlider		progressSlider;
	#endregion
	
	#region private variables.
	
	/// <summary>
	/// Item shown by this row. It is set only by Init and read by SetComponentState and the
	/// property.
	/// </summary>
	private Player.DailyMission.DailyMissionItem	_dailyMissionItem;
	private int										_expStoneGrade;
	#endregion
	
	#region Properties.
	
	public Player.DailyMission.DailyMissionItem dailyMissionItem
	{
		get { return _dailyMissionItem; }
	}
	#endregion
	
	#region Public functions.
	
	public void Init(Player.DailyMission.DailyMissionItem dailyMissionItem)
	{
		// A null item leaves the row and any previously stored item unchanged.
		if(dailyMissionItem == null)
		{
			return;
		}
		
		_expStoneGrade = 0;
		
		_dailyMissionItem = dailyMissionItem;
		
		titleLabel.text = dailyMissionItem.title;
		// desc is used as a format string, so a {0} in it is replaced by maxCount; for example,
		// "Win {0} battles" with maxCount 5 reads "Win 5 battles".
		descLabel.text = string.Format(dailyMissionItem.desc, dailyMissionItem.maxCount);
		processCountLabel.text = dailyMissionItem.count + " / " + dailyMissionItem.maxCount;
		
		// Float division gives the fill fraction: count 3 of maxCount 5 gives 0.6.
		progressSlider.sliderValue = (float)dailyMissionItem.count / (float)dailyMissionItem.maxCount;
		
		SetComponentState();
		SetMissionTypeImage(dailyMissionItem);
		SetRewardTypeImage(dailyMissionItem);
	}
	
	/// <summary>
	/// Picks one of three display states from the two flags. Not complete shows the progress step;
	/// complete but not rewarded shows the complete step and the receive button; complete and
	/// rewarded shows the complete and done steps. An incomplete item shows progress whatever
	/// isRewarded holds.
	/// </summary>
	public void SetComponentState()
	{
		if(_dailyMissionItem.isComplete == false)
		{
			progressStepGo.SetActive(true);
			completeStepGo.SetActive(false);
			receiveButtonGo.SetActive(false);
			doneStepGo.SetActive(false);
		}
		else if(_dailyMissionItem.isComplete == true && _dailyMissionItem.isRewarded == false)
		{
			progressStepGo.SetActive(false);
			completeStepGo.SetActive(true);
			receiveButtonGo.SetActive(true);
			doneStepGo.SetActive(false);
		}
		else if(_dailyMissionItem.isComplete == true && _dailyMissionItem.isRewarded == true)
		{
			progressStepGo.SetActive(false);
			completeStepGo.SetActive(true);
			receiveButtonGo.SetActive(false);
			doneStepGo.SetActive(true);
		}
	}
	#endregion
	
	#region Private functions.
	
	private void SetMissionTypeImage(Player.DailyMission.DailyMissionItem dailyMissionItem)
	{
		// A type with no case leaves resName empty, so the guard below skips loading and the
		// previous texture stays.
		string resName = string.Empty;
		
		switch(dailyMissionItem.dailyMissionType)
		{
			case Player.DailyMission.DailyMissionType.BATTLE :
				resName = "GUIImages/DailyMissionImage/daily_battle";
				break;
			
			case Player.DailyMission.DailyMissionType.TROOPDONATION :
				resName = "GUIImages/DailyMissionImage/daily_donation";
				break;
			
			case Player.DailyMission.DailyMissionType.PLAYHELLGATE :
				resName = "GUIImages/DailyMissionImage/daily_dungeon";
				break;
			
			case Player.DailyMission.DailyMissionType.ENHANCEHERO :
				resName = "GUIImages/DailyMissionImage/daily_hero";
				break;
			
			case Player.DailyMission.DailyMissionType.SUMMONHERO :
				resName = "GUIImages/DailyMissionImage/daily_summon";
				break;
			
			case Player.DailyMission.DailyMissionType.REBUILDTROJAN :
				resName = "GUIImages/DailyMissionImage/daily_troy";
				break;
			
			case Player.DailyMission.DailyMissionType.VICTORY :
				resName = "GUIImages/DailyMissionImage/daily_trophy";
				break;
		}
		
		if(resName != string.Empty)
		{
			missionTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(resName);
		}
	}
	
	private void SetRewardTypeImage(Player.DailyMission.DailyMissionItem dailyMissionItem)
	{
		string resName = string.Empty;
		
		switch(dailyMissionItem.dailyMissionRewardType)
		{
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE1:
				// Concatenation appends the grade number to the path, so grade 1 gives
				// ".../heroexpstone_lv1" and grade 6 gives ".../heroexpstone_lv6".
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 1; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE2:
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 2; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE3:
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 3; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE4:
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 4; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE5:
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 5; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE6:
				resName = "GUIImages/HeroExpStone/heroexpstone_lv" + 6; 
				break;
			
			case Player.DailyMission.DailyMissionRewardType.GOLD:
				resName = "Icon/Result/Gold";
				break;
			
			case Player.DailyMission.DailyMissionRewardType.NECTAR:
				resName = "Icon/Result/Nectar";
				break;
			
			case Player.DailyMission.DailyMissionRewardType.GEM:
				resName = "Icon/Result/Gem";
				break;
			
			case Player.DailyMission.DailyMissionRewardType.HERO_VOUCHER:
				resName = "Icon/Result/Gold";
				break;
			
			// These two cases set no path, so the reward texture is left as it was.
			case Player.DailyMission.DailyMissionRewardType.WEAPON_VOUCHER:
				break;
			
			case Player.DailyMission.DailyMissionRewardType.ARMOR_VOUCHER:
				break;
		}
		
		if(resName != string.Empty)
		{
			rewardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(resName);
		}
	}
	
	/// <summary>
	/// Forwards the claim to the DailyMissionWindow and passes this row, so the window can read its
	/// item. If no such window is found, the click does nothing.
	/// </summary>
	private void OnClickReceiveButton()
	{
		DailyMissionWindow dailyMissionWindow = WindowManager.instance.GetWindow<DailyMissionWindow>();
		
		if(dailyMissionWindow != null)
		{
			dailyMissionWindow.OnClickReceiveRewardButton(this);
		}
	}
	#endregion
}
