/*
 * Turns hero quest table text into HeroQuestInfoTable records keyed by quest id. Parse reads each
 * data row once and converts blank numeric cells to zero. For rows marked as conditional, it also
 * builds the slot condition list from the epic grade, normal grade and hero type columns. Rows
 * that end up with more than three conditions never reach the dictionary. Each record loads its
 * icon texture lazily, from its icon name, the first time questImage is read.
 */
namespace Player.HeroQuest
{
    using System.Collections.Generic;
    using UnityEngine;
    using LocalizationSystem;
    using RenriVo.AssistantSystem.J.JInOut;
    using RenriVo.Manager;

    public class HeroQuestInfoTable
    {
        public string id;
        /// <summary>
        /// Filled from the questSubId column; there is no sortingOrder column.
        /// </summary>
        public int sortingOrder;
        public HeroQuestType questType;
        public int grade;
        public int requiredHeroShipLevel;
        /// <summary>
        /// True only when the condition cell equals "condition", ignoring case. Only then are the
        /// grade and hero type fields below read from the table.
        /// </summary>
        public bool isConditional;

        public int heroSlotCount;

        //Normal Type
        public int minHeroGrade;
        /// <summary>
        /// When minHeroGrade (read from the overNormalHeroGrade column) is nonzero, this many
        /// NORMAL_GRADE entries go into heroQuestConditionList.
        /// </summary>
        public int normalHeroCount;

        //Epic Type
        public int minEpicHeroGrade;
        /// <summary>
        /// When minEpicHeroGrade (read from the overEpicHeroGrade column) is nonzero, this many
        /// EPIC_GRADE entries go into heroQuestConditionList.
        /// </summary>
        public int epicHeroCount;


        /// <summary>
        /// Duration in milliseconds, because Parse multiplies the cell value by 60000.
        /// </summary>
        public long time;
        public string questTitle;
        public string questDesc;
        private Texture2D _questImage;
        /// <summary>
        /// Holds one entry per required hero, so a type with count 2 appears twice.
        /// </summary>
        public List<RequiredHeroType> requiredHeroTypes = new List<RequiredHeroType>();
        /// <summary>
        /// Ordered as epic grade entries, then normal grade entries, then hero type entries. A
        /// record kept by Parse has at most three.
        /// </summary>
        public List<HeroQuestConditionType> heroQuestConditionList = new List<HeroQuestConditionType>();

        /// <summary>
        /// 퀘스트 배경
        /// </summary>
        public Texture2D questTexture
        {
            get;
            set;
        }

        /// <summary>
        /// Icon asset name taken from the iconImage column; questImage builds its resource path
        /// from it.
        /// </summary>
        public string questTextureName
        {
            private set;
            get;
        }

        public Texture2D questImage
        {
            get
            {
                // Cached after the first successful load. If the load returns null, the lookup is
                // repeated on the next read.
                if (_questImage == null)
                {
                    string texturePath = "GUIImages/HeroShip/" + questTextureName;

                    _questImage = ResourceManager.instance.LoadResource<Texture2D>(texturePath);
                }

                return _questImage;
            }
        }

        /// <summary>
        /// The argument is handed to the Table constructor as its source. HeroQuestTable.Init
        /// passes the full text of the loaded asset here, not a name.
        /// </summary>
        public static Dictionary<string, HeroQuestInfoTable> Parse(string tableName)
        {
            Table table = new Table(tableName);

            Dictionary<string, HeroQuestInfoTable> tables = new Dictionary<string, HeroQuestInfoTable>(table.rowCount);

            // Each column index is resolved by header name once, before the row loop.
            int id = table.GetKeyIndex("id", true);
            int questSubId = table.GetKeyIndex("questSubId", true);
            int questType = table.GetKeyIndex("questType", true);
            int grade = table.GetKeyIndex("grade", true);
            int requiredHeroShipLevel = table.GetKeyIndex("requiredHeroShipLevel", true);
            int condition = table.GetKeyIndex("condition", true);
            int heroSlotCount = table.GetKeyIndex("heroSlotCount", true);
            int heroType1 = table.GetKeyIndex("heroType1", true);
            int heroType1Count = table.GetKeyIndex("heroType1Count", true);
            int heroType2 = table.GetKeyIndex("heroType2", true);
            int heroType2Count = table.GetKeyIndex("heroType2Count", true);
            int heroType3 = table.GetKeyIndex("heroType3", true);
            int heroType3Count = table.GetKeyIndex("heroType3Count", true);
            int overNormalHeroGrade = table.GetKeyIndex("overNormalHeroGrade", true);
            int normalHeroCount = table.GetKeyIndex("normalHeroCount", true);
            int overEpicHeroGrade = table.GetKeyIndex("overEpicHeroGrade", true);
            int epicHeroCount = table.GetKeyIndex("epicHeroCount", true);
            int time = table.GetKeyIndex("time", true);
            int questTitle = table.GetKeyIndex("questTitle", true);
            int questDesc = table.GetKeyIndex("questDesc", true);
            int iconImage = table.GetKeyIndex("iconImage", true);

            // Reading starts at row 1, so row 0 is never turned into a record. A row whose first
            // cell is empty is skipped.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                HeroQuestInfoTable data = new HeroQuestInfoTable();

                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                data.id = table.GetValue(i, id);
                data.questTextureName = table.GetValue(i, iconImage);

                string value = table.GetValue(i, questSubId);
                // A blank numeric cell becomes 0. Text that is not a number makes Convert.ToInt32
                // throw, which ends the whole parse.
                data.sortingOrder = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);
                value = table.GetValue(i, questType);
                data.questType = (HeroQuestType)(string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value));
                value = table.GetValue(i, grade);
                data.grade = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);
                value = table.GetValue(i, requiredHeroShipLevel);
                data.requiredHeroShipLevel = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);
                value = table.GetValue(i, heroSlotCount);
                data.heroSlotCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = table.GetValue(i, condition);
                data.isConditional = string.IsNullOrEmpty(value) ? false : value.ToLower().Equals("condition");

                data.requiredHeroTypes.Clear();
                data.heroQuestConditionList.Clear();

                // Only conditional rows read the grade and hero type columns. Other rows keep
                // zeros and empty lists.
                if (data.isConditional)
                {
                    value = table.GetValue(i, overEpicHeroGrade);
                    data.minEpicHeroGrade = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    value = table.GetValue(i, epicHeroCount);
                    data.epicHeroCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    // A zero minimum grade adds no epic conditions, even when epicHeroCount is
                    // set.
                    if (data.minEpicHeroGrade != 0)
                    {
                        for (int j = 0; j < data.epicHeroCount; j++)
                        {
                            data.heroQuestConditionList.Add(HeroQuestConditionType.EPIC_GRADE);
                        }
                    }

                    value = table.GetValue(i, overNormalHeroGrade);
                    data.minHeroGrade = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    value = table.GetValue(i, normalHeroCount);
                    data.normalHeroCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    if (data.minHeroGrade != 0)
                    {
                        for (int j = 0; j < data.normalHeroCount; j++)
                        {
                            data.heroQuestConditionList.Add(HeroQuestConditionType.NORMAL_GRADE);
                        }
                    }

                    int countHeroTypeCondition = 0;

                    value = table.GetValue(i, heroType1);
                    // Hero type cells hold enum member names, and Enum.Parse throws on a name that
                    // does not match. A blank cell becomes enum value 0.
                    RequiredHeroType reqHero = (RequiredHeroType)(string.IsNullOrEmpty(value) ? 0 : System.Enum.Parse(typeof(RequiredHeroType), value));
                    value = table.GetValue(i, heroType1Count);
                    int heroCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    // Each type column adds heroCount copies of its type, so the three columns
                    // fill requiredHeroTypes in column order.
                    if (reqHero != RequiredHeroType.NONE)
                    {
                        for (int j = 0; j < heroCount; j++)
                        {
                            data.requiredHeroTypes.Add(reqHero);
                        }

                        countHeroTypeCondition += heroCount;
                    }

                    value = table.GetValue(i, heroType2);
                    reqHero = (RequiredHeroType)(string.IsNullOrEmpty(value) ? 0 : System.Enum.Parse(typeof(RequiredHeroType), value));
                    value = table.GetValue(i, heroType2Count);
                    heroCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    if (reqHero != RequiredHeroType.NONE)
                    {
                        for (int j = 0; j < heroCount; j++)
                        {
                            data.requiredHeroTypes.Add(reqHero);
                        }

                        countHeroTypeCondition += heroCount;
                    }

                    value = table.GetValue(i, heroType3);
                    reqHero = (RequiredHeroType)(string.IsNullOrEmpty(value) ? 0 : System.Enum.Parse(typeof(RequiredHeroType), value));
                    value = table.GetValue(i, heroType3Count);
                    heroCount = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    if (reqHero != RequiredHeroType.NONE)
                    {
                        for (int j = 0; j < heroCount; j++)
                        {
                            data.requiredHeroTypes.Add(reqHero);
                        }

                        countHeroTypeCondition += heroCount;
                    }

                    // Adds one HERO_TYPE condition per required hero, matching the total appended
                    // above.
                    if (data.requiredHeroTypes.Count > 0)
                    {
                        for (int j = 0; j < countHeroTypeCondition; j++)
                        {
                            data.heroQuestConditionList.Add(HeroQuestConditionType.HERO_TYPE);
                        }
                    }

                    // Example: 2 epic plus 1 normal gives 3 conditions, so the row is kept. Adding
                    // a hero type with count 1 makes 4, and the row is dropped without reaching
                    // the dictionary.
                    if (data.heroQuestConditionList.Count > 3)
                        continue;
                }

                value = table.GetValue(i, time);
                // Example: a cell of 5 gives 5 * 60 * 1000 = 300000.
                data.time = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt64(value) * 60 * 1000;
                value = table.GetValue(i, questTitle);
                // Title and description cells are localization keys, resolved once at parse time
                // through LocalizationTable.
                data.questTitle = string.IsNullOrEmpty(value) ? string.Empty : LocalizationTable.instance.GetString(value);
                value = table.GetValue(i, questDesc);
                data.questDesc = string.IsNullOrEmpty(value) ? string.Empty : LocalizationTable.instance.GetString(value);

                // Dictionary.Add throws on a duplicate quest id.
                tables.Add(data.id, data);
            }

            return tables;
        }
    }
}//end of namespace
