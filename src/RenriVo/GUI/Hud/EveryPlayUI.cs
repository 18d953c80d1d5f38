/*
 * Shows and hides the recording tab and keeps its record, share and tab buttons in line with
 * EveryPlayManager. OnEnable runs InitUI and then SetRecordingUI, after which Update polls the
 * manager every frame. Update swaps the record sprite only when the recording state changes, and
 * shows the share button whenever sharing is available. Hiding is a handshake through manager
 * flags: the hide button sets userClickedHideButton, and while recording the panel waits until
 * Update also sees allowHideUI before it turns recording mode off and deactivates itself.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.Manager;

namespace RenriVo.GUI.Hud
{
	public class EveryPlayUI : MonoBehaviour 
	{
		public UIGrid buttonGrid;
		public UISprite recButtonSprite;
		public UISprite tabButtonSprite;
		public UISprite faceCamButtonSprite;
		public GameObject shareButton;
		public GameObject faceCamButton;
		
		/// <summary>
		/// Last recording state seen, so the record sprite is swapped only when the manager's state
		/// changes.
		/// </summary>
		private bool _isRecording = false;
		private Animator _anim;

		public void InitUI()
		{
			_anim = this.gameObject.GetComponent<Animator>();
			if(_anim != null) 
			{
				// Jumps to the end of the down state and steps the animator once, so the tab
				// starts in its down pose on this frame without a visible slide.
				_anim.Play("down", 0, 1f);
				_anim.Update(Time.deltaTime);
			}
			
			// With recording mode off, the panel marks the tab hidden and deactivates itself,
			// leaving the buttons untouched.
			if(EveryPlayManager.instance.IsRecordingModeEnabled())
			{
				faceCamButton.SetActive(false);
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

				// The share button shows only while this object is active and the manager reports
				// sharing available.
				if(this.gameObject.activeSelf && EveryPlayManager.instance.IsShareAvailable())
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
				EveryPlayManager.instance.isHideRecordingTab = true;
				this.gameObject.SetActive(false);
			}
		}

		public void OnEnable()
		{
			// With recording mode on, initialises the buttons and then applies show or hide;
			// otherwise it repeats the disabled branch of InitUI.
			if(EveryPlayManager.instance.IsRecordingModeEnabled())
			{
				InitUI();
				SetRecordingUI();
			}
			else
			{
				EveryPlayManager.instance.isHideRecordingTab = true;
				this.gameObject.SetActive(false);
			}
		}

		public void Update()
		{
			if(this.gameObject.activeSelf)
			{
				if(EveryPlayManager.instance.IsRecordingModeEnabled())
				{
					if(_isRecording != EveryPlayManager.instance.IsRecording())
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
				}
				
				if(EveryPlayManager.instance.IsShareAvailable())
				{
					shareButton.SetActive(true);
					buttonGrid.repositionNow = true;
				}
				else
				{
					shareButton.SetActive(false);
				}
				
				// Hiding needs both userClickedHideButton and allowHideUI, and both are cleared
				// afterwards so the hide runs once. SetRecordingUI runs after deactivation, so if
				// recording mode now reads as off, its hide step finds the object inactive and
				// only the daily reward button is updated.
				if(EveryPlayManager.instance.userClickedHideButton && EveryPlayManager.instance.allowHideUI)
				{
					EveryPlayManager.instance.SetRecordingMode(false);
					this.gameObject.SetActive(false);
					SetRecordingUI();
					EveryPlayManager.instance.userClickedHideButton = false;
					EveryPlayManager.instance.allowHideUI = false;
				}
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickRecordButton()
		{
			if(!EveryPlayManager.instance.IsRecording())
			{
				EveryPlayManager.instance.StartRecording();
			}
			else
			{
				// The flag marks the stop as coming from the record button before recording stops.
				EveryPlayManager.instance.isStopRecordingClicked = true;
				EveryPlayManager.instance.StopRecording();
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickHideButton()
		{
			EveryPlayManager.instance.userClickedHideButton = true;
			EveryPlayManager.instance.isStopRecordingClicked = false;
			
			// While recording, hiding is deferred: the stop is requested, and Update finishes the
			// hide once allowHideUI is also set. Otherwise the panel hides at once.
			if(EveryPlayManager.instance.IsRecording())
			{
				EveryPlayManager.instance.StopRecording();
			}
			else
			{
				EveryPlayManager.instance.SetRecordingMode(false);
				this.gameObject.SetActive(false);
				SetRecordingUI();
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFaceCamButton()
		{
			faceCamButton.SetActive(false);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickShareButton()
		{
			EveryPlayManager.instance.userClickedHideButton = false;
			EveryPlayManager.instance.isStopRecordingClicked = false;
			EveryPlayManager.instance.ShowSharingModal();
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickTabButton()
		{
			// Ignored while the battle UI is on its WIN or LOSE screen. Both bools are cleared
			// before a trigger fires, and then isHideRecordingTab is flipped: a hidden tab slides
			// up and takes the 02 sprite, while a shown tab slides down.
			if(Main.instance.attackController.uiMode != RenriVo.Controller.MainController.BattleController.UIModeType.LOSE && Main.instance.attackController.uiMode != RenriVo.Controller.MainController.BattleController.UIModeType.WIN)
			{
				if(_anim != null) 
				{
					_anim.SetBool("up", false);
					_anim.SetBool("down", false);
				}
				if(EveryPlayManager.instance.isHideRecordingTab)
				{
					if(_anim != null)
					{
						_anim.SetTrigger("up");
						_anim.Update(Time.deltaTime);
					}
					tabButtonSprite.spriteName = "CommonButton_Socialtab02";
				}
				else
				{
					if(_anim != null)
					{
						_anim.SetTrigger("down");
						_anim.Update(Time.deltaTime);
					}
					tabButtonSprite.spriteName = "CommonButton_Socialtab";
				}
				EveryPlayManager.instance.isHideRecordingTab = !EveryPlayManager.instance.isHideRecordingTab;
			}
		}

		public void SetRecordingUI()
		{
			if(EveryPlayManager.instance.IsRecordingModeEnabled())
			{
				ShowEveryPlayUI();
				
				// In BUILD mode the daily reward button is hidden while recording mode is on, and
				// otherwise restored from showDailyReward.
				if(Main.instance.gameMode == Main.GameModeType.BUILD) NguiController.instance.buildHud.GetComponent<BuildHud>().dailyRewardButton.SetActive(false);
			}
			else
			{
				HideEveryPlayUI();
				
				if(Main.instance.gameMode == Main.GameModeType.BUILD) NguiController.instance.buildHud.GetComponent<BuildHud>().dailyRewardButton.SetActive(Main.instance.myPlayerDataManager.showDailyReward);
			}
		}
		
		private void HideEveryPlayUI()
		{
			// Does nothing when the object is already inactive. On WIN and LOSE screens the down
			// animation is skipped, but the tab is still marked hidden and the object deactivated.
			if(this.gameObject.activeSelf)
			{
				if(Main.instance.attackController.uiMode != RenriVo.Controller.MainController.BattleController.UIModeType.LOSE && Main.instance.attackController.uiMode != RenriVo.Controller.MainController.BattleController.UIModeType.WIN)
				{
					if(_anim != null)
					{
						_anim.SetTrigger("down");
						_anim.Update(Time.deltaTime);
					}
					tabButtonSprite.spriteName = "CommonButton_Socialtab";
				}
				
				EveryPlayManager.instance.isHideRecordingTab = true;
				this.gameObject.SetActive(false);
			}
		}
	
		private void ShowEveryPlayUI()
		{
			// Raises the tab only when it is not marked hidden; otherwise it just resets the tab
			// sprite.
			if(this.gameObject.activeSelf)
			{
				if(!EveryPlayManager.instance.isHideRecordingTab)
				{
					if(_anim != null)
					{
						_anim.SetTrigger("up");
						_anim.Update(Time.deltaTime);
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
}
