/*
 * Builds the hero enchant bonus event, whose rate is read from the dictionary and is 0 when the
 * key is absent.
 */
using System.Collections.Generic;

public class BonusHeroEnchant : BaseEvent
{
    public int rate { get; private set; }

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        BonusHeroEnchant e = new BonusHeroEnchant();
        e.Init(dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);
        if (dic.ContainsKey("rate"))
            rate = dic.GetInt("rate");
        else
            rate = 0;
    }
}
