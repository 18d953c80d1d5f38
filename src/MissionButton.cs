/*
 * Shows one mission node on a mission map, built from the player's saved progress and the mission
 * table. Init must run after missionId is set. It copies the lock, completion and star state from
 * the progress info, then, if the table has the mission, switches the lock, done and reward
 * objects to match. Taps go to the open MissionWindow, which can call SetSelected to show the ring
 * and, for open missions, the open state. The special reward button queues a gem info popup.
 */
using UnityEngine;

using Player.Mission;

// 미션버튼 종류
public class MissionButton : MonoBehaviour {

	public GameObject lockStateGo;
	public GameObject openStateGo;
	public GameObject doneStateGo;
	public GameObject animationStateGo;
	public GameObject selectedRingGo;

	public GameObject mostProceededEffectGo;
	public GameObject mostProceededArrowGo;

	public GameObject starsGo;

	public GameObject starPresentGo;

	public GameObject specialRewardButtonGo;

	public UISprite specialRewardSprite;

	public UIPanel windowRefreshPanel;
	public string missionId;
	public bool locked;
	public bool completed;
	public int starCount;
	private MissionType _missionType;
	
	public void Init() 
	{
		Player.MissionData missionData 					= Main.instance.myPlayerDataManager.playerData.missionData;
		Player.MissionProgressInfo missionProgressInfo 	= missionData.GetMissionProgressInfo(missionId);
		
		// These are copied before the table lookup, so they hold the progress even when Init
		// returns early.
		locked 			= missionProgressInfo.isLocked;
		completed 		= missionProgressInfo.isComplete;

		starCount 		= missionProgressInfo.stars;
		
		System.Collections.Generic.Dictionary<string, MissionInfoTable> missionInfoTables  = MissionTable.instance.missionInfoTables;
		
		MissionInfoTable missionInfoTable = null;
		
		if(MissionTable.instance.missionInfoTables.ContainsKey(missionId))
		{		
			missionInfoTable = missionInfoTables[missionId];
		}
		else
		{
			// campaign 인데 info가 없으면 리턴
			return;
		}		

		// Only the ring and open-state objects are null-checked; the other state objects must be
		// assigned.
		if(selectedRingGo != null)
			selectedRingGo.SetActive(false);

		if(openStateGo != null)
			openStateGo.SetActive(false);

		// An open mission clears the lock and done objects; a mission that is both locked and
		// completed matches no branch and leaves those objects as they were.
		if(locked && !completed)
		{
			lockStateGo.SetActive(true);	
			
			doneStateGo.SetActive(false);	
			animationStateGo.SetActive(false);
			
			// The gem badge is shown only when the table grants gems; otherwise the button keeps
			// its earlier state.
			if(missionInfoTable.gemReward > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.spriteName = "CommonIcon_Resource_Gem";
			}
		}
		else if(!locked && !completed)
		{
			lockStateGo.SetActive(false);
			
			doneStateGo.SetActive(false);	
			animationStateGo.SetActive(false);
			
			if(missionInfoTable.gemReward > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.spriteName = "CommonIcon_Resource_Gem";
			}
		}
		else if(!locked && completed)
		{
			lockStateGo.SetActive(false);
			
			doneStateGo.SetActive(true);	
			animationStateGo.SetActive(false);
			
			starPresentGo.SetActive(true);
			// Turns on the first starCount children, so 2 stars lights children 0 and 1; starsGo
			// needs at least that many children.
			for(int i=0; i<starCount; i++)
			{
				starsGo.transform.GetChild(i).gameObject.SetActive(true);
			}
			
			specialRewardButtonGo.SetActive(false);
		}
	}
	
	void OnClickMissionButton()
	{
		MissionWindow missionWindow = null;
		
		missionWindow = WindowManager.instance.GetWindow<MissionWindow>();
		
		if(missionWindow == null)
			return;
		
		if(missionWindow != null)
		{
			missionWindow.OnClickMissionButton(this);
		}
	}

	void OnClickSpecialRewardButton()
	{
		OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
		arguments.titleText 					= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialRewardPopup_Title);		
		arguments.descText 						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialRewardPopup_Desc);
		arguments.resourceType 					= BasePopup.ResourceType.GEM;
		// The popup's single button only dequeues the popup.
		arguments.buttonClickHandler 			= OnClickOkButtonOnPopup;
		arguments.buttonArg 					= null;
		arguments.buttonText 					= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialRewardPopup_OK);		

		PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
	}	

	void OnClickOkButtonOnPopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	public void SetSelected(bool p_select = true)
	{
		if(selectedRingGo != null)
			selectedRingGo.SetActive(p_select);
		
		if(p_select)
		{
			// The open state appears only for a mission that is unlocked and not yet completed;
			// deselecting always hides it.
			if(openStateGo != null && !locked && !completed)
				openStateGo.SetActive(true);
		}
		else
		{
			if(openStateGo != null)
				openStateGo.SetActive(false);
		}
	}

	void AnimationIntervalCallback()
	{
		
	}	
}
