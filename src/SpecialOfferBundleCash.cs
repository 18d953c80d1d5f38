/*
 * Cash-priced bundle offer event built from a server dictionary through CreateEvent and Init. Init
 * accepts "products" in two shapes: a map of currency amounts and item sub-maps goes into
 * products, and a list of TYPE/TID/CNT rows goes into productList. It then reads the store product
 * id and original price, picks a title and description by language with fixed fallback text, and
 * converts the duration to milliseconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;
using Player.Inbox;

namespace RenriVo.Base.Event;

public class SpecialOfferBundleCash : BaseEvent {
    #region Properties
    public Dictionary<string, object> products = new Dictionary<string, object>();
    public string productId { get; private set; }
    public int productCount { get; private set; }
    public string desc { get; private set; }
    public string title { get; private set; }
    public long duration { get; private set; }
    public float orgPrice { get; private set; }
    public List<ProductItemInfo> productList = new List<ProductItemInfo>();
    #endregion

    #region Create

    public static BaseEvent CreateEvent(Dictionary<string, object> dic) {
        SpecialOfferBundleCash newEvent = new SpecialOfferBundleCash();
        newEvent.Init(dic);
        return newEvent;
    }

    public override void Init(Dictionary<string, object> dic) {
        base.Init(dic);

        // productCount counts each currency entry plus every entry of every item sub-map. {gold:
        // 500, hero: {h1: 1, h2: 2}} gives GOLD = 500, HERO = {h1: 1, h2: 2} and productCount 3. A
        // list-shaped value makes prod null, leaving products empty and the count 0.
        if(dic.ContainsKey("products")) {
            products = new Dictionary<string, object>();
            productCount = 0;

            var prod = dic.GetObject("products") as Dictionary<string, object>;

            if(prod != null && prod.Count > 0) {
                foreach(KeyValuePair<string, object> elemt in prod) {
                    // Only the lowercase keys gold, nectar and gem are stored as plain amounts.
                    // Every other key must hold a sub-map, or the Count call throws. Both kinds
                    // are stored upper-cased, so "hero" and "HERO" in one payload make Add throw.
                    if(elemt.Key == "gold" || elemt.Key == "nectar" || elemt.Key == "gem") {
                        products.Add(elemt.Key.ToUpper(), System.Convert.ToInt32(elemt.Value));
                        productCount++;
                    }
                    else {
                        var dicSubItem = new Dictionary<string, int>();

                        var tempSubDic = elemt.Value as Dictionary<string, object>;

                        for(int i = 0; i < tempSubDic.Count; i++) {
                            dicSubItem.Add(tempSubDic.ElementAt(i).Key, System.Convert.ToInt32(tempSubDic.ElementAt(i).Value));
                            productCount++;
                        }

                        products.Add(elemt.Key.ToUpper(), dicSubItem);
                    }
                };
            }
        }
        else {
            products = new Dictionary<string, object>();
        }

        // Bundles that send "products" as TYPE/TID/CNT rows, like the one-time offer packs, list
        // their items in productList.
        productList.Clear();
        // The row list is read only when the value is a List<object>. The Clear above keeps a
        // repeated Init from stacking rows.
        var productRows = dic.ContainsKey("products") ? dic.GetObject("products") as List<object> : null;
        if(productRows != null) {
            foreach(object row in productRows) {
                var item = row as Dictionary<string, object>;
                // Entries that are not dictionaries or that lack TYPE are skipped.
                if(item == null || !item.ContainsKey("TYPE")) {
                    continue;
                }
                var productItemInfo = new ProductItemInfo();
                // TYPE is upper-cased and parsed as an InboxItemType name, and an unknown name
                // makes Enum.Parse throw. Without CNT, itemCount keeps its default.
                productItemInfo.inboxItemType = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), item.GetString("TYPE").ToUpper());
                productItemInfo.tid = item.GetString("TID");
                if(item.ContainsKey("CNT")) {
                    productItemInfo.itemCount = item.GetInt("CNT");
                }
                productList.Add(productItemInfo);
            }
        }

        // productId stays null when the key is absent, and orgPrice below stays 0.
        if(dic.ContainsKey("productId")) {
            productId = dic.GetString("productId");
        }

        // The price before the offer, shown beside the sale price.
        if(dic.ContainsKey("originalPrice")) {
            orgPrice = dic.GetFloat("originalPrice");
        }

        // "table_code" looks the title up in the localization table by title_code. "custom"
        // prefers title_ENG, then title_KOR. "custom_15" first tries "title_" plus the current
        // language code, so a code printing as X reads title_X. Any other type gives the fixed
        // fallback text, and with no title_type the title stays null.
        if(dic.ContainsKey("title_type")) {
            switch(dic.GetString("title_type")) {
                case "table_code":
                    title = LocalizationTable.instance.GetString(dic.GetString("title_code"));
                    break;
                case "custom":
                    if(dic.ContainsKey("title_ENG")) {
                        title = dic.GetString("title_ENG");
                    }
                    else if(dic.ContainsKey("title_KOR")) {
                        title = dic.GetString("title_KOR");
                    }
                    else {
                        title = "운영툴에서 제목 입력을 안했거나 설정된 언어가 맞지 않음";
                    }
                    break;
                case "custom_15":
                    string key = "title_" + LocalizationTable.instance.languageCode.ToString();

                    if(dic.ContainsKey(key)) {
                        title = dic.GetString(key);
                    }
                    else if(dic.ContainsKey("title_ENG")) {
                        title = dic.GetString("title_ENG");
                    }
                    else if(dic.ContainsKey("title_KOR")) {
                        title = dic.GetString("title_KOR");
                    }
                    else {
                        title = "운영툴에서 제목 입력을 안했거나 설정된 언어가 맞지 않음";
                    }
                    break;
                default:
                    title = "운영툴에서 제목 입력을 안했거나 설정된 언어가 맞지 않음";
                    break;
            }
        }

        // Same selection scheme as the title, using msg_type, msg_code and msg_* keys for the
        // description.
        if(dic.ContainsKey("msg_type")) {
            switch(dic.GetString("msg_type")) {
                case "table_code":
                    desc = LocalizationTable.instance.GetString(dic.GetString("msg_code"));
                    break;
                case "custom":
                    if(dic.ContainsKey("msg_ENG")) {
                        desc = dic.GetString("msg_ENG");
                    }
                    else if(dic.ContainsKey("msg_KOR")) {
                        desc = dic.GetString("msg_KOR");
                    }
                    else {
                        desc = "운영툴에서 내용 입력을 안했거나 설정된 언어가 맞지 않음";
                    }
                    break;
                case "custom_15":
                    string key = "msg_" + LocalizationTable.instance.languageCode.ToString();

                    if(dic.ContainsKey(key)) {
                        desc = dic.GetString(key);
                    }
                    else if(dic.ContainsKey("msg_ENG")) {
                        desc = dic.GetString("msg_ENG");
                    }
                    else if(dic.ContainsKey("msg_KOR")) {
                        desc = dic.GetString("msg_KOR");
                    }
                    else {
                        desc = "운영툴에서 내용 입력을 안했거나 설정된 언어가 맞지 않음";
                    }
                    break;
                default:
                    desc = "운영툴에서 내용 입력을 안했거나 설정된 언어가 맞지 않음";
                    break;
            }
        }

        // The server sends minutes, so 30 becomes 1,800,000 ms. Without the key the duration
        // defaults to 3,600,000 ms, one hour.
        if(dic.ContainsKey("duration")) {
            duration = dic.GetLong("duration") * 60 * 1000;
        } else {
            duration = 1000 * 60 * 60;
        }
    }
    #endregion
}
