/*
 * Fills one reward row per entry in the guild daily bonus table, showing each entry's rank range,
 * gem reward count and localized reward name. Closing simply dequeues.
 */
using UnityEngine;
using LocalizationSystem;



public class DailyRankingRewardPopup : BasePopup
{	
	public UITexture maidSprite;
	public UILabel maidText;
	public GameObject rewardParent;

	public override void Init(object uiData)
	{		   
		// Entries use 1-based string keys while rows are 0-based children: i = 0 reads key "1"
		// into child 0. rewardParent therefore needs at least as many children, each with a
		// DailyRewardListComponent, as there are entries.
		for ( int i = 0; i < Player.Guild.GuildTable.instance.guildDailyBonus.Count; i++ )
		{
			int idx = i + 1;
			DailyRewardListComponent Data = rewardParent.transform.GetChild(i).GetComponent<DailyRewardListComponent>();

			Player.Guild.GuildDailyBonus listData;
			Player.Guild.GuildTable.instance.guildDailyBonus.TryGetValue(idx.ToString(), out listData);

			Data.rankLabel.text = string.Format(LocalizationTable.instance.GetString ( LocalizationType.DailyRankingRewardPopup_Rank ), listData.beginPercentage, listData.endPercentage);
			Data.rewardCountLabel.text = string.Format(LocalizationTable.instance.GetString ( LocalizationType.RecommederWindow_GemRewardUnit ), listData.reward);
			Data.rewardNameLabel.text = LocalizationTable.instance.GetString(listData.rewardName);
		   
		}
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	void OnClickCloseButton()
	{                
		PopupManager.instance.Dequeue();
	}
}
