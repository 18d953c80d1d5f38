/*
 * Records the player's offer purchases: limited-term offers as id to expiry time, and one-time
 * booster and hero offers as lists of purchased ids. EventProgressData wraps a TermOfferEvent and
 * a OneTimeOfferEvent and exposes set and check methods over their collections. It nests each
 * part's own serialized form under TERM_OFFER and ONETIME_OFFER. Loading is passed to each part
 * only when its key is present.
 */
using System;
using System.Collections.Generic;

namespace Player
{
    public class EventProgressData : BaseData
    {

        /// <summary>
        /// Both parts are created with the object, so the accessors below never see a null part,
        /// even when no data was loaded.
        /// </summary>
        TermOfferEvent _termOfferEvent = new TermOfferEvent();
        OneTimeOfferEvent _oneTimeOfferEvent = new OneTimeOfferEvent();

        public EventProgressData(PlayerData playerData)
        {
            this.playerData = playerData;
            version = 100;
        }

        public override void ArrangeData()
        {

        }

        public override void ResetGamePlayData()
        {

        }

        public override Dictionary<string, object> Serialize()
        {

            // Each part supplies its own dictionary; the outer keys are the only layout decided
            // here.
            return new Dictionary<string, object>()
            {
                {"TERM_OFFER",_termOfferEvent.Serialize()},
                {"ONETIME_OFFER", _oneTimeOfferEvent.Serialize()},
            };
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            // A missing key leaves that part as it was, so loading does not reset it.
            if (dic.ContainsKey("TERM_OFFER"))
                _termOfferEvent.Deserialize(dic.GetObject<string, object>("TERM_OFFER") as Dictionary<string, object>);

            if (dic.ContainsKey("ONETIME_OFFER"))
                _oneTimeOfferEvent.Deserialize(dic.GetObject<string, object>("ONETIME_OFFER") as Dictionary<string, object>);
        }

        public void SetPurchasedOneTimeOfferBoosterItem(string id)
        {
            // The id is added only when absent, so repeated purchases of the same id keep one
            // entry.
            if (!_oneTimeOfferEvent.oneTimeOfferBoosterPackPurchaseHistoryList.Contains(id))
            {
                _oneTimeOfferEvent.oneTimeOfferBoosterPackPurchaseHistoryList.Add(id);
            }
        }

        public bool CheckOneTimeOfferBoosterItem(string eventId)
        {
            if (_oneTimeOfferEvent.oneTimeOfferBoosterPackPurchaseHistoryList.Contains(eventId))
            {
                return true;
            }

            return false;
        }
        public void SetPurchasedOneTimeOfferHeroItem(string id)
        {
            if (!_oneTimeOfferEvent.oneTimeOfferHeroPackPurchaseHistoryList.Contains(id))
            {
                _oneTimeOfferEvent.oneTimeOfferHeroPackPurchaseHistoryList.Add(id);
            }
        }

        public bool CheckOneTimeOfferHeroItem(string eventId)
        {
            if (_oneTimeOfferEvent.oneTimeOfferHeroPackPurchaseHistoryList.Contains(eventId))
            {
                return true;
            }

            return false;
        }


        //기간한정패킷 - 만료 일시 시간 생성
        public void SetTermOfferEventExpiredTime(string id, long expiredTime)
        {
            // Overwrites the stored value for a known id and otherwise adds it, so each id keeps
            // only its latest expiry.
            if (_termOfferEvent.termOfferPackPurchaseHistoryList.ContainsKey(id))
            {
                _termOfferEvent.termOfferPackPurchaseHistoryList[id] = expiredTime;
            }
            else
            {
                _termOfferEvent.termOfferPackPurchaseHistoryList.Add(id, expiredTime);
            }
        }
        //기간한정패킷 - 구매 히스토리 있는 지 체크
        public bool CheckTermOfferItem(string eventId)
        {
            // Any stored id counts as purchased, whatever its expiry value.
            if (_termOfferEvent.termOfferPackPurchaseHistoryList.ContainsKey(eventId))
                return true;

            return false;
        }

        //기간한정패킷 - 아이템 만료 시잔 가져오기
        public long GetPurchasedTermOffItemRemainTime(string eventId)
        {
            long remainTime = 0;
            // Returns the stored value unchanged rather than a difference from the current time,
            // and 0 for an unknown id.
            if (_termOfferEvent.termOfferPackPurchaseHistoryList.ContainsKey(eventId))
            {
                remainTime = _termOfferEvent.termOfferPackPurchaseHistoryList[eventId];
            }

            return remainTime;
        }
    }

    public class OneTimeOfferEvent
    {
        /// <summary>
        /// Serialized under the key StarterPack.
        /// </summary>
        List<string> _oneTimeOfferBoosterPackPurchaseHistoryList = new List<string>();
        List<string> _oneTimeOfferHeroPackPurchaseHistoryList = new List<string>();

        public List<string> oneTimeOfferBoosterPackPurchaseHistoryList
        {
            get { return _oneTimeOfferBoosterPackPurchaseHistoryList; }
            // The setter replaces the list object itself, so references taken from an earlier get
            // no longer reflect the data.
            set { _oneTimeOfferBoosterPackPurchaseHistoryList = value; }
        }

        public List<string> oneTimeOfferHeroPackPurchaseHistoryList
        {
            get { return _oneTimeOfferHeroPackPurchaseHistoryList; }
            set { _oneTimeOfferHeroPackPurchaseHistoryList = value; }
        }

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> returnResult = new Dictionary<string, object>();

            Dictionary<string, object> purchageHistory = new Dictionary<string, object>();
            // The live lists are placed in the result, not copies.
            purchageHistory.Add("StarterPack", _oneTimeOfferBoosterPackPurchaseHistoryList);
            purchageHistory.Add("HeroPack", oneTimeOfferHeroPackPurchaseHistoryList);
            returnResult.Add("PURCHASED_HISTORY", purchageHistory);

            return returnResult;
        }

        public void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("PURCHASED_HISTORY"))
            {
                Dictionary<string, object> eventDataHistory = dic.GetObject<string, object>("PURCHASED_HISTORY") as Dictionary<string, object>;
                List<object> results = null;
                // A PURCHASED_HISTORY value that is not a dictionary is ignored silently.
                if (eventDataHistory != null)
                {
                    if (eventDataHistory.ContainsKey("StarterPack"))
                    {
                        results = eventDataHistory.GetObject<string, object>("StarterPack") as List<object>;
                        if (results != null)
                        {
                            foreach (var result in results)
                            {
                                // Convert.ToString turns a null entry into an empty string, which
                                // is still added.
                                string id = Convert.ToString(result);
                                // Entries are appended to the existing list without clearing it,
                                // so ids already present stay and can appear twice after a second
                                // load.
                                _oneTimeOfferBoosterPackPurchaseHistoryList.Add(id);
                            }
                        }
                    }

                    if (eventDataHistory.ContainsKey("HeroPack"))
                    {
                        results = eventDataHistory.GetObject<string, object>("HeroPack") as List<object>;
                        if (results != null)
                        {
                            foreach (var result in results)
                            {
                                string id = Convert.ToString(result);
                                // The same append rule applies as for the booster list.
                                oneTimeOfferHeroPackPurchaseHistoryList.Add(id);
                            }
                        }
                    }

                }
            }
        }
    }
}
