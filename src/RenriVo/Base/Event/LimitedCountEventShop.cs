using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.GUI;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// One product of the event shop, sold in limited numbers: productCount of productId (a
	/// product of the kind productType) for price in costType. limit is how many one player may
	/// buy and count how many are left for everyone (-1 for no limit); priority orders the shop.
	/// Like LimitedCountHero it registers a shop entry under its id.
	/// </summary>
	public class LimitedCountEventShop : BaseEvent
	{
		public int count;
		public int price;
		public int limit;
		public int priority;
		public EventShopProductType productType;
		public string productId;
		public int productCount = 1;
		public NguiController.CostType costType;
		public int transcend;

		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			LimitedCountEventShop e = new LimitedCountEventShop ();
			e.Init (dic);

			if (ShopTable.instance.shopItems.ContainsKey (e.id) == false) {
				ShopTable.ShopItem si = new ShopTable.ShopItem ();
				si.shopId = e.id;
				si.category = ShopTable.ShopCategory.EVENT;
				si.shopCode = 1;
				si.productType = ShopTable.ProductType.EVENTSHOP_PRODUCT;
				ShopTable.instance.shopItems.Add (e.id, si);
			}

			return e;
		}

		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);
			if (dic.ContainsKey ("count")) {
				count = dic.GetInt ("count");
			}
			if (dic.ContainsKey ("price")) {
				price = dic.GetInt ("price");
			}
			if (dic.ContainsKey ("limit")) {
				limit = dic.GetInt ("limit");
			}
			if (dic.ContainsKey ("priority")) {
				priority = dic.GetInt ("priority");
			}
			if (dic.ContainsKey ("productType")) {
				productType = (EventShopProductType)Enum.Parse (typeof(EventShopProductType), dic.GetString ("productType").ToUpperInvariant ());
			}
			if (dic.ContainsKey ("productId")) {
				productId = dic.GetString ("productId");
			}
			if (dic.ContainsKey ("productCount")) {
				productCount = dic.GetInt ("productCount");
			}
			if (dic.ContainsKey ("costType")) {
				costType = (NguiController.CostType)Enum.Parse (typeof(NguiController.CostType), dic.GetString ("costType").ToUpperInvariant ());
			}
			if (dic.ContainsKey ("transcend")) {
				transcend = dic.GetInt ("transcend");
			}
		}
	}
}
