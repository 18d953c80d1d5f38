/*
 * Loads the three VIP text tables through ResourceManager, parses them, and answers grade lookups
 * for VipData and other callers. The instance property fetches the table from TableManager the
 * first time it is needed, and Destroy clears it so the next access fetches it again. The
 * dictionaries start empty, so every lookup returns null or 0 until Init has filled them.
 */
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.Manager;

using UnityEngine;

namespace Player.Vip
{
	public class VipTable : RenriVo.Base.Table
	{
		private static VipTable _instance;
		private Dictionary<string, VipPointTable> _vipPointTables = new Dictionary<string, VipPointTable>();
		private Dictionary<string, VipFirstRewardTable> _vipFirstRewardTables = new Dictionary<string, VipFirstRewardTable>();
		private Dictionary<string, VipRewardTable> _vipRewardTables = new Dictionary<string, VipRewardTable>();

		public VipTable() { }

		public static VipTable instance
		{
			get
			{
				// Lazy fetch: TableManager is asked only while no instance is cached.
				if (_instance == null)
					_instance = TableManager.instance.GetTable<VipTable>();

				return _instance;
			}
		}

		public Dictionary<string, VipPointTable> vipPointTables { get { return _vipPointTables; } }
		public Dictionary<string, VipFirstRewardTable> vipFirstRewardTables { get { return _vipFirstRewardTables; } }
		public Dictionary<string, VipRewardTable> vipRewardTables { get { return _vipRewardTables; } }

		public int VipGradeMax { get; private set; }

		public override bool Init()
		{
			var table = ResourceManager.instance.LoadResource<TextAsset>("Table/VipPointTable");
			// Init stops at the first missing asset and returns false, so the tables after it stay
			// as they were and VipGradeMax is not set.
			if (table == null) return false;

			_vipPointTables = VipPointTable.Parse(table.text);

			var table2 = ResourceManager.instance.LoadResource<TextAsset>("Table/VipFirstReward");
			if (table2 == null) return false;

			_vipFirstRewardTables = VipFirstRewardTable.Parse(table2.text);

			var table3 = ResourceManager.instance.LoadResource<TextAsset>("Table/VipRewardTable");
			if (table3 == null) return false;

			_vipRewardTables = VipRewardTable.Parse(table3.text);

			//VipPointTable 내 Grade 최고값
			int gradeMax = 0;
			// Takes the largest grade field rather than the count: grades 1 to 10 give 10, and an
			// empty point table leaves 0.
			foreach (var item in _vipPointTables.Values)
			{
				if (gradeMax < item.grade)
					gradeMax = item.grade;
			}
			VipGradeMax = gradeMax;

			return true;
		}

		public override void Destroy()
		{
			_instance = null;
		}

		//Vip Point Table Api
		public VipPointTable GetVipPointTableByGrade(int grade)
		{
			// A linear search on the grade field, not on the id or the position; it returns the
			// first match or null.
			foreach (var item in _vipPointTables)
			{
				if (item.Value.grade == grade)
				{
					return item.Value;
				}
			}
			return null;
		}

		public VipFirstRewardTable GetVipFirstRewardTable(int grade)
		{
			// Chosen by position, not by grade field: grade 1 is the first entry in enumeration
			// order and grade 3 the third. Grade 0, or any grade past Count, gives null.
			if (grade - 1 >= 0 && grade - 1 < _vipFirstRewardTables.Count)
			{
				return _vipFirstRewardTables.ElementAt(grade - 1).Value;
			}

			return null;
		}

		public VipRewardTable GetVipRewardTable(int grade)
		{
			// Also by position, with grade 1 at index 0, and Values is copied to a new list on
			// each call. Grade 0 gives null, so VipData, which asks for grade 0 while VIP effects
			// are off, caches no record and its bonuses read 0.
			if (grade > 0 && _vipRewardTables.Values.Count > grade - 1)
			{
				return _vipRewardTables.Values.ToList()[grade - 1];
			}
			return null;
		}

		public bool IsMaxGrade(int vipGrade)
		{
			// Exact equality with the highest grade number found in the point table during Init.
			return VipGradeMax == vipGrade;
		}

		public float GetHavestBonusPercent(int vipGrade)
		{
			var vipTable = GetVipRewardTable(vipGrade);
			if (vipTable == null)
				return 0f;

			// Returns the fraction as stored, for example 0.15 for a cell of 15; 0 when the grade
			// has no record.
			return vipTable.harvestBonus;
		}

		public int GetMultiSearchCost(int vipGrade)
		{
			var vipTable = GetVipRewardTable(vipGrade);
			if (vipTable == null)
				return 0;

			// Returns the table's discount value as stored, or 0 when the grade has no record.
			return vipTable.multiSearchCostDiscount;
		}
	}
}
