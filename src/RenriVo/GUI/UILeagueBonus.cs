using Player.Social;
using UnityEngine;

namespace RenriVo.GUI
{
	/// <summary>
	/// League bonus numbers that pop up on the attack HUD when a star is won. Shows the two bonuses of the star
	/// tier, each as an amount and a resource icon, the way LeagueBonusUI shows them in its panel.
	/// </summary>
	public class UILeagueBonus : MonoBehaviour
	{
		public UILabel bonus1Label;
		public UISprite bonus1Sprite;
		public UILabel bonus2Label;
		public UISprite bonus2Sprite;

		public void Init(LeagueTable.leagueBonusInfo bonus1, LeagueTable.leagueBonusInfo bonus2)
		{
			SetBonus(bonus1, bonus1Label, bonus1Sprite);
			SetBonus(bonus2, bonus2Label, bonus2Sprite);
		}

		/// <summary>
		/// A NONE bonus hides its amount and icon.
		/// </summary>
		private void SetBonus(LeagueTable.leagueBonusInfo bonus, UILabel label, UISprite sprite)
		{
			bool isShown = bonus.leagueBonusType != LeagueTable.LeagueBonusType.NONE;
			label.gameObject.SetActive(isShown);
			sprite.gameObject.SetActive(isShown);

			label.text = bonus.count.ToString();

			switch (bonus.leagueBonusType)
			{
			case LeagueTable.LeagueBonusType.GOLD:
				sprite.spriteName = "CommonIcon_Resource_Gold";
				break;
			case LeagueTable.LeagueBonusType.NECTAR:
				sprite.spriteName = "CommonIcon_Resource_Nectar";
				break;
			case LeagueTable.LeagueBonusType.AETHER:
				sprite.spriteName = "CommonIcon_Resource_Aether";
				break;
			}
		}
	}
}
