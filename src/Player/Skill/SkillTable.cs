/*
 * Builds one dictionary of every skill definition row, keyed by each row's id, from a set of text
 * tables. Init first fills a factory array that maps each SkillType to a Create method returning
 * the matching SkillCommonTable subclass, then calls LoadSkill once per type with a resource name.
 * LoadSkill loads the text asset under Table/, parses it into a row table and, for each data row,
 * creates an instance through that type's factory and lets it parse its own columns. The factories
 * must be registered before any LoadSkill call, and the shared instance is fetched lazily from
 * TableManager.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Manager;

namespace Player.Skill
{
	/// <summary>
	/// Loaded through TableManager; after Init, skillTableList holds the parsed rows of all skill
	/// types in one map.
	/// </summary>
	public class SkillTable : RenriVo.Base.Table
	{
		private static SkillTable			_instance;
		/// <summary>
		/// Ids must be unique across all skill files, because every type shares this map and
		/// Dictionary.Add throws on a repeated key.
		/// </summary>
		private	Dictionary<string, SkillCommonTable>	_skillTableList = new Dictionary<string, SkillCommonTable>();
		/// <summary>
		/// Indexed by (int)SkillType, so every registered type's value must be below 32.
		/// </summary>
		private CreateDelegate[] _createDelegates = new CreateDelegate[32];
		private delegate SkillCommonTable CreateDelegate(); 
		
		#region Accessors
		/// <summary>
		/// Fetched lazily from TableManager on first use, and again after Destroy clears it.
		/// </summary>
		public static SkillTable	instance {
			get {
				if (_instance == null)
				{
					_instance = TableManager.instance.GetTable<SkillTable>();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Returns the live dictionary, so changes made by callers affect every reader.
		/// </summary>
		public Dictionary<string, SkillCommonTable>	skillTableList {
			get { return _skillTableList; }
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Clears earlier rows, registers the factories, then loads each file; it returns true even
		/// when some files are missing.
		/// </summary>
		public override bool Init()
		{
			_skillTableList.Clear();
			
			// Registration must come before the LoadSkill calls, which look up the factory by
			// type.
			_createDelegates[(int)SkillType.FURYAURA]			= new CreateDelegate(SkillFuryAuraTable.Create);
			_createDelegates[(int)SkillType.STEAMPACKAURA]		= new CreateDelegate(SkillSteampackAuraTable.Create);
			_createDelegates[(int)SkillType.HEALAURA]			= new CreateDelegate(SkillHealAuraTable.Create);
			_createDelegates[(int)SkillType.SHIELDAURA]			= new CreateDelegate(SkillShieldAuraTable.Create);
			_createDelegates[(int)SkillType.STEALAURA]			= new CreateDelegate(SkillStealAuraTable.Create);
			_createDelegates[(int)SkillType.THUNDERAURA]		= new CreateDelegate(SkillThunderAuraTable.Create);
			_createDelegates[(int)SkillType.VAMPIRICAURA]		= new CreateDelegate(SkillVampiricAuraTable.Create);
			_createDelegates[(int)SkillType.RANGEAURA]			= new CreateDelegate(SkillRangeAuraTable.Create);
			_createDelegates[(int)SkillType.SUMMONTROOPAURA]	= new CreateDelegate(SkillSummonTroopAuraTable.Create);
			_createDelegates[(int)SkillType.SUICIDEBOMBAURA]	= new CreateDelegate(SkillSuicideBombAuraTable.Create);
			
			_createDelegates[(int)SkillType.RADIALHEAL]			= new CreateDelegate(SkillRadialHealTable.Create);
			_createDelegates[(int)SkillType.RADIALDAMAGEUP]		= new CreateDelegate(SkillRadialDamageUpTable.Create);
			_createDelegates[(int)SkillType.DOTDAMAGEONEFFECT]	= new CreateDelegate(SkillDotDamageOnEffectTable.Create);
			_createDelegates[(int)SkillType.RADIALFREEZE]		= new CreateDelegate(SkillRadialFreezeTable.Create);
			_createDelegates[(int)SkillType.HERODAMAGEONEFFECT]	= new CreateDelegate(SkillHeroDamageOnEffectTable.Create);
			_createDelegates[(int)SkillType.RADIALRANDOMSAMPLEDAMAGE]	= new CreateDelegate(SkillRadialRandomSampleDamageTable.Create);
			_createDelegates[(int)SkillType.RADIALRANDOMSUMMON]	= new CreateDelegate(SkillRadialRandomSummonTable.Create);
			_createDelegates[(int)SkillType.DAMAGEONEFFECT]		= new CreateDelegate(SkillDamageOnEffectTable.Create);
			_createDelegates[(int)SkillType.HERODAMAGESTRAIGHT]	= new CreateDelegate(SkillHeroDamageStraightTable.Create);
			_createDelegates[(int)SkillType.RADIALIMMORTAL]		= new CreateDelegate(SkillRadialImmortalTable.Create);
			_createDelegates[(int)SkillType.RADIALINVISIBLE]		= new CreateDelegate(SkillRadialInvisibleTable.Create);
			_createDelegates[(int)SkillType.SUMMONSTAMPEDINGBOMB]	= new CreateDelegate(SkillSummonStampedingBombTable.Create);
			_createDelegates[(int)SkillType.RADIALJUMPWALL]		= new CreateDelegate(SkillRadialJumpWallTable.Create);
			_createDelegates[(int)SkillType.RADIALCLOCKWORKBOMB]		= new CreateDelegate(SkillRadialClockworkBombTable.Create);
			_createDelegates[(int)SkillType.DAMAGEAROUNDHERO]	= new CreateDelegate(SkillDamageAroundHeroTable.Create);
			_createDelegates[(int)SkillType.BERSERKER]			= new CreateDelegate(SkillBerserkerTable.Create);
			_createDelegates[(int)SkillType.REFLECTDAMAGE]		= new CreateDelegate(SkillReflectDamageTable.Create);
			_createDelegates[(int)SkillType.RADIALSUICIDEBOMB]	= new CreateDelegate(SkillRadialSuicideBombTable.Create);
			_createDelegates[(int)SkillType.TOUGHENUP]	= new CreateDelegate(SkillToughenUpTable.Create);
			_createDelegates[(int)SkillType.PERCENTDAMAGEONEFFECT]	= new CreateDelegate(SkillPercentDamageOnEffectTable.Create);
			_createDelegates[(int)SkillType.HEROWALLBREAKONEFFECT]	= new CreateDelegate(SkillHeroWallBreakOnEffectTable.Create);
			
			// Each type is parsed with the factory stored for it, not one chosen by the resource
			// name; loading a type with no registered factory would fail on a null delegate.
			LoadSkill(SkillType.FURYAURA, "SkillFuryAuraTable");
			LoadSkill(SkillType.STEAMPACKAURA, "SkillSteampackAuraTable");
			LoadSkill(SkillType.HEALAURA, "SkillHealAuraTable");
			LoadSkill(SkillType.SHIELDAURA, "SkillShieldAuraTable");
			LoadSkill(SkillType.STEALAURA, "SkillStealAuraTable");
			LoadSkill(SkillType.THUNDERAURA, "SkillThunderAuraTable");
			LoadSkill(SkillType.VAMPIRICAURA, "SkillVampiricAuraTable");
			LoadSkill(SkillType.RANGEAURA, "SkillRangeAuraTable");
			LoadSkill(SkillType.SUMMONTROOPAURA, "SkillSummonTroopAuraTable");
			LoadSkill(SkillType.SUICIDEBOMBAURA, "SkillSuicideBombAuraTable");
			
			LoadSkill(SkillType.RADIALHEAL, "SkillRadialHealTable");
			LoadSkill(SkillType.RADIALDAMAGEUP, "SkillRadialDamageUpTable");
			LoadSkill(SkillType.DOTDAMAGEONEFFECT, "SkillDotDamageOnEffectTable");
			LoadSkill(SkillType.RADIALFREEZE, "SkillRadialFreezeTable");
			LoadSkill(SkillType.HERODAMAGEONEFFECT, "SkillHeroDamageOnEffectTable");
			
			LoadSkill(SkillType.RADIALRANDOMSAMPLEDAMAGE, "SkillRadialRandomSampleDamageTable");
			LoadSkill(SkillType.RADIALRANDOMSUMMON, "SkillRadialRandomSummonTable");
			LoadSkill(SkillType.DAMAGEONEFFECT, "SkillDamageOnEffectTable");
			LoadSkill(SkillType.HERODAMAGESTRAIGHT, "SkillHeroDamageStraightTable");
			LoadSkill(SkillType.RADIALIMMORTAL, "SkillRadialImmortalTable");
			LoadSkill(SkillType.RADIALINVISIBLE, "SkillRadialInvisibleTable");
			LoadSkill(SkillType.SUMMONSTAMPEDINGBOMB, "SkillSummonStampedingBombTable");
			
			LoadSkill(SkillType.RADIALJUMPWALL, "SkillRadialJumpWallTable");
			LoadSkill(SkillType.RADIALCLOCKWORKBOMB, "SkillRadialClockworkBombTable");
			LoadSkill(SkillType.DAMAGEAROUNDHERO, "SkillDamageAroundHeroTable");
			LoadSkill(SkillType.BERSERKER, "SkillBerserkerTable");
			
			LoadSkill(SkillType.REFLECTDAMAGE, "SkillReflectDamageTable");
			LoadSkill(SkillType.RADIALSUICIDEBOMB, "SkillRadialSuicideBombTable");
			LoadSkill(SkillType.TOUGHENUP, "SkillToughenUpTable");
			LoadSkill(SkillType.PERCENTDAMAGEONEFFECT, "SkillPercentDamageOnEffectTable");
			LoadSkill(SkillType.HEROWALLBREAKONEFFECT, "SkillHeroWallBreakOnEffectTable");
						
			return true;
		}
		
		/// <summary>
		/// Only forgets the cached instance; the parsed rows stay in this object.
		/// </summary>
		public override void Destroy()
		{
			_instance = null;
		}
		
		
		/// <summary>
		/// A missing asset returns quietly with nothing added.
		/// </summary>
		public void LoadSkill(SkillType sType, string skilTableName)
		{
			TextAsset	textAsset = GetTextAsset(skilTableName);
			
			if (textAsset == null)
				return;
			
			SkillCommonTable	temp  = null;
			RenriVo.AssistantSystem.J.JInOut.Table				table = new RenriVo.AssistantSystem.J.JInOut.Table(textAsset.text);
			
			// Starts at row 1, so row 0 is never parsed as a skill.
			for (int j = 1; j < table.Rows.Count; j++)
			{
				// Rows whose first cell is empty are skipped.
				if (table.GetValue( j, 0 ) == string.Empty)
					continue;
				
				temp = _createDelegates[(int)sType]();
				
				// Each subclass reads its own columns from row j; the id used as the key comes
				// from this parse.
				temp.Parse(table, j);
								
				// A duplicate id throws here and stops Init partway through the list.
				_skillTableList.Add(temp.id, temp);
			}
		}
		
		TextAsset GetTextAsset(string tableName)
		{
			// Loads from Table/ plus the name, e.g. Table/SkillFuryAuraTable for the first call in
			// Init.
			TextAsset	textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/" + tableName);
			
			return textAsset;
		}
		#endregion	// Public Methods
	}
}
