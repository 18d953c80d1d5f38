/*
 * Aggregates the per-feature data parts of one player, who is either the local player or another
 * one, and drives them together. The constructor builds each part with a back-reference to this
 * object. ArrangeData and ResetGamePlayData fan out to the parts in a fixed order, while Serialize
 * and Deserialize map each part to a named key in a string-keyed dictionary. Guild data is not
 * built in the constructor; it is attached later through SetGuildData, which also registers it
 * with the guild data manager. Reading and spending gems switch to the guild pool in guild modes.
 */
using System.Collections.Generic;
using System;
using Player.Basic;
using Player.Device;
using Player.Vip;
using Player.Bg;
using Player.Troop;
using Player.Hero;
using MiniJSON;
using Player.BattleLog;
using Player.Mission;
using Player.Inventory;
using Player.Inbox;
using Player.Social;
using Player.Obstacle;
using Player.Guild;
using Player.Boosting;
using Player.ExpStones;
using Player.DailyMission;
using RenriVo.Controller;
using RenriVo.Manager;

namespace Player
{
    public class PlayerData
    {
        #region Properties
        public Player.Device.DeviceData deviceData { get; private set; }
        public Player.Basic.BasicData basicData { get; private set; }
        public Player.Vip.VipData vipData { get; private set; }

        public Player.Bg.BgData bgData { get; private set; }
        public Player.Obstacle.ObstacleData obstacleData { get; private set; }
        public Player.Troop.TroopData troopData { get; private set; }
        public Player.Hero.HeroData heroData { get; private set; }
        public Player.BattleLog.BattleLogData battleLogData { get; private set; }
        public MissionData missionData { get; private set; }
        public SpecialMissionData specialMissionData { get; private set; }

        public Player.Inventory.InventoryData inventoryData { get; private set; }
        public Player.Inbox.InboxData inboxData { get; private set; }
        public TutorialData tutorialData { get; private set; }
        public Player.Social.SocialData socialData { get; private set; }
        public AchievementData achievementData { get; private set; }
        public GuideData guideData { get; private set; }
        public Player.Boosting.BoostingData boostingData { get; private set; }
        public Player.ExpStones.ExpStonesData expStonesData { get; private set; }
        public Player.DailyMission.DailyMissionData dailyMissionData { get; private set; }
        public Player.Guild.GuildData guildData { get; private set; }
        public Player.HeroQuest.HeroQuestData heroQuestData { get; private set; }
        public EventProgressData eventProgressData { get; private set; }

        public ResearchData researchData { get; private set; }
        public BattleData battleData { get; private set; }
        /// <summary>
        /// prevLoginTime and createdAt are set only from Deserialize. Serialize writes
        /// prevLoginTime but not createdAt.
        /// </summary>
        public long prevLoginTime { get; private set; }
        public long createdAt { get; private set; }

        public PlayerData enemyPlayerData { get; set; }

        public long userId { get; private set; }
        /// <summary>
        /// isMine decides where SetGuildData registers guild data. In ObstacleData it also decides
        /// whether obstacles meant for build mode only may be placed.
        /// </summary>
        public bool isMine { get; private set; }

        /// <summary>
        /// Becomes true at the end of Deserialize or DeserializeReplay. A null dictionary passed to
        /// Deserialize returns early and leaves it false.
        /// </summary>
        public bool isParsed { get; private set; }

        public DelegateFunction callbackWhenLoaded = null;

        #endregion Properties

        #region Constructors
        /// <summary>
        /// 생성
        /// </summary>
        public PlayerData(long userId, bool isMine)
        {
            // Each part receives this PlayerData, so parts can reach their siblings, as
            // ObstacleData does with bgData when placing obstacles.
            this.userId = userId;
            this.isMine = isMine;
            this.deviceData = new Player.Device.DeviceData(this);
            this.basicData = new Player.Basic.BasicData(this);
            this.vipData = new Player.Vip.VipData(this);
            this.researchData = new ResearchData(this);
            this.troopData = new Player.Troop.TroopData(this);
            this.bgData = new Player.Bg.BgData(this);
            this.heroData = new Player.Hero.HeroData(this);
            this.battleLogData = new Player.BattleLog.BattleLogData(this);
            this.missionData = new MissionData(this);
            this.specialMissionData = new SpecialMissionData(this);
            this.inventoryData = new Player.Inventory.InventoryData(this);
            this.inboxData = new Player.Inbox.InboxData(this);
            this.tutorialData = new TutorialData(this);
            this.socialData = new Player.Social.SocialData(this);
            this.achievementData = new AchievementData(this);
            this.obstacleData = new Player.Obstacle.ObstacleData(this);
            this.guideData = new GuideData(this);
            this.boostingData = new Player.Boosting.BoostingData(this);
            this.expStonesData = new Player.ExpStones.ExpStonesData(this);
            this.dailyMissionData = new Player.DailyMission.DailyMissionData(this);
            this.heroQuestData = new Player.HeroQuest.HeroQuestData(this);
            this.battleData = new BattleData(this);
            this.eventProgressData = new EventProgressData(this);
            // guildData is not created here and stays null until SetGuildData runs.
            this.isParsed = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// 초기화
        /// </summary>
        public void ArrangeData()
        {
            // Parts are arranged in a fixed order. guildData is not included, and SetGuildData
            // arranges a freshly created one itself.
            deviceData.ArrangeData();
            basicData.ArrangeData();
            vipData.ArrangeData();
            researchData.ArrangeData();
            troopData.ArrangeData();
            bgData.ArrangeData();
            heroData.ArrangeData();
            battleLogData.ArrangeData();
            missionData.ArrangeData();
            specialMissionData.ArrangeData();
            inventoryData.ArrangeData();            
            inboxData.ArrangeData();
            tutorialData.ArrangeData();
            socialData.ArrangeData();
            achievementData.ArrangeData();
            obstacleData.ArrangeData();
            guideData.ArrangeData();
            boostingData.ArrangeData();
            expStonesData.ArrangeData();
            dailyMissionData.ArrangeData();
            heroQuestData.ArrangeData();
            battleData.ArrangeData();
            eventProgressData.ArrangeData();
        }

        /// <summary>
        /// 게임 초기화
        /// </summary>
        public void ResetGamePlayData()
        {
            // Uses the same part order as ArrangeData, and guildData is again left out.
            deviceData.ResetGamePlayData();
            basicData.ResetGamePlayData();
            vipData.ResetGamePlayData();
            researchData.ResetGamePlayData();
            troopData.ResetGamePlayData();
            bgData.ResetGamePlayData();
            heroData.ResetGamePlayData();
            battleLogData.ResetGamePlayData();
            missionData.ResetGamePlayData();
            specialMissionData.ResetGamePlayData();
            inventoryData.ResetGamePlayData();
            inboxData.ResetGamePlayData();
            tutorialData.ResetGamePlayData();
            socialData.ResetGamePlayData();
            achievementData.ResetGamePlayData();
            obstacleData.ResetGamePlayData();
            guideData.ResetGamePlayData();
            boostingData.ResetGamePlayData();
            expStonesData.ResetGamePlayData();
            dailyMissionData.ResetGamePlayData();
            heroQuestData.ResetGamePlayData();
            battleData.ResetGamePlayData();
            eventProgressData.ResetGamePlayData();
        }

        /// <summary>
        /// 직렬화
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            // Part keys here must match the keys Deserialize reads: specialMissionData is stored
            // under "spMissionData" and heroQuestData under "dispatchData". deviceData, guideData
            // and createdAt are not written.
            var stringData = Json.Serialize(new Dictionary<string, object> {
                {"prevLoginTime", prevLoginTime},
                {"basicData", basicData.Serialize()},
                {"vipData", vipData.Serialize()},
                {"researchData", researchData.Serialize()},
                {"achievementData", achievementData.Serialize()},
                {"heroData", heroData.Serialize()},
                {"bgData", bgData.Serialize()},
                {"troopData", troopData.Serialize()},
                {"battleLogData", battleLogData.Serialize()},
                {"missionData", missionData.Serialize()},
                {"inventoryData", inventoryData.Serialize()},
                {"inboxData", inboxData.Serialize()},
                {"tutorialData", tutorialData.Serialize()},
                {"socialData", socialData.Serialize()},
                {"obstacleData", obstacleData.Serialize()},
                {"boostingData", boostingData.Serialize()},
                {"expStonesData", expStonesData.Serialize()},
                {"dailyMissionData",dailyMissionData.Serialize()},
                {"spMissionData",specialMissionData.Serialize()},
                {"dispatchData", heroQuestData.Serialize()},
                {"battleData", battleData.Serialize()},
                {"eventProgressData",eventProgressData.Serialize()}
            });

            // Serializing to JSON text and parsing it back yields a dictionary built only from
            // parsed JSON values. It is detached from the objects the parts returned, so changes
            // to it do not reach the parts.
            return Json.Deserialize(stringData) as Dictionary<string, object>;
        }

        /// <summary>
        /// Each part is read only when its key is present. An absent key leaves that part as
        /// constructed or as previously loaded.
        /// </summary>
        public void Deserialize(Dictionary<string, object> dic)
        {
            // A null input leaves every part untouched and isParsed unchanged.
            if (dic == null)
            {
                return;
            }

            if (dic.ContainsKey("lastSeq"))
            {
                var seq = dic.GetLong("lastSeq");

                // The network sequence only moves forward. With lastSeq at 10, a stored 7 leaves
                // it at 10, while a stored 12 makes it 12.
                if (NetworkManager.instance.lastSeq < seq)
                {
                    NetworkManager.instance.lastSeq = seq;
                }
            }

            if (dic.ContainsKey("prevLoginTime"))
            {
                prevLoginTime = dic.GetLong("prevLoginTime");
            }

            if (dic.ContainsKey("createdAt"))
            {
                createdAt = dic.GetLong("createdAt");
            }

            if (dic.ContainsKey("deviceData"))
            {
                deviceData.Deserialize(dic.GetObject("deviceData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("basicData"))
            {
                basicData.Deserialize(dic.GetObject("basicData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("vipData"))
            {
                vipData.Deserialize(dic.GetObject("vipData") as Dictionary<string, object>);
            }
            else
            {
                // A missing vipData key still gives the VIP part its defaults, whereas the other
                // parts are left as they were.
                vipData.SetDefaultValue();
            }

            if (dic.ContainsKey("researchData"))
            {
                // researchData, battleData and eventProgressData are passed on only when the value
                // is a dictionary. The other parts may receive null from the as-cast.
                Dictionary<string, object> researchHash = dic.GetObject("researchData") as Dictionary<string, object>;
                if (researchHash != null)
                {
                    researchData.Deserialize(researchHash);
                }
            }

            if (dic.ContainsKey("achievementData"))
            {
                achievementData.Deserialize(dic.GetObject("achievementData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("troopData"))
            {
                troopData.Deserialize(dic.GetObject("troopData") as Dictionary<string, object>);
            }
            // bgData is loaded before obstacleData because loading obstacles places objects
            // through bgData.
            if (dic.ContainsKey("bgData"))
            {
                bgData.Deserialize(dic.GetObject("bgData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("obstacleData"))
            {
                obstacleData.Deserialize(dic.GetObject("obstacleData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("heroData"))
            {
                heroData.Deserialize(dic.GetObject("heroData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("battleLogData"))
            {
                battleLogData.Deserialize(dic.GetObject("battleLogData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("missionData"))
            {
                missionData.Deserialize(dic.GetObject("missionData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("inventoryData"))
            {
                inventoryData.Deserialize(dic.GetObject("inventoryData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("inboxData"))
            {
                inboxData.Deserialize(dic.GetObject("inboxData") as Dictionary<string, object>);
            }
            // Server-side inbox entries go through a separate method, after the regular inbox
            // data.
            if (dic.ContainsKey("serverInboxData"))
            {
                inboxData.DeserializeServerInboxData(dic.GetObject("serverInboxData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("tutorialData"))
            {
                tutorialData.Deserialize(dic.GetObject("tutorialData") as Dictionary<string, object>);
            }
            // "questData" is also fed to tutorialData, after "tutorialData", so it is applied
            // second.
            if (dic.ContainsKey("questData"))
            {
                tutorialData.Deserialize(dic.GetObject("questData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("socialData"))
            {
                socialData.Deserialize(dic.GetObject("socialData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("guideData"))
            {
                guideData.Deserialize(dic.GetObject("guideData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("boostingData"))
            {
                boostingData.Deserialize(dic.GetObject("boostingData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("expStonesData"))
            {
                expStonesData.Deserialize(dic.GetObject("expStonesData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("dailyMissionData"))
            {
                dailyMissionData.Deserialize(dic.GetObject("dailyMissionData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("spMissionData"))
            {
                specialMissionData.Deserialize(dic.GetObject("spMissionData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("accountData"))
            {
                Dictionary<string, object> accountData = dic.GetObject("accountData") as Dictionary<string, object>;
                
                // Either account section may be missing or may not be a dictionary, so each is
                // checked before invite_cnt is read.
                if(accountData != null && accountData.ContainsKey("facebook"))
                {    
                    Dictionary<string, object> facebook = accountData.GetObject("facebook") as Dictionary<string, object>;
                    
                    if(facebook != null  && facebook.ContainsKey("invite_cnt")) 
                    {       
                        // Invite counts from "facebook" and "line" are added onto totalInviteCount
                        // rather than assigned. Counts of 3 and 2 add 5, and loading the same
                        // dictionary twice adds them again.
                        socialData.totalInviteCount += facebook.GetInt("invite_cnt");
                    }
                }
                
                if(accountData != null && accountData.ContainsKey("line"))
                {
                    Dictionary<string, object> line = accountData.GetObject("line") as Dictionary<string, object>;
                    
                    if(line != null  && line.ContainsKey("invite_cnt")) 
                    {       
                        socialData.totalInviteCount += line.GetInt("invite_cnt");
                    }
                }
            }
            // "dispatchData" holds the hero quest part, matching the key Serialize writes.
            if (dic.ContainsKey("dispatchData"))
            {
                heroQuestData.Deserialize(dic.GetObject("dispatchData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("battleData"))
            {
                Dictionary<string, object> battleDataHash = dic.GetObject("battleData") as Dictionary<string, object>;

                if (battleDataHash != null)
                {
                    battleData.Deserialize(battleDataHash);
                }
            }
            if (dic.ContainsKey("eventProgressData"))
            {
                Dictionary<string, object> eventProgressDataHash = dic.GetObject("eventProgressData") as Dictionary<string, object>;

                if (eventProgressDataHash != null)
                {
                    eventProgressData.Deserialize(eventProgressDataHash);
                }
            }
            // isParsed is set even when some keys were absent.
            isParsed = true;
        }

        /// <summary>
        /// Loads only the troop, background and hero parts, and reads the hero part through its
        /// replay reader. isParsed is set afterwards as in Deserialize.
        /// </summary>
        public void DeserializeReplay(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("troopData"))
            {
                troopData.Deserialize(dic.GetObject("troopData") as Dictionary<string, object>);
            }
            if (dic.ContainsKey("bgData"))
            {
                bgData.Deserialize(dic.GetObject("bgData") as Dictionary<string, object>);
            }

            if (dic.ContainsKey("heroData"))
            {
                heroData.DeserializeReplay(dic.GetObject("heroData") as Dictionary<string, object>);
            }

            isParsed = true;
        }


        public int GetGem()
        {
            // In GUILD and GUILD_FORT modes the gem count comes from the local guild's pool held
            // by the guild data manager, whatever the value of isMine. In other modes it comes
            // from basicData.
            if (Main.instance.gameMode == Main.GameModeType.GUILD 
                || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                return Main.instance.guildDataManager.myGuildData.guildGem;
            }
            else
            {
                return basicData.gem;
            }
        }

        /// <summary>
        /// Spending follows the same mode split as GetGem, so a spend in a guild mode draws from
        /// the guild pool. The returned bool comes from whichever side handled the spend.
        /// </summary>
        public bool UseGem(int usedAmount)
        {
            if (Main.instance.gameMode == Main.GameModeType.GUILD
                || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                return Main.instance.guildDataManager.myGuildData.UseGuildGem(usedAmount);
            }
            else
            {
                return basicData.UseGem(usedAmount);
            }
        }

        public GuildData SetGuildData(GuildData guildData)
        {
            // A null argument is replaced by a fresh, arranged GuildData owned by this player, so
            // the returned value is never null.
            if (guildData == null)
            {
                guildData = new GuildData(this);
                guildData.ArrangeData();
            }

            // isMine picks the manager slot: the local player's guild becomes myGuildData, and
            // another player's becomes enemyGuildData.
            if (isMine)
            {
                Main.instance.guildDataManager.myGuildData = guildData;
            }
            else
            {
                Main.instance.guildDataManager.enemyGuildData = guildData;
            }
            this.guildData = guildData;

            return this.guildData;
        }

        #endregion Methods

        /// <summary>
        /// DelegateFunction is the type of callbackWhenLoaded.
        /// </summary>
        public delegate void DelegateFunction();
        public delegate void DelegateFunctionObject(System.Object delegateObject);
    }
}
