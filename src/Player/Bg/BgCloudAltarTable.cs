/*
 * Reads a named table into one BgCloudAltarTable per level, returned as a dictionary keyed by that
 * level. Parse looks up the four column indexes once, then walks the rows from index 1 and
 * converts each needed cell to a number.
 */
using System;
using System.Collections.Generic;

namespace Player.Bg
{
    /// <summary>
    /// The cloud altar at one level, keyed by the level: how many wishes it stores, the seconds
    /// it takes to get one back, and the nectar a wish costs.
    /// </summary>
    public class BgCloudAltarTable
    {
        public int level;
        public int summonCount;
        public long summonCooltime;
        public int requiredNectar;

        public static Dictionary<int, BgCloudAltarTable> Parse( string tableName )
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<int, BgCloudAltarTable> tbl = new Dictionary<int, BgCloudAltarTable>( table.rowCount );

            int keyLevel = table.GetKeyIndex( "level", true );
            int keySummonCount = table.GetKeyIndex( "summonCount", true );
            int keySummonCooltime = table.GetKeyIndex( "summonCooltime", true );
            int keyRequiredNectar = table.GetKeyIndex( "requiredNectar", true );

            // Row 0 is never read, and a row whose first cell is empty is skipped, so blank rows
            // leave no entry.
            for( int i = 1; i < table.Rows.Count; ++i ) {
                if( table.GetValue( i, 0 ) == string.Empty ) {
                    continue;
                }

                BgCloudAltarTable bct = new BgCloudAltarTable();
                // A non-numeric cell makes Convert throw a FormatException, which aborts the whole
                // parse.
                bct.level = Convert.ToInt32( table.GetValue( i, keyLevel ) );
                bct.summonCount = Convert.ToInt32( table.GetValue( i, keySummonCount ) );
                bct.summonCooltime = Convert.ToInt64( table.GetValue( i, keySummonCooltime ) );
                bct.requiredNectar = Convert.ToInt32( table.GetValue( i, keyRequiredNectar ) );

                // Two rows with the same level make Add throw an ArgumentException.
                tbl.Add( bct.level, bct );
            }

            return tbl;
        }
    }
}
