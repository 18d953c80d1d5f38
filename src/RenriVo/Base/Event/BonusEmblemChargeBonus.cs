/*
 * A bonus event carrying one int rate, read from the record's rate key after the shared fields and
 * set to 0 when that key is absent.
 */
using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class BonusEmblemChargeBonus: BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			BonusEmblemChargeBonus b = new BonusEmblemChargeBonus ();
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
