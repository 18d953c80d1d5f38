/*
 * Reads a mapping from key to replacement key out of a text asset and answers lookups through
 * GetReplaceKey. Init loads and parses once. The static instance comes from TableManager on first
 * access and is cleared by Destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using jsonson;

public class OptimizationKeyTable : RenriVo.Base.Table {
    private static OptimizationKeyTable _instance;

    public static OptimizationKeyTable instance {
        get {
            if(_instance == null) {
                _instance = TableManager.instance.GetTable<OptimizationKeyTable>();
            }

            return _instance;
        }
    }

    public Dictionary<string, string> optimizationKeyData { get; private set; }
    #region Functions
    public override bool Init() {
        TextAsset asset = ResourceManager.instance.LoadResource<TextAsset>("Table/OptimizationKeyTable");
        this.Parse(asset.text);
        return true;
    }

    public override void Destroy() {
        _instance = null;
    }

    private void Parse(string tableText) {
        JInOut.Table optKeyTable = new JInOut.Table(tableText);

        // The capacity is preset to rowCount, which counts the header row too.
        optimizationKeyData = new Dictionary<string, string>(optKeyTable.rowCount);

        string strKey = string.Empty;
        string strReplaceKey = string.Empty;

        int columnKey = optKeyTable.GetKeyIndex("key");
        int columnReplaceKey = optKeyTable.GetKeyIndex("replaceKey");

		// Row 0 is the header. Rows whose first cell is empty are skipped.
		for(int rowIndex = 1; rowIndex < optKeyTable.rowCount; rowIndex++) {
			if(optKeyTable.GetValue(rowIndex, 0) == string.Empty) {
				continue;
			}
			
            strKey = optKeyTable.GetValue(rowIndex, columnKey);
            strReplaceKey = optKeyTable.GetValue(rowIndex, columnReplaceKey);
            
            // The first row for a key wins, and later duplicates are ignored rather than making
            // Add throw.
            if(!optimizationKeyData.ContainsKey(strKey)) {
                optimizationKeyData.Add(strKey, strReplaceKey);
            }
        }
    }

    /// <summary>
    /// An unknown key returns an empty string, which callers cannot tell apart from a key mapped to
    /// an empty replacement. A null key makes TryGetValue throw.
    /// </summary>
    public string GetReplaceKey(string key) {
        string target;

        if(optimizationKeyData.TryGetValue(key, out target)) {
            return target;
        }

        return string.Empty;
    }
    #endregion
}
