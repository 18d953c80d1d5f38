/*
 * Holds one row of the mission table as a mission definition: chapter, difficulty, costs, rewards,
 * localized texts and the buffs for enemies and air defense. Parse first lets MissionCommonTable
 * read its shared columns, then fills the fields declared here from the same row. Numeric cells
 * that are empty become 0, while text cells and localization keys that are empty leave the field
 * null. Parse also resolves the row's map resource through MissionTable.instance, so map resources
 * must already be loaded. The buff values are stored in SecureInt fields, and their getters report
 * 0 whenever Settings.instance.ignoreMissionDifficulty is on.
 */
using System;
using LocalizationSystem;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Base;

namespace Player.Mission
{
	/// <summary>
	/// The id used as the dictionary key by MissionTable is not declared here, so it comes from
	/// MissionCommonTable and is filled in by base.Parse.
	/// </summary>
	public class MissionInfoTable : MissionCommonTable
	{
		public MissionInfoTable ()
		{
		}
		
		public int		    chapter 		    { get; private set; }
		public int		    difficulty  		{ get; private set; }
		public string		missionResourceId  	{ get; private set; }  // 리소스 id.
		
		/// <summary>
		/// Filled in by Parse from mapResourceId; it stays null when that cell is empty. Unlike
		/// most properties here, its setter is public.
		/// </summary>
		public MissionMapResourceTable 	missionMapResourceTable { get; set; }
		public string		missionMapResourceId	{ get; private set; }

		
		public bool   		isOptional  		{ get; private set; }  // 보너스

		public string		descSubTitle		{ get; private set; }

		public string		lockedDesc			{ get; private set; }
		public string		descBefore			{ get; private set; }
		public string		descAfter			{ get; private set; }
		
		public int    		goldRequired  		{ get; private set; }  // 소지금
		public int    		nectarRequired  	{ get; private set; }  // 소지금
		
		public int    		goldReward  		{ get; private set; }  // 골드보상
		public int    		nectarReward  		{ get; private set; }  // 넥타르
		public int    		gemReward  			{ get; private set; }  // 보석
		public int    		aetherReward  		{ get; private set; }  // 에테르 보상
		public string		equipmentVoucherReward	{ get; private set; } // 장비 상자 보상
		public int			equipmentVoucherCount	{ get; private set; } // 장비 상자 보상 수
		public int    		heroExpStoneGrade1  { get; private set; }  // 영웅 경험 보상1
		public int    		heroExpStoneGrade2   { get; private set; }  // 영웅 경험 보상2
		public int    		heroExpStoneGrade3  { get; private set; }  // 영웅 경험 보상3
		public int    		heroExpStoneGrade4   { get; private set; }  // 영웅 경험 보상4
		public int    		heroExpStoneGrade5  { get; private set; }  // 영웅 경험 보상5
		public int    		heroExpStoneGrade6  { get; private set; }  // 영웅 경험 보상6
		public string		bgProductIdReward  	{ get; private set; }  // 배경 제품.
		public int    		heroExpReward  		{ get; private set; }  // 영웅 경험치
		
		/// <summary>
		/// Backing store for hpBuffRate. The getter reads it only while ignoreMissionDifficulty is
		/// off, and the setter always writes to it.
		/// </summary>
		SecureInt	_hpBuffRate = new SecureInt(false);
		/// <summary>
		/// Reads 0 whenever ignoreMissionDifficulty is on, whatever value was stored. The same rule
		/// applies to every SecureInt-backed property below.
		/// </summary>
		public int			hpBuffRate 			
		{ get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _hpBuffRate.value; } 
			set { _hpBuffRate.value = value; }
		}
		
		SecureInt	_dmgBuffRate = new SecureInt(false);
		public int 			dmgBuffRate 			
		{ get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _dmgBuffRate.value;  } 
			set { _dmgBuffRate.value = value; }
		}
		
		SecureInt	_atkIntervalBuffRate = new SecureInt(false);
		public int 			atkIntervalBuffRate 	
		{ get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _atkIntervalBuffRate.value;  } 
			set { _atkIntervalBuffRate.value = value; }
		}
		
		SecureInt	_atkRangeBuffRate = new SecureInt(false);
		public int 			atkRangeBuffRate		
		{ get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _atkRangeBuffRate.value;  } 
			set { _atkRangeBuffRate.value = value; }
		}
		
		SecureInt	_grnCount = new SecureInt(false);
		/// <summary>
		/// The enemy count is also forced to 0 under ignoreMissionDifficulty, but grnSquadId below
		/// is a plain property and is never forced.
		/// </summary>
		public int			grnCount	
		{ get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _grnCount.value;  } 
			set { _grnCount.value = value; }
		}
		
		public string		grnSquadId		{ get; private set; }  // 가드병 조 ID.
		
		SecureInt	_airDefenseDmgBuffRate = new SecureInt(false);
		public int 			airDefenseDmgBuffRate 	
		{ 
			get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _airDefenseDmgBuffRate.value;  } 
			set { _airDefenseDmgBuffRate.value = value; }
		}   // 방공시설 

		SecureInt	_airDefenseHpBuffRate = new SecureInt(false);
		public int 			airDefenseHpBuffRate 	
		{ 
			get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _airDefenseHpBuffRate.value;} 
			set { _airDefenseHpBuffRate.value = value; }
		}   // 방공시설 
		
		SecureInt	_wallBgProductTableId = new SecureInt(false);
		/// <summary>
		/// Filled from the "wallProductId" column, and it also reads 0 while
		/// ignoreMissionDifficulty is on.
		/// </summary>
		public int 			wallBgProductTableId 	
		{ 
			get { if (RenriVo.Base.Settings.instance.ignoreMissionDifficulty) return 0; return _wallBgProductTableId.value;} 
			set { _wallBgProductTableId.value = value; }
		}   // 벽 아이디.
		
		/// <summary>
		/// Returns the base type, so callers such as MissionTable.LoadMissionInfoTable cast the
		/// result back with "as".
		/// </summary>
		public static MissionCommonTable Create()
		{
			return new MissionInfoTable();
		}
		
		/// <summary>
		/// Fills this instance from one data row. Column indices are looked up again on every call,
		/// once per row.
		/// </summary>
		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			// Runs first so the shared columns, including id, are set before the fields specific
			// to this class.
			base.Parse(table,row);
			
			var chapterIndex = table.GetKeyIndex("chapter", true);
			var difficulty =  table.GetKeyIndex("difficulty", true);
			var missionResourceId = table.GetKeyIndex("missionResourceId", true);
			var goldRequired = table.GetKeyIndex("goldRequired", true);
			var nectarRequired = table.GetKeyIndex("nectarRequired", true);
			var isOptional = table.GetKeyIndex("isOptional", true);
			var goldReward = table.GetKeyIndex("goldReward", true);
			var nectarReward = table.GetKeyIndex("nectarReward", true);
			var gemReward = table.GetKeyIndex("gemReward", true);
			var aetherReward = table.GetKeyIndex("aetherReward", true);
			var equipmentVoucherReward = table.GetKeyIndex("equipmentVoucherReward", true);
			var equipmentVoucherCount = table.GetKeyIndex("equipmentVoucherCount", true);
			var heroExpStoneGrade1 = table.GetKeyIndex("heroExpStoneGrade1", true);
			var heroExpStoneGrade2 = table.GetKeyIndex("heroExpStoneGrade2", true);
			var heroExpStoneGrade3 = table.GetKeyIndex("heroExpStoneGrade3", true);
			var heroExpStoneGrade4 = table.GetKeyIndex("heroExpStoneGrade4", true);
			var heroExpStoneGrade5 = table.GetKeyIndex("heroExpStoneGrade5", true);
			var heroExpStoneGrade6 = table.GetKeyIndex("heroExpStoneGrade6", true);
			var bgProductIdReward = table.GetKeyIndex("bgProductIdReward", true);
			var heroExpReward = table.GetKeyIndex("heroExpReward", true);
			var descSubTitle = table.GetKeyIndex("descSubTitle", true);
			var lockedDesc = table.GetKeyIndex("lockedDesc", true);
			var descBefore = table.GetKeyIndex("descBefore", true);
			var descAfter = table.GetKeyIndex("descAfter", true);
			
			var hpBuffRateIndex = table.GetKeyIndex("hpBuffRate", true);
			var dmgBuffRateIndex = table.GetKeyIndex("dmgBuffRate", true);
			var atkIntervalBuffRateIndex = table.GetKeyIndex("atkIntervalBuffRate", true);
			var atkRangeBuffRateIndex = table.GetKeyIndex("atkRangeBuffRate", true);
			var grnCountIndex = table.GetKeyIndex("grnCount", true);
			var grnSquadIdIndex = table.GetKeyIndex("grnSquadId", true);
			
			var airDefenseDmgBuffRateIndex = table.GetKeyIndex("airDefenseDmgBuffRate", true);
			var airDefenseHpBuffRateIndex = table.GetKeyIndex("airDefenseHpBuffRate", true);
			var wallProductIdIndex = table.GetKeyIndex("wallProductId", true);
			
			var value = table.GetValue(row, chapterIndex);
			// Pattern used for each numeric cell: an empty cell gives 0, and a non-numeric cell
			// throws FormatException from Convert.ToInt32.
			this.chapter = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, difficulty);
			this.difficulty = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			// Looked up by column name, with false as the second argument, rather than through an
			// index resolved above.
			this.missionMapResourceId = table.GetValue(row, "mapResourceId", false);
			if (!string.IsNullOrEmpty(this.missionMapResourceId))
				this.missionMapResourceTable = MissionTable.instance.GetMissionMapResourceTable(this.missionMapResourceId);

			
			this.missionResourceId = table
				.GetValue(row, missionResourceId);
			
			value = table.GetValue(row, goldRequired);
			this.goldRequired = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, nectarRequired);
			this.nectarRequired = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, isOptional);
			// Only a case-insensitive "t" counts as true. For example, "T" gives true, while
			// "true", "1" or an empty cell give false.
			this.isOptional = !string.IsNullOrEmpty(value) ? value.ToLower().Equals("t"): false;

			value = table.GetValue(row, goldReward);
			this.goldReward = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, nectarReward);
			this.nectarReward = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, gemReward);
			this.gemReward = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			value = table.GetValue(row, aetherReward);
			this.aetherReward = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, equipmentVoucherReward);
			// The property keeps its default null when the cell is empty.
			if(!string.IsNullOrEmpty(value))
				this.equipmentVoucherReward = value;
			
			value = table.GetValue(row, equipmentVoucherCount);
			this.equipmentVoucherCount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, heroExpStoneGrade1);
			this.heroExpStoneGrade1 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, heroExpStoneGrade2);
			this.heroExpStoneGrade2 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			value = table.GetValue(row, heroExpStoneGrade3);
			this.heroExpStoneGrade3 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			value = table.GetValue(row, heroExpStoneGrade4);
			this.heroExpStoneGrade4 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			value = table.GetValue(row, heroExpStoneGrade5);
			this.heroExpStoneGrade5 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			value = table.GetValue(row, heroExpStoneGrade6);
			this.heroExpStoneGrade6 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;

			// Stored as raw text with no empty check, unlike the numeric columns.
			this.bgProductIdReward =  table.GetValue(row, bgProductIdReward);
			
			value = table.GetValue(row, heroExpReward);
			this.heroExpReward = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value): 0;
			
			value = table.GetValue(row, descSubTitle);
			// The cell holds a localization key, and the property stores the looked-up string. The
			// four description properties stay null when their cell is empty.
			if(!string.IsNullOrEmpty(value))
				this.descSubTitle = LocalizationTable.instance.GetString(value);
			
			value = table.GetValue(row, lockedDesc);
			if(!string.IsNullOrEmpty(value))
				this.lockedDesc = LocalizationTable.instance.GetString(value);
			
			value = table.GetValue(row, descBefore);
			if(!string.IsNullOrEmpty(value))
				this.descBefore = LocalizationTable.instance.GetString(value);
			
			value = table.GetValue(row, descAfter);
			if(!string.IsNullOrEmpty(value))
				this.descAfter = LocalizationTable.instance.GetString(value);

			
			//적군 버프
			
			value = table.GetValue(row, hpBuffRateIndex);
			// The value is written through the setter into SecureInt even when
			// ignoreMissionDifficulty is on; only the getter masks it.
			this.hpBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;
			
			value = table.GetValue(row, dmgBuffRateIndex);
			this.dmgBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;

			value = table.GetValue(row, atkIntervalBuffRateIndex);
			this.atkIntervalBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;

			value = table.GetValue(row, atkRangeBuffRateIndex);
			this.atkRangeBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;
			
			value = table.GetValue(row, grnCountIndex);
			this.grnCount = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;

			this.grnSquadId = table.GetValue(row, grnSquadIdIndex);
			
			//방공시설 버프

			value = table.GetValue(row, airDefenseDmgBuffRateIndex);
			this.airDefenseDmgBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;
			
			value = table.GetValue(row, airDefenseHpBuffRateIndex);
			this.airDefenseHpBuffRate = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;
			
			value = table.GetValue(row, wallProductIdIndex);
			// The cell is read from "wallProductId" but stored as the number wallBgProductTableId.
			this.wallBgProductTableId = !string.IsNullOrEmpty(value)?Convert.ToInt32(value):0;
		}
	}
}
