/*
 * Builds the building instant-complete discount: after the shared fields it reads a rate and a
 * list of building names parsed into BgType values.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class DiscountBgInstantComplete : BaseEvent
{
    public int rate;
    public List<Player.Bg.BgType> products = new List<Player.Bg.BgType>();

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountBgInstantComplete e = new DiscountBgInstantComplete();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);
        if (dic.ContainsKey("products"))
        {
            List<object> list = dic.GetObject("products") as List<object>;
            for (int i=0; i<list.Count; i++)
            {
               // Null entries are skipped. A name that does not match a BgType member makes
               // Enum.Parse throw out of Init, which Create does not catch.
               if (list[i] != null)
               {
                    string key = Convert.ToString(list.ElementAt(i));
                    products.Add((Player.Bg.BgType)Enum.Parse(typeof(Player.Bg.BgType), key.ToUpper()));
                }
            }
        }
        else
        {
            products = new List<Player.Bg.BgType>();
        }

        if (dic.ContainsKey("rate"))
        {
            rate = dic.GetInt("rate");
        }
    }
}
