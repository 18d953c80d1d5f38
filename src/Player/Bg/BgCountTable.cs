using System;
using System.Collections.Generic;

namespace Player.Bg
{
    /// <summary>
    /// How many buildings of each type a town hall level allows, keyed by the town hall level.
    /// bgCount is indexed by BgType; each type has its own column named after it, and a missing
    /// or empty cell allows none.
    /// </summary>
    public class BgCountTable
    {
        public int townhallLevel;
        public int[] bgCount = new int[(int)BgType.LENGTH];

        public static Dictionary<int, BgCountTable> Parse( string tableName )
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<int, BgCountTable> tbl = new Dictionary<int, BgCountTable>( table.rowCount );

            int keyTownhallLevel = table.GetKeyIndex( "townhallLevel", true );

            for( int i = 1; i < table.Rows.Count; ++i ) {
                if( table.GetValue( i, 0 ) == string.Empty ) {
                    continue;
                }

                BgCountTable bct = new BgCountTable();
                bct.townhallLevel = Convert.ToInt32( table.GetValue( i, keyTownhallLevel ) );

                for( int typeIndex = (int)BgType.NONE + 1; typeIndex < (int)BgType.LENGTH; ++typeIndex ) {
                    string value = table.GetValue( i, ((BgType)typeIndex).ToString(), false );
                    bct.bgCount[typeIndex] = string.IsNullOrEmpty( value ) ? 0 : Convert.ToInt32( value );
                }

                tbl.Add( bct.townhallLevel, bct );
            }

            return tbl;
        }
    }
}
