/*
 * Builds the troop instant-complete discount, which reads only a rate; the rate stays 0 when the
 * key is absent.
 */
using System.Collections.Generic;

public class DiscountTroopInstantComplete : BaseEvent
{
    public int rate;

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountTroopInstantComplete e = new DiscountTroopInstantComplete();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);
        if (dic.ContainsKey("rate"))
        {
            rate = dic.GetInt("rate");
        }
    }
}
