/*
 * Builds the hero enchant event from the shared base fields only.
 */
using System.Collections.Generic;

namespace RenriVo.Base.Event;

public class HeroEnchant : BaseEvent
{
    public int rate;

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        HeroEnchant e = new HeroEnchant();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);
    }
}
