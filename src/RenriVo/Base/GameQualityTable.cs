/*
 * Loads the graphics quality table from a text resource and keeps one record per quality, looked
 * up by type. The instance getter asks TableManager for the table once and caches it. Init loads
 * the text and hands it to Parse, which finds each flag's column by header name and reads one
 * record per non-blank row. Destroy drops the cached instance, so the next access fetches the
 * table again.
 */
namespace RenriVo.Base
{
    using RenriVo.AssistantSystem.J.JInOut;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// What each graphics quality setting turns on: one row per GameQualityType, each flag a
    /// number cell where above 0 means on.
    /// </summary>
    public class GameQualityTable : Table
    {
        /// <summary>
        /// Filled on first access and cleared by Destroy.
        /// </summary>
        private static GameQualityTable _instance;
        private Dictionary<GameQualityType, GameQuailityRecord> _records;

        public static GameQualityTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<GameQualityTable>();
                }
                return _instance;
            }
        }

        public override bool Init()
        {
            TextAsset asset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/GameQualityTable");
            if (asset == null)
            {
                // Without the resource Parse never runs, so _records stays unset.
                return false;
            }
            this.Parse(asset.text);
            return true;
        }

        public override void Destroy()
        {
            // Only the static cache is reset; the records stay on this object.
            _instance = null;
        }

        private void Parse(string text)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(text);
            int typeIndex = table.GetKeyIndex("gameQualityType", true);
            int floorIndex = table.GetKeyIndex("floor", true);
            int shadowIndex = table.GetKeyIndex("shadow", true);
            int troopIndex = table.GetKeyIndex("troop", true);
            int cloudIndex = table.GetKeyIndex("cloud", true);
            int clearHudIndex = table.GetKeyIndex("clearHud", true);
            int clearWindowPopupIndex = table.GetKeyIndex("clearWindowPopup", true);
            int transcendEffectIndex = table.GetKeyIndex("transcendEffect", true);
            int donationTroopSameTextureIndex = table.GetKeyIndex("donationTroopSameTexture", true);
            int halfIslandIndex = table.GetKeyIndex("halfIsland", true);
            int hideEagleIndex = table.GetKeyIndex("hideEagle", true);

            // rowCount only sets the starting capacity. The header row and blank rows still get no
            // record.
            _records = new Dictionary<GameQualityType, GameQuailityRecord>(table.rowCount);

            // Row 0 is the header; rows with an empty first cell are blank.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }

                GameQuailityRecord record = new GameQuailityRecord();
                // ToUpper lets a cell such as "fast" match FAST. A name that matches no
                // GameQualityType makes Enum.Parse throw.
                record.gameQualityType = (GameQualityType)Enum.Parse(typeof(GameQualityType), table.GetValue(i, typeIndex).ToUpper());
                // Each flag is on only for a positive number: "2" gives true, while "0" and "-1"
                // give false. A cell that is not a number makes Convert.ToInt32 throw.
                record.floor = Convert.ToInt32(table.GetValue(i, floorIndex)) > 0;
                record.shadow = Convert.ToInt32(table.GetValue(i, shadowIndex)) > 0;
                record.troop = Convert.ToInt32(table.GetValue(i, troopIndex)) > 0;
                record.cloud = Convert.ToInt32(table.GetValue(i, cloudIndex)) > 0;
                record.clearHud = Convert.ToInt32(table.GetValue(i, clearHudIndex)) > 0;
                record.clearWindowPopup = Convert.ToInt32(table.GetValue(i, clearWindowPopupIndex)) > 0;
                record.transcendEffect = Convert.ToInt32(table.GetValue(i, transcendEffectIndex)) > 0;
                record.donationTroopSameTexture = Convert.ToInt32(table.GetValue(i, donationTroopSameTextureIndex)) > 0;
                record.halfIsland = Convert.ToInt32(table.GetValue(i, halfIslandIndex)) > 0;
                record.hideEagle = Convert.ToInt32(table.GetValue(i, hideEagleIndex)) > 0;

                // Add throws on a repeated quality type, so each type may appear on only one row.
                _records.Add(record.gameQualityType, record);
            }
        }

        /// <summary>
        /// Null for a quality the table has no row for.
        /// </summary>
        public GameQuailityRecord GetGameQualityRecordByType(GameQualityType gameQualityType)
        {
            GameQuailityRecord record;
            // On a miss TryGetValue sets record to null, and that null is what the method returns.
            _records.TryGetValue(gameQualityType, out record);
            return record;
        }

        public class GameQuailityRecord
        {
            public GameQualityType gameQualityType;
            public bool floor;
            public bool shadow;
            public bool troop;
            public bool cloud;
            public bool clearHud;
            public bool clearWindowPopup;
            public bool transcendEffect;
            public bool donationTroopSameTexture;
            public bool halfIsland;
            public bool hideEagle;
        }
    }
}
