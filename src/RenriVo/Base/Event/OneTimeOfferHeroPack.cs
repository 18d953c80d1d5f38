using System;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
using Player.Inbox;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// Hero pack sold once for cash until the event ends. productId names the in-app product in the gem table,
	/// whose cost is kept as tablePrice to order the packs; the items come in "products" as
	/// TYPE/TID/CNT rows. Title and description come in the player's language (title_KOR,
	/// msg_KOR, ...), falling back to English; the English title names the pack in tracking.
	/// </summary>
	public class OneTimeOfferHeroPack : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			OneTimeOfferHeroPack e = new OneTimeOfferHeroPack ();
			e.Init (dic);
			return e;
		}

		public string productId;
		public string originalPrice;
		public float tablePrice;
		public string title;
		public string desc;
		public string titleForCustomEvent;
		public List<ProductItemInfo> productList = new List<ProductItemInfo> ();

		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("productId")) {
				productId = dic.GetString ("productId");
				InAppPurchaseTable gemTable = ShopTable.instance.GetGemTable (Convert.ToInt32 (productId));
				tablePrice = gemTable != null ? gemTable.cost : 0f;
			}
			if (dic.ContainsKey ("originalPrice")) {
				originalPrice = dic.GetString ("originalPrice");
			}

			string language = LocalizationTable.instance.languageCode.ToString ();
			title = dic.ContainsKey ("title_" + language) ? dic.GetString ("title_" + language) : dic.GetString ("title_ENG");
			desc = dic.ContainsKey ("msg_" + language) ? dic.GetString ("msg_" + language) : dic.GetString ("msg_ENG");
			titleForCustomEvent = dic.GetString ("title_ENG");

			productList.Clear ();
			List<object> products = dic.ContainsKey ("products") ? dic.GetObject ("products") as List<object> : null;
			if (products != null) {
				foreach (object product in products) {
					Dictionary<string, object> item = product as Dictionary<string, object>;
					if (item == null || !item.ContainsKey ("TYPE")) {
						continue;
					}
					ProductItemInfo productItemInfo = new ProductItemInfo ();
					productItemInfo.inboxItemType = (InboxItemType)Enum.Parse (typeof(InboxItemType), item.GetString ("TYPE").ToUpperInvariant ());
					productItemInfo.tid = item.GetString ("TID");
					if (item.ContainsKey ("CNT")) {
						productItemInfo.itemCount = item.GetInt ("CNT");
					}
					productList.Add (productItemInfo);
				}
			}
		}
	}
}
