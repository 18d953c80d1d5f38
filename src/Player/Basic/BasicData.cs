/*
 * Holds one player's basic profile state: level and experience, trophies, gems, guild membership,
 * shields, fever mode, revive items and assorted flags. Serialize writes it as a string-keyed
 * dictionary with upper-case keys, and Deserialize reads those keys back. Nested classes parse
 * guild messages, replays and guild invitations from server dictionaries; MsgInfo resolves its
 * type through the msgTypeTable of the local player's BasicData, reached via Main.instance.
 * Experience goes through AddPlayerExp, which asks CalculateLevel for the new level from
 * BasicTable's accumulated-exp rows and raises level one step at a time, in build mode only. Gem
 * prices for resources and waiting time come from breakpoint lists in ConfigDataTable, and league
 * and guild-role helpers read SocialTable and LocalizationTable.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using LocalizationSystem;
using Player.Bg;
using Player.Guild;
using Player.Social;
using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;

using Player.BattleLog;

namespace Player.Basic
{
    /// <summary>
    /// Holds the state for the PlayerData passed to the constructor. The trap refill setter checks
    /// playerData.isMine, so an instance may hold data that is not the local player's. Some
    /// members, isMyGuild and MsgInfo.getMessageType, reach the local player's copy through
    /// Main.instance instead of using this object.
    /// </summary>
    public class BasicData : BaseData
    {
        public const int REQUIRED_TROPHY_UNIT = 100;

        public const int REQUIRED_TROPHY_MAX_COUNT = 3000;

        public const int REQUIRED_TROPHY_MIN_COUNT = 0;

        public const int MAX_MEMBER_COUNT = 50;

        /// <summary>
        /// Logo key that SetNoGuildUserInfo looks up in SocialTable.guildLogoTables to get the
        /// placeholder symbol for a user without a guild.
        /// </summary>
        public const string DEFAULT_GUILD_ICON_PRESET = "none";

        /// <summary>
        /// Maps the lower-case type strings that come with guild messages to GuildMsgType. This is
        /// an instance field, but MsgInfo.getMessageType always reads the copy on the local
        /// player's BasicData, so the table on any other instance plays no part in parsing.
        /// </summary>
        public Dictionary<string, GuildMsgType> msgTypeTable = new Dictionary<string, GuildMsgType>()
        {
            { "chat", GuildMsgType.CHAT },
            { "battlelog", GuildMsgType.BATTLELOG },
            { "hero", GuildMsgType.HERO },
            { "role", GuildMsgType.ROLE },
            { "handover", GuildMsgType.HANDOVER },
            { "create", GuildMsgType.CREATE },
            { "join", GuildMsgType.JOIN },
            { "leave", GuildMsgType.LEAVE },
            { "kickout", GuildMsgType.KICKOUT },
            { "history", GuildMsgType.HISTORY },
            { "donate", GuildMsgType.DONATE },
            { "guildwar", GuildMsgType.GUILDWAR }
        };

        /// <summary>
        /// Backing value for changeTimeNickname, written and read under NICK_CHANGETIME. It stays 0
        /// until Deserialize finds that key.
        /// </summary>
        private long _changeTimeNickname = 0;

        /// <summary>
        /// One entry of the guild message feed, filled by loadFromDictionary from a server
        /// dictionary. type holds the parsed kind, userInfo describes the author when one is sent,
        /// and optionData keeps any extra payload as the raw dictionary for subclasses and callers.
        /// </summary>
        public class MsgInfo
        {
            public GuildUserInfo userInfo;
            public string msg;
            public GuildMsgType type;
            public long createdTime;
            public string msg_oid;

            /// <summary>
            /// Raw optionData from the server. It is assigned with an as cast, so it is null when
            /// the key's value is not a dictionary, and it keeps its earlier value when the key is
            /// absent.
            /// </summary>
            public Dictionary<string, object> optionData;

            public MsgInfo()
            {
            }

            public void showData()
            {
            }

            /// <summary>
            /// Looks the type string up in msgTypeTable on Main.instance's local player data. When
            /// the lookup yields null the result is CHAT; for example "guildwar" gives GUILDWAR.
            /// </summary>
            public GuildMsgType getMessageType(string type)
            {
                object localType = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.msgTypeTable.GetObject<string, GuildMsgType>(type);
                if (localType != null)
                {
                    return (GuildMsgType)(int)localType;
                }
                else
                {
                    return GuildMsgType.CHAT;
                }
            }

            /// <summary>
            /// Copies each field that is present and leaves the others at their current values, so
            /// a reused object keeps old data for any key that is absent. The exceptions are id and
            /// createdTime, which are read without a presence check, so what they get for a missing
            /// key depends on the GetString and GetLong helpers.
            /// </summary>
            public virtual void loadFromDictionary(Dictionary<string, object> dic)
            {
                if (dic.ContainsKey("type"))
                {
                    type = this.getMessageType(dic.GetString("type"));
                }

                if (dic.ContainsKey("message"))
                {
                    msg = dic.GetString("message");
                }

                if (dic.ContainsKey("author"))
                {
                    // The author value is expected to be a dictionary. Inside it, joinedTime,
                    // trophy, nickname, uid and level are read without presence checks, and a
                    // fresh GuildUserInfo replaces any previous author.
                    Dictionary<string, object> authorData = dic.GetObject("author") as Dictionary<string, object>;

                    userInfo = new GuildUserInfo();
                    userInfo.joinedTime = authorData.GetLong("joinedTime");
                    userInfo.trophy = authorData.GetInt("trophy");
                    userInfo.nickName = authorData.GetString("nickname");
                    userInfo.uid = authorData.GetInt("uid");
                    userInfo.level = authorData.GetInt("level");
                    // role is optional; without it guildStatus keeps whatever default a new
                    // GuildUserInfo gives it.
                    if (authorData.ContainsKey("role"))
                    {
                        userInfo.guildStatus = authorData.GetString("role");
                    }
                }

                if (dic.ContainsKey("optionData"))
                {
                    optionData = dic.GetObject("optionData") as Dictionary<string, object>;
                }

                msg_oid = dic.GetString("id");
                createdTime = dic.GetLong("createdTime");
            }

        }

        /// <summary>
        /// Guild message that carries a battle replay. It parses the same fields as MsgInfo and
        /// also deserializes optionData.battlelog into log.
        /// </summary>
        public class ReplayMsgInfo : MsgInfo
        {
            /// <summary>
            /// Created with the object, so log is non-null even when the message has no battlelog
            /// payload; in that case it stays as freshly constructed.
            /// </summary>
            public BattleLog.BattleLog log = new BattleLog.BattleLog();

            public ReplayMsgInfo()
            {
            }

            public override void loadFromDictionary(Dictionary<string, object> dic)
            {
                // The base call runs first, so type, author, id and time are set before the replay
                // is read. The base has already stored optionData; it is fetched again here to
                // reach the nested battlelog dictionary.
                base.loadFromDictionary(dic);

                if (dic.ContainsKey("optionData"))
                {
                    Dictionary<string, object> optionData = dic.GetObject("optionData") as Dictionary<string, object>;
                    if (optionData.ContainsKey("battlelog"))
                    {
                        Dictionary<string, object> battlelog = optionData.GetObject("battlelog") as Dictionary<string, object>;

                        // The battlelog value must be a dictionary. Deserialize fills the existing
                        // log object rather than creating a new one, so calling loadFromDictionary
                        // twice deserializes into the same instance.
                        log.Deserialize(battlelog);
                    }
                }
            }
        }

        /// <summary>
        /// Common fields for an invitation. The base loadFromDictionary reads nothing;
        /// GuildInvitation's override fills id, invitee_uid and createdTime itself.
        /// </summary>
        public abstract class Invitation
        {
            public string id;

            public long invitee_uid;

            public long createdTime;

            protected Invitation()
            {
            }

            public virtual void loadFromDictionary(Dictionary<string, object> dic)
            {
            }
        }

        /// <summary>
        /// Guild invitation parsed from a dictionary with the invitation's own fields plus nested
        /// host and guild dictionaries.
        /// </summary>
        public class GuildInvitation : Invitation
        {
            /// <summary>
            /// Summary of the inviting guild, filled from the nested guild dictionary by
            /// DeserializeGuildInvitationInfo. Each field is set only when its key is present.
            /// </summary>
            public class GuildInvitationInfo
            {
                public long guildUid;
                public string guildName;
                public GuildType guildType;
                public string guildTextureId;
                public int memberCount;
                public int totalTrophy;

                public GuildInvitationInfo()
                {
                }

                /// <summary>
                /// Resolves guildTextureId to a texture through SocialTable.guildLogoTables. It
                /// returns null for a null or empty id and for an id with no table entry.
                /// BasicData.guildSymbolTexture and OutGuildTextureImage use the same lookup.
                /// </summary>
                public Texture2D guildSymbolTexture
                {
                    get
                    {
                        if (string.IsNullOrEmpty(this.guildTextureId))
                        {
                            return null;
                        }

                        GuildLogoTable guildLogoTable;
                        SocialTable.instance.guildLogoTables.TryGetValue(this.guildTextureId, out guildLogoTable);

                        if (guildLogoTable != null)
                        {
                            return guildLogoTable.logoTexture;
                        }
                        return null;
                    }
                }


                /// <summary>
                /// Reads the keys uid, name, type, totalTrophy, numMembers and symbol; symbol
                /// becomes guildTextureId. Fields whose key is missing keep their previous values.
                /// </summary>
                public void DeserializeGuildInvitationInfo(Dictionary<string, object> dic)
                {
                    if (dic.ContainsKey("uid"))
                    {
                        this.guildUid = dic.GetLong("uid");
                    }

                    if (dic.ContainsKey("name"))
                    {
                        this.guildName = dic.GetString("name");
                    }

                    if (dic.ContainsKey("type"))
                    {
                        string typeString = dic.GetString("type");
                        // The type is compared after ToLower, so "Public" and "PUBLIC" also give
                        // PUBLIC. Any other text, including an empty string, gives PRIVATE, while
                        // a missing type key leaves guildType unchanged.
                        if (typeString.ToLower().Equals("public"))
                        {
                            this.guildType = GuildType.PUBLIC;
                        }
                        else
                        {
                            this.guildType = GuildType.PRIVATE;
                        }
                    }

                    if (dic.ContainsKey("totalTrophy"))
                    {
                        this.totalTrophy = dic.GetInt("totalTrophy");
                    }

                    if (dic.ContainsKey("numMembers"))
                    {
                        this.memberCount = dic.GetInt("numMembers");
                    }

                    if (dic.ContainsKey("symbol"))
                    {
                        this.guildTextureId = dic.GetString("symbol");
                    }
                }
            }

            public GuildInvitationInfo guildInvitationInfo;
            public GuildUserInfo host;

            public GuildInvitation()
            {
            }

            /// <summary>
            /// Fills the invitation from its top-level keys, each only when present. host and guild
            /// are nested dictionaries, and each call creates a new GuildUserInfo and
            /// GuildInvitationInfo for them, replacing earlier ones.
            /// </summary>
            public override void loadFromDictionary(Dictionary<string, object> dic)
            {
                // The base implementation is empty, so this call changes nothing now. Keeping it
                // means any logic later placed in Invitation also runs for guild invitations.
                base.loadFromDictionary(dic);

                if (dic.ContainsKey("id"))
                {
                    this.id = dic.GetString("id");
                }

                if (dic.ContainsKey("invitee_uid"))
                {
                    this.invitee_uid = dic.GetLong("invitee_uid");
                }

                if (dic.ContainsKey("createdTime"))
                {
                    this.createdTime = dic.GetLong("createdTime");
                }

                // The host dictionary uses the short keys lv, nick and uid, unlike the author keys
                // read in MsgInfo. Only these three GuildUserInfo fields are set.
                if (dic.ContainsKey("host"))
                {
                    Dictionary<string, object> hostDic = dic.GetObject("host") as Dictionary<string, object>;

                    this.host = new GuildUserInfo();
                    this.host.level = hostDic.GetInt("lv");
                    this.host.nickName = hostDic.GetString("nick");
                    this.host.uid = hostDic.GetLong("uid");
                }

                if (dic.ContainsKey("guild"))
                {
                    Dictionary<string, object> guildDic = dic.GetObject("guild") as Dictionary<string, object>;

                    this.guildInvitationInfo = new GuildInvitationInfo();
                    this.guildInvitationInfo.DeserializeGuildInvitationInfo(guildDic);
                }
            }
        }

        /// <summary>
        /// Binds the data to its owning PlayerData, which the trap refill setter reads through
        /// playerData.isMine.
        /// </summary>
        public BasicData(PlayerData playerData)
            : base()
        {
            this.playerData = playerData;
            // version starts at REQUIRED_TROPHY_UNIT, which is 100. Deserialize replaces it only
            // when the dictionary has a VER key, and Serialize writes whatever value it holds back
            // under VER.
            version = REQUIRED_TROPHY_UNIT;
        }

        /// <summary>
        /// level, exp and trophy have private setters; within this class they change only through
        /// AddPlayerExp, ChangeTrophy and Deserialize.
        /// </summary>
        public int level { get; private set; }

        public int exp { get; private set; }

        public int trophy { get; private set; }

        public LeagueTable league { get; private set; }

        public string nickname { get; set; }

        public long changeTimeNickname
        {
            get { return _changeTimeNickname; }
            set { _changeTimeNickname = value; }
        }

        /// <summary>
        /// Set by Deserialize from the feverMode getter right after loading. It is therefore false
        /// whenever a revenge attack flag is set at that moment, even if true was stored.
        /// </summary>
        public bool prevFeverMode { get; set; }

        private bool _feverMode = false;

        private bool _feverModeCoupon = false;

        /// <summary>
        /// The getter reports false while myPlayerDataManager.revengeAttack is set, whatever is
        /// stored, and the stored value shows again once that flag clears. Serialize reads through
        /// this getter, so data saved during a revenge attack records false even when _feverMode is
        /// true.
        /// </summary>
        public bool feverMode
        {
            get
            {
                if (Main.instance.myPlayerDataManager.revengeAttack)
                {
                    return false;
                }
                return this._feverMode;
            }
            set
            {
                this._feverMode = value;
            }
        }

        /// <summary>
        /// Only Deserialize sets recommendation. Serialize omits the key when the value is 0, and a
        /// missing key leaves the current value, so 0 round-trips as an absent key.
        /// </summary>
        public int recommendation { get; private set; }

        public bool recommended { get; set; }

        private bool _isReviewed = false;

        public bool isReviewed
        {
            get
            {
                return _isReviewed;
            }
            set
            {
                _isReviewed = value;
            }
        }

        private string _lastPurchasedPid = string.Empty;

        public int reviveItemCount
        {
            get { return _reviveItemCount; }
            set { _reviveItemCount = value; }
        }

        /// <summary>
        /// Starts at 3 until Deserialize finds REVIVE_ITEM. Serialize writes the current count
        /// every time.
        /// </summary>
        private int _reviveItemCount = 3;

        private int _purchasedReviveItem = 0;

        public int purchasedReviveItem
        {
            get { return _purchasedReviveItem; }
            set { _purchasedReviveItem = value; }
        }

        public string lastPurchasedPid
        {
            get { return _lastPurchasedPid; }
            set { _lastPurchasedPid = value; }
        }

        private bool _isWelcomeNoticeViewed = false;

        public bool isWelcomeNoticeViewed
        {
            get { return _isWelcomeNoticeViewed; }
            set { _isWelcomeNoticeViewed = value; }
        }

        private bool _isGuideCompleteNoticeViewed = false;

        public bool isGuideCompleteNoticeViewed
        {
            get { return _isGuideCompleteNoticeViewed; }
            set { _isGuideCompleteNoticeViewed = value; }
        }

        //시작 프리셋
        private int _currentSelectedPresetSlot = 0;

        /// <summary>
        /// Index of the chosen starting preset. The setter accepts only 0, 1 or 2 and silently
        /// ignores anything else, so assigning 3 keeps the previous slot. Deserialize writes
        /// _currentSelectedPresetSlot directly, so a stored PRESET value is taken without that
        /// range check.
        /// </summary>
        public int currentSelectedPresetSlot
        {
            get
            {
                return _currentSelectedPresetSlot;
            }
            set
            {
                if (value < 0 || value > 2) return;
                _currentSelectedPresetSlot = value;
            }
        }

        //Altar
        private long _summonCloudAltarTime = 0;
        /// <summary>
        /// Exposes _summonCloudAltarTime, which is saved under ALTAR_LAST_SUMMON_TIME. The property
        /// name and the key differ, so search for both when tracing this value.
        /// </summary>
        public long summonCloudAltarBaseTime
        {
            get { return _summonCloudAltarTime; }
            set { _summonCloudAltarTime = value; }
        }

        //위대한 리그 공개  
        private bool _isGodLeagueViewAllowed = false;

        public bool isGodLeagueViewAllowed
        {
            get { return _isGodLeagueViewAllowed; }
            set { _isGodLeagueViewAllowed = value; }
        }

        private long _monthlyCardEndTime = 0;

        public long monthlyCardEndTime
        {
            get { return _monthlyCardEndTime; }
            set { _monthlyCardEndTime = value; }
        }

        private string _countryCode;

        public string countryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }
        /// <summary>
        /// Has only a getter, so within this class the value comes solely from CN_CHANGETIME in
        /// Deserialize and Serialize writes it back unchanged.
        /// </summary>
        private long _countryChangedTime = 0;
        public long countryChangedTime
        {
            get
            {
                return _countryChangedTime;
            }
        }

        /// <summary>
        /// Adds experience and applies any level-ups it causes. CalculateLevel works out the
        /// highest level reached and how much exp may actually be added. exp is updated in every
        /// game mode, but level rises only in BUILD mode. A call made in another mode therefore
        /// stores exp past the next threshold with level unchanged; a later AddPlayerExp call, such
        /// as ArrangeData's AddPlayerExp(0), recomputes from the stored exp and applies the pending
        /// levels then.
        /// </summary>
        public void AddPlayerExp(int incExp)
        {
            // At the maximum level the method returns at once, so neither level nor exp changes.
            if (level == BasicTable.instance.maxLevel) return;

            Dictionary<int, int> rewardGemDic = null;
            int deltaExp = 0;
            // Example: at level 3 with exp 250 and incExp 100, with rows for level 4 at 300 and
            // level 5 at 500 accumulated exp. The target 350 passes row 4 and stops at row 5, so
            // finalLevel is 4, deltaExp is 100 and passedLevel is 1.
            int finalLevel = CalculateLevel(exp + incExp, out deltaExp, out rewardGemDic);
            int passedLevel = finalLevel - level;

            // deltaExp equals incExp except when the max level row is crossed; in that case it is
            // cut so exp lands on that row's accumulated value.
            exp += deltaExp;

            // Levels are applied one at a time, so each passed level gets its own popup with that
            // level's gem reward and its own SetUserLevel call.
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                while (passedLevel > 0)
                {
                    level++;
                    if (Main.instance.gameMode == Main.GameModeType.BUILD && rewardGemDic.Count  > 0)
                    {
                        int reserveCount;
                        // reserveCount stays 0 when the level has no entry in rewardGemDic, so the
                        // popup then shows a reward of 0.
                        rewardGemDic.TryGetValue(level, out reserveCount);

                        ActivateLevelUpPopup(level, reserveCount);
                        RenriVo.Manager.FiveRocksManager.instance.SetUserLevel(level);
                    }
                    else
                    { }

                    passedLevel--;
                }
            }
        }

        /// <summary>
        /// 유저 레벨 업 팝업창.
        /// </summary>
        public void ActivateLevelUpPopup(int level, int reward)
        {
            // Builds the arguments for a level-up popup that shows the level and a gem reward as
            // text. If no PopupManager instance exists the method returns without showing
            // anything. Otherwise the popup goes to Enqueue with the NORMAL type, so several
            // level-ups in one call enqueue several popups.
            RenriVo.GUI.Popup.LevelUpPopup.InitArguments popupArg = new RenriVo.GUI.Popup.LevelUpPopup.InitArguments();
            popupArg.levelText = level.ToString();
            popupArg.rewardText = reward.ToString();
            popupArg.resourceType = RenriVo.GUI.BaseSystem.BasePopup.ResourceType.GEM;

            if (RenriVo.GUI.BaseSystem.PopupManager.instance == null)
            {
                return;
            }

            RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<RenriVo.GUI.Popup.LevelUpPopup>(popupArg, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
        }

        public void ActivateLevelUpPopupInterval(int level, int reward)
        {
        }

        /// <summary>
        /// Walks the BasicTable exp rows upward from level + 1 while targetExp reaches each row's
        /// accumulated exp, and records each passed level's rewardGem keyed by level. It returns
        /// the last level reached, which is the current level when the next row is missing or not
        /// reached. deltaExp starts as targetExp minus the current exp and changes only at the max
        /// level row.
        /// </summary>
        int CalculateLevel(int targetExp, out int deltaExp, out Dictionary<int, int> rewardGemDic)
        {
            PlayerExpTable expTable = null;
            int findingLevel = level + 1;

            deltaExp = targetExp - exp;
            rewardGemDic = new Dictionary<int,int>();

            // The loop also ends when a level has no row, so a gap in playerExpTables stops
            // levelling at the level just before it.
            while(BasicTable.instance.playerExpTables.TryGetValue(findingLevel, out expTable))
            {
                if (targetExp < expTable.accumulateExp)
                {
                    break;
                }

                // At the max level row, deltaExp is reset so exp ends exactly on that row's
                // accumulated value. Example: max row at 5000, exp 4900 and target 5200 give
                // deltaExp 100 instead of 300.
                if (findingLevel == BasicTable.instance.maxLevel && targetExp >= expTable.accumulateExp)
                {
                    deltaExp = expTable.accumulateExp - exp;
                }

                // Dictionary.Add throws on a duplicate key. Each level is visited only once here,
                // because findingLevel only increases.
                rewardGemDic.Add(findingLevel, expTable.rewardGem);

                findingLevel++;
            }

            // findingLevel has moved one past the last level reached, hence the minus one. When no
            // level is passed, this returns the current level.
            return findingLevel - 1;
        }

        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// AddPlayerExp(0) normally leaves exp unchanged. It still reruns the level calculation
        /// against the stored exp, so in BUILD mode any thresholds already crossed are applied
        /// here.
        /// </summary>
        public override void ArrangeData()
        {
            AddPlayerExp(0);
        }

        /// <summary>
        /// Builds a flat dictionary with upper-case keys for every saved field, covering guild,
        /// gem, shield, preset, country and trap refill values. Most keys are always written, even
        /// when the value is null or 0. RECOMMENDATION is written only when nonzero, and
        /// RECOMMENDED and REVIEWED only when true.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("LEVEL", level);
            data.Add("EXP", exp);
            data.Add("TROPHY", trophy);
            if (recommendation != 0) data.Add("RECOMMENDATION", recommendation);
            if (recommended) data.Add("RECOMMENDED", recommended);
            if (_isReviewed) data.Add("REVIEWED", _isReviewed);
            data.Add("NICKNAME", nickname);
            data.Add("NICK_CHANGETIME", _changeTimeNickname);
            data.Add("JOINED_GUILD_UID", guildUid);
            data.Add("JOINED_TIME", _joinedTime);
            data.Add("LEFT_TIME", _leftTime);
            data.Add("IS_MASTER", _isMaster);
            data.Add("GUILD_ROLE", _guildRole);
            data.Add("GUILD_SYMBOL", guildSymbol);
            data.Add("GUILD_NAME", guildName);
            data.Add("GUILD_TROOP_TAKE_CNT", _guildTroopTakeCount);
            data.Add("GUILD_TROOP_DONA_TIME", _guildTroopDonationTime);
            data.Add("GUILD_TROOP_DONA_CNT", _guildTroopDonationCount);
            data.Add("GUILD_TROOP_TAKE_TIME", _guildTroopTakeTime);
            data.Add("GEM", gem);
            // MARBLE, TOTAL_USED_MARBLE and TOTAL_EARNED_MARBLE are always written as 0, and
            // Deserialize never reads them back.
            data.Add("MARBLE", 0);
            data.Add("TOTAL_USED_MARBLE", 0);
            data.Add("TOTAL_EARNED_MARBLE", 0);
            data.Add("VER", version);
            data.Add("SHIELD", _shieldEndTime);
            data.Add("SHIELD_COOLTIME1", _shieldCoolTime1);
            data.Add("SHIELD_COOLTIME2", _shieldCoolTime2);
            data.Add("SHIELD_COOLTIME7", _shieldCoolTime7);
            // Uses the feverMode getter rather than _feverMode, so the revenge attack override
            // applies to what is saved.
            data.Add("BATTLE_FEVER_MODE", feverMode);
            
            data.Add("REVIVE_ITEM", reviveItemCount);
            data.Add("PURCHASED_REVIVE_ITEM", purchasedReviveItem);
            data.Add("LAST_PURCHASED_PID", lastPurchasedPid);
            data.Add("WV", _isWelcomeNoticeViewed); // Welcome View
            data.Add("GCNV", _isGuideCompleteNoticeViewed); // Guide Complete Notice View

            //프리셋
            data.Add("PRESET", _currentSelectedPresetSlot);

            //altar last summon remain time
            data.Add("ALTAR_LAST_SUMMON_TIME", _summonCloudAltarTime);
            
            //위대한 리그 공개 
            data.Add("GODVIEW", _isGodLeagueViewAllowed);
            
            data.Add("MONTHLYCARD_END_TIME", _monthlyCardEndTime);

            //COUNTRY CODE
            data.Add("CN", _countryCode);

            data.Add("CN_CHANGETIME", _countryChangedTime);

            //TRAP AUTO REFILL TIME
            data.Add("TRAP_REFILL_TS", _trapAutoRefillEndTime);
            return data;
        }
        
        /// <summary>
        /// Loads fields from a dictionary in Serialize's format. LEVEL, EXP and TROPHY are read
        /// unconditionally; every other key is read only when present, and an absent key leaves the
        /// current value instead of resetting it. Private fields are assigned directly, so the
        /// preset range check and the trap refill timer in the property setters do not run.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
 
            // VER is read before the other keys. When it is missing, the version set by the
            // constructor or by an earlier load remains.
            if (dic.ContainsKey("VER"))
            {
                version = dic.GetInt("VER");
            }
            
            level = dic.GetInt("LEVEL");
            exp = dic.GetInt("EXP");
            trophy = dic.GetInt("TROPHY");
            if (dic.ContainsKey("RECOMMENDATION"))
            {
                recommendation = dic.GetInt("RECOMMENDATION");
            }
            if (dic.ContainsKey("RECOMMENDED"))
            {
                recommended = dic.GetBool("RECOMMENDED");
            }
            if (dic.ContainsKey("REVIEWED"))
            {
                _isReviewed = dic.GetBool("REVIEWED");
            }
            if (dic.ContainsKey("NICKNAME"))
            {
                nickname = dic.GetString("NICKNAME");
            }
            if (dic.ContainsKey("NICK_CHANGETIME"))
            {
                _changeTimeNickname = dic.GetLong("NICK_CHANGETIME");
            }
            if (dic.ContainsKey("JOINED_GUILD_UID"))
            {
                guildUid = dic.GetLong("JOINED_GUILD_UID");
            }
            if (dic.ContainsKey("JOINED_TIME"))
            {
                _joinedTime = dic.GetLong("JOINED_TIME");
            }
            if (dic.ContainsKey("LEFT_TIME"))
            {
                _leftTime = dic.GetLong("LEFT_TIME");
            }
            if (dic.ContainsKey("IS_MASTER"))
            {
                _isMaster = dic.GetBool("IS_MASTER");
            }
            if (dic.ContainsKey("GUILD_ROLE"))
            {
                _guildRole = dic.GetString("GUILD_ROLE");
            }
            if (dic.ContainsKey("GUILD_SYMBOL"))
            {
                guildSymbol = dic.GetString("GUILD_SYMBOL");
            }
            if (dic.ContainsKey("GUILD_NAME"))
            {
                guildName = dic.GetString("GUILD_NAME");
            }
            if (dic.ContainsKey("GUILD_TROOP_TAKE_CNT"))
            {
                _guildTroopTakeCount = dic.GetInt("GUILD_TROOP_TAKE_CNT");
            }
            if (dic.ContainsKey("GUILD_TROOP_DONA_TIME"))
            {
                _guildTroopDonationTime = dic.GetLong("GUILD_TROOP_DONA_TIME");
            }
            if (dic.ContainsKey("GUILD_TROOP_DONA_CNT"))
            {
                _guildTroopDonationCount = dic.GetInt("GUILD_TROOP_DONA_CNT");
            }
            if (dic.ContainsKey("GUILD_TROOP_TAKE_TIME"))
            {
                _guildTroopTakeTime = dic.GetLong("GUILD_TROOP_TAKE_TIME");
            }
            if (dic.ContainsKey("GEM"))
            {
                gem = dic.GetInt("GEM");
            }
            if (dic.ContainsKey("SHIELD"))
            {
                _shieldEndTime = dic.GetLong("SHIELD");
            }
            if (dic.ContainsKey("SHIELD_COOLTIME1"))
            {
                _shieldCoolTime1 = dic.GetLong("SHIELD_COOLTIME1");
            }
            if (dic.ContainsKey("SHIELD_COOLTIME2"))
            {
                _shieldCoolTime2 = dic.GetLong("SHIELD_COOLTIME2");
            }
            if (dic.ContainsKey("SHIELD_COOLTIME7"))
            {
                _shieldCoolTime7 = dic.GetLong("SHIELD_COOLTIME7");
            }
            if (dic.ContainsKey("BATTLE_FEVER_MODE"))
            {
                // feverMode is assigned through its setter. prevFeverMode then copies the getter's
                // result, which is false during a revenge attack even if true was just loaded.
                feverMode = dic.GetBool("BATTLE_FEVER_MODE");
                prevFeverMode = feverMode;
            }
            if (dic.ContainsKey("REVIVE_ITEM"))
            {
                reviveItemCount = dic.GetInt("REVIVE_ITEM");
            }
            if (dic.ContainsKey("PURCHASED_REVIVE_ITEM"))
            {
                purchasedReviveItem = dic.GetInt("PURCHASED_REVIVE_ITEM");
            }
            if (dic.ContainsKey("LAST_PURCHASED_PID"))
            {
                _lastPurchasedPid = dic.GetString("LAST_PURCHASED_PID");
            }
            if (dic.ContainsKey("WV"))
            {
                _isWelcomeNoticeViewed = dic.GetBool("WV");
            }
            if (dic.ContainsKey("GCNV"))
            {
                _isGuideCompleteNoticeViewed = dic.GetBool("GCNV");
            }
            //프리셋
            if (dic.ContainsKey("PRESET"))
            {
                _currentSelectedPresetSlot = dic.GetInt("PRESET");
            }

            //Altar 남은 시간 저장
            if (dic.ContainsKey("ALTAR_LAST_SUMMON_TIME"))
            {
                _summonCloudAltarTime = dic.GetLong("ALTAR_LAST_SUMMON_TIME");
            }

            if (dic.ContainsKey("GODVIEW"))
            {
                _isGodLeagueViewAllowed = dic.GetBool("GODVIEW");
            }

            if (dic.ContainsKey("MONTHLYCARD_END_TIME"))
            {
                _monthlyCardEndTime = dic.GetLong("MONTHLYCARD_END_TIME");
            }

            //COUNTRY CODE
            if (dic.ContainsKey("CN"))
            {
                _countryCode = dic.GetString("CN");
            }
            if (dic.ContainsKey("CN_CHANGETIME"))
            {
                _countryChangedTime = dic.GetLong("CN_CHANGETIME");
            }

            if (dic.ContainsKey("TRAP_REFILL_TS"))
            {
                // Assigning the field rather than the trapAutoRefillEndTime property means loading
                // never registers the refill timer; only the property setter does that.
                _trapAutoRefillEndTime = dic.GetLong("TRAP_REFILL_TS");
            }
        }

        #region Gem

        /// <summary>
        /// 젬 보유량.
        /// </summary>
        public int gem { get; private set; }

        /// <summary>
        /// 임시 젬 소비량. 젬이 부족할 경우, 결제 창을 띄워주기 위해 존재함.
        /// 젬 소비가 있는 Building 및 Resource의 Dialog Action 함수에서 미리 이 값을 정해줘야 함.
        /// </summary>
        public int tempGem { get; set; }

        /// <summary>
        /// 젬 추가.
        /// </summary>
        public void AddGems(int addAmount)
        {
            // Adds the amount as given. Unlike UseGem, there is no check on its sign or size.
            this.gem += addAmount;
        }

        /// <summary>
        /// 젬 사용.
        /// </summary>
        public bool UseGem(int usedAmount)
        {
            // A negative amount returns false without any message, so this method can never raise
            // gem.
            if (usedAmount < 0)
            {
                return false;
            }

            // When gem is too low, this shows the localized need-gem system message for 5 seconds
            // and returns false, leaving gem and tempGem unchanged. Example: gem 50 with
            // usedAmount 60 gives the message and false.
            if (usedAmount > this.gem)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5.0f);
                return false;
            }

            // Success also clears tempGem, so any amount staged for the parameterless UseGem is
            // discarded.
            this.gem -= usedAmount;
            tempGem = 0;
            
            return true;
        }

        /// <summary>
        /// Spends the amount staged in tempGem, with the same checks as UseGem(int). Example: gem
        /// 50 and tempGem 30 leave gem 20 and tempGem 0, while tempGem 60 shows the message and
        /// keeps both values. A tempGem of 0 succeeds and spends nothing.
        /// </summary>
        public bool UseGem()
        {
            if (tempGem < 0)
            {
                return false;
            }

            if (tempGem > this.gem)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5.0f);
                return false;
            }

            this.gem -= tempGem;
            tempGem = 0;
            return true;
        }

        #endregion

        #region Trophy

        /// <summary>
        /// 트로피 변화시킴.
        /// </summary>
        public void ChangeTrophy(int trophyCount)
        {
            // Applies a signed change and clamps the result at zero. Example: trophy 20 with
            // trophyCount -35 gives 0, and the 15 that could not be removed is not kept anywhere.
            trophy = Mathf.Max(trophy + trophyCount, 0);
        }

        /// <summary>
        /// 현재의(현재까지의) 트로피 리그 정보를 가져옴.
        /// </summary>
        public LeagueTable GetPrevLeagueTable(LeagueTable currentLeagueTable)
        {
            // Returns the table whose leagueType is one below the given table's, found by casting
            // the enum to int and subtracting one. The given table comes back unchanged when its
            // type is already value 0 or when no table has the lower type. currentLeagueTable must
            // be non-null, because its type is read first.
            LeagueTable prevLeagueTable = null;
            LeagueTable.LeagueType type = LeagueTable.LeagueType.NONE;
            
            int requestNumber = (int)currentLeagueTable.leagueType;
            
            requestNumber--;
            if (requestNumber < 0)
                return currentLeagueTable;
            type = (LeagueTable.LeagueType)requestNumber;
            
            // Every table is scanned without stopping, so if several tables share the type the
            // last one enumerated wins.
            foreach (LeagueTable targetLeagueTable in SocialTable.instance.leagueTables.Values)
            {
                if (targetLeagueTable.leagueType == type)
                {
                    prevLeagueTable = targetLeagueTable;
                }
            }
 
            if (prevLeagueTable == null) return currentLeagueTable;

            return prevLeagueTable;
        }

        /// <summary>
        /// 다음의 트로피 리그 정보를 가져옴.
        /// </summary>
        public LeagueTable GetNextLeagueTable(LeagueTable currentLeagueTable)
        {
            // Mirror of GetPrevLeagueTable one step up: casts leagueType to int, adds one and
            // returns the table of that type, scanning all tables so that the last match wins.
            LeagueTable nextLeagueTable = null;
            LeagueTable.LeagueType type = LeagueTable.LeagueType.NONE;

            int requestNumber = (int)currentLeagueTable.leagueType;

            requestNumber++;
            // Values above 11 are not looked up; the given table is returned instead, as it also
            // is when no table has the next type.
            if (requestNumber > 11)
                return currentLeagueTable;
            type = (LeagueTable.LeagueType)requestNumber;
            
            foreach (LeagueTable targetLeagueTable in SocialTable.instance.leagueTables.Values)
            {
                if (targetLeagueTable.leagueType == type)
                {
                    nextLeagueTable = targetLeagueTable;
                }
            }
            
            if (nextLeagueTable == null) return currentLeagueTable;

            return nextLeagueTable;
        }

        /// <summary>
        /// Trophy Count에 기초해서 현재의 리그 정보를 가져옴.
        /// 추가적으로 다음 리그의 정보도 가져옴.
        /// </summary>
        /// <param name="trophyCount"></param>
        public LeagueTable GetMyLeagueTable(int trophyCount, out LeagueTable nextLeagueTable)
        {
            // Negative counts are treated as 0. The scan relies on leagueTables enumerating in
            // ascending rankingPoint order. It returns the table before the first one whose
            // rankingPoint exceeds the count and reports that first one as next.
            trophyCount = Mathf.Max(trophyCount, 0);
            
            LeagueTable previousLeagueTable = null;

            // Example: with rankingPoints 0, 400 and 800, a count of 500 returns the 400 table
            // with the 800 table as next. A count below the first rankingPoint returns null, with
            // the first table as next.
            foreach (LeagueTable leagueTable in SocialTable.instance.leagueTables.Values)
            {
                if (trophyCount < leagueTable.rankingPoint)
                {
                    nextLeagueTable = leagueTable;
                    return previousLeagueTable;
                }
                previousLeagueTable = leagueTable;
            }

            // Reached when the count meets every rankingPoint: the last table is returned and
            // there is no next table. With no tables at all, both results are null.
            nextLeagueTable = null;
            return previousLeagueTable;
        }

        /// <summary>
        /// 현재의 리그 테이블을 반환함.
        /// </summary>
        /// <returns></returns>
        public LeagueTable GetMyLeagueTable()
        {
            // Same scan as the overload, but it uses the stored trophy and does not report the
            // next table.
            int trophyCount = Mathf.Max(trophy, 0);

            LeagueTable previousLeagueTable = null;

            foreach (LeagueTable leagueTable in SocialTable.instance.leagueTables.Values)
            {
                if (trophyCount < leagueTable.rankingPoint)
                {
                    return previousLeagueTable;
                }
                previousLeagueTable = leagueTable;
            }

            return previousLeagueTable;
        }

        /// <summary>
        /// 로컬에 저장된 트로피 정보를 가지고 리그 순서를 가져옴.
        /// </summary>
        /// <returns></returns>
        public List<LeagueTable> GetMyLeagueTablesInOrder(int myTrophyCount)
        {
            // Returns every table in the same league as the player's current one, in ascending
            // rankingPoint order. Unlike GetMyLeagueTable, it sorts a copy of the tables itself,
            // so the dictionary's enumeration order does not matter.
            myTrophyCount = Mathf.Max(myTrophyCount, 0);

            List<LeagueTable> tableList = new List<LeagueTable>();
            List<LeagueTable> tempList = SocialTable.instance.leagueTables.Values.ToList();
            // The sort works on the list built by ToList, which leaves SocialTable's dictionary
            // untouched.
            tempList.Sort(delegate (LeagueTable cmp1, LeagueTable cmp2) { return cmp1.rankingPoint.CompareTo(cmp2.rankingPoint); });
            LeagueTable currentTable = null;

            // Keeps the highest table whose rankingPoint is at or below the count and stops at the
            // first one above it. At least one table must qualify, since currentTable.league is
            // read in the next loop.
            foreach(LeagueTable table in tempList)
            {
                if(table.rankingPoint <= myTrophyCount)
                {
                    currentTable = table;
                }else
                {
                    break;
                }   
            }

            // Example: tables (A, 0), (A, 200) and (B, 400), given as league and rankingPoint,
            // with 250 trophies select (A, 200) and return both A tables.
            foreach (LeagueTable table in tempList)
            {
                if (currentTable.league == table.league)
                {
                    tableList.Add(table);
                }
            }

            return tableList;
        }
        #endregion

        /// <summary>
        /// 방어막을 푼 시간.
        /// </summary>
        private long _shieldEndTime = 0;

        /// <summary>
        /// shieldEndTime and the three cool-time values are only stored here, saved under SHIELD,
        /// SHIELD_COOLTIME1, SHIELD_COOLTIME2 and SHIELD_COOLTIME7; nothing in this class
        /// interprets them.
        /// </summary>
        public long shieldEndTime
        {
            get { return _shieldEndTime; }
            set { _shieldEndTime = value; }
        }
        
        /// <summary>
        /// 첫 방어막 쿨타임 Time Table을 측정하기 위해 실행된 시간.
        /// </summary>
        private long _shieldCoolTime1 = 0;
        /// <summary>
        /// 첫 방어막 적용 중간에 다른 ID로 Login하지 않는 한 갱신하지 않음.
        /// </summary>
        public long shieldCoolTime1
        {
            get { return _shieldCoolTime1; }
            set { _shieldCoolTime1 = value; }
        }

        /// <summary>
        /// 두 번째 방어막 쿨타임 Time Table을 측정하기 위해 실행된 시간.
        /// </summary>
        private long _shieldCoolTime2 = 0;
        /// <summary>
        /// 두 번째 방어막 적용 중간에 다른 ID로 Login하지 않는 한 갱신하지 않음.
        /// </summary>
        public long shieldCoolTime2
        {
            get { return _shieldCoolTime2; }
            set { _shieldCoolTime2 = value; }
        }

        /// <summary>
        /// 세 번째 방어막 쿨타임 Time Table을 측정하기 위해 실행된 시간.
        /// </summary>
        private long _shieldCoolTime7 = 0;
        /// <summary>
        /// 세 번째 방어막 적용 중간에 다른 ID로 Login하지 않는 한 갱신하지 않음.
        /// </summary>
        public long shieldCoolTime7
        {
            get { return _shieldCoolTime7; }
            set { _shieldCoolTime7 = value; }
        }

        #region Resource, Time Calculation
        /// <summary>
        /// Working lists shared by the conversion methods. CalcResourceToGem sets the resource pair
        /// and each time method sets the time pair on every call. They receive the ConfigDataTable
        /// lists themselves rather than copies, so any change made to them here would change the
        /// configuration.
        /// </summary>
        private List<int> _resourceRanges = new List<int>();
        private List<int> _resourceGems = new List<int>();
        private List<int> _timeRanges = new List<int>();
        private List<int> _timeGems = new List<int>();

        /// <summary>
        /// Converts an amount of a resource to a gem price using ConfigDataTable's breakpoint lists
        /// for that resource. Up to the first breakpoint the first gem value is charged, and
        /// between breakpoints the price is interpolated. Past the last breakpoint the last segment
        /// is extended up to the storage maximum, and beyond the maximum the amount is split into
        /// full storages plus a remainder. The range and gem lists are expected to be ascending, of
        /// equal length and at least two entries long.
        /// </summary>
        public int CalcResourceToGem(int resources, NguiController.CostType costType)
        {
            int maxStorage = 0;
            _resourceRanges = new List<int>();
            _resourceGems = new List<int>();
            
            if (costType == NguiController.CostType.GOLD)
            {
                maxStorage = BgTable.instance.goldStorageMax;
                _resourceRanges = ConfigDataTable.instance.goldRange;
                _resourceGems = ConfigDataTable.instance.goldToGem;
            }
            else if (costType == NguiController.CostType.NECTAR)
            {
                maxStorage = BgTable.instance.nectarStorageMax;
                _resourceRanges = ConfigDataTable.instance.nectarRange;
                _resourceGems = ConfigDataTable.instance.nectarToGem;
            }
            else if (costType == NguiController.CostType.STAR)
            {
                maxStorage = BgTable.instance.starStorageMax;
                _resourceRanges = ConfigDataTable.instance.starRange;
                _resourceGems = ConfigDataTable.instance.starToGem;
            }
            else if (costType == NguiController.CostType.AETHER)
            {
                maxStorage = BgTable.instance.aetherStorageMax;
                _resourceRanges = ConfigDataTable.instance.aetherRange;
                _resourceGems = ConfigDataTable.instance.aetherToGem;
            }
            else
            {
                // Cost types other than GOLD, NECTAR, STAR and AETHER return -1 before the amount
                // is checked; this is distinct from the 0 returned for zero or negative amounts.
                return -1;
            }
            
            // Negative and zero amounts cost nothing. Any amount from 1 up to the first breakpoint
            // costs the first gem value, so 1 unit costs as much as the whole first range.
            if (resources < 0) { return 0; }
            if (resources == 0) { return 0; }
            else if (resources <= _resourceRanges[0]) { return _resourceGems[0]; }
            else
            {
                // Finds the first breakpoint at or above the amount. For every type except STAR,
                // the price is the amount above the previous breakpoint divided by units per gem,
                // plus the previous gem value. All operands are int, so each division truncates.
                // Example: breakpoints 100 and 1000 with gems 1 and 10 give 900 / 9 = 100 units
                // per gem, so 550 costs 450 / 100 = 4, plus 1, which is 5.
                for (int i = 1; i < _resourceRanges.Count; i++)
                {
                    if (resources <= _resourceRanges[i])
                    {
                        //0 ~ 100, 1~48시간까지의 경우에는 resource input > member range index count여서 계산법을 변경...
                        if (costType == NguiController.CostType.STAR)
                        {
                            // STAR multiplies by gems per unit instead. Example: breakpoints 10
                            // and 20 with gems 5 and 25 give 20 / 10 = 2 gems per unit, so 15
                            // costs 5 × 2 + 5 = 15. The gems-per-unit ratio is also an integer
                            // division.
                            return Mathf.RoundToInt(
                                ((resources - _resourceRanges[i - 1]) * ((_resourceGems[i] - _resourceGems[i - 1]) / (_resourceRanges[i] - _resourceRanges[i - 1])))
                                + _resourceGems[i - 1]);
                        }
                        else
                        {
                            //Starplatnium, Time 제외하고 모든 경우.
                            return Mathf.RoundToInt(
                                ((resources - _resourceRanges[i - 1]) / ((_resourceRanges[i] - _resourceRanges[i - 1]) / (_resourceGems[i] - _resourceGems[i - 1])))
                                + _resourceGems[i - 1]);
                        }
                    }
                }

                // Past the last breakpoint but within storage, the rate of the last segment is
                // extended. Example: last breakpoints 1000 and 5000 with gems 10 and 50 and a
                // storage maximum of 8000 price 6000 as 5000 / 100 + 10 = 60.
                if (resources <= maxStorage)
                {
                    if (costType == NguiController.CostType.STAR)
                    {
                        return Mathf.RoundToInt(
                                ((resources - _resourceRanges[_resourceRanges.Count - 2]) * ((_resourceGems[_resourceGems.Count - 1] - _resourceGems[_resourceGems.Count - 2]) / (_resourceRanges[_resourceRanges.Count - 1] - _resourceRanges[_resourceRanges.Count - 2])))
                                + _resourceGems[_resourceGems.Count - 2]);
                    
                    }
                    return Mathf.RoundToInt(
                            (resources - _resourceRanges[_resourceRanges.Count - 2]) / ((_resourceRanges[_resourceRanges.Count - 1] - _resourceRanges[_resourceRanges.Count - 2]) / (_resourceGems[_resourceGems.Count - 1] - _resourceGems[_resourceGems.Count - 2]))
                            + _resourceGems[_resourceGems.Count - 2]);
                }
                else
                {
                    // Amounts above the storage maximum are priced as full storages plus the
                    // remainder. Example: maximum 8000 and 20000 units cost
                    // CalcResourceToGem(4000) plus 2 times CalcResourceToGem(8000). The recursive
                    // calls reassign the shared working lists, which this call no longer reads
                    // afterward.
                    return CalcResourceToGem((resources % maxStorage), costType) + Mathf.FloorToInt(((resources / maxStorage)) * (CalcResourceToGem(maxStorage, costType)));
                }
            }
        }

        /// <summary>
        /// Prices a remaining time given in milliseconds with the same breakpoint scheme and
        /// non-STAR formula as CalcResourceToGem, using timeRange and timeToGem. While the tutorial
        /// is incomplete and the tutorial controller's useTutorialNoGem flag is set, it returns 0;
        /// the donation and hero quest variants have no such rule.
        /// </summary>
        public int CalculateGemByTime(long timestamp)
        {
            //튜토, VisitMode 일 때는 기존 method 그대로 활용하면 덜 힘들 것 같아서..
            if (!Main.instance.myPlayerDataManager.isTutorialComplete && Main.instance.tutorialController.useTutorialNoGem)
            {
                return 0;
            }
            // Milliseconds become whole seconds by integer division, so anything under 1000 ms is
            // 0 seconds and costs nothing, while 1500 ms counts as 1 second.
            long time = timestamp / 1000;
            _timeRanges = ConfigDataTable.instance.timeRange;
            _timeGems = ConfigDataTable.instance.timeToGem;
            int timeMax = ConfigDataTable.instance.timeMax;
            
            // Zero or negative seconds cost nothing. Up to the first breakpoint, the first gem
            // value is charged.
            if (time <= 0) { return 0; }
            if (time == 0) { return 0; }
            else if (time <= _timeRanges[0]) { return _timeGems[0]; }
            else
            {
                for (int i = 1; i < _timeRanges.Count; i++)
                {
                    if (time <= _timeRanges[i])
                    {
                        // Example: breakpoints 60 and 3660 seconds with gems 1 and 19 give 3600 /
                        // 18 = 200 seconds per gem, so 1060 seconds cost 1000 / 200 + 1 = 6.
                        return Mathf.RoundToInt(((time - _timeRanges[i - 1]) / ((_timeRanges[i] - _timeRanges[i - 1]) / (_timeGems[i] - _timeGems[i - 1]))) + _timeGems[i - 1]);
                    }
                }

                if (time <= timeMax)
                {
                    // Between the last breakpoint and timeMax, the rate of the last segment is
                    // extended. timeMax is the same config value that the donation and hero quest
                    // variants use.
                    return Mathf.RoundToInt((time - _timeRanges[_timeRanges.Count - 2]) / ((_timeRanges[_timeRanges.Count - 1] - _timeRanges[_timeRanges.Count - 2]) / (_timeGems[_timeGems.Count - 1] - _timeGems[_timeGems.Count - 2])) + _timeGems[_timeGems.Count - 2]);
                }
                else
                {
                    // Example with timeMax 86400: 200000 s costs CalculateGemByTime(27200) + 2 ×
                    // CalculateGemByTime(86400). The recursive calls receive milliseconds, so the
                    // seconds are scaled back up before the call.
                    return CalculateGemByTime((time % timeMax) * 1000L) + Mathf.FloorToInt((time / timeMax) * (CalculateGemByTime(timeMax * 1000L)));
                }
            }
        }

        //for Repair, Upgrade and Research
        public int CalculateGemByTimeForDonation(long timestamp)
        {
            // Same scheme as CalculateGemByTime, but with donationTimeRange and donationTimeToGem
            // and without the tutorial rule. The input is in milliseconds and is truncated to
            // whole seconds.
            long time = timestamp / 1000;
            _timeRanges = ConfigDataTable.instance.donationTimeRange;
            _timeGems = ConfigDataTable.instance.donationTimeToGem;
            int timeMax = ConfigDataTable.instance.timeMax;

            if (time < 0) { return 0; }
            if (time == 0) { return 0; }
            else if (time <= _timeRanges[0]) { return _timeGems[0]; }
            else
            {
                for (int i = 1; i < _timeRanges.Count; i++)
                {
                    if (time <= _timeRanges[i])
                    {
                        return Mathf.RoundToInt(((time - _timeRanges[i - 1]) / ((_timeRanges[i] - _timeRanges[i - 1]) / (_timeGems[i] - _timeGems[i - 1]))) + _timeGems[i - 1]);
                    }
                }

                if (time <= timeMax)
                {
                    return Mathf.RoundToInt((time - _timeRanges[_timeRanges.Count - 2]) / ((_timeRanges[_timeRanges.Count - 1] - _timeRanges[_timeRanges.Count - 2]) / (_timeGems[_timeGems.Count - 1] - _timeGems[_timeGems.Count - 2])) + _timeGems[_timeGems.Count - 2]);
                }
                else
                {
                    // Times beyond timeMax are split into full timeMax blocks plus a remainder.
                    // Each part is priced by a recursive call that again receives milliseconds, as
                    // in CalculateGemByTime.
                    return CalculateGemByTimeForDonation((time % timeMax) * 1000L) + Mathf.FloorToInt((time / timeMax) * (CalculateGemByTimeForDonation(timeMax * 1000L)));
                }
            }

        }

        //Guild war is gonna be a lot fasster. so, we need Hero Quest apply
        public int CalculateGemByTimeForHeroQuest(long timestamp)
        {
            // Hero quest variant of the time pricing, reading heroQuestTimeRange and
            // heroQuestTimeToGem with the shared timeMax; apart from those lists it follows the
            // donation variant step for step.
            long time = timestamp / 1000;
            _timeRanges = ConfigDataTable.instance.heroQuestTimeRange;
            _timeGems = ConfigDataTable.instance.heroQuestTimeToGem;
            int timeMax = ConfigDataTable.instance.timeMax;

            if (time < 0) { return 0; }
            if (time == 0) { return 0; }
            else if (time <= _timeRanges[0]) { return _timeGems[0]; }
            else
            {
                for (int i = 1; i < _timeRanges.Count; i++)
                {
                    if (time <= _timeRanges[i])
                    {
                        return Mathf.RoundToInt(((time - _timeRanges[i - 1]) / ((_timeRanges[i] - _timeRanges[i - 1]) / (_timeGems[i] - _timeGems[i - 1]))) + _timeGems[i - 1]);
                    }
                }

                if (time <= timeMax)
                {
                    return Mathf.RoundToInt((time - _timeRanges[_timeRanges.Count - 2]) / ((_timeRanges[_timeRanges.Count - 1] - _timeRanges[_timeRanges.Count - 2]) / (_timeGems[_timeGems.Count - 1] - _timeGems[_timeGems.Count - 2])) + _timeGems[_timeGems.Count - 2]);
                }
                else
                {
                    // The remainder is below timeMax, which is an int, so casting it to int before
                    // scaling back to milliseconds keeps its value.
                    return CalculateGemByTimeForHeroQuest((int)(time % timeMax) * 1000L) + Mathf.FloorToInt((time / timeMax) * (CalculateGemByTimeForHeroQuest(timeMax * 1000L)));
                }
            }

        }

        //This function is temporaryly defined.
        public void CalcGemToNectar(int gem)
        {
        }

        public void CalcGemToGold(int gem)
        {
        }
        #endregion

        #region Guild Info
        private long _guildUid = 0;
        /// <summary>
        /// Uid of the joined guild, saved under JOINED_GUILD_UID. isMyGuild compares it across
        /// instances.
        /// </summary>
        public long guildUid
        {
            get
            {
                return _guildUid;
            }
            set
            {
                _guildUid = value;
            }
        }

        /// <summary>
        /// Texture for guildSymbol, looked up in SocialTable.guildLogoTables. It is null when the
        /// symbol is null or empty or has no table entry.
        /// </summary>
        public Texture2D guildSymbolTexture
        {
            get
            {
                if (string.IsNullOrEmpty(this._guildSymbol))
                {
                    return null;
                }

                GuildLogoTable guildLogoTable;
                SocialTable.instance.guildLogoTables.TryGetValue(this._guildSymbol, out guildLogoTable);

                if (guildLogoTable != null)
                {
                    return guildLogoTable.logoTexture;
                }

                return null;
            }
        }

        /// <summary>
        /// Compares this object's guildUid with the local player's, reached through Main.instance,
        /// so it is always true on the local player's own BasicData. Two players who both hold the
        /// default 0 also compare as the same guild.
        /// </summary>
        public bool isMyGuild
        {
            get
            {
                return Main.instance.myPlayerDataManager.playerData.basicData.guildUid == this.guildUid;
            }
        }

        private long _joinedTime = 0;
        public long joinedTime
        {
            get
            {
                return _joinedTime;
            }
            set
            {
                _joinedTime = value;
            }
        }

        private long _leftTime = 0;
        /// <summary>
        /// Has only a getter; within this class _leftTime changes only when Deserialize reads
        /// LEFT_TIME.
        /// </summary>
        public long leftTime
        {
            get
            {
                return _leftTime;
            }
        }

        private bool _isMaster = false;
        public bool isMaster
        {
            get
            {
                return _isMaster;
            }
            set
            {
                _isMaster = value;
            }
        }


        /// Member, Elite, Vice, Master
        private string _guildRole;
        /// <summary>
        /// Stored as free text and saved under GUILD_ROLE. Nothing here checks it against the role
        /// strings handled by GetGuildRoleFromServerString.
        /// </summary>
        public string guildRole
        {
            get
            {
                return _guildRole;
            }
            set
            {
                _guildRole = value;
            }
        }

        private string _guildSymbol;
        public string guildSymbol
        {
            get
            {
                return _guildSymbol;
            }
            set
            {
                _guildSymbol = value;
            }
        }

        private string _guildName;
        public string guildName
        {
            get
            {
                return _guildName;
            }
            set
            {
                _guildName = value;
            }
        }
        #endregion

        #region Guild Town Donation
        /// <summary>
        /// The four guild troop values (take count, donation time, donation count and take time)
        /// are stored and saved under the GUILD_TROOP_ keys; this class does not interpret them.
        /// </summary>
        int _guildTroopTakeCount = 0;
        public int guildTroopTakeCount
        {
            get
            {
                return _guildTroopTakeCount;
            }
            set
            {
                _guildTroopTakeCount = value;
            }
        }

        private long _guildTroopDonationTime = 0;
        public long guildTroopDonationTime
        {
            get
            {
                return _guildTroopDonationTime;
            }
            set
            {
                _guildTroopDonationTime = value;
            }
        }

        int _guildTroopDonationCount = 0;
        public int guildTroopDonationCount
        {
            get
            {
                return _guildTroopDonationCount;
            }
            set
            {
                _guildTroopDonationCount = value;
            }
        }

        private long _guildTroopTakeTime = 0;
        public long guildTroopTakeTime
        {
            get
            {
                return _guildTroopTakeTime;
            }
            set
            {
                _guildTroopTakeTime = value;
            }
        }

        #endregion


        #region GUI Cache
        /// <summary>
        /// Each value in this region is a time that a caller passes to its Set method, and its
        /// Reset method clears it to 0. None of them is serialized, so they last only as long as
        /// this object.
        /// </summary>
        private long _chatListConnectedTime = 0;
        public long chatListConnectedTime
        {
            get
            {
                return _chatListConnectedTime;
            }
        }

        public void SetChatConnectedTime(long lastConnectionTime)
        {
            _chatListConnectedTime = lastConnectionTime;
        }

        public void ResetChatConnectedTime()
        {
            _chatListConnectedTime = 0;
        }

        private long _guildInfoConnectedTime = 0;
        public long guildInfoConnectedTime
        {
            get
            {
                return _guildInfoConnectedTime;
            }
        }

        public void SetGuildInfoConnectedTime(long lastConnectionTime)
        {
            _guildInfoConnectedTime = lastConnectionTime;
        }

        public void ResetGuildInfoConnectedTime()
        {
            _guildInfoConnectedTime = 0;
        }

        private long _guildInfoTownConnectedTime = 0;
        public long guildInfoTownConnectedTime
        {
            get
            {
                return _guildInfoTownConnectedTime;
            }
        }

        public void SetGuildInfoTownConnectedTime(long lastConnectionTime)
        {
            _guildInfoTownConnectedTime = lastConnectionTime;
        }

        public void ResetGuildInfoTownConnectedTime()
        {
            _guildInfoTownConnectedTime = 0;
        }

        private long _userRankingConnectedTime = 0;
        public long userRankingConnectedTime
        {
            get
            {
                return _userRankingConnectedTime;
            }
        }

        public void SetUserRankingListConnectedTime(long lastConnectionTime)
        {
            _userRankingConnectedTime = lastConnectionTime;
        }

        public void ResetUserRankingListConnectedTime()
        {
            _userRankingConnectedTime = 0;
        }

        private long _guildRankingConnectedTime = 0;
        public long guildRankingConnectedTime
        {
            get
            {
                return _guildRankingConnectedTime;
            }
        }

        public void SetGuildRankingListConnectedTime(long lastConnectionTime)
        {
            _guildRankingConnectedTime = lastConnectionTime;
        }

        public void ResetGuildRankingListConnectedTime()
        {
            _guildRankingConnectedTime = 0;
        }

        private long _guildTownDonationRankingConnectedTime = 0;
        public long guildTownDonationRankingConnectedTime
        {
            get
            {
                return _guildTownDonationRankingConnectedTime;
            }
        }

        public void SetGuildTownDonationRankingListConnectedTime(long lastConnectionTime)
        {
            _guildTownDonationRankingConnectedTime = lastConnectionTime;
        }

        public void ResetGuildTownDonationRankingListConnectedTime()
        {
            _guildTownDonationRankingConnectedTime = 0;
        }

        /// <summary>
        /// Guild war ranking has a setter but no reset method, so once set it changes only through
        /// another Set call.
        /// </summary>
        private long _guildWarRankingConnectedTime = 0;
        public long guildWarRankingConnectedTime
        {
            get
            {
                return _guildWarRankingConnectedTime;
            }
        }

        public void SetGuildWarRankingListConnectedTime(long lastConnectionTime)
        {
            _guildWarRankingConnectedTime = lastConnectionTime;
        }

        private long _heroRankingConnectedTime = 0;
        public long heroRankingConnectedTime
        {
            get
            {
                return _heroRankingConnectedTime;
            }
        }

        public void SetHeroRankingListConnectedTime(long lastConnectionTime)
        {
            _heroRankingConnectedTime = lastConnectionTime;
        }

        public void ResetHeroRankingListConnectedTime()
        {
            _heroRankingConnectedTime = 0;
        }

        private long _starRankingConnectedTime = 0;
        public long starRankingConnectedTime
        {
            get
            {
                return _starRankingConnectedTime;
            }
        }

        public void SetStarRankingListConnectedTime(long lastConnectionTime)
        {
            _starRankingConnectedTime = lastConnectionTime;
        }

        public void ResetStarRankingListConnectedTime()
        {
            _starRankingConnectedTime = 0;
        }

        private long _resourceRankingConnectedTime = 0;
        public long resourceRankingConnectedTime
        {
            get
            {
                return _resourceRankingConnectedTime;
            }
        }

        public void SetResourceRankingListConnectedTime(long lastConnectionTime)
        {
            _resourceRankingConnectedTime = lastConnectionTime;
        }

        public void ResetResrouceRankingListConnectedTime()
        {
            _resourceRankingConnectedTime = 0;
        }

        /// <summary>
        /// Unlike the other values in this region, this one is a plain read-write property with no
        /// Set or Reset method.
        /// </summary>
        private long _specialMissionRankingConnectedTime = 0;
        public long specialMissionRankingConnectedTime
        {
            get { return _specialMissionRankingConnectedTime; }
            set { _specialMissionRankingConnectedTime = value; }
        }

        #endregion
        
        /// <summary>
        /// Puts the logo for guildSymbolId on target's mainTexture. It does nothing when target is
        /// null, when the id is null or empty, or when the id has no logo table, so the texture
        /// keeps whatever it showed before.
        /// </summary>
        public void OutGuildTextureImage(UITexture target, string guildSymbolId)
        {
            if (target == null) return;
            if (string.IsNullOrEmpty(guildSymbolId))
            {
                return;
            }

            GuildLogoTable guildLogoTable;
            SocialTable.instance.guildLogoTables.TryGetValue(guildSymbolId, out guildLogoTable);

            if(guildLogoTable != null)
            {
                target.mainTexture = guildLogoTable.logoTexture;
            }else
            {
            }
        }

        #region TownCouncil Helper

        /// <summary>
        /// Fills a texture and a label for a user without a guild: the placeholder logo under
        /// DEFAULT_GUILD_ICON_PRESET and a dash as text. Both targets must be non-null; if either
        /// is null, neither is changed.
        /// </summary>
        public void SetNoGuildUserInfo(UITexture targetTexture, UILabel targetLabel)
        {
            if (targetTexture == null)
            {
                return;
            }

            if (targetLabel == null)
            {
                return;
            }

            // Without a SocialTable instance or a matching logo entry, only the label is set and
            // the texture keeps its previous image.
            if (SocialTable.instance != null)
            {
                GuildLogoTable guildLogoTable;

                SocialTable.instance.guildLogoTables.TryGetValue(DEFAULT_GUILD_ICON_PRESET, out guildLogoTable);
                if (guildLogoTable != null)
                {
                    targetTexture.mainTexture = guildLogoTable.logoTexture;
                }
                else
                {
                }
            }

            targetLabel.text = "-";
        }

        /// <summary>
        /// Maps a role to its localized display name. Any enum value not listed falls back to the
        /// Member name.
        /// </summary>
        public string ConvertRoleTypeToLocalizationString(GuildUserRoleType role)
        {
            string returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Member);
            
            if (role == GuildUserRoleType.MASTER)
            {
                returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Master);
            }
            else if (role == GuildUserRoleType.VICE)
            {
                returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Vice);
            }
            else if (role == GuildUserRoleType.ELITE)
            {
                returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Elite);
            }
            else if (role == GuildUserRoleType.NEWBIE)
            {
                returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Newbie);
            }
            else if (role == GuildUserRoleType.MEMBER)
            {
                returnValue = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Member);
            }

            return returnValue;
        }

        /// <summary>
        /// Parses a localized role name by comparing it with the strings for the current language,
        /// so it recognizes only text that ConvertRoleTypeToLocalizationString produced under the
        /// same localization. Unmatched text gives MEMBER.
        /// </summary>
        public GuildUserRoleType GetGuildRoleFromLocalizationString(string status)
        {
            GuildUserRoleType returnValue = GuildUserRoleType.MEMBER;

            if (status.Equals(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Master)))
            {
                returnValue = GuildUserRoleType.MASTER;
            }
            else if (status.Equals(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Vice)))
            {
                returnValue = GuildUserRoleType.VICE;
            }
            else if (status.Equals(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Elite)))
            {
                returnValue = GuildUserRoleType.ELITE;
            }
            else if (status.Equals(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Newbie)))
            {
                returnValue = GuildUserRoleType.NEWBIE;
            }
            else if (status.Equals(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_Member)))
            {
                returnValue = GuildUserRoleType.MEMBER;
            }

            return returnValue;
        }

        /// <summary>
        /// Maps a role to the lower-case strings that GetGuildRoleFromServerString parses back. Any
        /// value not listed gives "member".
        /// </summary>
        public string ConvertRoleTypeToServerString(GuildUserRoleType role)
        {
            string convertedString = "member";

            if (role == GuildUserRoleType.MASTER)
            {
                convertedString = "master";
            }
            else if (role == GuildUserRoleType.VICE)
            {
                convertedString = "vice";
            }
            else if (role == GuildUserRoleType.ELITE)
            {
                convertedString = "elite";
            }
            else if (role == GuildUserRoleType.NEWBIE)
            {
                convertedString = "newbie";
            }
            else if (role == GuildUserRoleType.MEMBER)
            {
                convertedString = "member";
            }

            return convertedString;
        }

        /// <summary>
        /// Inverse of ConvertRoleTypeToServerString. Null and unknown strings give MEMBER. Matching
        /// uses string.Equals, which is exact and case-sensitive, so "Master" is not recognized.
        /// </summary>
        public GuildUserRoleType GetGuildRoleFromServerString(string status)
        {
            GuildUserRoleType returnValue = GuildUserRoleType.MEMBER;

            if(status == null)
            {
                return returnValue;
            }

            if (status.Equals("master"))
            {
                returnValue = GuildUserRoleType.MASTER;
            }
            else if (status.Equals("vice"))
            {
                returnValue = GuildUserRoleType.VICE;
            }
            else if (status.Equals("elite"))
            {
                returnValue = GuildUserRoleType.ELITE;
            }
            else if (status.Equals("newbie"))
            {
                returnValue = GuildUserRoleType.NEWBIE;
            }
            else if (status.Equals("member"))
            {
                returnValue = GuildUserRoleType.MEMBER;
            }

            return returnValue;
        }

        /// <summary>
        /// Promotion cycle on localized names: Newbie or Member goes to Elite, Elite to Vice, Vice
        /// to Master, and Master wraps to Member. Unmatched text parses as MEMBER, so an
        /// unrecognized string yields the Elite name.
        /// </summary>
        public string GetNextGuildRole(string currentRole)
        {
            string returnValue = currentRole;
            GuildUserRoleType roleType = this.GetGuildRoleFromLocalizationString(currentRole);

            if (roleType == GuildUserRoleType.NEWBIE || roleType == GuildUserRoleType.MEMBER)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.ELITE);
            }
            else if (roleType == GuildUserRoleType.ELITE)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.VICE);
            }
            else if (roleType == GuildUserRoleType.VICE)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.MASTER);
            }
            else if (roleType == GuildUserRoleType.MASTER)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.MEMBER);
            }

            return returnValue;
        }

        /// <summary>
        /// Demotion cycle, the reverse of GetNextGuildRole: Master goes to Vice, Vice to Elite,
        /// Elite to Member, and Newbie or Member wrap to Master. An unrecognized string parses as
        /// MEMBER and so yields the Master name.
        /// </summary>
        public string GetPrevGuildRole(string currentRole)
        {
            string returnValue = currentRole;

            GuildUserRoleType roleType = this.GetGuildRoleFromLocalizationString(currentRole);

            if (roleType == GuildUserRoleType.NEWBIE || roleType == GuildUserRoleType.MEMBER)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.MASTER);
            }
            else if (roleType == GuildUserRoleType.ELITE)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.MEMBER);
            }
            else if (roleType == GuildUserRoleType.VICE)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.ELITE);
            }
            else if (roleType == GuildUserRoleType.MASTER)
            {
                returnValue = ConvertRoleTypeToLocalizationString(GuildUserRoleType.VICE);
            }

            return returnValue;
        }

        #endregion

        #region Trap Auto Refill
        private long _trapAutoRefillEndTime = 0;

        /// <summary>
        /// End time of the trap auto refill, compared with JWWW.instance.serverTimestamp values and
        /// saved under TRAP_REFILL_TS.
        /// </summary>
        public long trapAutoRefillEndTime
        {
            get
            {
                return _trapAutoRefillEndTime;
            }
            set
            {
                _trapAutoRefillEndTime = value;

                // The remaining time is computed from the value just stored, so the field has to
                // be assigned before this call.
                long remainTime = GetTrapAutoRefillRemainTime();
                // A timer is registered only for the local player's data and only while time
                // remains. It uses the fixed id from GetTrapAutoRefillTimerID and passes
                // TrapAutoRefillTimeOverCallback. Setting an end time that has already passed
                // registers nothing.
                if(playerData.isMine && remainTime > 0)
                {
                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetTrapAutoRefillTimerID(),
                            TrapAutoRefillTimeOverCallback, this, remainTime);
                }
            }
        }
        /// <summary>
        /// On while the end time is at or after the current server timestamp, so at exactly the end
        /// time it still counts as on.
        /// </summary>
        public bool IsTrapAutoRefillOn()
        {
            if(_trapAutoRefillEndTime >= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                return true;
            }else
            {
                return false;
            }
        }
        /// <summary>
        /// Formats the remaining time and uses 0 once the end has passed, so the text never shows a
        /// negative duration.
        /// </summary>
        public string GetTrapAutoRefillRemainTimeInString()
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_trapAutoRefillEndTime);
            if(remainTime > 0)
            {
                return JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
            }
            else
            {
                return JWWW.instance.serverTimestamp.GetRemainingTimeToString(0);
            }
        }

        /// <summary>
        /// Remaining time clamped at 0. The trap setter uses it to decide whether a timer is
        /// needed.
        /// </summary>
        public long GetTrapAutoRefillRemainTime()
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_trapAutoRefillEndTime);
            if(remainTime > 0)
            {
                return remainTime;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Timer callback. It ignores its argument and only shows the localized auto refill system
        /// message for 5 seconds.
        /// </summary>
        private void TrapAutoRefillTimeOverCallback(object arg)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_AutoRefillBomb), 5.0f);
        }

        /// <summary>
        /// The id is fixed, so every registration made by the setter uses the same timer id.
        /// </summary>
        private string GetTrapAutoRefillTimerID()
        {
            return "trapAutoRefillEnd";
        }

#endregion
    }
}
