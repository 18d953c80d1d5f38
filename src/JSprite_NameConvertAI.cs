/*
 * Turns an atlas frame name into a sprite id by cutting at the first dot; names starting "mirror_"
 * also lose that prefix and get _1_, _2_, _3_ remapped to _0_, _5_, _4_.
 */
using UnityEngine;


public static class JSprite_NameConvertAI
{
	public static string ConvertToId(string p_strName) {
		string strResult = p_strName.Split(".".ToCharArray())[0];
		//mirror background/road
        if (p_strName.IndexOf("mirror_") == 0)
			{
			strResult = strResult.Replace("mirror_", string.Empty);
			strResult = strResult.Replace("_1_", "_0_");
			strResult = strResult.Replace("_2_", "_5_");
			strResult = strResult.Replace("_3_", "_4_");
			}
		
		return strResult;
	}
}
