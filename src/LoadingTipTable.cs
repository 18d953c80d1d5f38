/*
 * Parses the loading-tip table into tip strings and image resource paths grouped by town hall
 * level. The getters pick one entry at random for a requested level, falling back to level 1 when
 * that level has no row. Init loads and parses the asset once, and the static instance is fetched
 * from TableManager until Destroy clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.Manager;

namespace RenriVo.Base;

public class LoadingTipTable : RenriVo.Base.Table {
    /// <summary>
    /// One TipData exists per level. Blank cells are skipped, so the two lists hold only non-empty
    /// values and can differ in length.
    /// </summary>
    public class TipData {
        public List<string> tipList = new List<string>();
        public List<string> prefabList = new List<string>();
    }

    private static LoadingTipTable _instance;

    public Dictionary<int, TipData> dicTipData = new Dictionary<int, TipData>();

    public static LoadingTipTable instance {
        get {
            if(_instance == null) {
                _instance = TableManager.instance.GetTable<LoadingTipTable>();
            }

            return _instance;
        }
    }

    public override bool Init() {
        TextAsset asset = ResourceManager.instance.LoadResource<TextAsset>("Table/LoadingTipTable");

        this.Parse(asset.text);

        return true;
    }

    public override void Destroy() {
        _instance = null;
    }

    private void Parse(string tableText) {
        AssistantSystem.J.JInOut.Table table = new AssistantSystem.J.JInOut.Table(tableText);

        int townhallLevel = 0;
        string strTip = string.Empty;
        string strPrefab = string.Empty;

        // Columns are located by header name, so their order in the asset can change. Row 0 is the
        // header, which is why the loop starts at 1.
        int colTownhallLevel = table.GetKeyIndex("TownHallLavel");
        int colTip = table.GetKeyIndex("LoadingTip");
        int colPrefab = table.GetKeyIndex("ImageResourcePath");

        for(int i = 1; i < table.rowCount; i++) {
            // A row whose first cell is empty is treated as blank and skipped.
            if(table.GetValue(i, 0) == string.Empty) {
                continue;
            }

            // A non-numeric or empty level cell makes Convert.ToInt32 throw, which stops the
            // parse.
            townhallLevel = Convert.ToInt32(table.GetValue(i, colTownhallLevel));
            strTip = table.GetValue(i, colTip);
            strPrefab = table.GetValue(i, colPrefab);

            // Rows that share a level accumulate. Three level-2 rows with tips "A", "B" and an
            // empty cell give that level the tipList ["A", "B"].
            if(dicTipData.ContainsKey(townhallLevel)) {
                if(!string.IsNullOrEmpty(strTip)) {
                    dicTipData[townhallLevel].tipList.Add(strTip);
                }

                if(!string.IsNullOrEmpty(strPrefab)) {
                    dicTipData[townhallLevel].prefabList.Add(strPrefab);
                }
            }
            else {
                TipData data = new TipData();

                if(!string.IsNullOrEmpty(strTip)) {
                    data.tipList.Add(strTip);
                }

                if(!string.IsNullOrEmpty(strPrefab)) {
                    data.prefabList.Add(strPrefab);
                }

                dicTipData.Add(townhallLevel, data);
            }
        }
    }

    /// <summary>
    /// Returns an empty string if the table or the level's tip list is empty. An unknown level falls
    /// back to 1, and a missing level 1 throws.
    /// </summary>
    public string GetRandomTip(int townhallLevel) {
        if(dicTipData.Count == 0) {
            return string.Empty;
        }

        if(!dicTipData.ContainsKey(townhallLevel)) {
            townhallLevel = 1;
        }

        if(dicTipData[townhallLevel].tipList.Count == 0) {
            return string.Empty;
        }

        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to Count
        // - 1.
        int rand = UnityEngine.Random.Range(0, dicTipData[townhallLevel].tipList.Count);

        return dicTipData[townhallLevel].tipList[rand];
    }

    public string GetRandomPrefabPath(int townhallLevel) {
        if(dicTipData.Count == 0) {
            return string.Empty;
        }

        if(!dicTipData.ContainsKey(townhallLevel)) {
            townhallLevel = 1;
        }

        // No empty-list check is made here. With no prefab paths, Range(0, 0) returns 0 and the
        // index throws. A missing level 1 also throws, as in GetRandomTip.
        int rand = UnityEngine.Random.Range(0, dicTipData[townhallLevel].prefabList.Count);

        return dicTipData[townhallLevel].prefabList[rand];
    }
}
