/*
 * Drives one selectable reward box inside DailyRewardWindow. Init stores the box index and checked
 * state, hides the reward and syncs the check mark. ChangeCheckState toggles the selection within
 * the window's selectedCount limit, and SetBoxReward later reveals the reward icon and amount.
 */
using UnityEngine;

public class DailyRewardComponent : MonoBehaviour 
{
	#region Propertices.
	
	public bool isBoxChecked { get; private set; }
	public int boxIndex { get; private set; }
	
	#endregion
	
	#region Public variables.
	
	public GameObject 	rewardGo;
	public UISprite		checkMark;
	public UISprite		rewardImage;
	public UITexture	rewardTexture;
	public UILabel		rewardCount;

	#endregion
	
	#region Private variables.
	
	/// <summary>
	/// Looked up in Init and used by SetCheckMark and ChangeCheckState, so Init must run first.
	/// </summary>
	private DailyRewardWindow _dailyRewardWindow;
	#endregion
	
	#region Public functions.
	
	public void Init(int index, bool isChecked)
	{
		_dailyRewardWindow = WindowManager.instance.GetWindow<DailyRewardWindow>();
		
		boxIndex = index;
		isBoxChecked = isChecked;
		
		rewardGo.SetActive(false);
		SetCheckMark();
	}
	
	#endregion
	
	#region Private functions.
	
	private void SetCheckMark()
	{
		checkMark.gameObject.SetActive(isBoxChecked);
		// Showing the mark also asks the window to refresh its own check display.
		_dailyRewardWindow.SetCheckMark();
	}
	
	private void ChangeCheckState()
	{
		// Checking is refused once the window's selectedCount reaches maxSelectBox, but unchecking
		// is always allowed. With a limit of 3 and 3 selected, an unchecked box ignores the click
		// while a checked one drops the count to 2.
		if(_dailyRewardWindow.selectedCount >= _dailyRewardWindow.maxSelectBox && !isBoxChecked)
		{
			return;
		}
		
		isBoxChecked = !isBoxChecked;
		
		if(isBoxChecked)
		{
			_dailyRewardWindow.selectedCount = _dailyRewardWindow.selectedCount + 1;
		}
		else
		{
			_dailyRewardWindow.selectedCount = _dailyRewardWindow.selectedCount - 1;
		}
		
		SetCheckMark();
	}
	
	public void SetBoxReward(DailyRewardWindow.DailyReward reward)
	{
		rewardGo.SetActive(true);
		
		switch(reward.inboxItemType)
		{
			case Player.Inbox.InboxItemType.GOLD :
				rewardImage.spriteName = "CommonIcon_Resource_Gold";
				break;
			
			case Player.Inbox.InboxItemType.NECTAR :
				rewardImage.spriteName = "CommonIcon_Resource_Nectar";
				break;
			
			case Player.Inbox.InboxItemType.GEM :
				rewardImage.spriteName = "CommonIcon_Resource_Gem";
				break;
				
			// Other inbox types keep whatever sprite the image already had, while the count below
			// is still updated.
			default : break;
		}
		
		rewardCount.text = reward.count.ToString();
	}
	#endregion
}
