/*
 * A discount event with an int rate and a list of BgType values it applies to. It parses the
 * products entries after the shared fields and leaves rate at 0 when that key is absent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenriVo.Base;
using Bg = Player.Bg;

namespace RenriVo.Base.Event
{
	public class DiscountBgUpgrade : BaseEvent
	{
		public int rate {
			get;
			private set;
		}

		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountBgUpgrade d = new DiscountBgUpgrade ();
			d.Init (dic);
			return d;
		}
		public List<Bg.BgType> products = new List<Bg.BgType> ();

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("products"))
			{
				List<object> productsInfo = dic.GetObject ("products") as List<object>;
				for (int idx = 0; idx < productsInfo.Count; ++idx) {
					// Null entries are skipped. Every other entry must spell a BgType name in any
					// case, or Enum.Parse throws and the whole record fails.
					if (productsInfo [idx] != null) {
						string id = Convert.ToString (productsInfo.ElementAt (idx));
						Bg.BgType bgType = (Bg.BgType)Enum.Parse (typeof(Bg.BgType), id.ToUpperInvariant ());
						products.Add (bgType);
					}
				}
			}
			else {
				products = new List<Bg.BgType> ();
			}
			if (dic.ContainsKey ("rate")) {
				rate = dic.GetInt ("rate");
			}
		}
	}
}
