/*
 * Turns a JSON verification reply into a list of products. TstoreVerifyInfo.Parse deserializes the
 * string and stops at an error message. Otherwise it builds one TstoreProduct per element of the
 * "product" array, and each product fills whichever of its fields are present. GetFirstProduct
 * then returns the first product collected.
 */
using System.Collections.Generic;
using MiniJSON;

namespace RenriVo.Manager;


public class TstoreProduct
{
    public string appid;
    public string product_id;
    public int charge_amount;
    public string tid;
    public string detail_pname;
    public string bp_info;

    public TstoreProduct()
    {

    }

    /// <summary>
    /// An absent key leaves its field unchanged, so a fresh instance keeps null strings and a
    /// charge_amount of 0 for missing keys.
    /// </summary>
    public void Parse(Dictionary<string, object> dic)
    {
        if (dic == null)
            return;

        if (dic.ContainsKey("appid"))
        {
            appid = dic.GetString("appid");
        }

        if (dic.ContainsKey("product_id"))
        {
            product_id = dic.GetString("product_id");
        }

        if (dic.ContainsKey("charge_amount"))
        {
            charge_amount = dic.GetInt("charge_amount");
        }

        if (dic.ContainsKey("tid"))
        {
            tid = dic.GetString("tid");
        }

        if (dic.ContainsKey("detail_pname"))
        {
            detail_pname = dic.GetString("detail_pname");
        }

        if (dic.ContainsKey("bp_info"))
        {
            bp_info = dic.GetString("bp_info");
        }
    }

    public override string ToString()
    {
        string data = "appid : " + appid + "  product_id : " + product_id + "  tid : " + tid;
        return data;
    }
}

public class TstoreVerifyInfo
{
    private List<TstoreProduct> _productList = new List<TstoreProduct>();
    public string errorCode;
    public string errorMsg;

    public TstoreVerifyInfo()
    {

    }

    /// <summary>
    /// Returns the error message on failure and null otherwise, including when the input is not a
    /// JSON object. Products accumulate across calls because the list is never cleared.
    /// </summary>
    public string Parse(string param)
    {

        var dic = new Dictionary<string, object>();

        dic = MiniJSON.Json.Deserialize(param) as Dictionary<string, object>;

        if (dic != null)
        {
            if (dic.ContainsKey("errorMsg"))
            {
                errorCode = dic.GetString("errorCode");
                errorMsg = dic.GetString("errorMsg");
                return errorMsg;
            }
            if (dic.ContainsKey("product"))
            {
                var productDics = dic.GetObject("product") as List<object>;
                foreach (var o in productDics)
                {
                    var hs = new TstoreProduct();
                    // An element that is not a JSON object becomes a null dictionary, so an empty
                    // product is still added to the list.
                    hs.Parse(o as Dictionary<string, object>);
                    _productList.Add(hs);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when no product has been parsed.
    /// </summary>
    public TstoreProduct GetFirstProduct()
    {
        if (_productList != null && _productList.Count > 0)
            return _productList[0];
        else
            return null;
    }
}
