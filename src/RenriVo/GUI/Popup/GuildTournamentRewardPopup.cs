/*
 * Fills the gem label of each reward row under rewardParent from the tournament reward table, in
 * child order. The close button and the back button both dequeue the popup.
 */
using RenriVo.GUI.Components.Guild;
using RenriVo.GUI.BaseSystem;
using Player.Guild;
using UnityEngine;


namespace RenriVo.GUI.Popup
{
	public class GuildTournamentRewardPopup : BaseSystem.BasePopup
	{

		public UITexture maidSprite;
		public UILabel maidText;
		public GameObject rewardParent;


		public override void Init(object uiData)
		{
			// Child i reads table entry i, so the table needs at least as many entries as
			// rewardParent has children. Each child must carry a GuildRewardListComponent.
			for(int i = 0; i < rewardParent.transform.childCount; i++)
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

		/// <summary>
		/// NGUI event
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}

}
