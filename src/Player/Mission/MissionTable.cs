/*
 * Acts as the central holder of all mission-related tables, fetched lazily from TableManager as a
 * cached instance. Init loads each table asset in a fixed order and stops with false at the first
 * asset that is missing. The map resources must be loaded before the mission info rows, because
 * MissionInfoTable.Parse resolves map resources through this instance. Lookup methods let callers
 * get a single mission, a map resource, special missions for an event, Hades mission lists and
 * garrison squads by id.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Bg;
using Player.Troop;
using RenriVo.Base;
using RenriVo.Manager;

using UnityEngine;

namespace Player.Mission
{
	public class MissionTable : RenriVo.Base.Table
	{
		static MissionTable _instance;
		/// <summary>
		/// The first access asks TableManager for the table and caches it; Destroy clears the cache
		/// so the next access fetches it again.
		/// </summary>
		public static MissionTable instance{get{if(_instance == null){_instance = TableManager.instance.GetTable<MissionTable>();}return _instance;}}
		
		Dictionary<string, MissionDefenseTable> _defenseMissionTables = new Dictionary<string, MissionDefenseTable>();
		public Dictionary<string, MissionDefenseTable> defenseMissionTables
		{
			get { return _defenseMissionTables;}	
		}
		
		Dictionary<string, MissionInfoTable> _missionInfoTables = new Dictionary<string, MissionInfoTable>();
		public Dictionary<string, MissionInfoTable> missionInfoTables { get { return _missionInfoTables;} }
		
		/// <summary>
		/// Has no public property; it is reached only through GetMissionMapResourceTable.
		/// </summary>
		Dictionary<string, MissionMapResourceTable> _missionMapResourceTables = new Dictionary<string, MissionMapResourceTable>();
		
		Dictionary<string, SpecialMissionInfoTable> _specialMissionInfoTables = new Dictionary<string, SpecialMissionInfoTable>();
		public Dictionary<string, SpecialMissionInfoTable> specialMissionInfoTables { get { return _specialMissionInfoTables;} }
		
		Dictionary<string, List<HadesMissionTable>> _hadesMissionTables = new Dictionary<string, List<HadesMissionTable>>();
		public Dictionary<string, List<HadesMissionTable>> hadesMissionTables
		{
			get { return _hadesMissionTables;}	
		}

		Dictionary<string, List<HadesMissionLineDeployTable>> _hadesMissionLineDeployTables = new Dictionary<string, List<HadesMissionLineDeployTable>>();
		public Dictionary<string, List<HadesMissionLineDeployTable>> hadesMissionLineDeployTables
		{
			get { return _hadesMissionLineDeployTables;}	
		}
		
		Dictionary<string, MissionGarrisonSquadTable> _missionGarrisonSquadTables = new Dictionary<string, MissionGarrisonSquadTable>();
		public Dictionary<string, MissionGarrisonSquadTable> missionGarrisonSquadTables
		{
			get { return _missionGarrisonSquadTables;}	
		}
		
		public MissionTable ()
		{
		}

		/// <summary>
		/// Each dictionary is replaced as soon as its asset parses. If a later asset is missing,
		/// Init returns false, and the tables loaded before it keep their new contents while the
		/// later ones keep what they held before.
		/// </summary>
		public override bool Init()
		{

			var text = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionDefenseTable");
			if (text == null)
				return false;
			
			_defenseMissionTables = MissionDefenseTable.Parse(text.text);
			
			text = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionMapResourceTable");
			if (text == null)
				return false;
			
			// Must come before LoadMissionInfoTable, since each mission row looks up its map
			// resource here.
			_missionMapResourceTables = MissionMapResourceTable.Parse(text.text);
			
			text = ResourceManager.instance.LoadResource<TextAsset>("Table/HadesMissionTable");
			if (text == null)
				return false;
			
			_hadesMissionTables = HadesMissionTable.Parse(text.text);
			
			text = ResourceManager.instance.LoadResource<TextAsset>("Table/HadesMissionLineDeployTable");
			if (text == null)
				return false;
			
			_hadesMissionLineDeployTables = HadesMissionLineDeployTable.Parse(text.text);
			
			text = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionGarrisonSquadTable");
			if (text == null)
				return false;
			
			_missionGarrisonSquadTables = MissionGarrisonSquadTable.Parse(text.text);
			
			// Mission info is loaded after every other table it depends on, followed by the
			// special missions.
			if (!LoadMissionInfoTable())
				return false;

			if (!LoadSpecialMissionInfoTable())
				return false;
			
			return true;
		}
		
		public override void Destroy()
		{
			_instance = null;
		}
		
		bool LoadMissionInfoTable()
		{
			// Cleared first, because Add would throw on ids that are already present when Init
			// runs again. If the asset is missing, the dictionary is left empty.
			_missionInfoTables.Clear();

			var text = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionTable");
			if (text == null)
				return false;

			MissionInfoTable missionInfoTable = null;

			RenriVo.AssistantSystem.J.JInOut.Table	table = new RenriVo.AssistantSystem.J.JInOut.Table(text.text); 
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				// Blank rows, those whose first column is string.Empty, are skipped before any
				// parsing.
				if (table.GetValue(i,0) == string.Empty)
					continue;
				
				missionInfoTable = MissionInfoTable.Create() as MissionInfoTable;
				missionInfoTable.Parse(table, i);
			
				// Keyed by the id that base.Parse set; a duplicate id throws ArgumentException.
				_missionInfoTables.Add(missionInfoTable.id, missionInfoTable);
			}
			return true;
		}

		bool LoadSpecialMissionInfoTable()
		{
			_specialMissionInfoTables.Clear();
			
			var text = ResourceManager.instance.LoadResource<TextAsset>("Table/SpecialMissionTable");
			if (text == null)
				return false;
			
			SpecialMissionInfoTable missionInfoTable = null;
			
			RenriVo.AssistantSystem.J.JInOut.Table	table = new RenriVo.AssistantSystem.J.JInOut.Table(text.text); 
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				if (table.GetValue(i,0) == string.Empty)
					continue;
				
				missionInfoTable = SpecialMissionInfoTable.Create() as SpecialMissionInfoTable;
				missionInfoTable.Parse(table, i);
				
				_specialMissionInfoTables.Add(missionInfoTable.id, missionInfoTable);
			}
			return true;
		}



		/// <summary>
		/// Returns null for a null or empty id, and throws KeyNotFoundException for a non-empty id
		/// that is not loaded.
		/// </summary>
		public MissionInfoTable GetMissionInfoTable(string missionInfoTableId)
		{
			if (!string.IsNullOrEmpty(missionInfoTableId))
				return _missionInfoTables[missionInfoTableId];
			else
				return null;
		}
		
		public MissionMapResourceTable GetMissionMapResourceTable(string missionMapResourceTableId)
		{
			if (!string.IsNullOrEmpty(missionMapResourceTableId))
				return _missionMapResourceTables[missionMapResourceTableId];
			else
				return null;
		}
		
		/// <summary>
		/// Scans every special mission and returns true on the first one whose missionEventId
		/// matches; a null or empty argument gives false.
		/// </summary>
		public bool IsSpecialMissionExistsForMissionEventId(string missionEventId)
		{
			if (string.IsNullOrEmpty(missionEventId))
				return false;

			foreach(var kvp in _specialMissionInfoTables)
			{
				if (missionEventId.Equals(kvp.Value.missionEventId))
					return true;
			}

			return false;
		}
		
		/// <summary>
		/// Collects every special mission for the event and sorts them by id with string
		/// comparison, not numeric order. For example, "sm10" sorts before "sm2".
		/// </summary>
		public List<SpecialMissionInfoTable> GetSpecialMissionInfoTablesByMissionEventId(string missionEventId)
		{
			List<SpecialMissionInfoTable> RtItemInfos = new List<SpecialMissionInfoTable>();
			foreach(var kvp in specialMissionInfoTables)
			{
				var info = kvp.Value;
				if(info.missionEventId == missionEventId)
				{
					RtItemInfos.Add(info);
				}
			}
			RtItemInfos.Sort(
				delegate(SpecialMissionInfoTable cmp1, SpecialMissionInfoTable cmp2) 
					{
					  return cmp1.id.CompareTo(cmp2.id);
					});
			return RtItemInfos;
		}
		
		/// <summary>
		/// Compares each key with == in a linear scan and returns the shared list itself, or null
		/// when no key matches. The two lookups below work the same way.
		/// </summary>
		public List<HadesMissionTable> GetHadesMissionTableById(string missionId)
		{
			foreach(KeyValuePair<string, List<HadesMissionTable>> indexTableWithValue in _hadesMissionTables)
			{
				if (indexTableWithValue.Key == missionId)
				{
					return indexTableWithValue.Value;
				}
			}
			
			return null;
		}
		
		public List<HadesMissionLineDeployTable> GetHadesMissionLineDeployTableById(string missionId)
		{
			foreach(KeyValuePair<string, List<HadesMissionLineDeployTable>> indexTableWithValue in _hadesMissionLineDeployTables)
			{
				if (indexTableWithValue.Key == missionId)
				{
					return indexTableWithValue.Value;
				}
			}
			
			return null;
		}
		
		public MissionGarrisonSquadTable GetMissionGarrisonSquadTableById(string squadId)
		{
			foreach(KeyValuePair<string, MissionGarrisonSquadTable> indexTableWithValue in _missionGarrisonSquadTables)
			{
				if (indexTableWithValue.Key == squadId)
				{
					return indexTableWithValue.Value;
				}
			}
			
			return null;
		}
	}
}
