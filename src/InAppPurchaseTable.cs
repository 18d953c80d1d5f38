/*
 * Builds the catalogue of purchasable products for the running store from a data table. Parse
 * reads each data row into an InAppPurchaseTable and localizes its name. Then, keyed on JWWW's
 * configured market type, it picks that market's product ID and store name, and leaves out rows
 * that have no ID for that market. The price, formattedPrice and currencyCode setters are public,
 * so other code can replace the table's price text after parsing. The thumbnail is loaded from the
 * ShopThumb icon folder on first access.
 */
using System.Collections.Generic;

using UnityEngine;

public class InAppPurchaseTable
{
    /// <summary>
    /// Cache behind thumbnail; stays null until the first read of that property.
    /// </summary>
    private Texture2D _thumbnail;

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

    public string trackingName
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
            // A null result from LoadResource leaves the cache empty, so the load is tried again
            // on the next read instead of being remembered as missing.
            if (_thumbnail == null)
            {
                _thumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
            }

            return _thumbnail;
        }
    }

    /// <summary>
    /// Unlike the other properties these have public setters, so values parsed from the table can
    /// be overwritten after Parse returns.
    /// </summary>
    public string price
    {
        get;
        set;
    }
    public string formattedPrice
    {
        get;
        set;
    }
    public string currencyCode
    {
        get;
        set;
    }

    public int gems
    {
        get;
        private set;
    }

    public int vipPoint
    {
        get;
        private set;
    }

    public string currentMarketProductId
    {
        get;
        private set;
    }

    public string androidId
    {
        get;
        private set;
    }

    public string appstoreId
    {
        get;
        private set;
    }

    public string tstoreId
    {
        get;
        private set;
    }

    public string nstoreId
    {
        get;
        private set;
    }

    public string facebookId
    {
        get;
        private set;
    }

    public string curStoreName
    {
        get;
        private set;
    }


    
    /// <summary>
    /// Returns productId mapped to row for the current market only. A non-numeric productId, gems
    /// or BonusVipPoint cell makes Convert.ToInt32 throw FormatException. A productId repeated
    /// among kept rows makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public static Dictionary<int, InAppPurchaseTable> Parse(string tableName)
    {
        JInOut.Table table = new JInOut.Table(tableName);
        Dictionary<int, InAppPurchaseTable> dictionary = new Dictionary<int, InAppPurchaseTable>(table.rowCount);

        // Each of these holds the column index that GetKeyIndex finds for a header key, despite
        // the Row suffix; the lookups are by name, so column order in the table does not matter.
        int productIdRow = table.GetKeyIndex("productId");
        int nameRow = table.GetKeyIndex("name");
        int trackingNameRow = table.GetKeyIndex("trackingName");
        int thumbnailPathRow = table.GetKeyIndex("thumbnailPath");
        int gemsRow = table.GetKeyIndex("gems");
        int vipPointRow = table.GetKeyIndex("BonusVipPoint");
        int googleIDRow = table.GetKeyIndex("androidId");
        int appstoreIDRow = table.GetKeyIndex("appstoreId");
        int tstoreIDRow = table.GetKeyIndex("tstoreId");

        int priceRow = table.GetKeyIndex("cost");
        int fpriceRow = table.GetKeyIndex("formattedPrice");
        int ccodeRow = table.GetKeyIndex("currencyCode");

        int tpriceRow = table.GetKeyIndex("tstoreCost");
        int tfpriceRow = table.GetKeyIndex("localFormattedPrice");
        int tccodeRow = table.GetKeyIndex("tstoreCurrencyCode");

        int nstoreIDRow = table.GetKeyIndex("nstoreId");

        int globalGoogleIDRow = table.GetKeyIndex("globalAndroidId");
        int globalAppstoreIDRow = table.GetKeyIndex("globalAppstoreId");
        int globalFacebookIDRow = table.GetKeyIndex("globalFacebookId");


        // Starts at 1, so row 0 is never read as a product.
        for (int i = 1; i < table.Rows.Count; i++)
        {
            InAppPurchaseTable row = new InAppPurchaseTable();
            // A row whose first cell is empty is skipped entirely, before any numeric conversion
            // can fail on it.
            if (table.GetValue(i, 0) == string.Empty) continue;

            row.productId = System.Convert.ToInt32(table.GetValue(i, productIdRow));
            // The table cell holds a localization key, not display text; the stored name is
            // already translated.
            row.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameRow));
            row.trackingName = table.GetValue(i, trackingNameRow);
            row.thumbnailPath = table.GetValue(i, thumbnailPathRow);

            row.gems = System.Convert.ToInt32(table.GetValue(i, gemsRow));
            row.vipPoint = System.Convert.ToInt32(table.GetValue(i, vipPointRow));
            // Cleared first so that a market the switch below does not fill still leaves these as
            // empty strings, which the emptiness checks further down rely on; facebookId gets no
            // such default and stays null outside FACEBOOK_CANVAS.
            row.androidId = string.Empty;
            row.appstoreId = string.Empty;

            // Only the ID column for the configured market is read; EDITOR reads the same global
            // Android column as GOOGLE_GLOBAL.
            switch(JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.EDITOR:
                    row.androidId = table.GetValue(i, globalGoogleIDRow);
                    break;
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                    row.androidId = table.GetValue(i, globalGoogleIDRow);
                    break;
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                    row.facebookId = table.GetValue(i, globalFacebookIDRow);
                    break;
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                    row.appstoreId = table.GetValue(i, globalAppstoreIDRow);
                    break;
            }

            // The tstore and nstore IDs are copied for every market, but no case below uses them
            // to decide inclusion.
            row.tstoreId = table.GetValue(i, tstoreIDRow);
            row.nstoreId = table.GetValue(i, nstoreIDRow);

            // Same market value as above, now choosing the ID that becomes currentMarketProductId
            // and the store name. A market type outside these four cases adds nothing, so Parse
            // returns an empty dictionary.
            switch(JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.EDITOR:
                    row.price = table.GetValue(i, priceRow);
                    row.formattedPrice = table.GetValue(i, fpriceRow);
                    row.currencyCode = table.GetValue(i, ccodeRow);
                    row.currentMarketProductId = row.androidId;
                    row.curStoreName = "google";
                    // A row is kept only when this market has an ID. Under GOOGLE_GLOBAL, a row
                    // with an empty globalAndroidId is dropped even if its globalAppstoreId is
                    // filled.
                    if (row.androidId != string.Empty)
                        dictionary.Add(row.productId, row);
                    break;
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                    row.price = table.GetValue(i, priceRow);
                    row.formattedPrice = table.GetValue(i, fpriceRow);
                    row.currencyCode = table.GetValue(i, ccodeRow);
                    row.currentMarketProductId = row.androidId;
                    row.curStoreName = "google";
                    if (row.androidId != string.Empty)
                        dictionary.Add(row.productId, row);
                    break;
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                    row.price = table.GetValue(i, priceRow);
                    row.formattedPrice = table.GetValue(i, fpriceRow);
                    row.currencyCode = table.GetValue(i, ccodeRow);
                    row.currentMarketProductId = row.facebookId;
                    row.curStoreName = "facebook";

                    if (row.facebookId != string.Empty)
                        dictionary.Add(row.productId, row);
                    break;
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                    row.price = table.GetValue(i, priceRow);
                    row.formattedPrice = table.GetValue(i, fpriceRow);
                    row.currencyCode = table.GetValue(i, ccodeRow);
                    row.currentMarketProductId = row.appstoreId;
                    row.curStoreName = "ios";

                    if (row.appstoreId != string.Empty)
                        dictionary.Add(row.productId, row);
                    break;
            }

        }

        // Sized from table.rowCount up front, but holds only the rows that passed the filters.
        return dictionary;
    }
    

}
