/*
 * Builds a limited-count hero event with lower-cased product names, a count, a price and a limit.
 * It also adds an entry keyed by the event id to ShopTable.instance.shopItems when that table has
 * none.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace RenriVo.Base.Event;

public class LimitedCountHero : BaseEvent
{
    public int count;
    public int price;
    public int limit;
    public List<string> products = new List<string>();

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
	{
		LimitedCountHero e = new LimitedCountHero();
		e.Init(dic);

		// This check must come after Init, which sets e.id. An existing entry with the same id is
		// left as it is; otherwise an EVENT-category HERO item is added.
		if (ShopTable.instance.shopItems.ContainsKey(e.id) == false)
		{
			ShopTable.ShopItem si = new ShopTable.ShopItem();
			si.shopId = e.id;
			si.category = ShopTable.ShopCategory.EVENT;
			si.shopCode = 1;
			si.productType = ShopTable.ProductType.HERO;
			ShopTable.instance.shopItems.Add(e.id, si);
		}

		return e;
	}
	
	public override void Init(Dictionary<string, object> dic)
	{
		base.Init(dic);
        // Unlike the other product lists here, names are stored lower-cased, and null entries are
        // skipped.
        products.Clear();
        if (dic.ContainsKey("products"))
		{
			List<object> list = dic.GetObject("products") as List<object>;
			for (int i=0; i<list.Count; i++)
			{
               if (list[i] != null)
		       {
					string key = Convert.ToString(list.ElementAt(i));
					products.Add(key.ToLower());
				}
			}
		}
		else {
			products = new List<string>();
		}
		
        // count, price and limit stay 0 when their keys are absent.
        if (dic.ContainsKey("count"))
		{
			count = dic.GetInt("count");
		}
		if(dic.ContainsKey("price"))
		{
			price = dic.GetInt("price");
		}
		if(dic.ContainsKey("limit"))
		{
			limit = dic.GetInt("limit");
		}
	}
}
