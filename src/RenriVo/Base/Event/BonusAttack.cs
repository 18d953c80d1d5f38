/*
 * A bonus event whose products key maps names to int values, which are stored under upper-cased
 * keys after the shared fields are read. Without a products key, the map is empty.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class BonusAttack : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			BonusAttack b = new BonusAttack ();
			b.Init (dic);
			return b;
		}
		public Dictionary<string, int> products = new Dictionary<string, int> ();

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);
			products = new Dictionary<string, int> ();

			if (dic.ContainsKey ("products"))
			{
				Dictionary<string, object> productsInfo = dic.GetObject ("products") as Dictionary<string, object>;
				foreach (var item in productsInfo)
				{
					// Source keys that differ only in case collide after upper-casing, and Add
					// then throws ArgumentException.
					products.Add (Convert.ToString (item.Key.ToUpperInvariant ()), Convert.ToInt32 (item.Value));
				}
			}
			else
			{
				products = new Dictionary<string, int> ();
			}
		}
	}
}
