/*
 * Builds the mission gem discount, which reads only a rate; the rate stays 0 when the key is
 * absent.
 */
using System.Collections.Generic;

public class DiscountMissionGem : BaseEvent
{
    public int rate;

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountMissionGem e = new DiscountMissionGem();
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
