/*
 * Maps guild logo ids to resource paths read from a text table. Each entry loads its texture from
 * that path on first use.
 */
using System.Collections.Generic;
using Player.Social;
using UnityEngine;

namespace Player.Social
{
    public class GuildLogoTable
    {
        public string id { get; private set; }
        public string ResourcePath { get; private set; }

        private Texture2D _logoTexture;
        public Texture2D logoTexture
        {
            get
            {
                if (_logoTexture == null)
                {
                    // The path is trimmed before loading, so stray spaces in the cell do not
                    // change the lookup. A null result is not cached, so the load is retried on
                    // the next read.
                    _logoTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>(ResourcePath.Trim());
                }
                return _logoTexture;
            }
        }

        /// <summary>
        /// Skips the header row and any row whose first cell is empty. The id is stored as raw
        /// text. A repeated id makes Dictionary.Add throw, which aborts the whole parse.
        /// </summary>
        public static Dictionary<string, GuildLogoTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, GuildLogoTable> tables = new Dictionary<string, GuildLogoTable>(table.rowCount);

            int KEY_ID = table.GetKeyIndex("id", true);
            int KEY_RESOURCEPATH = table.GetKeyIndex("ResourcePath", true);

            for (int i = 1; i < table.Rows.Count; i++)
            {
                GuildLogoTable t = new GuildLogoTable();
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                t.id = table.GetValue(i, KEY_ID);
                t.ResourcePath = table.GetValue(i, KEY_RESOURCEPATH);
                tables.Add(t.id, t);
            }

            return tables;
        }

        ~GuildLogoTable()
        {
            _logoTexture = null;
        }
    }
}
