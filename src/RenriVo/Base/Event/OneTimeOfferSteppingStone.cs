using System.Collections.Generic;
using RenriVo.Base;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// One-time stepping-stone offer; EventManager only keeps it in its steppingStone list, so
	/// it carries no more than the common event fields.
	/// </summary>
	public class OneTimeOfferSteppingStone : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			OneTimeOfferSteppingStone e = new OneTimeOfferSteppingStone ();
			e.Init (dic);
			return e;
		}
	}
}
