/*
 * Builds a cash pack event from the server's event dictionary. Base Init reads the common fields
 * first. The gem table then turns productId into a price used for ordering, the localized texts
 * are chosen, and the shared ReadProducts helper refills both item lists. Because every list is
 * cleared before it is filled, calling Init again replaces the contents instead of appending to
 * them.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
using Player.Inbox;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// Pack bought for cash that gives its "immediateProducts" at once and its "dailyProducts"
	/// every day for periodDay days. It can be bought until sellOutTime (0: until the event
	/// ends). productId, tablePrice, title and description work as for OneTimeOfferStarterPack.
	/// </summary>
	public class TermOfferMonthlyPack : BaseEvent
	{
		public static BaseEvent CreateEvent(Dictionary<string, object> dic)
		{
			TermOfferMonthlyPack e = new TermOfferMonthlyPack ();
			e.Init (dic);
			return e;
		}

		public string productId;
		public string originalPrice;
		public float tablePrice;
		public string title;
		public string desc;
		public string titleForCustomEvent;
		public int periodDay;
		public long sellOutTime;
		public List<ProductItemInfo> immediateProductList = new List<ProductItemInfo> ();
		public List<ProductItemInfo> dailyProductList = new List<ProductItemInfo> ();

		public override void Init(Dictionary<string, object> dic)
		{
			base.Init (dic);

			if (dic.ContainsKey ("productId")) {
				productId = dic.GetString ("productId");
				// Convert.ToInt32 throws on a productId that is not a number. An id with no gem
				// table row gives a tablePrice of 0.
				InAppPurchaseTable gemTable = ShopTable.instance.GetGemTable (Convert.ToInt32 (productId));
				tablePrice = gemTable != null ? gemTable.cost : 0f;
			}
			if (dic.ContainsKey ("originalPrice")) {
				originalPrice = dic.GetString ("originalPrice");
			}
			if (dic.ContainsKey ("periodDay")) {
				periodDay = dic.GetInt ("periodDay");
			}
			if (dic.ContainsKey ("sellOutTime")) {
				sellOutTime = dic.GetLong ("sellOutTime");
			}

			string language = LocalizationTable.instance.languageCode.ToString ();
			// If the player's language has no key, the English text is used: with language KOR and
			// only title_ENG present, title is the English title.
			title = dic.ContainsKey ("title_" + language) ? dic.GetString ("title_" + language) : dic.GetString ("title_ENG");
			desc = dic.ContainsKey ("msg_" + language) ? dic.GetString ("msg_" + language) : dic.GetString ("msg_ENG");
			titleForCustomEvent = dic.GetString ("title_ENG");

			ReadProducts (dic, "immediateProducts", immediateProductList);
			ReadProducts (dic, "dailyProducts", dailyProductList);
		}

		/// <summary>
		/// Rows that are not dictionaries or have no TYPE are skipped. A TYPE that names no
		/// InboxItemType makes Enum.Parse throw, and a missing CNT leaves itemCount at its default.
		/// </summary>
		private static void ReadProducts(Dictionary<string, object> dic, string key, List<ProductItemInfo> productList)
		{
			// Clearing first means a second Init does not double the list.
			productList.Clear ();
			List<object> products = dic.ContainsKey (key) ? dic.GetObject (key) as List<object> : null;
			if (products == null) {
				return;
			}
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
