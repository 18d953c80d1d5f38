/*
 * Reads a JSON receipt string into a transaction id and a signature. Parse returns the error
 * message when the JSON carries one and null otherwise, so callers treat a null result as success.
 * txid is read only when signdata is present.
 */
using System.Collections.Generic;
using MiniJSON;

namespace RenriVo.Manager;

public class TstoreReceiptInfo
{
    public string txid;
    public string signdata;
    private string errorMsg;

    public TstoreReceiptInfo()
    {
    }

    public string Parse(string param)
    {

        var dic = new Dictionary<string, object>();

        dic = MiniJSON.Json.Deserialize(param) as Dictionary<string, object>;

        if (dic != null)
        {
            if (dic.ContainsKey("errorMsg"))
            {
                errorMsg = dic.GetString("errorMsg");
                return errorMsg;
            }

            if (dic.ContainsKey("signdata"))
            {
                signdata = dic.GetString("signdata");
                if (dic.ContainsKey("txid"))
                {
                    txid = dic.GetString("txid");
                }
            }
        }

        return null;
    }
}
