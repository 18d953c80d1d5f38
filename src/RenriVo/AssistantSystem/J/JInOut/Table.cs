using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace RenriVo.AssistantSystem.J.JInOut
{
    /// <summary>
    /// A data table read from the text of a Table/... resource: one line per row, cells split by
    /// tabs, or by commas (with double-quoted cells) when the first line has no tab. Row 0 holds
    /// the column names; GetKeyIndex finds a column by its name, ignoring case. A missing column
    /// or cell reads as an empty string; required lookups also log the missing column.
    /// </summary>
    public class Table
    {
        private List<List<string>> _rows = new List<List<string>>();

        public Table(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            bool isTabSeparated = lines[0].Contains("\t");

            foreach (string line in lines)
            {
                if (line.Length == 0)
                {
                    continue;
                }

                _rows.Add(isTabSeparated ? new List<string>(line.Split('\t')) : SplitCsvLine(line));
            }
        }

        /// <summary>
        /// Every row, the header row 0 included.
        /// </summary>
        public List<List<string>> Rows
        {
            get { return _rows; }
        }

        public int rowCount
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// Index of the column with this name in row 0, or -1.
        /// </summary>
        public int GetKeyIndex(string key, bool isRequired = false)
        {
            if (_rows.Count > 0)
            {
                List<string> header = _rows[0];
                for (int i = 0; i < header.Count; i++)
                {
                    if (string.Compare(header[i].Trim(), key, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }

            if (isRequired)
            {
                Debug.LogError("Table: no column " + key);
            }

            return -1;
        }

        public string GetValue(int row, int column)
        {
            if (row < 0 || row >= _rows.Count || column < 0 || column >= _rows[row].Count)
            {
                return string.Empty;
            }

            return _rows[row][column].Trim();
        }

        public string GetValue(int row, string key, bool isRequired = false)
        {
            return GetValue(row, GetKeyIndex(key, isRequired));
        }

        private static List<string> SplitCsvLine(string line)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (inQuotes)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                }
                else
                {
                    cell.Append(c);
                }
            }

            cells.Add(cell.ToString());
            return cells;
        }
    }
}
