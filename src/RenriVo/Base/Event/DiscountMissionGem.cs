/*
 * Carries the shared event fields plus an int rate taken from the record's rate key, which remains
 * 0 when that key is absent.
 */
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class DiscountMissionGem : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			DiscountMissionGem d = new DiscountMissionGem ();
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
