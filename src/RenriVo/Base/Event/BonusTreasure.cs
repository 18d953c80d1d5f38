/*
 * A bonus event holding a products map from upper-cased names to int values, built after the
 * shared fields are read. A record without products leaves the map empty.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class BonusTreasure : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			BonusTreasure b = new BonusTreasure ();
			b.Init (dic);
			return b;
		}

		public Dictionary<string, int> products = new Dictionary<string, int>();

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);
			products = new Dictionary<string, int> ();

			if (dic.ContainsKey ("products"))
			{
				Dictionary<string, object> productsInfo = dic.GetObject ("products") as Dictionary<string, object>;
				foreach (var item in productsInfo)
				{
					// Keys that differ only by case collapse to the same upper-case name, which
					// makes Add throw ArgumentException.
					products.Add (Convert.ToString (item.Key).ToUpperInvariant (), Convert.ToInt32 (item.Value));
				}
			}
			else
			{
				products = new Dictionary<string, int> ();
			}
		}
	}
}
