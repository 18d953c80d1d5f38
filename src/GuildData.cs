/*
 * Holds one guild's client-side state: identity, members, townhall resources, active troop buffs
 * and guild war standing. The state is filled from server dictionaries by the Deserialize*
 * methods; the overridden Serialize returns an empty dictionary and Deserialize reads nothing.
 * DeserializeGuildInfo reads the full guild payload and DeserializeBattlefieldInfo the war
 * summary. DeserializeBattlefieldForts and DeserializeBattlefieldProtectors rebuild the fort and
 * protector lists that IsFortLocked reads. The Use* spenders need the local player to be a master
 * and show a localized popup when the balance is short, while the Add* methods ignore negative
 * amounts. War status values parsed here go to the shared guild data manager on Main.instance, not
 * to this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;

/// <summary>
/// One instance describes a single guild, which may or may not be the local player's. Which one is
/// decided by comparing guildUid with the local player's guild uid.
/// </summary>
public class GuildData : BaseData
{
    public long guildUid { get; set; }

    public string guildName { get; private set; }

    public int guildRank { get; private set; }

    public string guildDesc { get; set; }

    public Guild.GuildType guildType { get; set; }

    public int guildTownhallLevel { get; set; }

    public string guildTextureId { get; set; }

    /// <summary>
    /// Looked up again on every read from the social logo tables, keyed by guildTextureId. Null
    /// comes back when the id is empty or has no logo entry, because TryGetValue leaves the out
    /// variable null on a miss.
    /// </summary>
    public Texture2D guildSymbolTexture
    {
        get
        {
            if (string.IsNullOrEmpty(guildTextureId))
                return null;

            Player.Social.GuildLogoTable table;
            Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out table);
            if (table != null)
                return table.logoTexture;

            return null;
        }
    }

    public int requiredTrophy { get; set; }

    public int totalTrophy { get; private set; }

    public int memberCount { get; private set; }

    public List<Guild.GuildUserInfo> memberList { get; private set; }

    public List<long> masterList { get; private set; }
    
    /// <summary>
    /// Keyed by troop type, so at most one buff is active per troop type. The deserializers keep
    /// the first table seen for a type, while SetBuffDataFromGuildBuffTable replaces it.
    /// </summary>
    private Dictionary<Troop.TroopType, Guild.GuildBuffTable> _activeBuffList = new Dictionary<Troop.TroopType, Guild.GuildBuffTable>();
	
    /// <summary>
    /// Builds a new list copy of the dictionary values on each access, so callers can't change the
    /// active buffs through it.
    /// </summary>
    public List<Guild.GuildBuffTable> activeBuffList { get { return this._activeBuffList.Values.ToList(); } }
	
	public int activeBuffCount   {
		get {
			if (this._activeBuffList == null) {
				return 0;
			}
			return this._activeBuffList.Count;
		}
	}
    

    /// <summary>
    /// True when the local player's stored guild uid equals this guild's uid. It is read live, so
    /// it changes if either uid is updated.
    /// </summary>
    public bool isMyGuild
    {
        get { return Main.instance.myPlayerDataManager.playerData.basicData.guildUid == this.guildUid; }
    }




    public int guildStar { get; private set; }
	public int guildStarExchangedByGem { get; set; }
    int _guildStarCapacity;
    /// <summary>
    /// Recomputed on each read from the GUILDTOWNHALL product rows, using the row whose level
    /// equals guildTownhallLevel. With townhall level 3 the level-3 row's capacity is returned. If
    /// no row matches, the cache is reset to 0. If the level is 0 or less, or the row set is null,
    /// the last cached value is returned, which starts at 0.
    /// </summary>
    public int guildStarCapacity
    {
        get 
        {
            if (this.guildTownhallLevel > 0)
            {
                var bgProductTables = Player.Bg.BgTable.instance.bgProductTablesForSearch[Bg.BgType.GUILDTOWNHALL];
                if (bgProductTables != null)
                {
                    this._guildStarCapacity = 0;
                    foreach (var t in bgProductTables)
                    {
                        if (t.level == this.guildTownhallLevel)
                        {
                            this._guildStarCapacity = t.capacity;
                            break;
                        }
                    }
                }
            }
            
            return this._guildStarCapacity; 
        }
    }

    public int guildGem { get; private set; }

    public int usedGuildGem { get; private set; }

    public int guildGold { get; private set; }

    public int guildNectar { get; private set; }

    public int guildWarTotalPlunderableGold { get; set; }

    public int guildWarTotalPlunderableNectar { get; set; }

    public int guildWarTotalPlunderedGold { get; set; }

    public int guildWarTotalPlunderedNectar { get; set; }

    public int usedTicketCount { get; private set; }

    public int totalGuildWarTicketCount { get { return ConfigDataTable.instance.guildWarTicketCount; } }

    public int guildScore { get; private set; }
    
    public int guildWarScore { get; private set; }

    public int contributionScore { get; private set; }

    public int guildWarWinCount { get; private set; }

    public int guildWarRank { get; private set; }

    public int requestCount { get; private set; }

    public bool isRequest { get; private set; }

    public int guildWarCycle { get; private set; }

    public bool isGuildWarProtector { get; private set; }

    public long updateCooltime { get; private set; }
    
    public long registerTime { get; private set; }

    public List<Guild.GuildFortInfo> fortInfoList = new List<Guild.GuildFortInfo>();

    public List<Guild.GuildProtectorInfo> protectorInfoList = new List<Guild.GuildProtectorInfo>();

    /// <summary>
    /// Keeps the owning player data so the Use* methods can check the master flag, and sets the
    /// data version to 100.
    /// </summary>
    public GuildData(PlayerData playerData) : base()
    {
        this.playerData = playerData;
        this.version = 100;
    }

    /// <summary>
    /// Negative amounts are dropped silently. The new total is not compared with guildStarCapacity
    /// here.
    /// </summary>
    public void AddGuildStar(int addAmount)
    {
        if (addAmount < 0)
            return;

        this.guildStar += addAmount;
    }

    /// <summary>
    /// Checks run in this order: a negative amount or a non-master player returns false with no
    /// message, and only a short balance shows the popup. A zero amount passes and returns true
    /// without changing anything. For example, with 10 stars, using 12 shows the need-star popup
    /// for 5 seconds and leaves 10.
    /// </summary>
    public bool UseGuildStar(int usedAmount)
    {
        if (usedAmount < 0)
            return false;

        if (!this.playerData.basicData.isMaster)
            return false;
		
		if (usedAmount > this.guildStar) {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedStar), 5f);
			return false;
		}

		this.guildStar -= usedAmount;
        
        return true;
    }

    /// <summary>
    /// Negative amounts are ignored. The gems added here don't change usedGuildGem.
    /// </summary>
    public void AddGuildGem(int addAmount)
    {
        if (addAmount < 0)
            return;

        this.guildGem += addAmount;
    }

    /// <summary>
    /// Same checks and order as UseGuildStar. A successful spend also adds to usedGuildGem, the
    /// running total the server sends as GEM_USED. For example, with 50 gems and 10 used, spending
    /// 20 leaves 30 gems and 30 used.
    /// </summary>
    public bool UseGuildGem(int usedAmount)
    {
        if (usedAmount < 0)
            return false;

        if (!this.playerData.basicData.isMaster)
            return false;
		
		if (usedAmount > this.guildGem) {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
			return false;
		}
        
        this.guildGem -= usedAmount;
        this.usedGuildGem += usedAmount;
        return true;
    }

    /// <summary>
    /// Negative amounts are ignored with no feedback.
    /// </summary>
    public void AddGold(int addAmount)
    {
        if (addAmount < 0)
            return;

        this.guildGold += addAmount;
    }

    /// <summary>
    /// Same check order as UseGuildStar: negative amount, then master flag, then balance. Only the
    /// balance check shows a message, the resource popup.
    /// </summary>
    public bool UseGold(int usedAmount)
    {
        if (usedAmount < 0)
            return false;

        if (!this.playerData.basicData.isMaster)
            return false;
		
		if (usedAmount > this.guildGold) 
        {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResource), 5f);
			return false;
		}

		this.guildGold -= usedAmount;
        return true;
    }

    /// <summary>
    /// Negative amounts are ignored with no feedback.
    /// </summary>
    public void AddNectar(int addAmount)
    {
        if (addAmount < 0)
            return;

        this.guildNectar += addAmount;
    }

    /// <summary>
    /// Same pattern as UseGold, but a short balance shows the nectar-specific popup.
    /// </summary>
    public bool UseNectar(int usedAmount)
    {
        if (usedAmount < 0)
            return false;

        if (!this.playerData.basicData.isMaster)
            return false;

		if (usedAmount > this.guildNectar) {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResourceNectar), 5f);
			return false;
		}

		this.guildNectar -= usedAmount;
        return true;
    }

    /// <summary>
    /// Returns null when the guild has no active buff for that troop type.
    /// </summary>
    public Guild.GuildBuffTable GetGuildBuffTableFromTroopType(Troop.TroopType troopType) {
		if (this._activeBuffList != null && this._activeBuffList.ContainsKey(troopType)) {
			return this._activeBuffList[troopType];
		}
		return null;
	}

    /// <summary>
    /// When the list fails validation, the request is not sent and callbackFunc is never invoked. A
    /// caller waiting on the callback gets no reply.
    /// </summary>
    public void RequestRegisterGuildWar(List<Guild.GuildUserInfo> protectorList, JWWW.DelegateCallbackDictionary callbackFunc)
    {
        if (IsGuildWarProtectorListValid(protectorList) == false)
            return;

        NetworkManager.instance.RequestRegisterGuildWarProtector(protectorList, callbackFunc);
    }

    /// <summary>
    /// Accepts up to 10 protectors inclusive; an empty list also passes.
    /// </summary>
    private bool IsGuildWarProtectorListValid(List<Guild.GuildUserInfo> protectorList)
    {
        if (protectorList.Count > 10)
            return false;

        return true;
    }

    /// <summary>
    /// Starts out locked and scans the protectors that sit in the asked fort: A and B map to three
    /// slots, C to four. Each matching protector sets the result to "destroyedRate below 100", and
    /// the scan stops at the first one still standing. For example, FORT_A rates 100, 100, 40 give
    /// true, while 100, 100, 100 give false. A fort with no listed protectors, an empty list, or
    /// any other town type stays true.
    /// </summary>
    public bool IsFortLocked(Guild.GuildTownType slot)
    {
        bool result = true;

        if (protectorInfoList != null && protectorInfoList.Count > 0)
        {
            foreach (var protectorData in protectorInfoList)
            {
                bool isInFort = false;
                switch (slot)
                {
                    case Guild.GuildTownType.FORT_A:
                        isInFort = protectorData.slot == Guild.ProtectorSlot.FORT_A_1 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_A_2 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_A_3;
                        break;
                    case Guild.GuildTownType.FORT_B:
                        isInFort = protectorData.slot == Guild.ProtectorSlot.FORT_B_1 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_B_2 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_B_3;
                        break;
                    case Guild.GuildTownType.FORT_C:
                        isInFort = protectorData.slot == Guild.ProtectorSlot.FORT_C_1 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_C_2 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_C_3 ||
                                   protectorData.slot == Guild.ProtectorSlot.FORT_C_4;
                        break;
                    default:
                        break;
                }

                if (isInFort)
                {
                    result = protectorData.destroyedRate < 100;
                    if (result)
                        break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns an empty dictionary, so nothing of this object is written out through the base
    /// serialization path.
    /// </summary>
    public override Dictionary<string, object> Serialize ()
	{
		var dic = new Dictionary<string, object>();
		
		return dic;
	}
    
    public override void Deserialize (Dictionary<string, object> dic)
	{
	}

    /// <summary>
    /// Clears the gem-to-star exchange counter.
    /// </summary>
    public override void ArrangeData()
    { 
        this.guildStarExchangedByGem = 0;
    }

    /// <summary>
    /// Clears the gem-to-star exchange counter when game play data is reset.
    /// </summary>
    public override void ResetGamePlayData()
    {
        this.guildStarExchangedByGem = 0;
    }

    /// <summary>
    /// A null table is ignored. Otherwise it adds the buff, or replaces the one already held for
    /// that troop type, so the last call per type wins.
    /// </summary>
    public void SetBuffDataFromGuildBuffTable(Player.Guild.GuildBuffTable table) {
		if(table == null) {
			return;
		}
		
		if(this._activeBuffList.ContainsKey(table.troopType)) {
			this._activeBuffList[table.troopType] = table;
		}
		else {
			this._activeBuffList.Add(table.troopType, table);
		}
	}
	
	/// <summary>
	/// The buff dictionary is cleared only when LIST holds at least one entry. A null payload or a
	/// missing or empty LIST keeps the current buffs. Ids with no buff table are skipped, and when
	/// two ids share a troop type the first one wins.
	/// </summary>
	public void DeserializeBuffData(Dictionary<string, object> buffData) {
		if(buffData != null) {
			var list = buffData.GetObject("LIST") as List<object>;
			if(list != null && list.Count > 0) {
				this._activeBuffList.Clear();
				for(int i=0; i<list.Count; i++) {
					var id = list[i] as string;
					var table = Player.Guild.GuildTable.instance.GetBuffTableFromId(id);
					if(table != null && this._activeBuffList.ContainsKey(table.troopType) == false) {
						this._activeBuffList.Add(table.troopType, table);
					}
				}
			}
		}
	}
    
    /// <summary>
    /// Each scalar field is overwritten only when its key is present, so a partial payload keeps
    /// the earlier values. memberList is always rebuilt, and comes back empty when "members" is
    /// missing.
    /// </summary>
    public void DeserializeGuildInfo(Dictionary<string, object> dic)
    {
        if( dic.ContainsKey("desc") ) { this.guildDesc = dic.GetString("desc"); }
        
        if( dic.ContainsKey("rank") ) { this.guildRank = dic.GetInt("rank"); }
        
        if( dic.ContainsKey("name") ) { this.guildName = dic.GetString("name"); }
        
        if ( dic.ContainsKey("numMembers") ) { this.memberCount = dic.GetInt("numMembers"); }
        
        if (dic.ContainsKey("symbol")) { this.guildTextureId = dic.GetString("symbol"); }
        
        if (dic.ContainsKey("totalTrophy")) { this.totalTrophy = dic.GetInt("totalTrophy"); }
        
        // Compared case-insensitively: "Public" gives PUBLIC and any other value, including an
        // empty one, gives PRIVATE.
        if( dic.ContainsKey("type") ) { var typeName = dic.GetString("type"); if(typeName.ToLower().Equals("public") == true) {this.guildType = Guild.GuildType.PUBLIC;}else {this.guildType = Guild.GuildType.PRIVATE;} }
        
        // Read before the members are parsed, so each member's guildUid below gets the uid from
        // this same payload.
        if( dic.ContainsKey("uid") ) { this.guildUid = dic.GetLong("uid"); }
        
        if( dic.ContainsKey("condition") ) { var condition = dic.GetObject("condition") as Dictionary<string, object>; 
                                             if (condition != null && condition.ContainsKey("trophy")) { this.requiredTrophy = condition.GetInt("trophy"); }
            
                                                }
        
        // Read before the members so that role derivation uses this payload's masters.
        // OfType<long> keeps only elements boxed as long, so numbers stored as another type are
        // dropped from the list.
        if( dic.ContainsKey("master") ) { var listMaster = dic.GetObject("master") as List<object>; this.masterList = listMaster.OfType<long>().ToList(); }
        
        this.memberList = new List<Guild.GuildUserInfo>();
        if( dic.ContainsKey("members") )
        {
            var members = dic.GetObject("members") as List<object>;
            for(int i = 0; i < members.Count; ++i)
            {
                var info = members[i] as Dictionary<string, object>;
                
                var guildUser = new Guild.GuildUserInfo();
                
                guildUser.troopDonationCount = info.GetInt ("heroAssistPoint");
                
                guildUser.troopTakeCount = info.GetInt ("heroAssistedPoint");
                
                guildUser.level = info.GetInt ("level");
                
                guildUser.nickName = info.GetString ("nickname");
                
                guildUser.trophy = info.GetInt ("trophy");

                // blockTime is only set when present, so a member without it keeps the
                // GuildUserInfo default.
                if( info.ContainsKey("blockTime") ) { guildUser.blockTime = info.GetLong("blockTime"); }

                if ( info.ContainsKey("troopTakeCount")) { guildUser.troopTakeCount = info.GetLong("troopTakeCount"); }
                else{guildUser.troopTakeCount = 0;}
                
                if ( info.ContainsKey("troopDonationCount")) { guildUser.troopDonationCount = info.GetLong("troopDonationCount"); }
                else{guildUser.troopDonationCount = 0;}
                
                guildUser.joinedTime = info.GetLong ("joinedTime");
                
                guildUser.uid = info.GetLong ("uid");
                
                // The rank is the 1-based position in the server's member array, not a value sent
                // by the server.
                guildUser.rank = i + 1;
                
                guildUser.guildUid = this.guildUid;

                // An explicit "role" is used as sent. Without one the status is derived: "member",
                // then "newbie" if joined fewer than 7 days ago, then "master" if the uid is in
                // masterList. For example, a master who joined 3 days ago ends up "master",
                // because that check runs last.
                if (info.ContainsKey("role")) { guildUser.guildStatus = info.GetString("role"); }
                else
                {
                    guildUser.guildStatus = "member";
                    if (JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(guildUser.joinedTime) < 7) guildUser.guildStatus = "newbie";
                    for (int j = 0; this.masterList != null && j < this.masterList.Count; ++j)
                        if (this.masterList[j] == guildUser.uid) { guildUser.guildStatus = "master"; break; }
                }
                
                this.memberList.Add (guildUser);
            }
        }
        
        // TOWNHALL_LV set here drives guildStarCapacity. The resource counts replace the local
        // totals that the Add* and Use* methods adjust.
        if (dic.ContainsKey("guildtown"))
        {
            var guildTown = dic.GetObject("guildtown") as Dictionary<string, object>;
            
            if (guildTown.ContainsKey("guildStatus"))
            {
                var guildStatus = guildTown.GetObject("guildStatus") as Dictionary<string, object>;
                
                if (guildStatus.ContainsKey("TOWNHALL_LV")) { this.guildTownhallLevel = guildStatus.GetInt("TOWNHALL_LV"); }
                
                if (guildStatus.ContainsKey("STAR")) { this.guildStar = guildStatus.GetInt("STAR"); }
                
                if (guildStatus.ContainsKey("GEM")) { this.guildGem = guildStatus.GetInt("GEM"); }
                
                if (guildStatus.ContainsKey("GEM_USED")) { this.usedGuildGem = guildStatus.GetInt("GEM_USED"); }
                
                if (guildStatus.ContainsKey("GOLD")) { this.guildGold = guildStatus.GetInt("GOLD"); }
                
                if (guildStatus.ContainsKey("NECTAR")) { this.guildNectar = guildStatus.GetInt("NECTAR"); }
            }
            
            if (guildTown.ContainsKey("buffData"))
            {
                var buffData = guildTown.GetObject("buffData") as Dictionary<string, object>;
                
                if(buffData.ContainsKey("LIST"))
                {
                    var buffList = buffData.GetObject("LIST") as List<object>;
					// Unlike DeserializeBuffData, this clears the buffs whenever LIST is present,
					// so an empty LIST removes every active buff. Unknown ids are skipped, and the
					// first table per troop type is kept.
					if(this._activeBuffList.Count > 0) {
						this._activeBuffList.Clear();
					}
                    for (int i = 0; i < buffList.Count; ++i)
                    {
						string buffId = buffList[i] as string;
						var table = Guild.GuildTable.instance.GetBuffTableFromId(buffId);
						if(table != null) {
							if(this._activeBuffList.ContainsKey(table.troopType) == false) {
								this._activeBuffList.Add(table.troopType, table);
							}
						}
                    }
                }
            }
        }
        
        if (dic.ContainsKey("war"))
        {
            var war = dic.GetObject("war") as Dictionary<string, object>;
            
            if (war.ContainsKey("score")) { this.guildWarScore = war.GetInt("score"); }
            
            if (war.ContainsKey("wins")) { this.guildWarWinCount = war.GetInt("wins"); }
            
            if (war.ContainsKey("rank")) { this.guildWarRank = war.GetInt("rank"); }

            if (war.ContainsKey("request")) { this.requestCount = war.GetInt("request"); }

            if (war.ContainsKey("is_request")) { this.isRequest = war.GetBool("is_request"); }

            if (war.ContainsKey("is_protector")) { this.isGuildWarProtector = war.GetBool("is_protector"); }

            if (war.ContainsKey("register")) { this.registerTime = war.GetLong("register"); }
            
            // The status strings must match the enum names exactly, since Enum.Parse is
            // case-sensitive here. Any parse failure falls back to STANDARD for the guild status
            // and NONE for the war status. The values are stored on the shared guild data manager,
            // so the last guild deserialized sets them for everyone.
            if (war.ContainsKey("status"))
            {
                var status = war.GetObject("status") as Dictionary<string, object>;

                if (status.ContainsKey("guild"))
                {
                    try
                    {
                        Main.instance.guildDataManager.guildWarGuildStatus = 
                            (Guild.GuildWarGuildStatus)Enum.Parse(typeof(Guild.GuildWarGuildStatus), status.GetString("guild"));
                    }
                    catch (Exception)
                    {
                        Main.instance.guildDataManager.guildWarGuildStatus = Guild.GuildWarGuildStatus.STANDARD;
                    }
                }

                if (status.ContainsKey("war"))
                { 
                    try
                    {
                        Main.instance.guildDataManager.guildWarStatus =
                            (Guild.GuildWarStatus)Enum.Parse(typeof(Guild.GuildWarStatus), status.GetString("war"));
                    }
                    catch (Exception)
                    {
                        Main.instance.guildDataManager.guildWarStatus = Guild.GuildWarStatus.NONE;
                    }
                }

                if (status.ContainsKey("next"))
                    Main.instance.guildDataManager.guildWarNextTimestamp = status.GetLong("next");
            }
        }
    }
    
    /// <summary>
    /// Fills the war summary fields; several of them arrive under different keys than in
    /// DeserializeGuildInfo, such as guild_uid and war_score. Members, resources and buffs are left
    /// untouched, and absent keys keep their earlier values.
    /// </summary>
    public void DeserializeBattlefieldInfo(Dictionary<string, object> dic)
    {
        if( dic.ContainsKey("score") ) { this.guildScore = dic.GetInt("score"); }
        
        if( dic.ContainsKey("war_score") ) { this.guildWarScore = dic.GetInt("war_score"); }
        
        if( dic.ContainsKey("numMembers") ) { this.memberCount = dic.GetInt("numMembers"); }
        
        if( dic.ContainsKey("wins") ) { this.guildWarWinCount = dic.GetInt("wins"); }

        if( dic.ContainsKey("register") ) { this.registerTime = dic.GetLong("register"); }

        if( dic.ContainsKey("request") ) { this.requestCount = dic.GetInt("request"); }

        if( dic.ContainsKey("is_request") ) { this.isRequest = dic.GetBool("is_request"); }

        if( dic.ContainsKey("rank") ) { this.guildWarRank = dic.GetInt("rank"); }
        
        if( dic.ContainsKey("guild_uid") ) { this.guildUid = dic.GetLong("guild_uid"); }
        
        if( dic.ContainsKey("name") ) { this.guildName = dic.GetString("name"); }
        
        if (dic.ContainsKey("symbol")) { this.guildTextureId = dic.GetString("symbol"); }
        
        if( dic.ContainsKey("cycle") ) { this.guildWarCycle = dic.GetInt("cycle"); }
        
        if( dic.ContainsKey("is_protector") ) { this.isGuildWarProtector = dic.GetBool("is_protector"); }
        
        if( dic.ContainsKey("useTicketCnt") ) { this.usedTicketCount = dic.GetInt("useTicketCnt"); }
        
        if( dic.ContainsKey("update_cooltime") ) { this.updateCooltime = dic.GetLong("update_cooltime"); }

        if (dic.ContainsKey("contributionScore")) { this.contributionScore = dic.GetInt("contributionScore"); }

        // Same status handling and fallbacks as in DeserializeGuildInfo, writing to the same
        // shared manager fields.
        if (dic.ContainsKey("status"))
        {
            var status = dic.GetObject("status") as Dictionary<string, object>;

            if (status.ContainsKey("guild"))
            {
                try
                {
                    Main.instance.guildDataManager.guildWarGuildStatus =
                        (Guild.GuildWarGuildStatus)Enum.Parse(typeof(Guild.GuildWarGuildStatus), status.GetString("guild"));
                }
                catch (Exception)
                {
                    Main.instance.guildDataManager.guildWarGuildStatus = Guild.GuildWarGuildStatus.STANDARD;
                }
            }

            if (status.ContainsKey("war"))
            {
                try
                {
                    Main.instance.guildDataManager.guildWarStatus =
                        (Guild.GuildWarStatus)Enum.Parse(typeof(Guild.GuildWarStatus), status.GetString("war"));
                }
                catch (Exception)
                {
                    Main.instance.guildDataManager.guildWarStatus = Guild.GuildWarStatus.NONE;
                }
            }

            if(status.ContainsKey("next"))
                Main.instance.guildDataManager.guildWarNextTimestamp = status.GetLong("next");
        }
    }
    
    /// <summary>
    /// Each key must be a GuildTownType name. An unknown key makes Enum.Parse throw partway
    /// through, leaving only the forts added before it in the list. Forts without destroy_rate keep
    /// the GuildFortInfo default.
    /// </summary>
    public void DeserializeBattlefieldForts(Dictionary<string, object> dic)
    {
        this.fortInfoList.Clear();
        
        foreach(var data in dic )
        {
            var tmp = new Guild.GuildFortInfo();
            
            tmp.type = (Guild.GuildTownType)Enum.Parse (typeof(Guild.GuildTownType), data.Key);
            
            var fortData = data.Value as Dictionary<string, object>;
            
            if( fortData.ContainsKey("destroy_rate") ) { tmp.destroyedRate = fortData.GetInt ("destroy_rate"); }
            
            // Marked as enemy whenever this guild's uid differs from the local player's guild uid.
            tmp.isEnemy = Main.instance.myPlayerDataManager.playerData.basicData.guildUid == this.guildUid ? false : true;
            
            this.fortInfoList.Add (tmp);
        }
    }
    
    /// <summary>
    /// Rebuilds the list that IsFortLocked scans. Each key must be a ProtectorSlot name, or
    /// Enum.Parse throws and leaves the list partly filled. Missing fields keep the
    /// GuildProtectorInfo defaults, and isEnemy follows the same uid comparison as the forts.
    /// </summary>
    public void DeserializeBattlefieldProtectors(Dictionary<string, object> dic)
    {
        this.protectorInfoList.Clear();
        
        foreach(var data in dic)
        {
            var tmp = new Guild.GuildProtectorInfo();
            
            tmp.slot = (Guild.ProtectorSlot)Enum.Parse (typeof(Guild.ProtectorSlot), data.Key);
            
            var protectorData = data.Value as Dictionary<string, object>;
            
            if( protectorData.ContainsKey("nick") ) { tmp.nickName = protectorData.GetString ("nick"); }
            
            if( protectorData.ContainsKey("lv") ) { tmp.level = protectorData.GetInt ("lv"); }
            
            if( protectorData.ContainsKey("destroy_rate") ) { tmp.destroyedRate = protectorData.GetInt ("destroy_rate"); }
            
            if( protectorData.ContainsKey("uid") ) { tmp.uid = protectorData.GetInt ("uid"); }
            
            tmp.isEnemy = Main.instance.myPlayerDataManager.playerData.basicData.guildUid == this.guildUid ? false : true;
            
            this.protectorInfoList.Add (tmp);
        }
    }
}
