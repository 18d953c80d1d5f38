/*
 * Builds the shop discount: after the shared fields it reads a rate and a list of product names,
 * which are stored upper-cased.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class DiscountShop : BaseEvent
{
    public int rate;
    public List<string> products = new List<string>();

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        DiscountShop e = new DiscountShop();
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
               // Null entries are skipped. Other values are turned to text with Convert.ToString,
               // so numeric ids become strings such as "12".
               if (list[i] != null)
               {
                    string key = Convert.ToString(list.ElementAt(i));
                    products.Add(key.ToUpper());
                }
            }
        }
        else
        {
            products = new List<string>();
        }

        if (dic.ContainsKey("rate"))
        {
            rate = dic.GetInt("rate");
        }
    }
}
