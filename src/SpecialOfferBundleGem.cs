/*
 * Gem-priced bundle event: Init reads a products map of currency amounts and item sub-maps, plus
 * an integer price, on top of the BaseEvent fields. CreateEvent builds and initialises one from a
 * parsed dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RenriVo.Base.Event;

public class SpecialOfferBundleGem : BaseEvent {
    #region Properties
    public Dictionary<string, object> products = new Dictionary<string, object>();
    public int price { get; private set; }
    #endregion

    #region Create

    public static BaseEvent CreateEvent(Dictionary<string, object> dic) {
        SpecialOfferBundleGem newEvent = new SpecialOfferBundleGem();
        newEvent.Init(dic);
        return newEvent;
    }

    public override void Init(Dictionary<string, object> dic) {
        base.Init(dic);

        // If "products" is not a dictionary, prod is null and the foreach throws. Item keys keep
        // their original case while gold, nectar and gem are upper-cased, so {gem: 100, hero: {h1:
        // 1}} gives GEM = 100 and hero = {h1: 1}.
        if(dic.ContainsKey("products")) {
            products = new Dictionary<string, object>();

            var prod = dic.GetObject("products") as Dictionary<string, object>;
            foreach(KeyValuePair<string, object> elemt in prod) {
                if(elemt.Key == "gold" || elemt.Key == "nectar" || elemt.Key == "gem") {
                    products.Add(elemt.Key.ToUpper(), System.Convert.ToInt32(elemt.Value));
                }
                else {
                    Dictionary<string, int> dicSubItem = new Dictionary<string, int>();

                    var tempSubDic = elemt.Value as Dictionary<string, object>;

                    for(int i = 0; i < tempSubDic.Count; i++) {
                        dicSubItem.Add(tempSubDic.ElementAt(i).Key, System.Convert.ToInt32(tempSubDic.ElementAt(i).Value));
                    }

                    products.Add(elemt.Key, dicSubItem);
                }
            };
        }
        else {
            products = new Dictionary<string, object>();
        }

        if(dic.ContainsKey("price")) {
            // Convert.ToInt32 takes the raw value, whether a boxed number or a numeric string, so
            // a double 150.0 becomes 150. price stays 0 when the key is absent.
            price = System.Convert.ToInt32(dic["price"]);
        }
    }
    #endregion
}
