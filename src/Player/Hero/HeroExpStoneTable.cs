/*
 * Loads hero exp stone rows from a named table, keyed by id, each with a grade, an exp amount and
 * a localized name. The grade also builds the stone's thumbnail path, which is loaded lazily
 * through ResourceManager.
 */
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Manager;
using LocalizationSystem;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Player.Hero
{
	public class HeroExpStoneTable
    {
        public string id { get; private set; }
        public int grade { get; private set; }
        public int exp { get; private set; }
        public string name { get; private set; }

        Texture2D _thumbnail;
        /// <summary>
        /// The path depends only on grade. A null load result is not cached, so each access retries
        /// until a texture is found.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    //Resources 및 AssetFolders 이후로 사용하던 코드는 변경해야 하지만 Asset번들로 사용하지
                    // 않을 경우 이 방법 밖에 없다.. 패스에 폴더 이름이 추가되거나.
                    StringBuilder sb = new StringBuilder("GUIImages/HeroExpStone/heroexpstone_lv");
                    // The grade is appended as plain digits. For example, grade 3 loads
                    // GUIImages/HeroExpStone/heroexpstone_lv3, and grade 0 from an empty cell
                    // loads heroexpstone_lv0.
                    sb.Append(grade);
                    string path = sb.ToString();

                    _thumbnail = ResourceManager.instance.LoadResource<Texture2D>(path);
                }

                return _thumbnail;
            }
        }

        public static Dictionary<string, HeroExpStoneTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroExpStoneTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int gradeIndex = table.GetKeyIndex("grade");
            int expIndex = table.GetKeyIndex("exp");
            // This column header is "Name" with a capital N, unlike the lower-case headers used
            // elsewhere.
            int nameIndex = table.GetKeyIndex("Name");
            
            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                var info = new HeroExpStoneTable();

                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                string value = string.Empty;

                info.id = table.GetValue(i, idIndex);

                value = table.GetValue(i, gradeIndex);
                // Empty grade and exp cells become 0, while non-numeric text throws
                // FormatException.
                info.grade = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, expIndex);
                info.exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, nameIndex);
                // The cell is a localization key. name holds the string that LocalizationTable
                // returns for it.
                info.name = LocalizationTable.instance.GetString(value);

                data.Add(info.id, info);
            }

            return data;
        }
    }
}
