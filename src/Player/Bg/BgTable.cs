/*
 * Loads the building data sheets from text assets into keyed dictionaries and exposes them through
 * a lazily fetched shared instance. Init parses each sheet in a fixed order and stops with false
 * at the first missing asset. It also links every product row to its resource row to build
 * thumbnail names. Storage ceilings and the top townhall level are computed on first read from the
 * parsed product and count tables, then cached, so they must not be read before Init succeeds. The
 * two row classes turn the parsed rows of their sheets into dictionaries, keyed by id and by
 * upper-cased wreckage type.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using System.Linq;
using System;
using LocalizationSystem;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Bg
{
	public class BgTable : RenriVo.Base.Table
	{
		#region singleton property
		private static BgTable _instance;
		/// <summary>
		/// The table is fetched from TableManager on first read and cached. If that lookup yields
		/// null, every later read tries again, and Destroy clears the cache so the next read
		/// fetches anew.
		/// </summary>
		public static BgTable instance {
			get {
				if( _instance == null ) {
					_instance = TableManager.instance.GetTable<BgTable>();
				}

				return _instance;
			}
		}
		#endregion

		private Dictionary<int, BgProductTable> _bgProductTables;
		public Dictionary<int, BgProductTable> bgProductTables { get { return _bgProductTables; } }
		/// <summary>
		/// Product rows grouped by bgType during Init. Each list keeps the order in which the
		/// product dictionary was enumerated, and a type with no rows has no key at all.
		/// </summary>
		private Dictionary<BgType, List<BgProductTable>> _bgProductTablesForSearch;
		public Dictionary<BgType, List<BgProductTable>> bgProductTablesForSearch { get { return _bgProductTablesForSearch; } }
		private Dictionary<int, BgResourceTable> _bgResourceTables;
		private Dictionary<string, BgFloorResourceTable> _bgFloorResourceTables;
		public Dictionary<string, BgFloorResourceTable> bgFloorResourceTables { get { return _bgFloorResourceTables; } }
		private Dictionary<string, BgWreckageResourceTable> _bgWreckageResourceTables;
		public Dictionary<string, BgWreckageResourceTable> bgWreckageResourceTables { get { return _bgWreckageResourceTables; } }
		private Dictionary<int, BgCountTable> _bgCountTables;
		public Dictionary<int, BgCountTable> bgCountTables { get { return _bgCountTables; } }
		private Dictionary<BgType, BgInfoTable> _bgInfoTables;
		public Dictionary<BgType, BgInfoTable> bgInfoTables { get { return _bgInfoTables; } }
		private Dictionary<int, BgBarrackUnlockTable> _bgBarrackUnlockTables;
		public Dictionary<int, BgBarrackUnlockTable> bgBarrackUnlockTables { get { return _bgBarrackUnlockTables; } }
		private Dictionary<int, BgCloudAltarTable> _bgCloudAltarTables;
		public Dictionary<int, BgCloudAltarTable> bgCloudAltarTables { get { return _bgCloudAltarTables; } }
		private Dictionary<string, BgCloudAltarItemListTable> _bgCloudAltarItemListTables;
		public Dictionary<string, BgCloudAltarItemListTable> bgCloudAltarItemListTables { get { return _bgCloudAltarItemListTables; } }

		// this table is used for in building mode - cancel
		private Dictionary<int, BgProductTable> _bgProductTables2;
		/// <summary>
		/// Filled in Init with one entry per key of bgProductTables, each value passed through
		/// BgSecure.Clone, so both dictionaries share the same keys.
		/// </summary>
		public Dictionary<int, BgProductTable> bgProductTables2 { get { return _bgProductTables2; } }

		//Trap 颗粒
		private Dictionary<string, BgTrapAutoRefillProductTable> _bgTrapAutoRefillProductTable;
		public Dictionary<string, BgTrapAutoRefillProductTable> bgTrapAutoRefillProductTable { get { return _bgTrapAutoRefillProductTable; } }

		//MultiBuild 颗粒
		private Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>> _bgMultiSearchTable;
		public Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>> bgMultiSearchTable { get { return _bgMultiSearchTable; } }

		// storage max value
		private int _goldStorageMax = -1;
		/// <summary>
		/// Computed on first read as the largest GOLDSTORAGE capacity times the GOLDSTORAGE count
		/// allowed at the top townhall level; capacity 5000 and a count of 4 give 20000. The -1
		/// sentinel marks it uncomputed, so a result of 0 (no GOLDSTORAGE rows) is cached too, and
		/// assigning a negative value forces a recompute. _bgCountTables must hold an entry for
		/// townhallMaxLevel, and bgCount is indexed by the enum's integer value.
		/// </summary>
		public int goldStorageMax {
			get { 
				if( _goldStorageMax < 0 ) {
					int temp = 0;
					foreach( var item in _bgProductTables ) {
						if( item.Value.bgType == BgType.GOLDSTORAGE ) {
							temp = Mathf.Max( temp, item.Value.capacity );
						}
					}
					_goldStorageMax = temp * _bgCountTables[townhallMaxLevel].bgCount[(int)BgType.GOLDSTORAGE];
				}
				return _goldStorageMax;
			}
			set {
				_goldStorageMax = value;
			}
		}
		private int _nectarStorageMax = -1;
		/// <summary>
		/// Same lazy rule as goldStorageMax, using NECTARSTORAGE capacity and count.
		/// </summary>
		public int nectarStorageMax {
			get {
				if( _nectarStorageMax < 0 ) {
					int temp = 0;
					foreach( var item in _bgProductTables ) {
						if( item.Value.bgType == BgType.NECTARSTORAGE ) {
							temp = Mathf.Max( temp, item.Value.capacity );
						}
					}
					_nectarStorageMax = temp * _bgCountTables[townhallMaxLevel].bgCount[(int)BgType.NECTARSTORAGE];
				}
				return _nectarStorageMax;
			}
			set {
				_nectarStorageMax = value;
			}
		}
		private int _aetherStorageMax = -1;
		/// <summary>
		/// Same lazy rule as goldStorageMax, using AETHERSTORAGE capacity and count.
		/// </summary>
		public int aetherStorageMax {
			get {
				if( _aetherStorageMax < 0 ) {
					int temp = 0;
					foreach( var item in _bgProductTables ) {
						if( item.Value.bgType == BgType.AETHERSTORAGE ) {
							temp = Mathf.Max( temp, item.Value.capacity );
						}
					}
					_aetherStorageMax = temp * _bgCountTables[townhallMaxLevel].bgCount[(int)BgType.AETHERSTORAGE];
				}
				return _aetherStorageMax;
			}
			set {
				_aetherStorageMax = value;
			}
		}
		private int _starStorageMax = -1;
		/// <summary>
		/// Cached on first read as the single largest GUILDTOWNHALL capacity, with no count
		/// multiplier.
		/// </summary>
		public int starStorageMax {
			get {
				if( _starStorageMax < 0 ) {
					int temp = 0;
					foreach( var item in _bgProductTables ) {
						if( item.Value.bgType == BgType.GUILDTOWNHALL ) {
							temp = Mathf.Max( temp, item.Value.capacity );
						}
					}
					_starStorageMax = temp;
				}
				return _starStorageMax;
			}
			set {
				_starStorageMax = value;
			}
		}

		// townhall
		private int _townhallMaxLevel = -1;
		/// <summary>
		/// Lazily cached like the storage ceilings, which read it, so it shares their need for Init
		/// to have run first.
		/// </summary>
		public int townhallMaxLevel {
			get {
				if( _townhallMaxLevel < 0 ) {
					// Sorting TOWNHALL rows by level in descending order puts the highest first,
					// so levels 1, 2 and 3 give 3. With no TOWNHALL rows, ElementAt(0) throws
					// ArgumentOutOfRangeException.
					List<BgProductTable> bgProductTables = _bgProductTables.Where( productTable => productTable.Value.bgType == BgType.TOWNHALL ).Select( productTable => productTable.Value ).ToList<BgProductTable>();
					bgProductTables.Sort( delegate( BgProductTable cmp1, BgProductTable cmp2 ) { return cmp2.level.CompareTo( cmp1.level ); } );
					_townhallMaxLevel = bgProductTables.ElementAt<BgProductTable>( 0 ).level;
				}
				return _townhallMaxLevel;
			}
			set {
				_townhallMaxLevel = value;
			}
		}

		/// <summary>
		/// Scans every item list row and returns a new list of those whose cloudAltarLevel equals
		/// level, in dictionary enumeration order. An unmatched level gives an empty list.
		/// </summary>
		public List<BgCloudAltarItemListTable> GetCloudAltarItemListTableList( int level )
		{
			List<BgCloudAltarItemListTable> bgCloudAltarItemListTableList = _bgCloudAltarItemListTables.Where( bgCloudAltarItemListTable => bgCloudAltarItemListTable.Value.cloudAltarLevel == level )
				.Select( bgCloudAltarItemListTable => bgCloudAltarItemListTable.Value ).ToList<BgCloudAltarItemListTable>();

			return bgCloudAltarItemListTableList;
		}

		/// <summary>
		/// Each sheet is loaded and parsed in turn. A missing asset returns false at once, leaving
		/// sheets already parsed assigned and every later field null.
		/// </summary>
		public override bool Init()
		{
			TextAsset ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgResourceTable" );
			if( ta == null ) {
				return false;
			}

			_bgResourceTables = BgResourceTable.Parse( ta.text );


			// The resource sheet is parsed before products because the link step below looks up
			// product resourceIds in it.
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgProductTable" );
			if( ta == null ) {
				return false;
			}
	
			_bgProductTables = BgProductTable.Parse( ta.text );

			// deep copy the BgProductTables
			_bgProductTables2 = new Dictionary<int, BgProductTable>( _bgProductTables.Count );
			foreach( var item in _bgProductTables ) {
				_bgProductTables2.Add( item.Key, BgSecure.Clone( item.Value ) );
			}

			// search categorize
			_bgProductTablesForSearch = new Dictionary<BgType, List<BgProductTable>>();
			// One pass both groups products by type and links them to their resource rows.
			foreach( var pt in _bgProductTables ) {
				BgProductTable bgProductTable = pt.Value;
				List<BgProductTable> tempPts;
				if( _bgProductTablesForSearch.TryGetValue( bgProductTable.bgType, out tempPts ) == false ) {
					tempPts = new List<BgProductTable>();
					_bgProductTablesForSearch.Add( bgProductTable.bgType, tempPts );
				}

				// add
				tempPts.Add( bgProductTable );
				// linkt to resource table
				if( _bgResourceTables.ContainsKey( bgProductTable.resourceId ) ) {
					// pt.Value and bgProductTable are the same object, so the resource row set
					// here is what the next two lines read. A product whose resourceId is absent
					// keeps its link and thumbnail fields unset.
					pt.Value.bgResourceTable = _bgResourceTables[bgProductTable.resourceId];
					pt.Value.thumbnailLocalPath = bgProductTable.bgResourceTable.resourcePath;
					// The variation name, when present, is appended after an underscore: resource
					// name Tower_A with variation Red gives Tower_A_Red, and with no variation
					// just Tower_A.
					pt.Value.thumbnailLocalName = bgProductTable.bgResourceTable.resourceName + ( string.IsNullOrEmpty( bgProductTable.bgResourceTable.mainTextureVariationName ) ? string.Empty : "_" + bgProductTable.bgResourceTable.mainTextureVariationName );
				}			
			}

			// load bgFloor resource table
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgFloorResourceTable" );
			if( ta == null ) {
				return false;
			}

			_bgFloorResourceTables = BgFloorResourceTable.Parse( ta.text );

			// load bg count table
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgCountTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgCountTables = BgCountTable.Parse( ta.text );

			// load wreckage table
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgWreckageResourceTable" );
			if( ta == null ) {
				return false;
			}

			_bgWreckageResourceTables = BgWreckageResourceTable.Parse( ta.text );

			// load info table
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgInfoTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgInfoTables = BgInfoTable.Parse( ta.text );

			// load BgBarrackUnlockTable 
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgBarrackUnlockTable" );
			if( ta == null ) {
				return false;
			}

			_bgBarrackUnlockTables = BgBarrackUnlockTable.Parse( ta.text );

			// load BgCloudAltarTable 
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgCloudAltarTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgCloudAltarTables = BgCloudAltarTable.Parse( ta.text );
			
			// load BgCloudAltarItemListTable 
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgCloudAltarItemListTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgCloudAltarItemListTables = BgCloudAltarItemListTable.Parse( ta.text );

			// load BgTrapAutoRefillProductTable
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgTrapAutoRefillProductTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgTrapAutoRefillProductTable = BgTrapAutoRefillProductTable.Parse( ta.text );

			// load BgMultiSearchTable
			ta = ResourceManager.instance.LoadResource<TextAsset>( "Table/BgMultiSearchTable" );
			if( ta == null ) {
				return false;
			}
			
			_bgMultiSearchTable = BgMultiSearchTable.Parse( ta.text );

			return true;
		}

		/// <summary>
		/// Only the cached instance is cleared; the parsed dictionaries stay on this object.
		/// </summary>
		public override void Destroy()
		{
			_instance = null;
			
			return;
		}
	}

	/// <summary>
	/// Trap refill offer rows keyed by id, with display strings already localized.
	/// </summary>
	public class BgTrapAutoRefillProductTable
	{
		public string id;
		public int term;
		public int priceGem;
		public string inboxName;
		public string specialOfferName;
		public string name;
		
		/// <summary>
		/// Reads rows from 1 upward, so row 0 is never taken as data, and skips any row whose first
		/// column is empty. A non-numeric term or priceGem makes Convert.ToInt32 throw, and a
		/// repeated id makes Add throw.
		/// </summary>
		public static Dictionary<string, BgTrapAutoRefillProductTable> Parse( string tableName )
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
			Dictionary<string, BgTrapAutoRefillProductTable> tbl = new Dictionary<string, BgTrapAutoRefillProductTable>( table.rowCount );
			
			// get key index
			int keyId = table.GetKeyIndex( "id", true );
			int keyTerm = table.GetKeyIndex( "term", true );
			int keyPriceGem = table.GetKeyIndex( "priceGem", true );
			int keyInboxName = table.GetKeyIndex( "inboxName", true );
			int keySpecialOfferName = table.GetKeyIndex( "specialOfferName", true );
			int keyName = table.GetKeyIndex( "name", true );
			
			for( int i = 1; i < table.Rows.Count; ++i ) {
				if( table.GetValue( i, 0 ) == string.Empty ) {
					continue;
				}
				
				BgTrapAutoRefillProductTable blt = new BgTrapAutoRefillProductTable();
				blt.id = table.GetValue( i, keyId );
				blt.term = Convert.ToInt32( table.GetValue( i, keyTerm ) );
				blt.priceGem = Convert.ToInt32( table.GetValue( i, keyPriceGem ) );
				// The three name fields hold the strings LocalizationTable returned at parse time,
				// not the sheet keys.
				blt.inboxName = LocalizationTable.instance.GetString( table.GetValue( i, keyInboxName ) );
				blt.specialOfferName = LocalizationTable.instance.GetString( table.GetValue( i, keySpecialOfferName ) );
				blt.name = LocalizationTable.instance.GetString( table.GetValue( i, keyName ) );
				
				tbl.Add( blt.id, blt );
				
			}
			
			return tbl;
		}
	}

	public class BgWreckageResourceTable
	{
		public int id;
		public string wreckageType;
		public string resourceName;
		public string resourcePath;
		public string resourcePrefabFullPath;
		public int tileSize;

		/// <summary>
		/// Same row rules as the trap sheet, but the dictionary key is the upper-cased
		/// wreckageType. Two rows whose types differ only in case collide on Add.
		/// </summary>
		public static Dictionary<string, BgWreckageResourceTable> Parse( string tableName )
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
			Dictionary<string, BgWreckageResourceTable> tbl = new Dictionary<string, BgWreckageResourceTable>( table.rowCount );
			
			// get key index
			int keyId = table.GetKeyIndex( "id", true );
			int keyWreckageType = table.GetKeyIndex( "wreckageType", true );
			int keyResourceName = table.GetKeyIndex( "resourceName", true );
			int keyTileSize = table.GetKeyIndex( "tileSize", true );
			
			for( int i = 1; i < table.Rows.Count; ++i ) {
				if( table.GetValue( i, 0 ) == string.Empty ) {
					continue;
				}
				
				BgWreckageResourceTable blt = new BgWreckageResourceTable();
				blt.id = Convert.ToInt32( table.GetValue( i, keyId ) );
				blt.wreckageType = table.GetValue( i, keyWreckageType ).ToUpper();
				blt.resourceName = table.GetValue( i, keyResourceName );
				blt.tileSize = Convert.ToInt32( table.GetValue( i, keyTileSize ) );
				// Paths come from the first two underscore-separated parts of resourceName:
				// Wreck_Stone_Small gives Wreck/Stone/Wreck_Stone_Small/ and a prefab path ending
				// in Wreck_Stone_Small_Prefab. A name without an underscore leaves path with one
				// element, and path[1] throws.
				string[] path = blt.resourceName.Split( new[] { '_' } );
				blt.resourcePath = path[0] + "/" + path[1] + "/" + blt.resourceName + "/";
				blt.resourcePrefabFullPath = blt.resourcePath + blt.resourceName + "_Prefab";
				
				tbl.Add( blt.wreckageType, blt );
			}
			
			return tbl;
		}
	}
}
