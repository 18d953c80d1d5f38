/*
 * Fills one row of a ranking list from a GuildUserInfo, or from the local player's data when there
 * is no entry. Init sets the rank text, medal, trophies, guild, league and country, tints the row
 * blue for the local player and grey for others, and places the info button after other players'
 * nicknames. The info button opens a user popup whose visit handler starts a visit to that user
 * and closes the popup.
 */
using UnityEngine;

public class UserRankingListComponent : MonoBehaviour
{
	public GameObject infoButton;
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

	private Player.Guild.GuildUserInfo _guildUserInfo;

	/// <summary>
	/// Medals for ranks 1, 2 and 3, in that order.
	/// </summary>
	private readonly string[] MEDAL_SPRITE_NAME = new string[] { "Levelup_Medal_Gold", "Levelup_Medal_Silver", "Levelup_Medal_Copper" };

	public void Init(Player.Guild.GuildUserInfo info, bool isDailyRanking = false)
	{
		_guildUserInfo = info;

		levelLabel.text = info.level.ToString();

		// A rank longer than five characters, such as 123456, goes to rankLabel2 when it is
		// assigned; shorter ones use rankLabel.
		if(info.rank.ToString().Length > 5)
		{

			rankLabel.gameObject.SetActive(false);
			if(rankLabel2 != null)
			{
				rankLabel2.gameObject.SetActive(true);
				rankLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
			}
		}
		else
		{
			if(rankLabel2 != null) {			rankLabel2.gameObject.SetActive(false);				}
			rankLabel.gameObject.SetActive(true);
			rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
		}
		


		nicknameLabel.text = _guildUserInfo.nickName;
		trophyLabel.text = _guildUserInfo.trophy.ToString();

		// Daily values get a sign and thousands separators: 1234 gives "+1,234", -1234 gives
		// "-1,234"; zero keeps the plain "0".
		if(isDailyRanking)
		{
			if(_guildUserInfo.trophy > 0)
			{
				trophyLabel.text = "+" + _guildUserInfo.trophy.ToString("#,0");
			}
			else if(_guildUserInfo.trophy < 0)
			{
				trophyLabel.text = "-" + (-_guildUserInfo.trophy).ToString("#,0");
			}
		}

		// Ranks 1 to 3 show their medal and higher ranks hide it; zero or below leaves the icon as
		// it was.
		if (_guildUserInfo.rank > 0)
		{
			if (_guildUserInfo.rank - 1 < MEDAL_SPRITE_NAME.Length)
			{
				rankIcon.gameObject.SetActive(true);
				rankIcon.spriteName = MEDAL_SPRITE_NAME[_guildUserInfo.rank - 1];
			}
			else
			{
				rankIcon.gameObject.SetActive(false);
			}
		}

		// A guildUid above zero means the user is in a guild; otherwise the shared no-guild image
		// and name are used.
		if(info.guildUid > 0)
		{
			guildnameLabel.text = _guildUserInfo.guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, info.guildIconName);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
		}

		if(info.uid == Main.instance.myPlayerDataManager.userId)
		{
			infoButton.SetActive(false);
			userRankingListBackSprite.color = new Color(30.0f / 255.0f, 213.0f / 255.0f, 1);
		}
		else
		{
			userRankingListBackSprite.color = new Color(210.0f / 255.0f, 214.0f / 255.0f, 217.0f / 255.0f);
			infoButton.SetActive(true);
			// Button x is the nickname's x, plus the button's x scale times its first child's x
			// scale, plus the nickname width (x scale times relativeSize.x).
			float scaleX = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
			float pos = nicknameLabel.transform.localPosition.x + scaleX + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
			infoButton.transform.localPosition = new Vector3(pos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
		}

		Player.Social.LeagueTable league;
		// The league comes from the trophy count. Its label and the "Leaguemark_" + league +
		// "_small" sprite are set only when leagueLabel is assigned, and leagueMarkSprite is then
		// used as well.
		Player.Social.LeagueTable myLeague = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(_guildUserInfo.trophy, out league);
		if (leagueLabel != null)
		{
			leagueLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(myLeague.localizationId);
			leagueMarkSprite.spriteName = "Leaguemark_" + myLeague.league + "_small";
		}

		if(countryCodeLabel != null)
		{
			countryCodeLabel.text = _guildUserInfo.countryCode;
		}
	}

	/// <summary>
	/// Fills the row for the local player when there is no ranking data: rank "- " through the same
	/// format, trophies 0, no medal and no info button. rankLabel2 must be assigned.
	/// </summary>
	public void InitMyDataWithoutInfo()
	{
		levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();

		rankLabel.gameObject.SetActive(false);
		rankLabel2.gameObject.SetActive(true);
		rankLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), "- ");

		nicknameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
		trophyLabel.text = "0";

		rankIcon.gameObject.SetActive(false);

		if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
		{
			guildnameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
		}

		infoButton.SetActive(false);
		userRankingListBackSprite.color = new Color(30.0f / 255.0f, 213.0f / 255.0f, 1);
	}

	//UserRankingListComponent information button touch
	void OnClickVisitButtonInPopup(object arg)
	{
		// arg is the uid set as visitButtonArg in OnClickInfoButton, cast to long.
		StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));	//친구맵 방문
		PopupManager.instance.Dequeue();
	}

	void OnClickInfoButton()
	{
		
		UserInfoPopup.InitArguments arg;

		arg = new UserInfoPopup.InitArguments();
		arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
		// The clicked row's uid becomes the popup's visit argument.
		arg.visitButtonArg = _guildUserInfo.uid;


		PopupManager.instance.Enqueue<UserInfoPopup>(arg);
	}

	void CloseCurrentPopup(object needRefreshWindow)
	{
		// The argument is ignored; only the top popup is removed.
		PopupManager.instance.Dequeue();
	}
}
