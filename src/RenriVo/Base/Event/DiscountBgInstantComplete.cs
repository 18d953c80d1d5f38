/*
 * A discount event listing the building types it covers, plus an int rate. Each non-null products
 * entry is converted to a string, upper-cased and parsed as a BgType, and rate stays 0 when
 * missing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenriVo.Base;
using Bg = Player.Bg;

namespace RenriVo.Base.Event
{
	public class DiscountBgInstantComplete : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountBgInstantComplete d = new DiscountBgInstantComplete ();
			d.Init (dic);
			return d;
		}
		public List<Bg.BgType> products = new List<Bg.BgType> ();
		public int rate;

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("products"))
			{
				List<object> productsInfo = dic.GetObject ("products") as List<object>;
				for (int idx = 0; idx < productsInfo.Count; ++idx) {
					if (productsInfo [idx] != null) {
						string id = Convert.ToString (productsInfo.ElementAt (idx));
						// A name that is not a BgType makes Enum.Parse throw out of Init and
						// BaseEvent.Create, unlike placement's startUpgrade list, which skips bad
						// names.
						products.Add((Bg.BgType)Enum.Parse(typeof(Bg.BgType), id.ToUpperInvariant()));
					}
				}
			}
			else
			{
				products = new List<Bg.BgType> ();
			}
			if (dic.ContainsKey ("rate")) {
				rate = dic.GetInt ("rate");
			}
		}
	}
}
