/*
 * Loads guardian skill rules from a named table into a dictionary keyed by each row's Id. Parse
 * resolves the fixed columns once, then builds one instance per data row. Loop and cool time are
 * read with defaults, and a variable number of numbered trigger/value pairs is collected.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Guardian
{
    public class GuardianSkillRuleTable
    {
        public string id;
        public string skillName;
        public string target;
        public bool loop;
        public float coolTime;
        public List<TriggerSet> triggerSet = new List<TriggerSet>();

        public struct TriggerSet
        {
            public string type;
            public string value;

            public TriggerSet(string type, string value)
            {
                this.type = type;
                this.value = value;
            }
        }

        public static Dictionary<string, GuardianSkillRuleTable> Parse(string tableName)
        {
            Table table = new Table(tableName);
            Dictionary<string, GuardianSkillRuleTable> tables = new Dictionary<string, GuardianSkillRuleTable>(table.rowCount);

            int columnId = table.GetKeyIndex("Id", true);
            int columnSkillName = table.GetKeyIndex("SkillName", true);
            int columnTarget = table.GetKeyIndex("Target", true);
            int columnLoop = table.GetKeyIndex("Loop", true);
            int columnCoolTime = table.GetKeyIndex("CoolTime", true);

            // Data starts at row index 1, so row 0 is never read as a rule.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                GuardianSkillRuleTable instance = new GuardianSkillRuleTable();

                instance.id = table.GetValue(i, columnId);
                instance.skillName = table.GetValue(i, columnSkillName);
                instance.target = table.GetValue(i, columnTarget);
                string value = table.GetValue(i, columnLoop);
                // Only "t", in any case, means true; an empty cell or any other text gives false.
                instance.loop = string.IsNullOrEmpty(value) == false ? value.ToLower().Equals("t") : false;
                value = table.GetValue(i, columnCoolTime);
                // Parsed with the invariant culture so "1.5" reads as 1.5 under any device locale;
                // an empty cell gives 0.
                instance.coolTime = string.IsNullOrEmpty(value) == false ? System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0.0f;

                // Reads SkillTrigger1/Value1, SkillTrigger2/Value2 and so on in order, and stops
                // at the first empty trigger, so a gap ends the list even if later columns hold
                // data.
                int count = 0;
                do
                {
                    count += 1;
                    value = table.GetValue(i, "SkillTrigger" + count, false);
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    instance.triggerSet.Add(new TriggerSet(value, table.GetValue(i, "Value" + count, true)));
                } while (true);

                // Dictionary.Add throws on a duplicate key, so every row needs a distinct Id.
                tables.Add(instance.id, instance);
            }

            return tables;
        }
    }
}
