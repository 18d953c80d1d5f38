/*
 * Draws one island in the multi-search result window and handles taps on it. Init stores the
 * window, the user entry and the slot index, then lets the status pick a layout. Status -1 greys
 * the island with no details and no badge. Any other nonzero status greys it and shows a victory
 * or defeat badge. Status 0 shows full details. The click handler acts only on 0 and -1, and
 * resourceString turns a scale code into a coarse word.
 */
using UnityEngine;
using RenriVo.GUI.Windows;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
	public class EnemyUserInfoComponent : MonoBehaviour
	{
		public void Init(MultiSearchResultWindow searchResultWindow, MultiSearchUserInfo userInfo, int index)
		{
			this._searchResultWindow = searchResultWindow;
			this._userInfo = userInfo;
			this._index = index;
			if (this._userInfo.status == -1)
			{
				this.InfoGo.SetActive(false);
				this.islandTexture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
				this.victorySprite.gameObject.SetActive(false);
			}
			else if (this._userInfo.status != 0)
			{
				this.InfoGo.SetActive(false);
				this.islandTexture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
				this.victorySprite.gameObject.SetActive(true);
				// Status 1 shows the defeat sprite, and every other nonzero status shows victory.
				if (this._userInfo.status == 1)
				{
					this.victorySprite.spriteName = "ResultWindow_Defeat";
				}
				else
				{
					this.victorySprite.spriteName = "ResultWindow_Victory";
				}
			}
			else
			{
				this.InfoGo.SetActive(true);
				this.islandTexture.color = Color.white;
				this.victorySprite.gameObject.SetActive(false);
				this.userNameLabel.text = this._userInfo.nickname;
				// A negative level is shown as "?".
				if (this._userInfo.level < 0)
				{
					this.userLevelLabel.text = "?";
				}
				else
				{
					this.userLevelLabel.text = this._userInfo.level.ToString();
				}
				// A nonzero scale replaces the exact amount with a coarse word. For example,
				// gold_scale 2 shows the InfoNormal text, while scale 0 shows the gold formatted
				// like "12,345". The same rule applies to nectar and aether.
				if (this._userInfo.gold_scale != 0)
				{
					this.goldLable.text = this.resourceString(this._userInfo.gold_scale);
				}
				else
				{
					this.goldLable.text = this._userInfo.gold.ToString("#,0");
				}
				if (this._userInfo.nectar_scale != 0)
				{
					this.nectarLabel.text = this.resourceString(this._userInfo.nectar_scale);
				}
				else
				{
					this.nectarLabel.text = this._userInfo.nectar.ToString("#,0");
				}
				if (this._userInfo.aether_scale != 0)
				{
					this.aetherLabel.text = this.resourceString(this._userInfo.aether_scale);
				}
				else
				{
					this.aetherLabel.text = this._userInfo.aether.ToString("#,0");
				}
				// A negative troop value shows "???", a positive one shows placed, and zero shows
				// not placed.
				if (this._userInfo.guild_troops < 0)
				{
					this.guildTroopsLabel.text = "???";
				}
				else if (this._userInfo.guild_troops > 0)
				{
					this.guildTroopsLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoPlaced);
				}
				else
				{
					this.guildTroopsLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNotPlaced);
				}
			}
		}

		private string resourceString(int scale)
		{
			string result = string.Empty;
			// A scale outside 1 to 3 returns an empty string, which blanks the label.
			switch (scale)
			{
			case 1:
				result = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoSmall);
				break;
			case 2:
				result = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoNormal);
				break;
			case 3:
				result = LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiAttack_InfoMany);
				break;
			}
			return result;
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickUserInfoButton()
		{
			if (this._userInfo.status == 0)
			{
				this._searchResultWindow.ShowDetailedUserInfo(this._userInfo);
				// The index is padded to two digits, so index 3 selects "Island_Select03".
				this._searchResultWindow.OnClickIsland("Island_Select" + this._index.ToString("D2"));
			}
			else if (this._userInfo.status == -1)
			{
				// For status -1 the tap shows a five-second system message. Other nonzero statuses
				// ignore the tap.
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.BattleWindow_MultiSearch_Required), 5f);
			}
		}

		public UILabel userLevelLabel;

		public UILabel userNameLabel;

		public UILabel goldLable;

		public UILabel nectarLabel;

		public UILabel aetherLabel;

		public UILabel guildTroopsLabel;

		public UISprite victorySprite;

		public UITexture islandTexture;

		public GameObject InfoGo;

		private MultiSearchResultWindow _searchResultWindow;

		private MultiSearchUserInfo _userInfo;

		private int _index;
	}
}
