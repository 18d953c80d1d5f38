/*
 * Describes one troop resource row: model type, scale, y offsets, attack delay, troop type and the
 * asset names from which prefab paths are built. Parse turns a table text into a dictionary keyed
 * by id. It reads every row after row 0 and derives resourcePath and both prefab paths from the
 * underscore-separated names. TroopTable.Init then links product rows to these entries by
 * resourceId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Troop
{
    public class TroopResourceTable
    {
        public int id;
        public string resourceName;
        public string defenseResourceName;
        public string desc = string.Empty;

        public ModelType modelType;
        public float scale;
        public float attackDelay;
        public float yOffset;
        public float rangeAttackYOffset;
        public float effectYOffset;

        public string thumnailName;
        public string resourcePath;
        public string resourcePrefabFullPath;
        public string defenseResourcePrefabFullPath;
        public string mainTextureVariationName;

        public TroopType troopType;

        public bool isInResources;

        public static Dictionary<int, TroopResourceTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<int, TroopResourceTable> tableList = new Dictionary<int, TroopResourceTable>(t.rowCount);

            int key_id = t.GetKeyIndex("id");
            int key_resourceName = t.GetKeyIndex("resourceName");
            int key_defenseResourceName = t.GetKeyIndex("defenseResourceName");
            int key_thumnailName = t.GetKeyIndex("thumnailName");
            int key_modelType = t.GetKeyIndex("modelType");
            int key_scale = t.GetKeyIndex("scale");
            int key_yOffset = t.GetKeyIndex("yOffset");
            int key_rangeAttackYOffset = t.GetKeyIndex("rangeAttackYOffset");
            int key_effectYOffset = t.GetKeyIndex("effectYOffset");
            int key_attackDelay = t.GetKeyIndex("attackDelay");
            int key_troopType = t.GetKeyIndex("troopType");
            int key_desc = t.GetKeyIndex("desc");

            // No row is skipped here, unlike the product parser, so every row from index 1 on must
            // fill id, modelType, troopType and the numeric columns.
            for (int index = 1; index < t.Rows.Count; ++index)
            {
                TroopResourceTable d = new TroopResourceTable();
                d.id = Convert.ToInt32(t.GetValue(index, key_id));
                d.resourceName = t.GetValue(index, key_resourceName);
                d.defenseResourceName = t.GetValue(index, key_defenseResourceName);

                d.thumnailName = t.GetValue(index, key_thumnailName);
                // Enum cells are uppercased before parsing. A name that is not in ModelType or
                // TroopType throws.
                d.modelType = (ModelType)Enum.Parse(typeof(ModelType), t.GetValue(index, key_modelType).ToUpper());
                // Float cells use InvariantCulture and have no empty fallback.
                d.scale = Convert.ToSingle(t.GetValue(index, key_scale), System.Globalization.CultureInfo.InvariantCulture);
                d.yOffset = Convert.ToSingle(t.GetValue(index, key_yOffset), System.Globalization.CultureInfo.InvariantCulture);
                d.rangeAttackYOffset = Convert.ToSingle(t.GetValue(index, key_rangeAttackYOffset), System.Globalization.CultureInfo.InvariantCulture);
                d.effectYOffset = Convert.ToSingle(t.GetValue(index, key_effectYOffset), System.Globalization.CultureInfo.InvariantCulture);
                d.attackDelay = Convert.ToSingle(t.GetValue(index, key_attackDelay), System.Globalization.CultureInfo.InvariantCulture);
                d.troopType = (TroopType)Enum.Parse(typeof(TroopType), t.GetValue(index, key_troopType).ToUpper());

                // resourceName needs at least one underscore, because splits[1] is read. For
                // example, "A_B_C" gives resourcePath "A/B/A_B_C/" and prefab
                // "A/B/A_B_C/A_B_C_Prefab". resourcePath is later reused as the product thumbnail
                // path.
                string[] splits = d.resourceName.Split('_');

                d.resourcePath = splits[0] + "/" + splits[1] + "/" + d.resourceName + "/";
                d.resourcePrefabFullPath = d.resourcePath + d.resourceName + "_Prefab";

                // defenseResourceName follows the same rule and must also contain an underscore,
                // even when only the attack prefab is used.
                splits = d.defenseResourceName.Split('_');
                string path = splits[0] + "/" + splits[1] + "/" + d.defenseResourceName + "/";
                d.defenseResourcePrefabFullPath = path + d.defenseResourceName + "_Prefab";

                d.desc = t.GetValue(index, key_desc);
                // A repeated id throws from Dictionary.Add.
                tableList.Add(d.id, d);
            }

            return tableList;
        }
    }
}
