/*
 * Parses CSV table text into country records keyed by id. The id, code and name columns are found
 * by their header keys.
 */
using System.Collections.Generic;

public class CountryCodeTableRecord
{
    public string id;
    public string code;
    public string name;

    /// <summary>
    /// Reading starts at row 1, so row 0 is never read as data. Rows with an empty first column are
    /// skipped, and a repeated id makes Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, CountryCodeTableRecord> Parse(string assetCSVText)
    {
        JInOut.Table table = new JInOut.Table(assetCSVText);

        if (table == null)
            return null;

        int id_column = table.GetKeyIndex("id");
        int code_column = table.GetKeyIndex("code");
        int name_column = table.GetKeyIndex("name");

        Dictionary<string, CountryCodeTableRecord> ret = new Dictionary<string, CountryCodeTableRecord>(table.rowCount);

        for (int i = 1; i < table.Rows.Count; i++)
        {
            if (table.GetValue(i, 0) == string.Empty)
                continue;

            CountryCodeTableRecord record = new CountryCodeTableRecord();
            record.id = table.GetValue(i, id_column);
            record.code = table.GetValue(i, code_column);
            record.name = table.GetValue(i, name_column);

            ret.Add(record.id, record);
        }

        return ret;
    }
}
