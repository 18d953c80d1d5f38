/*
 * Shows a recording tab whose state lives on the EveryPlayManager singleton. OnEnable and InitUI
 * switch the object off whenever recording mode is off. Otherwise Update polls the manager each
 * frame to swap the record sprite, show or hide the share button and finish a pending hide. Click
 * handlers only set manager flags or call manager methods. The tab slides through the Animator
 * triggers "up" and "down", each paired with a tab sprite, and SetRecordingUI also sets the build
 * HUD's daily reward button.
 */
using UnityEngine;

public class EveryPlayUI : MonoBehaviour
{
	public UIGrid buttonGrid;
	public UISprite recButtonSprite;
	public UISprite tabButtonSprite;
	public UISprite faceCamButtonSprite;

	public GameObject shareButton;
	public GameObject faceCamButton;

	/// <summary>
	/// Last recording state seen; Update compares it with the manager so the sprite is only
	/// reassigned when recording starts or stops.
	/// </summary>
	bool _isRecording = false;

	private Animator _anim;

	public void InitUI()
	{
		_anim = gameObject.GetComponent<Animator>();
		if(_anim != null)
		{
			// Normalized time 1 jumps to the end of the "down" state, so the tab starts lowered
			// without playing the slide.
			_anim.Play("down", 0, 1f);
		}
		
		if(EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			faceCamButton.SetActive(false);
            
            // Repositions the grid so the remaining buttons close the gap left by the hidden face
            // cam button.
            buttonGrid.repositionNow = true;
            _isRecording = EveryPlayManager.instance.IsRecording();
            if(_isRecording)
            {
                recButtonSprite.spriteName = "HudBgMenuIcon_stop";			
            }
            else
            {
                recButtonSprite.spriteName = "HudBgMenuIcon_Rec";		
            }

			if(gameObject.activeSelf && EveryPlayManager.instance.IsShareAvailable())
			{
				shareButton.SetActive(true);
				buttonGrid.repositionNow = true;
			}
			else
			{
				shareButton.SetActive(false);
			}
		}
		else
		{
			// With recording mode off the tab counts as hidden and the object switches off, so
			// Update stops until it is enabled again.
			EveryPlayManager.instance.isHideRecordingTab = true;
			gameObject.SetActive(false);
		}
	}
	
	public void OnEnable()
	{
		if(EveryPlayManager.instance.IsRecordingModeEnabled())
		{	
			InitUI();
			SetRecordingUI();
		}	
		else
		{
			EveryPlayManager.instance.isHideRecordingTab = true;
			gameObject.SetActive(false);
		}
	}
	
	public void Update()
	{
		if(gameObject.activeSelf)
		{
			if(EveryPlayManager.instance.IsRecordingModeEnabled() && _isRecording != EveryPlayManager.instance.IsRecording())
			{
				_isRecording = EveryPlayManager.instance.IsRecording();
				if(EveryPlayManager.instance.IsRecording())
				{
					recButtonSprite.spriteName = "HudBgMenuIcon_stop";			
				}
				else
				{
					recButtonSprite.spriteName = "HudBgMenuIcon_Rec";		
				}
			}
			
			// Checked every frame; while sharing is available the grid is also asked to reposition
			// on every frame.
			if(EveryPlayManager.instance.IsShareAvailable())
			{
				shareButton.SetActive(true);
				buttonGrid.repositionNow = true;
			}
			else
			{
				shareButton.SetActive(false);
			}
			
			// Check User Cliked hide button.
			if(EveryPlayManager.instance.userClickedHideButton && EveryPlayManager.instance.allowHideUI)
			{
				// The hide runs only when both flags are true, and clearing them afterwards keeps
				// it from repeating. SetRecordingUI runs after the object is already inactive, so
				// HideEveryPlayUI skips its body and only the build HUD button changes.
				EveryPlayManager.instance.SetRecordingMode(false);
				gameObject.SetActive(false);
				SetRecordingUI();
				EveryPlayManager.instance.userClickedHideButton = false;
				EveryPlayManager.instance.allowHideUI = false;
			}
		}
	}

	void OnClickRecordButton()
	{
		// isStopRecordingClicked is set only on this stop path; the hide and share handlers clear
		// it.
		if(!EveryPlayManager.instance.IsRecording())
		{
			EveryPlayManager.instance.StartRecording();
		}
		else
		{
			EveryPlayManager.instance.isStopRecordingClicked = true;
			EveryPlayManager.instance.StopRecording();
		}
	}
	
	void OnClickHideButton()
	{
		EveryPlayManager.instance.userClickedHideButton = true;
		EveryPlayManager.instance.isStopRecordingClicked = false;
		// While recording, only the stop is requested and userClickedHideButton stays set, so
		// Update completes the hide once allowHideUI is also true.
		if(EveryPlayManager.instance.IsRecording())
		{
			EveryPlayManager.instance.StopRecording();	
		}
		else
		{
			EveryPlayManager.instance.SetRecordingMode(false);
			gameObject.SetActive(false);
			SetRecordingUI();
		}
	}
	
	void OnClickFaceCamButton()
	{
		faceCamButton.SetActive(false);
	}
	
	void OnClickShareButton()
	{
		EveryPlayManager.instance.userClickedHideButton = false;
		EveryPlayManager.instance.isStopRecordingClicked = false;
		EveryPlayManager.instance.ShowSharingModal();
	}

	void OnClickTabButton()
	{
        // Tab toggling is ignored on the win and lose screens.
        if (Main.instance.attackController.uiMode == BattleController.UIModeType.LOSE || Main.instance.attackController.uiMode == BattleController.UIModeType.WIN)
            return;

		// A hidden tab slides up and gets the 02 sprite, a shown one slides down; the flag is
		// flipped only after the visuals.
		if(EveryPlayManager.instance.isHideRecordingTab == true)
		{
			if(_anim != null)
			{
				_anim.SetTrigger("up");
			}
			tabButtonSprite.spriteName = "CommonButton_Socialtab02";
		}
		else
		{
			if(_anim != null)
			{
				_anim.SetTrigger("down");
			}
			tabButtonSprite.spriteName = "CommonButton_Socialtab";
		}

		EveryPlayManager.instance.isHideRecordingTab = !EveryPlayManager.instance.isHideRecordingTab;
	}

	public void SetRecordingUI()
	{
		if(EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			ShowEveryPlayUI();
			// In build mode the daily reward button is hidden while recording mode is on, and
			// restored from showDailyReward when it is off.
			if(Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                NguiController.instance.buildHud.GetComponent<BuildHud>().dailyRewardButton.SetActive(false);
            }
		}
		else
		{
			HideEveryPlayUI();
			if(Main.instance.gameMode == Main.GameModeType.BUILD)
			{
                NguiController.instance.buildHud.GetComponent<BuildHud>().dailyRewardButton.SetActive(Main.instance.myPlayerDataManager.showDailyReward);
			}
		}
	}
	
	void HideEveryPlayUI()
	{
		if(gameObject.activeSelf)
		{
            // On win or lose screens the slide and sprite change are skipped, but the tab is still
            // marked hidden and the object switched off.
            if(Main.instance.attackController.uiMode != BattleController.UIModeType.LOSE && Main.instance.attackController.uiMode != BattleController.UIModeType.WIN)
            {
                if(_anim != null)
                {
                    _anim.SetTrigger("down");
                }
                tabButtonSprite.spriteName = "CommonButton_Socialtab";
            }
			
			EveryPlayManager.instance.isHideRecordingTab = true;
			gameObject.SetActive(false);
		}
	}
	
	void ShowEveryPlayUI()
	{
		if(gameObject.activeSelf)
		{
			// Only syncs the visuals to isHideRecordingTab; the flag itself is left unchanged.
			if(EveryPlayManager.instance.isHideRecordingTab == false)
			{
				if(_anim != null)
				{
					_anim.SetTrigger("up");
				}
				tabButtonSprite.spriteName = "CommonButton_Socialtab02";
			}
			else
			{	
				tabButtonSprite.spriteName = "CommonButton_Socialtab";
			}
		}
	}
}
