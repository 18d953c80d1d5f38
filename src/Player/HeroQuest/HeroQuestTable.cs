/*
 * Holds the parsed hero quest and hero quest dialog data behind a lazily fetched singleton. The
 * instance comes from TableManager on first access. Init loads and parses both table assets, and
 * Destroy clears the cached reference so the next access fetches it again. Lookups return null for
 * unknown ids rather than throwing.
 */
namespace Player.HeroQuest
{
    using System.Linq;
    using System.Collections.Generic;
    using RenriVo.Base;
    using RenriVo.Manager;
    using UnityEngine;

    public class HeroQuestTable : Table
    {
        private static HeroQuestTable _instance;
        private Dictionary<string, HeroQuestInfoTable> _heroQuestInfoTables = new Dictionary<string, HeroQuestInfoTable>();
        private Dictionary<int, HeroQuestDialogTable> _heroQuestDialogTables = new Dictionary<int, HeroQuestDialogTable>();

        public static HeroQuestTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<HeroQuestTable>();
                }

                return _instance;
            }
        }

        public Dictionary<string, HeroQuestInfoTable> heroQuestInfoTables
        {
            get
            {
                return _heroQuestInfoTables;
            }
        }

        public Dictionary<int, HeroQuestDialogTable> heroQuestDialogTables
        {
            get
            {
                return _heroQuestDialogTables;
            }
        }

        #region Override

        /// <summary>
        /// Returns false if either asset is missing. When only the dialog asset is missing, the
        /// quest dictionary has already been replaced by then.
        /// </summary>
        public override bool Init()
        {
            TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroQuestInfoTable");

            if (textAsset == null)
            {
                return false;
            }

            _heroQuestInfoTables = HeroQuestInfoTable.Parse(textAsset.text);

            TextAsset textAssetDiaglog = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroQuestDialogTable");

            if (textAssetDiaglog == null)
            {
                return false;
            }

            _heroQuestDialogTables = HeroQuestDialogTable.Parse(textAssetDiaglog.text);

            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }
        #endregion

        /// <summary>
        /// Returns null for a null, empty or unknown id.
        /// </summary>
        public HeroQuestInfoTable GetHeroQuestInfoTable(string tableId)
        {
            if (!string.IsNullOrEmpty(tableId))
            {
                if (_heroQuestInfoTables.ContainsKey(tableId))
                    return _heroQuestInfoTables[tableId];
            }

            return null;
        }

        public string GetRandomHeroDialogId()
        {
            // With int bounds, Random.Range excludes the upper bound, so the index lies in 0 to
            // Count - 1. With no dialogs it returns 0 and ElementAt throws. ElementAt walks the
            // dictionary, so the cost grows with its size.
            int randomIndex = Random.Range(0, heroQuestDialogTables.Count);

            return heroQuestDialogTables.ElementAt(randomIndex).Value.dialogId;
        }
    }
}//end of namespace
