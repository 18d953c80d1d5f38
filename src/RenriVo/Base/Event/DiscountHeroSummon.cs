/*
 * Adds one int rate to the shared event fields; the rate key is optional, and when it is missing
 * the field keeps its default of 0.
 */
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class DiscountHeroSummon : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountHeroSummon d = new DiscountHeroSummon ();
			d.Init (dic);
			return d;
		}
		public int rate;

		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);
			if (dic.ContainsKey ("rate")) {
				rate = dic.GetInt ("rate");
			}
		}
	}
}
