/*
 * Fills one global chat row from a ChattingUserMsg. The row is either a channel-change notice on
 * its own label, or a user message with nickname, level, post time and guild info, with the
 * background shifted down to fit multi-line text. Awake records the background's starting y before
 * any Init, and every Init places the background relative to that value. Tapping the user area
 * opens a UserInfoPopup for other players. That popup's visit button starts a friend visit through
 * the current controller and then closes the popup.
 */
#region

using System;
using RenriVo.Base;
using UnityEngine;

#endregion

public class GlobalChattingComponent : MonoBehaviour
{
    public GameObject UserInfoGo;
    public UISprite userBackgroundImage;
    public UISprite myBackgroundImage;
    public UILabel nicknameLabel;
    public UILabel messageLabel;
    public UILabel messageChannelLabel;
    public UILabel posttimeLabel;
    public UILabel levelLabel;
    public GameObject levelGo;

    public GameObject guildInfoGo;
    public UILabel guildnameLabel;
    public UITexture guildSymbol;

    private GlobalChattingWindow.ChattingUserMsg _chatInfo;
    /// <summary>
    /// Replaced in Awake by the background's own starting y, which every Init measures from.
    /// </summary>
    private float _defaultHeight = -50;

    private void Awake()
    {
        _defaultHeight = userBackgroundImage.transform.localPosition.y;
    }

    public void Init(GlobalChattingWindow.ChattingUserMsg info)
    {
        // Channel-change rows show only the notice text; _chatInfo is not assigned on this path,
        // so OnClickUserInfo keeps whatever it held before.
        if (info.isChangeChannel)
        {
            messageChannelLabel.text = info.message;
            messageChannelLabel.gameObject.SetActive(true);
            UserInfoGo.SetActive(false);
            guildInfoGo.SetActive(false);
        }
        else
        {
            messageChannelLabel.gameObject.SetActive(false);
            UserInfoGo.SetActive(true);
            guildInfoGo.SetActive(true);

            nicknameLabel.gameObject.SetActive(false);
            levelGo.SetActive(false);

            _chatInfo = info;

            nicknameLabel.gameObject.SetActive(true);
            levelGo.SetActive(true);

            nicknameLabel.text = _chatInfo.userInfo.nickname;
            levelLabel.text = _chatInfo.userInfo.level.ToString();

            // A null message becomes an empty string before the shared regex strips its matches.
            messageLabel.text =
                RenriVoUtility.regEx.Replace(_chatInfo.message ?? string.Empty, string.Empty);

            var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(
                JWWW.instance.serverTimestamp.GetDuration(_chatInfo.created_ts));
            // When the duration string comes back empty, the same localized format is filled with
            // 0 instead.
            if (!string.IsNullOrEmpty(remainingTime))
                posttimeLabel.text = string.Format(
                    LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime),
                    remainingTime);
            else
                posttimeLabel.text = string.Format(
                    LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime),
                    0);


            // Extra height beyond one line of text: e.g. scale y 20 and relativeSize y 3 gives 20
            // * 2 = 40, so the background drops 40 below its recorded y.
            var height = messageLabel.transform.localScale.y * (messageLabel.relativeSize.y - 1);
            if (_chatInfo.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId)
            {
                // For the local player, the level shown comes from local player data rather than
                // the message payload.
                levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
                userBackgroundImage.gameObject.SetActive(true);
                nicknameLabel.color = new Color(254 / 255.0f, 191 / 255.0f, 0 / 255.0f);
            }
            else
            {
                userBackgroundImage.gameObject.SetActive(true);
                nicknameLabel.color = new Color(151.0f / 255.0f, 204.0f / 255.0f, 237.0f / 255.0f);
            }

            userBackgroundImage.transform.localPosition = new Vector3(0, _defaultHeight - height, 0);

            // Guild info starts 10 units to the right of the nickname's rendered width.
            var guildInfoWidth = nicknameLabel.transform.localPosition.x +
                                 nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10;
            guildInfoGo.transform.localPosition = new Vector3(guildInfoWidth, guildInfoGo.transform.localPosition.y,
                guildInfoGo.transform.localPosition.z);

            if (_chatInfo.userInfo.guild_uid > 0)
            {
                var guildName = _chatInfo.userInfo.guild_name;
                // Names longer than 12 characters are cut to the first 12 plus an ellipsis, so a
                // 15-character name shows 12 characters and "...".
                if (guildName.Length > 12) guildName = guildName.Substring(0, 12) + "...";

                guildnameLabel.text = guildName;
                Main.instance.myPlayerDataManager.playerData.basicData
                    .OutGuildTextureImage(guildSymbol, _chatInfo.userInfo.guild_symbol);
            }
            else
            {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
            }
        }
    }

    public void OnClickUserInfo()
    {
        // Does nothing for rows never given user info, or for the player's own messages.
        if (_chatInfo == null || _chatInfo.userInfo == null) return;

        if (_chatInfo.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId)
            return;

        var arg = new UserInfoPopup.InitArguments();
        arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
        arg.visitButtonArg = _chatInfo.userInfo.uid;
        arg.isOpenedChattingWindow = true;
        PopupManager.instance.Enqueue<UserInfoPopup>(arg);
    }

    /// <summary>
    /// arg is the uid placed in visitButtonArg by OnClickUserInfo and is cast back to long here.
    /// </summary>
    private void OnClickVisitButtonInPopup(object arg)
    {
        // 방문
        StartCoroutine(Main.instance.currentController.OnClickFriendVisit((long) arg));
        PopupManager.instance.Dequeue();
        return;
    }
}
