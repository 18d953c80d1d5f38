using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Basic
{
    /// <summary>
    /// 플레이어 레벨별 기본 스탯 밸런스 테이블
    /// </summary>
    public class BasicLevelBalanceTable
    {
        public int level;           //레벨
        public int maxExp;          //레벨별 최대 경험치
        public int maxHealth;       //레벨별 영웅 최대 체력
        public int attack;          //레벨별 영웅 공격력
        public int defense;         //레벨별 영웅 방어력

        /// <summary>
        /// Every data row must hold integers in all five columns or Convert.ToInt32 throws.
        /// </summary>
        static public Dictionary<int, BasicLevelBalanceTable> Parse(string tableName)
        {
            Table table = new Table(tableName);

            Dictionary<int, BasicLevelBalanceTable> retDic = new Dictionary<int, BasicLevelBalanceTable>(table.rowCount);
            // Column indexes are looked up once here, so every row reads its cells by position
            // instead of by name.
            int level_key_index = table.GetKeyIndex("level", true);
            int maxExp_key_index = table.GetKeyIndex("maxExp", true);
            int maxHealth_key_index = table.GetKeyIndex("maxHealth", true);
            int attack_key_index = table.GetKeyIndex("attack", true);
            int defense_key_index = table.GetKeyIndex("defense", true);

            for (int i = 1; i < table.Rows.Count; ++i)  // index 0 = Header
            {
                BasicLevelBalanceTable data = new BasicLevelBalanceTable();
                data.level = Convert.ToInt32(table.GetValue(i, level_key_index));
                data.maxExp = Convert.ToInt32(table.GetValue(i, maxExp_key_index));
                data.maxHealth = Convert.ToInt32(table.GetValue(i, maxHealth_key_index));
                data.attack = Convert.ToInt32(table.GetValue(i, attack_key_index));
                data.defense = Convert.ToInt32(table.GetValue(i, defense_key_index));

                // Keyed by level; a repeated level makes Add throw.
                retDic.Add(data.level, data);
            }

            return retDic;
        }

    }//end of class BasicLevelBalanceTable
}//end of namespace
