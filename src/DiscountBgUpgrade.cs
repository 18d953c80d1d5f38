/*
 * Builds the building upgrade discount: after the shared fields it reads a rate and a list of
 * names parsed into BgType.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class DiscountBgUpgrade : BaseEvent
{

    public int rate { get; private set; }
	public List<Player.Bg.BgType> products = new List<Player.Bg.BgType>();

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountBgUpgrade e = new DiscountBgUpgrade();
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
               // Null entries are skipped. Names are upper-cased before parsing, so "x" and "X"
               // give the same value, and an unknown name throws out of Init.
               if (list[i] != null)
		       {
					Player.Bg.BgType bgType = (Player.Bg.BgType)Enum.Parse(typeof(Player.Bg.BgType), Convert.ToString(list.ElementAt(i)).ToUpper());
					products.Add(bgType);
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
