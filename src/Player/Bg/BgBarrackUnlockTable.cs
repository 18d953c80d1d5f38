using System;
using System.Collections.Generic;
using Player.Troop;

namespace Player.Bg
{
    /// <summary>
    /// Which troops a barrack level can train, keyed by the barrack level. Each troop type has
    /// its own column named after it, holding a number above 0 when the troop is unlocked.
    /// </summary>
    public class BgBarrackUnlockTable
    {
        public int barrackLevel;
        public Dictionary<TroopType, bool> troopUnlockInfo = new Dictionary<TroopType, bool>();

        public static Dictionary<int, BgBarrackUnlockTable> Parse( string tableName )
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<int, BgBarrackUnlockTable> tbl = new Dictionary<int, BgBarrackUnlockTable>( table.rowCount );

            int keyBarrackLevel = table.GetKeyIndex( "barrackLevel", true );

            for( int i = 1; i < table.Rows.Count; ++i ) {
                if( table.GetValue( i, 0 ) == string.Empty ) {
                    continue;
                }

                BgBarrackUnlockTable but = new BgBarrackUnlockTable();
                but.barrackLevel = Convert.ToInt32( table.GetValue( i, keyBarrackLevel ) );

                for( int typeIndex = 0; typeIndex < (int)TroopType.LENGTH; ++typeIndex ) {
                    TroopType troopType = (TroopType)typeIndex;
                    string value = table.GetValue( i, troopType.ToString(), false );
                    but.troopUnlockInfo.Add( troopType, !string.IsNullOrEmpty( value ) && Convert.ToInt32( value ) > 0 );
                }

                tbl.Add( but.barrackLevel, but );
            }

            return tbl;
        }
    }
}
