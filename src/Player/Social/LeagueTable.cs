/*
 * Parses league rows into entries keyed by id. Each entry holds its tier, ranking and experience
 * numbers, and up to two bonuses for each of star levels 1 to 3. A row whose league name matches
 * no tier is dropped. Bonus cells that are empty or hold an unknown type are ignored.
 */
using System;
using System.Collections.Generic;

namespace Player.Social
{
    public class LeagueTable
    {
        /// <summary>
        /// Bonus type cells are matched against these names exactly, with case, by Enum.IsDefined
        /// and Enum.Parse. Renaming a member stops rows that use the old text from producing a
        /// bonus.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum LeagueBonusType
        {
            NONE,
            GOLD,
            NECTAR,
            AETHER,
        }

        /// <summary>
        /// Matched against the upper-cased league cell. NONE is the default value, and LENGTH
        /// follows the last real tier.
        /// </summary>
        public enum LeagueType
        {
            NONE,
            JUNIOR,
            SENIOR,
            MASTER,
            CAPTAIN,
            COMMANDER,
            GENERAL,
            KING,
            EMPEROR,
            DEMIGOD,
            GOD,
            LENGTH,
        }

        /// <summary>
        /// One bonus: a resource type and an amount. The amount is 0 when its value cell is empty.
        /// </summary>
        public class leagueBonusInfo
        {
            public LeagueBonusType leagueBonusType = LeagueBonusType.NONE;
            public int count = 0;
        }

        public string id { get; private set; }
        public string league { get; private set; }
        public LeagueType leagueType { get; private set; }
        public string subLeague { get; private set; }
        public int rankingPoint { get; private set; }
        public int exp { get; private set; }
        public int starLimit { get; private set; }
        public string localizationId { get; private set; }

        /// <summary>
        /// Each star list gets at most two entries, from the Bonus1 and Bonus2 column pairs of its
        /// star level. A list is empty when neither pair holds a valid type.
        /// </summary>
        public List<leagueBonusInfo> star1BonusList = new List<leagueBonusInfo>();
        public List<leagueBonusInfo> star2BonusList = new List<leagueBonusInfo>();
        public List<leagueBonusInfo> star3BonusList = new List<leagueBonusInfo>();

        /// <summary>
        /// Row 0 is treated as the header and skipped, as are rows with an empty first cell. A
        /// repeated id makes Dictionary.Add throw and ends the parse.
        /// </summary>
        public static Dictionary<string, LeagueTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, LeagueTable> tables = new Dictionary<string, LeagueTable>(table.rowCount);

            int KEY_ID = table.GetKeyIndex("id", true);
            int KEY_LEAGUE = table.GetKeyIndex("league", true);
            int KEY_SUBLEAGUE = table.GetKeyIndex("subLeague", true);
            int KEY_RANKING_POINT = table.GetKeyIndex("rankingPoint", true);
            int KEY_EXP = table.GetKeyIndex("exp", true);
            int KEY_LOCALIZATION_ID = table.GetKeyIndex("LocalizaionID", true);
            int KEY_STAR_LIMIT = table.GetKeyIndex("starLimit", true);
            int KEY_STAR1_ITEM1_TYPE = table.GetKeyIndex("star1Bonus1Type", true);
            int KEY_STAR1_ITEM1_VALUE = table.GetKeyIndex("star1Bonus1Value", true);
            int KEY_STAR1_ITEM2_TYPE = table.GetKeyIndex("star1Bonus2Type", true);
            int KEY_STAR1_ITEM2_VALUE = table.GetKeyIndex("star1Bonus2Value", true);
            int KEY_STAR2_ITEM1_TYPE = table.GetKeyIndex("star2Bonus1Type", true);
            int KEY_STAR2_ITEM1_VALUE = table.GetKeyIndex("star2Bonus1Value", true);
            int KEY_STAR2_ITEM2_TYPE = table.GetKeyIndex("star2Bonus2Type", true);
            int KEY_STAR2_ITEM2_VALUE = table.GetKeyIndex("star2Bonus2Value", true);
            int KEY_STAR3_ITEM1_TYPE = table.GetKeyIndex("star3Bonus1Type", true);
            int KEY_STAR3_ITEM1_VALUE = table.GetKeyIndex("star3Bonus1Value", true);
            int KEY_STAR3_ITEM2_TYPE = table.GetKeyIndex("star3Bonus2Type", true);
            int KEY_STAR3_ITEM2_VALUE = table.GetKeyIndex("star3Bonus2Value", true);

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                LeagueTable t = new LeagueTable();
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                t.id = table.GetValue(i, KEY_ID);
                t.league = table.GetValue(i, KEY_LEAGUE);

                // Any exception while parsing the league name skips the row, so it never reaches
                // the dictionary. "Junior" is upper-cased to JUNIOR and kept, while an unmatched
                // name is dropped. Enum.Parse also accepts numeric text, so "3" gives CAPTAIN.
                try
                {
                    t.leagueType = (LeagueType)Enum.Parse(typeof(LeagueType), t.league.ToUpper());
                }
                catch (Exception)
                {
                    continue;
                }

                t.subLeague = table.GetValue(i, KEY_SUBLEAGUE);

                var value = table.GetValue(i, KEY_RANKING_POINT);
                // Empty numeric cells become 0; non-numeric text still throws and is not caught
                // here.
                t.rankingPoint = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, KEY_EXP);
                t.exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                t.localizationId = table.GetValue(i, KEY_LOCALIZATION_ID);

                value = table.GetValue(i, KEY_STAR_LIMIT);
                t.starLimit = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                // Unlike the league name, the type text is not upper-cased. "GOLD" adds a bonus,
                // but "gold" or "1" fails IsDefined and is skipped. The value cell is read only
                // when the type is accepted.
                value = table.GetValue(i, KEY_STAR1_ITEM1_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR1_ITEM1_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star1BonusList.Add(info);
                }
                else
                {
                }

                value = table.GetValue(i, KEY_STAR1_ITEM2_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR1_ITEM2_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star1BonusList.Add(info);
                }
                else
                {
                }

                // Same pattern for star level 2, filling star2BonusList.
                value = table.GetValue(i, KEY_STAR2_ITEM1_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR2_ITEM1_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star2BonusList.Add(info);
                }
                else
                {
                }

                value = table.GetValue(i, KEY_STAR2_ITEM2_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR2_ITEM2_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star2BonusList.Add(info);
                }
                else
                {
                }

                // Same pattern for star level 3, filling star3BonusList.
                value = table.GetValue(i, KEY_STAR3_ITEM1_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR3_ITEM1_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star3BonusList.Add(info);
                }
                else
                {
                }

                value = table.GetValue(i, KEY_STAR3_ITEM2_TYPE);
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(LeagueBonusType), value))
                {
                    leagueBonusInfo info = new leagueBonusInfo();
                    info.leagueBonusType = (LeagueBonusType)Enum.Parse(typeof(LeagueBonusType), value);
                    value = table.GetValue(i, KEY_STAR3_ITEM2_VALUE);
                    info.count = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    t.star3BonusList.Add(info);
                }
                else
                {
                }

                // Only rows that passed the league check reach this point.
                tables.Add(t.id, t);
            }
            return tables;
        }
    }
}
