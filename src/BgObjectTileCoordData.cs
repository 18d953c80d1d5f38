/*
 * Holds a background object's id, type and tile position and converts them to and from a
 * string-keyed dictionary. Serialize stores the type as an int and the coordinate as an [x, y]
 * list; Deserialize reads the same keys back.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;

public struct BgObjectTileCoordData {
	public int uid;
	public Player.Bg.BgType bgType;
	public IntVector2 tileCoord;
	
	public BgObjectTileCoordData(int uid_, Player.Bg.BgType bgType_, IntVector2 tileCoord_)
	{
		uid = uid_;
		bgType = bgType_;
		tileCoord = tileCoord_;
	}

	public Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("UID", uid);
		data.Add("BGTYPE", (int)bgType);
		
		List<int> list = new List<int>();
		list.Add(tileCoord.x);
		list.Add(tileCoord.y);
		data.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), list);
		
		return data;
	}
	
	public void Deserialize(Dictionary<string, object> info)
	{
		uid = System.Convert.ToInt32(info.GetObject("UID"));
		bgType = (Player.Bg.BgType)info.GetInt("BGTYPE");
		
		// The key must go through the same GetReplaceKey lookup as in Serialize. If the value is
		// not a List<object>, list is null and the next line throws.
		List<object> list = info.GetObject(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD")) as List<object>;
		tileCoord = new IntVector2(System.Convert.ToInt32(list[0]), System.Convert.ToInt32(list[1]));
	}
}
