/*
 * Shows one guild as a leaderboard row. Init copies a GuildRankInfo, formats the rank through a
 * localized format string, and shows a medal icon for ranks 1 to 3. It tints the row background
 * one color for the player's own guild and another for every other guild, fills the trophy count,
 * name and logo, and places the info button just past the name text. The click handler reuses the
 * copied info to open either the player's own guild window on its info tab or a guild info window
 * for the row's uid.
 */
using UnityEngine;

namespace RenriVo.GUI.Components
{
	public class GuildRankingListComponent : MonoBehaviour
	{
		/// <summary>
		/// A struct, so Init stores a copy, and later changes to the caller's value do not reach
		/// the row.
		/// </summary>
		public struct GuildRankInfo
		{
			public string guildName;
			public int rank;
			public long guildUid;
			public int totalTrophy;
			public string guildTextureId;
		}

		public UILabel 		rankLabel;
		public UISprite		rankIcon;
		public UILabel 		guildnameLabel;
		public UILabel 		trophyLabel;
		public UITexture 	guildImage;
		public UISprite 	_guildRankingListSprite;

		private GuildRankInfo _guildRankInfo;

		/// <summary>
		/// Indexed by rank - 1: rank 1 uses index 0, the gold medal, and rank 3 uses index 2, the
		/// copper medal.
		/// </summary>
		private readonly string[] MEDAL_SPRITE_NAME = 
		{
			"Levelup_Medal_Gold",
			"Levelup_Medal_Silver",
			"Levelup_Medal_Copper",
		};

		public readonly string RANK_UP_SPRITE = "HudBgMenuIcon_UpArrow";
		public readonly string RANK_DOWN_SPRITE = "HudBgMenuIcon_DownArrow";

		public GameObject infoButton;

		public void Init(GuildRankInfo info)
		{
			_guildRankInfo = info;
			// The rank is passed as the {0} argument of the localized format string.
			rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), _guildRankInfo.rank);

			// Rank 2 gives index 1 and shows the silver medal. Rank 4 gives index 3, which is not
			// below 3, so the icon is hidden. A rank of 0 or less leaves the icon as it was.
			if (info.rank > 0)
			{
				if (info.rank - 1 < MEDAL_SPRITE_NAME.Length)
				{
					rankIcon.gameObject.SetActive(true);
					rankIcon.spriteName = MEDAL_SPRITE_NAME[info.rank - 1];
				}
				else
				{
					rankIcon.gameObject.SetActive(false);
				}
			}

			// Both branches set the color, so a reused row is always recolored for its new guild.
			if (info.guildUid == Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
			{
				_guildRankingListSprite.color = new Color(0.11764706f, 0.8352941f, 1.0f);
			}
			else
			{
				_guildRankingListSprite.color = new Color(0.8235294f, 0.8392157f, 0.8509804f);
			}

			trophyLabel.text = _guildRankInfo.totalTrophy.ToString ();
			guildnameLabel.text = _guildRankInfo.guildName;

			Player.Social.GuildLogoTable guildLogoTable = null;
			// A missing or unknown id leaves the previous texture in place.
			if(!string.IsNullOrEmpty(_guildRankInfo.guildTextureId))
				Player.Social.SocialTable.instance.guildLogoTables.TryGetValue( _guildRankInfo.guildTextureId, out guildLogoTable );
			if(guildLogoTable != null)
				guildImage.mainTexture = guildLogoTable.logoTexture;

			// Same layout rule as the guild list row: the button's x is set to the name label's x,
			// plus its rendered width, plus the button's width.
			float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild (0).localScale.x;

			float infoButtonPosX = guildnameLabel.transform.localPosition.x + infoButtonWidth + guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x;
			infoButton.transform.localPosition = new Vector3 (infoButtonPosX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
		}

		#region Button selectors
		[Beebyte.Obfuscator.SkipRename]
		private void	OnClickInfoButton()
		{
			// Unlike the guild list row, this handler always pushes a new GuildJoinUserWindow and
			// does not look for an open one.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && 
				_guildRankInfo.guildUid == Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid) {
				GUI.Windows.GuildJoinUserWindow.InitArguments args;
				args = new GUI.Windows.GuildJoinUserWindow.InitArguments();
				args.setGuildInfoTab = true;
				GUI.BaseSystem.WindowManager.instance.PushWindow<GUI.Windows.GuildJoinUserWindow>(args);
			} else  {
				GUI.BaseSystem.WindowManager.instance.PushWindow<GUI.Windows.GuildInfoWindow>(_guildRankInfo.guildUid);	
			}
		}

		/// <summary>
		/// Ignores its argument and removes the current entry from the popup manager's queue.
		/// </summary>
		private void CloseCurrentPopup(object needRefreshWindow)
		{
			GUI.BaseSystem.PopupManager.instance.Dequeue();
		}
		#endregion Button selectors
	}
}
