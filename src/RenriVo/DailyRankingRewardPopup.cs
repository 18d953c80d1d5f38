/*
 * Fills a fixed set of reward rows from the guild daily bonus table. Init walks keys "1" to count
 * and writes each entry's percentage range, reward amount and localized reward name into the
 * matching child of rewardParent. rewardParent must therefore have at least as many children as
 * the table has entries.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.GUI.Components.Guild;
using RenriVo.GUI.BaseSystem;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class DailyRankingRewardPopup : BasePopup
			{
				public UITexture maidSprite;
                public UILabel maidText;
				public GameObject rewardParent;
				
				public override void Init(object uiData)
				{
					// DailyRewardListComponent Refresh
					for(int i = 1; i <= Player.Guild.GuildTable.instance.guildDailyBonus.Count; i++)
					{
						// Key i maps to child i - 1; for example, bonus "3" fills the third child.
						DailyRewardListComponent component = rewardParent.transform.GetChild(i - 1).GetComponent<DailyRewardListComponent>();
						
						Player.Guild.GuildDailyBonus info;
						Player.Guild.GuildTable.instance.guildDailyBonus.TryGetValue(i.ToString(), out info);
						
						// The bonus's begin and end percentages are the two format arguments of
						// the localized rank text.
						component.rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingRewardPopup_Rank), info.beginPercentage, info.endPercentage);
						component.rewardCountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_GemRewardUnit), info.reward);
						// The reward name is itself a localization key, translated before display.
						component.rewardNameLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(info.rewardName);
					}
				}
				
				public override void Close()
				{
					base.Close();
				}
				
				public override void BackButton()
				{
					this.OnClickCloseButton();
				}
				
				[SkipRename]
				private void OnClickCloseButton()
				{
                    PopupManager.instance.Dequeue ();
				}
			}
		}
	}
}
