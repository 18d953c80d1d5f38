/*
 * Turns a frame file name into an id: the text before the first dot. For mirror_ names the prefix
 * is removed and _1_, _2_, _3_ become _0_, _5_, _4_.
 */
#region NAMESPACES
using System;
using UnityEngine;
#endregion

namespace RenriVo.AssistantSystem.J {
	public static class JSprite_NameConvertAI {
		public static string ConvertToId( string p_strName ){
			string spriteId = p_strName.Split( '.' )[0];

			if( p_strName.IndexOf( "mirror_" ) == 0 ) {
				spriteId = spriteId.Replace( "mirror_", string.Empty );
				spriteId = spriteId.Replace( "_1_", "_0_" );
				spriteId = spriteId.Replace( "_2_", "_5_" );
				spriteId = spriteId.Replace( "_3_", "_4_" );
			}
			return spriteId;
		}
	}
}
