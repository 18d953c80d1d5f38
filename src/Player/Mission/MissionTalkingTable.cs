/*
 * Builds the list of talking entries from a named table. Column positions are looked up once by
 * header name, then each data row whose first column is not empty becomes one entry with its flags
 * and strings filled in.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System.Collections.Generic;

namespace Player.Mission
{
    public class MissionTalkingTable
    {
        public string useAnimation { get; private set; }
        public bool useOnce { get; private set; }
        public bool isLeft { get; private set; }
        public string emotion_Desc { get; private set; }
        public string localizationID { get; private set; }

        public static List<MissionTalkingTable> Parse(string tableName)
        {
            Table table = new Table(tableName);

            // The capacity is only a hint, since rows skipped below make the final count smaller.
            List<MissionTalkingTable> talingTable = new List<MissionTalkingTable>(table.rowCount);

            int useAnimationKeyIndex = table.GetKeyIndex("UseAnimation", true);
            int useOnceKeyIndex = table.GetKeyIndex("UseOnce", true);
            int isLeftKeyIndex = table.GetKeyIndex("isLeft", true);
            int emotionDescKeyIndex = table.GetKeyIndex("Emotion_Desc", true);
            int localizationIDKeyIndex = table.GetKeyIndex("LocalizationID", true);

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                MissionTalkingTable talking = new MissionTalkingTable();

                // Rows whose first cell is empty are skipped, so blank spacer rows add nothing.
                if (table.GetValue(i, 0) != string.Empty)
                {
                    talking.useAnimation = table.GetValue(i, useAnimationKeyIndex);
                    string value = table.GetValue(i, useOnceKeyIndex);
                    // Only a cell equal to "t" in any case counts as true. "T" gives true, but
                    // "TRUE" lowers to "true" and gives false, and an empty cell gives false.
                    talking.useOnce = string.IsNullOrEmpty(value) ? false : value.ToLower().Equals("t");
                    value = table.GetValue(i, isLeftKeyIndex);
                    talking.isLeft = string.IsNullOrEmpty(value) ? false : value.ToLower().Equals("t"); ;
                    // The prefix is always added, so an empty cell still yields the bare folder
                    // path.
                    talking.emotion_Desc = "GUIPrefabs/MissionScene/" + table.GetValue(i, emotionDescKeyIndex);
                    talking.localizationID = table.GetValue(i, localizationIDKeyIndex);

                    talingTable.Add(talking);
                }
            }

            return talingTable;
        }
    }
}
