/*
 * Fills one leaderboard row from a GuildUserInfo: rank text and medal, level, nickname, trophies,
 * guild name and icon, league mark and country code. The local player's own row is tinted and
 * hides its info button. Other rows place the info button after the nickname, and a click opens a
 * user info popup. The row's stored info supplies the popup's visit action, which starts a visit
 * coroutine and closes the popup. InitMyDataWithoutInfo builds the local player's row when no
 * ranking data exists.
 */
using UnityEngine;

using System;

using RenriVo.GUI;

using LocalizationSystem;
using RenriVo.Controller;

using Beebyte.Obfuscator;

using Player.Guild;

namespace RenriVo.GUI.Components
{
	public class UserRankingListComponent : MonoBehaviour {
		public GameObject 	infoButton;
		
		public UILabel rankLabel;
		public UILabel rankLabel2;
		public UISprite rankIcon;
		public UILabel nicknameLabel;
		public UILabel levelLabel;
		public UILabel trophyLabel;
		
		public UILabel guildnameLabel;
		public UITexture guildImage;

		public UISprite userRankingListBackSprite;
		
		public UILabel leagueLabel;
		public UISprite leagueMarkSprite;
		public UILabel countryCodeLabel;
		
		private GuildUserInfo _guildUserInfo;
		
		/// <summary>
		/// Indexed by rank minus 1, so only ranks 1 to 3 have a medal.
		/// </summary>
		private readonly string[] MEDAL_SPRITE_NAME = { "Levelup_Medal_Gold", "Levelup_Medal_Silver", "Levelup_Medal_Copper" };
		
		public void Init(GuildUserInfo info, bool isDailyRanking = false)
		{
			// A null info returns before anything is stored or changed.
			if(null == info)
			{
				return;
			}
			
			_guildUserInfo = info;
			
			levelLabel.text = info.level.ToString();
			// Rank text longer than five characters, such as 123456, goes to rankLabel2 when that
			// label is assigned. Shorter ranks use rankLabel and hide rankLabel2.
			if(info.rank.ToString().Length > 5)
			{
				rankLabel.gameObject.SetActive(false);
				
				if(rankLabel2 != null)
				{
					rankLabel2.gameObject.SetActive(true);
					rankLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
				}
			}
			else
			{
				if(rankLabel2 != null)
				{
					rankLabel2.gameObject.SetActive(false);
				}
				
				rankLabel.gameObject.SetActive(true);
				rankLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
			}
			
			nicknameLabel.text = _guildUserInfo.nickName;
			
			
			//dailyRanking
			
			trophyLabel.text = _guildUserInfo.trophy.ToString();
			
			// In daily rankings the trophy value is a change and gets a sign and group separators:
			// 1500 shows +1,500 and -20 shows -20 through Math.Abs. Zero keeps the plain text set
			// just above.
			if(isDailyRanking)
			{
				if(_guildUserInfo.trophy > 0)
				{
					trophyLabel.text = "+" + _guildUserInfo.trophy.ToString("#,0");
				}
				else if(_guildUserInfo.trophy < 0)
				{
					trophyLabel.text = "-" + Math.Abs(_guildUserInfo.trophy).ToString("#,0");
				}
			}
			
			
			
			//Rank Icon
			if(_guildUserInfo.rank > 0)
			{
				// Ranks 1 to 3 show their medal and ranks from 4 up hide the icon. A rank of 0 or
				// below leaves the icon's active state as it was.
				if(_guildUserInfo.rank - 1 < MEDAL_SPRITE_NAME.Length)
				{
					rankIcon.gameObject.SetActive(true);
					rankIcon.spriteName = MEDAL_SPRITE_NAME[_guildUserInfo.rank - 1];
				}
				else
				{
					rankIcon.gameObject.SetActive(false);
				}
			}
			
			
			// A positive guildUid means the user has a guild. Otherwise a basicData helper fills
			// in the no-guild look for both the image and the name label.
			if(info.guildUid > 0)
			{
				guildnameLabel.text = _guildUserInfo.guildName;
				
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, info.guildIconName);
			}
			else
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
			}
			
			//this is my rank infomation
			if(info.uid == RenriVo.Controller.Main.instance.myPlayerDataManager.userId)
			{
				// The row belongs to the local player, so the info button is hidden and a blue
				// highlight is applied.
				infoButton.SetActive(false);
				
				userRankingListBackSprite.color = new Color(30f / 255f, 213f / 255f, 1f);
			}
			else
			{
				userRankingListBackSprite.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
				
				infoButton.SetActive(true);
				infoButton.GetComponent<UIButtonMessage>().target				= this.gameObject;
				
				// Puts the button to the right of the nickname. Its x is the label's x, plus the
				// label's scaled text width, plus the button's own scale multiplied by its first
				// child's scale. For example, label x 10, scale 1 and width 120 with a button
				// product of 20 gives 150.
				float infoBtnScale = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
				float infoBtnPosX = nicknameLabel.transform.localPosition.x + infoBtnScale + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
				infoButton.transform.localPosition = new Vector3(infoBtnPosX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
			}
			
			//Leage Mark
			Player.Social.LeagueTable myLeagueTable = null;
			

			// The league comes from this row's trophy count, and the mark sprite name is built
			// from its league value, as in Leaguemark_<league>_small. leagueMarkSprite is used
			// whenever leagueLabel is assigned.
			Player.Social.LeagueTable leagueTable = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(_guildUserInfo.trophy, out myLeagueTable);
			if (leagueLabel != null)
			{
				leagueLabel.text = LocalizationTable.instance.GetString(leagueTable.localizationId);
				leagueMarkSprite.spriteName = "Leaguemark_" + leagueTable.league + "_small";
			}
			if (countryCodeLabel != null)
				countryCodeLabel.text = _guildUserInfo.countryCode;
		}
		
		/// <summary>
		/// Builds the local player's row from basicData without ranking data: the rank shows a "- "
		/// placeholder, trophies show 0 and the medal is hidden. Unlike Init, it uses rankLabel2
		/// without a null check.
		/// </summary>
		public void InitMyDataWithoutInfo()
		{
			levelLabel.text = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
			
			rankLabel.gameObject.SetActive(false);
			rankLabel2.gameObject.SetActive(true);
			
			rankLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), "- ");
			
			nicknameLabel.text = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.nickname;
			
			trophyLabel.text = "0";
			
			rankIcon.gameObject.SetActive(false);
			
			if(RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				guildnameLabel.text = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);
			}
			else
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
			}
			
			//this is my rank infomation
			infoButton.SetActive(false);
			//bg color
			userRankingListBackSprite.color = new Color(30f / 255f, 213f / 255f, 1f);
		}
		
		[SkipRename]
		private void OnClickVisitButtonInPopup(object arg)
		{
			// The cast requires the boxed argument to be a long, which holds the uid stored by
			// OnClickInfoButton. The visit coroutine runs on this component, and then the popup is
			// dequeued.
			StartCoroutine(RenriVo.Controller.Main.instance.buildController.OnClickFriendVisit((long)arg));
			
			RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
		}
		
		[SkipRename]
		private void OnClickInfoButton()
		{
			RenriVo.GUI.Popup.UserInfoPopup.InitArguments args = new RenriVo.GUI.Popup.UserInfoPopup.InitArguments();
			// The handler and this row's uid go with the popup arguments, so a visit click in the
			// popup reaches OnClickVisitButtonInPopup with the right user.
			args.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
			args.visitButtonArg = _guildUserInfo.uid;
			
			RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<RenriVo.GUI.Popup.UserInfoPopup>(args, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
		}
		
		private void CloseCurrentPopup(object needRefreshWindow)
		{
			// Ignores its argument and only dequeues the current popup.
			RenriVo.GUI.BaseSystem.PopupManager.instance.Dequeue();
		}
		
	}
}
