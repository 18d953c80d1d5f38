/*
 * Loads equipment resource rows from a named table into objects keyed by id. Each row pairs an id
 * with a hero type, an equipment slot, a resource name and a colour table id.
 * HeroEquipmentProductTable reaches resourceName through HeroTable and uses it to build its
 * thumbnail path.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroEquipmentResourceTable
	{
        public string id { get; private set; }
        public string heroType { get; private set; }
        public HeroEquipSlotType slotType { get; private set; }
        public string resourceName { get; private set; }
        public string colorTableId { get; private set; }

        public static Dictionary<string, HeroEquipmentResourceTable> Parse(string tableName)
        {
            var table = new Table(tableName);
            var data = new Dictionary<string, HeroEquipmentResourceTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int heroTypeIndex = table.GetKeyIndex("heroType");
            int slotTypeIndex = table.GetKeyIndex("equipSlotType");
            int resourceNameIndex = table.GetKeyIndex("resourceName");
            int colorTableIdIndex = table.GetKeyIndex("color");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                var info = new HeroEquipmentResourceTable();

                if (string.IsNullOrEmpty(table.GetValue(i, 0)))
                    continue;

                info.id = table.GetValue(i, idIndex);
                info.heroType = table.GetValue(i, heroTypeIndex);

                // The cell is uppercased before Enum.Parse, so it must match a HeroEquipSlotType
                // name in upper case. An empty cell leaves the enum's default value, and unknown
                // text throws ArgumentException.
                var value = table.GetValue(i, slotTypeIndex);
                if (!string.IsNullOrEmpty(value))
                    info.slotType = (HeroEquipSlotType)System.Enum.Parse(typeof(HeroEquipSlotType), value.ToUpper());

                info.resourceName = table.GetValue(i, resourceNameIndex);
                // colorTableId comes from the column headed "color".
                info.colorTableId = table.GetValue(i, colorTableIdIndex);

                data.Add(info.id, info);
            }

            return data;
        }

        /// <summary>
        /// Builds its path the same way as the product thumbnail but ends with the name twice. For
        /// example, a_b_c_d gives a/b/c/a_b_c_d/a_b_c_d.
        /// </summary>
        public void CheckFullPath(string path)
        {
            string[] temps = path.Split('_');

            //Resources 및 AssetFolders 이후로 사용하던 코드는 변경해야 하지만 Asset번들로 사용하지
            // 않을 경우 이 방법 밖에 없다.. 패스에 폴더 이름이 추가되거나.
            string fullPath = temps[0] + "/" + temps[1] + "/" + temps[2] + "/" + path + "/" + path;

            if (System.IO.File.Exists(fullPath))
            {

            }
        }
	}
}
