using System.Collections.Generic;

namespace Player.Bg
{
    /// <summary>
    /// The floor prefab laid under buildings of one floor type (BgResourceTable.floorType and
    /// missionFloorType name it), keyed by the upper-cased floor type.
    /// </summary>
    public class BgFloorResourceTable
    {
        public string floorType;
        public string resourceName;
        public string resourcePath;
        public string resourcePrefabFullPath;

        public static Dictionary<string, BgFloorResourceTable> Parse( string tableName )
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table( tableName );
            Dictionary<string, BgFloorResourceTable> tbl = new Dictionary<string, BgFloorResourceTable>( table.rowCount );

            int keyFloorType = table.GetKeyIndex( "floorType", true );
            int keyResourceName = table.GetKeyIndex( "resourceName", true );

            for( int i = 1; i < table.Rows.Count; ++i ) {
                if( table.GetValue( i, 0 ) == string.Empty ) {
                    continue;
                }

                BgFloorResourceTable bft = new BgFloorResourceTable();
                bft.floorType = table.GetValue( i, keyFloorType ).ToUpper();
                bft.resourceName = table.GetValue( i, keyResourceName );
                // Same folder layout as the wreckage resources: "Bg_Floor_A" is found in
                // "Bg/Floor/Bg_Floor_A/".
                string[] path = bft.resourceName.Split( new[] { '_' } );
                bft.resourcePath = path[0] + "/" + path[1] + "/" + bft.resourceName + "/";
                bft.resourcePrefabFullPath = bft.resourcePath + bft.resourceName + "_Prefab";

                tbl.Add( bft.floorType, bft );
            }

            return tbl;
        }
    }
}
