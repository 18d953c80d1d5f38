/*
 * Holds the parsed hint entries in a table object obtained from TableManager and cached in a
 * static field. Init loads the "Table/HintInfoTable" text asset and hands its text, not a name, to
 * HintInfoTable.Parse.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Hint
{
	public class HintTable : Table
	{
		#region Variables
		private static HintTable _instance = null;
		private Dictionary<string, HintInfoTable> _hintInfoTables = new Dictionary<string, HintInfoTable>();
		#endregion Variables

		#region Properties
		public static HintTable instance
		{
			get
			{
				if (_instance == null)
				{
					// The instance is fetched lazily from TableManager on first access, and again
					// after Destroy clears it.
					_instance = TableManager.instance.GetTable<HintTable>();
				}
				return _instance;
			}
		}

		public Dictionary<string, HintInfoTable> hintInfoTables { get { return _hintInfoTables; } }
		#endregion Properties

		#region Methods
		#region override Methods
		public override bool Init()
		{
			TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HintInfoTable");
			// Returning false leaves _hintInfoTables as the empty dictionary from its initializer.
			if (textAsset == null)
				return false;
			_hintInfoTables = HintInfoTable.Parse(textAsset.text);
			return true;
		}
		public override void Destroy()
		{
			_instance = null;
		}
		#endregion override Methods

		#region Hint Methods
		public HintInfoTable GetHintInfoTable(string tableId)
		{
			// A null, empty or unknown id returns null.
			if(!string.IsNullOrEmpty(tableId) && _hintInfoTables.ContainsKey(tableId))
			{
				return _hintInfoTables[tableId];
			}
			return null;
		}
		#endregion Hint Methods
		#endregion Methods
	}
}
