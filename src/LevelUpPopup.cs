/*
 * Shows the player's new level and reward, and logs the reward as earned gems when the popup is
 * closed. After closing it may hand bundle special offers for the new level to the event manager.
 */
using UnityEngine;

public class LevelUpPopup : BasePopup
{
	public UILabel levelLabel;
	public UILabel rewardLabel;

	public UIImageButton okButton;

	public struct InitArguments
	{
		public BasePopup.ResourceType resourceType;
		public string levelText;
		public string rewardText;
	}

	public override void Init(object arg)
	{
		base.Init(arg);
		if (arg is InitArguments == false)
		{
			return;
		}

		InitArguments baseArg = (InitArguments) arg;
		if (levelLabel != null)
		{
			levelLabel.text = baseArg.levelText;
		}

		if (rewardLabel != null)
		{
			rewardLabel.text = baseArg.rewardText;
		}
	}

	public override void Close()
	{
		base.Close();

		levelLabel.text = null;
		rewardLabel.text = null;
	}

	public void OnClickCloseButton()
	{
		// The reward label must hold a whole number, surrounding spaces aside; otherwise
		// Convert.ToInt32 throws before anything is logged or dequeued.
		int GemCount = System.Convert.ToInt32(rewardLabel.text.Trim());
		// 액션로그 Level 업
		NetworkManager.instance.RequestActionLogUserLevelUp(GemCount);
		// Rocks 관련 - 젬획득(레벨업 보상) 로그
		// (젬획득유형, 젬 획득량, 추가파라미터(Dictionary<string, string>)
		FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.LEVELUP, GemCount, null);
		PopupManager.instance.Dequeue();

		if(EventManager.instance.mySpecialOffer != null && EventManager.instance.mySpecialOffer.ContainsKey("buy") && !System.Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]))
		{
			return; // bundle 구매가 비활성화시에 팝업을 띄우지 않는다
		}
		
		if(EventManager.instance.specialOffer != null && EventManager.instance.specialOffer.Count > 0)
		{
			foreach(var item in EventManager.instance.specialOffer)
			{
				// Every bundle cash offer whose window contains the current server time and whose
				// placement lists the player's level goes to SetSpecialOfferPopup, so several
				// matches each get a call.
				if(item.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH)
				{
					// 이벤트 타입/기간/레벨조건 체크
					if(item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.placement.levels != null && item.Value.placement.levels.Count > 0 && item.Value.placement.levels.Contains(Main.instance.myPlayerDataManager.playerData.basicData.level))
					{
						EventManager.instance.SetSpecialOfferPopup(item.Value as SpecialOfferBundleCash);
					}
				}
			}
		}
		
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}
	
	/// <summary>
	/// Plays the level up sound each time the popup is enabled, unless sound is off, the sound is
	/// already playing or the audio ID is not registered.
	/// </summary>
	private void OnEnable()
	{
		// 사운드 재생
		if(Settings.instance.sound && AudioController.IsPlaying("LevelUp") == false && AudioController.IsValidAudioID ("LevelUp") == true )
		{
			AudioController.Play("LevelUp");
		}
	}
}
