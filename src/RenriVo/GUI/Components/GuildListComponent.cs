/*
 * Shows one guild as a row in a guild list. A GuildListInfo is filled from a string-keyed
 * dictionary by DeserializeGuildListInfo and then handed to Init. Init keeps it and writes the
 * name, an open or closed type label, the logo, the member count and the trophy total into the
 * row's widgets. It then moves the info button to just past the end of the name text. The click
 * handler reads the kept info, so Init must run first. A click opens the player's own guild window
 * on its info tab when the row is the player's guild, and otherwise a guild info window for that
 * guild's uid.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RenriVo.GUI.Components
{
	public class GuildListComponent : MonoBehaviour
	{
		public GameObject	infoButton;

		public UILabel		guildnameLabel;
		public UILabel		trophyLabel;
		public UILabel		guildStatusLabel;
		public UILabel		guildTypeLabel;

		public UITexture	guildIconTexture;

		/// <summary>
		/// Plain data for one row. A field whose key is absent from the deserialized dictionary
		/// keeps its default: 0, null, or the enum's zero value.
		/// </summary>
		public class GuildListInfo
		{
			public long guildUid;
			public string guildName;
			public string guildDesc;
			public int guildRank;
			public Player.Guild.GuildType guildType;
			public int memberCount;
			public int totalTrophy;
			public int requiredTrophy;
			public string guildTextureId;

			/// <summary>
			/// Looks the logo up in the social table on every read and caches nothing. It returns
			/// null for an empty id or for an id with no matching logo table.
			/// </summary>
			public Texture2D guildSymbolTexture
			{
				get 
				{
					if(string.IsNullOrEmpty(guildTextureId) == true)
						return null;
					Player.Social.GuildLogoTable guildLogoTable;
					Player.Social.SocialTable.instance.guildLogoTables.TryGetValue( guildTextureId, out guildLogoTable );
					if(guildLogoTable != null)
						return guildLogoTable.logoTexture;
					return null;
				}
			}

			/// <summary>
			/// Each field is written only when its key is present, so calling this twice on the
			/// same object merges the second dictionary over the first.
			/// </summary>
			public void DeserializeGuildListInfo(Dictionary<string, object> dic)
			{
				if (dic.ContainsKey ("uid")) {
					this.guildUid = dic.GetLong ("uid");
				}
				if (dic.ContainsKey ("name")) {
					this.guildName = dic.GetString ("name");
				}
				if (dic.ContainsKey ("desc")) {
					this.guildDesc = dic.GetString ("desc");
				}

				// The match is case-insensitive: "Public" or "PUBLIC" gives PUBLIC, and any other
				// string, including an empty one, gives PRIVATE.
				if (dic.ContainsKey ("type")) {
					string type = dic.GetString ("type");
					if (type.ToLower().Equals ("public")) {
						this.guildType = Player.Guild.GuildType.PUBLIC;
					} else {
						this.guildType = Player.Guild.GuildType.PRIVATE;
					}
				}

				if (dic.ContainsKey ("numMembers")) {
					this.memberCount = dic.GetInt ("numMembers");
				}

				if (dic.ContainsKey ("totalTrophy")) {
					this.totalTrophy = dic.GetInt ("totalTrophy");
				}

				// The required trophy count is nested, as in {"condition": {"trophy": 1000}},
				// which gives requiredTrophy 1000. If "condition" is not a dictionary, the value
				// is skipped without error.
				if (dic.ContainsKey ("condition")) {
					Dictionary<string, object> conditionDic = dic.GetObject ("condition") as Dictionary<string, object>;
					if (conditionDic != null && conditionDic.ContainsKey ("trophy")) {
						this.requiredTrophy = conditionDic.GetInt ("trophy");		
					}
				}

				if (dic.ContainsKey ("rank")) {
					this.guildRank = dic.GetInt ("rank");
				}

				if (dic.ContainsKey ("symbol")) {
					this.guildTextureId = dic.GetString ("symbol");
				}
			}


		}

		private GuildListInfo _guildListInfo;
		/// <summary>
		/// A fixed denominator for the member label that does not come from the deserialized data.
		/// For example, 37 members shows as "37/50".
		/// </summary>
		private int _maxMemberCount = 50;


		public void Init(GuildListInfo info)
		{
			_guildListInfo = info;
			guildnameLabel.text = _guildListInfo.guildName;

			// Compares the lowercased enum name with "public", so only PUBLIC picks the open text
			// and every other type value gets the closed text.
			if (_guildListInfo.guildType.ToString ().ToLower ().Equals ("public")) {
				guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open);
			} else {
				guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed); 
			}

			Player.Social.GuildLogoTable guildLogoTable = null;
			// With no id or no matching logo the texture is left as it was, so a reused row can keep
			// the previous guild's logo.
			if (!string.IsNullOrEmpty(_guildListInfo.guildTextureId))
				Player.Social.SocialTable.instance.guildLogoTables.TryGetValue( _guildListInfo.guildTextureId, out guildLogoTable );
			if(guildLogoTable != null)
				guildIconTexture.mainTexture = guildLogoTable.logoTexture;

			guildStatusLabel.text = string.Format ("{0}/{1}", _guildListInfo.memberCount.ToString (), _maxMemberCount);
			trophyLabel.text = _guildListInfo.totalTrophy.ToString ();

			// The button's width is its own x scale times its first child's x scale, so the button
			// needs at least one child.
			float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild (0).localScale.x;

			// New x = name label x + name width (label x scale × relativeSize x) + button width.
			// For example, label x 10 with a name width of 100 and a button width of 30 gives 140.
			// Only x changes; y and z are kept.
			float infoButtonPosX = guildnameLabel.transform.localPosition.x + infoButtonWidth + guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x;
			infoButton.transform.localPosition = new Vector3 (infoButtonPosX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
		}

		#region Button selectors
		/// <summary>
		/// The own-guild test requires a player guild uid above 0, so a player with no guild never
		/// matches a row whose uid is 0. If a GuildJoinUserWindow is already open, the handler
		/// switches it to its info tab instead of pushing a second one.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void	OnClickInfoButton()
		{
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && 
				_guildListInfo.guildUid == Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid) {
				var joinUserWindow = BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.GuildJoinUserWindow>();
				if(joinUserWindow != null) {
					joinUserWindow.OnClickInfoTabButton();
				}
				else {
					GUI.Windows.GuildJoinUserWindow.InitArguments args;
					args = new GUI.Windows.GuildJoinUserWindow.InitArguments();
					args.setGuildInfoTab = true;
					GUI.BaseSystem.WindowManager.instance.PushWindow<GUI.Windows.GuildJoinUserWindow>(args);
				}
			} else  {
				GUI.BaseSystem.WindowManager.instance.PushWindow<GUI.Windows.GuildInfoWindow>(_guildListInfo.guildUid);	
			}
		}
		#endregion Button selectors
	}
}
