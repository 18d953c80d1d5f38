/*
 * A discount event carrying an int rate and a list of product ids. Every non-null products entry
 * is converted to a string and upper-cased without being checked against any known set, and null
 * entries are skipped.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class DiscountShop : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountShop d = new DiscountShop ();
			d.Init (dic);
			return d;
		}
		public int rate;
		public List<string> products = new List<string>();

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("products"))
			{
				List<object> productsInfo = dic.GetObject ("products") as List<object>;
				for (int idx = 0; idx < productsInfo.Count; ++idx) {
					if (productsInfo [idx] != null) {
						string id = Convert.ToString (productsInfo.ElementAt (idx));
						products.Add(id.ToUpperInvariant());
					}
				}
			}
			else
			{
				products = new List<string> ();
			}
			// rate stays 0 when the key is absent; the products list and rate are read
			// independently of each other.
			if (dic.ContainsKey ("rate")) {
				rate = dic.GetInt ("rate");
			}
		}
	}
}
