/*
 * Blocks the town while it is under attack, counting down to the player data's availableTime and
 * reloading once that time passes. While _getResult is false, Update asks the server for a fresh
 * available time every ten seconds, and AvailableTimeCallback either keeps the block or clears it
 * and reloads. The Escape key toggles a quit confirmation popup.
 */
using UnityEngine;
using Beebyte.Obfuscator;

using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.Base;

namespace RenriVo.GUI.Windows
{
	public class DefenseNoticeWindow : BaseWindow
	{
		private const float RECONNECT_TIME = 10.0f;
		
		public UILabel timeLeftLabel;
			
		public UILabel enemyTownNameLabel;
		
		private float _timer;
		private bool _isPopupVisible = false;
		
		private bool _getResult = false;

		public override void Init(object windowInitArg)
		{
			base.Init (windowInitArg);
			
			_isPopupVisible = false;
		}

		public override void Close ()
		{	
			base.Close ();
		}

		protected override void Update ()
		{
			// Remain start time
			long remainTime = Main.instance.myPlayerDataManager.availableTime - RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			timeLeftLabel.text = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime, false);

			// The reload happens as soon as the local countdown runs out, without waiting for a
			// server reply.
			if(remainTime <= 0)
			{
				Main.instance.Reload();
				return;
			}
			
			_timer += Time.deltaTime;
			if (_timer >= RECONNECT_TIME)
			{
				// _getResult stays false while the server still reports an attack, so polling
				// continues. A reply that ends the attack, or an error reply, sets it true, and
				// later ticks send no request.
				if (_getResult == false)
				{
					NetworkManager.instance.RequestAvailableTime(AvailableTimeCallback);
				}

				// Subtracting keeps the ten-second cadence when a frame overshoots: a timer of
				// 10.3 becomes 0.3.
				_timer -= RECONNECT_TIME;
			}
		}
		
		private void LateUpdate()
		{
			if (Input.GetKeyUp(KeyCode.Escape) && PopupManager.instance != null)
			{
				// _isPopupVisible records whether this window queued the quit popup, so a second
				// Escape dequeues it instead of queuing another.
				if (_isPopupVisible == false)
				{
					SystemTwoButtonPopup.InitArguments popupArgs;
					
					popupArgs = new SystemTwoButtonPopup.InitArguments();
					popupArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Title);
					popupArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Desc);
					popupArgs.resourceType = RenriVo.GUI.BaseSystem.BasePopup.ResourceType.NONE;
					popupArgs.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Quit);
					popupArgs.firstButtonClickHandler = QuitRightNow;
					popupArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
					popupArgs.secondButtonClickHandler = CancelQuitRightNow;
					PopupManager.instance.Enqueue<SystemTwoButtonPopup>(popupArgs, BasePopup.PopupType.SYSTEM);
					_isPopupVisible = true;
				}
				else
				{			
					PopupManager.instance.Dequeue();
					_isPopupVisible = false;
				}
			}
		}

		protected override void Start ()
		{
			base.Start ();
			
			_timer = 0.0f;
		}

		private void AvailableTimeCallback(long availableTime)
		{
			_getResult = true;

			// A value of -1 marks a failed request.
			if (availableTime == -1) //error
			{
				return;
			}

			// An available time still in the future means the attack continues, so the block stays
			// and polling resumes.
			if (availableTime > RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				_getResult = false;
				Main.instance.myPlayerDataManager.blockType = Main.BlockType.BLOCK_TYPE_BEING_ATTACKED;
			}
			else
			{
				_getResult = true;
				Main.instance.myPlayerDataManager.blockType = Main.BlockType.BLOCK_TYPE_NONE;
				Main.instance.Reload();
			}
		}
		
		private void QuitRightNow(object arg)
		{
			Application.Quit();  
		}
        
        private void CancelQuitRightNow(object arg)
		{
			PopupManager.instance.Dequeue();
			// Cancelling also sets the timer manager's speed back to 1.
			TimerManager.instance.speed = 1.0f;
			_isPopupVisible = false;
		}
	}
}
