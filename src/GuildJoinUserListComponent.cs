/*
 * Fills one row of the guild member list from a member's info and opens that member's info popup
 * on request. Init sets the labels, then takes one of two paths. It either marks the row as the
 * local player's (own background, no info button) and stops, or it places the info button after
 * the nickname and shows a ban image while the member's block time is still in the future. Both
 * click handlers read the info stored by Init.
 */
using UnityEngine;

public class GuildJoinUserListComponent : MonoBehaviour {
    public GameObject userBackgroundGo;
    public GameObject myBackgroundGo;

    public GameObject infoButton;
    public UILabel rankLabel;
    public UILabel changedRankLabel;
    public UILabel nicknameLabel;
    public UILabel levelLabel;
    public UILabel trophyLabel;
    public UILabel troopTakeCountLabel;
    public UILabel troopDonationCountLabel;
    public UILabel guildStatusLabel;
    public GameObject banImageGo;
    Player.Guild.GuildUserInfo _guildUserInfo;

    public void Init(Player.Guild.GuildUserInfo info) {
        _guildUserInfo = info;
        levelLabel.text = info.level.ToString();
        rankLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_Rank), _guildUserInfo.rank);
        changedRankLabel.text = _guildUserInfo.changedRank.ToString();
        // Names of eight or more characters are cut to eight plus "...", and the cut name is
        // written back into the info object itself. "Commander" (9 characters) becomes
        // "Commande...", and an exactly eight-character name also gets the suffix.
        if(_guildUserInfo.nickName.Length >= 8) {
            _guildUserInfo.nickName = _guildUserInfo.nickName.Substring(0, 8) + "...";
        }
        nicknameLabel.text = _guildUserInfo.nickName;
        guildStatusLabel.text = _guildUserInfo.guildStatus;
        trophyLabel.text = _guildUserInfo.trophy.ToString();
        troopTakeCountLabel.text = _guildUserInfo.troopTakeCount.ToString();
        troopDonationCountLabel.text = _guildUserInfo.troopDonationCount.ToString();

        if (Main.instance.myPlayerDataManager.playerData.userId == _guildUserInfo.uid)
        {
            infoButton.SetActive(false);
            myBackgroundGo.SetActive(true);
            userBackgroundGo.SetActive(false);
            // Returning here means the cache removal below only runs for other members' rows.
            return;
        }
        else
        {
            float infoButtonSidePivot = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            float infoButtonPivot = nicknameLabel.transform.localPosition.x + infoButtonSidePivot + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
            infoButton.transform.localPosition = new Vector3(infoButtonPivot, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
            infoButton.SetActive(true);
            myBackgroundGo.SetActive(false);
            userBackgroundGo.SetActive(true);
            // The block time is compared with the current server timestamp, so the ban image shows
            // only until the block expires.
            if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _guildUserInfo.blockTime) {
                banImageGo.SetActive(true);
            }
            else {
                banImageGo.SetActive(false);
            }
        }

        // When the local player is master, this member's cached user info is dropped.
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster) {
            Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(info.uid);
        }
    }

    void OnClickInfoButton()
    {
        // A blocked member triggers a five-second system message naming them, but the popup below
        // still opens.
        if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _guildUserInfo.blockTime) {
            string message = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_AccessLimit), _guildUserInfo.nickName);
            NguiController.instance.SystemMessage(message, 5f);
        }

        UserInfoPopup.InitArguments initArguments = new UserInfoPopup.InitArguments();
        initArguments.visitButtonArg = _guildUserInfo.uid;
        initArguments.visitUserButtonClickHandler = OnClickVisitButton;
        PopupManager.instance.Enqueue<UserInfoPopup>(initArguments, BasePopup.PopupType.NORMAL);
    }

    void OnClickVisitButton(object arg) {
        if(_guildUserInfo != null && Main.instance.currentController != null) {
            StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_guildUserInfo.uid));
        }
        PopupManager.instance.Dequeue();
    }
}
