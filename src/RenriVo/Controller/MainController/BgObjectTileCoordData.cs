/*
 * Holds a background object's uid, type and tile position, and converts them to and from a
 * string-keyed dictionary whose tile key goes through OptimizationKeyTable in both directions.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Controller.MainController
{
	public struct BgObjectTileCoordData
	{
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
			Dictionary<string, object> res = new Dictionary<string, object>();

			res.Add("UID", uid);
			// The enum is stored as its int value, which Deserialize casts back.
			res.Add("BGTYPE", (int)bgType);

			// The tile is stored as a two-element list in x, y order.
			List<int> tile_ = new List<int>();
			tile_.Add(tileCoord.x);
			tile_.Add(tileCoord.y);
			res.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), tile_);
			
			return res;
		}

		public void Deserialize(Dictionary<string, object> info)
		{
			uid = Convert.ToInt32(info.GetObject("UID"));

			bgType = (Player.Bg.BgType)info.GetInt("BGTYPE");

			List<object> t = info.GetObject(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD")) as List<object>;

			// Index 0 is read as x and index 1 as y, matching Serialize.
			tileCoord = new IntVector2(Convert.ToInt32(t[0]), Convert.ToInt32(t[1]));
		}
	}
}
