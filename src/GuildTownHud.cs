/*
 * Drives the HUD shown while a guild town or fort is on screen. InitUI runs on the first Start and
 * again on each later re-enable: it sets the edit button, clears the interaction flag and the
 * return latch, then calls InitHudUI. InitHudUI shows or hides the resource, shop, join and
 * town-switch widgets depending on whether the viewed guild is the player's own. Moving to another
 * town or fort goes through a confirm popup, then a server read, then guildController.Exit with
 * the mode stored in _gameModeToExit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JWWW;

public class GuildTownHud : Hud
{
    public GameObject shopButtonGo;
    public GameObject editButtonGo;
    public GameObject shopNewCountGo;
    public GameObject guildJoinButtonGo;

    public UISprite shopActiveImage;
    public UISprite shopDeactiveImage;
    public GameObject shopLockImageGo;

    public GameObject guildButtonGo;
    public GameObject guildTrophyGo;
    public GameObject guildWarMapButtonGo;
    public GameObject builderGo;
    public GameObject starGo;
    public GameObject gemGo;
    public GameObject townButtonGroup;
    public UIImageButton guildTownButton;
    public UIImageButton guildFortAButton;
    public UIImageButton guildFortBButton;
    public UIImageButton guildFortCButton;

    /// <summary>
    /// Latch so repeated return taps call Exit only once; InitUI clears it each time the HUD is set
    /// up.
    /// </summary>
    private bool _isReturnButtonPressed = false;

    /// <summary>
    /// Carries the chosen mode across the asynchronous town read: ProceedMoveToTownByType sets it
    /// before the request and ResponseGuildTownRead reads it. It is GUILD for TOWN and GUILD_FORT
    /// for every other type.
    /// </summary>
    private Main.GameModeType _gameModeToExit = Main.GameModeType.GUILD;

    public GameObject everyPlayHud;

    /// <summary>
    /// Gates the return, shop, guild, leaderboard and war-map clicks; InitUI resets it to false, so
    /// only its public setter turns input back on.
    /// </summary>
    public bool interactionEnabled { get; set; }
    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so this flag keeps InitUI from
    /// running twice then; later re-enables refresh the UI through OnEnable.
    /// </summary>
    private bool _isStarted = false;
    void OnEnable()
    {
        if (_isStarted)
        {
            InitUI();
        }
    }

    void Start()
    {
        InitUI();

        _isStarted = true;
    }

    void InitUI()
    {
        // The edit button shows only for a master outside GUILD mode. During WAR1, WAR2 or SCORING
        // it is hidden again when the guild's war status is NONE.
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true && Main.instance.gameMode != Main.GameModeType.GUILD)
        {
            // 리더이면 에딧모드 켜기
            editButtonGo.SetActive(true);

            if(Main.instance.guildDataManager.guildWarStatus == Player.Guild.GuildWarStatus.WAR1 ||
                Main.instance.guildDataManager.guildWarStatus == Player.Guild.GuildWarStatus.WAR2 ||
                Main.instance.guildDataManager.guildWarStatus == Player.Guild.GuildWarStatus.SCORING)
            {
                if(Main.instance.guildDataManager.guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.NONE)
                {
                    // 참가 안했으면 에딧모드 끄기
                    editButtonGo.SetActive(false);
                }
            }
        }
        else
        {
            editButtonGo.SetActive(false);
        }

        // Input stays off after every setup until the flag is set from outside.
        interactionEnabled = false;

        InitHudUI();

        _isReturnButtonPressed = false;

        // The recording HUD is only switched on here, never off.
        if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
            everyPlayHud.SetActive(true);


    }

    void InitHudUI()
    {
        var isMyGuild = Main.instance.guildDataManager.myGuildData.isMyGuild;

        builderGo.SetActive(isMyGuild);
        guildTrophyGo.SetActive(isMyGuild);
        starGo.SetActive(isMyGuild);
        gemGo.SetActive(isMyGuild);
        guildButtonGo.SetActive(isMyGuild);
        // The join button shows only when viewing another guild and the player's guildUid is zero
        // or less.
        guildJoinButtonGo.SetActive(!isMyGuild && Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0);

        shopNewCountGo.SetActive(false);

        // A master in their own guild sees the shop in its locked look (inactive image plus lock
        // icon); tapping it only shows the lock message. Everyone else gets no shop button.
        if (isMyGuild && Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
        {
            shopActiveImage.gameObject.SetActive(false);
            shopDeactiveImage.gameObject.SetActive(true);
            shopLockImageGo.SetActive(true);
            shopButtonGo.SetActive(true);
        }
        else
        {
            shopButtonGo.SetActive(false);
        }

        if (townButtonGroup != null)
        {
            if (Main.instance.guildDataManager.myGuildData.isMyGuild)
            {
                townButtonGroup.SetActive(true);

                var currentTownType = Main.instance.guildController.townType;

                // Rebuilt on each call so the mapping always reflects the current serialized
                // button fields.
                var typeToButton = new Dictionary<Player.Guild.GuildTownType, UIImageButton>();
                typeToButton.Add(Player.Guild.GuildTownType.TOWN, guildTownButton);
                typeToButton.Add(Player.Guild.GuildTownType.FORT_A, guildFortAButton);
                typeToButton.Add(Player.Guild.GuildTownType.FORT_B, guildFortBButton);
                typeToButton.Add(Player.Guild.GuildTownType.FORT_C, guildFortCButton);

                // Re-enable every button first, so one disabled on an earlier setup becomes usable
                // again.
                foreach (var item in typeToButton)
                {
                    if (item.Value != null)
                    {
                        item.Value.isEnabled = true;
                    }
                }

                // Disables only the button for the town currently shown. For example, townType
                // FORT_B disables guildFortBButton and leaves the other three enabled. A type with
                // no entry, such as NONE, leaves all four enabled. The loop stops at the first
                // match.
                foreach(Player.Guild.GuildTownType type in Enum.GetValues(typeof(Player.Guild.GuildTownType)))
                {
                    //같은 길드의 마을/요새중 현재 마을/요새인 버튼은 비활성화
                    if (typeToButton.ContainsKey(type) && currentTownType == type)
                    {
                        UIImageButton button = typeToButton.GetObject(type) as UIImageButton;
                        if(button != null)
                        {
                            button.isEnabled = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                townButtonGroup.SetActive(false);
            }
        }
    }

    private void OnClickReturnButton()
    {
        if (!interactionEnabled)
            return;

        // Second and later taps return here until InitUI clears the latch.
        if (_isReturnButtonPressed == true)
            return;

        //build
        _isReturnButtonPressed = true;

        Main.instance.guildController.Exit(Main.GameModeType.BUILD);
    }

    private void OnClickShopButton()
    {
        if (!interactionEnabled)
            return;

        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GuildShopLock));
    }

    private void OnClickGuildButton()
    {
        if (!interactionEnabled)
            return;

        // Select-move mode is ended before a window is pushed over the town.
        Main.instance.currentController.QuitSelectMoveMode();

        // Members open the member window on its current tab, not as new; visitors get the guest
        // window.
        if(Main.instance.guildDataManager.myGuildData.isMyGuild)
        {
            GuildJoinUserWindow.InitArguments arg = new GuildJoinUserWindow.InitArguments();
            arg.isNew = false;
            arg.setFirstTab = false;
            WindowManager.instance.PushWindow<GuildJoinUserWindow>(arg);
        }
        else
        {
            WindowManager.instance.PushWindow<GuildGuestWindow>();
        }
    }

    /// <summary>
    /// Unlike most handlers, this one ignores interactionEnabled. It refuses with GuildJoin_Error
    /// while the guild hall is unrepaired; otherwise it asks to join the viewed guild's uid.
    /// </summary>
    public void OnClickJoinButton()
    {
        if(Main.instance.guildController.isRepairedGuildHall == false)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoin_Error));
            return;
        }
        NetworkManager.instance.RequestGuildJoin(Main.instance.guildDataManager.myGuildData.guildUid, DidOnRequestGuildJoin);
    }

    /// <summary>
    /// On success, both ranking-list timestamps are reset and InitHudUI reruns, so the join button
    /// and guild widgets reflect the new state; errors only show the server message.
    /// </summary>
    public void DidOnRequestGuildJoin(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
            InitHudUI();
        }
    }

    private void OnClickLeaderBoardButton()
    {
        if (!interactionEnabled)
            return;

        WindowManager.instance.PushWindow<GuildTownLeaderBoardWindow>();
    }

    private void OnClickGuildWarMap()
    {
        if (!interactionEnabled)
            return;

        WindowManager.instance.PushWindow<GuildWarBattleWindow>();
    }

    private void OnClickGuildTownButton()
    {
        MoveToGuildTownByType(Player.Guild.GuildTownType.TOWN);
    }

    private void OnClickGuildFortAButton()
    {
        MoveToGuildTownByType(Player.Guild.GuildTownType.FORT_A);
    }

    private void OnClickGuildFortBButton()
    {
        MoveToGuildTownByType(Player.Guild.GuildTownType.FORT_B);
    }

    private void OnClickGuildFortCButton()
    {
        MoveToGuildTownByType(Player.Guild.GuildTownType.FORT_C);
    }

    /// <summary>
    /// The serialized player data is handed to Exit. The target is EDIT when townType is NONE and
    /// EDIT_GUILD for any town or fort.
    /// </summary>
    private void OnClickEditModeButton()
    {
        Dictionary<string, object> myPlayerData = Main.instance.myPlayerDataManager.playerData.Serialize();

        if (Main.instance.guildController.townType == Player.Guild.GuildTownType.NONE)
        {
            Main.instance.guildController.Exit(Main.GameModeType.EDIT, myPlayerData);
        }
        else
        {
            Main.instance.guildController.Exit(Main.GameModeType.EDIT_GUILD, myPlayerData);
        }
    }

    /// <summary>
    /// Builds a two-button confirm popup. The localized town name fills {0} of the explanation
    /// format, and an unrecognized type leaves that slot empty. Confirm receives townType back
    /// through firstButtonArg; cancel just closes the popup.
    /// </summary>
    private void MoveToGuildTownByType(Player.Guild.GuildTownType townType)
    {
        TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
        arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_Title);

        string descFormat = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_Explanation);
        string targetTownString = string.Empty;
        if (townType == Player.Guild.GuildTownType.TOWN)
        {
            targetTownString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_GuildTown);
        }
        else if (townType == Player.Guild.GuildTownType.FORT_A)
        {
            targetTownString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortA);
        }
        else if (townType == Player.Guild.GuildTownType.FORT_B)
        {
            targetTownString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortB);
        }
        else if (townType == Player.Guild.GuildTownType.FORT_C)
        {
            targetTownString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortC);
        }
        else
        {
            
        }

        arguments.descText = string.Format(descFormat, targetTownString);
        arguments.resourceType = BasePopup.ResourceType.NONE;
        arguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
        arguments.firstButtonClickHandler = ProceedMoveToTownByType;
        arguments.firstButtonArg = townType;
        arguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        arguments.secondButtonClickHandler = CancelMoveToTownByType;
        arguments.secondButtonArg = null;

        PopupManager.instance.Enqueue<TwoButtonPopup>(arguments);
    }

    private void ProceedMoveToTownByType(System.Object arg)
    {
        // The popup is closed first, so it is gone whether or not the read succeeds.
        PopupManager.instance.Dequeue();

        // This cast relies on firstButtonArg having been set to the town type in
        // MoveToGuildTownByType.
        Player.Guild.GuildTownType type = (Player.Guild.GuildTownType)arg;
        if (type == Player.Guild.GuildTownType.TOWN)
        {
            _gameModeToExit = Main.GameModeType.GUILD;
        }
        else
        {
            _gameModeToExit = Main.GameModeType.GUILD_FORT;
        }

        NetworkManager.instance.RequestMyGuildTownRead(type, ResponseGuildTownRead);
    }

    private void CancelMoveToTownByType(System.Object arg)
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// On success, the response dictionary is passed straight to Exit with the mode chosen before
    /// the request; on error the HUD stays and the server message is shown.
    /// </summary>
    private void ResponseGuildTownRead(ServerErrorType errorType, Dictionary<string, object> data)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
        }
        else
        {
            Main.instance.guildController.Exit(_gameModeToExit, data);
        }
    }

    /// <summary>
    /// Loads a fort preset for fortType 1 to 3; any other value falls back to the level 1 path. It
    /// returns null when the loader finds nothing.
    /// </summary>
    private Dictionary<string, object> GetFortData(int fortType)
    {
        string resResourcePath = "Presets/Presets/GuildFortLevel1";

        if(fortType == 1)
        {
            resResourcePath = "Presets/Presets/GuildFortLevel1";
        }
        else if(fortType == 2)
        {
            resResourcePath = "Presets/Presets/GuildFortLevel2";
        }
        else if(fortType == 3)
        {
            resResourcePath = "Presets/Presets/GuildFortLevel3";
        }

        Dictionary<string, object> fortPresetDic = Main.instance.myPlayerDataManager.GetPlayerDataFromRes(resResourcePath);
        if(fortPresetDic == null)
        {
            return null;
        }

        // The preset's "bgData" entry is moved under the key "guildtown"; presets without it are
        // returned unchanged.
        if(fortPresetDic.ContainsKey("bgData") == true)
        {
            Dictionary<string, object> bgData = fortPresetDic.GetObject("bgData") as Dictionary<string, object>;

            fortPresetDic.Remove("bgData");
            fortPresetDic.Add("guildtown", bgData);
        }

        return fortPresetDic;
    }
}
