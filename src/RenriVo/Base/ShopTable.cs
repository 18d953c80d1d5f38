/*
 * Loads the shop's data tables from text assets and answers lookups over them. ShopTable.Init
 * parses the in-app purchase, resource exchange, shield, nickname-change and guild guardian tables
 * into dictionaries in that order, then reads the shop item list. InAppPurchaseTable keeps only
 * products that carry an id for the market type set in JWWW. SetGemTablePidList later overwrites
 * their display price and currency with values reported by the store. Each Parse method looks up
 * column positions by name once, walks rows from index 1 and skips rows whose first cell is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RenriVo.Base
{
	/// <summary>
	/// One purchasable store product built by Parse from a table row; which store id fields get
	/// filled depends on the market type at parse time.
	/// </summary>
	public class InAppPurchaseTable
	{
		public  int productId { get; private set; }
		public  ProductType productType { get; private set; }
		public  string name { get; private set; }
		public  string trackingName { get; private set; }
        public string thumbnailPath { get; private set; }

        private Texture2D _thumbnail = null;
        /// <summary>
        /// Loads Icon/ShopThumb/ plus thumbnailPath through ResourceManager on first read and
        /// caches it. Only a non-null result is kept, so a missing image is looked up again on
        /// every access.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if( _thumbnail == null  )
                {
                    _thumbnail = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>( "Icon/ShopThumb/" + thumbnailPath );
                    if (_thumbnail == null)
                    {
                    }
                }
                return _thumbnail;
            }
        }
        /// <summary>
        /// Parse fills price with the raw text of the same cell that cost is read from.
        /// SetGemTablePidList never changes price or currencyCode, unlike formattedPrice.
        /// </summary>
        public  string price { get; set; }
        public  string formattedPrice { get; set; }
        public  string currencyCode { get; set; }
		/// <summary>
		/// Read with the invariant culture, so a cell such as 4.99 parses as 4.99 whatever the
		/// device locale.
		/// </summary>
		public  float cost { get; set; }
		public  int gems { get; private set; }
		public  int vipPoint { get; private set; }
		/// <summary>
		/// Parse points this at the id for the running market (androidId, facebookId, appstoreId or
		/// windowsStoreId) and sets curStoreName alongside it.
		/// </summary>
		public  string currentMarketProductId { get; private set; }
		public  string androidId { get; private set; }
		public  string androidIdLine { get; private set; }
		public  string appstoreId { get; private set; }
		public  string appstoreIdLine { get; private set; }
		public  string facebookId { get; private set; }
		public  string windowsStoreId { get; private set; }
		
		public  string curStoreName { get; private set; }

		/// <summary>
		/// These start as copies of price and currencyCode. SetGemTablePidList replaces them with
		/// the store's values, with priceFromMarket reduced to digits and dots.
		/// </summary>
		public  string priceFromMarket { get; set; }
		public  string currencyFromMarket { get; set; }
		
		public string imagePath { get; set; }
		
		/// <summary>
		/// Returns records keyed by productId. Throws if the productId, gems or vipPoint cells are
		/// not integers. It also throws if productType names no member of ProductType, since
		/// Enum.Parse is case-sensitive here. Two kept rows with the same productId throw too,
		/// because Dictionary.Add rejects duplicates. It needs LocalizationTable.instance and
		/// JWWW.instance.myIni to be ready, since every row reads both.
		/// </summary>
		public static Dictionary<int, InAppPurchaseTable> Parse( string tableName )
        {
          
            // tableName receives the text of the asset (see LoadGemTable), not a file name.
            AssistantSystem.J.JInOut.Table table = new AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<int, InAppPurchaseTable> records = new Dictionary<int, InAppPurchaseTable>( table.rowCount );

            int productIdIndex = table.GetKeyIndex( "productId" );
            int productTypeIndex = table.GetKeyIndex( "productType" );
            int nameIndex = table.GetKeyIndex( "name" );
            int trackingNameIndex = table.GetKeyIndex( "trackingName" );
            int thumbnailPathIndex = table.GetKeyIndex( "thumbnailPath" );
            int gemsIndex = table.GetKeyIndex( "gems" );
            int vipPointIndex = table.GetKeyIndex( "BonusVipPoint" );
            int costIndex = table.GetKeyIndex( "cost" );
            int formattedPriceIndex = table.GetKeyIndex( "formattedPrice" );
            int currencyCodeIndex = table.GetKeyIndex( "currencyCode" );

            int globalAndroidIdIndex = table.GetKeyIndex( "globalAndroidId" );
			int globalAppstoreIdIndex = table.GetKeyIndex( "globalAppstoreId" );
            int globalFacebookIdIndex = table.GetKeyIndex( "globalFacebookId" );
			int globalWindowsStoreIdIndex = table.GetKeyIndex( "globalWindowsStoreId" );
			
			int lineAndroidIdIndex = table.GetKeyIndex( "lineAndroidId" );
			int lineAppstoreIdIndex = table.GetKeyIndex( "lineAppstoreId" );

			
			int imagePathIndex = table.GetKeyIndex( "imagePath" );

            // Starts at 1, so row 0 is never read as a record.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                InAppPurchaseTable record = new InAppPurchaseTable();
                // A row with an empty first cell is skipped before any conversion, so blank rows
                // do not throw.
                if ( table.GetValue( i, 0 ) == string.Empty )
                {
                    continue;
                }
                record.productId = System.Convert.ToInt32( table.GetValue(i, productIdIndex));
                record.productType = (ProductType)System.Enum.Parse(typeof(ProductType), table.GetValue(i, productTypeIndex) );
                // name holds the localized string for the key in the cell, not the cell itself.
                record.name = LocalizationSystem.LocalizationTable.instance.GetString( table.GetValue(i, nameIndex ) );
                record.trackingName = table.GetValue(i, trackingNameIndex );
                record.thumbnailPath = table.GetValue(i, thumbnailPathIndex );
                record.cost = (float)System.Convert.ToDouble( table.GetValue( i, costIndex ) , System.Globalization.CultureInfo.InvariantCulture);
                record.gems = System.Convert.ToInt32( table.GetValue(i, gemsIndex ) );
				record.vipPoint = System.Convert.ToInt32( table.GetValue(i, vipPointIndex ) );
				record.imagePath = table.GetValue(i, imagePathIndex );

				// Preset to empty so the market checks below compare against empty when the
				// running market does not fill these ids.
				record.androidId = string.Empty;
				record.appstoreId = string.Empty;

				// Fills only the id column for the running market. EDITOR reads the Google column,
				// so editor runs see the Google catalogue. Market types not listed fill no id.
				switch( AssistantSystem.J.JWWW.instance.myIni.marketType )
				{
					case AssistantSystem.J.JWWW.MyIni.MarketType.EDITOR:
					case AssistantSystem.J.JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
						record.androidId = table.GetValue( i, globalAndroidIdIndex);
						record.androidIdLine = string.Empty;
						break;
					case AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
						record.facebookId = table.GetValue(i, globalFacebookIdIndex);
						break;
					case AssistantSystem.J.JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
						record.appstoreId = table.GetValue(i, globalAppstoreIdIndex );
						record.appstoreIdLine = string.Empty;
						break;
					case AssistantSystem.J.JWWW.MyIni.MarketType.WINDOWS_STORE:
						record.windowsStoreId = table.GetValue(i, globalWindowsStoreIdIndex );
						break;
				}
			
				// This second switch sets the price, display price and currency from the table and
				// points currentMarketProductId at the id filled above. It adds the record only
				// when that id is non-empty. A product without an id for this market, or any
				// market type not listed, is left out of the result.
				switch( AssistantSystem.J.JWWW.instance.myIni.marketType )
				{
					case AssistantSystem.J.JWWW.MyIni.MarketType.EDITOR:
					case AssistantSystem.J.JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                        {
                            // price and priceFromMarket both get the raw cost text, for example
                            // 4.99, until the store reports its own price.
                            string _price = record.price = record.priceFromMarket = table.GetValue( i, costIndex );
							record.formattedPrice = table.GetValue(i, formattedPriceIndex );
							string _currencyCode = record.currencyCode = record.currencyFromMarket = table.GetValue(i, currencyCodeIndex );
							
							record.currentMarketProductId = record.androidId;
							// curStoreName is google in the editor too, since EDITOR shares this
							// branch.
							record.curStoreName = "google";

                            record.priceFromMarket = record.price;
							if ( record.androidId != string.Empty ) 
							{
								records.Add( record.productId, record );
							}
						}
						break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                        {
                            string _price = record.price = record.priceFromMarket = table.GetValue(i, costIndex);
                            record.formattedPrice = table.GetValue(i, formattedPriceIndex);
                            string _currencyCode = record.currencyCode = record.currencyFromMarket = table.GetValue(i, currencyCodeIndex);

                            record.currentMarketProductId = record.facebookId;
                            record.curStoreName = "facebook";

                            if (record.facebookId != string.Empty)
                            {
                                records.Add(record.productId, record);
                            }
                        }
                        break;
					case AssistantSystem.J.JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
						{
                            string _price = record.price = record.priceFromMarket = table.GetValue(i, costIndex );

							record.formattedPrice = table.GetValue(i, formattedPriceIndex );
							string _currencyCode = record.currencyCode = record.currencyFromMarket = table.GetValue(i, currencyCodeIndex );
							
							record.currentMarketProductId = record.appstoreId;
							record.curStoreName = "ios";
							
							if ( record.appstoreId != string.Empty ) 
							{
                                records.Add(record.productId, record);

                            }

                        }
						break;
					case AssistantSystem.J.JWWW.MyIni.MarketType.WINDOWS_STORE:
						{
                            string _price = record.price = record.priceFromMarket = table.GetValue(i, costIndex);
							
							record.formattedPrice = table.GetValue(i, formattedPriceIndex );
							string _currencyCode = record.currencyCode = record.currencyFromMarket = table.GetValue(i, currencyCodeIndex );
							
							record.currentMarketProductId = record.windowsStoreId;
							record.curStoreName = "windowsstore";
							
							if ( record.windowsStoreId != string.Empty ) 
							{
								records.Add( record.productId, record );
							}
						}
						break;
				}
			}
			
			return records;
		}

        /// <summary>
        /// Rows are matched to these members by name through Enum.Parse, so renaming a member stops
        /// rows using the old name from parsing.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum ProductType
        {
            MONTHLYCARD = 1,
            BG = 2,
            GEM = 3,
            RESOURCEEXCHANGE = 4,
            SHIELD = 5,
            SPECIALOFFER = 6,
            BOOSTERPACK = 8,
            HEROPACK = 9,
        }

	}

    /// <summary>
    /// Resource offer whose amount and gem price are recomputed from the player's current storage
    /// on every read.
    /// </summary>
    public class ResourceExchangeTable
    {
        public static ResourceExchangeTable instance;
        public Dictionary<int, ResourceExchangeTable> resourceExchangeTables = new Dictionary<int, ResourceExchangeTable>();

        private Texture2D _thumbnail = null;
        /// <summary>
        /// Returns the same lazily loaded image as thumbnail.
        /// </summary>
        public Texture2D productThumbnail
        {
            get
            {
                return thumbnail;
            }
        }
        public int productId { get; private set; }
        public string name { get; private set; }
        public string thumbnailPath { get; private set; }

        /// <summary>
        /// Same lazy load and retry-on-null rule as InAppPurchaseTable.thumbnail.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    _thumbnail = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
                    if (_thumbnail == null)
                    {
                    }
                }
                return _thumbnail;
            }
        }

        public float showLimit { get; private set; }
        public int percentage { get; private set; }
        public RenriVo.GUI.NguiController.CostType productType { get; private set; }

        /// <summary>
        /// Takes percentage of the player's total capacity for the resource, clamps it between 0
        /// and the free space left, then rounds. Example: capacity 10000, percentage 20 and 9000
        /// stored give 2000, clamped to 1000. A full store gives 0. A productType other than GOLD,
        /// NECTAR or AETHER returns 100.
        /// </summary>
        public int resourceToGain
        {
            get
            {
                switch (productType)
                {
                    case RenriVo.GUI.NguiController.CostType.GOLD:
                        return Mathf.RoundToInt(Mathf.Clamp(Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity * percentage / 100, 0, 
                            Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold));
                    case RenriVo.GUI.NguiController.CostType.NECTAR:
                        return Mathf.RoundToInt(Mathf.Clamp(Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity * percentage / 100, 0, 
                            Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar));
                    case RenriVo.GUI.NguiController.CostType.AETHER:
                        return Mathf.RoundToInt(Mathf.Clamp(Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity * percentage / 100, 0, 
                            Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether));
                }
                return 100;
            }
        }

        /// <summary>
        /// Gem cost of resourceToGain as text, asked from basicData.CalcResourceToGem on each read,
        /// so it follows the player's current storage.
        /// </summary>
        public string price
        {
            get
            {
                return Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(resourceToGain, productType).ToString();
            }
        }

        /// <summary>
        /// Reads rows the same way as InAppPurchaseTable.Parse but keeps every non-blank row
        /// whatever the market. showLimit uses the invariant culture, and a duplicate productId
        /// throws.
        /// </summary>
        public static Dictionary<int, ResourceExchangeTable> Parse(string tableName)
        {
            AssistantSystem.J.JInOut.Table table = new AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<int, ResourceExchangeTable> records = new Dictionary<int, ResourceExchangeTable>(table.rowCount);

            int productIdIndex = table.GetKeyIndex("productId");
            int nameIndex = table.GetKeyIndex("name");
            int thumbnailPathIndex = table.GetKeyIndex("thumbnailPath");
            int showLimitIndex = table.GetKeyIndex("showLimit");
            int percentageIndex = table.GetKeyIndex("percentage");
            int resourceTypeIndex = table.GetKeyIndex("resourceType");

            for (int i = 1; i < table.Rows.Count; i++)
            {
                ResourceExchangeTable record = new ResourceExchangeTable();
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }
                record.productId = System.Convert.ToInt32(table.GetValue(i, productIdIndex));
                record.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameIndex));
                record.thumbnailPath = table.GetValue(i, thumbnailPathIndex);
                record.showLimit = System.Convert.ToSingle(table.GetValue(i, showLimitIndex), System.Globalization.CultureInfo.InvariantCulture);
                record.percentage = System.Convert.ToInt32(table.GetValue(i, percentageIndex));
                // resourceType 1, 2 and 3 map to GOLD, NECTAR and AETHER. Any other number leaves
                // productType at the enum's default value.
                int productType = System.Convert.ToInt32(table.GetValue(i, resourceTypeIndex));
                switch (productType)
                {
                    case 1:
                        record.productType = RenriVo.GUI.NguiController.CostType.GOLD;
                        break;
                    case 2:
                        record.productType = RenriVo.GUI.NguiController.CostType.NECTAR;
                        break;
                    case 3:
                        record.productType = RenriVo.GUI.NguiController.CostType.AETHER;
                        break;
                }
                records.Add(record.productId, record);
            }
            return records;
        }
    }

    /// <summary>
    /// Shield product; price keeps the cost cell as text, and duration and cooldown are held in
    /// milliseconds.
    /// </summary>
    public class ShieldTable
    {
        public static ShieldTable instance;
        public Dictionary<int, ShieldTable> shieldTables = new Dictionary<int, ShieldTable>();

        private Texture2D _productThumbnail = null;

        public int productId { get; private set; }
        public string name { get; private set; }
        public string thumbnailPath { get; private set; }

        public Texture2D thumbnail
        {
            get
            {
                if (_productThumbnail == null)
                {
                    _productThumbnail = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + thumbnailPath);
                    if (_productThumbnail == null)
                    {
                    }
                }
                return _productThumbnail;
            }
        }

        public string price { get; private set; }
        public long duration { get; private set; }
        public long cooldown { get; private set; }

        /// <summary>
        /// Fixed value: shields are always paid in gems.
        /// </summary>
        public RenriVo.GUI.NguiController.CostType productCostType
        {
            get
            {
                return RenriVo.GUI.NguiController.CostType.GEM;
            }
        }

        public string desc { get; private set; }

        public static Dictionary<int, ShieldTable> Parse(string tableName)
        {
            AssistantSystem.J.JInOut.Table table = new AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<int, ShieldTable> records = new Dictionary<int, ShieldTable>(table.rowCount);

            int productIdIndex = table.GetKeyIndex("productId");
            int nameIndex = table.GetKeyIndex("name");
            int thumbnailPathIndex = table.GetKeyIndex("thumbnailPath");
            int costIndex = table.GetKeyIndex("cost");
            int durationIndex = table.GetKeyIndex("duration");
            int cooldownIndex = table.GetKeyIndex("cooldown");
            int descIndex = table.GetKeyIndex("desc");


            for (int i = 1; i < table.Rows.Count; i++)
            {
                ShieldTable record = new ShieldTable();
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }
                record.productId = System.Convert.ToInt32(table.GetValue(i, productIdIndex));
                record.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameIndex));
                record.thumbnailPath = table.GetValue(i, thumbnailPathIndex);
                record.price = table.GetValue(i, costIndex);
                // The duration and cooldown cells count days and are stored in milliseconds at
                // 1000 * 60 * 60 * 24 = 86,400,000 per day, so 3 becomes 259,200,000. The product
                // is computed in long because Convert.ToInt64 comes first, so it does not overflow
                // int.
                record.duration = System.Convert.ToInt64(table.GetValue(i, durationIndex)) * 1000 * 60 * 60 * 24;
                record.cooldown = System.Convert.ToInt64(table.GetValue(i, cooldownIndex)) * 1000 * 60 * 60 * 24;
                record.desc = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, descIndex));

                records.Add(record.productId, record);
            }
            return records;
        }
    }

    /// <summary>
    /// Shop table registered with TableManager. It holds the shop item list keyed by shopId and one
    /// dictionary per product kind.
    /// </summary>
    public class ShopTable : Table
    {
        /// <summary>
        /// Parsed from upper-cased cells by name. Members count up from NONE = 0 to GEM = 11, then
        /// EVENT jumps to 13, so AETHER is 14 and EMBLEM 15.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum ShopCategory
        {
            NONE = 0,
            ATTACK,
            DECORATION,
            DEFENSE,
            RESOURCE,
            SHIELD,
            TREASURE,
            BUILDER,
            MISSION,
            GOLD,
            NECTAR,
            GEM,
            EVENT = 13,
            AETHER,
            EMBLEM
        }
        /// <summary>
        /// Shares BG, GEM, RESOURCEEXCHANGE and SHIELD (2 to 5) with
        /// InAppPurchaseTable.ProductType, but the two enums differ from 6 on and are not
        /// interchangeable.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum ProductType
        {
            BG = 2,
            GEM = 3,
            RESOURCEEXCHANGE = 4,
            SHIELD = 5,
            HERO = 6,
            MONTHLYCARD_FIRST = 7,
            MONTHLYCARD_REPURCHASE = 8,
            CHANGE_NICKNAME = 9,
            EVENTSHOP_PRODUCT = 10,
            EMBLEM = 11
        }

        /// <summary>
        /// One shop row: shopId is its key in shopItems, and productType and productId pick the
        /// product record.
        /// </summary>
        public class ShopItem
        {
            public string shopId;
            public ShopCategory category;
            public ProductType productType;
            public int productId;
            public int shopCode;
        }

        private static ShopTable _instance = null;

        public Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();

        public Dictionary<int, InAppPurchaseTable> gemTables = new Dictionary<int, InAppPurchaseTable>();
        public Dictionary<int, ShieldTable> shieldTables = new Dictionary<int, ShieldTable>();
        public Dictionary<string, ChangeNicknameTable> changeNicknameTables = new Dictionary<string, ChangeNicknameTable>();
        public Dictionary<int, ResourceExchangeTable> resourceExchangeTables = new Dictionary<int, ResourceExchangeTable>();
        public Dictionary<string, GuildGuardianShopTableRecord> guildGuardianTable = new Dictionary<string, GuildGuardianShopTableRecord>();

        /// <summary>
        /// Asks TableManager for the registered ShopTable on first use and caches it. While none is
        /// registered the lookup yields null and is repeated on the next read, and Destroy clears
        /// the cache.
        /// </summary>
        public static ShopTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<ShopTable>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns false at the first missing product asset, leaving tables loaded before it in
        /// place and the shop item list unread. The shop item list is loaded last, after all five
        /// product tables.
        /// </summary>
        public override bool Init()
        {
            if (!LoadGemTable())
            {
                return false;
            }
            if (!LoadResourceExchangeTable())
            {
                return false;
            }

            if (!LoadShieldTable())
            {
                return false;
            }
            if (!LoadChangeNameTable())
            {
                return false;
            }
            if (!LoadGuildGuardianShopTable())
            {
                return false;
            }

            TextAsset table = new TextAsset();
            // Parse receives the asset's text.
            table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/ShopTableForGlobal");
            Parse(table.text);

            return true;
        }

        /// <summary>
        /// Clears only the cached instance; the dictionaries are left as they are.
        /// </summary>
        public override void Destroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Returns false when the asset is absent. Otherwise it replaces gemTables with a new
        /// dictionary, so code still holding the old one keeps the old records.
        /// </summary>
        private bool LoadGemTable()
        {
            string path = "Table/InAppPurchaseTable";
            TextAsset table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>(path);
            if (table == null)
            {
                return false;
            }
            gemTables = InAppPurchaseTable.Parse(table.text);
            return true;
        }

        /// <summary>
        /// The loaders below follow the same pattern: false if the asset is missing, otherwise the
        /// field is replaced with a freshly parsed dictionary.
        /// </summary>
        private bool LoadResourceExchangeTable()
        {
            TextAsset table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/ResourceExchangeTable");
            if (table == null)
            {
                return false;
            }
            resourceExchangeTables = ResourceExchangeTable.Parse(table.text);
            return true;
        }

        private bool LoadShieldTable()
        {
            TextAsset table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/ShieldTable");
            if (table == null)
            {
                return false;
            }
            shieldTables = ShieldTable.Parse(table.text);
            return true;
        }
        private bool LoadChangeNameTable()
        {
            TextAsset table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/ChangeNicknameTable");
            if (table == null)
            {
                return false;
            }
            changeNicknameTables = ChangeNicknameTable.Parse(table.text);
            return true;
        }

        private bool LoadGuildGuardianShopTable()
        {
            TextAsset table = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/GuildGuardianShopTable");
            if (table == null)
            {
                return false;
            }
            guildGuardianTable = GuildGuardianShopTableRecord.Parse(table.text);
            return true;
        }
        /// <summary>
        /// Rebuilds shopItems from the asset text. Clearing first lets Init run again without
        /// duplicate-key errors, though a shopId repeated within the text still throws. category
        /// and productType are upper-cased before Enum.Parse, so Attack and ATTACK both parse.
        /// </summary>
        private void Parse(string tableName)
        {
            shopItems.Clear();

            AssistantSystem.J.JInOut.Table table = new AssistantSystem.J.JInOut.Table(tableName);

            int shopIdIndex = table.GetKeyIndex("shopId");
            int categoryIndex = table.GetKeyIndex("category");
            int productTypeIndex = table.GetKeyIndex("productType");
            int productIdIndex = table.GetKeyIndex("productId");
            int shopCodeIndex = table.GetKeyIndex("shopCode");

            for (int i = 1; i < table.Rows.Count; i++)
            {
                ShopItem item = new ShopItem();
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }
                item.shopId = table.GetValue(i, shopIdIndex);
                item.category = (ShopCategory)System.Enum.Parse(typeof(ShopCategory), table.GetValue(i, categoryIndex).ToUpper());
                item.productType = (ProductType)System.Enum.Parse(typeof(ProductType), table.GetValue(i, productTypeIndex).ToUpper());
                item.productId = System.Convert.ToInt32(table.GetValue(i, productIdIndex));
                item.shopCode = System.Convert.ToInt32(table.GetValue(i, shopCodeIndex));
                shopItems.Add(item.shopId, item);
            }
        }

        /// <summary>
        /// Returns null when shopId is absent instead of throwing.
        /// </summary>
        public ShopItem GetShopItem(string shopId)
        {
            ShopItem result = null;
            shopItems.TryGetValue(shopId, out result);
            return result;
        }

        /// <summary>
        /// Linear scan that returns the first item with this productId in dictionary order,
        /// whatever its productType; null if none matches.
        /// </summary>
        public ShopItem GetShopItemByProductId(int productId)
        {
            foreach (var shopItem in shopItems)
            {
                if (shopItem.Value.productId == productId)
                {
                    return shopItem.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call; the list is empty when no item has the category.
        /// </summary>
        public List<ShopItem> GetShopItemsByCategory(ShopCategory category)
        {
            return shopItems.Where(shopItem => { return shopItem.Value.category == category; }).Select(shopItem => { return shopItem.Value; }).ToList();
        }

        /// <summary>
        /// Reads BgTable's product dictionary, not this table; returns null if the id is absent.
        /// </summary>
        public Player.Bg.BgProductTable GetBgProductTable(int productId)
        {
            if (Player.Bg.BgTable.instance.bgProductTables.ContainsKey(productId))
            {
                return Player.Bg.BgTable.instance.bgProductTables[productId];
            }
            return null;
        }

        public InAppPurchaseTable GetGemTable(int productId)
        {
            if (gemTables.ContainsKey(productId))
            {
                return gemTables[productId];
            }
            return null;
        }

        /// <summary>
        /// Matches androidId only, by linear scan. The first record in dictionary order wins, and
        /// it returns null if none matches.
        /// </summary>
        public InAppPurchaseTable GetGemTable(string androidId)
        {
            foreach (var table in gemTables)
            {
                if (table.Value.androidId == androidId)
                {
                    return table.Value;
                }
            }
            return null;
        }

        public ResourceExchangeTable GetResourceExchangeTable(int productId)
        {
            if (resourceExchangeTables.ContainsKey(productId))
            {
                return resourceExchangeTables[productId];
            }
            return null;
        }

        public ShieldTable GetShieldTable(int productId)
        {
            if (shieldTables.ContainsKey(productId))
            {
                return shieldTables[productId];
            }
            return null;
        }
        public ChangeNicknameTable GetChangeNicknameTable(string productId)
        {
            if (changeNicknameTables.ContainsKey(productId))
            {
                return changeNicknameTables[productId];
            }
            return null;
        }
        /// <summary>
        /// Returns one slot per gem record, in dictionary order, holding the record's id for the
        /// current market. On EDITOR, FACEBOOK_CANVAS and unlisted markets the slots stay null.
        /// Parse kept only records with a non-empty id for the market. So while the market type is
        /// unchanged, Google, App Store and Windows Store slots are all non-empty.
        /// </summary>
        public string[] GetGemTablePidList()
        {
            string[] arr = new string[gemTables.Count];
            int cnt = 0;
            foreach (var v in gemTables)
            {
                switch (AssistantSystem.J.JWWW.instance.myIni.marketType)
                {
                    case AssistantSystem.J.JWWW.MyIni.MarketType.EDITOR:
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                        arr[cnt] = v.Value.androidId;
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                        arr[cnt] = v.Value.appstoreId;
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.WINDOWS_STORE:
                        arr[cnt] = v.Value.windowsStoreId;
                        break;
                    default:
                        break;
                }
                cnt++;
            }
            return arr;
        }
        /// <summary>
        /// Applies a store-reported price to every gem record whose current-market id equals pid;
        /// EDITOR and FACEBOOK_CANVAS change nothing. formattedPrice keeps the store's text.
        /// priceFromMarket gets that text with every character except digits and dots removed, so
        /// $4.99 becomes 4.99 and 1,200.00 becomes 1200.00.
        /// </summary>
        public void SetGemTablePidList(string pid, string formmatedPrice, string currencyCode = "")
        {
            string priceForCharge = System.Text.RegularExpressions.Regex.Replace(formmatedPrice, "[^.0-9]", string.Empty);

            foreach (var v in gemTables)
            {
                switch (AssistantSystem.J.JWWW.instance.myIni.marketType)
                {
                    case AssistantSystem.J.JWWW.MyIni.MarketType.EDITOR:
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.WINDOWS_STORE:
                        if (v.Value.windowsStoreId == pid)
                        {
                            v.Value.formattedPrice = formmatedPrice;
                            v.Value.currencyFromMarket = currencyCode;
                            v.Value.priceFromMarket = priceForCharge;
                        }
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                        if (v.Value.androidId == pid)
                        {
                            v.Value.formattedPrice = formmatedPrice;
                            v.Value.currencyFromMarket = currencyCode;
                            v.Value.priceFromMarket = priceForCharge;

                        }
                        break;
                    case AssistantSystem.J.JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                        if (v.Value.appstoreId == pid)
                        {
                            v.Value.formattedPrice = formmatedPrice;
                            v.Value.currencyFromMarket = currencyCode;
                            v.Value.priceFromMarket = priceForCharge;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
