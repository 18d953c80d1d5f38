/*
 * Loads hero-related data tables from text assets, keeps each as a keyed dictionary or list, and
 * answers lookups over them for the rest of the game. Init runs every loader, then links rows that
 * refer to each other: hero product rows to hero resource rows, equipment product rows to
 * equipment resource rows, collection rows to the product row at their grade's max level, and
 * type-info rows to the slot types of their equipment. Some loaders also build indexes, such as
 * per-grade experience thresholds, per-grade level-up ratios and per-type maximum levels, which
 * the numeric getters read. One shared instance is fetched lazily from the TableManager, and
 * Destroy drops it.
 */
using Player.Guardian;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Hero
{
    /// <summary>
    /// Overrides Init and Destroy from Table, and the static instance property gets the object
    /// through TableManager.instance.GetTable. Every table is held per instance; only the cached
    /// instance reference is static.
    /// </summary>
    public class HeroTable : Table
    {
        public const int EQUIPMENT_MAX_GRADE = 3;
        /// <summary>
        /// Sets how many numbered grade buckets LoadHeroLevelExpTable creates in _gradeExpDic (1
        /// through 7), matching the seven numbered grade columns read from each experience row and
        /// each hero level-up ratio row.
        /// </summary>
        public const int HERO_MAX_GRADE = 7;

        /// <summary>
        /// Keyed by the equipment product row id. After Init, each row whose resourceId is found in
        /// _heroEquipmentResourceTables also holds a reference to that resource row, which
        /// GetHeroEquipmentResourceTable(HeroTypeInfoTable, int) and the slot-type pass in Init
        /// read.
        /// </summary>
        Dictionary<string, HeroEquipmentProductTable> _heroEquipmentProductTables = new Dictionary<string, HeroEquipmentProductTable>();

        Dictionary<string, HeroEquipmentResourceTable> _heroEquipmentResourceTables = new Dictionary<string, HeroEquipmentResourceTable>();

        /// <summary>
        /// Hero resource rows by id. Init copies references from here into each HeroProductTable
        /// whose resourceID matches, and GetHeroProductTable(HeroBodyType) later reads the bone
        /// field through that link.
        /// </summary>
        Dictionary<string, HeroResourceTable> _heroResourceTables = new Dictionary<string, HeroResourceTable>();

        /// <summary>
        /// Hero product rows by id. Several rows can share a heroType, one per level, so the
        /// lookups by heroType scan the values rather than index by key.
        /// </summary>
        Dictionary<string, HeroProductTable> _heroProductTables = new Dictionary<string, HeroProductTable>();

        /// <summary>
        /// Highest level seen among product rows for each heroType, filled by LoadHeroProductTable.
        /// It is never cleared, so a second load keeps types from the first and the maximum can
        /// only grow.
        /// </summary>
        Dictionary<string, int> _heroTypeToMaxLevel = new Dictionary<string, int>();

        /// <summary>
        /// Raw experience rows. The getters do not read this directly; they read _gradeExpDic,
        /// which LoadHeroLevelExpTable builds from these rows.
        /// </summary>
        Dictionary<string, HeroLevelExpTable> _heroLevelExpTables = new Dictionary<string, HeroLevelExpTable>();

        /// <summary>
        /// Type-info rows by heroType. Init appends slot types to each row's heroEquipSlotTypeList,
        /// so these rows change after loading.
        /// </summary>
        Dictionary<string, HeroTypeInfoTable> _heroTypeInfoTables = new Dictionary<string, HeroTypeInfoTable>();

        Dictionary<string, SpecialHeroTypeInfoTable> _specialHeroTypeInfoTables = new Dictionary<string, SpecialHeroTypeInfoTable>();

        Dictionary<string, HeroEquipmentVoucherTable> _heroEquipmentVoucherTables = new Dictionary<string, HeroEquipmentVoucherTable>();

        /// <summary>
        /// Held as a list, not keyed, because Parse for this table returns a list. The public
        /// property returns this same list.
        /// </summary>
        List<HeroCombineProbabilityTable> _heroCombineProbabilityTables = new List<HeroCombineProbabilityTable>();

        Dictionary<string, HeroSummonVoucherTable> _heroSummonVoucherTables = new Dictionary<string, HeroSummonVoucherTable>();

        Dictionary<string, HeroPremiumSummonCostTable> _heroPremiumSummonCostTables = new Dictionary<string, HeroPremiumSummonCostTable>();

        Dictionary<string, HeroWingPremiumSummonCostTable> _heroWingPremiumSummonCostTables = new Dictionary<string, HeroWingPremiumSummonCostTable>();

        Dictionary<string, HeroEnchantJackpotTable> _heroEnchantJackpotTables = new Dictionary<string, HeroEnchantJackpotTable>();

        Dictionary<string, HeroEnchantCostTable> _heroEnchantCostTables = new Dictionary<string, HeroEnchantCostTable>();

        Dictionary<string, HeroTranscendCostTable> _heroTranscendCostTables = new Dictionary<string, HeroTranscendCostTable>();

        /// <summary>
        /// These properties return the live collections, so a caller that adds or removes entries
        /// changes what every other user sees. A loader that runs again swaps in a new collection,
        /// and references taken earlier keep the old data.
        /// </summary>
        public Dictionary<string, HeroEquipmentProductTable> heroEquipmentProductTables { get { return _heroEquipmentProductTables; } }

        public Dictionary<string, HeroProductTable> heroProductTables { get { return _heroProductTables; } }

        public Dictionary<string, int> heroTypeToMaxLevel { get { return _heroTypeToMaxLevel; } }

        public Dictionary<string, HeroTypeInfoTable> heroTypeInfoTables { get { return _heroTypeInfoTables; } }

        public Dictionary<string, HeroEquipmentVoucherTable> heroEquipmentVoucherTables { get { return _heroEquipmentVoucherTables; } }

        public List<HeroCombineProbabilityTable> heroCombineProbabilityTables { get { return _heroCombineProbabilityTables; } }

        public Dictionary<string, HeroPremiumSummonCostTable> heroPremiumSummonCostTables { get { return _heroPremiumSummonCostTables; } }

        public Dictionary<string, HeroWingPremiumSummonCostTable> heroWingPremiumSummonCostTables { get { return _heroWingPremiumSummonCostTables; } }

        public Dictionary<string, HeroEnchantJackpotTable> heroEnchantJackpotTables { get { return _heroEnchantJackpotTables; } }

        public Dictionary<string, HeroEnchantCostTable> heroEnchantCostTables { get { return _heroEnchantCostTables; } }

        public Dictionary<string, HeroTranscendCostTable> heroTranscendCostTables { get { return _heroTranscendCostTables; } }

        /// <summary>
        /// Unlike the other tables, this one does not start as an empty dictionary: it stays null
        /// until LoadHeroCollectionTable assigns the parse result. Init iterates it directly.
        /// </summary>
        public Dictionary<string, HeroCollectionTable> heroCollectionTables { get; private set; }

        Dictionary<string, HeroExpStoneTable> _heroExpStoneTables = new Dictionary<string, HeroExpStoneTable>();

        /// <summary>
        /// Exp stone rows by id. LoadHeroExpStoneTable also flattens them into _expStoneDic, keyed
        /// by grade, for GetExpFromExpStoneGrade.
        /// </summary>
        public Dictionary<string, HeroExpStoneTable> heroExpStoneTables { get { return _heroExpStoneTables; } }

        Dictionary<string, HeroLevelUpRatioTable> _heroLevelUpRatioTables = new Dictionary<string, HeroLevelUpRatioTable>();

        Dictionary<string, ExpStoneLevelUpRatioTable> _expStoneLevelUpRatioTables = new Dictionary<string, ExpStoneLevelUpRatioTable>();

        /// <summary>
        /// Raw ratio rows. The ratio getters read the flattened lists in _heroLevelUpRatioDic and
        /// _expStoneLevelUpRatioDic instead.
        /// </summary>
        public Dictionary<string, HeroLevelUpRatioTable> heroLevelUpRatioTables { get { return _heroLevelUpRatioTables; } }

        public Dictionary<string, ExpStoneLevelUpRatioTable> expStoneLevelUpRatioTables { get { return _expStoneLevelUpRatioTables; } }

        /// <summary>
        /// Replaced by the parse result in LoadHeroMaxLevelTable. GetHeroMaxLevel indexes its
        /// maxlevelList by grade minus one.
        /// </summary>
        HeroMaxLevelTable _heroMaxLevelTable = new HeroMaxLevelTable();

        public HeroMaxLevelTable heroMaxLevelTable { get { return _heroMaxLevelTable; } }

        Dictionary<string, GuardianSkillRuleTable> _guardianSkillRuleTable = new Dictionary<string, GuardianSkillRuleTable>();

        public Dictionary<string, GuardianSkillRuleTable> guardianSkillRuleTable { get { return _guardianSkillRuleTable; } }

        Dictionary<string, HeroRegionTutorialTable> _heroRegionTutorialTable = new Dictionary<string, HeroRegionTutorialTable>();

        public Dictionary<string, HeroRegionTutorialTable> heroRegionTutorialTable { get { return _heroRegionTutorialTable; } }

        Dictionary<string, HeroExpStoneMakeTable> _heroExpStoneMakeTable = new Dictionary<string, HeroExpStoneMakeTable>();

        public Dictionary<string, HeroExpStoneMakeTable> heroExpStoneMakeTable
        {
            get
            {
                return _heroExpStoneMakeTable;
            }
        }


        Dictionary<string, HeroEquipmentBreakdownTable> _heroEquipmentBreakdownTable = new Dictionary<string, HeroEquipmentBreakdownTable>();

        public Dictionary<string, HeroEquipmentBreakdownTable> heroEquipmentBreakdownTable
        {
            get
            {
                return _heroEquipmentBreakdownTable;
            }
        }

        Dictionary<string, HeroEquipmentUpgradeTable> _heroEquipmentUpgradeTable = new Dictionary<string, HeroEquipmentUpgradeTable>();

        public Dictionary<string, HeroEquipmentUpgradeTable> heroEquipmentUpgradeTable
        {
            get
            {
                return _heroEquipmentUpgradeTable;
            }
        }

        Dictionary<string, HeroWingStatTable> _heroWingStatTable = new Dictionary<string, HeroWingStatTable>();

        public Dictionary<string, HeroWingStatTable> heroWingStatTable
        {
            get
            {
                return _heroWingStatTable;
            }
        }

        /// <summary>
        /// Largest max value seen per wing stat flag across all wing stat rows, filled by
        /// LoadHeroWingStatTable. Rows whose group maps to StatFlag.None are left out. Like
        /// _heroTypeToMaxLevel, it is not cleared before a reload.
        /// </summary>
        Dictionary<Player.Hero.HeroWing.StatFlag, float> _wingStatToMaxValue = new Dictionary<HeroWing.StatFlag, float>();

        public Dictionary<Player.Hero.HeroWing.StatFlag, float> wingStatToMaxValue
        {
            get
            {
                return _wingStatToMaxValue;
            }
        }


        Dictionary<string, HeroWingUpgradeTable> _heroWingUpgradeTable = new Dictionary<string, HeroWingUpgradeTable>();

        public Dictionary<string, HeroWingUpgradeTable> heroWingUpgradeTable
        {
            get
            {
                return _heroWingUpgradeTable;
            }
        }

        Dictionary<string, HeroEquipmentUnequipTable> _heroEquipmentUnequipTable = new Dictionary<string, HeroEquipmentUnequipTable>();

        public Dictionary<string, HeroEquipmentUnequipTable> heroEquipmentUnequipTable
        {
            get
            {
                return _heroEquipmentUnequipTable;
            }
        }

        Dictionary<string, EmblemTable> _emblemTable = new Dictionary<string, EmblemTable>();

        public Dictionary<string, EmblemTable> emblemTable
        {
            get
            {
                return _emblemTable;
            }
        }

        Dictionary<string, HeroCombineTable> _heroCombineTable = new Dictionary<string, HeroCombineTable>();

        public Dictionary<string, HeroCombineTable> heroCombineTable
        {
            get
            {
                return _heroCombineTable;
            }
        }

        Dictionary<string, HeroEquipColorTable> _heroEquipColorTable = new Dictionary<string, HeroEquipColorTable>();

        public Dictionary<string, HeroEquipColorTable> heroEquipColorTable
        {
            get
            {
                return _heroEquipColorTable;
            }
        }

        Dictionary<string, HeroDragonChargeJackpotTable> _heroDragonChargeJackpotTable = new Dictionary<string, HeroDragonChargeJackpotTable>();

        public Dictionary<string, HeroDragonChargeJackpotTable> heroDragonChargeJackpotTable
        {
            get
            {
                return _heroDragonChargeJackpotTable;
            }
        }

        /// <summary>
        /// Exp stone grade to the experience it grants. The key is the row's grade, so two rows
        /// with the same grade make Dictionary.Add throw during loading.
        /// </summary>
        Dictionary<int, int> _expStoneDic = new Dictionary<int, int>();

        /// <summary>
        /// Target grade to a flat list of ratios, seven per source row in column order grade1
        /// through grade7. If several rows share a target grade, their blocks of seven follow one
        /// another in this list.
        /// </summary>
        Dictionary<int, List<int>> _heroLevelUpRatioDic = new Dictionary<int, List<int>>();

        /// <summary>
        /// Same layout as _heroLevelUpRatioDic but with six ratios per row, grade1 through grade6.
        /// </summary>
        Dictionary<int, List<int>> _expStoneLevelUpRatioDic = new Dictionary<int, List<int>>();

        /// <summary>
        /// Hero grade to a list of cumulative experience thresholds, one entry per experience row.
        /// Index i holds the threshold for level i + 1. Keys are 1 to HERO_MAX_GRADE plus the
        /// GENESIS grade value.
        /// </summary>
        Dictionary<int, List<int>> _gradeExpDic = new Dictionary<int, List<int>>();

        /// <summary>
        /// Cached shared instance. It is filled on first access to instance and reset by Destroy.
        /// </summary>
        static HeroTable _instance;

        public HeroTable()
        {
        }

        /// <summary>
        /// Fetches the table from TableManager on first use and caches it. After Destroy, the next
        /// access asks TableManager again instead of returning the old object.
        /// </summary>
        public static HeroTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<HeroTable>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs every loader, then the link passes below. The link passes need all tables loaded
        /// first, and the type-info pass reads links that the equipment pass sets up, so the order
        /// of the blocks after the loaders matters. Init returns true whatever the loaders
        /// returned.
        /// </summary>
        public override bool Init()
        {
            // A loader whose asset is missing returns false and keeps that table's previous
            // contents, which for most tables at first start is an empty dictionary. Its result is
            // not checked here.
            LoadHeroEquipmentResourceTable();
            LoadHeroEquipmentProductTable();
            LoadHeroResourceTable();
            LoadHeroProductTable();
            LoadHeroLevelExpTable();
            LoadHeroTypeInfoTable();
            LoadSpecialHeroTypeInfoTable();
            LoadHeroEquipmentVoucherTable();
            LoadHeroCombineProbabilityTable();
            LoadHeroPremiumSummonCostTable();
            LoadHeroWingPremiumSummonCostTable();
            LoadHeroEnchantJackpotTable();
            LoadHeroEnchantCostTable();
            LoadHeroTranscendCostTable();
            LoadHeroCollectionTable();
            LoadHeroSummonVoucherTable();
            LoadHeroExpStoneTable();
            LoadHeroLevelUpRatioTable();
            LoadExpStoneLevelUpRatioTable();
            LoadHeroMaxLevelTable();
            LoadGuardianSkillRuleTable();
            LoadHeroRegionTutorialTable();
            LoadHeroExpStoneMakeTable();
            LoadHeroEquipmentBreakdownTable();
            LoadHeroEquipmentUpgradeTable();
            LoadHeroWingStatTable();
            LoadHeroWingUpgradeTable();
            LoadHeroEquipmentUnequipTable();
            LoadEmblemTable();
            LoadHeroCombineTable();
            LoadHeroEquipColorTable();
            LoadHeroDragonChargeJackpotTable();

            // Gives each product row a direct reference to its resource row. Rows whose resourceID
            // has no match are skipped, so their heroResourceTable is not set by this pass.
            foreach (KeyValuePair<string, HeroProductTable> pair in _heroProductTables)
            {
                if (_heroResourceTables.ContainsKey(pair.Value.resourceID) == false)
                {
                    continue;
                }

                pair.Value.heroResourceTable = _heroResourceTables[pair.Value.resourceID];
            }

            // Same linking for equipment: product rows get their resource row through
            // GetHeroEquipmentResourceTable. This must run before the type-info pass below, which
            // dereferences heroEquipmentResourceTable.
            foreach (KeyValuePair<string, HeroEquipmentProductTable> pair in _heroEquipmentProductTables)
            {
                if (_heroEquipmentResourceTables.ContainsKey(pair.Value.resourceId) == false)
                {
                    continue;
                }

                pair.Value.heroEquipmentResourceTable = GetHeroEquipmentResourceTable(pair.Value.resourceId);
            }

            // For each collection row, finds a product row of the same heroType to learn its
            // grade. It then stores the product row at that grade's max level on the collection
            // row.
            foreach (KeyValuePair<string, HeroCollectionTable> pair in heroCollectionTables)
            {
                string heroType = pair.Value.heroType;

                HeroProductTable orgHeroProductTable = null;

                // The loop does not break, so the last product row of the matching type in
                // dictionary order wins. Its grade, not its level, is what matters for the
                // max-level lookup that follows.
                foreach (KeyValuePair<string, HeroProductTable> hero in _heroProductTables)
                {
                    if ( hero.Value.heroType == heroType )
                    {
                        orgHeroProductTable = hero.Value;
                    }
                }

                // Example: if the matched row has grade 3 and maxlevelList[2] is 40, this stores
                // the product row with this heroType at level 40. It stores null if no row has
                // that level.
                HeroProductTable heroMaxLevelTable = GetHeroMaxLevelProductTable(orgHeroProductTable.heroType, orgHeroProductTable.grade);

                pair.Value.SetHeroMaxLevelProductTable(heroMaxLevelTable);
            }


            // Adds one slot type per non-empty equipment list, taking the first entry of
            // heroEquipmentList2, then list 3, then list 4. heroEquipmentList1 is not consulted
            // here, so the slot list has at most three entries, in that order.
            foreach (KeyValuePair<string, HeroTypeInfoTable> pair in _heroTypeInfoTables)
            {
                HeroTypeInfoTable infoTable = pair.Value;

                if ( infoTable.heroEquipmentList2.Count > 0 )
                {
                    HeroEquipmentProductTable productTable = GetEquipmentProductTable(infoTable.heroEquipmentList2[0]);

                    infoTable.heroEquipSlotTypeList.Add(productTable.heroEquipmentResourceTable.slotType);
                }

                if (infoTable.heroEquipmentList3.Count > 0)
                {
                    HeroEquipmentProductTable productTable = GetEquipmentProductTable(infoTable.heroEquipmentList3[0]);

                    infoTable.heroEquipSlotTypeList.Add(productTable.heroEquipmentResourceTable.slotType);
                }

                if (infoTable.heroEquipmentList4.Count > 0)
                {
                    HeroEquipmentProductTable productTable = GetEquipmentProductTable(infoTable.heroEquipmentList4[0]);

                    infoTable.heroEquipSlotTypeList.Add(productTable.heroEquipmentResourceTable.slotType);
                }
            }

            return true;
        }

        /// <summary>
        /// Only clears the cached static reference. The dictionaries on this object are left as
        /// they are.
        /// </summary>
        public override void Destroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Every loader follows this pattern: load the text asset under Table/, return false if it
        /// is absent, otherwise replace the whole field with the parsed result. Some loaders then
        /// build a derived index.
        /// </summary>
        public bool LoadHeroEquipmentProductTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEquipmentProductTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroEquipmentProductTables = HeroEquipmentProductTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroEquipmentResourceTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEquipmentResourceTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroEquipmentResourceTables = HeroEquipmentResourceTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroResourceTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroResourceTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroResourceTables = HeroResourceTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroProductTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroProductTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroProductTables = HeroProductTable.Parse(txtAsset.text);

            // Keeps the highest level per heroType. Example: rows for one type at levels 1, 2 and
            // 30 leave 30 in _heroTypeToMaxLevel for that type.
            foreach (KeyValuePair<string, HeroProductTable> keyDataValuePair in _heroProductTables)
            {
                HeroProductTable table = keyDataValuePair.Value;

                if (_heroTypeToMaxLevel.ContainsKey(table.heroType))
                {
                    _heroTypeToMaxLevel[table.heroType] = Mathf.Max(_heroTypeToMaxLevel[table.heroType], table.level);
                }
                else
                {
                    _heroTypeToMaxLevel.Add(table.heroType, table.level);
                }
            }

            return true;
        }

        public bool LoadHeroLevelExpTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroLevelExpTable");
            if (txtAsset == null)
            {
                return false;
            }

            // The per-grade threshold lists are rebuilt from scratch below, so reloading this
            // table does not append to the old thresholds.
            _heroLevelExpTables = HeroLevelExpTable.Parse(txtAsset.text);

            //add data
            _gradeExpDic.Clear();
            // Makes the buckets for grades 1 to 7 before filling them, because the loop below
            // reads each bucket with the indexer and needs every key to exist.
            for (int i = 1; i <= (int)HERO_MAX_GRADE; i++)
            {
                _gradeExpDic.Add(i, new List<int>());
            }
            // The GENESIS grade gets its own bucket, filled from the grade10Exp column. It is
            // added after the numbered grades.
            _gradeExpDic.Add((int)HeroLockTable.Grade.GENESIS, new List<int>());

            // Each experience row adds one threshold to every grade's list, so all lists end up
            // the same length, equal to the number of rows. Their order follows the dictionary's
            // enumeration of the parsed rows.
            foreach (KeyValuePair<string, HeroLevelExpTable> keyValue in _heroLevelExpTables)
            {
                HeroLevelExpTable table = keyValue.Value;

                List<int> grade1Exp = _gradeExpDic[1];
                grade1Exp.Add(table.grade1Exp);

                List<int> grade2Exp = _gradeExpDic[2];
                grade2Exp.Add(table.grade2Exp);

                List<int> grade3Exp = _gradeExpDic[3];
                grade3Exp.Add(table.grade3Exp);

                List<int> grade4Exp = _gradeExpDic[4];
                grade4Exp.Add(table.grade4Exp);

                List<int> grade5Exp = _gradeExpDic[5];
                grade5Exp.Add(table.grade5Exp);

                List<int> grade6Exp = _gradeExpDic[6];
                grade6Exp.Add(table.grade6Exp);

                List<int> grade7Exp = _gradeExpDic[7];
                grade7Exp.Add(table.grade7Exp);

                List<int> grade10Exp = _gradeExpDic[(int)HeroLockTable.Grade.GENESIS];
                grade10Exp.Add(table.grade10Exp);
            }

            return true;
        }

        public bool LoadHeroTypeInfoTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroTypeInfoTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroTypeInfoTables = HeroTypeInfoTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadSpecialHeroTypeInfoTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/SpecialHeroTypeInfoTable");
            if (txtAsset == null)
            {
                return false;
            }

            _specialHeroTypeInfoTables = SpecialHeroTypeInfoTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroEquipmentVoucherTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEquipmentVoucherTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroEquipmentVoucherTables = HeroEquipmentVoucherTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroCombineProbabilityTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroCombineProbabilityTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroCombineProbabilityTables = HeroCombineProbabilityTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroPremiumSummonCostTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroPremiumSummonCostTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroPremiumSummonCostTables = HeroPremiumSummonCostTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroWingPremiumSummonCostTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroWingPremiumSummonCostTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroWingPremiumSummonCostTables = HeroWingPremiumSummonCostTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroEnchantJackpotTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEnchantJackpotTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroEnchantJackpotTables = HeroEnchantJackpotTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroEnchantCostTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEnchantCostTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroEnchantCostTables = HeroEnchantCostTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroTranscendCostTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroTranscendCostTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroTranscendCostTables = HeroTranscendCostTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroCollectionTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroCollectionTable");
            if (txtAsset == null)
            {
                return false;
            }

            // Assigns through the private setter. This is the only place in the class that sets
            // heroCollectionTables.
            this.heroCollectionTables = HeroCollectionTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroSummonVoucherTable()
        {
            TextAsset txtAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroSummonVoucherTable");
            if (txtAsset == null)
            {
                return false;
            }

            _heroSummonVoucherTables = HeroSummonVoucherTable.Parse(txtAsset.text);

            return true;
        }

        public bool LoadHeroExpStoneTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroExpStoneTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            // The grade-to-exp index is rebuilt after the parse. Each row's grade must be
            // distinct, because Dictionary.Add throws on a duplicate key.
            _heroExpStoneTables = HeroExpStoneTable.Parse(jsonTextAsset.text);

            _expStoneDic.Clear();

            foreach (KeyValuePair<string, HeroExpStoneTable> pair in this._heroExpStoneTables)
            {
                _expStoneDic.Add(pair.Value.grade, pair.Value.exp);
            }

            return true;
        }

        public bool LoadHeroLevelUpRatioTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroLevelUpRatioTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroLevelUpRatioTables = HeroLevelUpRatioTable.Parse(jsonTextAsset.text);

            // Cleared so that a reload does not add to the lists from an earlier load.
            _heroLevelUpRatioDic.Clear();

            foreach (KeyValuePair<string, HeroLevelUpRatioTable> pair in this._heroLevelUpRatioTables)
            {
                HeroLevelUpRatioTable table = pair.Value;

                // A target grade seen for the first time gets a new list. Later rows with the same
                // target grade append to it.
                if (!_heroLevelUpRatioDic.ContainsKey(table.targetGrade))
                {
                    _heroLevelUpRatioDic.Add(table.targetGrade, new List<int>());
                }

                // Pushes the seven ratio columns in grade order. getHeroLevelUpRatioFromGrade
                // reads them back by materialGrade minus one, so only the first row's block for a
                // target grade is reachable that way.
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade1Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade2Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade3Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade4Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade5Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade6Ratio);
                _heroLevelUpRatioDic[table.targetGrade].Add(table.grade7Ratio); 
            }

            return true;
        }

        public bool LoadExpStoneLevelUpRatioTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/ExpStoneLevelUpRatioTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _expStoneLevelUpRatioTables = ExpStoneLevelUpRatioTable.Parse(jsonTextAsset.text);

            _expStoneLevelUpRatioDic.Clear();

            foreach (KeyValuePair<string, ExpStoneLevelUpRatioTable> pair in this._expStoneLevelUpRatioTables)
            {
                ExpStoneLevelUpRatioTable table = pair.Value;

                if (!_expStoneLevelUpRatioDic.ContainsKey(table.targetGrade))
                {
                    _expStoneLevelUpRatioDic.Add(table.targetGrade, new List<int>());
                }

                // Six columns per row here, so valid material grades for
                // GetExpStoneLevelUpRatioFromGrade are 1 through 6 when one row exists per target
                // grade.
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade1Ratio);
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade2Ratio);
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade3Ratio);
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade4Ratio);
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade5Ratio);
                _expStoneLevelUpRatioDic[table.targetGrade].Add(table.grade6Ratio);
            }

            return true;
        }

        public bool LoadHeroMaxLevelTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroMaxLevelTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroMaxLevelTable = HeroMaxLevelTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadGuardianSkillRuleTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuardianSkillRuleTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _guardianSkillRuleTable = GuardianSkillRuleTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroRegionTutorialTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroRegionTutorialTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroRegionTutorialTable = HeroRegionTutorialTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroExpStoneMakeTable()
        {
            // The asset name is ExpStoneMakeTable, which differs from the class name. The same is
            // true for ItemBreakDownTable, ItemUpgradeTable, WingStatTable, WingUpgradeTable,
            // ItemUnequipTable, HerocombineTable and DragonChargeJackpotTable below.
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/ExpStoneMakeTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroExpStoneMakeTable = HeroExpStoneMakeTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroEquipmentBreakdownTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/ItemBreakDownTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroEquipmentBreakdownTable = HeroEquipmentBreakdownTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroEquipmentUpgradeTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/ItemUpgradeTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroEquipmentUpgradeTable = HeroEquipmentUpgradeTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroWingStatTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/WingStatTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroWingStatTable = HeroWingStatTable.Parse(jsonTextAsset.text);

            foreach( KeyValuePair<string, HeroWingStatTable> keyDataValuePair in _heroWingStatTable )
            {
                HeroWingStatTable table = keyDataValuePair.Value;

                // Maps each row's group to a stat flag through HeroWing. Rows that map to None do
                // not add to the per-flag maximum.
                HeroWing.StatFlag flag = HeroWing.GetStatFlagOnTable(table.group);
                if (flag == HeroWing.StatFlag.None)
                {
                    continue;
                }

                // Example: two rows for the same flag with max 0.5 and 1.2 leave 1.2 stored for
                // that flag.
                if (_wingStatToMaxValue.ContainsKey(flag))
                {
                    _wingStatToMaxValue[flag] = Mathf.Max(_wingStatToMaxValue[flag], table.max);
                }
                else
                {
                    _wingStatToMaxValue.Add(flag, table.max);
                }
            }

            return true;
        }

        public bool LoadHeroWingUpgradeTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/WingUpgradeTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroWingUpgradeTable = HeroWingUpgradeTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroEquipmentUnequipTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/ItemUnequipTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroEquipmentUnequipTable = HeroEquipmentUnequipTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadEmblemTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/EmblemTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _emblemTable = EmblemTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroCombineTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HerocombineTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroCombineTable = HeroCombineTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroEquipColorTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/HeroEquipColorTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroEquipColorTable = HeroEquipColorTable.Parse(jsonTextAsset.text);

            return true;
        }

        public bool LoadHeroDragonChargeJackpotTable()
        {
            TextAsset jsonTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/DragonChargeJackpotTable");
            if (jsonTextAsset == null)
            {
                return false;
            }

            _heroDragonChargeJackpotTable = HeroDragonChargeJackpotTable.Parse(jsonTextAsset.text);

            return true;
        }

        /// <summary>
        /// Direct key lookup that returns null for an unknown id. Init uses it to link equipment
        /// product rows.
        /// </summary>
        public HeroEquipmentResourceTable GetHeroEquipmentResourceTable(string id)
        {
            if (_heroEquipmentResourceTables.ContainsKey(id))
            {
                return _heroEquipmentResourceTables[id];
            }

            return null;
        }

        /// <summary>
        /// Picks a key substring from the body type, keeps only resource rows whose dictionary key
        /// contains it, then narrows them to the slots of partsType through GetParts.
        /// </summary>
        public List<HeroEquipmentResourceTable> GetHeroEquipmentResourceTableList(HeroBodyType type, HeroEquipPartsType partsType)
        {
            List<HeroEquipmentResourceTable> list = new List<HeroEquipmentResourceTable>();

            // Body types not listed in the switch keep this default substring.
            string typeStr = "_sm_";

            switch (type)
            {
                case HeroBodyType.SF:
                    typeStr = "_sf_";
                    break;
                case HeroBodyType.SM:
                    typeStr = "_sm_";
                    break;
                case HeroBodyType.ST:
                    typeStr = "_st_";
                    break;
                case HeroBodyType.SD:
                    typeStr = "_sd_";
                    break;
            }

            // The match is on the dictionary key, not on a field of the row, so the filter depends
            // on how the resource ids are spelled.
            foreach (KeyValuePair<string, HeroEquipmentResourceTable> pair in _heroEquipmentResourceTables)
            {
                if (pair.Key.Contains(typeStr))
                {
                    list.Add(pair.Value);
                }
            }

            return GetParts(list, partsType);
        }

        /// <summary>
        /// Builds a new list from the input, grouped by slot in the order of the AddParts calls for
        /// that parts type. Within a slot, the input order is kept. A parts type with no case
        /// returns an empty list.
        /// </summary>
        public List<HeroEquipmentResourceTable> GetParts(List<HeroEquipmentResourceTable> orgHeroEquipmentResourceTableList, HeroEquipPartsType partsType)
        {
            List<HeroEquipmentResourceTable> list = new List<HeroEquipmentResourceTable>();

            switch (partsType)
            {
                case HeroEquipPartsType.FACE:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.FACE);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.FACEACC);
                    break;
                case HeroEquipPartsType.HAIR:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.HAIR);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.HAIRCOLOR);
                    break;
                case HeroEquipPartsType.SKIN:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.SKINCOLOR);
                    break;
                case HeroEquipPartsType.UPPER:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.UPPER);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.UPUNDERWEAR);
                    break;
                case HeroEquipPartsType.LOWER:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.LOWER);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.LOWUNDERWEAR);
                    break;
                case HeroEquipPartsType.SHOULDER:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.SHOULDER);
                    break;
                case HeroEquipPartsType.BRACERS:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.BRACERS);
                    break;
                case HeroEquipPartsType.GLOVES:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.GLOVES);
                    break;
                case HeroEquipPartsType.GREAVES:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.GREAVES);
                    break;
                case HeroEquipPartsType.SHOES:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.SHOES);
                    break;
                case HeroEquipPartsType.WEAPON:
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.HANDITEM);
                    break;
                case HeroEquipPartsType.BACK:
                    // BACK gathers three slots, in this order: NECKLACE, RING, then BACK.
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.NECKLACE);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.RING);
                    AddParts(orgHeroEquipmentResourceTableList, list, HeroEquipSlotType.BACK);
                    break;
                // Walks every slot index below LENGTH except HAIRCOLOR and SKINCOLOR, so the
                // result is ordered by slot enum value.
                case HeroEquipPartsType.ALL:
                    {
                        for (int i = 0; i < (int)HeroEquipSlotType.LENGTH; ++i)
                        {
                            if (i == (int)HeroEquipSlotType.HAIRCOLOR || i == (int)HeroEquipSlotType.SKINCOLOR)
                            {
                                continue;
                            }
                            AddParts(orgHeroEquipmentResourceTableList, list, (HeroEquipSlotType)i);
                        }
                        break;
                    }
            }

            return list;
        }

        /// <summary>
        /// Appends every row whose slotType equals slotType to the target list. It adds nothing if
        /// none match, and it does not check for rows already in the target.
        /// </summary>
        public void AddParts(List<HeroEquipmentResourceTable> orgHeroEquipmentResourceTableList, List<HeroEquipmentResourceTable> targetHeroEquipmentResourceTableList, HeroEquipSlotType slotType)
        {
            foreach (HeroEquipmentResourceTable table in orgHeroEquipmentResourceTableList)
            {
                if (table.slotType == slotType)
                {
                    targetHeroEquipmentResourceTableList.Add(table);
                }
            }
        }

        /// <summary>
        /// Index 0 to 3 picks heroEquipmentList1 to heroEquipmentList4 and uses the first id in
        /// that list. It relies on the link Init set on the equipment product row. Any other index,
        /// or an empty list, returns null.
        /// </summary>
        public HeroEquipmentResourceTable GetHeroEquipmentResourceTable(HeroTypeInfoTable heroTypeInfoTable, int index)
        {
            HeroEquipmentResourceTable equipmentResourceTable = null;

            switch (index)
            {
                case 0:
                    if (heroTypeInfoTable.heroEquipmentList1.Count > 0)
                    {
                        equipmentResourceTable = GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable;
                    }
                    break;
                case 1:
                    if (heroTypeInfoTable.heroEquipmentList2.Count > 0)
                    {
                        equipmentResourceTable = GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable;
                    }
                    break;
                case 2:
                    if (heroTypeInfoTable.heroEquipmentList3.Count > 0)
                    {
                        equipmentResourceTable = GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable;
                    }
                    break;
                case 3:
                    if (heroTypeInfoTable.heroEquipmentList4.Count > 0)
                    {
                        equipmentResourceTable = GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable;
                    }
                    break;
            }

            return equipmentResourceTable;
        }

        /// <summary>
        /// Key lookup into the equipment product rows that returns null when the id is absent.
        /// GetHeroEquipmentProductTable below does the same lookup.
        /// </summary>
        public HeroEquipmentProductTable GetEquipmentProductTable(string id)
        {
            if (_heroEquipmentProductTables.ContainsKey(id))
            {
                return _heroEquipmentProductTables[id];
            }

            return null;
        }

        /// <summary>
        /// Writes heroType onto the shared row, so every holder of that row sees the change. It
        /// does nothing for an unknown id.
        /// </summary>
        public void SetHeroTypeInEquipmentProductTable(string equipId, string heroType)
        {
            HeroEquipmentProductTable equipmentProductTable = GetEquipmentProductTable(equipId);

            if (equipmentProductTable != null)
                equipmentProductTable.heroType = heroType;
        }

        /// <summary>
        /// Returns string.Empty, not null, for an unknown equipment id.
        /// </summary>
        public string GetHeroType(string equipId)
        {
            if (_heroEquipmentProductTables.ContainsKey(equipId))
            {
                return _heroEquipmentProductTables[equipId].heroType;
            }

            return string.Empty;
        }

        public HeroProductTable GetHeroProductTableFromId(string productTableId)
        {
            if (_heroProductTables.ContainsKey(productTableId))
            {
                return _heroProductTables[productTableId];
            }

            return null;
        }

        /// <summary>
        /// Returns the first product row of that type in dictionary order. Because product rows
        /// exist per level, this is not tied to a particular level.
        /// </summary>
        public HeroProductTable GetHeroProductTable(string heroType)
        {
            foreach (KeyValuePair<string, HeroProductTable> pair in _heroProductTables)
            {
                if (pair.Value.heroType == heroType)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// First row that matches both type and level, or null. GetHeroProductTableFromTypeAndLevel
        /// below gives the same result.
        /// </summary>
        public HeroProductTable GetHeroProductTable(string heroType, int level)
        {
            foreach (KeyValuePair<string, HeroProductTable> pair in _heroProductTables)
            {
                if (pair.Value.heroType == heroType && pair.Value.level == level)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects product rows whose linked resource row's bone contains the substring for the
        /// body type, keeping one row per resourceID. It needs the product-to-resource link from
        /// Init on every product row it reads.
        /// </summary>
        public List<HeroProductTable> GetHeroProductTable(HeroBodyType type)
        {
            List<HeroProductTable> list = new List<HeroProductTable>();

            string typeStr = "heroani_sm_model";

            switch (type)
            {
                case HeroBodyType.SF:
                    typeStr = "heroani_sf_model";
                    break;
                case HeroBodyType.SM:
                    typeStr = "heroani_sm_model";
                    break;
                case HeroBodyType.ST:
                    typeStr = "heroani_st_model";
                    break;
                case HeroBodyType.SD:
                    typeStr = "heroani_sd_model";
                    break;
            }

            // Keyed by resourceID, so only the first product row for each resource is kept. Later
            // rows that share it, such as other levels, are skipped.
            Dictionary<string, HeroProductTable> hashTable = new Dictionary<string, HeroProductTable>();

            foreach (KeyValuePair<string, HeroProductTable> pair in _heroProductTables)
            {
                if (pair.Value.heroResourceTable.bone.Contains(typeStr) && !hashTable.ContainsKey(pair.Value.resourceID))
                {
                    hashTable.Add(pair.Value.resourceID, pair.Value);
                }
            }

            foreach (KeyValuePair<string, HeroProductTable> pair in hashTable)
            {
                list.Add(pair.Value);
            }

            return list;
        }

        public HeroProductTable GetHeroProductTableFromTypeAndLevel(string heroType,int level)
        {
            HeroProductTable heroProductTable = null;

            foreach (KeyValuePair<string, HeroProductTable> pair in _heroProductTables)
            {
                if (pair.Value.heroType == heroType && pair.Value.level == level)
                {
                    heroProductTable = pair.Value;

                    break;
                }
            }

            return heroProductTable;
        }

        public HeroResourceTable GetHeroResourceTable(string heroResourceTableId)
        {
            if (_heroResourceTables.ContainsKey(heroResourceTableId))
            {
                return _heroResourceTables[heroResourceTableId];
            }

            return null;
        }

        /// <summary>
        /// The argument is used as a key into the equipment product rows, in the same way as in
        /// GetEquipmentProductTable.
        /// </summary>
        public HeroEquipmentProductTable GetHeroEquipmentProductTable(string voucherId)
        {
            if (_heroEquipmentProductTables.ContainsKey(voucherId))
            {
                return _heroEquipmentProductTables[voucherId];
            }

            return null;
        }

        public HeroEquipmentVoucherTable GetHeroEquipmentVoucherTable(string voucherId)
        {
            if (_heroEquipmentVoucherTables.ContainsKey(voucherId))
            {
                return _heroEquipmentVoucherTables[voucherId];
            }

            return null;
        }

        public HeroTypeInfoTable GetHeroTypeInfoTable(string heroType)
        {
            if (_heroTypeInfoTables.ContainsKey(heroType))
            {
                return _heroTypeInfoTables[heroType];
            }

            return null;
        }

        /// <summary>
        /// Follows one step of evolution: reads the type info for heroType and, if evolveHero is
        /// set, returns a product row of that type through the shared instance. It returns null
        /// when there is no type info, evolveHero is empty, or no product row has the evolved type.
        /// </summary>
        public HeroProductTable GetEvolveHeroProductTable(string heroType)
        {
            HeroProductTable productTable = null;

            HeroTypeInfoTable heroTypeInfo = GetHeroTypeInfoTable(heroType);

            if (heroTypeInfo != null && string.IsNullOrEmpty(heroTypeInfo.evolveHero) == false)
            {
                productTable = HeroTable.instance.GetHeroProductTable(heroTypeInfo.evolveHero);
            }

            return productTable;
        }

        /// <summary>
        /// Walks the evolution chain one step at a time until a step yields no product row.
        /// Example: if A evolves into B, B into C, and C has no evolveHero, the list for A is [B,
        /// C]. The starting type itself is not included.
        /// </summary>
        public List<HeroProductTable> GetEvolveHeroProductTableList(string heroType)
        {
            List<HeroProductTable> list = new List<HeroProductTable>();

            while (true)
            {
                HeroProductTable productTable = GetEvolveHeroProductTable(heroType);

                if (productTable != null)
                {
                    list.Add(productTable);

                    // The next step starts from the evolved row's heroType, which is how the walk
                    // moves forward.
                    heroType = productTable.heroType;
                }
                else
                    break;
            }

            return list;
        }

        public HeroSummonVoucherTable GetHeroSummonVoucherTable(string tid)
        {
            if (_heroSummonVoucherTables.ContainsKey(tid))
            {
                return _heroSummonVoucherTables[tid];
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when no exp stone row has this grade, so callers can tell a missing grade
        /// apart from a real value.
        /// </summary>
        public int GetExpFromExpStoneGrade(int grade)
        {
            if (!_expStoneDic.ContainsKey(grade))
            {
                return -1;
            }

            return _expStoneDic[grade];
        }

        public HeroExpStoneTable GetHeroExpStoneTable(string id)
        {
            if (_heroExpStoneTables.ContainsKey(id))
            {
                return heroExpStoneTables[id];
            }
            return null;
        }

        /// <summary>
        /// Both grades start at 1. Example: target grade 4 and material grade 2 returns the second
        /// ratio stored for target grade 4. It returns 0 when the target grade has no rows.
        /// </summary>
        public int getHeroLevelUpRatioFromGrade(int targetGrade, int materialGrade)
        {
            int backValue = 0;

            if (_heroLevelUpRatioDic.ContainsKey(targetGrade))
            {
                List<int> gradeRatio = _heroLevelUpRatioDic[targetGrade];
                // materialGrade minus one indexes the flat list directly, so a value outside 1 to
                // the list length makes the List indexer throw.
                backValue = gradeRatio[materialGrade - 1];
            }

            return backValue;
        }

        /// <summary>
        /// Same lookup as getHeroLevelUpRatioFromGrade over the exp stone ratios, which hold six
        /// values per row. It returns 0 for an unknown target grade.
        /// </summary>
        public int GetExpStoneLevelUpRatioFromGrade(int targetGrade, int materialGrade)
        {
            int backValue = 0;

            if (_expStoneLevelUpRatioDic.ContainsKey(targetGrade))
            {
                List<int> gradeRatio = _expStoneLevelUpRatioDic[targetGrade];
                backValue = gradeRatio[materialGrade - 1];
            }

            return backValue;
        }

        public SpecialHeroTypeInfoTable GetSpecialHeroTypeInfoTable(string specialHeroTypeId)
        {
            if (_specialHeroTypeInfoTables.ContainsKey(specialHeroTypeId))
            {
                return _specialHeroTypeInfoTables[specialHeroTypeId];
            }

            return null;
        }

        /// <summary>
        /// Returns the highest level whose threshold exp reaches, assuming the grade's thresholds
        /// rise with level. It returns 1 for an unknown grade, negative exp, or exp below the first
        /// threshold.
        /// </summary>
        public int GetHeroLevelFromExp(int heroGrade, int exp)
        {
            int level = 1;
            if (_gradeExpDic.ContainsKey(heroGrade))
            {
                List<int> gradeExp = _gradeExpDic[heroGrade];
                // Example: thresholds [0, 100, 250] and exp -5 return 1 here without scanning.
                if (exp < 0 || ((gradeExp.Count > 0) && (exp < gradeExp[0])))
                {
                    return level;
                }
                // Continuing the example, exp 120 passes index 0 (level 1) and index 1 (level 2),
                // then stops at 250, giving 2. Exp 300 passes all three and gives 3, the list
                // length.
                for (int i = 0; i < gradeExp.Count; i++)
                {
                    if (exp >= gradeExp[i])
                    {
                        level = i + 1;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return level;
        }

        /// <summary>
        /// Inverse of GetHeroLevelFromExp: returns the threshold stored for a 1-based level. Levels
        /// below 1 and unknown grades give 0.
        /// </summary>
        public int GetHeroExpFromLevel(int heroGrade, int level)
        {
            int exp = 0;
            if (level < 1)
            {
                return exp;
            }
            if (_gradeExpDic.ContainsKey(heroGrade))
            {
                List<int> gradeExp = _gradeExpDic[heroGrade];
                // Example: with thresholds [0, 100, 250], level 2 gives 100. Level 10 is beyond
                // the list, so it is clamped to the last threshold, 250.
                if (level <= gradeExp.Count)
                {
                    exp = gradeExp[level - 1];
                }
                else
                {
                    exp = gradeExp[gradeExp.Count - 1];
                }

            }

            return exp;
        }

        /// <summary>
        /// Returns the last threshold for the grade. It reads through the indexer without a check,
        /// so the grade must be a key in _gradeExpDic and its list must not be empty.
        /// </summary>
        public int GetHeroMaxExp(int heroGrade)
        {
            List<int> list = _gradeExpDic[heroGrade];

            return list[list.Count - 1];
        }

        /// <summary>
        /// Grade is 1-based: grade 1 reads maxlevelList[0]. A grade past the end of the list falls
        /// back to 30.
        /// </summary>
        public int GetHeroMaxLevel(int grade)
        {
            if (_heroMaxLevelTable.maxlevelList.Count > (grade - 1))
            {
                return _heroMaxLevelTable.maxlevelList[grade - 1];
            }

            return 30;
        }

        /// <summary>
        /// Combines GetHeroMaxLevel with the type-and-level search. It returns null when no product
        /// row of that type exists at the computed level.
        /// </summary>
        public HeroProductTable GetHeroMaxLevelProductTable(string heroType, int grade)
        {
            int maxLevel = GetHeroMaxLevel(grade);

            HeroProductTable heroProductTable = null;

            heroProductTable = GetHeroProductTable(heroType, maxLevel);

            return heroProductTable;
        }

        public GuardianSkillRuleTable GetGuardianSkillRuleTable(string id)
        {
            if (_guardianSkillRuleTable.ContainsKey(id))
            {
                return _guardianSkillRuleTable[id];
            }

            return null;
        }

        public HeroRegionTutorialTable GetHeroRegionTutorialTableFromId(string productTableId)
        {
            if (_heroRegionTutorialTable.ContainsKey(productTableId))
            {
                return _heroRegionTutorialTable[productTableId];
            }

            return null;
        }

        /// <summary>
        /// Linear scan that returns the first make row whose makeStoneGrade equals grade, or null.
        /// </summary>
        public HeroExpStoneMakeTable GetHeroExpStoneMakeTable(int grade)
        {
            HeroExpStoneMakeTable heroExpStoneMakeTable = null;

            foreach (KeyValuePair<string, HeroExpStoneMakeTable> pair in _heroExpStoneMakeTable)
            {
                if (pair.Value.makeStoneGrade == grade)
                {
                    heroExpStoneMakeTable = pair.Value;
                    break;
                }
            }

            return heroExpStoneMakeTable;
        }

        /// <summary>
        /// First breakdown row that matches both hero grade and item grade, in dictionary order, or
        /// null.
        /// </summary>
        public HeroEquipmentBreakdownTable GetHeroEquipmentBreakdownTable(int heroGrade, int itemGrade)
        {
            HeroEquipmentBreakdownTable heroEquipmentBreakdownTable = null;

            foreach (KeyValuePair<string, HeroEquipmentBreakdownTable> pair in _heroEquipmentBreakdownTable)
            {
                if (pair.Value.heroGrade == heroGrade && pair.Value.itemGrade == itemGrade)
                {
                    heroEquipmentBreakdownTable = pair.Value;
                    break;
                }
            }

            return heroEquipmentBreakdownTable;
        }

        /// <summary>
        /// Matches on three fields at once: hero grade, item grade and upgrade level. It returns
        /// the first match or null.
        /// </summary>
        public HeroEquipmentUpgradeTable GetHeroEquipmentUpgradeTable(int heroGrade, int itemGrade, int upgradeLevel)
        {
            HeroEquipmentUpgradeTable heroEquipmentUpgradeTable = null;

            foreach (KeyValuePair<string, HeroEquipmentUpgradeTable> pair in _heroEquipmentUpgradeTable)
            {
                if (pair.Value.heroGrade == heroGrade && pair.Value.itemGrade == itemGrade && pair.Value.upgradeLv == upgradeLevel)
                {
                    heroEquipmentUpgradeTable = pair.Value;
                    break;
                }
            }

            return heroEquipmentUpgradeTable;
        }

        /// <summary>
        /// Same scan by item grade and upgrade level, but it never returns null.
        /// </summary>
        public HeroWingUpgradeTable GetHeroWingUpgradeTable(int itemGrade, int upgradeLv)
        {
            HeroWingUpgradeTable heroWingUpgradeTable = null;

            foreach (KeyValuePair<string, HeroWingUpgradeTable> pair in _heroWingUpgradeTable)
            {
                if (pair.Value.itemGrade == itemGrade && pair.Value.upgradeLv == upgradeLv)
                {
                    heroWingUpgradeTable = pair.Value;
                    break;
                }
            }

            // When nothing matches, a new default-constructed row is returned instead, so callers
            // get an object whose fields hold whatever the constructor sets.
            if( heroWingUpgradeTable == null )
            {
                heroWingUpgradeTable = new HeroWingUpgradeTable();
            }

            return heroWingUpgradeTable;
        }

        /// <summary>
        /// Same three-field match as GetHeroEquipmentUpgradeTable, over the unequip rows. It
        /// returns null when nothing matches.
        /// </summary>
        public HeroEquipmentUnequipTable GetHeroEquipmentUnequipTable(int heroGrade, int itemGrade, int upgradeLevel)
        {
            HeroEquipmentUnequipTable heroEquipmentUnequipTable = null;

            foreach (KeyValuePair<string, HeroEquipmentUnequipTable> pair in _heroEquipmentUnequipTable)
            {
                if (pair.Value.heroGrade == heroGrade && pair.Value.itemGrade == itemGrade && pair.Value.upgradeLv == upgradeLevel)
                {
                    heroEquipmentUnequipTable = pair.Value;
                    break;
                }
            }

            return heroEquipmentUnequipTable;
        }

        public EmblemTable GetEmblemTable(string id)
        {
            if (_emblemTable.ContainsKey(id))
            {
                return _emblemTable[id];
            }

            return null;
        }

        /// <summary>
        /// Overload by shop id: a linear scan that returns the first emblem row with that shopId,
        /// or null.
        /// </summary>
        public EmblemTable GetEmblemTable(int shopId)
        {
            EmblemTable emblemTable = null;

            foreach (KeyValuePair<string, EmblemTable> pair in _emblemTable)
            {
                if (pair.Value.shopId == shopId)
                {
                    emblemTable = pair.Value;
                    break;
                }
            }
            return emblemTable;
        }

        /// <summary>
        /// Uses LINQ First, which throws InvalidOperationException when no emblem row has this
        /// type, so unlike the other getters it does not return null.
        /// </summary>
        public EmblemTable GetEmblemTable(EmblemTable.EmblemType emblemType)
        {
            return _emblemTable.Values.First(table => table.type == emblemType);
        }


        /// <summary>
        /// Key lookup into the combine rows loaded from the HerocombineTable asset. It returns null
        /// for an unknown id.
        /// </summary>
        public HeroCombineTable GetHeroCombineTable(string id)
        {
            if (_heroCombineTable.ContainsKey(id))
            {
                return _heroCombineTable[id];
            }

            return null;
        }


        /// <summary>
        /// Key lookup into the equipment color rows. It returns null for an unknown id.
        /// </summary>
        public HeroEquipColorTable GetHeroEquipColorTable(string id)
        {
            if (_heroEquipColorTable.ContainsKey(id))
            {
                return _heroEquipColorTable[id];
            }

            return null;
        }


    }
}
