/*
 * Shows new-user attendance rewards: the total days attended and, for each accumulated-reward day,
 * its icon, amount and a check once that day is reached. Init accepts only an InitArguments
 * struct; any other argument leaves every label as it was.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Inbox;
using Player.Basic;

public class NewUserDailyRewardWindow : BaseWindow
{
	////////////////////////
	// Nested classes	
	////////////////////////
	public class DailyReward
	{
		/// <summary>
		/// Not read by this window; the rewards come from BasicTable instead.
		/// </summary>
		public InboxItemType inboxItemType;
		public int count;
	}

	
	public struct InitArguments
	{
		public int totalCount;
		public List<DailyReward> dailyRewardList;
		
	}
	

		
	public UILabel	totalAttendanceLabel;

	public UISprite[]	rewardImages;

	public GameObject[] rewardCheckImages;

	public UILabel[] 	attendanceRewardLabels;

	public UILabel[] 	rewardCountLabels;

	private InitArguments _initArg;

	
	////////////////////////
	// Public methods
	////////////////////////
	public override void Init(object windowInitArg) 
	{
		base.Init(windowInitArg);

		// InitArguments is a struct, so its type is checked before the unboxing cast.
		if (!(windowInitArg is InitArguments))
		{
			return ;
		}
		_initArg = (InitArguments)windowInitArg;
		SetDailyRewards();
	}

	public override void Close()
	{
		base.Close();
	}

	private void SetDailyRewards()
	{
		totalAttendanceLabel.text 
			= string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NewUserDailyRewardWindow_CountDay),_initArg.totalCount);

		AccumulatedRewardTable data = null;
		// Table keys are read as 1 to Count, and key i fills UI slot i-1. A missing key leaves its
		// slot unchanged, and every array must hold at least Count elements.
		for (int i=1; i<=BasicTable.instance.accumulatedRewardTable.Count; i++)
		{
			if (BasicTable.instance.accumulatedRewardTable.TryGetValue(i,out data))
			{
			attendanceRewardLabels[i-1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NewUserDailyRewardWindow_DailyReward),data.day);
			// The check shows when totalCount reaches the reward day: a totalCount of 3 checks
			// days 1 to 3.
			rewardCheckImages[i-1].SetActive(_initArg.totalCount>=data.day);

			switch (data.itemType)
			{
				case InboxItemType.GOLD:	
					rewardImages[i-1].spriteName = "CommonIcon_Resource_Gold";
					rewardCountLabels[i-1].text = string.Format("+{0}",data.gold);
					break;
				case InboxItemType.NECTAR:
					rewardImages[i-1].spriteName = "CommonIcon_Resource_Nectar";
					rewardCountLabels[i-1].text = string.Format("+{0}",data.nectar);
					break;
				case InboxItemType.GEM:
					rewardImages[i-1].spriteName = "CommonIcon_Resource_Gem";
					rewardCountLabels[i-1].text = string.Format("+{0}",data.gem);
					break;
				case InboxItemType.HERO_VOUCHER:

					rewardImages[i-1].spriteName = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(data.heroSummonVoucherId).thumbnailPath;

					// Only the fifth entry wraps the offer name in the HeroDesc text; other
					// voucher entries show the name alone.
					if(i==5)
					{
					rewardCountLabels[i-1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString
					   (LocalizationSystem.LocalizationType.NewUserDailyRewardWindow_HeroDesc), Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(data.heroSummonVoucherId).specialOfferName);    
					}else{
					rewardCountLabels[i-1].text = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(data.heroSummonVoucherId).specialOfferName;
					}
					break;
				default :
					break;
			}

			}
			else
			{

			}
		}

	}


	private void OnClickOkButton()
	{
		// The OK and close buttons both pop just this window.
		WindowManager.instance.PopWindow();
	}
	
	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
}
