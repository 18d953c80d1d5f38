/*
 * Builds the first monthly card event; count and all are copied only when present, so they stay 0
 * and null otherwise.
 */
using System.Collections.Generic;

namespace RenriVo.Base.Event;

public class MonthlyCardFirst : BaseEvent
{

    public int count;
	public string all;

    public static BaseEvent CreateEvent (Dictionary<string, object> dic)
    {
        MonthlyCardFirst e = new MonthlyCardFirst();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);

        if (dic.ContainsKey("count"))
            count = dic.GetInt("count");
		if (dic.ContainsKey("all"))
			all = dic.GetString("all");

    }
}
