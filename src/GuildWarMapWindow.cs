/*
 * Shows a guild-war battlefield map for either the player's own guild or the enemy guild, next to
 * a guild chat panel with a notice, a paid push notification and a leaderboard toggle. Init reads
 * the war phase and guild status, then enables or collapses the two tab colliders and opens one
 * side's map. The tab response handlers deserialize into GuildData, store the result in
 * currentGuildInfo and rebuild the protector and fort slot buttons from it. Update drives the
 * countdown labels, chat cache expiry, a phase-expiry reload that re-runs Init, and the recon
 * cooldown. Picking a slot and pressing recon fetches that target, snapshots the player's own
 * data, syncs logs, rereads troop data and leaves build mode for guild attack mode. Chat keeps the
 * last seen message id in PlayerPrefs and reuses row objects between rebuilds.
 */
using LocalizationSystem;
using Player;
using Player.Basic;
using Player.BanWords;
using Player.Guild;
using Player.Social;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Init and Close both call the BaseWindow version first and then apply this window's own state.
/// </summary>
public class GuildWarMapWindow : BaseWindow
{
  /// <summary>
  /// Each entry is expected to carry a GuildWarProtectorButton; InitGuildWarMap skips entries
  /// without one and matches the others to protector data by their slot.
  /// </summary>
  public GameObject[] protectorButtonGoList;
  /// <summary>
  /// Each entry is expected to carry a GuildWarFortButton, matched in InitGuildWarMap against the
  /// type of each fort info.
  /// </summary>
  public GameObject[] fortButtonGoList;
  public GameObject reconButtonGo;
  public GameObject allyInfoGo;
  public GameObject enemyInfoGo;
  public GameObject updateSlotGo;
  public GameObject enemyBattleInfo;
  /// <summary>
  /// Its BoxCollider is shrunk to zero to make the tab unclickable or set to 180x100x1 to enable
  /// it; OnClickSlotButton also reads its isChecked to tell whether the ally map is showing.
  /// </summary>
  public UICheckbox allyCheckBox;
  public UICheckbox enemyCheckBox;
  public UILabel updateTimeLeftLabel;
  public UILabel guildWarStatusLabel;
  public UILabel guildNameLabel;
  public UITexture guildMarkTexture;
  public UITexture allyGuildMarkTexture;
  public UILabel allyGuildNameLabel;
  public UILabel allyGuildPointLabel;
  public UITexture enemyGuildMarkTexture;
  public UILabel enemyGuildNameLabel;
  public UILabel enemyGuildPointLabel;
  public UILabel allyMedalCountLabel;
  public UILabel enemyMedalCountLabel;
  public UILabel allyNextModeTimeLeftLabel;
  public UILabel enemyNextModeTimeLeftLabel;
  public GameObject chatListGo;
  public GameObject chatNoticeGo;
  public GameObject chatListComponentPrefab;
  public GameObject replayChatListComponentPrefab;
  public GameObject guildNoticeBackgroundGo;
  public GameObject pushNotifyButton;
  public UITable guildChatListTable;
  public UILabel guildChatInputLabel;
  public UILabel noMessageExistLabel;
  public UILabel guildNoticeLabel;
  public UILabel guildNoticeButtonLabel;
  public GameObject guildWarResultFrameGo;
  public GameObject guildWarResultWinGo;
  public GameObject guildWarResultLoseGo;
  public UILabel resultWinGuildNameLabel;
  public UITexture resultWinGuildMarkTexture;
  public UILabel resultLoseGuildNameLabel;
  public UITexture resultLoseGuildMarkTexture;
  public GameObject guildwarRankingWindow;
  /// <summary>
  /// Previous and current slot selection, used to toggle checked states; InitBattlefieldInfo clears
  /// both whenever a map is rebuilt.
  /// </summary>
  private GuildWarBaseButton _oldSlotButton;
  private GuildWarBaseButton _curSlotButton;
  private bool _isChatListOn;
  private bool _isLeaderboardOn;
  private bool _isNoticeOn;
  /// <summary>
  /// Doubles as the "already running" guard and the loop condition of UpdateRemainingPushTime, so
  /// clearing it, as Close does, ends the loop at its next one-second tick.
  /// </summary>
  private bool _isStartCoroutine;
  /// <summary>
  /// Guard that keeps RefreshGuildChatList from sending overlapping requests; it is set before a
  /// request and cleared by successful responses or when the chat panel is opened.
  /// </summary>
  private bool _isChatRefreshing;
  /// <summary>
  /// Recomputed every frame by Update during the READY phase from the update cooltime;
  /// OnClickProtectorUpdateButton refuses to send while it is false.
  /// </summary>
  private bool _isProtectorUpdateAllowed;
  private bool _isMapRefreshing;
  private bool _isReconAllowed;
  /// <summary>
  /// Set only by its initializer and cleared after the first END-phase Init, so the win/lose frame
  /// is shown at most once per window instance.
  /// </summary>
  private bool _isResultShowAllowed = true;
  /// <summary>
  /// Seconds accumulated from Time.deltaTime while recon is blocked.
  /// </summary>
  private float _reconAllowTime;
  /// <summary>
  /// Base height of the notice background; the same 200 appears as a literal in
  /// CreateNotifyMessage, and 180 and 100 appear as the tab collider size in Init.
  /// </summary>
  private const float BACKGROUND_HEIGHT = 200f;
  private const float TAB_WIDTH = 180f;
  private const float TAB_HEIGHT = 100f;
  /// <summary>
  /// Replaced as a whole by each successful full chat list response; the msg_oid of its first entry
  /// is saved as MSG_OID for later news requests.
  /// </summary>
  private List<BasicData.MsgInfo> _guildChatList = new List<BasicData.MsgInfo>();
  /// <summary>
  /// Pool of chat row objects; after a rebuild it holds every child of the chat table, and
  /// GetChashedComponent removes each entry as it is reused.
  /// </summary>
  private List<GameObject> _chatComponentGoList = new List<GameObject>();
  private long _lastChatRefreshTime;
  /// <summary>
  /// Holds my guild's info or the enemy's, depending on which tab response arrived last; it is null
  /// until the first response, which keeps Update from reading its timers.
  /// </summary>
  private GuildInfo currentGuildInfo;
  /// <summary>
  /// Filled by ResponseGuildWarVisitData with PLAYER_DATA and ENEMY_DATA and handed to
  /// buildController.Exit when switching to guild attack mode.
  /// </summary>
  private Dictionary<string, object> _enemyDataDic = new Dictionary<string, object>();

  /// <summary>
  /// Runs on open and again after a phase-expiry reload; each branch ends by calling a tab handler,
  /// whose network response fills the map.
  /// </summary>
  public override void Init(object windowInitArg)
  {
    base.Init(windowInitArg);
    // Clearing _isMapRefreshing here is what ends a reload cycle: the ally response re-runs Init
    // only while the flag is still true.
    this._isProtectorUpdateAllowed = false;
    this._isMapRefreshing = false;
    this._isReconAllowed = true;
    this._reconAllowTime = 0.0f;
    // Hidden by default; only the END branch can show it again.
    this.guildWarResultFrameGo.SetActive(false);
    GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
    GuildWarStatus guildWarStatus;
    GuildWarGuildStatus guildWarGuildStatus;
    // Phase and status come from the player data manager when no guild info of either side has
    // been loaded yet, otherwise from my guild's info, or from the enemy's when only that one
    // exists.
    if (guildData.myGuildInfo == null && guildData.enemyGuildInfo == null)
    {
      guildWarStatus = Main.instance.myPlayerDataManager.guildWarStatus;
      guildWarGuildStatus = Main.instance.myPlayerDataManager.guildWarGuildStatus;
    }
    else if (guildData.myGuildInfo != null)
    {
      guildWarStatus = guildData.myGuildInfo.guildWarStatus;
      guildWarGuildStatus = guildData.myGuildInfo.guildWarGuildStatus;
    }
    else
    {
      guildWarStatus = guildData.enemyGuildInfo.guildWarStatus;
      guildWarGuildStatus = guildData.enemyGuildInfo.guildWarGuildStatus;
    }
    switch (guildWarStatus)
    {
      case GuildWarStatus.NONE:
        // A zero-size collider stops the tab checkboxes from taking clicks, so the player stays on
        // the ally map for this phase.
        this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.OnClickAllyGuildMapTabButton();
        break;
      case GuildWarStatus.REGISTER:
        this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.OnClickAllyGuildMapTabButton();
        break;
      case GuildWarStatus.READY:
        if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.OnClickAllyGuildMapTabButton();
          break;
        }
        else if (guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          // When matching failed, a one-button popup is queued whose button just dequeues it, and
          // the ally map is still opened behind it.
          OneButtonPopup.InitArguments initArg = new OneButtonPopup.InitArguments()
          {
            titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_MatchingFailTitle),
            descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_MatchingFailDesc),
            resourceType = BasePopup.ResourceType.NONE,
            buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm),
            buttonClickHandler = param => PopupManager.instance.Dequeue(),
            buttonArg = null
          };
          PopupManager.instance.Enqueue<OneButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
          this.OnClickAllyGuildMapTabButton();
          break;
        }
        else
        {
          // A matched guild in READY can switch between tabs but starts on its own map.
          this.allyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.enemyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.OnClickAllyGuildMapTabButton();
          break;
        }
      case GuildWarStatus.WAR1:
      case GuildWarStatus.WAR2:
        if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.OnClickAllyGuildMapTabButton();
          break;
        }
        else if (guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          OneButtonPopup.InitArguments initArg = new OneButtonPopup.InitArguments()
          {
            titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_MatchingFailTitle),
            descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_MatchingFailDesc),
            resourceType = BasePopup.ResourceType.NONE,
            buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm),
            buttonClickHandler = param => PopupManager.instance.Dequeue(),
            buttonArg = null
          };
          PopupManager.instance.Enqueue<OneButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
          this.OnClickAllyGuildMapTabButton();
          break;
        }
        else
        {
          // During WAR1 and WAR2 a matched guild lands on the enemy map, where recon targets are
          // found.
          this.allyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.enemyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.OnClickEnemyGuildMapTabButton();
          break;
        }
      case GuildWarStatus.SCORING:
        // For other statuses the collider sizes are not touched here and keep whatever size they
        // already have.
        if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED || guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        }
        this.OnClickAllyGuildMapTabButton();
        break;
      case GuildWarStatus.END:
        if (this._isResultShowAllowed)
        {
          // The frame is shown only for WINNER or LOSER, and only one of the win and lose
          // sub-objects is active; any other status leaves the frame hidden.
          bool flag = guildWarStatus == GuildWarStatus.END && (guildWarGuildStatus == GuildWarGuildStatus.WINNER || guildWarGuildStatus == GuildWarGuildStatus.LOSER);
          this.guildWarResultFrameGo.SetActive(flag);
          this.guildWarResultWinGo.SetActive(guildWarGuildStatus == GuildWarGuildStatus.WINNER);
          this.guildWarResultLoseGo.SetActive(guildWarGuildStatus == GuildWarGuildStatus.LOSER);
          this._isResultShowAllowed = false;
        }
        // Both the win and the lose frame get the player's own guild name and logo, looked up by
        // guildSymbol in the social logo table, so whichever frame is active shows them.
        BasicData basicData = Main.instance.myPlayerDataManager.playerData.basicData;
        GuildLogoTable table;
        SocialTable.instance.guildLogoTables.TryGetValue(basicData.guildSymbol, out table);
        if (table.logoTexture != null)
        {
          this.resultWinGuildNameLabel.text = basicData.guildName;
          this.resultWinGuildMarkTexture.mainTexture = table.logoTexture;
          this.resultLoseGuildNameLabel.text = basicData.guildName;
          this.resultLoseGuildMarkTexture.mainTexture = table.logoTexture;
        }
        // After the war ended, guilds that took no part get disabled tabs and guilds that fought
        // get both tabs enabled; both cases open the ally map.
        if (guildWarGuildStatus == GuildWarGuildStatus.NONE || guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED || guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
          this.OnClickAllyGuildMapTabButton();
          break;
        }
        else
        {
          this.allyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.enemyCheckBox.GetComponent<BoxCollider>().size = new Vector3(180f, 100f, 1f);
          this.OnClickAllyGuildMapTabButton();
          break;
        }
      // TRUCE treats every guild the same way: tabs disabled and ally map opened.
      case GuildWarStatus.TRUCE:
        this.allyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.enemyCheckBox.GetComponent<BoxCollider>().size = Vector3.zero;
        this.OnClickAllyGuildMapTabButton();
        break;
    }
  }

  /// <summary>
  /// Clearing _isStartCoroutine makes a running push countdown exit at its next tick; the chat
  /// panel is hidden so it starts closed on the next open.
  /// </summary>
  public override void Close()
  {
    base.Close();
    this._isStartCoroutine = false;
    this._isChatListOn = false;
    this.chatListGo.SetActive(false);
  }

  /// <summary>
  /// Clears the slot selection and the chat, leaderboard and notice toggle flags and hides the
  /// update-slot panel, so a selection made on one map does not carry into the next rebuild.
  /// </summary>
  private void InitBattlefieldInfo(GuildInfo guildInfo)
  {
    this._oldSlotButton = null;
    this._curSlotButton = null;
    this._isChatListOn = false;
    this._isLeaderboardOn = false;
    this._isNoticeOn = false;
    this.updateSlotGo.SetActive(false);
  }

  /// <summary>
  /// Works in two passes per button kind: every button is first reset with null data, then each
  /// info entry is given to every button whose slot matches it. Buttons with no matching entry stay
  /// in the reset state, and if two entries share a slot the later one wins because Init runs
  /// again. A null guildInfo leaves the buttons as they are.
  /// </summary>
  private void InitGuildWarMap(GuildInfo guildInfo)
  {
    if (guildInfo == null)
      return;
    List<GuildProtectorInfo> protectorInfoList = guildInfo.protectorInfoList;
    // First pass: blank every protector button so slots emptied since the last load do not keep
    // old data.
    for (int index = 0; index < this.protectorButtonGoList.Length; ++index)
    {
      GuildWarProtectorButton component = this.protectorButtonGoList[index].GetComponent<GuildWarProtectorButton>();
      if (component != null)
        component.Init((object) null, guildInfo);
    }
    // Second pass: for example, an entry for one slot re-inits only the button whose slot field
    // equals it; the cost is entries times buttons GetComponent calls.
    for (int index1 = 0; index1 < protectorInfoList.Count; ++index1)
    {
      for (int index2 = 0; index2 < this.protectorButtonGoList.Length; ++index2)
      {
        GuildWarProtectorButton component = this.protectorButtonGoList[index2].GetComponent<GuildWarProtectorButton>();
        if (component != null && component.slot == protectorInfoList[index1].slot)
          component.Init((object) protectorInfoList[index1], guildInfo);
      }
    }
    List<GuildFortInfo> fortInfoList = guildInfo.fortInfoList;
    for (int index = 0; index < this.fortButtonGoList.Length; ++index)
    {
      GuildWarFortButton component = this.fortButtonGoList[index].GetComponent<GuildWarFortButton>();
      if (component != null)
        component.Init((object) null, guildInfo);
    }
    // Forts are matched by the info's type against the button's slot field rather than by a slot
    // number.
    for (int index1 = 0; index1 < fortInfoList.Count; ++index1)
    {
      for (int index2 = 0; index2 < this.fortButtonGoList.Length; ++index2)
      {
        GuildWarFortButton component = this.fortButtonGoList[index2].GetComponent<GuildWarFortButton>();
        if (component != null && component.slot == fortInfoList[index1].type)
          component.Init((object) fortInfoList[index1], guildInfo);
      }
    }
  }

  private void Update()
  {
    // Refreshes only while the chat panel is visible, the chat connection time is set, and the
    // current server time has passed connection time plus the caching time; RefreshGuildChatList
    // then checks the elapsed time again before sending.
    if (this.chatListGo.activeSelf && Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0L && JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0L)
      this.RefreshGuildChatList();
    if (this.currentGuildInfo != null)
    {
      // Protector slots can be updated only in READY; a positive time left until updateCooltime
      // shows a countdown and blocks the update, and zero or less shows the update label and
      // allows it.
      if (this.currentGuildInfo.guildWarStatus == GuildWarStatus.READY)
      {
        long durationTime = this.currentGuildInfo.updateCooltime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        if (durationTime > 0L)
        {
          this.updateTimeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(durationTime);
          this._isProtectorUpdateAllowed = false;
        }
        else
        {
          this.updateTimeLeftLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_UpdateSlot);
          this._isProtectorUpdateAllowed = true;
        }
      }
      // The same countdown to the next phase feeds both the ally and the enemy header labels.
      long nextModeDurationTime = this.currentGuildInfo.nextGuildWarStateUpdateTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
      string remainingTimeToString = JWWW.instance.serverTimestamp.GetRemainingTimeToString(nextModeDurationTime);
      this.allyNextModeTimeLeftLabel.text = remainingTimeToString;
      this.enemyNextModeTimeLeftLabel.text = remainingTimeToString;
      // _isMapRefreshing makes this fire once per expiry. It stays true while the ally reload runs
      // and is cleared when Init runs again for the new phase, or by an enemy-map response.
      if (!this._isMapRefreshing && nextModeDurationTime <= 0L)
      {
        this._isMapRefreshing = true;
        this.OnClickAllyGuildMapTabButton();
      }
    }
    // Recon is blocked for a little over 5 seconds of frame time after _isReconAllowed is cleared.
    // The recon button clears it, and the cooldown code here sets it again.
    if (this._isReconAllowed)
      return;
    // Example: at 60 frames per second the cooldown ends after about 301 frames, the first frame
    // where the sum passes 5.0, and then the timer resets to zero.
    this._reconAllowTime += Time.deltaTime;
    if ((double) this._reconAllowTime <= 5.0)
      return;
    this._isReconAllowed = true;
    this._reconAllowTime = 0.0f;
  }

  /// <summary>
  /// Rebuilds the chat table from _guildChatList, reusing pooled rows where a pooled object has the
  /// needed component and instantiating the matching prefab otherwise. The notice is refreshed
  /// first, whether or not the list is empty.
  /// </summary>
  private void CreateChatList()
  {
    this.CreateNotifyMessage();
    // An empty list only shows the no-message label and empties the pool list; no rows are laid
    // out.
    if (this._guildChatList.Count == 0)
    {
      this.noMessageExistLabel.gameObject.SetActive(true);
      this._chatComponentGoList.Clear();
    }
    else
    {
      this.noMessageExistLabel.gameObject.SetActive(false);
      // Only the first CHAT message that belongs to this user, and only while the user is guild
      // master, is checked for the notify button. Later messages by the same user never show it.
      bool flag = true;
      for (int index = 0; index < this._guildChatList.Count; ++index)
      {
        GameObject gameObject = null;
        switch (this._guildChatList[index].type)
        {
          case GuildMsgType.CHAT:
          case GuildMsgType.ROLE:
          case GuildMsgType.HANDOVER:
          case GuildMsgType.CREATE:
          case GuildMsgType.JOIN:
          case GuildMsgType.LEAVE:
          case GuildMsgType.KICKOUT:
          case GuildMsgType.DONATE:
            // A pooled row comes back already active and out of the pool; with no pooled row a new
            // one is made from the chat prefab.
            ChatListComponent chatComponent = this.GetChashedComponent<ChatListComponent>();
            if (chatComponent == null)
            {
              gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) this.chatListComponentPrefab) as GameObject;
              chatComponent = gameObject.GetComponent<ChatListComponent>();
            }
            // CreateNotifyMessage is passed in so a row can refresh the notice area after it
            // changes the notice.
            chatComponent.Init(this._guildChatList[index], new Action(this.CreateNotifyMessage));
            chatComponent.transform.parent = this.guildChatListTable.transform;
            chatComponent.transform.localPosition = Vector3.zero;
            chatComponent.transform.localScale = Vector3.one;
            // Every row is renamed with its list index, so names follow the order of
            // _guildChatList.
            chatComponent.name = string.Format("{0}_ChatListComponent", index);
            chatComponent.notifyButtonGo.SetActive(false);
            if (this._guildChatList[index].type == GuildMsgType.CHAT && flag && (this._guildChatList[index].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId && Main.instance.myPlayerDataManager.playerData.basicData.isMaster))
            {
              flag = false;
              // The notify button appears only when this message is not already the current
              // notice, compared by msg_oid against notifyOid.
              if (this._guildChatList[index].msg_oid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
              {
                chatComponent.notifyButtonGo.SetActive(true);
                continue;
              }
              continue;
            }
            else
              continue;
          // HISTORY entries use the same chat row prefab but never show a notify button.
          case GuildMsgType.HISTORY:
            ChatListComponent historyComponent = this.GetChashedComponent<ChatListComponent>();
            if (historyComponent == null)
            {
              gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) this.chatListComponentPrefab) as GameObject;
              historyComponent = gameObject.GetComponent<ChatListComponent>();
            }
            historyComponent.Init(this._guildChatList[index], new Action(this.CreateNotifyMessage));
            historyComponent.transform.parent = this.guildChatListTable.transform;
            historyComponent.transform.localPosition = Vector3.zero;
            historyComponent.transform.localScale = Vector3.one;
            historyComponent.name = string.Format("{0}_ChatListComponent", index);
            historyComponent.notifyButtonGo.SetActive(false);
            continue;
          // BATTLELOG entries use the replay prefab, and the cast requires such entries to be
          // ReplayMsgInfo instances.
          case GuildMsgType.BATTLELOG:
            ReplayComponent replayComponent = this.GetChashedComponent<ReplayComponent>();
            if (replayComponent == null)
            {
              gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) this.replayChatListComponentPrefab) as GameObject;
              replayComponent = gameObject.GetComponent<ReplayComponent>();
            }
            replayComponent.Init((BasicData.ReplayMsgInfo) this._guildChatList[index]);
            replayComponent.transform.parent = this.guildChatListTable.transform;
            replayComponent.transform.localPosition = Vector3.zero;
            replayComponent.transform.localScale = Vector3.one;
            replayComponent.name = string.Format("{0}_ChatListComponent", index);
            continue;
          // HERO and unlisted message types produce no row.
          case GuildMsgType.HERO:
            continue;
          default:
            continue;
        }
      }
      // Pooled rows not reused in this rebuild are deactivated, then the pool is rebuilt from
      // every child of the table, active or not, so the next rebuild can reuse them all.
      for (int index = 0; index < this._chatComponentGoList.Count; ++index)
        this._chatComponentGoList[index].SetActive(false);
      this._chatComponentGoList.Clear();
      for (int index = 0; index < this.guildChatListTable.transform.childCount; ++index)
        this._chatComponentGoList.Add(this.guildChatListTable.transform.GetChild(index).gameObject);
      // Reposition lays the rows out after they have been parented and named.
      this.guildChatListTable.Reposition();
      this.guildChatListTable.transform.localPosition = new Vector3(this.guildChatListTable.transform.localPosition.x, this.guildChatListTable.transform.localPosition.y, this.guildChatListTable.transform.localPosition.z);
    }
  }

  /// <summary>
  /// Public so chat rows can call it back. With no notice message it shows the default text at the
  /// base height of 200 and hides the push button. Otherwise the background height grows by the
  /// label's relative height times its maximum font size, and the push button is shown to the
  /// master only. Example: relativeSize.y 3 and maxFontSize 24 give 200 + 72 = 272.
  /// </summary>
  public void CreateNotifyMessage()
  {
    if (string.IsNullOrEmpty(Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage))
    {
      this.guildNoticeLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_DefaultValue);
      this.guildNoticeBackgroundGo.transform.localScale = new Vector3(this.guildNoticeBackgroundGo.transform.localScale.x, 200f, this.guildNoticeBackgroundGo.transform.localScale.z);
      this.pushNotifyButton.gameObject.SetActive(false);
    }
    else
    {
      this.guildNoticeLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage;
      this.guildNoticeBackgroundGo.transform.localScale = new Vector3(this.guildNoticeBackgroundGo.transform.localScale.x, 200f + this.guildNoticeLabel.relativeSize.y * this.guildNoticeLabel.maxFontSize, this.guildNoticeBackgroundGo.transform.localScale.z);
      this.pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
    }
  }

  /// <summary>
  /// Returns the first pooled object that has a T component, after activating it and removing it
  /// from the pool, or null when no pooled object has one. Because it returns right after Remove,
  /// changing the list does not affect the loop.
  /// </summary>
  private T GetChashedComponent<T>() where T : Component
  {
    T obj = default (T);
    for (int index = 0; index < this._chatComponentGoList.Count; ++index)
    {
      obj = this._chatComponentGoList[index].GetComponent<T>();
      if ((UnityEngine.Object) obj != (UnityEngine.Object) null)
      {
        obj.gameObject.SetActive(true);
        this._chatComponentGoList.Remove(obj.gameObject);
        return obj;
      }
    }
    return obj;
  }

  /// <summary>
  /// Asks for the full chat list when the connection time is zero. Otherwise, once more than the
  /// caching time has passed since the connection time, it asks only for news after the MSG_OID
  /// stored in PlayerPrefs, and sends nothing when that key is empty.
  /// </summary>
  private void RefreshGuildChatList()
  {
    if (this._isChatRefreshing)
      return;
    if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0L)
    {
      this._isChatRefreshing = true;
      NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, new JWWW.DelegateCallbackObjectData(this.ResponseGuildChatList));
    }
    else
    {
      long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
      if (duration > ConfigDataTable.instance.chatListCachingTime)
      {
        this._isChatRefreshing = true;
        string msgOid = PlayerPrefs.GetString("MSG_OID");
        if (!string.IsNullOrEmpty(msgOid))
        {
          Dictionary<string, object> parameter = new Dictionary<string, object>();
          parameter.Add("msg_oid", msgOid);
          parameter.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
          NetworkManager.instance.RequestChatNews(parameter, new JWWW.DelegateCallbackObjectData(this.ResponseChatNews));
        }
      }
    }
    // Recorded on every call that passes the guard, even when no request was sent.
    this._lastChatRefreshTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
  }

  /// <summary>
  /// A GuildNotInMember error starts the membership check through RefreshMyGuildData; other errors
  /// show the server message.
  /// </summary>
  private void ResponseGuildChatList(ServerErrorType errorType, object data)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      if (errorType == ServerErrorType.GuildNotInMember)
        this.RefreshMyGuildData();
      else
        NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    }
    else
    {
      // The first message's oid is persisted as MSG_OID, the anchor for later news requests, and
      // the build HUD's new-message indicator is reset with 0.
      this._guildChatList = data as List<BasicData.MsgInfo>;
      if (this._guildChatList.Count > 0)
      {
        string holderOid = this._guildChatList[0].msg_oid;
        PlayerPrefs.SetString("MSG_OID", holderOid);
        PlayerPrefs.Save();
        if (NguiController.instance.buildHud != null)
          NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(0);
      }
      else
      {
        // An empty list clears both the stored MSG_OID and the notice oid, so nothing stale is
        // used as an anchor.
        PlayerPrefs.SetString("MSG_OID", string.Empty);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
        PlayerPrefs.Save();
      }
      this._isChatRefreshing = false;
      // Restarting the connection time makes Update wait a full caching period before the next
      // refresh.
      Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
      this.CreateChatList();
    }
  }

  /// <summary>
  /// On success the cache clock restarts. The notice id and message are replaced only when no
  /// NOTIFY_OID is stored locally and the server's notify_id differs from it. A positive
  /// new_msg_count triggers a full list request, which replaces the list and rebuilds the table.
  /// </summary>
  private void ResponseChatNews(ServerErrorType errorType, object data)
  {
    if (errorType != ServerErrorType.SUCCESS)
      return;
    this._isChatRefreshing = false;
    Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
    Dictionary<string, object> dictionary = data as Dictionary<string, object>;
    int newMsgCount = dictionary.GetInt<string, object>("new_msg_count");
    string storedNotifyOid = PlayerPrefs.GetString("NOTIFY_OID");
    if (string.IsNullOrEmpty(storedNotifyOid))
    {
      string notifyId = dictionary.GetString<string, object>("notify_id");
      if (storedNotifyOid != notifyId)
      {
        string notifyMessage = dictionary.GetString<string, object>("notify_message");
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(notifyId);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(notifyMessage);
      }
    }
    if (newMsgCount <= 0)
      return;
    NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, new JWWW.DelegateCallbackObjectData(this.ResponseGuildChatList));
  }

  /// <summary>
  /// Rereads player data and then runs CheckBanUser, which either handles removal from the guild or
  /// goes on to refresh the chat.
  /// </summary>
  private void RefreshMyGuildData()
  {
    NetworkManager.instance.RequestReadSelect(new JWWW.DelegateCallbackDictionary(this.ResponseReadSelect));
  }

  private void ResponseReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
  {
    if (errorType != ServerErrorType.SUCCESS)
      return;
    // Only the basicData part of the response is applied, and only when it is present.
    Dictionary<string, object> dictionary = dic.GetObject<string, object>("basicData") as Dictionary<string, object>;
    if (dictionary != null)
      Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(dictionary);
    this.CheckBanUser();
  }

  /// <summary>
  /// A guildUid of zero or less means the player is no longer in a guild. If a guild hall is
  /// cached, the guild UI and war effect are removed and the stored message and notice ids are
  /// cleared. Donation data is always reset, the ban message is shown, and every window is popped,
  /// this one included. Otherwise the chat refresh goes on.
  /// </summary>
  private void CheckBanUser()
  {
    if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0L)
    {
      if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
      {
        NguiController.instance.RemoveUIGuildInfo();
        NguiController.instance.RemoveGuildWarEffect();
        PlayerPrefs.SetString("MSG_OID", string.Empty);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
        PlayerPrefs.Save();
      }
      Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();
      NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5f);
      WindowManager.instance.PopAllWindow();
    }
    else
      this.RefreshGuildChatList();
  }

  /// <summary>
  /// The request goes out first and the tab UI switches at once; the map itself is filled only when
  /// ResponseGuildWarBattlefieldAlly arrives. Recon and chat are hidden on the ally side.
  /// </summary>
  private void OnClickAllyGuildMapTabButton()
  {
    GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
    NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarBattlefieldAlly));
    this.allyCheckBox.isChecked = true;
    this.enemyCheckBox.isChecked = false;
    this.allyInfoGo.SetActive(true);
    this.enemyInfoGo.SetActive(false);
    this.reconButtonGo.SetActive(false);
    this.chatListGo.SetActive(false);
  }

  /// <summary>
  /// Loads my guild's battlefield into GuildData, marks the view as my guild, and sets the header
  /// and the localized phase label. Then it rebuilds the slots. During a phase-expiry reload Init
  /// runs once more: it clears _isMapRefreshing and opens a tab again, and that second response
  /// stops here.
  /// </summary>
  private void ResponseGuildWarBattlefieldAlly(ServerErrorType errorType, Dictionary<string, object> dic)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    }
    else
    {
      GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
      guildData.DeserializeBattlefieldAlly(dic);
      Main.instance.myPlayerDataManager.isMyGuild = true;
      this.currentGuildInfo = guildData.myGuildInfo;
      this.guildNameLabel.text = this.currentGuildInfo.guildName;
      this.guildMarkTexture.mainTexture = this.currentGuildInfo.guildSymbolTexture;
      switch (this.currentGuildInfo.guildWarStatus)
      {
        case GuildWarStatus.NONE:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_None);
          break;
        case GuildWarStatus.REGISTER:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Register);
          break;
        case GuildWarStatus.READY:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Ready);
          break;
        case GuildWarStatus.WAR1:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_War1);
          break;
        case GuildWarStatus.WAR2:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_War2);
          break;
        case GuildWarStatus.SCORING:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Scoring);
          break;
        case GuildWarStatus.END:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_End);
          break;
        case GuildWarStatus.TRUCE:
          this.guildWarStatusLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Truce);
          break;
      }
      this.InitBattlefieldInfo(this.currentGuildInfo);
      this.InitGuildWarMap(this.currentGuildInfo);
      if (!this._isMapRefreshing)
        return;
      this.Init((object) null);
    }
  }

  /// <summary>
  /// Same pattern as the ally tab, except that the chat panel is left as it is.
  /// </summary>
  private void OnClickEnemyGuildMapTabButton()
  {
    GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
    NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarBattlefieldEnemy));
    this.allyCheckBox.isChecked = false;
    this.enemyCheckBox.isChecked = true;
    this.allyInfoGo.SetActive(false);
    this.enemyInfoGo.SetActive(true);
    this.reconButtonGo.SetActive(false);
  }

  /// <summary>
  /// The header shows both sides. My guild's logo comes from the social logo table by guildSymbol,
  /// and its score and cycle from myGuildInfo. The enemy's logo, name, score and cycle come from
  /// the enemy info. Scores use "#,##0", so 1234567 shows as "1,234,567", and cycles show as "x3".
  /// Battle info is visible only in WAR1, WAR2 and END. Clearing _isMapRefreshing also ends a
  /// reload cycle.
  /// </summary>
  private void ResponseGuildWarBattlefieldEnemy(ServerErrorType errorType, Dictionary<string, object> dic)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    }
    else
    {
      BasicData basicData = Main.instance.myPlayerDataManager.playerData.basicData;
      GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;
      guildData.DeserializeBattlefieldEnemy(dic);
      Main.instance.myPlayerDataManager.isMyGuild = false;
      this.currentGuildInfo = guildData.enemyGuildInfo;
      GuildLogoTable table;
      SocialTable.instance.guildLogoTables.TryGetValue(basicData.guildSymbol, out table);
      this.allyGuildMarkTexture.mainTexture = table.logoTexture;
      this.allyGuildNameLabel.text = basicData.guildName;
      this.allyGuildPointLabel.text = guildData.myGuildInfo.guildWarScore.ToString("#,##0");
      this.allyMedalCountLabel.text = "x" + guildData.myGuildInfo.guildWarCycle;
      this.enemyGuildMarkTexture.mainTexture = this.currentGuildInfo.guildSymbolTexture;
      this.enemyGuildNameLabel.text = this.currentGuildInfo.guildName;
      this.enemyGuildPointLabel.text = this.currentGuildInfo.guildWarScore.ToString("#,##0");
      this.enemyMedalCountLabel.text = "x" + this.currentGuildInfo.guildWarCycle;
      bool flag = this.currentGuildInfo.guildWarStatus == GuildWarStatus.WAR1 || this.currentGuildInfo.guildWarStatus == GuildWarStatus.WAR2 || this.currentGuildInfo.guildWarStatus == GuildWarStatus.END;
      this.enemyBattleInfo.SetActive(flag);
      this.updateSlotGo.SetActive(false);
      this.InitBattlefieldInfo(this.currentGuildInfo);
      this.InitGuildWarMap(this.currentGuildInfo);
      this._isMapRefreshing = false;
    }
  }

  /// <summary>
  /// Needs a selected slot and an expired cooldown, and starts the five-second cooldown before
  /// sending. The attack controller's town type and protector slot are reset to NONE and its guild
  /// id is set to the guild currently shown, then one target field is filled from the selected
  /// button. A selected button of any other kind sends nothing.
  /// </summary>
  private void OnClickReconButton()
  {
    if (!(this._curSlotButton != null) || !this._isReconAllowed)
      return;
    this._isReconAllowed = false;
    Main.instance.guildAttackController.guildTownType = GuildTownType.NONE;
    Main.instance.guildAttackController.guildProtectorSlot = ProtectorSlot.NONE;
    Main.instance.guildAttackController.guildUid = this.currentGuildInfo.guildUid;
    if (this._curSlotButton is GuildWarFortButton)
    {
      GuildTownType slot = (this._curSlotButton as GuildWarFortButton).slot;
      Main.instance.guildAttackController.guildTownType = slot;
      NetworkManager.instance.RequestVisitGuildWarPort(Main.instance.guildAttackController.guildUid, slot, new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarVisitData));
    }
    else
    {
      if (!(this._curSlotButton is GuildWarProtectorButton))
        return;
      // A protector target is identified by the slot in its info, sent as an int.
      GuildProtectorInfo protectorInfo = (this._curSlotButton as GuildWarProtectorButton).protectorInfo;
      Main.instance.guildAttackController.guildProtectorSlot = protectorInfo.slot;
      NetworkManager.instance.RequestVisitGuildWarProtector(Main.instance.guildAttackController.guildUid, (int) protectorInfo.slot, new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarVisitData));
    }
  }

  /// <summary>
  /// Builds the attack payload. The player's own data is snapshotted first so it can be restored,
  /// then the enemy data is added. The loading HUD is shown and the timers are cleared, and the
  /// action logs are synced before troop data is reread.
  /// </summary>
  private void ResponseGuildWarVisitData(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    }
    else
    {
      this._enemyDataDic.Clear();
      Main.instance.buildController.SaveMyTempPlayerData();
      this._enemyDataDic.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
      this._enemyDataDic.Add("ENEMY_DATA", playerDataDic);
      this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
      TimerManager.instance.Clear();
      Main.instance.myPlayerDataManager.SyncActionLogData(new JWWW.DelegateCallback(this.RequestPartialReadTroopData), true, false, true);
    }
  }

  /// <summary>
  /// Asks the server for only the troopData part of the player data.
  /// </summary>
  private void RequestPartialReadTroopData(JWWW.WWWItem p_item)
  {
    List<string> partialPlayerData = new List<string>();
    partialPlayerData.Add("troopData");
    NetworkManager.instance.RequestPartialRead(new JWWW.DelegateCallbackDictionary(this.ResponsePartialReadTroopData), partialPlayerData);
  }

  private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
  {
    // On failure the error is shown and the town is rebuilt from the snapshot saved with the visit
    // data, which takes the loading HUD down; the mode is not switched.
    if (errorType != ServerErrorType.SUCCESS)
    {
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
      Main.instance.buildController.Activate(Main.instance.buildController.tempMyPlayerDataDic);
      return;
    }
    // Fresh troop data replaces the troopData entry of the saved snapshot before build mode is
    // left for GUILD_ATTACK with the payload built on visit.
    Main.instance.buildController.ChangeMyTempPlayerData("troopData", paritialPlayerData["troopData"]);
    Main.instance.buildController.Exit(Main.GameModeType.GUILD_ATTACK, this._enemyDataDic);
  }

  /// <summary>
  /// Called by the slot buttons. Clicking the checked button again deselects it and hides recon,
  /// and also the update panel for a protector. Any other click unchecks the previous button and
  /// checks the new one. A protector shows the update panel only in READY, for a guild-war
  /// protector on its own slot, and shows recon when a protector is placed. A fort shows recon when
  /// it is unlocked or when the ally tab is checked. Example: a locked fort gets recon on the ally
  /// map but not on the enemy map.
  /// </summary>
  public void OnClickSlotButton(GuildWarBaseButton slotButton)
  {
    bool flag = true;
    this._oldSlotButton = this._curSlotButton;
    this._curSlotButton = slotButton;
    if (this._oldSlotButton == this._curSlotButton && this._curSlotButton.isChecked)
    {
      this._curSlotButton.ChangeButtonState(false);
      this.reconButtonGo.SetActive(false);
      GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
      if (protectorButton != null)
        this.updateSlotGo.SetActive(false);
    }
    else
    {
      if (this._oldSlotButton != null)
        this._oldSlotButton.ChangeButtonState(false);
      if (this._curSlotButton != null)
      {
        this._curSlotButton.ChangeButtonState(true);
        if (this._curSlotButton is GuildWarProtectorButton)
        {
          GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
          if (protectorButton != null)
          {
            this.updateSlotGo.SetActive(this.currentGuildInfo.guildWarStatus == GuildWarStatus.READY && this.currentGuildInfo.isGuildWarProtector && protectorButton.isMine);
            this.reconButtonGo.SetActive(protectorButton.isPlaced);
          }
        }
        else if (this._curSlotButton is GuildWarFortButton)
        {
          GuildWarFortButton guildWarFortButton = this._curSlotButton as GuildWarFortButton;
          if (guildWarFortButton != null)
          {
            this.updateSlotGo.SetActive(false);
            this.reconButtonGo.SetActive(!guildWarFortButton.isLock || this.allyCheckBox.isChecked == flag);
          }
        }
      }
    }
  }

  /// <summary>
  /// The same conditions as the update panel, plus the READY cooldown tracked in Update.
  /// </summary>
  private void OnClickProtectorUpdateButton()
  {
    GuildWarProtectorButton slotButton = this._curSlotButton as GuildWarProtectorButton;
    if (!(slotButton != null) || !this.currentGuildInfo.isGuildWarProtector || (!slotButton.isMine || !this._isProtectorUpdateAllowed))
      return;
    NetworkManager.instance.RequestGuildWarProtectorUpdate(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarProtectorUpdate));
  }

  /// <summary>
  /// Success shows a fixed system message for five seconds.
  /// </summary>
  private void ResponseGuildWarProtectorUpdate(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
  {
    if (errorType != ServerErrorType.SUCCESS)
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    else
      NguiController.instance.SystemMessage("업데이트 완료 !!!", 5f);
  }

  /// <summary>
  /// Opening chat closes the leaderboard first. When the panel opens and the notice Animator
  /// exists, the notice is snapped to its "off" end state and the input gets the guide text. The
  /// notice opens when the stored NOTIFY_OID differs from the current one, and the new id is
  /// stored. Then the refresh guard is cleared, the push countdown is started if it is not running,
  /// and both connection times are reset before the chat and guild data are reread. Without an
  /// Animator none of this runs.
  /// </summary>
  private void OnClickChatButton()
  {
    if (this._isLeaderboardOn)
    {
      this._isLeaderboardOn = false;
      this.guildwarRankingWindow.SetActive(this._isLeaderboardOn);
    }
    this._isChatListOn = !this._isChatListOn;
    this.chatListGo.SetActive(this._isChatListOn);
    if (!this._isChatListOn)
      return;
    Animator component = this.chatNoticeGo.GetComponent<Animator>();
    if (component == null)
      return;
    component.Play("off", 0, 1f);
    this.guildChatInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
    if (PlayerPrefs.HasKey("NOTIFY_OID"))
    {
      string oid = PlayerPrefs.GetString("NOTIFY_OID");
      if (oid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
      {
        PlayerPrefs.SetString("NOTIFY_OID", Main.instance.myPlayerDataManager.playerData.basicData.notifyOid);
        component.SetTrigger("on");
        this._isNoticeOn = true;
      }
    }
    this._isChatRefreshing = false;
    if (!this._isStartCoroutine)
      this.StartCoroutine(this.UpdateRemainingPushTime());
    Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
    Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
    this.RefreshGuildChatList();
    this.RefreshMyGuildData();
  }

  /// <summary>
  /// On failure the push button is hidden. On success the server's push_cooltime becomes the new
  /// cooldown, the gem use is tracked, and the countdown starts.
  /// </summary>
  private void ResponseGuildNotifyPush(ServerErrorType errorType, object data)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      this.pushNotifyButton.gameObject.SetActive(false);
    }
    else
    {
      Dictionary<string, object> dictionary = data as Dictionary<string, object>;
      Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(dictionary.GetLong<string, object>("push_cooltime"));
      FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);
      this.StartCoroutine(this.UpdateRemainingPushTime());
    }
  }

  /// <summary>
  /// For a non-master the push button is hidden and the loop is skipped. For a master the label is
  /// updated once a second, so the first update comes one second after start. When no time is left
  /// the label switches to the push text and the loop ends.
  /// </summary>
  private IEnumerator UpdateRemainingPushTime()
  {
    this._isStartCoroutine = true;
    if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
    {
      this.pushNotifyButton.gameObject.SetActive(true);
    }
    else
    {
      this.pushNotifyButton.gameObject.SetActive(false);
      this._isStartCoroutine = false;
    }
    while (this._isStartCoroutine)
    {
      yield return new WaitForSeconds(1f);
      long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
      if (remainingTime > 0L)
      {
        this.guildNoticeButtonLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);
      }
      else
      {
        this._isStartCoroutine = false;
        this.guildNoticeButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);
      }
    }
  }

  /// <summary>
  /// Hides the chat panel and clears its toggle.
  /// </summary>
  private void OnClickChatCloseButton()
  {
    this._isChatListOn = false;
    this.chatListGo.SetActive(this._isChatListOn);
  }

  /// <summary>
  /// Empty or whitespace-only input, or input still equal to the guide text, is rejected with the
  /// guide message. Otherwise ban words are filtered and newlines become spaces, so "hi\nall" is
  /// sent as "hi all", with msg_type "chat" taken from the lowercased enum name.
  /// </summary>
  private void OnClickMessageSendButton()
  {
    if (string.IsNullOrEmpty(this.guildChatInputLabel.text.Trim()) || string.Equals(this.guildChatInputLabel.text, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide)))
    {
      NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide), 5f);
    }
    else
    {
      string inputString = this.guildChatInputLabel.text;
      string filteredMsg = BanWordsTable.instance.FilterBanMsg(inputString);
      string chatMsg = filteredMsg.Replace("\n", " ");
      Dictionary<string, object> parameter = new Dictionary<string, object>();
      parameter.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
      parameter.Add("msg_text", chatMsg);
      parameter.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());
      NetworkManager.instance.RequestGuildChatSend(parameter, new JWWW.DelegateCallbackObjectData(this.ResponseMessageSend));
    }
  }

  /// <summary>
  /// Errors are handled as in the chat list response. Success resets the connection time, restores
  /// the guide text and refreshes the list so the new message appears.
  /// </summary>
  private void ResponseMessageSend(ServerErrorType errorType, object data)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      if (errorType == ServerErrorType.GuildNotInMember)
        this.RefreshMyGuildData();
      else
        NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
    }
    else
    {
      Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
      this.guildChatInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
      this.RefreshGuildChatList();
    }
  }

  /// <summary>
  /// Plays "off" or "on" according to _isNoticeOn and then flips it; with no Animator the flag is
  /// left unchanged.
  /// </summary>
  private void OnClickNoticeButton()
  {
    Animator component = this.chatNoticeGo.GetComponent<Animator>();
    if (component == null)
      return;
    if (this._isNoticeOn)
      component.SetTrigger("off");
    else
      component.SetTrigger("on");
    this._isNoticeOn = !this._isNoticeOn;
  }

  /// <summary>
  /// During the cooldown only a system message is shown. Otherwise a two-button popup asks for
  /// confirmation, and its first button's text is the gem cost number from the config table.
  /// </summary>
  private void OnClickPushSendButton()
  {
    long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
    if (remainingTime > 0L)
      NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5f);
    else
      PopupManager.instance.Enqueue<TwoButtonPopup>(new TwoButtonPopup.InitArguments()
      {
        resourceType = BasePopup.ResourceType.GEM,
        titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle),
        descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc),
        firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(this.OnClickYesButton),
        firstButtonText = string.Empty + ConfigDataTable.instance.guildPushGem,
        secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(this.OnClickNoButton),
        secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo)
      }, BasePopup.PopupType.NORMAL);
  }

  /// <summary>
  /// The push request is sent and the popup closed only when UseGem succeeds; otherwise the
  /// need-gem message appears and the popup stays open.
  /// </summary>
  private void OnClickYesButton(object obj)
  {
    if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
    {
      NetworkManager.instance.RequestGuildNotifyPush(new JWWW.DelegateCallbackObjectData(this.ResponseGuildNotifyPush));
      PopupManager.instance.Dequeue();
    }
    else
      NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
  }

  private void OnClickNoButton(object obj)
  {
    PopupManager.instance.Dequeue();
  }

  /// <summary>
  /// _isResultShowAllowed stays false, so a later Init of this window does not show the result
  /// frame again.
  /// </summary>
  private void OnClickGuildWarResultOkButton()
  {
    this.guildWarResultFrameGo.SetActive(false);
  }

  /// <summary>
  /// The chat panel and the leaderboard are mutually exclusive: opening either closes the other.
  /// </summary>
  private void OnClickLeaderBoardButton()
  {
    if (this._isChatListOn)
    {
      this._isChatListOn = false;
      this.chatListGo.SetActive(this._isChatListOn);
    }
    this._isLeaderboardOn = !this._isLeaderboardOn;
    this.guildwarRankingWindow.SetActive(this._isLeaderboardOn);
  }

  /// <summary>
  /// Pops this window through the window manager, with no arguments.
  /// </summary>
  private void OnClickCloseButton()
  {
    WindowManager.instance.PopWindow((object[]) null);
  }
}
