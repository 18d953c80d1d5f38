/*
 * Loads equipment voucher rows from a named table into objects keyed by id. The rows carry
 * localized names, a sell price, hero and equipment grades, and a voucher type. The type and
 * grades also choose a background sprite name and a thumbnail texture loaded through
 * ResourceManager.
 */
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Manager;
using LocalizationSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroEquipmentVoucherTable
    {
        public string id { get; private set; }
        public string name { get; private set; }
        /// <summary>
        /// Unlike the product table, inboxName is localized from its own column rather than derived
        /// from name.
        /// </summary>
        public string inboxName { get; private set; }
        public int sellPriceGold { get; private set; }
        public int heroGrade { get; private set; }
        public int equipmentGrade { get; private set; }
        public EquipmentVoucherType type { get; private set; }
        
        /// <summary>
        /// Uses the same grade 1/2/3 to Bad/Good/Best mapping as the product table. Any other
        /// equipmentGrade falls back to Bad.
        /// </summary>
        public string equipmentBgName
        {
            get
            {
                string bgName = "TicketBaseBig_Bad";

                switch (equipmentGrade)
                {
                    case 1:
                        bgName = "TicketBaseBig_Bad";
                        break;
                    case 2:
                        bgName = "TicketBaseBig_Good";
                        break;
                    case 3:
                        bgName = "TicketBaseBig_Best";
                        break;
                }

                return bgName;
            }
        }

        Texture2D _thumbnail;
        /// <summary>
        /// The texture is cached once loaded. If the load returns null, nothing is stored, so the
        /// next access tries the load again.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    string path = "Ticket_";

                    // Weapons and guards append equipmentGrade and then heroGrade as digits. For
                    // example, a weapon with equipmentGrade 2 and heroGrade 3 loads
                    // Icon/Result/Ticket_weapon23, while a wing always loads
                    // Icon/Result/Ticket_wing, whatever its grades.
                    if (type == EquipmentVoucherType.VOUCHER_WEAPON)
                    {
                        path += "weapon";
                        path += equipmentGrade.ToString() + heroGrade.ToString();
                    }
                    else if (type == EquipmentVoucherType.VOUCHER_WING)
                    {
                        path += "wing";
                    }
                    else
                    {
                        path += "guard";
                        path += equipmentGrade.ToString() + heroGrade.ToString();
                    }

                    _thumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/" + path); //path/resourcesPath/resourcesPath_Thumb.XXXX = Attachment.psd에서 확인
                }

                return _thumbnail;
            }
        }

        public static Dictionary<string, HeroEquipmentVoucherTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroEquipmentVoucherTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int nameIndex = table.GetKeyIndex("name");
            int inboxNameIndex = table.GetKeyIndex("inboxName");
            int sellPriceGoldIndex = table.GetKeyIndex("sellPriceGold");
            int heroGradeIndex = table.GetKeyIndex("heroGrade");
            int equipmentGradeIndex = table.GetKeyIndex("equipmentGrade");
            int equipmentTypeIndex = table.GetKeyIndex("equipmentType");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                var info = new HeroEquipmentVoucherTable();

                // Only a first cell equal to string.Empty skips the row. A null value would still
                // be processed.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                info.id = table.GetValue(i, idIndex);

                string value = table.GetValue(i, nameIndex);
                info.name = LocalizationTable.instance.GetString(value);

                value = table.GetValue(i, inboxNameIndex);
                info.inboxName = LocalizationTable.instance.GetString(value);

		        value = table.GetValue(i, sellPriceGoldIndex);
                info.sellPriceGold = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                // Empty grade cells skip the assignment, so the property keeps its default of 0.
                if (!string.IsNullOrEmpty(value = table.GetValue(i, heroGradeIndex)))
                    info.heroGrade = Convert.ToInt32(value);

                if (!string.IsNullOrEmpty(value = table.GetValue(i, equipmentGradeIndex)))
                    info.equipmentGrade = Convert.ToInt32(value);

                value = table.GetValue(i, equipmentTypeIndex);
                // equipmentType has no empty check. The text is uppercased and must name an
                // EquipmentVoucherType member, or Enum.Parse throws.
                info.type = (EquipmentVoucherType)Enum.Parse(typeof(EquipmentVoucherType), value.ToUpper());
                
                data.Add(info.id, info);
            }

            return data;
        }
    }
}
