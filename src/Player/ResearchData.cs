/*
 * Tracks the player's multi-search research level for each MultiSearchResearchType and looks up
 * the matching rows in BgTable.instance.bgMultiSearchTable, where each type maps to a list of rows
 * with a level field. CheckResearchable compares these levels with the last row of each list and
 * with the laboratory's level, then writes the result to the laboratory's isResearchable flag.
 * GetMultiSearchCost derives a gold cost from the town hall's production and applies a research or
 * VIP discount. Serialize and Deserialize store the levels under MULTI_SEARCH/LIST.
 */
using RenriVo.Base;
using Player.Bg;
using System;
using System.Collections.Generic;
using System.Linq;
using Player.Vip;
using RenriVo.Controller;

namespace Player
{
    public class ResearchData : BaseData
    {
        /// <summary>
        /// Every seeded type starts at level 1. Deserialize overwrites existing entries or adds new
        /// ones.
        /// </summary>
        public Dictionary<MultiSearchResearchType, int> multiSearchResearchLevelDic = new Dictionary<MultiSearchResearchType, int>();
        private Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>> _multiSearchResearchTables;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="playerData"></param>
        public ResearchData(PlayerData playerData)
        {
            this.playerData = playerData;

            version = 100;
            // Seeds the first nine enum values, 0 through 8, at level 1.
            for (int i = 0; i < 9; i++)
            {
                multiSearchResearchLevelDic.Add((MultiSearchResearchType)i, 1);
            }

            // The table reference is cached once here, while isUpgradedAll and CheckResearchable
            // read BgTable.instance directly instead.
            _multiSearchResearchTables = BgTable.instance.bgMultiSearchTable;
        }

        public override void ArrangeData()
        {
        }

        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// Scans linearly for the row whose level equals the stored level, and returns null when
        /// the type has no table or no row matches. The dictionary indexer throws
        /// KeyNotFoundException if the type was never added to multiSearchResearchLevelDic.
        /// </summary>
        public BgMultiSearchTable GetCurrentLevelMultiSearchTable(MultiSearchResearchType type)
        {
            var level = multiSearchResearchLevelDic[type];
            if (_multiSearchResearchTables.ContainsKey(type))
            {
                List<BgMultiSearchTable> tables = _multiSearchResearchTables[type];
                for (int i = 0; i < tables.Count; i++)
                {
                    if (tables[i].level == level)
                        return tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetCurrentLevelMultiSearchTable but for the stored level plus one, so it
        /// returns null once the type is at its highest row.
        /// </summary>
        public BgMultiSearchTable GetNextUpgradeMultiSearchTable(MultiSearchResearchType type)
        {
            var level = multiSearchResearchLevelDic[type];
            if (_multiSearchResearchTables.ContainsKey(type))
            {
                List<BgMultiSearchTable> tables = _multiSearchResearchTables[type];
                for (int i = 0; i < tables.Count; i++)
                {
                    if (tables[i].level == level + 1)
                        return tables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when there is no laboratory. Otherwise a type counts as maxed when its
        /// level is at least the level of the last row in its table, and types with no table are
        /// treated as maxed.
        /// </summary>
        public bool isUpgradedAll()
        {
            BgData bgData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData;
            BgLaboratory laboratory = null;
            var temp = bgData.GetBgObjectsByBgType(BgType.LABORATORY);
            if (temp.Count() > 0)
            {
                laboratory = temp.ElementAt(0) as BgLaboratory;
            }

            if (laboratory == null)
                return false;

            bool labConditions = true;
            foreach (var item in multiSearchResearchLevelDic)
            {
                List<BgMultiSearchTable> TempTable = null;
                if (BgTable.instance.bgMultiSearchTable.ContainsKey(item.Key))
                {
                    TempTable = BgTable.instance.bgMultiSearchTable[item.Key];
                }

                // The last row's level is taken as the maximum, which requires each table list to
                // be ordered by ascending level.
                if (TempTable != null && item.Value < TempTable[TempTable.Count - 1].level)
                {
                    labConditions = false;
                    break;
                }
            }

            if (labConditions)
                return true;

            return false;
        }

        /// <summary>
        /// Sets isResearchable to false when every type is maxed, or when any type's next row needs
        /// a higher laboratory level than the laboratory has; otherwise it sets it to true. For
        /// example, with the laboratory at level 3 and one type's next row requiring level 4, the
        /// flag is false even if other types could still advance.
        /// </summary>
        public void CheckResearchable()
        {
            BgData bgData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData;
            BgLaboratory laboratory = null;
            var temp = bgData.GetBgObjectsByBgType(BgType.LABORATORY);
            if (temp.Count() > 0)
            {
                laboratory = temp.ElementAt(0) as BgLaboratory;
            }

            // Without a laboratory, the flag is left untouched.
            if (laboratory == null)
                return;

            bool labConditions = true;
            foreach (var item in multiSearchResearchLevelDic)
            {
                List<BgMultiSearchTable> TempTable = null;
                if (BgTable.instance.bgMultiSearchTable.ContainsKey(item.Key))
                {
                    TempTable = BgTable.instance.bgMultiSearchTable[item.Key];
                }

                if (TempTable != null && item.Value < TempTable[TempTable.Count - 1].level)
                {
                    labConditions = false;
                    break;
                }
            }

            if (labConditions)
            {
                laboratory.isResearchable = false;
                return;
            }

            bool buildingConditions = true;
            BgMultiSearchTable TempTable2 = null;

            foreach (var item in multiSearchResearchLevelDic)
            {
                TempTable2 = GetNextUpgradeMultiSearchTable(item.Key);
                if (TempTable2 != null && TempTable2.upgradeRequiredLaboratoryLevel > laboratory.bgProductTable.level)
                {
                    buildingConditions = false;
                    break;
                }
            }

            if (!buildingConditions)
            {
                laboratory.isResearchable = false;
                return;
            }

            laboratory.isResearchable = true;
        }

        /// <summary>
        /// Prefixes the cost with a color tag when it exceeds the player's total gold, so the
        /// displayed text marks it as unaffordable.
        /// </summary>
        public string GetStrMultiSearchCost()
        {
            var cost = GetMultiSearchCost();
            var strCost = cost.ToString();
            if (cost > playerData.bgData.totalGold)
                strCost = "[FF0000]" + strCost;
            return strCost;
        }

        /// <summary>
        /// The base cost is the town hall's produce times multiSearchCost divided by 100 with
        /// integer division; for example, produce 5000 and multiSearchCost 20 give 1000. Research
        /// levels 2 to 4 each pick a config discount, and any other level gives none. A positive
        /// VIP discount replaces the research discount instead of adding to it.
        /// </summary>
        public int GetMultiSearchCost()
        {
            var findTargetResearchLevel = playerData.researchData.multiSearchResearchLevelDic[MultiSearchResearchType.FINDCOST];
            int discountRate = 0;
            switch (findTargetResearchLevel)
            {
                case 1: discountRate = 0; break;
                case 2: discountRate = ConfigDataTable.instance.multiSearchCostDown1; break;
                case 3: discountRate = ConfigDataTable.instance.multiSearchCostDown2; break;
                case 4: discountRate = ConfigDataTable.instance.multiSearchCostDown3; break;
            }

            if (playerData.vipData.grade > 0)
            {
                var vipDiscountRate = VipTable.instance.GetMultiSearchCost(playerData.vipData.grade);
                if (vipDiscountRate > 0)
                {
                    discountRate = vipDiscountRate;
                }
            }
            
            int cost = playerData.bgData.cachedBgTownHall.bgProductTable.produce * ConfigDataTable.instance.multiSearchCost / 100;
            cost = RenriVo.Manager.EventManager.instance.CalcDiscountedValue(cost, discountRate);
            return cost;
        }

        /// <summary>
        /// Returns the matching row's level, or 0 when no table row matches the stored level.
        /// </summary>
        public int GetMultiSearchResearchLevel(MultiSearchResearchType researchType)
        {
            BgMultiSearchTable temp = GetCurrentLevelMultiSearchTable(researchType);
            if (temp != null)
            {
                return temp.level;
            }
            return 0;
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            Dictionary<string, object> tempSearchDic = new Dictionary<string, object>();
            tempSearchDic.Add("LIST", multiSearchResearchLevelDic);
            dic.Add("MULTI_SEARCH", tempSearchDic);
            return dic;
        }

        /// <summary>
        /// Keys are parsed as enum names, ignoring case. An entry whose name does not parse throws
        /// ArgumentException and is skipped. Types absent from the stored data keep their current
        /// level.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("MULTI_SEARCH"))
            {
                Dictionary<string, object> tempSearchDic = dic.GetObject("MULTI_SEARCH") as Dictionary<string, object>;
                Dictionary<string, object> resultDic = tempSearchDic.GetObject("LIST") as Dictionary<string, object>;

                foreach (KeyValuePair<string, object> item in resultDic)
                {
                    try
                    {
                        MultiSearchResearchType key = (MultiSearchResearchType)Enum.Parse(typeof(MultiSearchResearchType), item.Key, true);
                        int value = Convert.ToInt32(item.Value);

                        if (multiSearchResearchLevelDic.ContainsKey(key))
                            multiSearchResearchLevelDic[key] = value;
                        else
                            multiSearchResearchLevelDic.Add(key, value);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
    }
}
