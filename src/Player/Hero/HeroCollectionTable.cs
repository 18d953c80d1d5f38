/*
 * Reads per-hero collection rewards into a dictionary keyed by heroType. For each row, Parse
 * builds up to four single rewards from fixed column groups, each made of a type, a product-table
 * id and a count. It also builds a list of transcend rewards, read from numbered column groups
 * until the first incomplete one. A fixed reward whose type cell is empty is left null.
 * heroMaxLevelProductTable is not filled by Parse; it is attached afterwards through
 * SetHeroMaxLevelProductTable.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Hero;
using Player.Inbox;

namespace Player.Hero
{
    /// <summary>
    /// One reward entry: the kind of inbox item, the product-table id naming the item, and how
    /// many. The id starts as an empty string and the count as 0 until Parse assigns them.
    /// </summary>
    public class HeroCollectionReward
    {
        public InboxItemType          inboxItemType;
        public string                 rewardItemProductTableId = string.Empty;
        public int                    count;
    }

    public partial class HeroCollectionTable
    {
        #region Property
        public string               heroType                        { get; private set; }
        /// <summary>
        /// Filled from the maxLv columns. The column groups do not map by name: the equipment
        /// columns go to maxLevelEquipReward, the allEquipment columns to fullEquipReward, and the
        /// collect columns to collectReward. Any of the four stays null when its type cell is
        /// empty.
        /// </summary>
        public HeroCollectionReward levelReward                     { get; private set; }
        public HeroCollectionReward maxLevelEquipReward             { get; private set; }
        public HeroCollectionReward fullEquipReward                 { get; private set; }
        public HeroCollectionReward collectReward                   { get; private set; }
        /// <summary>
        /// Never null for a parsed row, but may be empty. Entry n comes from the transcend n column
        /// group, counting from 1.
        /// </summary>
        public List<HeroCollectionReward> transcendRewardList     { get; private set; }


        public HeroProductTable     heroMaxLevelProductTable        { get; private set; }
        /// <summary>
        /// Stores the table as given, replacing any earlier one; Parse itself does not call this.
        /// </summary>
        public void SetHeroMaxLevelProductTable(HeroProductTable table)
        {
            this.heroMaxLevelProductTable = table;
        }
        #endregion
    }

    public partial class HeroCollectionTable
    {
        #region Parse
        public static Dictionary<string, HeroCollectionTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, HeroCollectionTable> tableDic = new Dictionary<string, HeroCollectionTable>(J_Table.rowCount);

            #region Index
            // The fixed columns are each located once by header name before the row loop. The
            // transcend columns are looked up by name inside each row instead, because how many
            // there are is open-ended.
            int heroTypeIndex = J_Table.GetKeyIndex("heroType");
            
            int collectRewardTypeIndex = J_Table.GetKeyIndex("collectRewardType");
            int collectRewardIndex = J_Table.GetKeyIndex("collectRewardId");
            int collectCntIndex = J_Table.GetKeyIndex("collectReward");
            
            int equipRewardTypeIndex = J_Table.GetKeyIndex("equipmentRewardType");
            int equipRewardIndex = J_Table.GetKeyIndex("equipmentRewardId");
            int equipCntIndex = J_Table.GetKeyIndex("equipmentReward");

            int maxLevelRewardTypeIndex = J_Table.GetKeyIndex("maxLvRewardType");
            int maxLevelRewardIndex = J_Table.GetKeyIndex("maxLvRewardId");
            int maxLevelCntIndex = J_Table.GetKeyIndex("maxLvReward");

            int allEquipRewardTypeIndex = J_Table.GetKeyIndex("allEquipmentRewardType");
            int allEquipRewardIndex = J_Table.GetKeyIndex("allEquipmentRewardId");
            int allEquipCntIndex = J_Table.GetKeyIndex("allEquipmentReward");

            #endregion

            #region Parse
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                HeroCollectionTable rowData = new HeroCollectionTable();
                string value = string.Empty;

                rowData.heroType = J_Table.GetValue(i, heroTypeIndex);

                // 수집 보상
                value = J_Table.GetValue(i, collectRewardTypeIndex);
                // The type cell gates the whole group. When it is empty, the id and count cells
                // are not read and the reward stays null. When it is set, an empty count becomes
                // 0.
                if( !string.IsNullOrEmpty(value) )
                {
                    HeroCollectionReward tempCollectReward = new HeroCollectionReward();
                    tempCollectReward.inboxItemType = Player.Inbox.InboxData.ToInboxItemType(value);

                    value = J_Table.GetValue(i, collectRewardIndex);
                    tempCollectReward.rewardItemProductTableId = value;

                    value = J_Table.GetValue(i, collectCntIndex);
                    tempCollectReward.count = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    rowData.collectReward = tempCollectReward;
                }
                
                // 장비 획득
                value = J_Table.GetValue(i, equipRewardTypeIndex);
                if( !string.IsNullOrEmpty(value) )
                {
                    HeroCollectionReward tempEquipReward = new HeroCollectionReward();
                    tempEquipReward.inboxItemType = Player.Inbox.InboxData.ToInboxItemType(value);

                    value = J_Table.GetValue(i, equipRewardIndex);
                    tempEquipReward.rewardItemProductTableId = value;

                    value = J_Table.GetValue(i, equipCntIndex);
                    tempEquipReward.count = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    rowData.maxLevelEquipReward = tempEquipReward;
                }

                // 만렙 보상
                value = J_Table.GetValue(i, maxLevelRewardTypeIndex);
                if( !string.IsNullOrEmpty(value) )
                {
                    HeroCollectionReward tempMaxLevelReward = new HeroCollectionReward();
                    tempMaxLevelReward.inboxItemType = Player.Inbox.InboxData.ToInboxItemType(value);

                    value = J_Table.GetValue(i, maxLevelRewardIndex);
                    tempMaxLevelReward.rewardItemProductTableId = value;

                    value = J_Table.GetValue(i, maxLevelCntIndex);
                    tempMaxLevelReward.count = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    rowData.levelReward = tempMaxLevelReward;
                }

                // 풀장비 획득
                value = J_Table.GetValue(i, allEquipRewardTypeIndex);
                if( !string.IsNullOrEmpty(value) )
                {
                    HeroCollectionReward tempFullEquipReward = new HeroCollectionReward();
                    tempFullEquipReward.inboxItemType = Player.Inbox.InboxData.ToInboxItemType(value);

                    value = J_Table.GetValue(i, allEquipRewardIndex);
                    tempFullEquipReward.rewardItemProductTableId = value;

                    value = J_Table.GetValue(i, allEquipCntIndex);
                    tempFullEquipReward.count = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                    rowData.fullEquipReward = tempFullEquipReward;
                }
                
                // 초월 보상 
                {
                    rowData.transcendRewardList = new List<HeroCollectionReward>();

                    int iCnt = 1;
                    // Reads transcend1RewardType, transcend1RewardId and transcend1Reward, then
                    // the transcend2 columns, and so on, stopping at the first index where any of
                    // the three is empty. With groups 1 and 2 filled and group 3 missing its id,
                    // the list gets two entries, and a filled group 4 is never reached.
                    while(true)
                    {
                        string transcendName = "transcend" + iCnt.ToString();
                        string transcendRewardTypeValue   = J_Table.GetValue(i, transcendName + "RewardType" , false);
                        string transcendRewardIdValue     = J_Table.GetValue(i, transcendName + "RewardId"   , false);
                        string transcendRewardCountValue  = J_Table.GetValue(i, transcendName + "Reward"     , false);
                        if
                        (
                            string.IsNullOrEmpty(transcendRewardTypeValue) == true ||
                            string.IsNullOrEmpty(transcendRewardIdValue)   == true ||
                            string.IsNullOrEmpty(transcendRewardCountValue) == true
                        )
                        {
                            break;
                        }

                        HeroCollectionReward tempTranscendReward = new HeroCollectionReward();
                        tempTranscendReward.inboxItemType = Player.Inbox.InboxData.ToInboxItemType(transcendRewardTypeValue);
                        tempTranscendReward.rewardItemProductTableId = transcendRewardIdValue;
                        // A count that is not an integer makes Convert.ToInt32 throw
                        // FormatException here.
                        tempTranscendReward.count = string.IsNullOrEmpty(transcendRewardCountValue) ? 0 : System.Convert.ToInt32(transcendRewardCountValue);

                        rowData.transcendRewardList.Add(tempTranscendReward);
                        
                        ++iCnt;
                    }
                }

                // Keyed by the raw heroType text; a repeated heroType makes Dictionary.Add throw
                // ArgumentException.
                tableDic.Add( rowData.heroType, rowData );
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
