/*
 * Turns a parsed table into AccumulatedRewardTable entries keyed by id, one per row after row 0.
 * Each of the four reward columns is optional: an empty cell leaves its amount at 0 or its voucher
 * id at null, while a filled cell stores the value and sets itemType to that reward's kind.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Inbox;

namespace Player.Basic
{
    /// <summary>
    /// 누적 보상 데이터 테이블
    /// </summary>
    public class AccumulatedRewardTable
    {
        // key : id
        public int id {get; private set;}
        public int day {get; private set;}
        public int gold {get; private set;}
        public int nectar {get; private set;}
        public int gem {get; private set;}
        public string heroSummonVoucherId {get; private set;}
        public InboxItemType itemType {get; private set;}

        static public Dictionary<int, AccumulatedRewardTable> Parse(string tableName)
        {
            Table table = new Table(tableName);
            Dictionary<int, AccumulatedRewardTable> retDic = new Dictionary<int, AccumulatedRewardTable>(table.rowCount);

            for(int i = 1; i < table.Rows.Count; ++i)
            {
                AccumulatedRewardTable data = new AccumulatedRewardTable();

                data.id = Convert.ToInt32(table.GetValue(i, "id", true));
                data.day = Convert.ToInt32(table.GetValue(i, "day", true));
                // An empty cell means no gold; a filled cell that is not an integer makes
                // Convert.ToInt32 throw FormatException.
                string temp = table.GetValue(i, "gold", true);
                if(temp != string.Empty)
                {
                    data.gold = Convert.ToInt32(temp);
                    data.itemType = InboxItemType.GOLD;
                }
                else
                {
                    data.gold = 0;
                }
                temp = table.GetValue(i, "nectar", true);
                if(temp != string.Empty)
                {
                    data.nectar = Convert.ToInt32(temp);
                    data.itemType = InboxItemType.NECTAR;
                }
                else
                {
                    data.nectar = 0;
                }
                temp = table.GetValue(i, "gem", true);
                if(temp != string.Empty)
                {
                    data.gem = Convert.ToInt32(temp);
                    data.itemType = InboxItemType.GEM;
                }
                else
                {
                    data.gem = 0;
                }
                // Each filled column overwrites itemType in the order gold, nectar, gem, voucher,
                // so the last filled one wins: a row with gold 100 and gem 5 ends as GEM. A row
                // with none filled keeps itemType at the enum's default value.
                temp = table.GetValue(i, "heroSummonVoucher", true);
                if(temp != string.Empty)
                {
                    data.heroSummonVoucherId = temp;
                    data.itemType = InboxItemType.HERO_VOUCHER;
                }
                else
                {
                    data.heroSummonVoucherId = null;
                }

                // Add throws ArgumentException if two rows share an id.
                retDic.Add(data.id, data);
            }

            return retDic;
        }
    }//end of class AccumulatedRewardTable
}//end of namespace
