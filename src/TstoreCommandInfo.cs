/*
 * Parses store responses from MiniJSON dictionaries. TstoreHistoryProductInfo.Parse copies only
 * the keys that are present into its fields. TstoreCommandInfo.Parse deserializes a JSON string
 * and returns the dictionary only when it carries a "method" key. It does not fill errorCode,
 * errorMsg, method or _historyList.
 */
using System.Collections.Generic;
using MiniJSON;

namespace RenriVo.Manager;

public class TstoreHistoryProductInfo
{
    public string id;
    public string name;
    public string type;
    public string kind;
    public int validity;
    public int price;

    public TstoreHistoryProductInfo()
    {
    }

    public void Parse(Dictionary<string, object> dic)
    {
        // A null dictionary leaves every field unchanged. A missing key keeps the field's previous
        // value, so reusing an instance can mix data from two responses.
        if (dic == null)
            return;

        if (dic.ContainsKey("id"))
            id = dic.GetString("id");

        if (dic.ContainsKey("name"))
            name = dic.GetString("name");

        if (dic.ContainsKey("type"))
            type = dic.GetString("type");

        if (dic.ContainsKey("kind"))
            kind = dic.GetString("kind");

        if (dic.ContainsKey("validity"))
            validity = dic.GetInt("validity");

        if (dic.ContainsKey("price"))
            price = dic.GetInt("price");
    }
}

public class TstoreCommandInfo
{
    public string errorCode;
    public string errorMsg;
    public string method;
	
	public List<TstoreHistoryProductInfo> _historyList = new List<TstoreHistoryProductInfo>();

    public TstoreCommandInfo()
    {

    }

	public Dictionary<string, object> Parse(string strParam)
	{
		Dictionary<string, object> hash = new Dictionary<string, object>();

		hash = Json.Deserialize(strParam) as Dictionary<string, object>;

		// The "as" cast gives null when the top-level JSON value is not an object. That case, and
		// an object without "method", both return null.
		if (hash == null || hash.ContainsKey("method") == false)
		{
			return null;
		}

		return hash;
	}
}
