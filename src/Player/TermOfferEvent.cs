/*
 * Holds term offer pack purchase history as an event id mapped to an end timestamp, and converts
 * it to and from a nested dictionary. Serialize writes each entry under "LIST" as a row keyed by
 * its event id, with EVENT_ID and END_TS fields. Deserialize reads such rows back and merges them
 * into the existing history.
 */
using System.Collections.Generic;
using RenriVo;

namespace Player
{
    public class TermOfferEvent
    {
        public TermOfferEvent()
        {
        }

        private Dictionary<string, long> _termOfferPackPurchaseHistoryList = new Dictionary<string, long>();
        public Dictionary<string, long> termOfferPackPurchaseHistoryList
        {
            get { return _termOfferPackPurchaseHistoryList; }
            // The setter makes the caller's dictionary the history itself.
            set { _termOfferPackPurchaseHistoryList = value; }
        }

        public Dictionary<string, object> Serialize()
        {
            var dic = new Dictionary<string, object>();

            Dictionary<string, object> termOfferPackDic = new Dictionary<string, object>();
            foreach (var termOfferPack in _termOfferPackPurchaseHistoryList)
            {
                Dictionary<string, object> rowDic = new Dictionary<string, object>();

                // rowDic is new for each entry, so these checks always pass, and the outer key
                // check cannot fail either, since the source keys are already unique.
                if (!rowDic.ContainsKey("EVENT_ID"))
                    rowDic.Add("EVENT_ID", termOfferPack.Key);

                if (!rowDic.ContainsKey("END_TS"))
                    rowDic.Add("END_TS", termOfferPack.Value);

                if (!termOfferPackDic.ContainsKey(termOfferPack.Key))
                    termOfferPackDic.Add(termOfferPack.Key, rowDic);
            }
            dic.Add("LIST", termOfferPackDic);

            return dic;
        }

        public void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("LIST"))
            {
                var list = dic.GetObject("LIST") as Dictionary<string, object>;
                if (list != null)
                {
                    foreach (var eachList in list)
                    {
                        var row = eachList.Value as Dictionary<string, object>;
                        if (row != null)
                        {
                            string eventId = string.Empty;
                            long endTimeStamp = 0;

                            if (row.ContainsKey("EVENT_ID"))
                            {
                                eventId = row.GetString("EVENT_ID");
                            }
                            if (row.ContainsKey("END_TS"))
                            {
                                endTimeStamp = row.GetLong("END_TS");
                            }

                            // History is not cleared first: rows without an EVENT_ID are skipped,
                            // an id already present keeps its old timestamp, and a row lacking
                            // END_TS stores 0.
                            if (string.IsNullOrEmpty(eventId) == false
                                && _termOfferPackPurchaseHistoryList.ContainsKey(eventId) == false)
                            {
                                _termOfferPackPurchaseHistoryList.Add(eventId, endTimeStamp);
                            }
                        }
                    }
                }
            }
        }
    }
}
