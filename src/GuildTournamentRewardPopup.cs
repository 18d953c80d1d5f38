/*
 * Writes one gem reward from GuildTournamentRewardTable into each child row of rewardParent,
 * matched by index. Closing dequeues.
 */
using UnityEngine;
using LocalizationSystem;

using Player.Guild;

public class GuildTournamentRewardPopup : BasePopup
{	
	public UITexture maidSprite;
	public UILabel maidText;
	public GameObject rewardParent;

	public override void Init(object uiData)
	{	
		// The loop is driven by the child count, so the reward list needs at least that many
		// entries.
		for ( int i = 0; i < rewardParent.transform.childCount; i++ )
		{			
			rewardParent.transform.GetChild(i).GetComponent<GuildRewardListComponent>().gemLabel.text = GuildTournamentRewardTable.guildTournamentReward[i].ToString();		   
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
