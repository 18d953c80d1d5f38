/*
 * Loads a lookup from the Table/OptimizationKeyTable text resource and answers key-to-replacement
 * queries. The instance property gets the table from TableManager once and caches it until Destroy
 * clears the cache. Init must run first, because optimizationKeyData is only created by Parse.
 */
namespace RenriVo.Base
{
    using RenriVo.AssistantSystem.J.JInOut;
    using System.Collections.Generic;
    using UnityEngine;

    public class OptimizationKeyTable : Table
    {
        private static OptimizationKeyTable _instance;

        /// <summary>
        /// Lazy lookup; after Destroy sets _instance to null, the next access asks TableManager
        /// again.
        /// </summary>
        public static OptimizationKeyTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<OptimizationKeyTable>();
                }
                return _instance;
            }
        }

        public Dictionary<string, string> optimizationKeyData { get; private set; }

        public override void Destroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Returns string.Empty for a key that has no row.
        /// </summary>
        public string GetReplaceKey(string key)
        {
            string str;
            if (optimizationKeyData.TryGetValue(key, out str))
            {
                return str;
            }
            return string.Empty;
        }

        public override bool Init()
        {
            TextAsset asset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/OptimizationKeyTable");
            this.Parse(asset.text);
            return true;
        }

        private void Parse(string tableText)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableText);
            this.optimizationKeyData = new Dictionary<string, string>(table.rowCount);
            string key = string.Empty;
            string item = string.Empty;
            int keyIndex = table.GetKeyIndex("key", true);
            int replaceKeyIndex = table.GetKeyIndex("replaceKey", true);
            // Row 0 is skipped, and so is any row whose first cell is empty.
            for (int i = 1; i < table.rowCount; i++)
            {
                if (table.GetValue(i, 0) != string.Empty)
                {
                    key = table.GetValue(i, keyIndex);
                    item = table.GetValue(i, replaceKeyIndex);
                    // On a repeated key the first row wins and later rows are dropped without
                    // error.
                    if (!this.optimizationKeyData.ContainsKey(key))
                    {
                        this.optimizationKeyData.Add(key, item);
                    }
                }
            }
        }
    }
}
