/*
 * Fills one row of the special mission leaderboard from a guild user record, or from the player's
 * own data when they have no record. The player's own row is highlighted and has no info button.
 * The info button on other rows opens a user popup whose visit button starts a friend visit.
 */
using UnityEngine;

public class SpecialMissionRankingListComponent : MonoBehaviour
{
    public GameObject infoButton;
    public UILabel recordLabel;
    public UILabel rankLabel;
    public UILabel rankLabel2;
    public UILabel nicknameLabel;
    public UILabel levelLabel;
    public UILabel guildnameLabel;
    public UITexture guildImage;
    public UISprite userRankingListBackSprite;

    /// <summary>
    /// Kept from Init for the info button, which reads the uid.
    /// </summary>
    private Player.Guild.GuildUserInfo _guildUserInfo;

    public void Init(Player.Guild.GuildUserInfo info)
    {
        _guildUserInfo = info;
        levelLabel.text = info.level.ToString();
        // Ranks longer than five characters go to rankLabel2, for example 123456. If rankLabel2 is
        // not assigned, no rank is shown for such a row.
        if (info.rank.ToString().Length > 5)
        {
            rankLabel.gameObject.SetActive(false);
            if (rankLabel2 != null)
            {
                rankLabel2.gameObject.SetActive(true);
                rankLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
            }
        }
        else
        {
            if (rankLabel2 != null)
            {
                rankLabel2.gameObject.SetActive(false);
            }
            rankLabel.gameObject.SetActive(true);
            rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
        }


        nicknameLabel.text = _guildUserInfo.nickName;
        
        // Clear time is shown with the same formatter used for countdowns.
        recordLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(_guildUserInfo.clearTime);
        

        if (info.guildUid > 0)
        {
            guildnameLabel.text = _guildUserInfo.guildName;
            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, info.guildIconName);
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
        }

        if (info.uid == Main.instance.myPlayerDataManager.userId)
        {
            // 나일 때는 정보 버튼 끄고 배경 하이라이트 처리
            infoButton.SetActive(false);            
            // Highlight colour for the player's own row: red 30, green 213 and blue 255 out of
            // 255.
            userRankingListBackSprite.color = new Color(30.0f / 255.0f, 213.0f / 255.0f, 1.0f);
        }
        else
        {
            userRankingListBackSprite.color = new Color(210.0f / 255.0f, 214.0f / 255.0f, 217.0f / 255.0f);

            infoButton.SetActive(true);
            float size = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            // Places the info button just after the nickname, with the same width sum that the
            // social production row uses.
            float pos = nicknameLabel.transform.localPosition.x + size + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
            infoButton.transform.localPosition = new Vector3(pos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
        }

        
    }

    /// <summary>
    /// Used for the player's own row when there is no leaderboard entry. It requires rankLabel2 to
    /// be assigned, because it is used without a null check, and it shows "- " as the rank and a
    /// "no record" text.
    /// </summary>
    public void InitMyDataWithoutInfo()
    {
        levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
        rankLabel.gameObject.SetActive(false);
        rankLabel2.gameObject.SetActive(true);
        rankLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), "- ");
        nicknameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.nickname;

        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            guildnameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
        }


        recordLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialMissionWindow_NoRecord);

        // 나일 때는 정보 버튼 끄고 배경 하이라이트 처리
        infoButton.SetActive(false);
        userRankingListBackSprite.color = new Color(30.0f / 255.0f, 213.0f / 255.0f, 1.0f);
    }
    
    /// <summary>
    /// The popup passes back the uid set in OnClickInfoButton. The visit coroutine runs on this
    /// component.
    /// </summary>
    private void OnClickVisitButtonInPopup(object arg)
    {
        StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));
        PopupManager.instance.Dequeue();
    }
    
    private void OnClickInfoButton()
    {
        var args = new UserInfoPopup.InitArguments();
        args.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
        args.visitButtonArg = _guildUserInfo.uid;
        PopupManager.instance.Enqueue<UserInfoPopup>(args);
    }
    /// <summary>
    /// Closes the top popup and does not use its argument.
    /// </summary>
    private void CloseCurrentPopup(object needRefreshWindow)
    {
        PopupManager.instance.Dequeue();
    }
}
