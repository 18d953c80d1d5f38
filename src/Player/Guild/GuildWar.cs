/*
 * Holds guild member data read from server dictionaries and loads the guild-related CSV tables
 * into in-memory lookups. GuildTable and GuildWarRewardTable are Table subclasses that are lazily
 * fetched from TableManager and cached in static fields that Destroy clears. Their Init loads text
 * assets through ResourceManager and hands the text to static Parse methods on the record classes.
 * Most Parse methods build a JInOut table from the text and resolve column indexes from the header
 * row. They then skip row 0 and rows whose first cell is empty, and fill a dictionary keyed by a
 * column or a running count. Tournament rewards are the exception: they go into a static list on
 * GuildTournamentRewardTable rather than into a field of GuildTable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI;
using Beebyte.Obfuscator;
using Player.Troop;
namespace Player.Guild
{
	/// <summary>
	/// A user as shown on guild screens, filled from a server dictionary by loadFromDictionary; the
	/// role is kept both as raw server text and as a GuildUserRoleType.
	/// </summary>
	public class GuildUserInfo
	{	
		public long guildUid = 0;
		public string guildName = string.Empty;
		public string guildIconName = string.Empty;
		public long troopDonationCount = 0;
		public long troopTakeCount = 0;
		public long blockTime = 0;

		string _guildStatus = string.Empty;
		
		public string guildStatus 
		{
			get
			{
				// Reads _roleType, not _guildStatus, so callers get localized text for the
				// converted role; the raw string stored by the setter is never returned.
				return RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(_roleType);
			}
			set
			{
				_guildStatus = value;
				
				// A null role becomes "member" before conversion, so the conversion always
				// receives a string.
				if (_guildStatus is null)
				{
					_guildStatus = "member";
				}
				
				_roleType = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(_guildStatus);

			}
			
		}
		/// <summary>
		/// Stays MEMBER until the guildStatus setter runs.
		/// </summary>
		GuildUserRoleType _roleType = GuildUserRoleType.MEMBER;
		public bool isRepaired = true;
		public bool isDummy = false;

		// 기타 유저 정보 
		public string nickName = string.Empty;
		public int trophy = -1;
		public int level = -1;
		public int rank = -1;
		public int changedRank = 0;
		public string countryCode = string.Empty;
		
		public long uid = 0; // 유저 uid - 길드원 상대 uid
		public long joinedTime = 0;
		public long lastInteractionTime = -1; // 마지막 로그인 시간.
		public long clearTime = 0;

		public long lastCachedTime = 0;

		public void showData()
		{
		}
		/// <summary>
		/// Fields other than the role are overwritten on every call with whatever the GetX helpers
		/// return for each key.
		/// </summary>
		public void loadFromDictionary(
			Dictionary<string, object> dic)
		{
			nickName = dic.GetString("nick");
			level = dic.GetInt("level");
			trophy = dic.GetInt("trophy");
			uid = dic.GetLong("uid");
			
			lastInteractionTime = dic.GetLong("last_interaction_ts");
			
			isDummy = dic.GetBool("is_dummy");
			guildUid = dic.GetLong("guild_uid");
			guildName = dic.GetString("guild_name");
			guildIconName = dic.GetString("guild_symbol");
			isRepaired = dic.GetBool("is_guildhall_ready");
			// Guarding with ContainsKey means a payload without "guild_role" leaves the previous
			// _roleType in place instead of resetting it.
			if (dic.ContainsKey("guild_role"))
			{
				guildStatus = dic.GetString("guild_role");
			}
		} // guild info

	} // GuildUserInfo

    /// <summary>
    /// One row of the daily ranking reward table: a rank band from rankFirst to rankLast and its
    /// reward.
    /// </summary>
    public class DailyRankingReward
    {
		public int rankFirst { get; private set; }
		public int rankLast { get; private set; }
		public string reward { get; private set; }
		public DailyPlunderRewardType rewardType { get; private set; }
		public int count { get; private set; }
	
		/// <summary>
		/// The argument is the CSV text itself, since GuildTable passes the asset's text. Keys are
		/// running numbers of kept rows, so they stay consecutive when blank rows are skipped: data
		/// rows 1, 2 and 4 with row 3 blank give keys "1", "2" and "3".
		/// </summary>
		public static Dictionary<string, DailyRankingReward> Parse(string tableName)
		{
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			Dictionary<string, DailyRankingReward> dicDailyRankingReward = new Dictionary<string, DailyRankingReward>(table.rowCount);

			int recordIndex = 0;
			int rankFirstIndex = table.GetKeyIndex("rankFirst");
			int rankLastIndex = table.GetKeyIndex("rankLast");
			int rewardTypeIndex = table.GetKeyIndex("rewardType");
			int rewardIndex = table.GetKeyIndex("reward");
			int countIndex = table.GetKeyIndex("count");
			

			// Row 0 is the header that GetKeyIndex reads, so data starts at row 1.
			for (int row = 1; row < table.Rows.Count; ++row)
			{
				DailyRankingReward dailyRankingReward = new DailyRankingReward();
				if (table.GetValue(row, 0) == string.Empty)
					continue;
				
				    ++recordIndex;
				
				    string parsedString = string.Empty;

				    parsedString = table.GetValue(row, rankFirstIndex);
				    // An empty numeric cell becomes 0, while a non-numeric cell makes
				    // Convert.ToInt32 throw FormatException and aborts the whole parse.
				    dailyRankingReward.rankFirst = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
				
				    parsedString = table.GetValue(row, rankLastIndex);
				    dailyRankingReward.rankLast = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
				
				    parsedString = table.GetValue(row, rewardTypeIndex);
				    dailyRankingReward.rewardType = DailyPlunderRewardType.NONE;
				    // Cell text is upper-cased so it can match upper-case enum member names; a
				    // name with no matching member makes Enum.Parse throw.
				    if (!string.IsNullOrEmpty(parsedString))
				        dailyRankingReward.rewardType = (DailyPlunderRewardType)Enum.Parse(typeof(DailyPlunderRewardType), parsedString.ToUpper());
				
				
				    parsedString = table.GetValue(row, rewardIndex);
				    dailyRankingReward.reward = !string.IsNullOrEmpty(parsedString) ? parsedString : string.Empty;
				
				    parsedString = table.GetValue(row, countIndex);
				    dailyRankingReward.count = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;

				    dicDailyRankingReward.Add(recordIndex.ToString(), dailyRankingReward);
			}

			return dicDailyRankingReward;
		}
    }


    /// <summary>
    /// One guild buff row for a troop type, with its stat boosts held three ways: per-stat
    /// properties, a bit mask in buffType, and buffValues holding only the stats that are set.
    /// </summary>
    public class GuildBuffTable
    {
        /// <summary>
        /// The values are distinct powers of two so they can be combined into the buffType mask.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum GuildBuffType
        {
            DMG = 1,	// 공격력. bit 0000 0001
            ATKSPD = 2,	// 공격속도. bit 0000 0010
            HP = 4, // 체력. bit 0000 0100
            MVSPD = 8	// 이동속도. bit 0000 1000
        }

        /// <summary>
        /// Only stats greater than zero get an entry, so ContainsKey tells whether a row buffs that
        /// stat.
        /// </summary>
        public Dictionary<GuildBuffType, int> buffValues = new Dictionary<GuildBuffType, int>();

        public string id { get; private set; }
        public TroopType troopType { get; set; }
        public int buffType { get; private set; }
        public int buffLevel { get; private set; }
        public int attackSpeed { get; private set; }    // 공격속도
        public int hp { get; private set; }             // 체력
        public int damage { get; private set; }         // 공격력
        public int move { get; private set; }           // 이동속도
        

		/// <summary>
		/// Works like DailyRankingReward.Parse, with the same text input and skipping of the header
		/// and blank rows, but keys each row by its id column; a repeated id makes Dictionary.Add
		/// throw.
		/// </summary>
		public static Dictionary<string, GuildBuffTable> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			Dictionary<string, GuildBuffTable> dicBuffTable = new Dictionary<string, GuildBuffTable>(table.rowCount);

			int idIndex = table.GetKeyIndex("id", true);
			int troopTypeIndex = table.GetKeyIndex("troopType", true);
			int attackSpeedIndex = table.GetKeyIndex("attackSpeed", true);
			int hpIndex = table.GetKeyIndex("hp", true);
			int damageIndex = table.GetKeyIndex("damage", true);
			int moveIndex = table.GetKeyIndex("move", true);
			int levelIndex = table.GetKeyIndex("level", true);

			for (int row = 1; row < table.Rows.Count; ++row)
			{
				GuildBuffTable data = new GuildBuffTable();
                

				data.buffValues = new Dictionary<GuildBuffType, int>();

				if (table.GetValue(row, 0) == string.Empty)
					continue;

				data.id = table.GetValue(row, idIndex);
				// Unlike the stat columns, troopType has no fallback for an empty cell: the cell
				// must name a TroopType member, matched after ToUpper.
				data.troopType = (TroopType)Enum.Parse(typeof(TroopType), table.GetValue(row, troopTypeIndex).ToUpper());
				
                string parsedString = table.GetValue(row, attackSpeedIndex);
				data.attackSpeed = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
                if (data.attackSpeed > 0)
                {
                    // Each flag is added at most once per row and the flags do not overlap, so the
                    // sum equals a bitwise OR. For example, attackSpeed 5, hp 0, damage 10 and
                    // move 0 give buffType 2 + 1 = 3 and buffValues {ATKSPD: 5, DMG: 10}.
                    data.buffType += (int)GuildBuffType.ATKSPD;
                    data.buffValues.Add(GuildBuffType.ATKSPD, data.attackSpeed);
                }
                

				parsedString = table.GetValue(row, hpIndex);
                data.hp = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
                // A value of 0 or below, whether from an empty cell or written out, leaves the
                // flag off and adds no entry.
                if (data.hp > 0)
                {
                    data.buffType += (int)GuildBuffType.HP;
                    data.buffValues.Add(GuildBuffType.HP, data.hp);
                }

				parsedString = table.GetValue(row, damageIndex);
                data.damage = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
                if (data.damage > 0)
                {
                    data.buffType += (int)GuildBuffType.DMG;
                    data.buffValues.Add(GuildBuffType.DMG, data.damage);
                }

				parsedString = table.GetValue(row, moveIndex);
                data.move = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
                if (data.move > 0)
                {
                    data.buffType += (int)GuildBuffType.MVSPD;
                    data.buffValues.Add(GuildBuffType.MVSPD, data.move);
                }
                
				parsedString = table.GetValue(row, levelIndex);
				data.buffLevel = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;

				dicBuffTable.Add(data.id, data);
			}

			return dicBuffTable;
		}
    }

    /// <summary>
    /// One row of the daily bonus table: a percentage band of held trophies and the reward for it.
    /// </summary>
    public class GuildDailyBonus
	{
		public string type { get; private set; } // 보유트로피 퍼센테이지 적용타입
        
        public int beginPercentage { get; private set; } // 보유트로피 비율 시작
        public int endPercentage { get; private set; } // 보유트로피 비율 끝
        public int reward { get; private set; } // 보상
        public string rewardName { get; private set; } // 보상 이름
        
		/// <summary>
		/// Keys each row by its type column, so each type may appear on only one row; a repeat
		/// makes Dictionary.Add throw. rewardName is kept as raw cell text.
		/// </summary>
		public static Dictionary<string, GuildDailyBonus> Parse(string tableName)
		{
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			Dictionary<string, GuildDailyBonus> dicDailyBonus = new Dictionary<string, GuildDailyBonus>(table.rowCount);

			int typeIndex = table.GetKeyIndex("type");
			int beginPercentageIndex = table.GetKeyIndex("beginPercentage");
			int endPercentageIndex = table.GetKeyIndex("endPercentage");
			int rewardIndex = table.GetKeyIndex("reward");
			int rewardNameIndex = table.GetKeyIndex("rewardName");

			for (int row = 1; row < table.Rows.Count; ++row)
			{
				GuildDailyBonus data = new GuildDailyBonus();

				if (table.GetValue(row, 0) == string.Empty)
					continue;

				data.type = table.GetValue(row, typeIndex);
                
                string parsedString = table.GetValue(row, beginPercentageIndex);
                data.beginPercentage = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;

                parsedString = table.GetValue(row, endPercentageIndex);
                data.endPercentage = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString): 0;

                parsedString = table.GetValue(row, rewardIndex);
				data.reward = !string.IsNullOrEmpty(parsedString) ? Convert.ToInt32(parsedString) : 0;
				
                data.rewardName = table.GetValue(row, rewardNameIndex);
                dicDailyBonus.Add(data.type, data);
			}

			return dicDailyBonus;
		}
    }

   
    /// <summary>
    /// Loads and holds the guild daily bonus, daily ranking reward, tournament reward and guild
    /// buff tables.
    /// </summary>
    public class GuildTable : Table
    {
		static GuildTable _instance;
        
		Dictionary<string, GuildDailyBonus> _guildDailyBonus = new Dictionary<string, GuildDailyBonus>();
		Dictionary<string, DailyRankingReward> _dailyRankingReward = new Dictionary<string, DailyRankingReward>();
		Dictionary<string, GuildBuffTable> _guildBuffTable = new Dictionary<string, GuildBuffTable>();
		/// <summary>
		/// Fetched from TableManager on first access and cached until Destroy clears it; the next
		/// access after that fetches again.
		/// </summary>
		public static GuildTable instance
		{
			get
			{
				if (_instance == null)
					_instance = TableManager.instance.GetTable<GuildTable>();
				return _instance;
			}
		}

        
		public Dictionary<string, GuildDailyBonus> guildDailyBonus => _guildDailyBonus;
		public Dictionary<string, DailyRankingReward> dailyRankingReward => _dailyRankingReward;


		/// <summary>
		/// Loads in a fixed order and stops at the first failure, so a missing daily bonus asset
		/// leaves the other three unloaded and makes Init return false.
		/// </summary>
		public override bool Init()
		{
			
			if (!LoadGuildDailyBonus())
				return false;
			if (!LoadDailyRankingReward())
			    return false;
			// Fills the static GuildTournamentRewardTable.guildTournamentReward list, not a field
			// of this table.
			if (!LoadTournamentReward())
				return false;
			if (!LoadGuildBuffTable()) 
				return false;
			return true;
		}

		public override void Destroy()
		{
			_instance = null;
		}

		
		

		/// <summary>
		/// A missing asset returns false and keeps the current dictionary, which is empty unless an
		/// earlier load succeeded. Parse errors surface as exceptions, not as false.
		/// </summary>
		public bool LoadGuildDailyBonus()
		{
			TextAsset dailyBonusAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuildDailyBonus");

			if (dailyBonusAsset == null)
				return false;
			
			_guildDailyBonus = GuildDailyBonus.Parse(dailyBonusAsset.text);
			return true;
		}
		
        
        public bool LoadDailyRankingReward()
		{
			TextAsset dailyRankingRewardAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/DailyRankingReward");

			if (dailyRankingRewardAsset == null)
				return false;

				_dailyRankingReward = DailyRankingReward.Parse(dailyRankingRewardAsset.text);
				return true;
				
		}

		public bool LoadTournamentReward()
		{
			return GuildTournamentRewardTable.Parse();
		}
		
		public bool LoadGuildBuffTable()
		{
			TextAsset buffTableAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuildBuffTable");

			if (buffTableAsset == null)
				return false;


			_guildBuffTable = GuildBuffTable.Parse(buffTableAsset.text);
			
			return true;
		}

		/// <summary>
		/// Returns null for an unknown id rather than throwing.
		/// </summary>
		public GuildBuffTable GetBuffTableFromId(string id)
		{
			if (_guildBuffTable.ContainsKey(id))
				return _guildBuffTable[id];

			return null;
		}

		/// <summary>
		/// Scans every buff row and returns matches in the dictionary's enumeration order, or an
		/// empty list when none match.
		/// </summary>
		public List<GuildBuffTable> GetBuffTablesFromTroopType(TroopType troopType)
		{
			List<GuildBuffTable> buffTables = new List<GuildBuffTable>();

			foreach(var pair in _guildBuffTable)
			{
				if (pair.Value.troopType == troopType)
					buffTables.Add(pair.Value);
			}

			return buffTables;
		}


	}//GuildTable

	/// <summary>
	/// Holds the client tournament reward values as a plain list of ints, one per table row.
	/// </summary>
	public static class GuildTournamentRewardTable
	{
		/// <summary>
		/// Static list that each successful load clears and fills again with a full set of rows.
		/// </summary>
		public static List<int> guildTournamentReward = new List<int>();

		public static bool Parse()
		{
			if (!LoadGuildTournamentRewardTable())
				return false;
			return true;
		}

		/// <summary>
		/// Unlike the other parsers, this one starts at row 0 and reads column 1 by position, with
		/// no header lookup and no skipping of blank rows, so list index i is table row i.
		/// </summary>
		public static bool LoadGuildTournamentRewardTable()
		{
			TextAsset rewardAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TournamentRewardTable_Client");

			if (rewardAsset == null)
				return false;


			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(rewardAsset.text);
			// The list is cleared only after the asset is found, so a missing asset keeps the
			// previous values.
			guildTournamentReward.Clear();
			for(int i=0; i<table.Rows.Count; ++i)
			{
				int value;
				// int.TryParse sets value to 0 when it fails, so both branches add an entry: a
				// non-numeric or empty cell adds 0 and keeps the row positions aligned.
				if (int.TryParse(table.GetValue(i, 1), out value))
				{
					guildTournamentReward.Add(value);
				} else
				{
					guildTournamentReward.Add(value);
				}
			}

			return true;
		}

	}


	/// <summary>
	/// Loads the guild war reward table and caches it behind a lazily fetched instance, in the same
	/// way as GuildTable.
	/// </summary>
	public class GuildWarRewardTable : Table
	{
		
		static GuildWarRewardTable _instace;
		Dictionary<string, GuildWarRewardTableRecord> _guildWarWinRewardList = new Dictionary<string, GuildWarRewardTableRecord>();

		public static GuildWarRewardTable instance
		{
			get
			{
				if (_instace == null)
					_instace = TableManager.instance.GetTable<GuildWarRewardTable>();
				return _instace;
			}
		}

		public Dictionary<string, GuildWarRewardTableRecord> guildWarWinRewardList => _guildWarWinRewardList;

		/// <summary>
		/// A missing asset returns false and keeps the current dictionary; otherwise the dictionary
		/// is replaced wholesale by the parsed one.
		/// </summary>
		public override bool Init()
		{
			TextAsset guildWarWinRewardTableAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuildWarRewardTable");
			if (guildWarWinRewardTableAsset == null)
				return false;


            _guildWarWinRewardList = GuildWarRewardTableRecord.Parse(guildWarWinRewardTableAsset.text);

			return true;
		}

		public override void Destroy()
		{
			_instace = null;
		}
	}

	
	/// <summary>
	/// One guild war reward row: the ticket cost of the match, whether it is the win or the loss
	/// reward, and what is given.
	/// </summary>
	public class GuildWarRewardTableRecord
	{
		public string id;		// 인덱스
		public int usedTicketCount;	// 매칭 진입비용이 되는 티켓의 수
		public bool isVictory;		// 승리보상인지(아니면 패배 보상)
		public GuildWarRewardType rewardType;   // 보상의 타입
		public string rewardValue;
		public int rewardCount;     // 보상의 수량
		public string rewardName;     // 보상의 이름

		/// <summary>
		/// Keys the result by the id column, so a repeated id makes Dictionary.Add throw. Optional
		/// fields left blank keep their defaults: false, the enum's zero value, 0, or null for
		/// rewardValue and rewardName.
		/// </summary>
		public static Dictionary<string, GuildWarRewardTableRecord> Parse(string assetCSVText)
		{
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(assetCSVText);
			if (table == null)
				return null;

		
			int idIndex = table.GetKeyIndex("id");
			int usedTicketCountIndex = table.GetKeyIndex("usedTicketCount");
			int isVictoryIndex = table.GetKeyIndex("isVictory");
			int rewardTypeIndex = table.GetKeyIndex("rewardType");
			int rewardValueIndex = table.GetKeyIndex("rewardValue");
			int rewardCountIndex = table.GetKeyIndex("rewardCount");
			int rewardNameIndex = table.GetKeyIndex("rewardName");

			
			Dictionary<string, GuildWarRewardTableRecord> outDic = new Dictionary<string, GuildWarRewardTableRecord>(table.rowCount);

			// 첫번째 row는 데이터 필드명 row이므로 넘어간다.
			for (int row = 1; row < table.Rows.Count; ++row)
			{
				if (table.GetValue(row, 0) == string.Empty)
					continue;

				// parsing
				GuildWarRewardTableRecord record = new GuildWarRewardTableRecord();

				// id
				string parsedString = table.GetValue(row, idIndex);
				// A row whose id cell is null is dropped instead of being added under a null key.
				if (parsedString == null) continue;
				
				record.id = parsedString;
				
				// usedTicketCount
				parsedString = table.GetValue(row, usedTicketCountIndex);
				// This field has no empty check: Convert.ToInt32 gives 0 for a null string but
				// throws for an empty or non-numeric one.
				record.usedTicketCount = Convert.ToInt32(parsedString);
				
				// isVictory
				parsedString = table.GetValue(row, isVictoryIndex);
				if (!string.IsNullOrEmpty(parsedString))
					record.isVictory = Convert.ToBoolean(parsedString);

				// type
				parsedString = table.GetValue(row, rewardTypeIndex);
				if (!string.IsNullOrEmpty(parsedString))
					record.rewardType = (GuildWarRewardType)Enum.Parse(typeof(GuildWarRewardType), parsedString.ToUpper());

				// rewardValue
				parsedString = table.GetValue(row, rewardValueIndex);
				if (!string.IsNullOrEmpty(parsedString))
					record.rewardValue = parsedString;

				// rewardCount
				parsedString = table.GetValue(row, rewardCountIndex);
				if (!string.IsNullOrEmpty(parsedString))
					record.rewardCount = Convert.ToInt32(parsedString);

               // rewardName
                parsedString = table.GetValue(row, rewardNameIndex);
                if (!string.IsNullOrEmpty(parsedString))
                    record.rewardName = LocalizationSystem.LocalizationTable.instance.GetString(parsedString);
                
				// id 필드의 값을 key로 한다
				outDic.Add(record.id, record);
			}

			return outDic;
		}
	}
}//Player.Guild
