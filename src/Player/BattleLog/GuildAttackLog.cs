/*
 * Reads a guild battle record in the server's lowercase key format. It fills the inherited battle
 * log fields and adds guild-specific ones: score, cycle, end time, destruction rates, town type
 * and the defender's details. Every key is optional, and a missing one leaves its field unchanged.
 * The attacker's details go into the inherited enemy fields and are copied into publisherInfo for
 * replays. Serialize is not overridden, so saving uses the base keys and the guild-only fields are
 * not among them.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.Base;
using Player.Guild;

namespace Player.BattleLog
{
    public class GuildAttackLog : BattleLog
    {
        public GuildAttackLog() : base()
        {

        }

        public int acquiredScore { get; set; }
        public int cycle { get; set; }      // 전투 회차.
        public long battleEndTime { get; set; }
        public int thisDestructionRate { get; set; }
        public int totalDestructionRate { get; set; }
        public GuildTownType guildTownType { get; set; }

        /// <summary>
        /// Filled from the defender block; its id and trophy fields are not set here.
        /// </summary>
        public ReplayUserInfo defenderInfo { get; set; }

        /// <summary>
        /// Does not call the base Deserialize, and tags the log as a guild attack before reading
        /// any key.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
            this.battleLogType = BattleLogType.GUILD_ATTACK;

            // A protector record gets town type NONE. Otherwise pos is cast straight to
            // GuildTownType, so pos 2 becomes the member whose value is 2. When isProtector is
            // absent, pos is not read at all.
            if(dic.ContainsKey("isProtector"))
            {
                bool isProtector = dic.GetBool("isProtector");
                if( isProtector == true )
                {
                    this.guildTownType = GuildTownType.NONE;
                }
                else 
                {
                    if(dic.ContainsKey("pos"))
                    {
                        int guildTownPosition = dic.GetInt("pos");
                        this.guildTownType = (GuildTownType)guildTownPosition;
                    }
                }
            }

            if(dic.ContainsKey("cycle"))
            {
                this.cycle = dic.GetInt("cycle");
            }

            if(dic.ContainsKey("battle_attack_time"))
            {
                // The attack time is stored as the start time, which BattleLogData uses to order
                // logs.
                this.battleStartTime = dic.GetLong("battle_attack_time");
            }

            if(dic.ContainsKey("battle_end_time"))
            {
                this.battleEndTime = dic.GetLong("battle_end_time");
            }

            if (dic.ContainsKey("destruction_rate"))
            {
                Dictionary<string, object> destructionRate = dic.GetObject("destruction_rate") as Dictionary<string, object>;
                if (destructionRate != null)
                {
                    if (destructionRate.ContainsKey("this"))
                    {
                        this.thisDestructionRate = destructionRate.GetInt("this");
                    }
                    if (destructionRate.ContainsKey("total"))
                    {
                        this.totalDestructionRate = destructionRate.GetInt("total");
                        // The total is also copied into destroyedRate, so code reading the base
                        // field sees the cumulative rate rather than this battle's rate.
                        this.destroyedRate = totalDestructionRate;
                    }
                }
            }

            if (dic.ContainsKey("attacker"))
            {
                Dictionary<string, object> attacker = dic.GetObject("attacker") as Dictionary<string, object>;
                // Each attacker key is optional. publisherInfo is then built from the enemy fields
                // as they stand, so a missing key carries over whatever value that field already
                // held.
                if (attacker != null)
                {
                    if (attacker.ContainsKey("uid"))
                    {
                        this.enemyUid = attacker.GetInt("uid");
                    }

                    if (attacker.ContainsKey("nick"))
                    {
                        this.enemyNickname = attacker.GetString("nick");
                    }

                    if (attacker.ContainsKey("lv"))
                    {
                        this.enemyLevel = attacker.GetInt("lv");
                    }

                    Dictionary<string, object> guild = attacker.GetObject("guild") as Dictionary<string, object>;
                    if (guild != null)
                    {
                        if (guild.ContainsKey("uid"))
                        {
                            this.enemyGuildUid = guild.GetLong("uid");
                        }

                        if (guild.ContainsKey("name"))
                        {
                            this.enemyGuildName = guild.GetString("name");
                        }
                        if (guild.ContainsKey("symbol"))
                        {
                            this.enemyGuildSymbol = guild.GetString("symbol");
                        }
                    }

                    // 다시보기 관련
                    publisherInfo = new ReplayUserInfo() { id = this.enemyUid, level = this.enemyLevel, nickName = this.enemyNickname, guildUid = this.enemyGuildUid, guildName = enemyGuildName, guildSymbol = enemyGuildSymbol };
                }
            }

            // 로그 보관 대상 (defender)
            if (dic.ContainsKey("defender"))
            {
                Dictionary<string, object> defender = dic.GetObject("defender") as Dictionary<string, object>;
                if (defender != null)
                {
                    // Built fresh, so any field missing from the defender block stays at its
                    // default.
                    ReplayUserInfo defenderInfo = new ReplayUserInfo();
                    if (defender.ContainsKey("userName"))
                    {
                        defenderInfo.nickName = defender.GetString("userName");
                    }
                    if (defender.ContainsKey("userLevel"))
                    {
                        defenderInfo.level = defender.GetInt("userLevel");
                    }
                    if (defender.ContainsKey("guildUid"))
                    {
                        defenderInfo.guildUid = defender.GetLong("guildUid");
                    }
                    if (defender.ContainsKey("guildName"))
                    {
                        defenderInfo.guildName = defender.GetString("guildName");
                    }
                    if (defender.ContainsKey("guildSymbol"))
                    {
                        defenderInfo.guildSymbol = defender.GetString("guildSymbol");
                    }

                    this.defenderInfo = defenderInfo;
                }
            }

            // Only nectar and gold are read from plundered and from resource, so plunderedAether
            // and plunderableAether keep their values.
            if (dic.ContainsKey("plundered"))
            {
                Dictionary<string, object> plunderedInfo = dic.GetObject("plundered") as Dictionary<string, object>;
                if (plunderedInfo.ContainsKey("nectar"))
                {
                    plunderedNectar = plunderedInfo.GetInt("nectar");
                }
                if (plunderedInfo.ContainsKey("gold"))
                {
                    plunderedGold = plunderedInfo.GetInt("gold");
                }
            }

            if(dic.ContainsKey("resource") )
            {
                Dictionary<string, object> resource = dic.GetObject("resource") as Dictionary<string, object>;
                if(resource.ContainsKey("nectar") )
                {
                    plunderableNectar = resource.GetInt("nectar");
                }
                if(resource.ContainsKey("gold") )
                {
                    plunderableGold = resource.GetInt("gold");
                }
            }

            if (dic.ContainsKey("score"))
            {
                acquiredScore = dic.GetInt("score");
            }

            if (dic.ContainsKey("replay_url"))
                replayURL = dic.GetString("replay_url");

            if (dic.ContainsKey("expiration_time"))
                expirationTime = dic.GetLong("expiration_time");

            if (dic.ContainsKey("deployed"))
            {
                // The troop map is cleared only when a deployed block exists, and a repeated troop
                // type keeps its first entry. Heroes are added to the existing list.
                this.deployedTroopObjectsCountByTroopType.Clear();
                
                Dictionary<string, object> deployedUnits = dic.GetObject("deployed") as Dictionary<string, object>;

                if (deployedUnits.ContainsKey("troop"))
                {
                    List<object> deployedTroopList = deployedUnits.GetObject("troop") as List<object>;
                    foreach (Dictionary<string, object> info in deployedTroopList)
                    {
                        DeployedTroopInfo newInfo = new DeployedTroopInfo();
                        newInfo.Deserialize(info);

                        if (!this.deployedTroopObjectsCountByTroopType.ContainsKey(newInfo.troopType))
                        {
                            this.deployedTroopObjectsCountByTroopType.Add(newInfo.troopType, newInfo);
                        }
                    }
                }

                if (deployedUnits.ContainsKey("heroes"))
                {
                    List<object> deployedHeroList = deployedUnits.GetObject("heroes") as List<object>;
                    foreach (Dictionary<string, object> info in deployedHeroList)
                    {
                        DeployedHeroInfo newInfo = new DeployedHeroInfo();
                        newInfo.Deserialize(info);
                        this.deployedHeroInfoList.Add(newInfo);
                    }
                }
            }
        }
    }
}
