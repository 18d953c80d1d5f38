/*
 * Shows a six-tab leaderboard window: a personal trophy ranking in world or local scope, the guild
 * ranking, the guild war ranking, the hero score ranking, and the daily win and daily plunder
 * rankings. A tab click hides the other tabs, then either rebuilds its grid from the cached list
 * or asks NetworkManager for fresh data, naming a callback of this class. Each callback turns the
 * response dictionary into a list, stamps a connected time on the player's basic data, and
 * rebuilds the grid. Countdown labels are refreshed by InvokeRepeating, using end times that the
 * callbacks store in shared fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using UnityEngine;


/// <summary>
/// Init is the entry point; it opens the starting tab, and that tab's click handler starts the
/// first fetch. Close stops the guild countdown ticker before the window goes away.
/// </summary>
public class GuildLeaderBoardWindow : BaseWindow
{
    /// <summary>
    /// Offset subtracted from the daily period end sent by the server. While the current server
    /// time is earlier than end minus this offset, the daily countdowns target that earlier moment
    /// and show the reward-time guide text instead of the plain remaining-time text.
    /// </summary>
    const long DailyRankingReward_CheckTime = 75600000L; // 21시간

    /// <summary>
    /// Each tab click handler writes its value into _cachedArguments.tabType, so the arguments
    /// object always holds the tab last opened. Init switches on this value to choose the starting
    /// tab.
    /// </summary>
    public enum TabType
    {
        USER_RANKING,
        GUILD_RANKING,
        GUILDWAR_RANKING,
        HERO_RANKING,
        DAILY_WIN,
        DAILY_PLUNDER
    }
    
    /// <summary>
    /// Argument object that Init expects. Any other argument, including null, makes Init create a
    /// fresh instance, whose tabType defaults to USER_RANKING, the first enum value.
    /// </summary>
    public class InitArguments
    {
        public TabType tabType;
    }

    public GameObject            helpButton;
    public UICheckbox            userRankingTabButton;
    public UICheckbox            GuildRankingTabButton;
    public UICheckbox            GuildWarRankingTabButton;
    public UICheckbox            heroRankingTabButton;
    public UICheckbox            starRankingTabButton;
    public UICheckbox            resourceRankingTabButton;
    public GameObject            userRankingTab;
    public GameObject            guildRankingTab;
    public GameObject            guildWarRankingTab;
    public GameObject            heroRankingTab;
    public GameObject            starRankingTab;
    public GameObject            resourceRankingTab;
    /// <summary>
    /// SwitchButtonState toggles these two buttons in opposite directions, so the button for the
    /// scope already on screen is disabled and only the other scope can be picked.
    /// </summary>
    public UIImageButton         worldRankingButton;
    public UIImageButton         localRankingButton;
    
    // 유저 랭킹
    public GameObject            myRankingListComponent;
    /// <summary>
    /// Row prefab; CreateUserRankingList clones it once for each of the first ten entries. The
    /// own-rank row above it is an existing object that is only re-initialised.
    /// </summary>
    public GameObject            userRankingListComponent;
    public UIPanel               shortUserRankingListPanel;
    /// <summary>
    /// Grid shared by the world and the local scope; whichever list was built last also sets
    /// _currentRankingDataList, which this grid's item handler reads.
    /// </summary>
    public UICircularContents    userRankingListGrid;
    /// <summary>
    /// Shown only for the APPSTORE_GLOBAL and GOOGLE_GLOBAL market types, by SetGameCenterUI, which
    /// also picks the icon sprite.
    /// </summary>
    public GameObject            gameCenterObj;
    public UISprite              gameCenterImg;
    public UISprite              gameCenterBtnImg;        
    public UILabel               gameCenterBtnLbl;
    
    // 길드 랭킹
    public GameObject            frameWithMyRank;
    /// <summary>
    /// Exactly one of the two frames is active, chosen by guild membership (guildUid &gt; 0).
    /// CreateGuildRankingList reads frameWithMyRank.activeSelf to decide which grid receives the
    /// rows.
    /// </summary>
    public GameObject            frameWithoutMyRank;
    public GameObject            myGuildRankingListComponent;
    public UILabel               myGuildRankingPercentage;
    public GameObject            guildRankingListComponent;
    
    /// <summary>
    /// One grid per frame. Only the grid in the active frame is cleared and refilled, so the other
    /// grid keeps whatever rows it last held.
    /// </summary>
    public UICircularContents    guildRankingListGridWithMyGuild;
    public UICircularContents    guildRankingListGridWithoutMyGuild;
    
    /// <summary>
    /// Written by both the guild and the guild war callbacks, and every second by
    /// RefreshRemainingTimeForGuildRanking, all from the shared _guildTournamentEndTime.
    /// </summary>
    public UILabel               guildTournamentRemainTime;
    // 길드 연맹 랭킹
    public GameObject            guildWarFrameWithMyRank;
    public GameObject            guildWarFrameWithoutMyRank;
    public GameObject            myGuildWarRankingListComponent;
    public GameObject            guildWarRankingListComponent;
    
    /// <summary>
    /// These war grids mirror the guild tab pair and are selected in the same way by the activeSelf
    /// of guildWarFrameWithMyRank.
    /// </summary>
    public UICircularContents    guildWarRankingListGridWithMyGuild;
    public UICircularContents    guildWarRankingListGridWithoutMyGuild;
    
    public UILabel               guildWarTournamentRemainTime;

    // 영웅 랭킹
    public UILabel               heroScoreDescLabel;
    public GameObject            myHeroRankingListComponent;
    public GameObject            userHeroRankingListComponent;
    /// <summary>
    /// Hero rows are built from the userHeroRankingListComponent prefab and initialised with the
    /// second Init argument set to true, like the daily tabs and unlike the trophy ranking.
    /// </summary>
    public UICircularContents    heroRankingListGrid;

    // 일일 승리
    public GameObject            myStarRankingListComponent;
    public GameObject            userStarRankingListComponent;
    public UICircularContents    userStarRankingListGrid;
    public UILabel               starTournamentRemainTimeGuide;
    public UILabel               starTournamentRemainTime;
    /// <summary>
    /// Indexed by reward-table row: element i shows the entry stored under key i + 1. Each array
    /// needs at least as many elements as dailyRankingReward has entries.
    /// </summary>
    public UILabel[]             dailyStarRewardGuideLabel;
    public UILabel[]             dailyStarRewardCountLabel;

    // 일일 약탈
    public GameObject            myResourceRankingListComponent;
    public GameObject            userResourceRankingListComponent;
    public UICircularContents    userResourceRankingListGrid;
    public UILabel               resourceTournamentRemainTimeGuide;
    public UILabel               resourceTournamentRemainTime;
    /// <summary>
    /// Resource-tab counterparts of the star reward labels, filled from the same reward table with
    /// the same indexing.
    /// </summary>
    public UILabel[]             dailyResourceRewardGuideLabel;
    public UILabel[]             dailyResourceRewardCountLabel;
    /// <summary>
    /// Own row for the world scope, filled through the ref parameter of ParseGuildUserInfo. It
    /// keeps its last value when a later response has no my_rank entry.
    /// </summary>
    Player.Guild.GuildUserInfo _myWorldRankingInfo;
    Player.Guild.GuildUserInfo _myLocalRankingInfo;
    /// <summary>
    /// Trophy count captured when local data last arrived. A difference from the current trophy
    /// forces a refetch of the local, star and resource lists. The hero callback also writes it.
    /// </summary>
    int                  cachedLocalTrophy     = 0;
    /// <summary>
    /// Trophy count captured when world data last arrived; compared only by
    /// OnClickWorldRankingButton.
    /// </summary>
    int                  cachedWorldTrophy     = 0;
    /// <summary>
    /// Stays 0 until a guild or guild war response carries tournament_deadline. Both tabs overwrite
    /// this one field, and while it is not above 0 the guild ticker stops itself.
    /// </summary>
    long _guildTournamentEndTime;
    /// <summary>
    /// Shared by the daily win and daily plunder tabs and by RefreshRemainingTime. Whichever daily
    /// callback ran last decides the countdown shown on both tabs' labels.
    /// </summary>
    long _dailyRankingEndTime;
    /// <summary>
    /// True while the daily countdown targets the reward phase rather than the period end.
    /// RefreshRemainingTime uses it to decide between extending the end time and stopping the
    /// ticker.
    /// </summary>
    bool _isDailyRankingCompensationTime;
    /// <summary>
    /// Never null after Init; the tab click handlers write to it without a null check, so a click
    /// before Init would throw.
    /// </summary>
    InitArguments        _cachedArguments;
    #region Opt....
    /// <summary>
    /// Every list starts empty, so a Count of 0 makes the first opening of each tab take the
    /// network path, whatever the connected-time stamps say.
    /// </summary>
    List<Player.Guild.GuildUserInfo> _worldRankingList = new List<Player.Guild.GuildUserInfo>();
    List<Player.Guild.GuildUserInfo> _localRankingList = new List<Player.Guild.GuildUserInfo>();
    List<GuildRankingListComponent.GuildRankInfo> _guildRankingList = new List<GuildRankingListComponent.GuildRankInfo>();
    List<GuildRankingListComponent.GuildRankInfo> _guildWarRankingList = new List<GuildRankingListComponent.GuildRankInfo>();
    List<Player.Guild.GuildUserInfo> _heroRankingList = new List<Player.Guild.GuildUserInfo>();
    List<Player.Guild.GuildUserInfo> _userStarRankingList = new List<Player.Guild.GuildUserInfo>();
    List<Player.Guild.GuildUserInfo> _userResourceRankingList = new List<Player.Guild.GuildUserInfo>();
    /// <summary>
    /// Points at either _worldRankingList or _localRankingList, whichever CreateUserRankingList
    /// built last, so onItemChangeHandlerForUser serves rows for the scope on screen.
    /// </summary>
    List<Player.Guild.GuildUserInfo> _currentRankingDataList;
    #endregion
    #region 초기화 Functions
    /// <summary>
    /// Opens the requested tab by calling its click handler, then sets the checkboxes so that only
    /// that tab's box is checked. HERO_RANKING has no case, so it falls to default, which does
    /// nothing.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        // The as-cast yields null for a missing argument or one of another type; both cases take
        // the user-ranking path below.
        _cachedArguments = windowInitArg as InitArguments;
        if (_cachedArguments == null)
        {
            _cachedArguments = new InitArguments();
            // The user and guild tab handlers return early when their tab is already active.
            // Deactivating the tab first makes sure the handler runs fully even if the tab was
            // left active in the scene.
            userRankingTab.SetActive(false);
            OnClickUserRankingTabButton();
            // The checkboxes are set after the handler has run, so exactly one box shows as
            // checked for the opened tab.
            userRankingTabButton.isChecked        = true;
            GuildRankingTabButton.isChecked       = false;
            GuildWarRankingTabButton.isChecked    = false;
            heroRankingTabButton.isChecked        = false;
            starRankingTabButton.isChecked        = false;
            resourceRankingTabButton.isChecked    = false;
        }
        else 
        {
            // The guild war, daily win and daily plunder cases call their handler directly,
            // without deactivating the tab first.
            switch(_cachedArguments.tabType)
            {
                case TabType.USER_RANKING:
                    userRankingTab.SetActive(false);
                    OnClickUserRankingTabButton();
                    userRankingTabButton.isChecked        = true;
                    GuildRankingTabButton.isChecked       = false;
                    GuildWarRankingTabButton.isChecked    = false;
                    heroRankingTabButton.isChecked        = false;
                    starRankingTabButton.isChecked        = false;
                    resourceRankingTabButton.isChecked    = false;
                    break;
                case TabType.GUILD_RANKING:
                    guildRankingTab.SetActive(false);
                    OnClickGuildRankingTabButton();
                    userRankingTabButton.isChecked        = false;
                    GuildRankingTabButton.isChecked       = true;
                    GuildWarRankingTabButton.isChecked    = false;
                    heroRankingTabButton.isChecked        = false;
                    starRankingTabButton.isChecked        = false;
                    resourceRankingTabButton.isChecked    = false;
                    break;
                case TabType.GUILDWAR_RANKING:
                    OnClickGuildWarRankingTabButton();
                    userRankingTabButton.isChecked        = false;
                    GuildRankingTabButton.isChecked       = false;
                    GuildWarRankingTabButton.isChecked    = true;
                    starRankingTabButton.isChecked        = false;
                    heroRankingTabButton.isChecked        = false;
                    resourceRankingTabButton.isChecked    = false;
                    break;
                case TabType.DAILY_WIN:
                    OnClickStarRankingTabButton();
                    userRankingTabButton.isChecked        = false;
                    GuildRankingTabButton.isChecked       = false;
                    GuildWarRankingTabButton.isChecked    = false;
                    heroRankingTabButton.isChecked        = false;
                    starRankingTabButton.isChecked        = true;
                    resourceRankingTabButton.isChecked    = false;
                    break;
                case TabType.DAILY_PLUNDER:
                    OnClickResourceRankingTabButton();
                    userRankingTabButton.isChecked        = false;
                    GuildRankingTabButton.isChecked       = false;
                    GuildWarRankingTabButton.isChecked    = false;
                    heroRankingTabButton.isChecked        = false;
                    starRankingTabButton.isChecked        = false;
                    resourceRankingTabButton.isChecked    = true;
                    break;
                default:
                    break;
            }
        }

        // Filled on every Init, whichever tab opens, by inserting the configured
        // maxHeroCountInScore into the localized description format.
        heroScoreDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_HeroRanking_Desc), ConfigDataTable.instance.maxHeroCountInScore);
    }
    #endregion

    #region 기본기능 Functions
    /// <summary>
    /// Stops the one-second guild countdown started by the guild and guild war tabs; the IsInvoking
    /// check skips CancelInvoke when no ticker is running.
    /// </summary>
    public override void Close()
    {
        base.Close();
        if(IsInvoking("RefreshRemainingTimeForGuildRanking"))
            CancelInvoke("RefreshRemainingTimeForGuildRanking");
    }
    #endregion

    #region 유저 랭킹 Functions
    /// <summary>
    /// Shows the local scope by default. It fetches again when there is no cached list, when the
    /// shared connected stamp is 0, or when the trophy count changed since the last local fetch;
    /// otherwise it rebuilds from the cache.
    /// </summary>
    public void OnClickUserRankingTabButton()//유저랭킹탭 누를 때
    {
        // The guard uses activeInHierarchy, so the tab must also have active parents to count as
        // already open; the guild tabs use activeSelf instead.
        if (userRankingTab.activeInHierarchy == true) return;
        _cachedArguments.tabType = TabType.USER_RANKING;
        userRankingTab.SetActive(true);
        guildRankingTab.SetActive(false);
        guildWarRankingTab.SetActive(false);
        starRankingTab.SetActive(false);
        heroRankingTab.SetActive(false);
        resourceRankingTab.SetActive(false);
        // false selects the local scope: the world button becomes clickable and the local button
        // is disabled.
        SwitchButtonState(false);
        // Example: on the first opening the list Count is 0, so a request goes out no matter what
        // userRankingConnectedTime holds.
        if (_localRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            NetworkManager.instance.RequestLocalLeaderBoard(callbackLocalRankingList);
        else
        {
            // Example: if the local list was fetched at 1200 trophies and the player now has 1230,
            // the cache is stale and a new request is made.
            if (Main.instance.myPlayerDataManager.playerData.basicData.trophy != cachedLocalTrophy)
            {
                NetworkManager.instance.RequestLocalLeaderBoard(callbackLocalRankingList);
            }
            else
            {
                // Reusing the cache also re-initialises the own-rank row from _myLocalRankingInfo,
                // which may hold the value from an earlier response.
                CreateUserRankingList(_localRankingList, _myLocalRankingInfo);
                userRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }

    /// <summary>
    /// Opens the platform leaderboard that matches the build's market type. FACEBOOK_CANVAS and any
    /// market type not listed do nothing.
    /// </summary>
    void OnClickShowLeaderboardButton()
    {
        switch (JWWW.instance.myIni.marketType)
        {
        case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
            break;
        case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            GameServiceManager.instance.ShowLeaderboardUI(GameServiceManager.GameServiceType.GameCenter);
            break;
        case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
            GameServiceManager.instance.ShowLeaderboardUI(GameServiceManager.GameServiceType.GooglePlay);
            break;
        }
    }

    /// <summary>
    /// Row handler for the user grid. It fills a row from _currentRankingDataList when the index is
    /// in range and returns false when the index is past the end; 10 entries give true for indices
    /// 0 to 9 only.
    /// </summary>
    bool onItemChangeHandlerForUser(GameObject obj, int index)
    {
        var comp = obj.GetComponent<UserRankingListComponent>();
        if (index < _currentRankingDataList.Count)
        {
            comp.Init(_currentRankingDataList[index], false);
            return true;
        }
        return false;      
    }

    /// <summary>
    /// The trophy snapshot is taken before parsing, so a later world click compares against the
    /// count the player had when this response arrived.
    /// </summary>
    public void callbackWorldRankingList(ServerErrorType errorType, object p_object)
    {
        cachedWorldTrophy     = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
        // ParseGuildUserInfo replaces the list object and, through ref, the stored own-row info
        // for the world scope.
        _worldRankingList     = ParseGuildUserInfo(p_object as Dictionary<string, object>, ref _myWorldRankingInfo);
        CreateUserRankingList(_worldRankingList, _myWorldRankingInfo);
    }

    /// <summary>
    /// The local twin of the world callback, writing the local list, the local own row and the
    /// local trophy snapshot.
    /// </summary>
    public void callbackLocalRankingList(ServerErrorType errorType, object p_object)
    {
        cachedLocalTrophy     = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
        _localRankingList     = ParseGuildUserInfo(p_object as Dictionary<string, object>, ref _myLocalRankingInfo);
        CreateUserRankingList(_localRankingList, _myLocalRankingInfo);
    }
    
    /// <summary>
    /// Linear scan comparing each uid with the player's userId; it returns true at the first match
    /// and false for an empty list.
    /// </summary>
    bool CheckMyRankingInList(List<Player.Guild.GuildUserInfo> list)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].uid == Main.instance.myPlayerDataManager.userId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the own row mostly from local player data, and the top rows from server data. The ref
    /// argument is replaced only when the response has my_rank; otherwise it keeps its previous
    /// value.
    /// </summary>
    List<Player.Guild.GuildUserInfo> ParseGuildUserInfo(Dictionary<string, object> dic, ref Player.Guild.GuildUserInfo myGuildUserInfo)
    {
        List<Player.Guild.GuildUserInfo> ret = new List<Player.Guild.GuildUserInfo>();
        var countryCode = Main.instance.myPlayerDataManager.playerData.basicData.countryCode;
        if (dic.ContainsKey("my_rank") == true)
        {
            // The server supplies only the rank number for the own row; nickname, trophy, level,
            // uid and guild fields come from the player's basic data.
            var dataMyGuild = dic.GetObject("my_rank") as Dictionary<string, object>;
            
            myGuildUserInfo             = new Player.Guild.GuildUserInfo();
            myGuildUserInfo.nickName    = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
            myGuildUserInfo.rank        = dataMyGuild.GetInt("num");
            // Uses the player's current trophy, not a server score, which is why a trophy change
            // invalidates the cached list.
            myGuildUserInfo.trophy      = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
            myGuildUserInfo.uid         = Main.instance.myPlayerDataManager.userId;
            myGuildUserInfo.level       = Main.instance.myPlayerDataManager.playerData.basicData.level;
            myGuildUserInfo.countryCode = countryCode;
            // A guildUid above 0 marks guild membership. Without it, only the icon name is set to
            // empty and the guild uid and name keep their default values.
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                myGuildUserInfo.guildUid        = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                myGuildUserInfo.guildIconName   = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                myGuildUserInfo.guildName       = Main.instance.myPlayerDataManager.playerData.basicData.guildName;;
            }
            else
            {
                myGuildUserInfo.guildIconName = string.Empty;
            }
        }

        if (dic.ContainsKey("top") == true)
        {
            // The top entries are added in response order; no sorting or de-duplication is done,
            // so rank numbers show exactly as sent.
            var dataTopGuilds = dic.GetObject("top") as List<object>;          
            for (int i = 0; i < dataTopGuilds.Count; ++i)
            {
                var dataGuild                 = dataTopGuilds[i] as Dictionary<string, object>;
                Player.Guild.GuildUserInfo guildUserInfo = new Player.Guild.GuildUserInfo();
                guildUserInfo.nickName        = dataGuild.GetString("nick");
                guildUserInfo.guildName       = dataGuild.GetString("guild_name");
                guildUserInfo.guildUid        = dataGuild.GetLong("guild_uid");
                guildUserInfo.guildIconName   = dataGuild.GetString("guild_symbol");
                guildUserInfo.rank            = dataGuild.GetInt("num");
                guildUserInfo.trophy          = dataGuild.GetInt("score");
                guildUserInfo.uid             = dataGuild.GetInt("uid");
                guildUserInfo.level           = dataGuild.GetInt("lv");
                // Rows without a cn field get the viewer's own country code, so they show the same
                // flag as the player.
                if (dataGuild.ContainsKey("cn"))
                    guildUserInfo.countryCode = dataGuild.GetString("cn");
                else
                    guildUserInfo.countryCode = countryCode;
                ret.Add(guildUserInfo);
            }
        }

        // World and local share this single stamp, so any world or local response marks both
        // caches as connected.
        Main.instance.myPlayerDataManager.playerData.basicData.SetUserRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        return ret;
    } 

    #region 유저 랭킹 Private Functions
    /// <summary>
    /// Clears the grid, re-initialises the own-rank row, and clones one row per entry up to ten.
    /// The grid's item handler then serves later indices from _currentRankingDataList.
    /// </summary>
    void CreateUserRankingList(List<Player.Guild.GuildUserInfo> guildUserData, Player.Guild.GuildUserInfo myGuildUserInfo)
    {
        SetGameCenterUI();
        // Old rows are removed first so that switching scope never leaves rows from the other list
        // behind.
        RenriVoUtility.DeleteChildObject(userRankingListGrid.gameObject);
        var old = myRankingListComponent.GetComponent<UserRankingListComponent>();
        // myGuildUserInfo is passed as it is, which may be null if that scope's response has never
        // held my_rank.
        old.Init(myGuildUserInfo, false);
        _currentRankingDataList = guildUserData;
        // Example: 25 entries give 10 cloned rows, 3 entries give 3, and an empty list gives none.
        var max = Mathf.Min(guildUserData.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(userRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<UserRankingListComponent>();
            comp.Init(guildUserData[i], false);
            // Parenting followed by a zero position and unit scale places every row at the grid
            // origin, in the grid's scale; ArrangeChildObjects then lays the rows out.
            comp.transform.parent        = userRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        userRankingListGrid.onItemChangeHandler = onItemChangeHandlerForUser;
        userRankingListGrid.ArrangeChildObjects();
    }

    /// <summary>
    /// Same cache rules as the local path, but checked against the world list and
    /// cachedWorldTrophy.
    /// </summary>
    void OnClickWorldRankingButton()
    {
        // true selects the world scope: the world button is disabled and the local button becomes
        // clickable.
        SwitchButtonState(true);
        if (_worldRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            NetworkManager.instance.RequestWorldLeaderBoard(callbackWorldRankingList);
        else
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.trophy != cachedWorldTrophy)
            {
                NetworkManager.instance.RequestWorldLeaderBoard(callbackWorldRankingList);
            }
            else
            {
                CreateUserRankingList(_worldRankingList, _myWorldRankingInfo);
                userRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }

    /// <summary>
    /// Same decision as in OnClickUserRankingTabButton, without the tab switching, for returning
    /// from the world scope.
    /// </summary>
    void OnClickLocalRankingButton()
    {
        SwitchButtonState(false);
        if(_localRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            NetworkManager.instance.RequestLocalLeaderBoard(callbackLocalRankingList);
        else
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.trophy != cachedLocalTrophy)
            {
                NetworkManager.instance.RequestLocalLeaderBoard(callbackLocalRankingList);
            }
            else
            {
                CreateUserRankingList(_localRankingList, _myLocalRankingInfo);
                userRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }

    /// <summary>
    /// The flag names the local button's state, and the world button always gets the opposite; true
    /// therefore means the world list is on screen.
    /// </summary>
    void SwitchButtonState(bool localButtonEnabled)
    {
        worldRankingButton.isEnabled = !localButtonEnabled;
        localRankingButton.isEnabled = localButtonEnabled;
    }
    #endregion
    #endregion

    #region 길드 랭킹 Functions
    /// <summary>
    /// Picks the frame first, then hides the other tabs, then fetches or rebuilds. Finally it
    /// starts the one-second guild countdown if it is not already running.
    /// </summary>
    public void OnClickGuildRankingTabButton()
    {
        // activeSelf, not activeInHierarchy: a tab that is active itself but has an inactive
        // parent still counts as open and returns early.
        if (guildRankingTab.activeSelf)
            return;
        _cachedArguments.tabType = TabType.GUILD_RANKING;
        // The frame must be chosen before CreateGuildRankingList runs on the cached path, because
        // that method picks its grid from frameWithMyRank.activeSelf.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            frameWithMyRank.SetActive(true);
            frameWithoutMyRank.SetActive(false);
        } 
        else 
        {
            frameWithMyRank.SetActive(false);
            frameWithoutMyRank.SetActive(true);
        }
        userRankingTab.SetActive(false);
        guildRankingTab.SetActive(true);
        guildWarRankingTab.SetActive(false);
        heroRankingTab.SetActive(false);
        starRankingTab.SetActive(false);
        resourceRankingTab.SetActive(false);

        // A stamp of 0 or an empty list always fetches; otherwise the age of the stamp decides
        // between a fetch and the cache.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildRankingConnectedTime == 0 ||_guildRankingList.Count == 0)
            NetworkManager.instance.RequestGuildLeaderBoard(callbackGuildRankingList);
        else
        {
            // Example: with a caching time of 300 and 420 elapsed since the stamp, the list is
            // fetched again; with 120 elapsed, the cached rows are rebuilt.
            long timeDuration =JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildRankingConnectedTime);
            if(timeDuration > ConfigDataTable.instance.guildRankingListCachingTime)
                NetworkManager.instance.RequestGuildLeaderBoard(callbackGuildRankingList);
            else
            {
                CreateGuildRankingList();
            }
        }
            
        // The IsInvoking check keeps repeated tab switches from stacking several tickers on the
        // same method.
        if(!IsInvoking("RefreshRemainingTimeForGuildRanking"))
            InvokeRepeating("RefreshRemainingTimeForGuildRanking", 0f, 1f);
        DeactivateWindowHelp();
    }
    /// <summary>
    /// Row handler for whichever guild grid is active, serving rows from _guildRankingList; it
    /// returns false for an index past the end.
    /// </summary>
    bool onItemChangeHandlerForGuild(GameObject obj, int index)
    {
        var comp = obj.GetComponent<GuildRankingListComponent>();
        if (index < _guildRankingList.Count)
        {
            comp.Init(_guildRankingList[index]);
            return true;
        }
        return false;         
    }
    /// <summary>
    /// Also fills the own-guild row and its percentage label when the player is in a guild and the
    /// response has my_guild_rank, and it stores the tournament deadline that the guild ticker
    /// reads.
    /// </summary>
    public void callbackGuildRankingList(ServerErrorType errorType, object p_object)
    {
        // The list is emptied before being refilled.
        // Entries without a "name" are dropped. The frame toggle must be set before
        // CreateGuildRankingList, because that method picks the grid from
        // frameWithMyRank.activeSelf.
        _guildRankingList.Clear();
        var data = p_object as Dictionary<string, object>;
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            frameWithMyRank.SetActive(true);
            frameWithoutMyRank.SetActive(false);
            if (data.ContainsKey("my_guild_rank") == true)
            {
                var myGuildRankData = data.GetObject("my_guild_rank") as Dictionary<string, object>;
                GuildRankingListComponent.GuildRankInfo myGuildRankInfo;
                myGuildRankInfo                        = new GuildRankingListComponent.GuildRankInfo();
                // Name, symbol and uid of the own guild come from the player's basic data; rank
                // and total trophy come from the server entry.
                myGuildRankInfo.guildName              = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
                myGuildRankInfo.guildTextureId         = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                myGuildRankInfo.rank                   = myGuildRankData.GetInt("num");
                myGuildRankInfo.totalTrophy            = myGuildRankData.GetInt("trophy");
                myGuildRankInfo.guildUid               = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                // Example: a percentage of 12 is shown as "12%".
                myGuildRankingPercentage.text = myGuildRankData.GetInt("percentage").ToString() + "%";
                var old = myGuildRankingListComponent.GetComponent<GuildRankingListComponent>();
                old.Init(myGuildRankInfo);                
            }
        }
        else
        {
            frameWithMyRank.SetActive(false);
            frameWithoutMyRank.SetActive(true);
        }
        // Moves the with-my-guild grid back to its local origin before it is refilled.
        guildRankingListGridWithMyGuild.transform.localPosition = Vector3.zero;
        if (data.ContainsKey("top") == true)
        {
            var topGuildRankingList = data.GetObject("top") as List<object>;
            for (int i = 0; i < topGuildRankingList.Count; ++i)
            {
                var guildRankData = topGuildRankingList[i] as Dictionary<string, object>;
                GuildRankingListComponent.GuildRankInfo guildRankInfo;
                guildRankInfo = new GuildRankingListComponent.GuildRankInfo();
                if(guildRankData.ContainsKey("name"))
                {
                    guildRankInfo.guildName        = guildRankData.GetString("name");
                    guildRankInfo.rank             = guildRankData.GetInt("num");
                    guildRankInfo.guildUid         = guildRankData.GetInt("uid");
                    guildRankInfo.totalTrophy      = guildRankData.GetInt("totalTrophy");
                    guildRankInfo.guildTextureId   = guildRankData.GetString("symbol");
                    _guildRankingList.Add(guildRankInfo);
                }
            }
        }
        if (data.ContainsKey("tournament_deadline") == true)
        {
            // The countdown label is written here once; the repeating guild ticker keeps it
            // current afterwards.
            _guildTournamentEndTime = data.GetLong("tournament_deadline");
            guildTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(_guildTournamentEndTime));
        }
        
        // The stamp is written after parsing and before the rebuild, so a tab switch right after
        // this sees fresh cached data.
        Main.instance.myPlayerDataManager.playerData.basicData.SetGuildRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        CreateGuildRankingList();
    }

    /// <summary>
    /// Rebuilds the guild rows in the grid of the active frame, up to ten cloned rows, and installs
    /// the guild row handler for the rest.
    /// </summary>
    void CreateGuildRankingList()
    {
        UICircularContents guildRankingListGrid = null;
        if(frameWithMyRank.activeSelf == true)
            guildRankingListGrid = guildRankingListGridWithMyGuild;
        else
            guildRankingListGrid = guildRankingListGridWithoutMyGuild;

        RenriVoUtility.DeleteChildObject(guildRankingListGrid.gameObject);
        // Example: 40 parsed guilds give 10 cloned rows; later indices reach
        // onItemChangeHandlerForGuild.
        var max = Mathf.Min(_guildRankingList.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(guildRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<GuildRankingListComponent>();
            comp.Init(_guildRankingList[i]);
            comp.transform.parent        = guildRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        guildRankingListGrid.onItemChangeHandler = onItemChangeHandlerForGuild;
        guildRankingListGrid.ArrangeChildObjects();
    }
    #endregion

    #region 길드 연맹 랭킹 Functions
    /// <summary>
    /// The guild war tab follows the same flow as the guild tab, with its own frames, list and
    /// stamp, and the same guildRankingListCachingTime.
    /// </summary>
    public void OnClickGuildWarRankingTabButton()
    {
        if (guildWarRankingTab.activeSelf)
            return;
        _cachedArguments.tabType = TabType.GUILDWAR_RANKING;
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            guildWarFrameWithMyRank.SetActive(true);
            guildWarFrameWithoutMyRank.SetActive(false);
        } 
        else
        {
            guildWarFrameWithMyRank.SetActive(false);
            guildWarFrameWithoutMyRank.SetActive(true);
        }
        userRankingTab.SetActive(false);
        guildRankingTab.SetActive(false);
        guildWarRankingTab.SetActive(true);
        heroRankingTab.SetActive(false);
        starRankingTab.SetActive(false);
        resourceRankingTab.SetActive(false);

        // A stamp of 0 or an empty war list always fetches; otherwise a stamp older than the
        // caching time fetches again.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime == 0 ||_guildWarRankingList.Count == 0)
        {
            NetworkManager.instance.RequestGuildWarLeaderBoard(callbackGuildWarRankingList);
        }
        else
        {
            long timeDuration =JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime);
            if(timeDuration > ConfigDataTable.instance.guildRankingListCachingTime)
                NetworkManager.instance.RequestGuildWarLeaderBoard(callbackGuildWarRankingList);
            else
            {
                CreateGuildWarRankingList();
            }
        }
            
        // This ticker is the same guild ticker the guild tab starts, and it updates only
        // guildTournamentRemainTime.
        if(!IsInvoking("RefreshRemainingTimeForGuildRanking"))
            InvokeRepeating("RefreshRemainingTimeForGuildRanking", 0f, 1f);
        DeactivateWindowHelp();
    }
    /// <summary>
    /// Row handler for the guild war grids, reading _guildWarRankingList; it returns false past the
    /// end of the list.
    /// </summary>
    bool onItemChangeHandlerForGuildWar(GameObject obj, int index)
    {
        var comp = obj.GetComponent<GuildRankingListComponent>();
        if (index < _guildWarRankingList.Count)
        {
            comp.Init(_guildWarRankingList[index]);
            return true;
        }
        return false;         
    }
    /// <summary>
    /// Parses the war response: my_rank instead of my_guild_rank, score instead of trophy and
    /// totalTrophy, and no percentage label. The rest matches the guild callback, including
    /// dropping entries without name.
    /// </summary>
    public void callbackGuildWarRankingList(ServerErrorType errorType, object p_object)
    {
        _guildWarRankingList.Clear();
        var data = p_object as Dictionary<string, object>;
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            guildWarFrameWithMyRank.SetActive(true);
            guildWarFrameWithoutMyRank.SetActive(false);
            if (data.ContainsKey("my_rank") == true)
            {
                // Like the guild callback, only rank and score come from the server; the rest of
                // the own row comes from the player's basic data.
                var myGuildRankData = data.GetObject("my_rank") as Dictionary<string, object>;
                GuildRankingListComponent.GuildRankInfo myGuildRankInfo;
                myGuildRankInfo                        = new GuildRankingListComponent.GuildRankInfo();
                myGuildRankInfo.guildName              = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
                myGuildRankInfo.guildTextureId         = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                myGuildRankInfo.rank                   = myGuildRankData.GetInt("num");
                myGuildRankInfo.totalTrophy            = myGuildRankData.GetInt("score");
                myGuildRankInfo.guildUid               = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                var old = myGuildWarRankingListComponent.GetComponent<GuildRankingListComponent>();
                old.Init(myGuildRankInfo);                
            }
        }
        else
        {
            guildWarFrameWithMyRank.SetActive(false);
            guildWarFrameWithoutMyRank.SetActive(true);
        }
        guildRankingListGridWithMyGuild.transform.localPosition = Vector3.zero;
        if (data.ContainsKey("top") == true)
        {
            var topGuildRankingList = data.GetObject("top") as List<object>;
            for (int i = 0; i < topGuildRankingList.Count; ++i)
            {
                var guildRankData = topGuildRankingList[i] as Dictionary<string, object>;
                GuildRankingListComponent.GuildRankInfo guildRankInfo;
                guildRankInfo = new GuildRankingListComponent.GuildRankInfo();
                if(guildRankData.ContainsKey("name"))
                {
                    guildRankInfo.guildName        = guildRankData.GetString("name");
                    guildRankInfo.rank             = guildRankData.GetInt("num");
                    guildRankInfo.guildUid         = guildRankData.GetInt("uid");
                    guildRankInfo.totalTrophy      = guildRankData.GetInt("score");
                    guildRankInfo.guildTextureId   = guildRankData.GetString("symbol");
                    _guildWarRankingList.Add(guildRankInfo);
                }
            }
        }
        if (data.ContainsKey("tournament_deadline") == true)
        {
            // Writes the same end-time field and label as the guild tab, so whichever of the two
            // guild callbacks ran last decides the guild countdown.
            _guildTournamentEndTime = data.GetLong("tournament_deadline");
            guildTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(_guildTournamentEndTime));
        }
        
        // Stamps guildWarRankingConnectedTime, which is separate from the guild tab's stamp, so
        // each tab ages its own cache.
        Main.instance.myPlayerDataManager.playerData.basicData.SetGuildWarRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        CreateGuildWarRankingList();
    }

    /// <summary>
    /// Same as CreateGuildRankingList, but it picks a grid by guildWarFrameWithMyRank and installs
    /// onItemChangeHandlerForGuildWar.
    /// </summary>
    void CreateGuildWarRankingList()
    {
        UICircularContents guildRankingListGrid = null;
        if(guildWarFrameWithMyRank.activeSelf == true)
            guildRankingListGrid = guildWarRankingListGridWithMyGuild;
        else
            guildRankingListGrid = guildWarRankingListGridWithoutMyGuild;

        RenriVoUtility.DeleteChildObject(guildRankingListGrid.gameObject);
        var max = Mathf.Min(_guildWarRankingList.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(guildWarRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<GuildRankingListComponent>();
            comp.Init(_guildWarRankingList[i]);
            comp.transform.parent        = guildRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        guildRankingListGrid.onItemChangeHandler = onItemChangeHandlerForGuildWar;
        guildRankingListGrid.ArrangeChildObjects();
    }
    #endregion

    #region 영웅 점수 Functions
    //hero
    public void OnClickHeroRankingTabButton()
    {
        // Refetches when the list is empty, when the stamp is 0, or when the stamp is older than
        // uerHeroRankingListCachingTime; a trophy change plays no part here.
        if (heroRankingTab.activeInHierarchy == true) return;
        _cachedArguments.tabType = TabType.HERO_RANKING;
        userRankingTab.SetActive(false);
        guildRankingTab.SetActive(false);
        guildWarRankingTab.SetActive(false);
        heroRankingTab.SetActive(true);
        starRankingTab.SetActive(false);
        resourceRankingTab.SetActive(false);
        // 연결
        if (_heroRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.heroRankingConnectedTime == 0)
        {
            NetworkManager.instance.RequestHeroLeaderBoard(callbackHeroRankingList);
        }
        else
        {
            long timeDuration =JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.heroRankingConnectedTime);
            // Example: with a caching time of 600, a stamp 700 old triggers a request and one 200
            // old rebuilds from _heroRankingList.
            if(timeDuration > ConfigDataTable.instance.uerHeroRankingListCachingTime)
            {
                NetworkManager.instance.RequestHeroLeaderBoard(callbackHeroRankingList);
            }
            else
            {
                CreateHeroRankingList();
                heroRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }

    /// <summary>
    /// Builds a new list and swaps it in whole, so _heroRankingList is never half filled while rows
    /// are being created.
    /// </summary>
    public void callbackHeroRankingList(ServerErrorType errorType, object p_object)
    {
        // Overwrites the trophy snapshot that the local, star and resource tabs compare against.
        cachedLocalTrophy = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
        var dataAll = p_object as Dictionary<string, object>;
        List<Player.Guild.GuildUserInfo> ret = new List<Player.Guild.GuildUserInfo>();
        
        // Without my_rank the own hero row is not touched and keeps its earlier contents; the
        // daily callbacks call InitMyDataWithoutInfo in that case.
        if (dataAll.ContainsKey("my_rank") == true)
        {
            var data      = dataAll.GetObject("my_rank") as Dictionary<string, object>;
            Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
            uinfo.nickName  = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
            uinfo.rank      = data.GetInt("num");
            // Unlike the trophy ranking, the own row's value here is the server score, not the
            // local trophy count.
            uinfo.trophy    = data.GetInt("score");
            uinfo.uid       = Main.instance.myPlayerDataManager.userId;
            uinfo.level     = Main.instance.myPlayerDataManager.playerData.basicData.level;
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                uinfo.guildUid      = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                uinfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                uinfo.guildName     = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
            }
            else
            { 
                uinfo.guildIconName = string.Empty;
            }

            var old = myHeroRankingListComponent.GetComponent<UserRankingListComponent>();
            old.Init(uinfo, true);
        }
        
        // Top hero rows get no country code; only ParseGuildUserInfo fills one.
        if (dataAll.ContainsKey("top") == true)
        {
            List<object> dataList = dataAll.GetObject("top") as List<object>;
            for (int i = 0; i < dataList.Count; ++i)
            {
                var data                                = dataList[i] as Dictionary<string, object>;
                Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
                uinfo.nickName        = data.GetString("nick");
                uinfo.guildName       = data.GetString("guild_name");
                uinfo.guildUid        = data.GetLong("guild_uid");
                uinfo.guildIconName   = data.GetString("guild_symbol");
                uinfo.rank            = data.GetInt("num");
                uinfo.trophy          = data.GetInt("score");
                uinfo.uid             = data.GetInt("uid");
                uinfo.level           = data.GetInt("lv");
                ret.Add(uinfo);
            }
        }

        Main.instance.myPlayerDataManager.playerData.basicData.SetHeroRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        _heroRankingList = ret;
        CreateHeroRankingList();
    }
    
    /// <summary>
    /// Row handler for the hero grid, reading _heroRankingList and using the same true flag as the
    /// cloned hero rows.
    /// </summary>
    bool onItemChangeHandlerForHero(GameObject obj, int index)
    {
        var comp = obj.GetComponent<UserRankingListComponent>();
        if (index < _heroRankingList.Count)
        {
            comp.Init(_heroRankingList[index], true);
            return true;
        }
        return false;      
    }

    /// <summary>
    /// Clears the hero grid, clones up to ten rows from the hero prefab, then sets the handler and
    /// arranges the rows.
    /// </summary>
    void CreateHeroRankingList()
    {
        RenriVoUtility.DeleteChildObject(heroRankingListGrid.gameObject);
        var max = Mathf.Min(_heroRankingList.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(userHeroRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<UserRankingListComponent>();
            comp.Init( _heroRankingList[i], true);
            comp.transform.parent        = heroRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        heroRankingListGrid.onItemChangeHandler = onItemChangeHandlerForHero;
        heroRankingListGrid.ArrangeChildObjects();
    }
    #endregion

    #region 일일 승리 Functions
    /// <summary>
    /// The daily win tab refetches when the list is empty, when the stamp is 0, when the trophy
    /// differs from cachedLocalTrophy, or when the stamp is older than
    /// userStarRankingListCachingTime.
    /// </summary>
    public void OnClickStarRankingTabButton()
    {
        if (starRankingTab.activeInHierarchy == true) return;
        _cachedArguments.tabType = TabType.DAILY_WIN;
        userRankingTab.SetActive(false);
        guildRankingTab.SetActive(false);
        guildWarRankingTab.SetActive(false);
        starRankingTab.SetActive(true);
        heroRankingTab.SetActive(false);
        resourceRankingTab.SetActive(false);
        // 연결
        if (_userStarRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.starRankingConnectedTime == 0)
        {
            NetworkManager.instance.RequestUserStarLeaderBoard(callbackUserStarRankingList);
        }
        else
        {
            long timeDuration =JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.starRankingConnectedTime);
            // Example: unchanged trophies and a stamp 50 old with a caching time of 60 rebuild
            // from the cache; a one-trophy change fetches at once.
            if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != cachedLocalTrophy || timeDuration > ConfigDataTable.instance.userStarRankingListCachingTime)
            {
                NetworkManager.instance.RequestUserStarLeaderBoard(callbackUserStarRankingList);
            }
            else
            {
                CreateStarRankingList();
                userStarRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }
    
    /// <summary>
    /// Row handler for the daily win grid, reading _userStarRankingList.
    /// </summary>
    bool onItemChangeHandlerForStar(GameObject obj, int index)
    {
        var comp = obj.GetComponent<UserRankingListComponent>();
        if (index < _userStarRankingList.Count)
        {
            comp.Init(_userStarRankingList[index], true);
            return true;
        }
        return false;      
    }

    /// <summary>
    /// Fills the own row, the top rows and the reward-guide labels, then sets the daily end time
    /// and starts the shared daily ticker, stamps the time and rebuilds the grid.
    /// </summary>
    public void callbackUserStarRankingList(ServerErrorType errorType, object p_object) 
    {
        var            dataAll = p_object as Dictionary<string, object>;
        List<Player.Guild.GuildUserInfo> ret     = new List<Player.Guild.GuildUserInfo>();
        // The own-row component is fetched before the branch, because both the found and the
        // missing case re-initialise it.
        var old = myStarRankingListComponent.GetComponent<UserRankingListComponent>();
        
        if (dataAll.ContainsKey("my_rank") == true)
        {
            var data      = dataAll.GetObject("my_rank") as Dictionary<string, object>;
            Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
            uinfo.nickName  = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
            uinfo.rank      = data.GetInt("num");
            uinfo.trophy    = data.GetInt("score");
            uinfo.uid       = Main.instance.myPlayerDataManager.userId;
            uinfo.level     = Main.instance.myPlayerDataManager.playerData.basicData.level;
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                uinfo.guildUid      = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                uinfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                uinfo.guildName     = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
            }
            else
            {
                uinfo.guildIconName = string.Empty;
            }

            old.Init(uinfo, true);
        }
        else
        {
            // Resets the own row to its no-data state, so it does not show a stale rank when the
            // player is unranked.
            old.InitMyDataWithoutInfo();
        }
        
        if (dataAll.ContainsKey("top") == true)
        {           
            List<object> dataList = dataAll.GetObject("top") as List<object>;
            for (int i = 0; i < dataList.Count; ++i)
            {
                var data                                = dataList[i] as Dictionary<string, object>;
                Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
                uinfo.nickName        = data.GetString("nick");
                uinfo.guildName       = data.GetString("guild_name");
                uinfo.guildUid        = data.GetLong("guild_uid");
                uinfo.guildIconName   = data.GetString("guild_symbol");
                uinfo.rank            = data.GetInt("num");
                uinfo.trophy          = data.GetInt("score");
                uinfo.uid             = data.GetInt("uid");
                uinfo.level           = data.GetInt("lv");
                ret.Add(uinfo);
            }
        }
        
        // Reward rows are stored under string keys "1", "2" and so on; row i reads key i + 1 and
        // writes label i.
        for (int i = 0; i < Player.Guild.GuildTable.instance.dailyRankingReward.Count; i++)
        {
            Player.Guild.DailyRankingReward dailyRankingRewardData;
            Player.Guild.GuildTable.instance.dailyRankingReward.TryGetValue((i + 1).ToString(), out dailyRankingRewardData);
            // Example: an entry with rankFirst 1 and rankLast 1 uses the single-rank text with 1,
            // and one with 2 and 5 uses the range text with 2 and 5.
            if(dailyRankingRewardData.rankFirst == dailyRankingRewardData.rankLast)
                dailyStarRewardGuideLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_DailyRank), dailyRankingRewardData.rankFirst);
            else
                dailyStarRewardGuideLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_DailyRankRange), dailyRankingRewardData.rankFirst, dailyRankingRewardData.rankLast);
            dailyStarRewardCountLabel[i].text = dailyRankingRewardData.reward.ToString();
        }

        if (dataAll.ContainsKey("period_time") == true)
        {
            _dailyRankingEndTime = dataAll.GetLong("period_time");
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            // Example: with a period end of 100000000 and the offset 75600000, the split point is
            // 24400000. At a current time of 20000000 the countdown targets 24400000 in reward
            // mode; at 30000000 it targets 100000000.
            if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _dailyRankingEndTime - DailyRankingReward_CheckTime)
            {
                _isDailyRankingCompensationTime = true;
                _dailyRankingEndTime = (_dailyRankingEndTime - DailyRankingReward_CheckTime);
                starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            }
            else
            {
                _isDailyRankingCompensationTime = false;
                starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime);
            }
            starTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);
            // Ticks every second; if the daily plunder callback started the ticker first, its
            // half-second interval stays, since this call is skipped while a ticker runs.
            if(!IsInvoking("RefreshRemainingTime"))
                InvokeRepeating("RefreshRemainingTime", 0f, 1.0f);

        }
        
        Main.instance.myPlayerDataManager.playerData.basicData.SetStarRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        _userStarRankingList = ret;
        CreateStarRankingList();
    }

    /// <summary>
    /// Clears the daily win grid, clones up to ten rows, then installs onItemChangeHandlerForStar
    /// and arranges the rows.
    /// </summary>
    void CreateStarRankingList()
    {
        RenriVoUtility.DeleteChildObject(userStarRankingListGrid.gameObject);
        var max = Mathf.Min(_userStarRankingList.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(userStarRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<UserRankingListComponent>();
            comp.Init( _userStarRankingList[i], true);
            comp.transform.parent        = userStarRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        userStarRankingListGrid.onItemChangeHandler = onItemChangeHandlerForStar;
        userStarRankingListGrid.ArrangeChildObjects();
    }
    #endregion

    #region 일일 약탈 Functions
    /// <summary>
    /// Same flow as the daily win tab, with the resource list, its stamp and
    /// userResourceRankingListCachingTime.
    /// </summary>
    public void OnClickResourceRankingTabButton()
    {
        if (resourceRankingTab.activeInHierarchy == true) return;
        _cachedArguments.tabType = TabType.DAILY_PLUNDER;
        userRankingTab.SetActive(false);
        guildRankingTab.SetActive(false);
        guildWarRankingTab.SetActive(false);
        starRankingTab.SetActive(false);
        heroRankingTab.SetActive(false);
        resourceRankingTab.SetActive(true);
        // 연결
        if (_userResourceRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.resourceRankingConnectedTime == 0)
        {
            NetworkManager.instance.RequestUserResourceLeaderBoard(callbackUserResourceRankingList);
        }
        else
        {
            long timeDuration =JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.resourceRankingConnectedTime);
            // A trophy change since the last cachedLocalTrophy update, or an expired stamp, forces
            // a new request.
            if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != cachedLocalTrophy || timeDuration > ConfigDataTable.instance.userResourceRankingListCachingTime)
            {
                NetworkManager.instance.RequestUserResourceLeaderBoard(callbackUserResourceRankingList);
            }
            else
            {
                CreateResourceRankingList();
                userResourceRankingListGrid.ArrangeChildObjects();
            }
        }
        DeactivateWindowHelp();
    }
    
    /// <summary>
    /// Row handler for the daily plunder grid, reading _userResourceRankingList.
    /// </summary>
    bool onItemChangeHandlerForResource(GameObject obj, int index)
    {
        var comp = obj.GetComponent<UserRankingListComponent>();
        if (index < _userResourceRankingList.Count)
        {
            comp.Init(_userResourceRankingList[index], true);
            return true;
        }
        return false;      
    }
    /// <summary>
    /// Mirrors callbackUserStarRankingList for the plunder tab, writing the resource labels but the
    /// same shared _dailyRankingEndTime and _isDailyRankingCompensationTime.
    /// </summary>
    public void callbackUserResourceRankingList(ServerErrorType errorType, object p_object) 
    {
        var            dataAll = p_object as Dictionary<string, object>;
        List<Player.Guild.GuildUserInfo> ret     = new List<Player.Guild.GuildUserInfo>();
        var old = myResourceRankingListComponent.GetComponent<UserRankingListComponent>();
        
        if (dataAll.ContainsKey("my_rank") == true)
        {
            var data      = dataAll.GetObject("my_rank") as Dictionary<string, object>;
            Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
            uinfo.nickName  = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
            uinfo.rank      = data.GetInt("num");
            uinfo.trophy    = data.GetInt("score");
            uinfo.uid       = Main.instance.myPlayerDataManager.userId;
            uinfo.level     = Main.instance.myPlayerDataManager.playerData.basicData.level;
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                uinfo.guildUid      = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                uinfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                uinfo.guildName     = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
            }
            else
            {
                uinfo.guildIconName = string.Empty;
            }
           
            old.Init(uinfo, true);
        }
        else
        {
            old.InitMyDataWithoutInfo();
        }
        
        if (dataAll.ContainsKey("top") == true)
        {
            List<object> dataList = dataAll.GetObject("top") as List<object>;
            for (int i = 0; i < dataList.Count; ++i)
            {
                var data                                = dataList[i] as Dictionary<string, object>;
                Player.Guild.GuildUserInfo uinfo = new Player.Guild.GuildUserInfo();
                uinfo.nickName        = data.GetString("nick");
                uinfo.guildName       = data.GetString("guild_name");
                uinfo.guildUid        = data.GetLong("guild_uid");
                uinfo.guildIconName   = data.GetString("guild_symbol");
                uinfo.rank            = data.GetInt("num");
                uinfo.trophy          = data.GetInt("score");
                uinfo.uid             = data.GetInt("uid");
                uinfo.level           = data.GetInt("lv");
                ret.Add(uinfo);
            }
        }
        // The same reward table feeds both daily tabs, so the two guide-label arrays show
        // identical ranks and rewards.
        for (int i = 0; i < Player.Guild.GuildTable.instance.dailyRankingReward.Count; i++)
        {
            Player.Guild.DailyRankingReward dailyRankingRewardData;
            Player.Guild.GuildTable.instance.dailyRankingReward.TryGetValue((i + 1).ToString(), out dailyRankingRewardData);
            if(dailyRankingRewardData.rankFirst == dailyRankingRewardData.rankLast)
                dailyResourceRewardGuideLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_DailyRank), dailyRankingRewardData.rankFirst);
            else
                dailyResourceRewardGuideLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_DailyRankRange), dailyRankingRewardData.rankFirst, dailyRankingRewardData.rankLast);
            dailyResourceRewardCountLabel[i].text = dailyRankingRewardData.reward.ToString();
        }

        if (dataAll.ContainsKey("period_time") == true)
        {
            _dailyRankingEndTime = dataAll.GetLong("period_time");
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            // The same split as in the daily win callback: before end minus the offset, the end
            // time is moved back and the reward-time guide is shown.
            if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _dailyRankingEndTime - DailyRankingReward_CheckTime)
            {
                _isDailyRankingCompensationTime = true;
                _dailyRankingEndTime = (_dailyRankingEndTime - DailyRankingReward_CheckTime);
                resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            }
            else
            {
                _isDailyRankingCompensationTime = false;
                resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime);
            }
            resourceTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);
            // Half-second interval; the IsInvoking check keeps a single shared ticker, so only the
            // first daily callback to run sets the interval.
            if(!IsInvoking("RefreshRemainingTime"))
                InvokeRepeating("RefreshRemainingTime", 0f, 0.5f);
        }
        
        Main.instance.myPlayerDataManager.playerData.basicData.SetResourceRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        _userResourceRankingList = ret;
        CreateResourceRankingList();
    }

    /// <summary>
    /// Clears the plunder grid, clones up to ten rows from its prefab, then installs the resource
    /// handler and arranges the rows.
    /// </summary>
    void CreateResourceRankingList()
    {
        RenriVoUtility.DeleteChildObject(userResourceRankingListGrid.gameObject);
        var max = Mathf.Min(_userResourceRankingList.Count, 10);
        for (var i = 0; i < max; ++i)
        {
            var       obj  = Instantiate(userResourceRankingListComponent) as GameObject;
            var       comp = obj.GetComponent<UserRankingListComponent>();
            comp.Init( _userResourceRankingList[i], true);
            comp.transform.parent        = userResourceRankingListGrid.transform;
            comp.transform.localPosition = Vector3.zero;
            comp.transform.localScale    = Vector3.one;
        }
        userResourceRankingListGrid.onItemChangeHandler = onItemChangeHandlerForResource;
        userResourceRankingListGrid.ArrangeChildObjects();
    }
    #endregion

    /// <summary>
    /// Leaves this window by popping the window stack; Close then runs and cancels the guild
    /// ticker.
    /// </summary>
    void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }
    /// <summary>
    /// The popup is queued through PopupManager, so it appears in turn with any popups already
    /// waiting.
    /// </summary>
    void OnClickGuildRewardButton()
    {
        PopupManager.instance.Enqueue<GuildTournamentRewardPopup>();
    }

    /// <summary>
    /// Queues the daily ranking reward popup in the same way as the guild reward button.
    /// </summary>
    void OnClickDailyRewardButton()
    {
        PopupManager.instance.Enqueue<DailyRankingRewardPopup>();
    }

    /// <summary>
    /// Pushes the league window onto the stack above this window, so this window stays beneath it.
    /// </summary>
    void OnClickLeagueInfoButton()
    {
        WindowManager.instance.PushWindow<MyLeagueWindow>();
    }

    /// <summary>
    /// Sets the platform button from the market type: two types show it with their sprite, and
    /// every other type hides it.
    /// </summary>
    void SetGameCenterUI()
    {
        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                gameCenterObj.SetActive(true);
                gameCenterImg.spriteName       = "GameCenter";
                break;
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                gameCenterObj.SetActive(true);
                gameCenterImg.spriteName       = "googleplaygames";
                break;
            default:
                gameCenterObj.SetActive(false);
                break;
        }
    }
    
    /// <summary>
    /// After the one-frame wait, the target's draggable panel is set to drag amount 0,0 without
    /// further arguments set to true, returning it to its starting scroll position.
    /// </summary>
    public IEnumerator RefreshList(Transform targetTrans)
    {
        yield return null; // 1프레임 쉰다.
        targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
    }

    /// <summary>
    /// Daily countdown tick shared by both daily tabs. It may move the end time back into the
    /// reward phase, extend it by compensationPaymentTime once it runs out, or stop the ticker on
    /// the second run-out.
    /// </summary>
    public void RefreshRemainingTime()
    {
        // A value of 0, meaning no period_time received yet, makes the tick do nothing while the
        // ticker keeps running.
        if (_dailyRankingEndTime > 0)
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            // Same split test as in the callbacks, run against the end time as already stored;
            // when it holds, the stored end is moved back by the offset again.
            if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _dailyRankingEndTime - DailyRankingReward_CheckTime)
            {
                _isDailyRankingCompensationTime = true;
                _dailyRankingEndTime = (_dailyRankingEndTime - DailyRankingReward_CheckTime);
                starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
            }
            else if(remainTime < 0)
            {
                // The first time the countdown is below zero and the flag is false, the end time
                // is extended and the flag set. The next run-out, with the flag now true, clears
                // the flag and cancels the ticker.
                if(_isDailyRankingCompensationTime == false)
                {
                    _isDailyRankingCompensationTime = true;
                    // Example: with an end of 5000 and a compensationPaymentTime of 600, the
                    // countdown continues toward 5600 in reward-time mode.
                    _dailyRankingEndTime = (_dailyRankingEndTime + ConfigDataTable.instance.compensationPaymentTime);
                    starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                    resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                    remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_dailyRankingEndTime);
                }
                else
                {
                    _isDailyRankingCompensationTime = false;
                    CancelInvoke("RefreshRemainingTime");
                }
            }
            else
            {
                // While time remains, the guide text follows the flag, so both daily tabs show the
                // phase that the last state change selected.
                if(_isDailyRankingCompensationTime == true)
                {
                    starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                    resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRankingReward_RemainRewardTime);
                }
                else
                {
                    starTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime);
                    resourceTournamentRemainTimeGuide.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime);
                }
            }
            // Both daily labels show one value from the shared end time, even while only one daily
            // tab is visible.
            starTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);
            resourceTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);

        }   
    }
    
    /// <summary>
    /// Guild countdown tick, refreshing the label from _guildTournamentEndTime. While no deadline
    /// has been stored, it shows the plain remaining-time text and cancels itself.
    /// </summary>
    public void RefreshRemainingTimeForGuildRanking()
    {
        if (_guildTournamentEndTime > 0)
            guildTournamentRemainTime.text =  JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(_guildTournamentEndTime));
        else
        {
            guildTournamentRemainTime.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime);
            // Once cancelled, the ticker runs again only after a guild or guild war tab click
            // starts it anew.
            CancelInvoke("RefreshRemainingTimeForGuildRanking");
        }
    }

}
