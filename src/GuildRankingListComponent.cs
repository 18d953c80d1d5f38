/*
 * Fills one row of the guild leaderboard from a GuildRankInfo value. Init shows the rank text, a
 * medal for ranks 1 to 3, the trophy total, name and logo, highlights the local player's guild,
 * and places the info button after the guild name. The info button opens the local player's guild
 * in GuildJoinUserWindow on its info tab, and any other guild in GuildInfoWindow.
 */
using UnityEngine;

public class GuildRankingListComponent : MonoBehaviour {
    public GameObject infoButton;
    public UILabel rankLabel;
    public UISprite rankIcon;
    public UILabel guildnameLabel;
    public UILabel trophyLabel;
    public UITexture guildImage;
    public UISprite _guildRankingListSprite;

    /// <summary>
    /// Struct copy of the value passed to Init; the click handler reads its guildUid.
    /// </summary>
    GuildRankInfo _guildRankInfo;

    public struct GuildRankInfo {
        public string guildName;
        public int rank;
        public long guildUid;
        public int totalTrophy;
        public string guildTextureId;
    }
    private readonly string[] MEDAL_SPRITE_NAME = { "Levelup_Medal_Gold", "Levelup_Medal_Silver", "Levelup_Medal_Copper" };
    public readonly string RANK_UP_SPRITE = "HudBgMenuIcon_UpArrow";
    public readonly string RANK_DOWN_SPRITE = "HudBgMenuIcon_DownArrow";

    public void Init(GuildRankInfo info) {
        _guildRankInfo = info;
        rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), _guildRankInfo.rank);
        // Ranks 1 to 3 map to medal indexes 0 to 2, and higher ranks hide the icon. Ranks of 0 or
        // below leave the icon untouched, e.g. rank 3 shows the copper sprite and rank 7 shows
        // nothing.
        if (info.rank > 0)
        {
            if ((info.rank - 1) < MEDAL_SPRITE_NAME.Length)
            {
                rankIcon.gameObject.SetActive(true);
                rankIcon.spriteName = MEDAL_SPRITE_NAME[info.rank - 1];
            }
            else
            {
                rankIcon.gameObject.SetActive(false);
            }
        }

        // Rows of the local player's guild get a separate highlight color.
        if (info.guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
        {
            _guildRankingListSprite.color = new Color(30f / 255f, 213f / 255f, 1f);
        }
        else
        {
            _guildRankingListSprite.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
        }
        
        trophyLabel.text = _guildRankInfo.totalTrophy.ToString();
        guildnameLabel.text = _guildRankInfo.guildName;

        Player.Social.GuildLogoTable guildLogoTable;
        Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(_guildRankInfo.guildTextureId, out guildLogoTable);
        // Without a logo entry, the texture already on the row is kept.
        if ( guildLogoTable != null )
        {
            guildImage.mainTexture = guildLogoTable.logoTexture;
        }

        // The button's x is the name label's x plus the button's scaled width plus the label's
        // scaled text width.
        float infoButtonSidePivot = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
        float infoButtonPivot = guildnameLabel.transform.localPosition.x + infoButtonSidePivot + (guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x);
        infoButton.transform.localPosition = new Vector3(infoButtonPivot, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
    }

    void OnClickInfoButton()
    {
        // A new GuildJoinUserWindow is pushed each time, without looking for one that is already
        // open.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && _guildRankInfo.guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
        {
            GuildJoinUserWindow.InitArguments guildJoinWindowInitArguments = new GuildJoinUserWindow.InitArguments();
            guildJoinWindowInitArguments.setGuildInfoTab = true;
            WindowManager.instance.PushWindow<GuildJoinUserWindow>(guildJoinWindowInitArguments, true);
        }
        else
        {
            WindowManager.instance.PushWindow<GuildInfoWindow>(_guildRankInfo.guildUid, true);
        }
    }
    
    /// <summary>
    /// Closes the front popup; the argument is not used.
    /// </summary>
    void CloseCurrentPopup(object needRefreshWindow)
    {
        PopupManager.instance.Dequeue();
    }
}
