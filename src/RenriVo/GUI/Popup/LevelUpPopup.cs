/*
 * Shows a level-up popup with the level and reward text passed to Init, and plays a level-up sound
 * on enable when sound is on. Closing, whether by button or back, logs the reward to the server
 * and analytics. It then dequeues the popup unless a level-up event applies to the stored level,
 * and may show bundle-cash special offers. Init must run first, because the close path parses the
 * reward from the label.
 */
using UnityEngine;
using System;
using Beebyte.Obfuscator;

using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base.Event;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup
{
	public class LevelUpPopup : BasePopup
	{
		public struct InitArguments
		{
			public BasePopup.ResourceType resourceType;
			public string levelText;
			public string rewardText;
		}

		public UILabel			levelLabel;
		public UILabel			rewardLabel;
		public UIImageButton	okButton;

		/// <summary>
		/// Defaults to 1 and is replaced only when levelLabel exists; it keys the event lookups on
		/// close.
		/// </summary>
		private int _level = 1;

		public override void Init(object arg)
		{
			base.Init (arg);

			if (arg is InitArguments)
			{
				InitArguments args = (InitArguments)arg;

				if(levelLabel != null)
				{
					levelLabel.text = args.levelText;
					// The level text must be a plain integer string such as "5", or
					// Convert.ToInt32 throws.
					_level = Convert.ToInt32(args.levelText);
				}

				if(rewardLabel != null)
				{
					rewardLabel.text = args.rewardText;
				}
			}
		}

		public override void Close ()
		{
			base.Close ();
			levelLabel.text = null;
			rewardLabel.text = null;

		}

		[SkipRename]
		public void OnClickCloseButton()
		{
	        // The reward is read back from the label rather than from the Init arguments, so " 50
	        // " becomes 50.
	        int 	reward = Convert.ToInt32(rewardLabel.text.Trim());
	        string	eventId = string.Empty;

			EventManager.appliedEventInfo appliedEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_NEWUSERLEVELUP, false, null, _level);

			if (appliedEventInfo.eventId != null)
			{
				eventId = appliedEventInfo.eventId;
			}

			NetworkManager.instance.RequestActionLogUserLevelUp(reward, eventId);

			FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.LEVELUP, reward, null);


			// The popup is dequeued only when CheckLevelUpEvent returns false for this level.
			if (!EventManager.instance.CheckLevelUpEvent(_level))
			{
				GUI.BaseSystem.PopupManager.instance.Dequeue();
			}

			// 레벨업 특수 상품의 경우, 구입 여부를 체크해준다.
			if (EventManager.instance.mySpecialOffer != null && EventManager.instance.mySpecialOffer.ContainsKey("buy") && !Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]))
				return;

			// 특정 레벨에서 보여줄 특수 상품이 있는지 확인
			if (EventManager.instance.specialOffer != null && EventManager.instance.specialOffer.Count > 0)
			{
				foreach (var item in EventManager.instance.specialOffer)
				{
					if (item.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH)
					{
						// Both time bounds are strict, and the level checked is the player's
						// current level from player data, not _level.
						if (item.Value.startTime < AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && 
							item.Value.endTime > AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && 
							item.Value.placement.levels != null && item.Value.placement.levels.Count > 0 &&
							item.Value.placement.levels.Contains(Controller.Main.instance.myPlayerDataManager.playerData.basicData.level))
						{
							EventManager.instance.SetSpecialOfferPopup(item.Value as SpecialOfferBundleCash);	// 특수 상품 띄워준다.
						}
					}
				}
			}
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		private void OnEnable()
		{
			if(Settings.instance.sound == true)
			{
				// Skipping while the sound is already playing keeps a second playback from
				// overlapping.
				if(!AudioController.IsPlaying("LevelUp") && AudioController.IsValidAudioID("LevelUp"))
				{
					AudioController.Play("LevelUp");
				}
			}
		}
	}
}
