/*
 * Fills one row of the guild town leaderboard for a member. The row shows rank, a medal, nickname,
 * level, role and one amount chosen by RankType, and it is tinted differently when the member is
 * the current player. Init writes the given rank back into the member's GuildUserInfo, and the
 * info button handler later uses that object for the profile popup. Several labels are checked for
 * null, while the icons, the rank label and the background sprite are used without checks.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using Beebyte.Obfuscator;
using Player.Guild;

namespace RenriVo.GUI.Components
{
    public class GuildDonationRankingListComponent : MonoBehaviour
    {
        /// <summary>
        /// Selects which amount and which icon the row shows: star, gem, resource or contribution
        /// totals.
        /// </summary>
        [SkipAttribute]
        public enum RankType
        {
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
        
        private GuildUserInfo _guildUserInfo;

        /// <summary>
        /// Medal sprites for ranks 1 to 3, indexed by rank minus one.
        /// </summary>
        readonly string[] MEDAL_SPRITE_NAME = new string[]
        {
            "Levelup_Medal_Gold",
            "Levelup_Medal_Silver",
            "Levelup_Medal_Copper"
        };

        public void Init(GuildTownLeaderBoardWindow.GuildTownUserRankingData info, int rank, RankType type)
        {
            _guildUserInfo = info.info;
            // Overwrites the rank held in the passed-in info object with the position given here.
            _guildUserInfo.rank = rank;

            // Stays NEWBIE when there is no position label, and in that case the daily star
            // maximum is shown as 0.
            GuildUserRoleType roleType = GuildUserRoleType.NEWBIE;

            if (positionNameLabel != null)
            {
                positionNameLabel.text = _guildUserInfo.guildStatus;
                roleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_guildUserInfo.guildStatus);
            }
            if (levelLabel != null)
            {
                levelLabel.text = _guildUserInfo.level.ToString();
            }
            // 순위가 5자리를 초과하면 순위가 표기되지 않도록 한다.
            if (_guildUserInfo.rank.ToString().Length > 5)
            {
                rankLabel.gameObject.SetActive(false);
            }
            else
            {
                rankLabel.gameObject.SetActive(true);
                rankLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), _guildUserInfo.rank);
            }
            if (nicknameLabel != null)
            {
                nicknameLabel.text = _guildUserInfo.nickName;
            }
            // The whole amount section is skipped when amountLabel is missing, which leaves all of
            // the icons as they were.
            if (amountLabel != null)
            {
                switch (type)
                {
                    case RankType.Star:
                        if (amountLabelForDailyStar != null)
                        {
                            amountLabelForDailyStar.gameObject.SetActive(true);
                        }
                        amountLabel.text = info.starAmount.ToString();
                        if (amountLabelForDailyStar != null)
                        {
                            // The daily text shows today's star amount and the daily limit. The
                            // limit is forced to 0 for NEWBIE members.
                            amountLabelForDailyStar.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownLeaderBoard_DailyDonation), info.dailyStarAmount, roleType == GuildUserRoleType.NEWBIE ? 0 : info.maxDailyStarAmount);
                        }
                        starIcon.SetActive(true);
                        amountLabel.gameObject.SetActive(true);
                        gemIcon.SetActive(false);
                        resourcesIcon.SetActive(false);
                        if (contributionIcon != null)
                        {
                            contributionIcon.SetActive(false);
                        }
                        break;
                    case RankType.Gem:
                        if (amountLabelForDailyStar != null)
                        {
                            amountLabelForDailyStar.gameObject.SetActive(false);
                        }
                        amountLabel.text = info.gemAmount.ToString();
                        starIcon.SetActive(false);
                        gemIcon.SetActive(true);
                        amountLabel.gameObject.SetActive(true);
                        resourcesIcon.SetActive(false);
                        if (contributionIcon != null)
                        {
                            contributionIcon.SetActive(false);
                        }
                        break;
                    case RankType.Resources:
                        if (amountLabelForDailyStar != null)
                        {
                            amountLabelForDailyStar.gameObject.SetActive(false);
                        }
                        amountLabel.text = info.resourceAmount.ToString();
                        starIcon.SetActive(false);
                        gemIcon.SetActive(false);
                        resourcesIcon.SetActive(true);
                        amountLabel.gameObject.SetActive(true);
                        if (contributionIcon != null)
                        {
                            contributionIcon.SetActive(false);
                        }
                        break;
                    // Contribution rows hide the plain amount and show the contribution total plus
                    // the used ticket count, for example x3. These two labels are not checked for
                    // null.
                    case RankType.Contribution:
                        if (amountLabelForDailyStar != null)
                        {
                            amountLabelForDailyStar.gameObject.SetActive(false);
                        }
                        starIcon.SetActive(false);
                        gemIcon.SetActive(false);
                        resourcesIcon.SetActive(false);
                        if (contributionIcon != null)
                        {
                            contributionIcon.SetActive(true);
                        }
                        amountLabel.gameObject.SetActive(false);
                        contributionAmountLabel.gameObject.SetActive(true);
                        contributionAmountLabel.text = info.contributionAmount.ToString();
                        usedTicketCountLabel.text = "x" + info.usedTicketCount.ToString();
                        break;
                }
            }

            // Rank 1 uses index 0 and rank 3 uses index 2. Rank 4 and beyond hide the medal, and a
            // rank of 0 or less leaves the medal icon as it was.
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

            // The current player's own row gets no info button and a different tint.
            if (_guildUserInfo.uid == Main.instance.myPlayerDataManager.userId)
            {
                infoButton.SetActive(false);
                userRankingListBackSprite.color = new Color(30 / 255f, 213 / 255f, 255 / 255f);
            }
            else
            {
                userRankingListBackSprite.color = new Color(210 / 255f, 214 / 255f, 217 / 255f);
                infoButton.SetActive(true);

                // Info button X is the nickname start plus the button width plus the rendered
                // nickname width. For example, start 100, width 30 and a nickname 80 units wide
                // give an X of 210.
                float width = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
                float x = nicknameLabel.transform.localPosition.x + width + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;

                infoButton.transform.localPosition = new Vector3(x, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
            }
        }

        [SkipRename]
        void OnClickVisitButtonInPopup(object arg)
        {
            // The popup passes the member's uid as its argument. It is cast to long for the visit,
            // and then the popup is closed.
            StartCoroutine(Main.instance.currentController.OnClickFriendVisit((long)arg));

            PopupManager.instance.Dequeue();
        }

        [SkipRename]
        void OnClickInfoButton()
        {
            // The popup opens only once Init has stored a member. Its visit button calls
            // OnClickVisitButtonInPopup with that member's uid.
            if (_guildUserInfo != null)
            {
                GUI.Popup.UserInfoPopup.InitArguments args = new GUI.Popup.UserInfoPopup.InitArguments();
                args.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
                args.visitButtonArg = _guildUserInfo.uid;
                GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.UserInfoPopup>(args, GUI.BaseSystem.BasePopup.PopupType.NORMAL);
            }
        }
        
        /// <summary>
        /// Closes the top popup. Its argument is not read.
        /// </summary>
        void CloseCurrentPopup(object needRefreshWindow)
        {
            PopupManager.instance.Dequeue();
        }
    }
}
