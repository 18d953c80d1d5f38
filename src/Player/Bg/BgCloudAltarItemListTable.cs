/*
 * Loads the cloud altar item table into a dictionary keyed by id, one entry per data row. Each
 * entry keeps its altar level and draw weight, and GetProductItemInfo turns it into the
 * ProductItemInfo that describes the item handed out.
 */
using System;
using System.Collections.Generic;
using Player.Inbox;

namespace Player.Bg
{
    /// <summary>
    /// One item a cloud altar wish of the given altar level can give, keyed by its id: the item
    /// (type, tid, count) and its weight in the draw; weight 0 takes it out of the draw.
    /// </summary>
    public class BgCloudAltarItemListTable
    {
        public string id;
        public int cloudAltarLevel;
        public InboxItemType itemType;
        public string tid;
        public int itemCount;
        public int weight;

        /// <summary>
        /// Copies only the item type, tid and count; the draw weight and altar level stay on this
        /// entry.
        /// </summary>
        public ProductItemInfo GetProductItemInfo()
        {
            ProductItemInfo productItemInfo = new ProductItemInfo();
            productItemInfo.inboxItemType = itemType;
            productItemInfo.tid = tid;
            productItemInfo.itemCount = itemCount;
            return productItemInfo;
        }

        public static Dictionary<string, BgCloudAltarItemListTable> Parse( string tableName )
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<string, BgCloudAltarItemListTable> tbl = new Dictionary<string, BgCloudAltarItemListTable>( table.rowCount );

            int keyId = table.GetKeyIndex( "id", true );
            int keyCloudAltarLevel = table.GetKeyIndex( "cloudAltarLevel", true );
            int keyItemType = table.GetKeyIndex( "itemType", true );
            int keyTid = table.GetKeyIndex( "tid", true );
            int keyItemCount = table.GetKeyIndex( "itemCount", true );
            int keyWeight = table.GetKeyIndex( "weight", true );

            // Row 0 holds the column names, so data starts at row 1, and rows whose first cell is
            // empty are skipped as blank.
            for( int i = 1; i < table.Rows.Count; ++i ) {
                if( table.GetValue( i, 0 ) == string.Empty ) {
                    continue;
                }

                BgCloudAltarItemListTable bit = new BgCloudAltarItemListTable();
                bit.id = table.GetValue( i, keyId );
                bit.cloudAltarLevel = Convert.ToInt32( table.GetValue( i, keyCloudAltarLevel ) );
                // The cell is upper-cased before Enum.Parse, so a lower-case cell still matches
                // its upper-case InboxItemType member; a name with no member makes Enum.Parse
                // throw.
                bit.itemType = (InboxItemType)Enum.Parse( typeof(InboxItemType), table.GetValue( i, keyItemType ).ToUpper() );
                bit.tid = table.GetValue( i, keyTid );
                string count = table.GetValue( i, keyItemCount );
                // An empty count cell means one item; any other text must be a whole number or
                // Convert.ToInt32 throws.
                bit.itemCount = string.IsNullOrEmpty( count ) ? 1 : Convert.ToInt32( count );
                bit.weight = Convert.ToInt32( table.GetValue( i, keyWeight ) );

                // Dictionary.Add throws on a repeated id, so ids must be unique across the table.
                tbl.Add( bit.id, bit );
            }

            return tbl;
        }
    }
}
