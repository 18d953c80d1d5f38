/*
 * Loads the shop's data tables from text assets and answers lookups over them. Init first fills
 * the gem (in-app purchase), resource-exchange and shield dictionaries, returning false at the
 * first missing asset, and only then parses the shop list into shopItems keyed by shopId. The
 * lookup methods read these dictionaries, except GetBgProductTable, which reads Player.Bg.BgTable.
 * The static instance is fetched from TableManager on first use and cleared by Destroy. The in-app
 * section builds store product-id arrays for the current market type and writes store prices back
 * into the gem entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Player;

public class ShopTable : RenriVo.Base.Table
{
	private static ShopTable _instance;	// 인스턴스
	/// <summary>
	/// Keyed by shopId and filled by Parse, which clears it first so a repeated Init does not keep
	/// old rows.
	/// </summary>
	public Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();                  // 상점 아이템 딕셔너리
	public Dictionary<int, InAppPurchaseTable> gemTables = new Dictionary<int, InAppPurchaseTable>();    // 젬 테이블 딕셔너리
	public Dictionary<int, ShieldTable> shieldTables = new Dictionary<int, ShieldTable>();               // 쉴드 테이블 딕셔너리
	public Dictionary<int, ResourceExchangeTable> resourceExchangeTables = new Dictionary<int, ResourceExchangeTable>();                // 자원 교환 테이블 딕셔너리

	// 상점 상품 종류
	public enum ShopCategory
	{
		NONE, ATTACK, DECORATION, DEFENSE, RESOURCE, SHIELD, TREASURE, BUILDER, MISSION, GOLD, NECTAR, GEM, HERO, EVENT
	}

	// 제품 종류
	public enum ProductType
	{
		/// <summary>
		/// Values start at 2, so GEM is 3, RESOURCEEXCHANGE 4, SHIELD 5, HERO 6, MONTHLYCARD_FIRST
		/// 7 and MONTHLYCARD_REPURCHASE 8.
		/// </summary>
		BG = 2, GEM, RESOURCEEXCHANGE, SHIELD, HERO, MONTHLYCARD_FIRST, MONTHLYCARD_REPURCHASE
	}

	// 상점 아이템 클래스
	public class ShopItem
	{
		public string shopId;               // 상점 아이디
		public ShopCategory category;       // 상점 종류
		public ProductType productType;     // 제품 종류
		public int productId;               // 제품 아이디
        public int shopCode;                // 상점 코드
	}
	
	public ShopTable() {}

	// 인스턴스 getter
	public static ShopTable instance 
	{
		get
		{
			// If TableManager has no ShopTable registered yet, GetTable returns null, nothing is
			// cached, and the next access asks again.
			if (_instance == null)
			{
				_instance = TableManager.instance.GetTable<ShopTable>();
			}
			
			return _instance;
		}
	}

	public override bool Init()
	{
		// The three side tables load before the shop list; if any asset is missing, Init returns
		// false and shopItems is left as it was.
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

		TextAsset rsrcShopTable;
		
		rsrcShopTable = new TextAsset();
		rsrcShopTable = ResourceManager.instance.LoadResource<TextAsset>("Table/ShopTableForGlobal");

		// Parse receives the full text of the asset.
		Parse(rsrcShopTable.text);

		return true;
	}
	
	public override void Destroy()
	{
		// Clearing the cache makes the next instance access fetch whichever ShopTable TableManager
		// then holds.
		_instance = null;
	}
	
	// 젬 테이블 로드
	private bool LoadGemTable()
	{
		string file = "Table/InAppPurchaseTable";
		
		TextAsset rsrc = ResourceManager.instance.LoadResource<TextAsset>(file);
		
		if (rsrc == null)
		{
			return false;
		}
		
		this.gemTables = InAppPurchaseTable.Parse(rsrc.text);
		
		return true;
	}
	
	// 자원 교환 테이블 로드
	private bool LoadResourceExchangeTable()
	{
		TextAsset rsrc = ResourceManager.instance.LoadResource<TextAsset>("Table/ResourceExchangeTable");
		
		if (rsrc == null)
		{
			return false;
		}
		
		this.resourceExchangeTables = ResourceExchangeTable.Parse(rsrc.text);
		
		return true;
	}
	
	// 쉴드 테이블 로드
	private bool LoadShieldTable()
	{
		TextAsset rsrc = ResourceManager.instance.LoadResource<TextAsset>("Table/ShieldTable");
		
		if (rsrc == null) {
			return false;
		}
		
		this.shieldTables = ShieldTable.Parse(rsrc.text);
		
		return true;
	}

	// 상점 테이블 파싱
	private void Parse(string tableName)
	{
		shopItems.Clear();

		JInOut.Table tbl = new JInOut.Table(tableName);

		int shopIdIndex = tbl.GetKeyIndex("shopId");
		int categoryIndex = tbl.GetKeyIndex("category");
		int productTypeIndex = tbl.GetKeyIndex("productType");
		int productIdIndex = tbl.GetKeyIndex("productId");
		int shopCodeIndex = tbl.GetKeyIndex("shopCode");
                
		// Row 0 is never read as data because the loop starts at row 1, and rows whose first
		// column is empty are skipped.
		for (int r = 1; r < tbl.Rows.Count; ++r)
		{
			ShopItem elem = new ShopItem();

			if (tbl.GetValue(r, 0) == string.Empty)
			{
				continue;
			}

			elem.shopId = tbl.GetValue(r, shopIdIndex);
			// Values are upper-cased first, so "attack" parses to ATTACK. Enum.Parse throws
			// ArgumentException on a name not in the enum, and Convert.ToInt32 below throws
			// FormatException on non-numeric text.
			elem.category = (ShopCategory)Enum.Parse(typeof(ShopCategory), tbl.GetValue(r, categoryIndex).ToUpper());
			elem.productType = (ProductType)Enum.Parse(typeof(ProductType), tbl.GetValue(r, productTypeIndex).ToUpper());
			elem.productId = Convert.ToInt32(tbl.GetValue(r, productIdIndex));
            elem.shopCode = Convert.ToInt32(tbl.GetValue(r, shopCodeIndex));

			// Dictionary.Add throws ArgumentException on a repeated shopId, which stops the parse
			// partway.
			shopItems.Add(elem.shopId, elem);
		}
	}

	// 상점 아이디로 상점 아이템 얻기
	public ShopItem GetShopItem(string shopId)
	{
		ShopItem shopItem = null;

		shopItems.TryGetValue(shopId, out shopItem);

		return shopItem;
	}
	
	// 제품 아이디로 상점 아이템 얻기
	public ShopItem GetShopItemByProductId(int productId)
	{
		// Linear scan that returns the first match in dictionary enumeration order, or null when
		// no item has that productId.
		foreach (KeyValuePair<string, ShopItem> shopItem in shopItems)
		{
			if (shopItem.Value.productId == productId)
			{
				return shopItem.Value;
			}
		}

		return null;
	}
	
	// 상점 카테고리로 상점 아이템 리스트 얻기
	public List<ShopItem> GetShopItemsByCategory(ShopCategory category)
	{
		// Returns a new list on each call, empty when no item has the category.
		return shopItems.Where(shopItem => shopItem.Value.category == category).Select(shopItem => shopItem.Value).ToList();
	}

	// 배경 상품 테이블 얻기
	public Player.Bg.BgProductTable GetBgProductTable(int productId)
	{
		// Reads the background table owned by Player.Bg.BgTable, not this table's data; returns
		// null when productId is absent.
		if (Player.Bg.BgTable.instance.bgProductTables.ContainsKey(productId))
		{
			return Player.Bg.BgTable.instance.bgProductTables[productId];
		}

		return null;
	}
	
	// 젬 테이블 얻기
	public InAppPurchaseTable GetGemTable(int productId)
	{
		if (gemTables.ContainsKey(productId))
		{
			return gemTables[productId];
		}
		
		return null;
	}
	
	// 젬 테이블 얻기
	public InAppPurchaseTable GetGemTable(string androidId)
	{
		// Matches on androidId only; linear scan that returns the first match or null.
		foreach (KeyValuePair<int, InAppPurchaseTable> gemTable in gemTables)
		{
			if (gemTable.Value.androidId == androidId)
			{
				return gemTable.Value;
			}
		}
		
		return null;
	}
	
	// 자원 교환 테이블 얻기
	public ResourceExchangeTable GetResourceExchangeTable(int productId)
	{
		if (resourceExchangeTables.ContainsKey(productId))
		{
			return resourceExchangeTables[productId];
		}
		
		return null;
	}

	// 쉴드 테이블 얻기
	public ShieldTable GetShieldTable(int productId)
	{
		if (shieldTables.ContainsKey(productId))
		{
			return shieldTables[productId];
		}
		
		return null;
	}

	#region Inapp PID
	// PID를 얻기
	public string[] GetGemTablePidList()
	{
		// The array has one slot per gem entry, in dictionary enumeration order. Because i
		// advances for every entry, each slot stays null under EDITOR, FACEBOOK_CANVAS and any
		// other market type.
		string[] pidArray = new string[gemTables.Count];
		
		int i = 0;
		
		foreach (KeyValuePair<int, InAppPurchaseTable> gemTable in gemTables)
		{
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:										break;
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:       pidArray[i] = gemTable.Value.androidId;	break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:     pidArray[i] = gemTable.Value.appstoreId;	break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:									break;
			default:																	break;
			}
			++i;
		}
		
		return pidArray;
	}

	// PID 리스트를 설정
	public void SetGemTablePidList(string pid, string formmatedPrice, string currencyCode = "")
	{
		// Every entry whose store id for the current market equals pid gets formmatedPrice, since
		// the loop does not stop at the first match; other market types change nothing.
		foreach (KeyValuePair<int, InAppPurchaseTable> gemTable in gemTables)
		{
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:																	break;
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:		if(gemTable.Value.androidId == pid)	gemTable.Value.formattedPrice = formmatedPrice;	break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:		if(gemTable.Value.appstoreId == pid)	gemTable.Value.formattedPrice = formmatedPrice;	break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:														break;
			default:																							break;
			}
		}
	}	
	#endregion
}
