/*
 * Holds one battle record and converts it to and from a string-keyed dictionary. Initialize fills
 * it from live battle state. It collapses the deployed troops into one entry per troop type and
 * copies each deployed hero's table id and owner id. Deserialize rebuilds the record from the same
 * keys Serialize writes, and both are virtual so a subclass can read another record format. The
 * stored win flag is read through isWon, which flips it for defense logs, and IsGetReward combines
 * that flag with the player's daily reward count kept in the battle log data.
 */
#define USE_GPGS_ANTI_HACK


using UnityEngine;
using System.Collections.Generic;

using Beebyte.Obfuscator;
using Player.Troop;
using Player.Hero;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;

namespace Player.BattleLog
{
    /// <summary>
    /// A new log starts with gameMode "WinningStreakChallenge" and empty troop and hero
    /// collections; Initialize or Deserialize must fill in the rest.
    /// </summary>
    public class BattleLog
    {
        [Beebyte.Obfuscator.SkipAttribute]
        public enum BattleLogType
        {
            NORMAL_ATTACK = 0,
            GUILD_ATTACK
        }

        /// <summary>
        /// Nothing in this class assigns this field, so a plain log keeps NORMAL_ATTACK, the zero
        /// default; the guild subclass sets GUILD_ATTACK when it reads a record.
        /// </summary>
        public BattleLogType battleLogType;

        public int battleLogId { get; set; }
        public long battleStartTime { get; set; }
        public int enemyUid { get; set; }
        public int enemyTrohpy { get; set; }
        public string enemyNickname { get; set; }
        public int enemyLevel { get; set; }
        public long enemyGuildUid { get; set; }
        public string enemyGuildName { get; set; }
        public string enemyGuildSymbol { get; set; }
        public bool isDefenseLog { get; set; }
        public int plunderedGold { get; set; }
        public int plunderedNectar { get; set; }
        public int plunderedAether { get; set; }
        public int plunderableGold { get; set; }
        public int plunderableNectar { get; set; }
        public int plunderableAether { get; set; }
        /// <summary>
        /// Initialize sets none of the plunderable ratios or amounts. The three ratios are carried
        /// through Serialize and Deserialize, but the plunderable amounts are not among the written
        /// keys.
        /// </summary>
        public float resourcePlunderableRatio { get; set; }
        public float storagePlunderableRatio { get; set; }
        public float townhallPlunderableRatio { get; set; }
        /// <summary>
        /// Held as a whole number already scaled by 100, so 45 stands for 45 percent.
        /// </summary>
        public int destroyedRate { get; set; }
        public int starsFromBattle { get; set; }
        public int acquiredMarble { get; set; }
        public int acquiredTrophy { get; set; }
        public int acquiredDefenceWinRewardGem { get; set; }
        public int myTrohpy { get; set; }
        public string replayURL { get; set; }
        public bool revenged { get; set; }
        public long expirationTime { get; set; }    // 보관만료시간.
        /// <summary>
        /// Stored and written as IS_WON unchanged; only the isWon getter applies the defense-log
        /// inversion.
        /// </summary>
        private bool _isWon;
        /// <summary>
        /// Only Initialize sets this, so a log rebuilt by Deserialize reports isNewLog as false.
        /// </summary>
        protected bool _isNewLog;

        /// <summary>
        /// Deserialize keeps this default when the saved record has no MODE key.
        /// </summary>
        public string gameMode = "WinningStreakChallenge";

        public List<AttackController.AttackReward> selectedRewardList = new List<AttackController.AttackReward>();

        /// <summary>
        /// Keyed by troop type, so each type appears once, and the entry's deployedCount holds how
        /// many troops of that type were deployed.
        /// </summary>
        public Dictionary<TroopType, DeployedTroopInfo> deployedTroopObjectsCountByTroopType = new Dictionary<TroopType, DeployedTroopInfo>();
        public List<DeployedHeroInfo> deployedHeroInfoList = new List<DeployedHeroInfo>();

        // 다시보기 관련 정보
        public ReplayUserInfo publisherInfo { get; set; }	// 로그 발행자 정보

        /// <summary>
        /// Returns false in just one case: the count of defense rewards received today is still
        /// below the configured daily cap, and this is a won defense log with a gem reward. With a
        /// cap of 3, a received count of 3 gives true whatever the log. A count of 1 on a won
        /// defense log with 10 gems gives false, and the same log with 0 gems gives true.
        /// </summary>
        public bool IsGetReward
        {
            get
            {
                if (ConfigDataTable.instance.DefenseSuccessDailyReward <= Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday)
                    return true;
                else if (isDefenseLog && isWon && acquiredDefenceWinRewardGem > 0)
                    return false;
                else
                    return true;
            }
        }


        public bool isNewLog
        {
            get
            {
                return _isNewLog;
            }
        }

        /// <summary>
        /// For a defense log the stored flag is inverted, so a stored false reads as a win; attack
        /// logs return the flag directly.
        /// </summary>
        public bool isWon
        {
            get
            {
                return isDefenseLog ? !_isWon : _isWon;
            }
        }

        /// <summary>
        /// Fills the log from live battle data and marks it new. Enemy level, trophies, guild
        /// fields, ratios, the win flag, the gem reward and the replay fields are left as they
        /// were.
        /// </summary>
        public void Initialize(int battleLogId, int enemyID, string enemyNickName, bool isDefenseLog, int destroyedRate, int plunderedGold, int plunderedNectar, int plunderedAether, int starsFromBattle, int acquiredMarble, int acquiredTrophy, TroopData troopData, HeroData heroData, long battleStartTime, bool revenged = false)
        {
            this.enemyUid = enemyID;
            this.battleLogId = battleLogId;
            this.enemyNickname = enemyNickName;
            this.isDefenseLog = isDefenseLog;
            this.destroyedRate = destroyedRate; // * 100 // 서버에서 곱해서 보냄.
            this.plunderedGold = plunderedGold;
            this.plunderedNectar = plunderedNectar;
            this.plunderedAether = plunderedAether;
            this.starsFromBattle = starsFromBattle;
            this.acquiredMarble = acquiredMarble;
            this.battleStartTime = battleStartTime;
            this.acquiredTrophy = acquiredTrophy;
            this.revenged = revenged;
            // Clearing first lets the same instance be initialized again without the new counts
            // adding onto old ones.
            this.deployedTroopObjectsCountByTroopType.Clear();

            foreach (var troop in troopData.deployedTroopObjects)
            {
                // Three deployed troops of one type and one of another give two entries, with
                // counts 3 and 1. The level stored for a type comes from the first troop of that
                // type in the deployed list.
                if (this.deployedTroopObjectsCountByTroopType.ContainsKey(troop.troopType))
                {
                    this.deployedTroopObjectsCountByTroopType[troop.troopType].deployedCount += 1;
                }
                else
                {
                    var newInfo = new DeployedTroopInfo();
                    newInfo.deployedCount = 1;
                    newInfo.troopType = troop.troopType;
                    newInfo.level = troop.troopProductTable.level;

                    this.deployedTroopObjectsCountByTroopType.Add(troop.troopType, newInfo);
                }
            }

            // Heroes are not grouped: each deployed hero adds its own entry, so two heroes with
            // the same table id give two entries.
            this.deployedHeroInfoList.Clear();
            foreach (Player.Hero.BaseHeroObject hero in heroData.deployedHeroObjects)
            {
                DeployedHeroInfo heroInfo = new DeployedHeroInfo();
                heroInfo.heroProductTableID = hero.heroProductTable.id;
                heroInfo.ownerID = hero.ownerID;
                deployedHeroInfoList.Add(heroInfo);

            }

            this._isNewLog = true;
        }

        // 다시보기 관련
        public void InitReplayUser(string nickname, int level, long id, long guildUid, string guildName, string guildSymbol)
        {
            // Replaces the whole publisher struct, so trophy and changedTrophy are left at zero.
            this.publisherInfo = new ReplayUserInfo() { nickName = nickname, level = level, id = id, guildUid = guildUid, guildName = guildName, guildSymbol = guildSymbol };
        }

        /// <summary>
        /// The key names must match Deserialize, including the lowercase "battle_id". The replay
        /// publisher is not written, so it is lost on a save and reload.
        /// </summary>
        public virtual Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();


            dic.Add("BATTLESTARTTIME", battleStartTime);
            dic.Add("battle_id", battleLogId);
            dic.Add("ENEMYGUILDUID", enemyGuildUid);
            dic.Add("ENEMYGUILDNAME", enemyGuildName);
            dic.Add("ENEMYGUILDSYMBOL", enemyGuildSymbol);
            dic.Add("ENEMYUID", enemyUid);
            dic.Add("ENEMYTROPHY", enemyTrohpy);
            dic.Add("ENEMYNICK", enemyNickname);
            dic.Add("ENEMYLV", enemyLevel);
            dic.Add("ISDEFENSELOG", isDefenseLog);
            dic.Add("RESOURCEPLUNDERABLERATIO", resourcePlunderableRatio);
            dic.Add("STORAGEPLUNDERABLERATIO", storagePlunderableRatio);
            dic.Add("TOWNHALLPLUNDERABLERATIO", townhallPlunderableRatio);
            dic.Add("GOLD", plunderedGold);
            dic.Add("NECTAR", plunderedNectar);
            dic.Add("AETHER", plunderedAether);
            
            dic.Add("DESTROYEDRATE", destroyedRate);
            dic.Add("STARSFROMBATTLE", starsFromBattle);

            dic.Add("MARBLE", acquiredMarble);
            dic.Add("TROPHY", acquiredTrophy);
            dic.Add("GEM", acquiredDefenceWinRewardGem);
            dic.Add("MYTROPHY", myTrohpy);
            dic.Add("MODE", gameMode);
            // Writes the raw flag rather than isWon, so Deserialize restores it into _isWon and
            // the defense inversion is applied again when the value is read.
            dic.Add("IS_WON", _isWon);
            dic.Add("REPLAY_URL", replayURL);
            dic.Add("REVENGED", revenged);
            dic.Add("EXPIRATIONTIME", expirationTime);

            // Each troop entry is written as its own dictionary that carries its troop type, so
            // the map's keys need not be stored separately.
            List<object> deployedTroopCountListObject = new List<object>();
            foreach (KeyValuePair<TroopType, DeployedTroopInfo> pair in deployedTroopObjectsCountByTroopType)
            {
                deployedTroopCountListObject.Add(pair.Value.Serialize());
            }
            dic.Add("DEPLOY_COUNTS", deployedTroopCountListObject);

            List<object> deployedHeroObjects = new List<object>();
            foreach (DeployedHeroInfo hero in deployedHeroInfoList)
            {
                deployedHeroObjects.Add(hero.Serialize());
            }
            dic.Add("DEPLOY_HEROINFO", deployedHeroObjects);

            return dic;
        }

        /// <summary>
        /// Returns at once on null input. Keys checked with ContainsKey are optional, and when one
        /// is absent its field keeps its current value. AETHER and GEM are the exceptions and fall
        /// back to 0. The remaining keys are read without a check.
        /// </summary>
        public virtual void Deserialize(Dictionary<string, object> dic)
        {
            if (dic == null)
                return;

            battleLogId = dic.GetInt("battle_id");
            battleStartTime = dic.GetLong("BATTLESTARTTIME");
            enemyUid = dic.GetInt("ENEMYUID");
            if (dic.ContainsKey("ENEMYNICK"))
                enemyNickname = dic.GetString("ENEMYNICK");
            enemyLevel = dic.GetInt("ENEMYLV");
            if (dic.ContainsKey("ENEMYTROPHY"))
                enemyTrohpy = dic.GetInt("ENEMYTROPHY");
            if (dic.ContainsKey("ENEMYGUILDUID"))
                enemyGuildUid = dic.GetLong("ENEMYGUILDUID");
            if (dic.ContainsKey("ENEMYGUILDNAME"))
                enemyGuildName = dic.GetString("ENEMYGUILDNAME");
            if (dic.ContainsKey("ENEMYGUILDSYMBOL"))
                enemyGuildSymbol = dic.GetString("ENEMYGUILDSYMBOL");
            isDefenseLog = dic.GetBool("ISDEFENSELOG");
            if (dic.ContainsKey("RESOURCEPLUNDERABLERATIO"))
                resourcePlunderableRatio = dic.GetFloat("RESOURCEPLUNDERABLERATIO");
            if (dic.ContainsKey("STORAGEPLUNDERABLERATIO"))
                storagePlunderableRatio = dic.GetFloat("STORAGEPLUNDERABLERATIO");
            if (dic.ContainsKey("TOWNHALLPLUNDERABLERATIO"))
                townhallPlunderableRatio = dic.GetFloat("TOWNHALLPLUNDERABLERATIO");
            plunderedGold = dic.GetInt("GOLD");
            plunderedNectar = dic.GetInt("NECTAR");
            if(dic.ContainsKey("AETHER"))
            {
                plunderedAether = dic.GetInt("AETHER");
            } 
            else 
            {
                plunderedAether = 0;
            }
            destroyedRate = dic.GetInt("DESTROYEDRATE");
            starsFromBattle = dic.GetInt("STARSFROMBATTLE");
            acquiredMarble = dic.GetInt("MARBLE");
            acquiredTrophy = dic.GetInt("TROPHY");
            if (dic.ContainsKey("MODE"))
                this.gameMode = dic.GetString("MODE");
            if (dic.ContainsKey("IS_WON"))
                _isWon = dic.GetBool("IS_WON");
            // Reset before the optional read, so a record without GEM yields 0 rather than a value
            // left on this instance.
            this.acquiredDefenceWinRewardGem = 0;
            if (dic.ContainsKey("GEM"))
                this.acquiredDefenceWinRewardGem = dic.GetInt("GEM");

            if (dic.ContainsKey("MYTROPHY"))
                myTrohpy = dic.GetInt("MYTROPHY");

            // If a troop type repeats in the saved list, the first entry is kept and later ones
            // are dropped.
            this.deployedTroopObjectsCountByTroopType.Clear();
            List<object> deployedTroopList = dic.GetObject("DEPLOY_COUNTS") as List<object>;
            foreach (Dictionary<string, object> info in deployedTroopList)
            {
                var newInfo = new DeployedTroopInfo();
                newInfo.Deserialize(info);

                if (!this.deployedTroopObjectsCountByTroopType.ContainsKey(newInfo.troopType))
                {
                    this.deployedTroopObjectsCountByTroopType.Add(newInfo.troopType, newInfo);
                }
            }

            List<object> deployedHeroList = dic.GetObject("DEPLOY_HEROINFO") as List<object>;
            foreach (Dictionary<string, object> info in deployedHeroList)
            {
                DeployedHeroInfo newInfo = new DeployedHeroInfo();
                newInfo.Deserialize(info);
                this.deployedHeroInfoList.Add(newInfo);
            }

            if (dic.ContainsKey("REPLAY_URL"))
                replayURL = dic.GetString("REPLAY_URL");

            if (dic.ContainsKey("REVENGED"))
                revenged = dic.GetBool("REVENGED");

            if (dic.ContainsKey("EXPIRATIONTIME"))
                expirationTime = dic.GetLong("EXPIRATIONTIME");
        }

        /// <summary>
        /// Identity and guild details for a replay participant, used here for the publisher and in
        /// GuildAttackLog also for the defender.
        /// </summary>
        public struct ReplayUserInfo
        {
            public long guildUid;
            public string guildSymbol;
            public string guildName;
            public string nickName;
            public int level;
            public long id;
            public int trophy;
            public int changedTrophy;
        }
    }
}
