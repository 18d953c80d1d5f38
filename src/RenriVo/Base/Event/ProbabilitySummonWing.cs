using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	public class ProbabilitySummonWing : BaseEvent
	{
		/// <summary>
		/// Factory for PROBABILITY_WINGSUMMON: raises the chance of the better wings in a wing
		/// summon by rate; if rate is absent it stays 0.
		/// </summary>
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			ProbabilitySummonWing e = new ProbabilitySummonWing ();
			e.Init (dic);
			return e;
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
