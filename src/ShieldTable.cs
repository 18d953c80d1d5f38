/*
 * Describes gem-priced shield products read from a data table. Parse turns each data row into a
 * ShieldTable with a localized name and description. It stores the duration and cooldown in
 * milliseconds, converted from whole days in the table. The cost stays as the raw cell text, and
 * the thumbnail is loaded from the ShopThumb icon folder on first access and cached.
 */
using System.Collections.Generic;

using UnityEngine;

public class ShieldTable
{
    public static ShieldTable instance;
    public Dictionary<int, ShieldTable> shieldTables = new Dictionary<int, ShieldTable>();

    private Texture2D _productThumbnail;

    public int productId
    {
        get;
        private set;
    }

    public string name
    {
        get;
        private set;
    }

    public string thumbnailPath
    {
        get;
        private set;
    }

    public Texture2D thumbnail
    {
        get
        {
            // A failed load leaves the cache null, so the next read tries again.
            if (_productThumbnail == null)
            {
                _productThumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
            }

            return _productThumbnail;
        }
    }

    public string price
    {
        get;
        private set;
    }

    public long duration
    {
        get;
        private set;
    }

    public long cooldown
    {
        get;
        private set;
    }

    public NguiController.CostType productCostType
    {
        get
        {
            // Every shield is priced in gems; the table has no cost-type column.
            return NguiController.CostType.GEM;
        }
    }

    public string desc
    {
        get;
        private set;
    }




    /// <summary>
    /// Returns productId mapped to row for each data row with a non-empty first cell; row 0 is not
    /// read. Non-numeric productId, duration or cooldown cells throw, and a repeated productId
    /// makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public static Dictionary<int, ShieldTable> Parse(string tableName)
    {
        JInOut.Table table = new JInOut.Table(tableName);
        Dictionary<int, ShieldTable> dictionary = new Dictionary<int, ShieldTable>(table.rowCount);

        int productIdRow = table.GetKeyIndex("productId");
        int nameRow = table.GetKeyIndex("name");
        int thumbnailPathRow = table.GetKeyIndex("thumbnailPath");
        int priceRow = table.GetKeyIndex("cost");
        int durationRow = table.GetKeyIndex("duration");
        int cooldownRow = table.GetKeyIndex("cooldown");
        int descRow = table.GetKeyIndex("desc");
        
        for (int i = 1; i < table.Rows.Count; i++)
        {
            ShieldTable row = new ShieldTable();
            if (table.GetValue(i, 0) == string.Empty) continue;

            row.productId = System.Convert.ToInt32(table.GetValue(i, productIdRow));
            row.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameRow));
            row.thumbnailPath = table.GetValue(i, thumbnailPathRow);
            // Kept as the raw cell text, not parsed into a number.
            row.price = table.GetValue(i, priceRow);
            // 86400000 is 24 * 60 * 60 * 1000, so a table value of 1 day becomes 86400000 ms and 3
            // days become 259200000 ms; cooldown below uses the same conversion.
            row.duration = System.Convert.ToInt64(table.GetValue(i, durationRow)) * 86400000;
            row.cooldown = System.Convert.ToInt64(table.GetValue(i, cooldownRow)) * 86400000;
            // The cell holds a localization key; the stored desc is the translated text.
            row.desc = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, descRow));

            dictionary.Add(row.productId, row);
        }
        return dictionary;
            
    }

}
