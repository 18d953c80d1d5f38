/*
 * Holds how many troops of one type were deployed and at what level, and converts that to and from
 * a dictionary nested inside battle logs.
 */
using UnityEngine;

using RenriVo.Base;

using Player.Troop;

namespace Player.BattleLog
{
    public class DeployedTroopInfo
    {
        public TroopType troopType;
        public int deployedCount;
        public int level;

        public System.Collections.Generic.Dictionary<string, object> Serialize()
        {
            return new System.Collections.Generic.Dictionary<string, object>()
            {
                {"TROOPTYPE", troopType},
                {"DEPLOYEDCOUNT", deployedCount},
                {"LEVEL", level},
            };
        }

        public void Deserialize(System.Collections.Generic.Dictionary<string, object> dic)
        {
            // The type is read as a string, upper-cased and parsed by enum name, so it matches
            // only members whose names are all upper case. An unknown name makes Enum.Parse throw
            // ArgumentException.
            troopType = (TroopType) System.Enum.Parse(typeof(TroopType), dic.GetString("TROOPTYPE").ToUpper());
            deployedCount = dic.GetInt("DEPLOYEDCOUNT");
            level = dic.GetInt("LEVEL");
        }
    }
}
