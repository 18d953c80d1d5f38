/*
 * Fills one shared-replay chat row from a ReplayMsgInfo and its BattleLog: sender details,
 * message, post time, attack or defense target, destroyed rate, trophy change, enemy guild and
 * earned stars. Awake records the background and replay panel y positions, and Init shifts both
 * down when the message is taller than one line. For other players' replays it shows an info
 * button, whose popup can start a friend visit. It also shows a replay button while the log has
 * not expired, which shows a loading HUD and then leaves build or guild mode for replay mode with
 * the stored log.
 */
using UnityEngine;
using System.Collections;

public class ReplayComponent : MonoBehaviour
{
    public GameObject infoButton;
    public GameObject replayInfoGo;

    public UISprite userBackgroundImage;

    public UILabel targetGuideLabel;
    public UILabel targetUserNameLabel;

    public UITexture targetGuildIcon;
    public UILabel targetGuildNameLabel;
    public UILabel destroyedRateLabel;
    public UILabel changedTrophyLabel;

    public GameObject[] starsGo;

    public GameObject replayButton;

    public UILabel nicknameLabel;
    public UILabel messageLabel;
    public UILabel posttimeLabel;
    public UILabel levelLabel;

    public UILabel guildStatusLabel;

    private Player.Basic.BasicData.ReplayMsgInfo _chatInfo;
    private Player.BattleLog.BattleLog _battleLog;

    /// <summary>
    /// Starting y positions recorded in Awake; all shifts in Init are measured from these.
    /// </summary>
    private float defaultFrameY;
    private float defaultReplayY;

    private void Awake()
    {
        defaultFrameY = userBackgroundImage.transform.localPosition.y;
        defaultReplayY = replayInfoGo.transform.localPosition.y;
    }

    public void Init(Player.Basic.BasicData.ReplayMsgInfo info)
    {
        _chatInfo = info;
        _battleLog = _chatInfo.log;

        nicknameLabel.text = _chatInfo.userInfo.nickName;
        levelLabel.text = _chatInfo.userInfo.level.ToString();

        guildStatusLabel.text = "(" + _chatInfo.userInfo.guildStatus + ")";

        messageLabel.text =
            RenriVo.Base.RenriVoUtility.regEx.Replace(_chatInfo.msg ?? string.Empty, string.Empty);

        var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(
            JWWW.instance.serverTimestamp.GetDuration(_chatInfo.createdTime));

        // When the duration string is empty, the post time label keeps its previous text.
        if (!string.IsNullOrEmpty(remainingTime))
            posttimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime), remainingTime);

        // Own messages are detected here by nickname, while the button layout below compares user
        // ids.
        if (info.userInfo.nickName == Main.instance.myPlayerDataManager.playerData.basicData.nickname)
        {
            nicknameLabel.color = new Color(254 / 255.0f, 191 / 255.0f, 0 / 255.0f);
        }
        else
        {
            nicknameLabel.color = new Color(151.0f / 255.0f, 204.0f / 255.0f, 237.0f / 255.0f);
        }

        var height = messageLabel.transform.localScale.y * messageLabel.relativeSize.y;
        var maxSize = 30f;
        var lineHeight = 0f;

        // Messages taller than 30 units push the frame down by the overflow, e.g. height 50 moves
        // it 20 below its recorded y; shorter messages leave the frame where it is.
        if (height > maxSize)
        {
            lineHeight = height - maxSize;
            userBackgroundImage.transform.localPosition = new Vector3(userBackgroundImage.transform.localPosition.x,
                defaultFrameY - lineHeight,
                userBackgroundImage.transform.localPosition.z);
        }

        // The replay panel always moves by lineHeight, which stays 0 for short messages.
        var replayY = defaultReplayY - lineHeight;
        replayInfoGo.transform.localPosition = new Vector3(replayInfoGo.transform.localPosition.x, replayY,
            replayInfoGo.transform.localPosition.z);

        if (_battleLog.isDefenseLog)
            targetGuideLabel.text =
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType
                    .GuildJoinUserWindow_DefenceTarget);
        else
            targetGuideLabel.text =
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType
                    .GuildJoinUserWindow_AttackTarget);


        // Stores the sender's identity on the battle log that Exit later receives for replay mode.
        _battleLog.InitReplayUser(_chatInfo.userInfo.nickName, _chatInfo.userInfo.level, _chatInfo.userInfo.uid,
            _chatInfo.userInfo.guildUid, _chatInfo.userInfo.guildName, _chatInfo.userInfo.guildIconName);

        destroyedRateLabel.text = string.Format("{0}%", _battleLog.destroyedRate);
        targetUserNameLabel.text = _battleLog.enemyNickname;

        // Positive changes get a plus sign; zero and losses print as is, e.g. 15 shows +15 and -8
        // shows -8.
        if (_battleLog.acquiredTrophy > 0)
            changedTrophyLabel.text = "+" + _battleLog.acquiredTrophy.ToString();
        else
            changedTrophyLabel.text = _battleLog.acquiredTrophy.ToString();

        if (_battleLog.enemyGuildUid > 0)
        {
            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(targetGuildIcon,
                _battleLog.enemyGuildSymbol);
            targetGuildNameLabel.text = _battleLog.enemyGuildName;
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(targetGuildIcon,
                targetGuildNameLabel);
        }

        // Star i is shown when starsFromBattle exceeds i, so 2 stars lights the first two entries.
        for (var i = 0; i < starsGo.Length; i++)
        {
            starsGo[i].SetActive(_battleLog.starsFromBattle > i);
        }

        var infoWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;

        // For the player's own replay the info button is hidden, and the replay button is not set
        // in this branch.
        if (Main.instance.myPlayerDataManager.playerData.userId == _chatInfo.userInfo.uid)
        {
            infoButton.SetActive(false);

            var guildStatusWidth = nicknameLabel.transform.localPosition.x +
                                   nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10;
            guildStatusLabel.transform.localPosition = new Vector3(guildStatusWidth,
                guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);
        }
        else
        {
            var posX = nicknameLabel.transform.localPosition.x + infoWidth +
                       nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
            infoButton.transform.localPosition = new Vector3(posX, infoButton.transform.localPosition.y,
                infoButton.transform.localPosition.z);
            infoButton.SetActive(true);

            // Guild status sits 25 units right of the info button's new x.
            var guildStatusWidth = infoButton.transform.localPosition.x + 25;
            guildStatusLabel.transform.localPosition = new Vector3(guildStatusWidth,
                guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);

            guildStatusLabel.gameObject.SetActive(true);

            var remainSec = JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);
            // The replay is offered only while time remains before the log's expiration.
            if (remainSec > 0)
                replayButton.SetActive(true);
            else
                replayButton.SetActive(false);
        }
    }

    private void OnClickReplayButton()
    {
        StartCoroutine(MoveToReplayMode());
    }

    private IEnumerator MoveToReplayMode()
    {
        // Waits for the attack loading HUD to finish activating before leaving the current mode.
        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

        // Only build, guild and guild fort modes hand off to replay; in any other mode nothing
        // follows the loading HUD.
        if (Main.instance.gameMode == Main.GameModeType.BUILD)
            Main.instance.buildController.Exit(Main.GameModeType.REPLAY, _battleLog);
        else if (Main.instance.gameMode == Main.GameModeType.GUILD ||
                 Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            Main.instance.guildController.Exit(Main.GameModeType.REPLAY, _battleLog);
    }

    private void OnClickInfoButton()
    {
        var arg = new UserInfoPopup.InitArguments();
        arg.visitButtonArg = _chatInfo.userInfo.uid;
        arg.visitUserButtonClickHandler = OnClickVisitButton;
        PopupManager.instance.Enqueue<UserInfoPopup>(arg);
    }

    private void OnClickVisitButton(object arg)
    {
        // Visits the uid stored on this row; the popup's argument is not read.
        StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_chatInfo.userInfo.uid));
        PopupManager.instance.Dequeue();
    }
}
