/*
 * Holds the player's audio and notification preferences in a scene singleton and schedules local
 * push notifications from current game state. The preferences are saved as one JSON string in
 * PlayerPrefs. Load either puts saved values on top of the Init defaults or, on first run, writes
 * the defaults. AddNotifications runs the Schedule helpers for each enabled category; each
 * scheduled notification id goes into _pushIdList, which Save writes out. The next Deserialize
 * cancels every id in that saved list on both notification back ends and empties it, so a load
 * followed by AddNotifications replaces earlier reminders instead of stacking them.
 */
using System.Collections.Generic;

using UnityEngine;

public class Settings : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which the whole settings JSON is stored.
    /// </summary>
    public const string SETTINGSHASHKEY = "SettingData";
    /// <summary>
    /// Passed as the icon name to every EtceteraAndroid notification.
    /// </summary>
    private const string ANDROID_TICKER_ICON_NAME = "ticker_icon";
    private const string ANDROID_LARGE_ICON_NAME = "";

    private const long ONE_DAY_SECOND = 24 * 60 * 60;

    private int _keyCount;

    public static Settings instance;

    /// <summary>
    /// Ids returned when notifications were scheduled; saved with the settings so a later
    /// Deserialize can cancel them. Created on first schedule or when Deserialize reads the key.
    /// </summary>
    private List<object> _pushIdList;

    public bool notification
    {
        get;
        set;
    }

    public bool heroNotification
    {
        get;
        set;
    }

    public bool troopNotification
    {
        get;
        set;
    }

    public bool buildingNotification
    {
        get;
        set;
    }

    public bool battleNotification
    {
        get;
        set;
    }

    public bool shieldNotification
    {
        get;
        set;
    }

    public bool guildNotification
    {
        get;
        set;
    }

    public bool eventNotification
    {
        get;
        set;
    }

    public bool helpShiftNotification
    {
        get;
        set;
    }

    public bool music
    {
        get;
        set;
    }

    public bool sound
    {
        get;
        set;
    }
    
    public float musicVolume
    {
        get;
        set;
    }

    public float soundVolume
    {
        get;
        set;
    }

    public bool isForceEnemyUid
    {
        get;
        set;
    }

    public long enemyUid
    {
        get;
        set;
    }

    public bool isForceSummonHeroProductId
    {
        get;
        set;
    }

    public string heroProductIdToSummon
    {
        get;
        set;
    }

    public RenriVo.Base.RenriVoSettings renriVoSettings
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Only sets the singleton; saved preferences are not read until Load is called.
        instance = this;

        renriVoSettings = new RenriVo.Base.RenriVoSettings();
        renriVoSettings.Load();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public void Save()
    {
        // Writes the current in-memory state, including _pushIdList, over the previous saved
        // string.
        PlayerPrefs.SetString(SETTINGSHASHKEY, MiniJSON.Json.Serialize(Serialize()));
    }

    /// <summary>
    /// On first run, Init sets the defaults and Save writes them at once, so the key exists on
    /// every later call and that call goes to Deserialize.
    /// </summary>
    public void Load()
    {
        if (PlayerPrefs.HasKey(SETTINGSHASHKEY))
        {
            Deserialize();
        }
        else
        {
            Init();

            Save();
        }
    }

    /// <summary>
    /// Does nothing until player data exists. Each category is gated by its own flag.
    /// ScheduleNotificationForGuildLeader is called without a flag check, and the notification
    /// property is not read here. The closing Save persists the ids just added to _pushIdList.
    /// </summary>
    public void AddNotifications()
    {
        if (Main.instance.myPlayerDataManager.playerData == null)
        {
            return;
        }

        if (heroNotification)
        {
            ScheduleNotificationForSummon();
            ScheduleHeroAwakingNotification();
        }

        if (troopNotification)
        {
            ScheduleNotificationForBgBarrack();
            ScheduleNotificationForTroopUpgrade();
        }

        if (buildingNotification)
        {
            ScheduleNotificationForBgBuilding();
            ScheduleNotificationForBgUpgradable();
        }
        
        if (shieldNotification)
        {
            ScheduleNotificationForShield();
        }

        ScheduleNotificationForGuildLeader();

        Save();
    }

    /// <summary>
    /// Delays of zero or less are dropped. Otherwise the id returned by EtceteraAndroid goes to the
    /// plugin manager as well, so one saved id can later cancel the notification on both back ends.
    /// </summary>
    private void ScheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
    {
        if (secondsFromNow > 0)
        {
            int key = EtceteraAndroid.scheduleNotification(secondsFromNow, title, subtitle, tickerText, extraData, ANDROID_TICKER_ICON_NAME, string.Empty, -1);

            if (UnityPluginManager.instance != null)
            {
                UnityPluginManager.instance.SendLocalNotification(secondsFromNow, title, subtitle, tickerText, extraData, key);
            }

            // Lazily created because Deserialize may never have set the list.
            if (_pushIdList == null)
            {
                _pushIdList = new List<object>();
            }
            _pushIdList.Add(key);
        }
    }

    /// <summary>
    /// Finds when enough queued troops will have finished training to fill troop capacity, and
    /// schedules one notification for that moment.
    /// </summary>
    private void ScheduleNotificationForBgBarrack()
    {
        Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;

        // No notification when trojanHorseHousingSpace already equals the total troop capacity.
        if (Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace == bgData.totalTroopCapacity)
        {
            return;
        }

        List<Player.Bg.BgBarrack> bgBarracks = bgData.cachedBgBarracks;
        /// Currently being trained troop infos
        List<Player.Bg.TrainningTroopInfo> trainningTroopInfos = new List<Player.Bg.TrainningTroopInfo>();

        foreach (Player.Bg.BgBarrack bgBarrack in bgBarracks)
        {
            /// Do not add currenly upgrading troops(not trainning).
            if (bgBarrack.isBeingUpgraded == true)
            {
                continue;
            }
            int trainTime = 0;
            int troopTotalTime = 0;
            // Finish times run on from the barrack's trainStartTime, one trainTime per queued
            // unit. Example: start T and two units of a type with trainTime 30 give entries at
            // T+30 and T+60.
            long currentTotalTime = bgBarrack.trainStartTime;
            foreach (Player.Bg.BgBarrack.TrainningTroopTypeInfo ttti in bgBarrack.trainningTroopTypeInfos)
            {
                trainTime = Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(ttti.troopType).trainTime;
                for(int n = 0; n < ttti.count; n++)
                {
                    troopTotalTime += trainTime;
                    Player.Bg.TrainningTroopInfo tti = new Player.Bg.TrainningTroopInfo();
                    tti.bgBarrack = bgBarrack;
                    tti.troopType = ttti.troopType;
                    currentTotalTime += trainTime;
                    tti.elapsedTime = currentTotalTime;
                    trainningTroopInfos.Add(tti);
                }
            }
        }

        // Sorting merges every barrack's queue into one timeline of finish times, earliest first.
        trainningTroopInfos.Sort(delegate(Player.Bg.TrainningTroopInfo cmp1, Player.Bg.TrainningTroopInfo cmp2)
        {
            return cmp1.elapsedTime.CompareTo(cmp2.elapsedTime);
        });
        
        int housingSpace = Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace;
        long remainingTime = 0;
        // Adds each finishing unit's housing space in time order and keeps its remaining time.
        // Example: capacity 100, current 90, units of 5 each: the first reaches 95, the second
        // 100, and the third is skipped because 100 is not below capacity, so the second unit's
        // time is used. If no unit is processed, remainingTime stays 0 and nothing is scheduled.
        foreach (Player.Bg.TrainningTroopInfo tti in trainningTroopInfos)
        {
            if (bgData.totalTroopCapacity > housingSpace)
            {
                remainingTime = JWWW.instance.serverTimestamp.GetDuration(tti.elapsedTime);
                housingSpace += Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(tti.troopType).housingSpace;
                if (bgData.totalTroopCapacity < housingSpace)
                {
                    break;
                }
            }
        }
        // Negated and then divided by 1000 below; a positive delay results only when GetDuration
        // returned a negative value.
        remainingTime *= -1;

        ScheduleNotification(remainingTime / 1000, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_localtroop1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_localtroop1), "null");
    }

    private void ScheduleNotificationForBgUpgradable()
    {
        Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;

        List<Player.Bg.BgObject> bgObjects = bgData.GetUpgradableBgObjects();
        foreach (Player.Bg.BgObject bgObject in bgObjects)
        {
            Player.Bg.Interface.IBgUpgradable bgUpgradable = bgObject as Player.Bg.Interface.IBgUpgradable;
            // Only buildings at a level other than 0 with time left are handled here; level 0 ones
            // fall to ScheduleNotificationForBgBuilding, so no building gets both messages.
            if (bgUpgradable.remainingUpgradeTime > 0 && bgObject.bgProductTable.level != 0)
            {
                // remainingUpgradeTime is divided by 1000 before it is passed as secondsFromNow;
                // the subtitle is filled with the next level's name and level.
                ScheduleNotification(Mathf.RoundToInt((float)bgUpgradable.remainingUpgradeTime) / 1000,
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1),
                    string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_build2), bgUpgradable.nextLevelBgProductTable.name, bgUpgradable.nextLevelBgProductTable.level),
                    string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_build2), bgUpgradable.nextLevelBgProductTable.name, bgUpgradable.nextLevelBgProductTable.level),
                    "null");
            }
        }
    }

    private void ScheduleNotificationForBgBuilding()
    {
        Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;


        List<Player.Bg.BgObject> bgObjects = bgData.GetUpgradableBgObjects();
        foreach (Player.Bg.BgObject bgObject in bgObjects)
        {
            Player.Bg.Interface.IBgUpgradable bgUpgradable = bgObject as Player.Bg.Interface.IBgUpgradable;
            // Level 0 entries with time left count as new construction rather than an upgrade, and
            // their message uses pushSubtitle_build1 with the name only.
            if (bgUpgradable.remainingUpgradeTime > 0 && bgObject.bgProductTable.level == 0)
            {
                ScheduleNotification(Mathf.RoundToInt((float)bgUpgradable.remainingUpgradeTime) / 1000,
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1),
                    string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_build1), bgUpgradable.nextLevelBgProductTable.name),
                    string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_build1), bgUpgradable.nextLevelBgProductTable.name),
                    "null");
            }
        }
    }

    private void ScheduleNotificationForTroopUpgrade()
    {
        Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;

        List<Player.Bg.BgObject> bgObjects = bgData.GetBgObjectsByBgType(Player.Bg.BgType.LABORATORY);
        foreach (Player.Bg.BgObject bgObject in bgObjects)
        {
            // The type test keeps non-laboratory objects of this BgType out of the cast below.
            if (bgObject is Player.Bg.BgLaboratory)
            {
                Player.Bg.BgLaboratory bgLaboratory = bgObject as Player.Bg.BgLaboratory;
                if (bgLaboratory.isResearching)
                {
                    // The message names the level being researched, taken from the next-upgrade
                    // table for the researching troop type.
                    Player.Troop.TroopProductTable tpt = bgLaboratory.troopData.GetNextUpgradeTroopProductTable(bgLaboratory.researchingTroopType);

                    ScheduleNotification(Mathf.RoundToInt((float)bgLaboratory.remainingResearchTime) / 1000,
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1),
                        string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_localtroop2),tpt.name, tpt.level),
                        string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_localtroop2), tpt.name, tpt.level), "null");
                }
            }
        }
    }

    private void ScheduleHeroAwakingNotification()
    {
        // Starts at 0, so with no heroes, or none with sleep time left, the delay is 0 and no
        // notification is scheduled.
        long maxSleepRemainingTime = 0;
        foreach (Player.Hero.HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
        {
            // One notification for when the last hero wakes, not one per hero.
            maxSleepRemainingTime = RenriVo.Base.MathL.Max(maxSleepRemainingTime, heroObject.remainingSleepTime);
        }
        ScheduleNotification(maxSleepRemainingTime / 1000, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_hero3), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_hero3), "null");
    }

    private void ScheduleNotificationForShield()
    {
        // Converted to whole seconds before the one-hour margin is applied.
        int remainingTime = Mathf.RoundToInt(JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime) / 1000);

        // Notify 1 hour before shield ends.
        if (remainingTime > 3600)
        {
            // Example: 5400 seconds left schedules at 5400 - 3600 = 1800 seconds from now.
            ScheduleNotification(remainingTime - 3600, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_shield1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_shield1), "null");
        }
    }

    private void ScheduleNotificationForSummon()
    {
        Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
        // Time for the counts still missing after the next charge, each at the recharge time less
        // the VIP reduction. Example: max 5, remaining 2, recharge 600000, reduction 0 gives (5 -
        // 1 - 2) * 600000 = 1200000; with 300000 until the next charge the delay is 1500000 / 1000
        // = 1500 seconds. When remainingSummonCount equals summonMaxCount the first factor is
        // negative.
        long remainingTimeToEnergyFull = (ConfigDataTable.instance.summonMaxCount - 1 - playerData.heroData.remainingSummonCount)
            * (ConfigDataTable.instance.summonRechargeTime - playerData.vipData.normalHeroSummonCooltimeReduce);
        ScheduleNotification((playerData.heroData.GetRemainingTimeToNextNormalSummonCountCharge()
            + remainingTimeToEnergyFull) / 1000,
            LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_hero2),
            LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_hero2), "null");
    }

    private void ScheduleNotificationForGuildLeader()
    {
        // Only a player whose isMaster flag is set gets these three reminders.
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
        {
            // The config delays are passed unchanged, without the division by 1000 that the other
            // helpers apply; 5, 3 and 24 only fill the localized format strings.
            ScheduleNotification(ConfigDataTable.instance.guildMasterWarnPushTime1, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild3), 5), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild3), 5), "null");
            ScheduleNotification(ConfigDataTable.instance.guildMasterWarnPushTime2, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild3), 3), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild3), 3), "null");
            ScheduleNotification(ConfigDataTable.instance.guildMasterWarnPushTime3, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.push_title1), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild4), 24), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.pushSubtitle_guild4), 24), "null");
        }
    }

    /// <summary>
    /// Defaults for every stored preference; Deserialize calls this first, so any key missing from
    /// saved JSON keeps its default here.
    /// </summary>
    private void Init()
    {
        notification = true;

        music = true;
        sound = true;
        musicVolume = 1.0f;
        soundVolume = 1.0f;

        heroNotification = true;
        troopNotification = true;
        buildingNotification = true;
        battleNotification = true;
        guildNotification = true;
        eventNotification = true;
        shieldNotification = true;
        helpShiftNotification = true;
    }

    private Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> pairs = new Dictionary<string, object>();

        pairs.Add("music", music);
        pairs.Add("sound", sound);
        pairs.Add("musicVolume", musicVolume);
        pairs.Add("soundVolume", soundVolume);

        pairs.Add("notification", notification);
        pairs.Add("heroNotification", heroNotification);
        pairs.Add("troopNotification", troopNotification);
        pairs.Add("buildingNotification", buildingNotification);
        pairs.Add("battleNotification", battleNotification);
        pairs.Add("shieldNotification", shieldNotification);
        pairs.Add("guildNotification", guildNotification);
        pairs.Add("eventNotification", eventNotification);
        pairs.Add("helpShiftNotification", helpShiftNotification);
        

        pairs.Add("_pushIdList", _pushIdList);

        _keyCount = pairs.Keys.Count;

        return pairs;
    }

    /// <summary>
    /// Entries are read by key, so JSON saved with fewer keys still loads. The push id
    /// cancel-and-clear below keeps reminders from a previous run from stacking with new ones.
    /// </summary>
    private void Deserialize()
    {
        Init();

        string convertString = PlayerPrefs.GetString(SETTINGSHASHKEY);
        if (!string.IsNullOrEmpty(convertString))
        {
            Dictionary<string, object> pairs = MiniJSON.Json.Deserialize(convertString) as Dictionary<string, object>;

            if (pairs.ContainsKey("notification") == true)
            {
                notification = pairs.GetBool("notification");
            }
            if (pairs.ContainsKey("music") == true)
            {
                music = pairs.GetBool("music");
            }
            if (pairs.ContainsKey("sound") == true)
            {
                sound = pairs.GetBool("sound");
            }
            if (pairs.ContainsKey("musicVolume") == true)
            {
                musicVolume = pairs.GetFloat("musicVolume");
            }
            if (pairs.ContainsKey("soundVolume") == true)
            {
                soundVolume = pairs.GetFloat("soundVolume");
            }
            if (pairs.ContainsKey("heroNotification") == true)
            {
                heroNotification = pairs.GetBool("heroNotification");
            }
            if (pairs.ContainsKey("troopNotification") == true)
            {
                troopNotification = pairs.GetBool("troopNotification");
            }
            if (pairs.ContainsKey("buildingNotification") == true)
            {
                buildingNotification = pairs.GetBool("buildingNotification");
            }
            if (pairs.ContainsKey("battleNotification") == true)
            {
                battleNotification = pairs.GetBool("battleNotification");
            }
            if (pairs.ContainsKey("guildNotification") == true)
            {
                guildNotification = pairs.GetBool("guildNotification");
            }
            if (pairs.ContainsKey("shieldNotification") == true)
            {
                shieldNotification = pairs.GetBool("shieldNotification");
            }
            if (pairs.ContainsKey("eventNotification") == true)
            {
                eventNotification = pairs.GetBool("eventNotification");
            }
            if (pairs.ContainsKey("helpShiftNotification") == true)
            {
                helpShiftNotification = pairs.GetBool("helpShiftNotification");
            }

            if (pairs.ContainsKey("_pushIdList") == true)
            {
                // If the stored value is not a JSON array, the cast gives null and the else branch
                // below starts an empty list.
                _pushIdList = pairs.GetObject("_pushIdList") as List<object>;
                if (_pushIdList != null && _pushIdList.Count > 0)
                {
                    foreach (object key in _pushIdList)
                    {
                        // JSON numbers are read back as a boxed type other than int, so
                        // Convert.ToInt32 turns them into notification ids.
                        int pushId = System.Convert.ToInt32(key);
                        EtceteraAndroid.cancelNotification(pushId);
                        UnityPluginManager.instance.CancelLocalNotification(pushId);
                    }
                    // Cleared without a Save, so the stored string keeps these ids until Save
                    // runs.
                    _pushIdList.Clear();
                }
                else
                {
                    _pushIdList = new List<object>();
                }
            }
        }
    }
}
