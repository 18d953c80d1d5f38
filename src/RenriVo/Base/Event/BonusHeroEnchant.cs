/*
 * Reads the shared event fields and then a single int rate from the record, falling back to 0 when
 * the rate key is missing.
 */
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class BonusHeroEnchant : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			BonusHeroEnchant b = new BonusHeroEnchant ();
			b.Init (dic);
			return b;
		}
		public int rate
		{
			get;
			private set;
		}

		public override void Init (Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("rate")) {
				rate = dic.GetInt ("rate");	
			}
			else {
				rate = 0;	
			}
		}
	}
}
