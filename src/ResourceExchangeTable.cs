/*
 * Describes products that sell gold or nectar for gems, read from a data table by Parse. The table
 * gives only a percentage and the resource type. The amount a player gets (resourceToGain) and its
 * gem cost (price) are worked out on each read from the player's current storage. A purchase can
 * therefore never fill storage beyond its capacity. The thumbnail is loaded from the ShopThumb
 * icon folder on first access and cached.
 */
using System.Collections.Generic;

using UnityEngine;

public class ResourceExchangeTable
{
    public static ResourceExchangeTable instance;
    public Dictionary<int, ResourceExchangeTable> resourceExchangeTables = new Dictionary<int, ResourceExchangeTable>();

    private Texture2D _thumbnail;
    /// <summary>
    /// Product thumbnail as image.
    /// </summary>
    public Texture2D productThumbnail
    {
        get
        {
            // Same cached texture as thumbnail; both names trigger the same lazy load.
            return thumbnail;
        }
    }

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
            // A failed load leaves the cache null and is retried on the next access.
            if (_thumbnail == null)
            {
                _thumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
            }
            return _thumbnail;
        }
    }

    public float showLimit
    {
        get;
        private set;
    }

    public int percentage
    {
        get;
        private set;
    }

    public NguiController.CostType productType
    {
        get;
        private set;
    }

    /// <summary>
    /// Computed from live player data on every read, so it shrinks as storage fills. Example:
    /// capacity 10000, percentage 20 and stored 9000 give 20% of 10000 = 2000, clamped to the free
    /// space 10000 - 9000 = 1000, so 1000 is returned. A full store yields 0.
    /// </summary>
    public int resourceToGain
    {
        get
        {
            // Any productType other than GOLD takes the nectar branch.
            if (productType == NguiController.CostType.GOLD)
                return Mathf.RoundToInt(Mathf.Clamp(Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity * percentage / 100, 0, Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity - Main.instance.myPlayerDataManager.playerData.bgData.totalGold));
            else
                return Mathf.RoundToInt(Mathf.Clamp(Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity * percentage / 100, 0, Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar));
        }
    }

    public string price
    {
        get
        {
            // Depends on resourceToGain at the moment of the read, so the displayed cost changes
            // as the player's stored resources change.
            return Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(resourceToGain, productType).ToString();
        }
    }




    /// <summary>
    /// Returns productId mapped to row for every data row whose first cell is not empty. Row 0 is
    /// not read. A non-numeric numeric cell throws, and a repeated productId makes Dictionary.Add
    /// throw ArgumentException.
    /// </summary>
    public static Dictionary<int, ResourceExchangeTable> Parse(string tableName)
    {
        JInOut.Table table = new JInOut.Table(tableName);
        Dictionary<int, ResourceExchangeTable> dictionary = new Dictionary<int, ResourceExchangeTable>(table.rowCount);

        int productIdRow = table.GetKeyIndex("productId");
        int nameRow = table.GetKeyIndex("name");
        int thumbnailPathRow = table.GetKeyIndex("thumbnailPath");
        int showLimitRow = table.GetKeyIndex("showLimit");
        int percentageRow = table.GetKeyIndex("percentage");
        int productTypeRow = table.GetKeyIndex("resourceType");

        for (int i = 1; i < table.Rows.Count; i++)
        {
            ResourceExchangeTable row = new ResourceExchangeTable();
            if (table.GetValue(i, 0) == string.Empty) continue;

            row.productId = System.Convert.ToInt32(table.GetValue(i, productIdRow));
            // The cell holds a localization key; the stored name is the translated text.
            row.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameRow));
            row.thumbnailPath = table.GetValue(i, thumbnailPathRow);
            row.showLimit = System.Convert.ToSingle(table.GetValue(i, showLimitRow));
            row.percentage = System.Convert.ToInt32(table.GetValue(i, percentageRow));
            // Only resourceType 1 means gold; every other number, including 0, maps to nectar.
            row.productType = System.Convert.ToInt32(table.GetValue(i, productTypeRow)) == 1 ? NguiController.CostType.GOLD : NguiController.CostType.NECTAR;

            dictionary.Add(row.productId, row);
        }
        return dictionary;
    }
}
