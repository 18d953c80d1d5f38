/*
 * Loads guild war reward rows from a CSV text asset into a dictionary keyed by each row's id. The
 * instance property fetches the table from TableManager on first use and caches it. Init reads the
 * asset and passes its text to GuildWarRewardTableRecord.Parse. Destroy drops the cached
 * reference, so the next access fetches the table again.
 */
using System;
using System.Collections.Generic;
using Player.Bg;
using UnityEngine;
using Player;
using Player.Guild;

public class GuildWarRewardTable : RenriVo.Base.Table
{
    private static GuildWarRewardTable _instace = null;
    private Dictionary<string, GuildWarRewardTableRecord> _guildWarWinRewardList = new Dictionary<string, GuildWarRewardTableRecord>();

    public GuildWarRewardTable() : base() { }
    
    public static GuildWarRewardTable instance
    {
        get
        {
            if (_instace == null)
                _instace = TableManager.instance.GetTable< GuildWarRewardTable >();
            return _instace;
        }
    }
    
    public Dictionary<string, GuildWarRewardTableRecord> guildWarWinRewardList { get { return _guildWarWinRewardList; } }
    
    /// <summary>
    /// Returns false when the asset can't be loaded, leaving the previous reward dictionary in
    /// place.
    /// </summary>
    public override bool Init ()
    {
        var textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuildWarRewardTable");
        if (textAsset == null)
            return false;

        _guildWarWinRewardList = GuildWarRewardTableRecord.Parse(textAsset.text);

        return true;
    }
    
    public override void Destroy ()
    {
        _instace = null;
    }
}

public class GuildWarRewardTableRecord
{
    public string id;
    public int usedTicketCount;
    public bool isVictory;
    public GuildWarRewardType rewardType;
    public string rewardValue;
    public int rewardCount;
    public string rewardName;

    public GuildWarRewardTableRecord()
    {}

    /// <summary>
    /// Row 0 is taken as the header row, so data starts at row 1. Rows whose first column is empty,
    /// or whose id cell is null, are skipped. Convert.ToInt32 gives 0 for a null ticket count and
    /// throws on non-numeric text. A duplicate id makes Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, GuildWarRewardTableRecord> Parse(string assetCSVText)
    {
        var table = new JInOut.Table(assetCSVText);
        if (table == null)
            return null;

        var KEY_id_Index = table.GetKeyIndex("id");
        var KEY_usedTicketCount_Index = table.GetKeyIndex("usedTicketCount");
        var KEY_isVictory_Index = table.GetKeyIndex("isVictory");
        var KEY_rewardType_Index = table.GetKeyIndex("rewardType");
        var KEY_rewardValue_Index = table.GetKeyIndex("rewardValue");
        var KEY_rewardCount_Index = table.GetKeyIndex("rewardCount");
        var KEY_rewardName_Index = table.GetKeyIndex("rewardName");

        var tableData = new Dictionary<string, GuildWarRewardTableRecord>(table.rowCount);
        for (int rowIndex = 1; rowIndex < table.Rows.Count; rowIndex++)
        {
            if (table.GetValue(rowIndex, 0) == string.Empty)
                continue;

            var fieldData = new GuildWarRewardTableRecord();
            
            //Required ////////////////////
            var CELL = table.GetValue(rowIndex, KEY_id_Index);
            if (CELL == null)
                continue;
            
            fieldData.id = CELL;
            CELL = table.GetValue(rowIndex, KEY_usedTicketCount_Index);
            fieldData.usedTicketCount = System.Convert.ToInt32(CELL);
            //////////////////////////////

            //Optional
            CELL = table.GetValue(rowIndex, KEY_isVictory_Index);
            if (!string.IsNullOrEmpty(CELL))
                fieldData.isVictory = System.Convert.ToBoolean(CELL);

            CELL = table.GetValue(rowIndex, KEY_rewardType_Index);
            if (!string.IsNullOrEmpty(CELL))            
                fieldData.rewardType = (GuildWarRewardType)Enum.Parse(typeof(GuildWarRewardType), CELL.ToUpper());

            CELL = table.GetValue(rowIndex, KEY_rewardValue_Index);
            if (!string.IsNullOrEmpty(CELL))
                fieldData.rewardValue = CELL;
            
            CELL = table.GetValue(rowIndex, KEY_rewardCount_Index);
            if (!string.IsNullOrEmpty(CELL))
                fieldData.rewardCount = System.Convert.ToInt32(CELL);
            
            CELL = table.GetValue(rowIndex, KEY_rewardName_Index);
            if (!string.IsNullOrEmpty(CELL))
                fieldData.rewardName = LocalizationSystem.LocalizationTable.instance.GetString(CELL);

            tableData.Add(fieldData.id, fieldData);
        }

        return tableData;
    }
}
