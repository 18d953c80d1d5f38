/*
 * Renders one guild chat row from a BasicData.MsgInfo. Init picks which widgets are visible by
 * message type, writes the message text, post time and level, then places the background, info
 * button and guild status label from the measured label sizes. CHAT rows show the sender's text
 * with RenriVoUtility.regEx matches removed. HISTORY and the system types (role, handover, create,
 * join, leave, kickout, donate, guild war) are built from localization templates and the message's
 * optionData. Buttons open a user popup that can start a visit, or a yes/no confirm that on server
 * success stores the message as the guild notification and calls the handler given to Init.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
using Player.Basic;
using Player.Guild;
using UnityEngine;

public class ChatListComponent : MonoBehaviour
{
    public GameObject frameGo;
    public GameObject infoButton;
    public UISprite userBackgroundImage;
    public UISprite myBackgroundImage;
    public UILabel nicknameLabel;
    public UILabel messageLabel;
    public UILabel posttimeLabel;
    public UILabel levelLabel;
    public GameObject levelGo;
    public UILabel guildStatusLabel;
    public GameObject notifyButtonGo;
    public UILabel notifyTimeLabel;

    /// <summary>
    /// Message shown by this row. Init sets it, and every click handler reads it, so the handlers
    /// rely on Init having run.
    /// </summary>
    BasicData.MsgInfo _chatInfo;
    /// <summary>
    /// Handler passed to Init. It is called only after the notification request succeeds, and may
    /// be null.
    /// </summary>
    Action _creteNotifyHandler;

    /// <summary>
    /// Base y of the background. Awake replaces the -50 with the background's scene position, and
    /// Init offsets from this value by the message's extra height.
    /// </summary>
    float _defaultHeight = -50;

    private void Awake()
    {
        // Read once, so each Init call starts from the scene position rather than from an already
        // shifted one.
        _defaultHeight = userBackgroundImage.transform.localPosition.y;
    }

    public void Init(BasicData.MsgInfo info, Action creteNotifyHandler)
    {
        // Hide the sender widgets first. Only CHAT turns all four back on, HISTORY turns two back
        // on, and other types leave them to the layout step further down.
        this.nicknameLabel.gameObject.SetActive(false);
        this.levelGo.SetActive(false);
        this.infoButton.SetActive(false);
        this.guildStatusLabel.gameObject.SetActive(false);

        this._creteNotifyHandler = creteNotifyHandler;

        _chatInfo = info;

        if (_chatInfo.type == GuildMsgType.CHAT)
        {
            this.nicknameLabel.gameObject.SetActive(true);
            this.levelGo.SetActive(true);
            this.infoButton.SetActive(true);
            this.guildStatusLabel.gameObject.SetActive(true);

            this.nicknameLabel.text = _chatInfo.userInfo.nickName;
            this.levelLabel.text = _chatInfo.userInfo.level.ToString();
            this.guildStatusLabel.text = "(" + _chatInfo.userInfo.guildStatus + ")";
            // Removes every match of the shared regex from the raw text before it is displayed.
            this.messageLabel.text = RenriVoUtility.regEx.Replace(_chatInfo.msg, string.Empty);
        }
        else if (_chatInfo.type == GuildMsgType.HISTORY)
        {
            this.infoButton.SetActive(true);
            this.guildStatusLabel.gameObject.SetActive(true);
            // The text comes from setHistoryMessage, which maps the msg keyword to a template. The
            // nickname and level stay hidden.
            setHistoryMessage();
        }
        else
        {
            // Every other type is formatted in SetGuildMessage. A type that method doesn't handle
            // leaves messageLabel unchanged.
            SetGuildMessage();
        }
        
        // Post time is the duration since createdTime on the server clock, shortened to text. When
        // that text is empty, the label keeps whatever it showed before.
        string remainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(_chatInfo.createdTime));
        if (!string.IsNullOrEmpty(remainingTime))
        {
            posttimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_BattleTime), remainingTime);
        }

        // adjust background size
        float messageLength = messageLabel.transform.localScale.y * (messageLabel.relativeSize.y - 1);

        // messageLength is the label's height beyond one line: y scale times (relativeSize.y - 1).
        // A label with relativeSize.y 3 at scale 20 gives 40, and a single line gives 0. On the
        // player's own message, the level label shows the local player's current level and the
        // nickname turns gold; other senders get a light blue nickname.
        if (info.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId)
        {
            levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
            this.userBackgroundImage.gameObject.SetActive(true);
            nicknameLabel.color = new Color(0.99607843f, 0.7490196f, 0f);
        }
        else
        {
            this.userBackgroundImage.gameObject.SetActive(true);
            nicknameLabel.color = new Color(0.5921569f, 0.8f, 0.92941177f);
        }

        // Shifts the background down by the extra height, e.g. a base of -50 with 40 extra gives
        // -90.
        this.userBackgroundImage.transform.localPosition = new Vector3(0, _defaultHeight - messageLength, 0);

        // Gap reserved for the info button: its x scale times its first child's x scale.
        float spaceDistance = this.infoButton.transform.localScale.x * this.infoButton.transform.GetChild(0).localScale.x;

        // Own messages and every listed system type hide the info button, and the guild status
        // label starts 10 units past the nickname's right edge. Remaining rows place the info
        // button the gap's width after the nickname, and put the status label 25 units past the
        // button.
        if ( (Main.instance.myPlayerDataManager.playerData.userId == _chatInfo.userInfo.uid) || 
             (this._chatInfo.type == GuildMsgType.HISTORY) ||
             (this._chatInfo.type == GuildMsgType.ROLE) ||
             (this._chatInfo.type == GuildMsgType.HANDOVER) ||
             (this._chatInfo.type == GuildMsgType.CREATE) ||
             (this._chatInfo.type == GuildMsgType.JOIN) ||
             (this._chatInfo.type == GuildMsgType.LEAVE) ||
             (this._chatInfo.type == GuildMsgType.KICKOUT) ||
             (this._chatInfo.type == GuildMsgType.DONATE) ||
             (this._chatInfo.type == GuildMsgType.GUILDWAR) )
        {
            this.infoButton.SetActive(false);
            // The nickname's right edge is its x plus x scale times relativeSize.x. For example, x
            // 0, scale 20 and relativeSize.x 5 put the status label at 110.
            float guildStatusPosX = this.nicknameLabel.transform.localPosition.x + this.nicknameLabel.transform.localScale.x * this.nicknameLabel.relativeSize.x + 10f;
            this.guildStatusLabel.transform.localPosition = new Vector3(guildStatusPosX, this.guildStatusLabel.transform.localPosition.y, this.guildStatusLabel.transform.localPosition.z);
        }
        else
        {
            // Same right edge plus the gap, so the button follows the nickname whatever its
            // length.
            float posX = this.nicknameLabel.transform.localPosition.x + spaceDistance + this.nicknameLabel.transform.localScale.x * this.nicknameLabel.relativeSize.x;
            this.infoButton.transform.localPosition = new Vector3(posX, this.infoButton.transform.localPosition.y, this.infoButton.transform.localPosition.z);
            this.infoButton.SetActive(true);

            float guildStatusPosX = this.infoButton.transform.localPosition.x + 25f;
            this.guildStatusLabel.transform.localPosition = new Vector3(guildStatusPosX, this.guildStatusLabel.transform.localPosition.y, this.guildStatusLabel.transform.localPosition.z);
            this.guildStatusLabel.gameObject.SetActive(true);
        }

    }

    void OnClickInfoButton()
    {
        // Opens the user popup for the sender. OnClickVisitButton ignores the argument passed here
        // and reads the uid from _chatInfo again.
        UserInfoPopup.InitArguments _arguments = new UserInfoPopup.InitArguments();
        _arguments.visitButtonArg = _chatInfo.userInfo.uid;
        _arguments.visitUserButtonClickHandler = OnClickVisitButton;

        PopupManager.instance.Enqueue<UserInfoPopup>(_arguments, BasePopup.PopupType.NORMAL);
    }

    private void OnClickVisitButton(object arg)
    {
        // The visit coroutine runs on this row's MonoBehaviour, so it stops if the row is
        // destroyed. The top popup is closed right after starting it.
        StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_chatInfo.userInfo.uid));
        PopupManager.instance.Dequeue();
    }

    private void OnClickGuildInfoButton(object arg)
    {
        // The cast needs a boxed long. Only a positive id closes the popup and opens
        // GuildInfoWindow, and the window is given the sender's guildUid from _chatInfo, not the
        // argument.
        long guildUid = (long)arg;
        if (guildUid > 0)
        {
            PopupManager.instance.Dequeue();
            WindowManager.instance.PushWindow<GuildInfoWindow>(_chatInfo.userInfo.guildUid, true);
        }
    }

    void OnClickNotifyButton()
    {
        // Asks for confirmation before the message is posted as the guild notification.
        PopupManager.instance.ShowMessageYesNo(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle),
                                                LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpDesc),
                                                OnClickYesButton, OnClickNoButton, BasePopup.PopupType.NORMAL, true, false);
    }

    void OnClickUseGemButton(object obj)
    {
        // Unboxes the popup argument as an int and passes it to UseGem.
        Main.instance.myPlayerDataManager.playerData.basicData.UseGem((int)obj);
    }

    void OnClickYesButton(object obj)
    {
        // Message and id are stored locally before the request is sent, so they are already set
        // whatever the server answers.
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(_chatInfo.msg);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(_chatInfo.msg_oid);
        NetworkManager.instance.RequestNotificationUpdate(_chatInfo.msg_oid, _chatInfo.msg, DidOnClickYesButton);
    }

    void OnClickNoButton(object obj)
    {
        PopupManager.instance.Dequeue();
    }

    void DidOnClickYesButton(ServerErrorType errorType, object data)
    {
        // On error, the server error is shown and nothing else changes: the popup stays open and
        // the notify button stays visible.
        if (errorType != ServerErrorType.OK)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        // On success: record the event, hide this row's notify button, call the handler from Init
        // if there is one, then close the popup.
        FiveRocksManager.instance.TrackNotifyingGuildMessage();

        this.notifyButtonGo.SetActive(false);

        if (this._creteNotifyHandler != null)
            this._creteNotifyHandler();

        PopupManager.instance.Dequeue();
    }

    void DidOnClickUseGemButton(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.OK)
        {
            return;
        }

        // After a successful gem use, carries on as if yes had been chosen, which sends the
        // notification request.
        OnClickYesButton(null);
    }

    void ArrageContentsPosition(float amount)
    {
        // Moves the frame by half of amount, e.g. 40 raises it by 20.
        frameGo.transform.localPosition = new Vector3(frameGo.transform.localPosition.x, frameGo.transform.localPosition.y + amount / 2, frameGo.transform.localPosition.z);
    }

    void setHistoryMessage()
    {
        // Here msg holds a keyword. "join", "leave" and "kickout" fill the sender's nickname into
        // the template, "create" needs no argument, and any other keyword leaves the text
        // unchanged. Matching is case-sensitive.
        string locaizationKey = _chatInfo.msg;
        if (locaizationKey.Equals("join"))
        {
            this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_JoinOnlyPresident), this._chatInfo.userInfo.nickName);
        }
        else if (locaizationKey.Equals("leave"))
        {
            this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaveOnlyPresident), this._chatInfo.userInfo.nickName);
        }
        else if (locaizationKey.Equals("create"))
        {
            this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_CreateOnlyPresident));
        }
        else if (locaizationKey.Equals("kickout"))
        {
            this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_KickoutOnlyPresident), this._chatInfo.userInfo.nickName);
        }
    }

    void SetGuildMessage()
    {
        switch (_chatInfo.type)
        {
            case GuildMsgType.ROLE:
            {
                string username = string.Empty;
                string guildName = string.Empty;
                string newRoleString = string.Empty;

                // A missing optionData key falls back to an empty string. new_role becomes a role
                // type and then that role's localized text, which fills the third slot after
                // username and guild name.
                if (_chatInfo.optionData.ContainsKey("nickname"))
                {
                    username = _chatInfo.optionData.GetString("nickname");
                }

                if (_chatInfo.optionData.ContainsKey("guild_name"))
                {
                    guildName = _chatInfo.optionData.GetString("guild_name");
                }

                if (_chatInfo.optionData.ContainsKey("new_role"))
                {
                    newRoleString = _chatInfo.optionData.GetString("new_role");
                }
                
                GuildUserRoleType guilUserRoleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(newRoleString);
                string localizationKey = Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(guilUserRoleType);

                this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Guild_ChatMsgRoleChange), username, guildName, localizationKey);
                break;
            }    
            case GuildMsgType.HANDOVER:
            {
                string currentUserName = string.Empty;
                string guildName = string.Empty;
                string beforeUserName = string.Empty;

                if (_chatInfo.optionData.ContainsKey("cur_master_nickname"))
                {
                    currentUserName = _chatInfo.optionData.GetString("cur_master_nickname");
                }

                if (_chatInfo.optionData.ContainsKey("guild_name"))
                {
                    guildName = _chatInfo.optionData.GetString("guild_name");
                }

                if (_chatInfo.optionData.ContainsKey("old_master_nickname"))
                {
                    beforeUserName = _chatInfo.optionData.GetString("old_master_nickname");
                }

                // The template takes the current master, then the old master, then the guild name,
                // which is not the order the keys were read in.
                messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Guild_ChatMsgMasterHandOver), currentUserName, beforeUserName, guildName);
                break;
            } 
            case GuildMsgType.CREATE:
            {
                // CREATE, JOIN, LEAVE and KICKOUT use the same templates as the matching HISTORY
                // keywords in setHistoryMessage.
                messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_CreateOnlyPresident));
                break;
            } 
            case GuildMsgType.JOIN:
            {
                messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_JoinOnlyPresident), _chatInfo.userInfo.nickName);
                break;
            } 
            case GuildMsgType.LEAVE:
            {
                messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaveOnlyPresident), _chatInfo.userInfo.nickName);
                break;
            } 
            case GuildMsgType.KICKOUT:
            {
                messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_KickoutOnlyPresident), _chatInfo.userInfo.nickName);                
                break;
            } 
            case GuildMsgType.DONATE:
            {
                // donation_list is a list of dictionaries holding type and value. One entry uses
                // the one-resource template and two entries the two-resource template; zero
                // entries, or more than two, leave the text unchanged. A single GOLD entry of 1500
                // shows the gold string with 1,500.
                if (_chatInfo.optionData.ContainsKey("donation_list"))
                {
                    var donationObjectList = _chatInfo.optionData.GetObject("donation_list") as List<object>;

                    List<string> donationTypeList = new List<string>(donationObjectList.Count);
                    List<int> donationValueList = new List<int>(donationObjectList.Count);
                                        
                    foreach (var data in donationObjectList)
                    {
                        var dataDictionary = data as Dictionary<string, object>;
                        donationTypeList.Add(dataDictionary.GetString("type"));
                        donationValueList.Add(dataDictionary.GetInt("value"));
                    }

                    if (donationTypeList.Count == 1)
                    {
                        string resourceString = GetStringByResourceTypeAndValue(donationTypeList[0], donationValueList[0]);
                        this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_ResourceDonation1), this._chatInfo.userInfo.nickName, resourceString);
                    }
                    else if (donationTypeList.Count == 2)
                    {
                        string resourceString1 = GetStringByResourceTypeAndValue(donationTypeList[0], donationValueList[0]);
                        string resourceString2 = GetStringByResourceTypeAndValue(donationTypeList[1], donationValueList[1]);

                        this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_ResourceDonation2), this._chatInfo.userInfo.nickName, resourceString1, resourceString2);
                    }
                }
                break;
            } 
            case GuildMsgType.GUILDWAR: // guildwar
            {
                // Returns early and leaves the text unchanged when there is no optionData or no
                // parameter key.
                if (this._chatInfo.optionData == null || this._chatInfo.optionData.ContainsKey("parameter") == false)
                    return;

                var parameterObject = this._chatInfo.optionData.GetObject("parameter");

                // parameter is either a reward list or a member dictionary. A list joins every
                // reward string with no separator and fills the single slot of the template named
                // by msg.
                var resourceObjectList = parameterObject as List<object>;
                string resourceString = null;
                if (resourceObjectList != null)
                {
                    resourceString = string.Empty;
                    for (int i = 0; i < resourceObjectList.Count; ++i)
                    {
                        var data = resourceObjectList[i] as Dictionary<string, object>;
                        resourceString += this.GetStringByResourceTypeAndValue(data.GetString("reward_type"), data.GetInt("reward_value"));                        
                    }

                    this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(this._chatInfo.msg), 
                                                           resourceString);
                }
                else
                {
                    // A dictionary fills the template with the role's text (NEWBIE when role is
                    // absent), the nickname, and the protector names joined by commas, so [A, B,
                    // C] gives "A, B, C".
                    var memberInfo = parameterObject as Dictionary<string, object>;

                    if (memberInfo != null)
                    {
                        string nickname = string.Empty;                        
                        string protectedUserName = string.Empty;
                        
                        GuildUserRoleType guilWarStaticRoleType = GuildUserRoleType.NEWBIE;
                        if (memberInfo.ContainsKey("role"))
                        {
                            guilWarStaticRoleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(memberInfo.GetString("role"));
                        }

                        if (memberInfo.ContainsKey("nickname"))
                        {
                            nickname = memberInfo.GetString("nickname");
                        }

                        if (memberInfo.ContainsKey("protector"))
                        {
                            var resourceUserObjectList = memberInfo.GetObject("protector") as List<object>;
                            if (resourceUserObjectList != null && resourceUserObjectList.Count > 0)
                            {
                                protectedUserName += resourceUserObjectList[0] as string;
                                for (int i = 1; i < resourceUserObjectList.Count; ++i)
                                {
                                    protectedUserName += ", ";
                                    protectedUserName += resourceUserObjectList[i] as string;
                                }
                            }
                        }

                        this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(this._chatInfo.msg),
                                                               Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(guilWarStaticRoleType),                                                               
                                                               nickname,
                                                               protectedUserName);
                    }
                    else
                    {
                        // Anything else shows the msg template on its own, but only when msg is
                        // set.
                        if (this._chatInfo.msg != null)
                        {
                            this.messageLabel.text = string.Format(LocalizationTable.instance.GetString(this._chatInfo.msg));                                                               
                        }
                    }
                }
                break;
            } 
        }
    }

    private string GetStringByResourceTypeAndValue(string type, int value)
    {
        // The type is upper-cased, so matching ignores case. Only GOLD, NECTAR and GEM produce
        // text, and any other type returns an empty string. "#,0" groups digits with the current
        // culture's separator, so 1234567 shows as 1,234,567 where that separator is a comma.
        string resource = string.Empty;
        if (type.ToUpper().Equals("GOLD"))
        {
            resource = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Gold), value.ToString("#,0"));
        }
        else if (type.ToUpper().Equals("NECTAR"))
        {
            resource = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Nectar), value.ToString("#,0"));
        }
        else if (type.ToUpper().Equals("GEM"))
        {
            resource = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Gem), value.ToString("#,0"));
        }

        return resource;
    }
}
