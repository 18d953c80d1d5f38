/*
 * Sends gameplay, economy, account and guild analytics through the Tapjoy Unity SDK, and manages
 * three content placements together with the callbacks and rewards tied to them. A caller uses the
 * singleton `instance` set in Awake and must call InitPlacement before any placement method,
 * because that call creates the placements and the callback dictionary. Every Track and Set method
 * follows the same gate. It returns at once in the editor market type, and most of them also
 * return when the ini turns statistics off. It then builds string parameters and numeric values,
 * often bucketing trophies through GetUserTrophyArea, and makes one or more SDK calls. Reward and
 * dismiss callbacks from the SDK end in a server inbox refresh, which then updates the build HUD's
 * inbox count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Hud;

namespace RenriVo.Manager;

/// <summary>
/// A MonoBehaviour singleton. The static `_instance` points at the last instance that ran Awake and
/// is cleared in OnDestroy. The Tapjoy placement events are static, so this object subscribes to
/// them in InitPlacement and unsubscribes in OnDestroy.
/// </summary>
public class FiveRocksManager : MonoBehaviour
{
    #region enum
    /// <summary>
    /// The value's ToString() is the first parameter of the login event, so renaming a member
    /// changes the string recorded for past and future logins alike.
    /// </summary>
    public enum PARAM_LOGIN_TYPE
    {
        GOOGLE,
        FACEBOOK,
        GUEST,
        NEXON
    }

    public enum PARAM_MARKET_TYPE
    {
        GOOGLE,
        TSTORE,
        NAVER,
        APPLE,
    }

    /// <summary>
    /// Used by TrackAttackResult and TrackAttackStart. MISSION is the one value that
    /// TrackAttackResult treats differently: it stops before the per-market event.
    /// </summary>
    public enum PARAM_ATTACK_TYPE
    {
        NORMAL,
        MISSION,
        FEVER_MODE,
        WIN_STREAK,
        GUILDWAR,
    }

    /// <summary>
    /// Not passed in by callers. TrackUseGem and TrackEarnGem pick EVENT when a discountEventId is
    /// given (any non-null string, even an empty one) and NORMAL otherwise. Only the choice is
    /// sent, never the id.
    /// </summary>
    public enum PARAM_DYNAMIC_EVENT_TYPE
    {
        NORMAL,
        EVENT,
    }

    /// <summary>
    /// Sent by name as the first parameter of the get-hero event, next to a grade string such as
    /// "5_Star Hero".
    /// </summary>
    public enum PARAM_GET_HERO_TYPE
    {
        NORMAL_SUMMON,
        PREMIUM_SUMMON,
        COMBINE,
        VOUCHER
    }

    public enum PARAM_ENHANCE_HERO_TYPE
    {
        NORMAL,
        SPECIAL
    }

    /// <summary>
    /// Names the battle mode for the next-battle events, where it goes out as text. Its members are
    /// not the same as PARAM_ATTACK_TYPE.
    /// </summary>
    public enum PARAM_NEXT_BATTLE_MODE_TYPE
    {
        MISSION,
        ATTACK,
        SPECIAL_MISSION,
        WIN_STREAK,
    }

    /// <summary>
    /// Chosen inside TrackStartNextBattleRightNow from the gem count: a usedGem above 0 gives
    /// USE_GEM, and 0 or less gives FREE.
    /// </summary>
    public enum PARAM_NEXT_BATTLE_RIGHTNOW_TYPE
    {
        USE_GEM,
        FREE
    }

    /// <summary>
    /// The source of gems for TrackEarnGem, sent as the event's first parameter. The amount goes as
    /// the numeric value.
    /// </summary>
    public enum GEM_EARN_TYPE
    {
        PURCHASE,
        MISSION,
        ACHIEVEMENT,
        OBSTACLE,
        LEVELUP,
        INBOX,
    }

    /// <summary>
    /// The gem sink for TrackUseGem. The name is sent as the first parameter of both the use-gem
    /// event and the after-purchase follow-up event, so each member must stay unique and stable for
    /// reports to line up.
    /// </summary>
    public enum GEM_USE_TYPE
    {
        UPGRADE_BUILDING_FINISH_NOW,
        REBUILD_BUILDING_FINISH_NOW,
        REPAIR_BUILDING_FINISH_NOW,
        REMOVE_OBSTACLE_FINISH_NOW,
        TROOP_TRAIN_FINISH_NOW,
        TROOP_RESEARCH_FINISH_NOW,
        BUY_BUILDER,
        BUY_SHIELD,
        BUY_GOLD,
        BUY_NECTAR,
        HERO_LEVEL_UP,
        HERO_COOLTIME_FINISH_NOW,
        HERO_PREMIUM_SUMMON,
        BUY_HERO_ITEM,
        OPEN_BOX_ONE_MORE,
        REVIVE_IN_NEXT_BATTLE,
        TROOP_TRANSFER_COOLTIME_FINISH_NOW,
        TROOP_DONATION_COOLTIME_FINISH_NOW,
        GUILD_DONATION,
        ADD_RESEARCH_SLOT,
        ADD_MULTISEARCH_RESEARCH_SLOT,
        MULTISEARCH_RESEARCH_FINISH_NOW,
        TEN_PREMIUM_SUMMON,
        CHANGE_NICKNAME,
        BUY_BUILDING,
        BUY_GOD_STATUE,
        BUY_AETHER,
        BUY_EMBLEM,
        BUY_HELLGATE_KEY,
        BUY_TRAP_AUTO_REFILL,
        UPGRADE_EQUIP,
        UNEQUIP,
        WIN_STREAK_REVIVE,
        HADES_MISSION_REVIVAL,
        HADES_MISSION_CONTINUE,
        HADES_MISSION_OPEN_BOX_ONE_MORE,
        GUILD_TROOP_DONATION_COOLTIME_RESET,
        GUILD_TROOP_RECEIVE_COOLTIME_RESET,
    }

    /// <summary>
    /// The action a gem was spent on inside the guild town. Both TrackUseGemInGuildTown overloads
    /// send it as text.
    /// </summary>
    public enum GUILD_TOWN_GEM_USE_TYPE
    {
        FINISH_NOW,
        EXCHANGE_STAR,
        CHANGE_GUILD_NAME,
    }

    /// <summary>
    /// Shared by all three guild fort trackers (A, B and C). Which fort it was is carried by the
    /// event name, not by this value.
    /// </summary>
    public enum GUILD_FORT_GEM_USE_TYPE
    {
        UPGRADE_FINISH_NOW,
        REPAIR_FINISH_NOW,
        EXCHANGE_STAR,
    }

    /// <summary>
    /// Names the resource in transcend, equip and crystal events and labels Hades box rewards. NONE
    /// is never picked by the code in this file, but a caller may still pass it.
    /// </summary>
    public enum RESOURCE_TYPE
    {
        NONE,
        GOLD,
        NECTAR,
        AETHER,
        GEM,
    }

    public enum EQUIP_TYPE
    {
        NONE,
        WEAPON,
        ARMOR,
        WING,
    }

    /// <summary>
    /// Besides being passed in by callers, the member names serve as the labels of the named values
    /// in the emblem possession events, e.g. "EMBLEM_GLORY" with the glory count.
    /// </summary>
    public enum EMBLEM_TYPE
    {
        NONE,
        EMBLEM_GLORY,
        EMBLEM_FIRE,
        EMBLEM_WISDOM,
        EMBLEM_GREED,
        EMBLEM_ADVENTURE,
    }
    #endregion

    /// <summary>
    /// The length of the after-purchase gem-use sequence. TrackUseGem numbers each follow-up use as
    /// this value minus the remaining player counter plus one, so the counter is expected to run
    /// from this value down to 1.
    /// </summary>
    const int      USE_GEM_TRAKCING_COUNT          = 5;
    
    //cohort variable indexes
    public const int TOWNHALL_LEVEL   = 1;
    /// <summary>
    /// This slot gets a trophy bucket string from GetUserTrophyArea, not the raw trophy count.
    /// </summary>
    public const int USER_TROPHY      = 3;
    public const int GUIDE_AND_HUD    = 4;
    public const int BALANCE_TYPE     = 5;

    //categories
    const string CATEGORY_TUTORIAL                          = "Tutorial";
    const string CATEGORY_RESOURCES                         = "Resources";
    const string CATEGORY_BUILDING                          = "Building";
    const string CATEGORY_ATTACK                            = "Attack";
    const string CATEGORY_HERO                              = "Hero";
    const string CATEGORY_MISSION                           = "Mission";
    const string CATEGORY_DAILY_MISSION                     = "Daily Mission";
    const string CATEGORY_SPECIAL_MISSION                   = "Special Mission";
    const string CATEGORY_ACCOUNT                           = "User Account";
    const string CATEGORY_GUILD                             = "Guild";
    const string CATEGORY_GUILDWAR                          = "GuildWar";
    const string CATEGORY_EVERYPLAY                         = "Everyplay";
    const string CATEGORY_HERO_QUEST                        = "Hero Quest";
    const string CATEGORY_HADES_MISSION                     = "Hades Mission";
    const string CATEGORY_MULTI_SEARCH                      = "Multi Search";
    const string CATEGORY_WIN_STREAK                        = "Win Streak";
    const string CATEGORY_SHOP                              = "Shop";
    const string CATEGORY_SOCIAL                            = "Social";
    const string CATEGORY_USER_STATUS                       = "User Status";
    
    //events
    const string EVENT_LOGIN                                = "USER LOGIN";
    const string EVENT_LOGIN_LEVEL                          = "Login_Level_Trophy";
    const string EVENT_CHANGE_COUNTRY_CODE                  = "Change Country Code";
    const string EVENT_EARN_GEM                             = "EARN GEM";
    const string EVENT_USE_GEM                              = "USE GEM";
    const string EVENT_USE_GEM_AFTER_PURCHASED              = "USE GEM AFTER PURCHASED";
    /// <summary>
    /// The enter, skip and record tutorial names, and the activate and clear-daily mission names,
    /// end in "_" because some trackers append a step number or id to make the final event name,
    /// e.g. "ENTER TUTORIAL STEP_" plus 3 gives "ENTER TUTORIAL STEP_3".
    /// </summary>
    const string EVENT_ENTER_TUTORIAL                       = "ENTER TUTORIAL STEP_";
    const string EVENT_SKIP_TUTORIAL                        = "SKIP TUTORIAL STEP_";
    const string EVENT_RECORD_TUTORIAL                      = "RECORD TUTORIAL CHECK POINT_";
    const string EVENT_FIRST_VISIT                          = "FIRST VISIT";
    const string EVENT_TRY_INPUT_NICKNAME                   = "TRY INPUT NICKNAME";
    const string EVENT_REGISTER_NICKNAME_SUCCEED            = "REGISTER NICKNAME SUCCEED";
    const string EVENT_ACTIVATE_MISSION                     = "ACTIVATE MISSION ID_";
    const string EVENT_CLEAR_DAILY_MISSION                  = "CLEAR DAILY MISSION ID_";
    const string EVENT_SPECIAL_MISSION_RESULT               = "SpecialMission_Beta(Clear)";
    const string EVENT_SPECIAL_MISSION_RESULT_512RAM        = "SpecialMission_Beta(Clear) 512RAM";
    const string EVENT_TRY_SPECIAL_MISSION                  = "EVENT_TRY_SPECIAL_MISSION";
    const string EVENT_SPECIAL_MISSION_BUYING_KEY           = "EVENT_SPECIAL_MISSION_BUYING_KEY";
    const string EVENT_CLEAR_SPECIAL_MISSION                = "EVENT_CLEAR_SPECIAL_MISSION";
    const string EVENT_ATTACK_RESULT                        = "ATTACK_RESULT";
    /// <summary>
    /// Only one of these three names is sent per attack, chosen by the ini market type.
    /// TrackGuildWarAttack reuses them under the guild war category.
    /// </summary>
    const string EVENT_ATTACK_RESULT_AOS                    = "ATTACK_RESULT_AOS";
    const string EVENT_ATTACK_RESULT_IOS                    = "ATTACK_RESULT_IOS";
    const string EVENT_ATTACK_RESULT_FACEBOOK               = "ATTACK_RESULT_FACEBOOK";
    const string EVENT_ATTACK_TRY_REVENGE                   = "ATTACK_TRY_REVENGE";
    const string EVENT_ATTACK_START_NEXT_BATTLE_RIGHTNOW    = "EVENT_ATTACK_START_NEXT_BATTLE_RIGHTNOW";
    const string EVENT_START_NEXT_BATTLE_RIGHTNOW_WITH_GEM  = "EVENT_START_NEXT_BATTLE_RIGHTNOW_WITH_GEM";
    const string EVENT_TRAINING_MODE                        = "TRAINING_MODE";
    const string EVENT_ATTACK_AIR_UNIT_PERCENT              = "ATTACK_AIR_UNIT_PERCENTAGE";
    const string EVENT_ATTACK_TROOP_COUNT                   = "ATTACK_TROOP_COUNT";
    const string EVENT_GET_HERO                             = "GET HERO";
    const string EVENT_ENHANCE_HERO                         = "ENHANCE HERO";
    const string EVENT_ENHANCE_HERO_USING_EXPSTONE          = "ENHANCE HERO USING EXP STONE";
    const string EVENT_10_PREMIUM_HERO                      = "10 PREMIUM HERO";
    const string EVENT_BUY_HERO_WEAPON                      = "BUY_HERO_WEAPON";
    const string EVENT_BUY_HERO_ARMOR                       = "BUY_HERO_ARMOR";
    /// <summary>
    /// A prefix: TrackUpgradeTownhall appends "Lv" and a two-digit level, e.g.
    /// "Upgrade_BgTownhall_Lv07".
    /// </summary>
    const string EVENT_UPGRADE_TOWNHALL                     = "Upgrade_BgTownhall_";
    const string EVENT_UPGRADE_BUILDING_RIGHTNOW            = "UPGRADE_BUILDING_RIGHTNOW";
    const string EVENT_PREMIUM_SUMMON_HERO                  = "PREMIUM_SUMMON_HERO";
    const string ENHANCE_HERO_WITH_GEM                      = "ENHANCE_HERO_WITH_GEM";
    const string EVENT_BULDING_UPGRADE_AND_FINISH           = "EVENT_BULDING_UPGRADE_AND_FINISH";
    const string EVENT_MULTI_BULDING_UPGRADE_AND_FINISH     = "EVENT_MULTI_BULDING_UPGRADE_AND_FINISH";
    const string EVENT_GUILD_TROOP_DONATION_COUNT           = "Troop Donation Count";
    const string EVENT_GUILD_TROOP_RECEIVE_COUNT            = "Troop Receive Count";
    const string EVENT_GUILD_TROOP_DONATION_COOLTIME        = "Donation CoolTime";
    const string EVENT_GUILD_TROOP_RECEIVE_COOLTIME         = "Receive CoolTime";
    const string EVENT_GUILD_NOTIFY_MESSAGE                 = "Notify Guild Message";
    const string EVENT_GUILD_PUSH_MESSAGE_GEM_COST          = "Push Guild Notify Gem";
    const string EVENT_GUILD_SPARRING                       = "Sparring";
    const string EVENT_GUILD_TOWN_USE_STAR                  = "Use Star";
    const string EVENT_GUILD_TOWN_USE_GEM                   = "Use Gem";
    const string EVENT_GUILD_FORT_A_USE_GEM                 = "Used Gem in GuildFort A";
    const string EVENT_GUILD_FORT_B_USE_GEM                 = "Used Gem in GuildFort B";
    const string EVENT_GUILD_FORT_C_USE_GEM                 = "Used Gem in GuildFort C";
    const string EVENT_GUILD_FORT_A_USE_STAR                = "Used Star in GuildFort A";
    const string EVENT_GUILD_FORT_B_USE_STAR                = "Used Star in GuildFort B";
    const string EVENT_GUILD_FORT_C_USE_STAR                = "Used Star in GuildFort C";
    const string EVENT_GUILD_TOWN_DONATION_GEM              = "Donation Gem";
    const string EVENT_GUILD_AD                             = "Guild Ad";
    const string EVENT_GUILD_WAR_REGISTER                   = "GuildWar Register";
    const string EVENT_GUILD_WAR_ATTACK                     = "GuildWar Attack";
    const string EVENT_GUILD_WAR_ATTACK_AOS                 = "GuildWar Attack Aos";
    const string EVENT_GUILD_WAR_ATTACK_IOS                 = "GuildWar Attack Ios";
    const string EVENT_GUILD_WAR_ATTACK_FACEBOOK            = "GuildWar Attack Facebook";
    const string EVENT_GUILD_WAR_AIR_UNIT_PERCENT           = "GuildWar Air Unit Percent";
    const string EVENT_GUILD_WAR_ENEMY_REPLAY               = "GuildWar Enemy Guild Replay";
    const string EVENT_GUILD_WAR_REPLAY                     = "GuildWar My Guild Replay";
    const string EVENT_HERO_SLOT_BUY                        = "HeroSlotBuy";
    const string EVENT_EVERYPLAY_STOP_RECORDING             = "Stop Recording";
    const string EVENT_EVERYPLAY_UPLOAD_COMPLETE            = "Upload Video Complete";
    const string EVENT_TUTORIAL_STEP_AND_NAME                 = "TUTORIAL STEP AND NAME";
    const string EVENT_RETURNING_USER                         = "RETURNING USER";
    const string EVENT_CONNECTED_SERVICE                      = "CONNECTED SERVICE";
    const string EVENT_PUSH                                   = "PUSH EVENT";
    const string EVENT_LATENCY                                = "LATENCY";
    const string EVENT_DEVICE_SPEC                            = "DEVICE SPEC";
    const string EVENT_GRAPHIC_MODE                           = "GRAPHIC MODE";
    const string EVENT_VIP_LEVEL                              = "VIP LEVEL";
    const string EVENT_POSSESSION_GEM_AETHER                  = "POSSESSION GEM AETHER";
    const string EVENT_POSSESSION_GOLD_NECTAR                 = "POSSESSION GOLD NECTAR";
    const string EVENT_POSSESSION_HERO                        = "POSSESSION HERO";
    const string EVENT_POSSESSION_HERO2                       = "POSSESSION HERO2";
    const string EVENT_POSSESSION_TRANSCEND_HERO              = "POSSESSION TRANSCEND HERO";
    const string EVENT_POSSESSION_EMBLEM                      = "POSSESSION EMBLEM";
    const string EVENT_POSSESSION_EMBLEM1                     = "POSSESSION EMBLEM1";
    const string EVENT_FIRST_PURCHASE_GEM                     = "FIRST PURCHASE GEM";
    const string EVENT_REPURCHASE_GEM                         = "REPURCHASE GEM";
    const string EVENT_RESOURCE_BOOST                         = "RESOURCE BOOST";
    const string EVENT_INVITE_FRIEND                          = "INVITE FRIEND";
    const string EVENT_INVITE_FRIEND_REWARD                   = "INVITE FRIEND REWARD";
    const string EVENT_PURCHASE_EVENT_ITEM                    = "PURCHASE EVENT ITEM";
    const string EVENT_BUY_PACKAGE_SHOP_ITEM                  = "BUY PACKAGE SHOP ITEM";
    const string EVENT_BUY_EMBLEM                             = "BUY EMBLEM";
    const string EVENT_BUY_INVENTORY_SLOT                     = "BUY INVENTORY SLOT";
    const string EVENT_BUY_TRAP_AUTO_REFILL                   = "BUY TRAP AUTO REFILL";
    const string EVENT_BUY_FIRST_BUILDER                      = "BUY FIRST BUILDER";
    const string EVENT_REMOVE_AD_OBSTACLE                     = "REMOVE AD OBSTACLE";
    const string EVENT_ARMYSHIP_LEVEL_ON_TOWNHALL_UPGRADE     = "ARMYSHIP LEVEL ON TOWNHALL UPGRADE";
    const string EVENT_CLOUD_ALTAR_WISH                       = "CLOUD ALTAR WISH";
    const string EVENT_ATTACK_START                           = "ATTACK START";
    const string EVENT_ATTACK_SEARCH_COUNT                    = "ATTACK SEARCH COUNT";
    const string EVENT_MISSION_FINISH                         = "MISSION FINISH";
    const string EVENT_MISSION_END                            = "MISSION END";
    const string EVENT_CLEAR_ALL_DAILY_MISSION                = "CLEAR ALL DAILY MISSION";
    const string EVENT_MULTI_SEARCH_COUNT                     = "MULTI SEARCH COUNT";
    const string EVENT_MULTI_SEARCH_ALL_CLEAR                 = "MULTI SEARCH ALL CLEAR";
    const string EVENT_MULTI_SEARCH_AGAIN                     = "MULTI SEARCH AGAIN";
    const string EVENT_MULTI_SEARCH_SCOUT                     = "MULTI SEARCH SCOUT";
    const string EVENT_WIN_STREAK_RETRY                       = "WIN STREAK RETRY";
    const string EVENT_WIN_STREAK_GET_REWARD                  = "WIN STREAK GET REWARD";
    const string EVENT_WIN_STREAK_REVIVE_HERO                 = "WIN STREAK REVIVE HERO";
    const string EVENT_HADES_MISSION_START                    = "HADES MISSION START";
    const string EVENT_HADES_MISSION_END                      = "HADES MISSION END";
    const string EVENT_HADES_MISSION_CONTINUE                 = "HADES MISSION CONTINUE";
    const string EVENT_HADES_MISSION_BOX_REWARD               = "HADES MISSION BOX REWARD";
    const string EVENT_GET_7GRADE_HERO                        = "GET 7GRADE HERO";
    const string EVENT_GET_TERM_GROWTH_HERO                   = "GET TERM GROWTH HERO";
    const string EVENT_TERM_GROWTH_HERO_LEVEL_COMPLETE        = "TERM GROWTH HERO LEVEL COMPLETE";
    const string EVENT_TRANSCEND_HERO                         = "TRANSCEND HERO";
    const string EVENT_DRAGON_WAKE                            = "DRAGON WAKE";
    const string EVENT_DRAGON_CHARGE_EMBLEM                   = "DRAGON CHARGE EMBLEM";
    const string EVENT_SUMMON_WING                            = "SUMMON WING";
    const string EVENT_UPGRADE_EQUIP                          = "UPGRADE EQUIP";
    const string EVENT_BREAK_EQUIP                            = "BREAK EQUIP";
    const string EVENT_UNEQUIP                                = "UNEQUIP";
    const string EVENT_CRAFT_CRYSTAL                          = "CRAFT CRYSTAL";
    const string EVENT_SEND_HERO_QUEST                        = "SEND HERO QUEST";
    const string EVENT_CANCEL_SEND_HERO_QUEST                 = "CANCEL SEND HERO QUEST";
    const string EVENT_COMPLETE_HERO_QUEST_RIGHTNOW           = "COMPLETE HERO QUEST RIGHTNOW";
    const string EVENT_GUILD_HERO_PURCHASE                    = "Guild Hero Purchase";
    
    /// <summary>
    /// Placement names. Each is passed to CreatePlacement, is the key in the callback dictionary,
    /// and is matched against placement.GetName() in the SDK callbacks, so the three uses must stay
    /// the same string.
    /// </summary>
    public const string PLACEMENT_TEST                         = "test";
    public const string PLACEMENT_CHECK_TAPJOY_TARGET          = "Check Tapjoy Target";
    public const string PLACEMENT_STORE_TAPJOY_BUTTON_CLICK    = "Store Tapjoy Button Click";

    #region private parameters
    /// <summary>
    /// The fallback placement. The request, show and has-content switches send every unmatched name
    /// to it.
    /// </summary>
    private TapjoyUnity.TJPlacement                         _placement;
    private TapjoyUnity.TJPlacement                         _placementShowTapjoyButton;
    private TapjoyUnity.TJPlacement                         _placementStoreTapjoyButtonClick;
    /// <summary>
    /// Maps a placement name to the callback to run when that placement's content is ready. It is
    /// null until InitPlacement and after OnDestroy.
    /// </summary>
    private Dictionary<string, PlacementReadyCallback>      _placementCallbackDictionary;

    /// <summary>
    /// Takes no arguments, so a callback learns only that content is ready and must query
    /// HasPlacementContent or ShowPlacementContent itself.
    /// </summary>
    public delegate void PlacementReadyCallback();
    #endregion

    #region singleton
    private static FiveRocksManager _instance;
    /// <summary>
    /// Null before the first Awake and after OnDestroy, so callers that may run at those times see
    /// a null reference.
    /// </summary>
    public static FiveRocksManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The last instance to wake wins; nothing here stops a second instance from replacing the
    /// first.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Must run before RequestFiveRocksEvent, ShowPlacementContent or HasPlacementContent, since
    /// those dereference the placement fields and the dictionary without null checks. It creates
    /// the three placements by name and subscribes every SDK placement event.
    /// </summary>
    public void InitPlacement()
    {
        _placement                         = TapjoyUnity.TJPlacement.CreatePlacement(PLACEMENT_TEST);
        _placementShowTapjoyButton         = TapjoyUnity.TJPlacement.CreatePlacement(PLACEMENT_CHECK_TAPJOY_TARGET);
        _placementStoreTapjoyButtonClick   = TapjoyUnity.TJPlacement.CreatePlacement(PLACEMENT_STORE_TAPJOY_BUTTON_CLICK);

        TapjoyUnity.TJPlacement.OnContentReady      += OnPlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentDismiss    += OnPlacementContentDismiss;
        TapjoyUnity.TJPlacement.OnContentShow       += OnPlacementContentShow;
        TapjoyUnity.TJPlacement.OnRequestFailure    += HandlePlacementRequestFailure;
        TapjoyUnity.TJPlacement.OnRequestSuccess    += HandlePlacementRequestSuccess;
        TapjoyUnity.TJPlacement.OnPurchaseRequest   += HandleOnPurchaseRequest;
        TapjoyUnity.TJPlacement.OnRewardRequest     += HandleOnRewardRequest;

        // The dictionary is created only once. Later calls reuse and empty it, which drops any
        // callbacks registered before.
        if (_placementCallbackDictionary == null)
        {
            _placementCallbackDictionary = new Dictionary<string, PlacementReadyCallback>();
        }
        _placementCallbackDictionary.Clear();
    }

    /// <summary>
    /// Unsubscribes the same handlers InitPlacement added, so the static SDK events do not keep
    /// calling into a destroyed object. Then it drops the callbacks and the singleton.
    /// </summary>
    void OnDestroy()
    {
        TapjoyUnity.TJPlacement.OnContentReady      -= OnPlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentDismiss    -= OnPlacementContentDismiss;
        TapjoyUnity.TJPlacement.OnContentShow       -= OnPlacementContentShow;
        TapjoyUnity.TJPlacement.OnRequestFailure    -= HandlePlacementRequestFailure;
        TapjoyUnity.TJPlacement.OnRequestSuccess    -= HandlePlacementRequestSuccess;
        TapjoyUnity.TJPlacement.OnPurchaseRequest   -= HandleOnPurchaseRequest;
        TapjoyUnity.TJPlacement.OnRewardRequest     -= HandleOnRewardRequest;
            
        if (_placementCallbackDictionary != null)
        {
            _placementCallbackDictionary.Clear();
        }
        _placementCallbackDictionary = null;

        _instance = null;
    }
    #endregion

    #region FiveRocks API
    /// <summary>
    /// Registers an optional ready callback for the placement name, then asks the SDK to fetch
    /// content for it. The call with no arguments ("none", no callback) stores nothing and requests
    /// the test placement.
    /// </summary>
    public void RequestFiveRocksEvent(string placementName = "none", PlacementReadyCallback callback = null)
    {
        if(IsEditorMode() == true)
        {
            return;
        }

        // A later call with the same name replaces the earlier callback. Entries stay until
        // InitPlacement or OnDestroy clears them, so a callback can fire on every later ready
        // event.
        if(placementName.Equals("none") == false && callback != null)
        {
            _placementCallbackDictionary[placementName] = callback;
        }

        switch(placementName)
        {
            // These two placements are requested only when the server message's tapjoyFlag is true
            // and a callback was given. Otherwise the callback may be stored but nothing is
            // fetched, so it does not run from this call.
            case PLACEMENT_CHECK_TAPJOY_TARGET:
                if(JWWW.instance.serverMessage.tapjoyFlag == true && callback != null)
                    _placementShowTapjoyButton.RequestContent();
                break;
            case PLACEMENT_STORE_TAPJOY_BUTTON_CLICK:
                if(JWWW.instance.serverMessage.tapjoyFlag == true && callback != null)
                    _placementStoreTapjoyButtonClick.RequestContent();
                break;
            case PLACEMENT_TEST:
                _placement.RequestContent();
                break;
            // Any name not listed, including the "none" default, fetches the test placement.
            default:
                _placement.RequestContent();
                break;
        }
    }

    /// <summary>
    /// Shows content already fetched by RequestFiveRocksEvent. Only the store-button placement has
    /// its own case; every other name, including the target-check placement, shows the test
    /// placement.
    /// </summary>
    public void ShowPlacementContent(string placementName = "")
    {
        if(IsEditorMode() == true)
        {
            return;
        }
        switch(placementName)
        {
            case PLACEMENT_STORE_TAPJOY_BUTTON_CLICK:
                _placementStoreTapjoyButtonClick.ShowContent();
                break;
            case PLACEMENT_TEST:
                _placement.ShowContent();
                break;
            default:
                _placement.ShowContent();
                break;
        }
    }

    /// <summary>
    /// Reports whether the named placement has content ready. It returns false in the editor market
    /// type without touching the SDK, and unknown names check the test placement.
    /// </summary>
    public bool HasPlacementContent(string placementName = "")
    {
        if(IsEditorMode() == true)
        {
            return false;
        }
        
        switch(placementName)
        {
            case PLACEMENT_CHECK_TAPJOY_TARGET:
                return _placementShowTapjoyButton.IsContentAvailable();
            case PLACEMENT_STORE_TAPJOY_BUTTON_CLICK:
                return _placementStoreTapjoyButtonClick.IsContentAvailable();
            case PLACEMENT_TEST:
                return _placement.IsContentAvailable();
            default:
                return _placement.IsContentAvailable();
        }
    }

    /// <summary>
    /// Subscribed to OnRequestFailure. After the editor check the body is empty, so a failed
    /// request has no effect here, and any callback stored for that placement simply never runs.
    /// </summary>
    public void HandlePlacementRequestFailure(TapjoyUnity.TJPlacement placement, string error)
    {
        if(IsEditorMode() == true)
        {
            return;
        }

    }

    public void HandlePlacementRequestSuccess(TapjoyUnity.TJPlacement placement)
    {
        if(IsEditorMode() == true)
        {
            return;
        }

    }

    /// <summary>
    /// Subscribed to OnPurchaseRequest. Purchase requests from placements are received but not
    /// acted on.
    /// </summary>
    public void HandleOnPurchaseRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string productId)
    {
        if(IsEditorMode() == true)
        {
            return;
        }
    }

    /// <summary>
    /// Subscribed to OnRewardRequest. It forwards only the item id to the server; the server's
    /// answer arrives in DidOnFiveRocksRewardOffered.
    /// </summary>
    public void HandleOnRewardRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string itemId, int quantity)
    {
        if(IsEditorMode() == true)
        {
            return;
        }

        // The quantity from the SDK is not passed on, so the amount granted is whatever the server
        // decides for that item id.
        NetworkManager.instance.RequestFiveRocksReward(itemId, DidOnFiveRocksRewardOffered);
    }

    /// <summary>
    /// Identifies the user to the SDK. Like the other Set and Track methods, it does nothing in the
    /// editor market type or when statistics are off.
    /// </summary>
    public void SetUserId(string userId)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        // This useStatistic check appears in nearly every tracker. When it is false the SDK is not
        // called at all, so a changed ini setting takes effect on the next call.
        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.SetUserID(userId);
	}

	public void SetUserLevel(int level)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.SetUserLevel(level);
	}

	public void SetUserFriendCount(int count)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.SetUserFriendCount(count);
	}

	public void SetTownHallLevel(int level)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // Stores the town hall level as text in cohort slot TOWNHALL_LEVEL, e.g. 7 becomes "7".
        TapjoyUnity.Tapjoy.SetUserCohortVariable(TOWNHALL_LEVEL, level.ToString());
	}

	public void SetUserTrophy(int trophy)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

         if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        // Stores the bucket name instead of the count, e.g. 850 trophies give
        // "NewTrophy_0800_1199", so all users in a 400-trophy band share one cohort value.
        TapjoyUnity.Tapjoy.SetUserCohortVariable(USER_TROPHY, GetUserTrophyArea(trophy));
	}

    /// <summary>
    /// Only the editor check gates this call, so the cohort value is set even when statistics are
    /// off. SetBalanceType below does the same.
    /// </summary>
    public void SetGuideAndHudType(string type)
    {
        if (IsEditorMode() == true)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.SetUserCohortVariable(GUIDE_AND_HUD, type);
    }

    public void SetBalanceType(string type)
    {
        if (IsEditorMode() == true)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.SetUserCohortVariable(BALANCE_TYPE, type);
    }

    /// <summary>
    /// Sends the login event with the login type's name as its only parameter and a value of 0.
    /// </summary>
    public void TrackUserLogin(PARAM_LOGIN_TYPE type)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_LOGIN, type.ToString(), null, 0);
	}

	public void TrackUserLoginLevel(int level, int trophy)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // "D3" pads the level to three digits, e.g. 5 becomes "005", so levels sort correctly as
        // text; the second parameter is the trophy bucket.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_LOGIN_LEVEL, string.Format("{0}", level.ToString("D3")), GetUserTrophyArea(trophy), 0);
	}

    public void TrackChangeCountryCode(string from, string to)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // A null or empty country code is sent as the text "NULL", so the event always has both
        // parameters.
        var param0 = !string.IsNullOrEmpty(from) ? from : "NULL";
        var param1 = !string.IsNullOrEmpty(to) ? to : "NULL";

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_CHANGE_COUNTRY_CODE, param0, param1, 0);
    }

	/// <summary>
	/// Sends a use-gem event for every spend. While the player's gem tracking counter is positive,
	/// it also sends a numbered after-purchase event and lowers the counter by one.
	/// </summary>
	public void TrackUseGem(GEM_USE_TYPE useType, int usedGem, string discountEventId = null)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // The second parameter depends only on whether discountEventId is null; the gem amount is
        // the numeric value.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_RESOURCES, EVENT_USE_GEM, useType.ToString(),
            discountEventId != null ? PARAM_DYNAMIC_EVENT_TYPE.EVENT.ToString() : PARAM_DYNAMIC_EVENT_TYPE.NORMAL.ToString(),
            usedGem);

        // The counter is read from, and written back to, the player data manager, so it persists
        // across calls and stops the follow-up events once it reaches 0.
        if (Main.instance.myPlayerDataManager.userGemTrackingCount > 0)
        {
            // Turns the remaining count into a position in the sequence. With
            // USE_GEM_TRAKCING_COUNT at 5, a counter of 5 gives 1, 3 gives 3, and 1 gives 5.
            var trackingCount = (USE_GEM_TRAKCING_COUNT - Main.instance.myPlayerDataManager.userGemTrackingCount) + 1;
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_RESOURCES, EVENT_USE_GEM_AFTER_PURCHASED, useType.ToString(), string.Format("{0}", trackingCount), "UsedGem", usedGem, null, 0, null, 0);
            // Lowered only after the event is sent, so with a counter of 1 the fifth use is still
            // tracked before the counter hits 0.
            Main.instance.myPlayerDataManager.userGemTrackingCount--;
        }

	}

    /// <summary>
    /// The earning counterpart of TrackUseGem, with the same choice of EVENT or NORMAL. There is no
    /// after-purchase sequence.
    /// </summary>
    public void TrackEarnGem(GEM_EARN_TYPE earnType, int earnGem, string discountEventId = null)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_RESOURCES, EVENT_EARN_GEM, earnType.ToString(),
            discountEventId != null ? PARAM_DYNAMIC_EVENT_TYPE.EVENT.ToString() : PARAM_DYNAMIC_EVENT_TYPE.NORMAL.ToString(),
            earnGem);
    }

    /// <summary>
    /// Returns USE_GEM_TRAKCING_COUNT, the value that TrackUseGem's numbering expects the player
    /// counter to start at.
    /// </summary>
    public int GetUsedGemTrackingCount()
    {
        return USE_GEM_TRAKCING_COUNT;
    }

	/// <summary>
	/// The step number goes into the event name itself, e.g. step 12 sends "ENTER TUTORIAL STEP_12"
	/// with the step name as its parameter, so each step is its own event.
	/// </summary>
	public void TrackTutorialStep(int curTutorialStep, string stepName)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_ENTER_TUTORIAL + curTutorialStep.ToString(), stepName, null, 0);
	}

	/// <summary>
	/// Unlike entering a step, a skip uses one fixed event name. The step goes into the first
	/// parameter as "Tutorial Step : 12" and the step name into the second.
	/// </summary>
	public void TrackSkipTutorialStep(int curTutorialStep, string stepName)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_SKIP_TUTORIAL, ("Tutorial Step : " + curTutorialStep.ToString()), stepName, 0);
	}

	/// <summary>
	/// Like TrackTutorialStep, the step number is appended to the event name, but no parameters are
	/// sent.
	/// </summary>
	public void TrackRecordTutorialStep(int curTutorialStep)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_RECORD_TUTORIAL + curTutorialStep.ToString(), null, null, 0);
	}

	/// <summary>
	/// This method and the two nickname trackers below send fixed event names in the tutorial
	/// category with no parameters, so each call counts only one occurrence.
	/// </summary>
	public void TrackFirstVisit()
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_FIRST_VISIT, null, null, 0);
	}

	public void TrackTryEnterNickName()
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_TRY_INPUT_NICKNAME, null, null, 0);
	}

	public void TrackRegisterNickNameSucceed()
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_REGISTER_NICKNAME_SUCCEED, null, null, 0);
	}

	/// <summary>
	/// The mission id is appended to the event name, e.g. "ACTIVATE MISSION ID_" plus "12" gives
	/// "ACTIVATE MISSION ID_12".
	/// </summary>
	public void TrackMissionId(string missionId)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MISSION, EVENT_ACTIVATE_MISSION + missionId, null, null, 0);
	}

	/// <summary>
	/// The id is part of the event name. The town hall level ("TOWNHALL_LEVEL_5") and the trophy
	/// bucket are parameters, and the user level is sent as the named value "UserLevel".
	/// </summary>
	public void TrackClearDailyMissionId(string missionId, int userLevel, int trophy, int townhallLevel)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_DAILY_MISSION, EVENT_CLEAR_DAILY_MISSION + missionId,
            "TOWNHALL_LEVEL_" + townhallLevel.ToString(), GetUserTrophyArea(trophy), "UserLevel", userLevel, null, 0, null, 0);
	}

	/// <summary>
	/// Sends the special mission result with the mission as "Mission" plus the id and the last
	/// cleared wave. A value of 1 means a win and 0 a loss.
	/// </summary>
	public void TrackSpecialMission(string missionId, int lastClearWave, bool isWin)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // A lastClearWave below 0 becomes "None"; 3 becomes "Wave_3".
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SPECIAL_MISSION, EVENT_SPECIAL_MISSION_RESULT,
            (CATEGORY_MISSION + missionId),
			lastClearWave < 0 ? "None" : "Wave_" + lastClearWave.ToString(),
            isWin ? 1 : 0);

        // On devices flagged as low memory the same result is sent a second time under the 512RAM
        // event name, so those devices can be reported apart while still counting in the main
        // event.
        if (Kernel.instance.lowMemory)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SPECIAL_MISSION, EVENT_SPECIAL_MISSION_RESULT_512RAM,
            (CATEGORY_MISSION + missionId),
			lastClearWave < 0 ? "None" : "Wave_" + lastClearWave.ToString(),
            isWin ? 1 : 0);
        }
	}

	public void TrackTrySpecialMission()
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SPECIAL_MISSION, EVENT_TRY_SPECIAL_MISSION, null, null, 0);
	}

	/// <summary>
	/// Sends only the gem amount as the value, with no parameters.
	/// </summary>
	public void TrackUsedGemInBuyingKey(int usedGem)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SPECIAL_MISSION, EVENT_SPECIAL_MISSION_BUYING_KEY, null, null, usedGem);
	}

	/// <summary>
	/// The mission goes out as "Mission" plus the id, e.g. "Mission7".
	/// </summary>
	public void TrackClearSpecialMission(string missionId)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SPECIAL_MISSION, EVENT_CLEAR_SPECIAL_MISSION, (CATEGORY_MISSION + missionId), null, 0);
	}


	/// <summary>
	/// Sends the main attack result, then one event per troop type used, then, except in MISSION
	/// mode, one device event chosen by market type.
	/// </summary>
	public void TrackAttackResult(PARAM_ATTACK_TYPE mode, bool isFever, int starCount, Dictionary<Player.Troop.TroopType, int> troopCounts, int trophy, int totalTroopCapacity)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        // Any star counts as a win.
        string isResult = starCount > 0 ? "Win" : "Lose";

        // The three named values are the star count, whether fever was on (1 or 0) and the trophy
        // count.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_RESULT, mode.ToString(), isResult,
            "Star", starCount, "Fever", isFever ? 1 : 0, "Trophy", trophy);

        // One event per troop type that was in the army, against the total troop capacity.
        if (troopCounts != null)
        {
            // troopCounts may be null, in which case no troop events go out. Types with a count of
            // 0 or less are skipped, so only troop types actually present are reported.
            foreach (var troopCount in troopCounts)
            {
                if (troopCount.Value <= 0)
                {
                    continue;
                }
                TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_TROOP_COUNT, troopCount.Key.ToString(), mode.ToString(),
                    "Count", troopCount.Value, "TotalTroopCapacity", totalTroopCapacity, "Trophy", trophy);
            }
        }

        // Mission attacks stop here, so they never send the per-market device event.
        if(mode == PARAM_ATTACK_TYPE.MISSION)
        {
            return;
        }
        
        // Two market types send the device model and memory size in MB; the third sends the event
        // without parameters. Any other market type sends nothing more.
        if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_RESULT_AOS, SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), 0);    
        }
        else if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_RESULT_IOS, SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), 0);
        }
        else if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_RESULT_FACEBOOK, null, null, 0);
        }
	}

	public void TrackTryRevenge()
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_TRY_REVENGE, null, null, 0);
	}

	/// <summary>
	/// Records starting the next battle at once. The first parameter tells whether gems were spent,
	/// and the named values carry the gem count and trophies.
	/// </summary>
	public void TrackStartNextBattleRightNow(int usedGem, PARAM_NEXT_BATTLE_MODE_TYPE modeType, int trophy)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_START_NEXT_BATTLE_RIGHTNOW,
			usedGem > 0 ? PARAM_NEXT_BATTLE_RIGHTNOW_TYPE.USE_GEM.ToString() : PARAM_NEXT_BATTLE_RIGHTNOW_TYPE.FREE.ToString(), modeType.ToString(),
            "UsedGem", usedGem, "Trophy", trophy, null, 0);
	}

    /// <summary>
    /// Sends only the mode and the gem amount, under its own event name, so a caller may send both
    /// this and TrackStartNextBattleRightNow for the same action.
    /// </summary>
    public void TrackNextBattleRightNowWithUsedGem(PARAM_NEXT_BATTLE_MODE_TYPE modeType, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_START_NEXT_BATTLE_RIGHTNOW_WITH_GEM, modeType.ToString(), null, usedGem);
    }

	/// <summary>
	/// The town hall level goes as text; the troop capacity is the numeric value.
	/// </summary>
	public void TrackTryTrainingMode(int townHallLevel, int troopCapacity)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
		
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_TRAINING_MODE, townHallLevel.ToString(), null, troopCapacity);
	}

	/// <summary>
	/// Both percentages are sent as text parameters with a value of 0, so they group as categories
	/// rather than sum.
	/// </summary>
	public void TrackAirUnitPercent(int trainedPercentage, int deployedPercentage)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_AIR_UNIT_PERCENT, trainedPercentage.ToString(), deployedPercentage.ToString(), 0);
	}

	/// <summary>
	/// The grade becomes text such as "6_Star Hero" for grade 6.
	/// </summary>
	public void TrackGetHero(PARAM_GET_HERO_TYPE type, int heroGrade)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_GET_HERO, type.ToString(), heroGrade.ToString() + "_Star Hero", 0);
	}

	/// <summary>
	/// The sacrificed hero count is sent as a text parameter, not as the value.
	/// </summary>
	public void TrackEnhanceHero(PARAM_ENHANCE_HERO_TYPE type, int sacrficedHeroCount)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_ENHANCE_HERO, type.ToString(), sacrficedHeroCount.ToString(), 0);
	}

	/// <summary>
	/// Here the exp stone amount is the numeric value, unlike TrackEnhanceHero.
	/// </summary>
	public void TrackEnhanceHeroWithExpStone(PARAM_ENHANCE_HERO_TYPE type, int expStone)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_ENHANCE_HERO_USING_EXPSTONE, type.ToString(), null, expStone);
	}

    /// <summary>
    /// Uses the SDK overload that takes only a category, a name and a value, so no parameters are
    /// attached.
    /// </summary>
    public void TrackSummonHeroGemCost(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_PREMIUM_SUMMON_HERO, usedGem);
    }

    public void TrackEnhanceHeroGemCost(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, ENHANCE_HERO_WITH_GEM, usedGem);
    }

	/// <summary>
	/// The grade counts and the gem cost are named values. The two text parameters are null.
	/// </summary>
	public void Track10PremiumSummon(int grade6Count, int grade5Count, int usedGem)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_10_PREMIUM_HERO, null, null,
            "Grade6", grade6Count, "Grade5", grade5Count, "UsedGem", usedGem);
    }

	/// <summary>
	/// The second parameter joins the equipment grade and the equipment number with "_", e.g. grade
	/// 3 and 12 give "3_12". TrackBuyHeroArmor below builds the same string.
	/// </summary>
	public void TrackBuyHeroWeapon(string heroType, int equipmentGrade, int equipment, int heroGrade, int userLevel)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_BUY_HERO_WEAPON, heroType.ToString(), equipmentGrade.ToString() + "_" + equipment.ToString(),
            "HeroGrade", heroGrade, "UserLevel", userLevel, null, 0);
	}

	public void TrackBuyHeroArmor(string heroType, int equipmentGrade, int equipment, int heroGrade, int userLevel)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_BUY_HERO_ARMOR, heroType.ToString(), equipmentGrade.ToString() + "_" + equipment.ToString(),
            "HeroGrade", heroGrade, "UserLevel", userLevel, null, 0);
    }

    /// <summary>
    /// The slot count and town hall level are text; the gems spent are the value.
    /// </summary>
    public void TrackBuyHeroSlot(int purchaseSlotCount, int townhallLevel, int usedGem)
    {
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_HERO_SLOT_BUY, purchaseSlotCount.ToString(), "TOWNHALL_LEVEL_" + townhallLevel.ToString(), usedGem);
    }

	/// <summary>
	/// The level goes into the event name, not a parameter. "D2" pads it to two digits: 7 gives
	/// "Lv07", while 123 gives "Lv123".
	/// </summary>
	public void TrackUpgradeTownhall(int level)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_UPGRADE_TOWNHALL + string.Format("Lv{0:D2}", level), null, null, 0);
	}

	/// <summary>
	/// The remaining upgrade time in minutes is sent as a text parameter; the gem cost is the
	/// value.
	/// </summary>
	public void TrackUpgradeBuildingRightNow(int usedGem, Player.Bg.BgType buildingType, int remainingUpgradeTimeInMin)
	{
        if(IsEditorMode() == true)
        {
            return;
        }

        if(JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_UPGRADE_BUILDING_RIGHTNOW, buildingType.ToString(), remainingUpgradeTimeInMin.ToString(), usedGem);
	}

    /// <summary>
    /// The building level is padded like the town hall level, e.g. 9 becomes "Lv09". Gems, user
    /// level and building count are the named values.
    /// </summary>
    public void TrackBulidingUpgradeAndFinish(Player.Bg.BgType buildingType, int usedGem, int buildingLevel, int userLevel, int buildingCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_BULDING_UPGRADE_AND_FINISH, buildingType.ToString(), string.Format("Lv{0:D2}", buildingLevel),
            "UsedGem", usedGem, "UserLevel", userLevel, "Count", buildingCount);
    }

    /// <summary>
    /// Sends only the total gem cost, with no building details.
    /// </summary>
    public void TrackMultiBulidingUpgradeAndFinish(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_MULTI_BULDING_UPGRADE_AND_FINISH, usedGem);
    }
    #endregion

    #region guild
    /// <summary>
    /// Reports the one or two keys with the highest counts, then empties the caller's dictionary.
    /// The dictionary must not be null, since ToList() is called on it directly. When the editor
    /// check or the statistics check returns early, the dictionary is left untouched.
    /// </summary>
    public void TrackGuildDonationCount(Dictionary<string, int> donatedDic)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        //Dictionary sorting
        var sortDonateDic = donatedDic.ToList();

        // Compares the second pair to the first, which sorts by count from high to low. List.Sort
        // is not stable, so keys with equal counts may come out in any order.
        sortDonateDic.Sort(delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair)
        {
            return nextPair.Value.CompareTo(firstPair.Value);
        });

        // With two or more keys, the top two go as the two parameters. With one key, the second is
        // null. An empty dictionary sends nothing but is still cleared.
        if (sortDonateDic.Count() >= 2)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_DONATION_COUNT, sortDonateDic[0].Key.ToString(), sortDonateDic[1].Key.ToString(), 0);
        }
        else if (sortDonateDic.Count() == 1)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_DONATION_COUNT, sortDonateDic[0].Key.ToString(), null, 0);
        }
        
        // This clears the caller's own dictionary, so counts gathered before this call are
        // discarded once they are reported.
        donatedDic.Clear();
        sortDonateDic.Clear();
    }

    /// <summary>
    /// The receive-side twin of TrackGuildDonationCount, with the same sorting, top-two reporting
    /// and clearing of the caller's dictionary.
    /// </summary>
    public void TrackGuildReceiveCount(Dictionary<string, int> receivedDic)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        //Dictionary sorting
        var sortReceivedDic = receivedDic.ToList();
        
        sortReceivedDic.Sort(delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair)
        {
            return nextPair.Value.CompareTo(firstPair.Value);
        });


        if (sortReceivedDic.Count() >= 2)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_RECEIVE_COUNT, sortReceivedDic[0].Key.ToString(), sortReceivedDic[1].Key.ToString(), 0);
        }
        else if (sortReceivedDic.Count() == 1)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_RECEIVE_COUNT, sortReceivedDic[0].Key.ToString(), null, 0);
        }

        receivedDic.Clear();
        sortReceivedDic.Clear();
    }
    
    /// <summary>
    /// Sends the gems spent on the donation cooldown as the only value. TrackGuildReceiveCoolTime
    /// below does the same for receiving.
    /// </summary>
    public void TrackGuildDonationCoolTime(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_DONATION_COOLTIME, usedGem);
    }

    public void TrackGuildReceiveCoolTime(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TROOP_RECEIVE_COOLTIME, usedGem);

    }

    /// <summary>
    /// Reports a star purchase in the guild town by the product table's name, with its star price
    /// as the value.
    /// </summary>
    public void TrackUseStarInGuildTown(Player.Bg.BgProductTable table)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // A null table sends nothing, since both the name and the price come from it.
        if (table == null)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TOWN_USE_STAR, table.name, null, table.priceStar);
    }

    /// <summary>
    /// This overload leaves the second parameter null. The three-argument overload below fills it
    /// with the guild member count.
    /// </summary>
    public void TrackUseGemInGuildTown(GUILD_TOWN_GEM_USE_TYPE type, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TOWN_USE_GEM, type.ToString(), null, usedGem);
    }

    public void TrackUseGemInGuildTown(GUILD_TOWN_GEM_USE_TYPE type, int usedGem, int guildMemberCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TOWN_USE_GEM, type.ToString(), guildMemberCount.ToString(), usedGem);
    }

    /// <summary>
    /// The gem type string is passed through as given; the amount is the value.
    /// </summary>
    public void TrackDonationGemToGuildTown(string gemType, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_TOWN_DONATION_GEM, gemType, null, usedGem);
    }

    public void TrackNotifyingGuildMessage()
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_NOTIFY_MESSAGE, null, null, 0);
    }

    /// <summary>
    /// Records the gem cost of sending a guild push as the value.
    /// </summary>
    public void TrackUsedGemToSendPush(int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_PUSH_MESSAGE_GEM_COST, null, null, usedGem);
    }

    /// <summary>
    /// The attacker's town hall level is sent as text.
    /// </summary>
    public void TrackGuildMemberSparring(int attackerTownhallLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_SPARRING, attackerTownhallLevel.ToString(), null, 0);
    }

    /// <summary>
    /// Forts A, B and C each have their own method and event name but the same shape: the action
    /// name and the gem amount. The fort is known only from which method is called.
    /// </summary>
    public void TrackUseGemInGuildFortA(GUILD_FORT_GEM_USE_TYPE type, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_A_USE_GEM, type.ToString(), null, usedGem);
    }

    public void TrackUseGemInGuildFortB(GUILD_FORT_GEM_USE_TYPE type, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_B_USE_GEM, type.ToString(), null, usedGem);
    }

    public void TrackUseGemInGuildFortC(GUILD_FORT_GEM_USE_TYPE type, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_C_USE_GEM, type.ToString(), null, usedGem);
    }
    
    /// <summary>
    /// Like TrackUseStarInGuildTown, but under fort A's event name. The B and C versions differ
    /// only in the event name.
    /// </summary>
    public void TrackUseStarInGuildFortA(Player.Bg.BgProductTable table)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        if (table == null)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_A_USE_STAR, table.name, null, table.priceStar);
    }

    public void TrackUseStarInGuildFortB(Player.Bg.BgProductTable table)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        if (table == null)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_B_USE_STAR, table.name, null, table.priceStar);
    }

    public void TrackUseStarInGuildFortC(Player.Bg.BgProductTable table)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        if (table == null)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_FORT_C_USE_STAR, table.name, null, table.priceStar);
    }

    /// <summary>
    /// The member count is text; the gems spent are the value.
    /// </summary>
    public void TrackGuildAd(int guildMemberCount, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_AD, guildMemberCount.ToString(), null, usedGem);
    }
    #endregion

    #region guild war
    /// <summary>
    /// Buckets the member count into one of four bands. Counts below 20 all fall into "10~19",
    /// including counts under 10, and everything from 40 up, including counts over 50, falls into
    /// "40~50".
    /// </summary>
    public void TrackGuildWarRegister(int memberCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        string param = string.Empty;
        
        // E.g. 25 members fail this test, pass the next one and give "20~29"; 5 members give
        // "10~19".
        if (memberCount < 20)
        {
            param = "10~19";
        }
        else if (memberCount < 30)
        {
            param = "20~29";
        }
        else if (memberCount < 40)
        {
            param = "30~39";
        }
        else
        {
            param = "40~50";
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_GUILD_WAR_REGISTER, param, null, 0);
    }

    /// <summary>
    /// Sends the day and target names, then, like TrackAttackResult, a per-market device event,
    /// here filed under the guild war category.
    /// </summary>
    public void TrackGuildWarAttack(string dayName, string targetName)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }
        
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_GUILD_WAR_ATTACK, dayName, targetName, 0);

        // These reuse the attack-result event names, so reports tell guild war attacks apart from
        // normal attacks only by category.
        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_ATTACK_RESULT_AOS, SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), 0);
        }
        else if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_ATTACK_RESULT_IOS, SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), 0);
        }
        else if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
        {
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_ATTACK_RESULT_FACEBOOK, null, null, 0);
        }
    }

    /// <summary>
    /// Same shape as TrackAirUnitPercent, under the guild war category.
    /// </summary>
    public void TrackGuildWarAirUnitPercent(int trainedPercentage, int deployedPercentage)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, EVENT_GUILD_WAR_AIR_UNIT_PERCENT, trainedPercentage.ToString(), deployedPercentage.ToString(), 0);
    }

    /// <summary>
    /// The local named `category` actually holds the event name: enemy replays and own-guild
    /// replays are separate events in the same guild war category.
    /// </summary>
    public void TrackGuildWarReplay(bool isEnemyReplay, Player.Guild.GuildTownType townType, Player.Guild.GuildWarStatus guildWarStatus)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        var townString = String.Empty;
        // A town type of NONE is reported as "USER"; any other value is sent by name.
        if (townType == Player.Guild.GuildTownType.NONE)
        {
            townString = "USER";
        }
        else
        {
            townString = townType.ToString();
        }

        var category = isEnemyReplay ? EVENT_GUILD_WAR_ENEMY_REPLAY : EVENT_GUILD_WAR_REPLAY;

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILDWAR, category, townString, guildWarStatus.ToString(), 0);
    }
    #endregion

    #region everyplay
    /// <summary>
    /// Marks the end of a recording. TrackEveryplayUploadComplete below marks a finished upload;
    /// both send fixed names with no parameters.
    /// </summary>
    public void TrackEveryplayStopRecording()
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_EVERYPLAY, EVENT_EVERYPLAY_STOP_RECORDING, null, null, 0);
    }

    public void TrackEveryplayUploadComplete()
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_EVERYPLAY, EVENT_EVERYPLAY_UPLOAD_COMPLETE, null, null, 0);
    }
    #endregion

    public void TrackTutorialStepAndName(int curTutorialStep, string stepName)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // Pads the step to three digits so that the steps sort as text next to their names.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_TUTORIAL, EVENT_TUTORIAL_STEP_AND_NAME, curTutorialStep.ToString("D3"), stepName, 0);
    }

    /// <summary>
    /// The first parameter is "TOWNHALL_LEVEL_" plus the level; the user level is padded to three
    /// digits.
    /// </summary>
    public void TrackReturningUser(int townhallLevel, int userLevel, long lastLoginTime)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // The value is the number of whole days since the last login.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_RETURNING_USER, "TOWNHALL_LEVEL_" + townhallLevel.ToString(), userLevel.ToString("D3"),
            JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(lastLoginTime));
    }

    /// <summary>
    /// The service type's name is the first parameter; the user level is the numeric value.
    /// </summary>
    public void TrackConnectedService(int userLevel, int townhallLevel, RenriVo.Manager.GameService.GameServiceManager.GameServiceType serviceType)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_CONNECTED_SERVICE, serviceType.ToString(), "TOWNHALL_LEVEL_" + townhallLevel.ToString(), userLevel);
    }

    /// <summary>
    /// The notification data string is passed through unchanged as the first parameter, so its
    /// content decides how the events group.
    /// </summary>
    public void TrackPushEvent(string notificationData, long lastLoginTime, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // The value is the number of whole days since the last login.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ACCOUNT, EVENT_PUSH, notificationData, userLevel.ToString("D3"),
            JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(lastLoginTime));
    }

    /// <summary>
    /// The latency is rounded to a whole number of milliseconds with Mathf.RoundToInt, e.g. 123.4
    /// gives 123. A missing country code is sent as "NULL".
    /// </summary>
    public void TrackLatency(float latencyInMs, string countryCode)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_LATENCY, !string.IsNullOrEmpty(countryCode) ? countryCode : "NULL", null, Mathf.RoundToInt(latencyInMs));
    }

    /// <summary>
    /// Reads the device model, OS string and memory size in MB straight from
    /// UnityEngine.SystemInfo; callers pass nothing.
    /// </summary>
    public void TrackDeviceSpec()
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_DEVICE_SPEC, SystemInfo.deviceModel, SystemInfo.operatingSystem, SystemInfo.systemMemorySize);
    }

    /// <summary>
    /// Sends the quality type by name with a value of 0.
    /// </summary>
    public void TrackGraphicMode(GameQualityType qualityType)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_GRAPHIC_MODE, qualityType.ToString(), null, 0);
    }

    /// <summary>
    /// The grade appears as "VIP_3"; the points added and the running total are named values.
    /// </summary>
    public void TrackVipLevel(int vipPointAdded, int vipPoint, int vipGrade)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_VIP_LEVEL, "VIP_" + vipGrade.ToString(), null,
            "VipPointAdded", vipPointAdded, "VipPoint", vipPoint, null, 0);
    }

    /// <summary>
    /// Groups the holdings by trophy bucket, with gem and aether amounts as named values.
    /// </summary>
    public void TrackPossessionGemAether(int gem, int aether, int trophy)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_GEM_AETHER, GetUserTrophyArea(trophy), null,
            "Gem", gem, "Aether", aether, null, 0);
    }

    /// <summary>
    /// Sends gold and nectar amounts as named values, without any grouping parameter.
    /// </summary>
    public void TrackPossessionGoldNectar(int gold, int nectar)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_GOLD_NECTAR, null, null,
            "Gold", gold, "Nectar", nectar, null, 0);
    }

    /// <summary>
    /// This and TrackPossessionHero2 split hero counts by grade across two events: grades 6, 5 and
    /// 4 here, grade 7 in the other.
    /// </summary>
    public void TrackPossessionHero(int grade6Count, int grade5Count, int grade4Count)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_HERO, null, null,
            "Grade6", grade6Count, "Grade5", grade5Count, "Grade4", grade4Count);
    }

    public void TrackPossessionHero2(int grade7Count)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_HERO2, null, null, "Grade7", grade7Count, null, 0, null, 0);
    }

    /// <summary>
    /// Counts transcended heroes of grades 5, 6 and 7 as three named values.
    /// </summary>
    public void TrackPossessionTranscendHero(int grade5Count, int grade6Count, int grade7Count)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_TRANSCEND_HERO, null, null,
            "Grade5", grade5Count, "Grade6", grade6Count, "Grade7", grade7Count);
    }

    /// <summary>
    /// Emblem counts are split over two events, three kinds here and two in TrackPossessionEmblem1,
    /// each labelled with its EMBLEM_TYPE name.
    /// </summary>
    public void TrackPossessionEmblem(int gloryCount, int fireCount, int wisdomCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_EMBLEM, null, null,
            EMBLEM_TYPE.EMBLEM_GLORY.ToString(), gloryCount, EMBLEM_TYPE.EMBLEM_FIRE.ToString(), fireCount, EMBLEM_TYPE.EMBLEM_WISDOM.ToString(), wisdomCount);
    }

    public void TrackPossessionEmblem1(int greedCount, int adventureCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_USER_STATUS, EVENT_POSSESSION_EMBLEM1, null, null,
            EMBLEM_TYPE.EMBLEM_GREED.ToString(), greedCount, EMBLEM_TYPE.EMBLEM_ADVENTURE.ToString(), adventureCount, null, 0);
    }

    /// <summary>
    /// Price and country code are text; the currency amount and gems are named values.
    /// TrackRepurchaseGem below uses the same layout with a different event name.
    /// </summary>
    public void TrackFirstPurchaseGem(string price, string countryCode, int currency, int gems)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_RESOURCES, EVENT_FIRST_PURCHASE_GEM, price, countryCode, "Currency", currency, "Gem", gems, null, 0);
    }

    public void TrackRepurchaseGem(string price, string countryCode, int currency, int gems)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_RESOURCES, EVENT_REPURCHASE_GEM, price, countryCode, "Currency", currency, "Gem", gems, null, 0);
    }

    /// <summary>
    /// The user level is padded to three digits; the friend count is text; the gold and nectar
    /// added are named values.
    /// </summary>
    public void TrackResourceBoost(int userLevel, int friendCount, int addedGold, int addedNectar)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SOCIAL, EVENT_RESOURCE_BOOST, userLevel.ToString("D3"), friendCount.ToString(),
            "Gold", addedGold, "Nectar", addedNectar, null, 0);
    }

    /// <summary>
    /// Sends the service name and the padded user level.
    /// </summary>
    public void TrackInviteFriend(int userLevel, RenriVo.Manager.GameService.GameServiceManager.GameServiceType serviceType)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SOCIAL, EVENT_INVITE_FRIEND, serviceType.ToString(), userLevel.ToString("D3"), 0);
    }

    /// <summary>
    /// The total invite count is the numeric value.
    /// </summary>
    public void TrackInviteFriendReward(int userLevel, int totalInviteCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SOCIAL, EVENT_INVITE_FRIEND_REWARD, userLevel.ToString("D3"), null, totalInviteCount);
    }

    /// <summary>
    /// The second parameter joins the cost type and the trophy bucket, e.g. cost type "GEM" at 500
    /// trophies gives "GEM_NewTrophy_0400_0799".
    /// </summary>
    public void TrackPurchaseEventItem(string productId, string costType, int price, int vipPointAdded, int trophy, int purchaseCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SHOP, EVENT_PURCHASE_EVENT_ITEM, productId, costType + "_" + GetUserTrophyArea(trophy),
            "Price", price, "VipPointAdded", vipPointAdded, "PurchaseCount", purchaseCount);
    }

    /// <summary>
    /// The float price is rounded to an int for the value, e.g. 4.99 becomes 5, so fractional
    /// prices are not kept.
    /// </summary>
    public void TrackBuyPackageShopItem(string packageName, int userLevel, float price)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SHOP, EVENT_BUY_PACKAGE_SHOP_ITEM, packageName, userLevel.ToString("D3"), Mathf.RoundToInt(price));
    }

    /// <summary>
    /// The emblem name and padded user level are text; the count and gem cost are named values.
    /// </summary>
    public void TrackBuyEmblem(EMBLEM_TYPE emblemType, int count, int userLevel, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SHOP, EVENT_BUY_EMBLEM, emblemType.ToString(), userLevel.ToString("D3"), "Count", count, "UsedGem", usedGem, null, 0);
    }

    /// <summary>
    /// Sends the number of slots bought, the town hall level, and as named values the slot count
    /// before buying and the gems spent.
    /// </summary>
    public void TrackBuyInventorySlot(int purchaseSlotCount, int beforeSlotCount, int townhallLevel, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SHOP, EVENT_BUY_INVENTORY_SLOT, purchaseSlotCount.ToString(), "TOWNHALL_LEVEL_" + townhallLevel.ToString(),
            "BeforeSlot", beforeSlotCount, "UsedGem", usedGem, null, 0);
    }

    /// <summary>
    /// wasOn is sent as the named value 1 or 0, next to the gems spent.
    /// </summary>
    public void TrackBuyTrapAutoRefill(string productId, int usedGem, int trophy, bool wasOn)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_SHOP, EVENT_BUY_TRAP_AUTO_REFILL, productId, GetUserTrophyArea(trophy), "UsedGem", usedGem, "WasOn", wasOn ? 1 : 0, null, 0);
    }

    /// <summary>
    /// The town hall level and padded user level are text parameters.
    /// </summary>
    public void TrackBuyFirstBuilder(int townhallLevel, long createdAt, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // The value is the number of whole days since the account was created.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_BUY_FIRST_BUILDER, "TOWNHALL_LEVEL_" + townhallLevel.ToString(), userLevel.ToString("D3"),
            JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(createdAt));
    }

    /// <summary>
    /// The cost value is the numeric value; the second parameter says whether an ad was available.
    /// </summary>
    public void TrackRemoveAdObstacle(NguiController.CostType costType, int costValue, bool isAdAvailable)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_REMOVE_AD_OBSTACLE, costType.ToString(), isAdAvailable ? "AD_AVAILABLE" : "AD_NOT_AVAILABLE", costValue);
    }

    /// <summary>
    /// Needs no arguments: it reads the town hall level and the army ship from the current player's
    /// building data.
    /// </summary>
    public void TrackArmyshipLevelOnTownhallUpgrade()
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        var bgData = Main.instance.myPlayerDataManager.playerData.bgData;
        var armyShips = bgData.GetBgObjectsByType<Player.Bg.BgArmyShip>();
        // A village without an army ship reports level 0.
        int armyShipLevel = armyShips.Count > 0 ? armyShips[0].bgProductTable.level : 0;

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_ARMYSHIP_LEVEL_ON_TOWNHALL_UPGRADE, "TOWNHALL_LEVEL_" + bgData.GetTownHallLevel().ToString(), null, armyShipLevel);
    }

    /// <summary>
    /// The altar level is padded like building levels, e.g. 3 gives "Lv03"; the nectar spent is the
    /// value.
    /// </summary>
    public void TrackCloudAltarWish(int altarLevel, int usedNectar)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_BUILDING, EVENT_CLOUD_ALTAR_WISH, string.Format("Lv{0:D2}", altarLevel), null, usedNectar);
    }

    /// <summary>
    /// A missing country code is sent as "NULL", matching TrackLatency.
    /// </summary>
    public void TrackAttackStart(PARAM_ATTACK_TYPE mode, string countryCode)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_START, mode.ToString(), !string.IsNullOrEmpty(countryCode) ? countryCode : "NULL", 0);
    }

    /// <summary>
    /// The search count is the value, grouped by trophy bucket. TrackMultiSearchCount below uses
    /// the same layout under the multi search category.
    /// </summary>
    public void TrackAttackSearchCount(int trophy, int searchCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_ATTACK, EVENT_ATTACK_SEARCH_COUNT, GetUserTrophyArea(trophy), null, searchCount);
    }

    public void TrackMissionFinish(Player.Mission.MissionCommonTable missionTable, bool isWon, long battleTimeInMs)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // The value is the battle time in whole seconds.
        // A missing table sends nothing, because the mission id comes from it.
        if (missionTable == null)
        {
            return;
        }

        // The division is in whole numbers and drops the remainder, e.g. 95,400 ms gives 95.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MISSION, EVENT_MISSION_FINISH, CATEGORY_MISSION + missionTable.id, isWon ? "Win" : "Lose", battleTimeInMs / 1000L);
    }

    /// <summary>
    /// The difficulty becomes "Difficulty_2"; the star count is the value.
    /// </summary>
    public void TrackMissionEnd(string missionId, int difficulty, int starCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MISSION, EVENT_MISSION_END, CATEGORY_MISSION + missionId, "Difficulty_" + difficulty.ToString(), starCount);
    }

    /// <summary>
    /// The reward gems are the value, grouped by town hall level.
    /// </summary>
    public void TrackClearAllDailyMissionId(int townhallLevel, int rewardGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_DAILY_MISSION, EVENT_CLEAR_ALL_DAILY_MISSION, "TOWNHALL_LEVEL_" + townhallLevel.ToString(), null, rewardGem);
    }

    public void TrackMultiSearchCount(int trophy, int searchCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MULTI_SEARCH, EVENT_MULTI_SEARCH_COUNT, GetUserTrophyArea(trophy), null, searchCount);
    }

    /// <summary>
    /// Enemy, win and lose counts are named values, grouped by trophy bucket.
    /// </summary>
    public void TrackMultiSearchAllClear(int enemyCount, int trophy, int winCount, int loseCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MULTI_SEARCH, EVENT_MULTI_SEARCH_ALL_CLEAR, GetUserTrophyArea(trophy), null,
            "Enemy", enemyCount, "Win", winCount, "Lose", loseCount);
    }

    /// <summary>
    /// The first parameter is "INSIGHT" or "NORMAL" from the flag; the three levels are named
    /// values. TrackMultiSearchScout below has the same layout with grade names.
    /// </summary>
    public void TrackMultiSearchAgain(bool insightApplied, int trophy, int findCountLevel, int goldLevel, int nectarLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MULTI_SEARCH, EVENT_MULTI_SEARCH_AGAIN, insightApplied ? "INSIGHT" : "NORMAL", GetUserTrophyArea(trophy),
            "FindCountLevel", findCountLevel, "GoldLevel", goldLevel, "NectarLevel", nectarLevel);
    }

    public void TrackMultiSearchScout(bool insightApplied, int trophy, int searchCountGrade, int goldAddGrade, int nectarAddGrade)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_MULTI_SEARCH, EVENT_MULTI_SEARCH_SCOUT, insightApplied ? "INSIGHT" : "NORMAL", GetUserTrophyArea(trophy),
            "SearchCountGrade", searchCountGrade, "GoldAddGrade", goldAddGrade, "NectarAddGrade", nectarAddGrade);
    }

    /// <summary>
    /// The streak count is text, next to the trophy bucket; the gem cost is the value.
    /// </summary>
    public void TrackWinStreakRetry(int streakCount, int trophy, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_WIN_STREAK, EVENT_WIN_STREAK_RETRY, streakCount.ToString(), GetUserTrophyArea(trophy), usedGem);
    }

    /// <summary>
    /// Same parameters as a retry, with a value of 0.
    /// </summary>
    public void TrackWinStreakGetReward(int streakCount, int trophy)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_WIN_STREAK, EVENT_WIN_STREAK_GET_REWARD, streakCount.ToString(), GetUserTrophyArea(trophy), 0);
    }

    /// <summary>
    /// The trophy bucket comes first and the padded user level second; the gems spent are the
    /// value.
    /// </summary>
    public void TrackWinStreakReviveHero(int trophy, int userLevel, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_WIN_STREAK, EVENT_WIN_STREAK_REVIVE_HERO, GetUserTrophyArea(trophy), userLevel.ToString("D3"), usedGem);
    }

    /// <summary>
    /// The air unit percentage and the total nectar are text parameters; the three unit counts are
    /// named values.
    /// </summary>
    public void TrackHadesMissionStart(int airUnitPercentage, int totalNectar, int fairyCount, int penguinCount, int griffinCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_START, airUnitPercentage.ToString(), totalNectar.ToString(),
            "Fairy", fairyCount, "Penguin", penguinCount, "Griffin", griffinCount);
    }

    /// <summary>
    /// Nectar, aether and revival gems spent are named values; the result is "Win" or "Lose".
    /// </summary>
    public void TrackHadesMissionEnd(string hadesMissionId, bool isWon, int spentNectar, int spentAether, int usedGemForRevival)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_END, hadesMissionId, isWon ? "Win" : "Lose",
            "Nectar", spentNectar, "Aether", spentAether, "RevivalGem", usedGemForRevival);
    }

    /// <summary>
    /// Sends the mission id with the gems spent on continuing.
    /// </summary>
    public void TrackHadesMissionContinue(string hadesMissionId, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_CONTINUE, hadesMissionId, null, usedGem);
    }

    public void TrackHadesMissionBoxReward(RenriVo.Controller.MainController.AttackController.AttackReward reward)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // A missing reward sends nothing.
        if (reward == null)
        {
            return;
        }

        // Each kind the box holds is sent as its own event: amounts as the value, items by id.
        if (reward.gold > 0)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, RESOURCE_TYPE.GOLD.ToString(), null, reward.gold);
        if (reward.nectar > 0)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, RESOURCE_TYPE.NECTAR.ToString(), null, reward.nectar);
        if (reward.aether > 0)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, RESOURCE_TYPE.AETHER.ToString(), null, reward.aether);
        if (reward.expstone > 0)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "EXPSTONE", null, reward.expstone);
        // Item rewards go out with their id as the second parameter and a value of 1, so each item
        // counts once however it is stacked.
        if (reward.voucher != null)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "EQUIPMENT_VOUCHER", reward.voucher.id, 1);
        if (reward.equipment != null)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "EQUIPMENT", reward.equipment.id, 1);
        if (reward.heroVoucher != null)
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "HERO_VOUCHER", reward.heroVoucher.id, 1);
        if (!string.IsNullOrEmpty(reward.termheroId))
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "TERM_HERO", reward.termheroId, 1);
        if (!string.IsNullOrEmpty(reward.keyId))
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "KEY", reward.keyId, 1);
        if (!string.IsNullOrEmpty(reward.emblemId))
            TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HADES_MISSION, EVENT_HADES_MISSION_BOX_REWARD, "EMBLEM", reward.emblemId, 1);
    }

    /// <summary>
    /// This, TrackGetTermGrowthHero and TrackDragonWake share one layout: the hero type and the
    /// padded user level, with a value of 0.
    /// </summary>
    public void TrackGet7GradeHero(string heroType, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_GET_7GRADE_HERO, heroType, userLevel.ToString("D3"), 0);
    }

    public void TrackGetTermGrowthHero(string heroType, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_GET_TERM_GROWTH_HERO, heroType, userLevel.ToString("D3"), 0);
    }

    public void TrackTermGrowthHeroLevelComplete(string heroType, int userLevel, long growthTime)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // The growth time is given in milliseconds and sent in whole minutes.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_TERM_GROWTH_HERO_LEVEL_COMPLETE, heroType, userLevel.ToString("D3"), growthTime / 60000L);
    }

    /// <summary>
    /// The transcend step and the resource amount are named values; the resource kind is text.
    /// </summary>
    public void TrackTranscendHero(string heroType, int transcendStep, RESOURCE_TYPE resourceType, int usedResource)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_TRANSCEND_HERO, heroType, resourceType.ToString(), "TranscendStep", transcendStep, "UsedResource", usedResource, null, 0);
    }

    public void TrackDragonWake(string heroType, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_DRAGON_WAKE, heroType, userLevel.ToString("D3"), 0);
    }

    /// <summary>
    /// The emblem's enum name and the padded user level are sent with a value of 0.
    /// </summary>
    public void TrackDragonChargeEmblem(EMBLEM_TYPE emblemType, int userLevel)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_DRAGON_CHARGE_EMBLEM, emblemType.ToString(), userLevel.ToString("D3"), 0);
    }

    /// <summary>
    /// The wing grade is text; the gems spent are the value.
    /// </summary>
    public void TrackSummonWing(int wingGrade, int userLevel, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_SUMMON_WING, wingGrade.ToString(), userLevel.ToString("D3"), usedGem);
    }

    public void TrackUpgradeEquip(int heroGrade, EQUIP_TYPE equipType, int itemGrade, RESOURCE_TYPE resourceType, int usedResource)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // Grades are joined as "equip_heroGrade_itemGrade", e.g. "WEAPON_5_2".
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_UPGRADE_EQUIP, equipType.ToString() + "_" + heroGrade.ToString() + "_" + itemGrade.ToString(), resourceType.ToString(), usedResource);
    }

    /// <summary>
    /// Besides the resource amount, the stone grade and the number of stones made are sent as named
    /// values.
    /// </summary>
    public void TrackBreakEquip(int heroGrade, EQUIP_TYPE equipType, int itemGrade, RESOURCE_TYPE resourceType, int usedResource, int expStoneGrade, int makeCount)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        // Grades are joined the same way as for an upgrade.
        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_BREAK_EQUIP, equipType.ToString() + "_" + heroGrade.ToString() + "_" + itemGrade.ToString(), resourceType.ToString(),
            "UsedResource", usedResource, "ExpStoneGrade", expStoneGrade, "MakeCount", makeCount);
    }

    /// <summary>
    /// Only the equip type and item grade are text; the hero grade is not sent. The gems spent are
    /// the value.
    /// </summary>
    public void TrackUnEquip(int itemGrade, EQUIP_TYPE equipType, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_UNEQUIP, equipType.ToString(), itemGrade.ToString(), usedGem);
    }

    /// <summary>
    /// The stone grade and resource kind are text; the count made and the resource spent are named
    /// values.
    /// </summary>
    public void TrackCraftCrystal(int expStoneGrade, int makeCount, RESOURCE_TYPE resourceType, int usedResource)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO, EVENT_CRAFT_CRYSTAL, expStoneGrade.ToString(), resourceType.ToString(), "MakeCount", makeCount, "UsedResource", usedResource, null, 0);
    }

    /// <summary>
    /// The condition flag is sent by name; grade 6 and grade 5 counts are named values.
    /// </summary>
    public void TrackSendHeroQuest(string questId, Player.HeroQuest.HeroQuestConditionFlag conditionFlag, int grade6Count, int grade5Count)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO_QUEST, EVENT_SEND_HERO_QUEST, questId, conditionFlag.ToString(), "Grade6", grade6Count, "Grade5", grade5Count, null, 0);
    }

    /// <summary>
    /// The two condition counts go as "Condition" and "Condition2" without further meaning attached
    /// here.
    /// </summary>
    public void TrackCancelSendHeroQuest(string questId, Player.HeroQuest.HeroQuestConditionFlag conditionFlag, int conditionCount, int conditionCount2)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO_QUEST, EVENT_CANCEL_SEND_HERO_QUEST, questId, conditionFlag.ToString(), "Condition", conditionCount, "Condition2", conditionCount2, null, 0);
    }

    /// <summary>
    /// The remaining minutes are sent as text and the gems as the value.
    /// </summary>
    public void TrackCompleteHeroQuestRightNow(string questId, int remainingTimeInMin, int usedGem)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_HERO_QUEST, EVENT_COMPLETE_HERO_QUEST_RIGHTNOW, questId, remainingTimeInMin.ToString(), usedGem);
    }

    /// <summary>
    /// Guild star purchases of heroes: the hero id is text and the stars are the value.
    /// </summary>
    public void TrackGuildHeroPurchase(string heroId, int usedStar)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        TapjoyUnity.Tapjoy.TrackEvent(CATEGORY_GUILD, EVENT_GUILD_HERO_PURCHASE, heroId, null, usedStar);
    }

    /// <summary>
    /// Reports a real-money purchase through TrackPurchase instead of TrackEvent. infoTable must
    /// not be null, and its price string must parse as a number.
    /// </summary>
    public void TrackPurchase(InAppPurchaseTable infoTable)
    {
        if (IsEditorMode() == true)
        {
            return;
        }

        if (JWWW.instance.myIni.useStatistic == false)
        {
            return;
        }

        var priceString = infoTable.price;

        TapjoyUnity.Tapjoy.TrackPurchase(infoTable.trackingName, infoTable.currencyCode, Convert.ToDouble(priceString.Trim()), null);
    }

    /// <summary>
    /// Maps a trophy count to one of 21 fixed 400-wide bands. Each branch tests only the upper
    /// bound, so negative counts land in the first band and anything from 8000 up in
    /// "NewTrophy_8000_OVER".
    /// </summary>
    string GetUserTrophyArea(int trophy)
	{
        // Every int matches one of the branches below, so this starting value is always replaced
        // before it is returned.
        string area = "NewUnknown";
        
        // E.g. 1250 fails the tests for 399, 799 and 1199 and stops at 1599, giving
        // "NewTrophy_1200_1599"; exactly 400 gives "NewTrophy_0400_0799".
        if(trophy <= 399)
            area = "NewTrophy_0000_0399";
        else if(trophy <= 799)
            area = "NewTrophy_0400_0799";
        else if(trophy <= 1199)
            area = "NewTrophy_0800_1199";
        else if(trophy <= 1599)
            area = "NewTrophy_1200_1599";
        else if(trophy <= 1999)
            area = "NewTrophy_1600_1999";
        else if(trophy <= 2399)
            area = "NewTrophy_2000_2399";
        else if(trophy <= 2799)
            area = "NewTrophy_2400_2799";
        else if(trophy <= 3199)
            area = "NewTrophy_2800_3199";
        else if(trophy <= 3599)
            area = "NewTrophy_3200_3599";
        else if(trophy <= 3999)
            area = "NewTrophy_3600_3999";
        else if(trophy <= 4399)
            area = "NewTrophy_4000_4399";
        else if(trophy <= 4799)
            area = "NewTrophy_4400_4799";
        else if(trophy <= 5199)
            area = "NewTrophy_4800_5199";
        else if(trophy <= 5599)
            area = "NewTrophy_5200_5599";
        else if(trophy <= 5999)
            area = "NewTrophy_5600_5999";
        else if(trophy <= 6399)
            area = "NewTrophy_6000_6399";
        else if(trophy <= 6799)
            area = "NewTrophy_6400_6799";
        else if(trophy <= 7199)
            area = "NewTrophy_6800_7199";
        else if(trophy <= 7599)
            area = "NewTrophy_7200_7599";
        else if(trophy <= 7999)
            area = "NewTrophy_7600_7999";
        else
            area = "NewTrophy_8000_OVER";

        return area;
	}

    /// <summary>
    /// True when the ini market type is EDITOR. Most methods here return at once in that case, so
    /// editor runs make no SDK calls; it reads JWWW.instance on every call, which must therefore be
    /// set.
    /// </summary>
    private bool IsEditorMode()
    {
        if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR)
            return true;
        return false;
    }
    /// <summary>
    /// Runs the callback registered under this placement's name, if any. The entry is not removed,
    /// so it runs again on each later ready event for the same placement.
    /// </summary>
    void OnPlacementContentReady(TapjoyUnity.TJPlacement placement)
  	{
        if(IsEditorMode() == true)
        {
            return;
        }

        var pName = placement.GetName();
        // A placement without a name is ignored, since the dictionary lookup needs a non-null key.
        if(pName == null)
        {
            return;
        }
      	// Checks that the dictionary exists, so a ready event arriving after OnDestroy, or for a
      	// name with no callback, does nothing.
      	if(_placementCallbackDictionary != null && _placementCallbackDictionary.ContainsKey(pName) && _placementCallbackDictionary[pName] != null)
        {
            _placementCallbackDictionary[pName]();
        }
    }
    
    /// <summary>
    /// Only dismissing the store-button placement has an effect: it refreshes the server inbox,
    /// which then updates the HUD's inbox count.
    /// </summary>
    void OnPlacementContentDismiss(TapjoyUnity.TJPlacement placement)
  	{
        if(IsEditorMode() == true)
        {
            return;
        }

        var pName = placement.GetName();
        switch(pName)
        {
            case PLACEMENT_STORE_TAPJOY_BUTTON_CLICK:
                Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);
                break;
            default:
                break;
        }
        
  	}
    
    /// <summary>
    /// Subscribed to OnContentShow; showing content has no effect here beyond the editor check.
    /// </summary>
    void OnPlacementContentShow(TapjoyUnity.TJPlacement placement)
  	{
        if(IsEditorMode() == true)
        {
            return;
        }

  	}

    /// <summary>
    /// Called by NetworkManager after a reward request. On any error type other than OK it returns
    /// without refreshing, so the inbox shows the reward only after a successful answer.
    /// </summary>
    private void DidOnFiveRocksRewardOffered(ServerErrorType errorType, object param)
    {
        if(errorType != ServerErrorType.SERVER_ERRORTYPE_OK)
        {
            return;
        }

        Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);
    }

    /// <summary>
    /// Asks the build HUD to recount the inbox. It assumes the NguiController singleton and its
    /// buildHud already exist with a BuildHud component, since GetComponent is used without a null
    /// check.
    /// </summary>
    private void OnRefreshServerInboxData()
    {
        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
    }
}
