/*
 * Fills one row of a guild leaderboard from a ranking entry. Init copies the entry's member info,
 * writes the given rank into it, and then sets the labels, the medal icon and the icon and amount
 * pair for the chosen category. The local player's row is highlighted and loses its info button.
 * For every other member the button is moved to sit just after the nickname text. Pressing the
 * button queues a user info popup whose visit handler starts a friend visit for the stored uid and
 * then dequeues the popup, so Init must run before the button is used.
 */
using UnityEngine;

public class GuildDonationRankingListComponent : MonoBehaviour {
    /// <summary>
    /// Selects which amount and icon the row shows; Init switches on it once per call.
    /// </summary>
    public enum RankType {
        Star,
        Gem,
        Resources,
        Contribution
    }

    public GameObject infoButton;
    public UILabel rankLabel;
    public UISprite rankIcon;
    public UILabel nicknameLabel;
    public UILabel levelLabel;
    public UILabel amountLabel;
    public UILabel amountLabelForDailyStar;
    public UILabel positionNameLabel;
    public UILabel contributionAmountLabel;
    public UILabel usedTicketCountLabel;

    public UISprite userRankingListBackSprite;

    public GameObject starIcon;
    public GameObject gemIcon;
    public GameObject resourcesIcon;
    public GameObject contributionIcon;

    /// <summary>
    /// Medal sprites indexed by rank minus one, so only ranks 1 to 3 can get a medal.
    /// </summary>
    private readonly string[] MEDAL_SPRITE_NAME = { "Levelup_Medal_Gold", "Levelup_Medal_Silver", "Levelup_Medal_Copper" };
    /// <summary>
    /// Member info from the last Init, kept for the info button handler, which skips the popup
    /// while it is null.
    /// </summary>
    Player.Guild.GuildUserInfo _guildUserInfo;

    public void Init(GuildTownLeaderBoardWindow.GuildTownUserRankingData info, int rank, RankType type) {
        _guildUserInfo = info.info;
        // The rank is written into the entry's own info object, so anything else holding that
        // object sees the new rank.
        _guildUserInfo.rank = rank;
        // Stays NEWBIE when there is no position label, which makes the daily star maximum below
        // show as 0.
        Player.Guild.GuildUserRoleType roleType = Player.Guild.GuildUserRoleType.NEWBIE;

        if(positionNameLabel != null) {
            positionNameLabel.text = _guildUserInfo.guildStatus;
            roleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_guildUserInfo.guildStatus);
        }

        if(levelLabel != null) {
            levelLabel.text = _guildUserInfo.level.ToString();
        }
        // Ranks longer than five characters hide the rank label: 99999 is shown, 123456 is hidden.
        // A minus sign counts toward the length.
        if(_guildUserInfo.rank.ToString().Length > 5) {
            rankLabel.gameObject.SetActive(false);
        }
        else {
            rankLabel.gameObject.SetActive(true);
            rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), _guildUserInfo.rank);
        }
        if(nicknameLabel != null) {
            nicknameLabel.text = _guildUserInfo.nickName;
        }
        // Every category branch, including all icon toggling, is skipped when amountLabel is not
        // assigned.
        if(amountLabel != null) {
            switch(type) {
                case RankType.Star:
                    if(amountLabelForDailyStar != null)
                        amountLabelForDailyStar.gameObject.SetActive(true);
                    amountLabel.text = info.starAmount.ToString();
                    if(amountLabelForDailyStar != null)
                        amountLabelForDailyStar.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownLeaderBoard_DailyDonation), info.dailyStarAmount, (roleType == Player.Guild.GuildUserRoleType.NEWBIE) ? 0 : info.maxDailyStarAmount);
                    starIcon.SetActive(true);
                    amountLabel.gameObject.SetActive(true);
                    gemIcon.SetActive(false);
                    resourcesIcon.SetActive(false);
                    if(contributionIcon != null) {
                        contributionIcon.SetActive(false);
                    }
                    break;
                case RankType.Gem:
                    if(amountLabelForDailyStar != null)
                        amountLabelForDailyStar.gameObject.SetActive(false);
                    amountLabel.text = info.gemAmount.ToString();
                    starIcon.SetActive(false);
                    gemIcon.SetActive(true);
                    amountLabel.gameObject.SetActive(true);
                    resourcesIcon.SetActive(false);
                    if(contributionIcon != null) {
                        contributionIcon.SetActive(false);
                    }
                    break;
                case RankType.Resources:
                    if(amountLabelForDailyStar != null)
                        amountLabelForDailyStar.gameObject.SetActive(false);
                    amountLabel.text = info.resourceAmount.ToString();
                    starIcon.SetActive(false);
                    gemIcon.SetActive(false);
                    resourcesIcon.SetActive(true);
                    amountLabel.gameObject.SetActive(true);
                    if(contributionIcon != null) {
                        contributionIcon.SetActive(false);
                    }
                    break;
                // The contribution branch swaps the shared amount label for its own amount label
                // and ticket count. Neither of these is null-checked, so both must be assigned for
                // rows of this type. A used ticket count of 3 reads "x3".
                case RankType.Contribution:
                    if(amountLabelForDailyStar != null)
                        amountLabelForDailyStar.gameObject.SetActive(false);

                    starIcon.SetActive(false);
                    gemIcon.SetActive(false);
                    resourcesIcon.SetActive(false);
                    if(contributionIcon != null) {
                        contributionIcon.SetActive(true);
                    }
                    amountLabel.gameObject.SetActive(false);
                    contributionAmountLabel.gameObject.SetActive(true);
                    contributionAmountLabel.text = info.contributionAmount.ToString();
                    usedTicketCountLabel.text = "x" + info.usedTicketCount.ToString();
                    break;
            }
        }
        
        // Ranks of 0 or below leave the medal icon as it was. Rank 2 picks index 1, the silver
        // sprite. Rank 4 gives index 3, which is past the three names, so the icon is hidden.
        if(_guildUserInfo.rank > 0)
        {
            if ((_guildUserInfo.rank - 1) < MEDAL_SPRITE_NAME.Length)
            {
                rankIcon.gameObject.SetActive(true);
                rankIcon.spriteName = MEDAL_SPRITE_NAME[_guildUserInfo.rank - 1];
            }
            else
            {
                rankIcon.gameObject.SetActive(false);
            }
        }
        // The local player's row gets its own background color and no info button.
        if(_guildUserInfo.uid == Main.instance.myPlayerDataManager.userId)
        {
            infoButton.SetActive(false);
            userRankingListBackSprite.color = new Color(30f / 255f, 213f / 255f, 1f);
        }
        else
        {
            userRankingListBackSprite.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
            infoButton.SetActive(true);
            // The button's x is the nickname label's x, plus the button's own scaled width (its x
            // scale times its first child's x scale), plus the label's scaled text width. For
            // example, a label at x 10 with scale 1 and text width 120, and a button width of 20,
            // put the button at 150.
            float infoButtonSidePivot = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            float infoButtonPivot = nicknameLabel.transform.localPosition.x + infoButtonSidePivot + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
            infoButton.transform.localPosition = new Vector3(infoButtonPivot, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Visit handler given to the user info popup. arg is the uid set as visitButtonArg and is
    /// unboxed as a long, so it must arrive as a boxed long. The popup is dequeued right after the
    /// visit coroutine starts on this component.
    /// </summary>
    void OnClickVisitButtonInPopup(object arg) {
        StartCoroutine(Main.instance.currentController.OnClickFriendVisit((long)arg));
        PopupManager.instance.Dequeue();
    }

    void OnClickInfoButton() {
        if(_guildUserInfo != null) {
            UserInfoPopup.InitArguments initArguments = new UserInfoPopup.InitArguments();
            initArguments.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
            initArguments.visitButtonArg = _guildUserInfo.uid;
            PopupManager.instance.Enqueue<UserInfoPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
    }

    /// <summary>
    /// Closes the front popup; the argument is ignored.
    /// </summary>
    void CloseCurrentPopup(object needRefreshWindow) {
        PopupManager.instance.Dequeue();
    }
}
