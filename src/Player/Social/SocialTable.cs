/*
 * Table object that, on Init, loads the league and guild logo text assets from resources and keeps
 * the parsed dictionaries. A static accessor takes the instance from the table manager and caches
 * it until Destroy clears the cache.
 */
using Player.Social;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Social
{
    public class SocialTable : RenriVo.Base.Table
    {
        private Dictionary<string, LeagueTable> _leagueTables = new Dictionary<string, LeagueTable>();
        private Dictionary<string, GuildLogoTable> _guildLogoTables = new Dictionary<string, GuildLogoTable>();
        private static SocialTable _instance;

        public Dictionary<string, LeagueTable> leagueTables { get { return _leagueTables; } }
        public Dictionary<string, GuildLogoTable> guildLogoTables { get { return _guildLogoTables; } }

        /// <summary>
        /// The manager lookup runs only while the cache is null, including after Destroy has
        /// cleared it.
        /// </summary>
        public static SocialTable instance
        {
            get
            {
                if (_instance == null)
                    _instance = RenriVo.Base.TableManager.instance.GetTable<SocialTable>();
                return _instance;
            }
        }

        /// <summary>
        /// League data loads first. If it fails, the logo table is not attempted and Init reports
        /// false.
        /// </summary>
        public override bool Init()
        {
            if (!LoadLeagueTable())
                return false;

            if (!GuildLogoResourceTable())
                return false;

            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }

        public bool LoadLeagueTable()
        {
            // A missing asset returns false and leaves the current dictionary as it is, which is
            // empty if nothing was loaded yet.
            TextAsset textAsset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>(@"Table/LeagueTable");
            if (textAsset == null)
            {
                return false;
            }

            // The asset's full text is what gets passed to Parse.
            _leagueTables = LeagueTable.Parse(textAsset.text);
            return true;
        }

        public bool GuildLogoResourceTable()
        {
            TextAsset textAsset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>(@"Table/GuildLogoPresetTable");
            if (textAsset == null)
            {
                return false;
            }

            _guildLogoTables = GuildLogoTable.Parse(textAsset.text);
            return true;
        }

        /// <summary>
        /// Returns null for an unknown id. A null id makes ContainsKey throw.
        /// </summary>
        public LeagueTable GetLeagueTable(string tableId)
        {
            if (leagueTables.ContainsKey(tableId))
            {
                return leagueTables[tableId];
            }

            return null;
        }
    }
}
