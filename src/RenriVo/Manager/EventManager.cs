/*
 * Keeps the client's copy of server-driven events and answers which event or coupon bonus applies
 * right now. FetchEventList, FetchLimitedEventList and FetchNoticeList send requests through
 * NetworkManager. Their Did…/Callback methods clear the old data, parse the response into
 * per-category dictionaries or the notice list, and then invoke the caller's stored callback. A
 * coroutine started in Awake prunes ended events every 60 seconds, and every time test compares
 * against JWWW's server timestamp. The remaining methods read the stored events to compute rates,
 * insert monthly-card shop items, roll for special-offer popups, track which events the player has
 * already seen through PlayerPrefs, and do the discount arithmetic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using MiniJSON;
using Player;
using Player.Bg;
using Player.Boosting;
using UnityEngine;

namespace RenriVo.Manager
{
    /// <summary>
    /// MonoBehaviour used as a scene singleton through the static instance field. Every dictionary
    /// below is keyed by the event's id string.
    /// </summary>
    public class EventManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for battleResult. CheckSpecialOffer reads it and sets it back to NONE
        /// after it spends a battle-triggered roll on an offer.
        /// </summary>
        private battleResultState _battleResult;
        public battleResultState battleResult
        {
            get
            {
                return _battleResult;
            }
            set
            {
                _battleResult = value;
            }
        }

        /// <summary>
        /// Assigned in Awake and cleared to null in OnDestroy. The offer-list getters near the end
        /// of the class read their dictionaries through this field rather than through this.
        /// </summary>
        public static EventManager instance;

        /// <summary>
        /// Server timestamp of the last stored event list. FetchEventList adds ConfigDataTable's
        /// caching time to it to decide whether to ask the server again.
        /// </summary>
        public long lastEventUpdateTime { get; private set; }
        public long lastSpecialOfferStartTime { get; private set; }

        /// <summary>
        /// Written only by SetEventList, from CheckNewEvent's answer for the events that carry an
        /// image.
        /// </summary>
        public bool isNewEventExist { get; set; }
        /// <summary>
        /// Id of the special offer waiting for its register reply. SetSpecialOfferPopup sets it,
        /// ShowSpecialOfferPopup reads it, and CheckSpecialOffer clears it at the start of each
        /// check.
        /// </summary>
        private string _curEventId;

        //For Shop Event
        public Dictionary<string, BaseEvent> eventShopProducts = new Dictionary<string, BaseEvent>();

        /// <summary>
        /// Holds events with the shop flag from the main list plus every entry from the
        /// limited-count list. SaveEventListInShop and CheckNewEventInShop work on its keys.
        /// </summary>
        public Dictionary<string, BaseEvent> shopEvent = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Catch-all bucket: SetEventList puts any event whose type matches no other branch here,
        /// including MISSION_DEFENSE and the build discounts.
        /// </summary>
        public Dictionary<string, BaseEvent> buildModeEvent = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Only BONUS_NEWUSERLEVELUP events, looked up by placement level in CheckLevelUpEvent and
        /// GetAppliedEvent.
        /// </summary>
        public Dictionary<string, BaseEvent> levelUpEvent = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// BONUS_ATTACK, DISCOUNT_INSTANTATTACK and DISCOUNT_WINNINGSTREAKRETRY events without the
        /// shop flag.
        /// </summary>
        public Dictionary<string, BaseEvent> battleEvent = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Summon, wing, item-stat, enchant and hero-equipment events without the shop flag.
        /// </summary>
        public Dictionary<string, BaseEvent> heroEvent = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Both bundle types land here, but CheckSpecialOffer only considers
        /// SPECIALOFFER_BUNDLECASH entries.
        /// </summary>
        public Dictionary<string, BaseEvent> specialOffer = new Dictionary<string, BaseEvent>();

        /// <summary>
        /// ONETIMEOFFER_STEPPINGSTONE events. No method in this class reads them back.
        /// </summary>
        public Dictionary<string, BaseEvent> steppingStone = new Dictionary<string, BaseEvent>();
        public Dictionary<string, BaseEvent> starterPack = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Read by GetOnetimeOfferHeroPackList.
        /// </summary>
        public Dictionary<string, BaseEvent> heroPack = new Dictionary<string, BaseEvent>();
        /// <summary>
        /// Read by GetTermOfferMonthlyPackList.
        /// </summary>
        public Dictionary<string, BaseEvent> termOfferPack = new Dictionary<string, BaseEvent>();
        
        /// <summary>
        /// Purchase or participation counts per event id. Both SetEventList and the limited path
        /// rewrite it, so the last response that carries a history list decides its contents.
        /// </summary>
        public Dictionary<string, history> eventHistory = new Dictionary<string, history>();
        /// <summary>
        /// Holds the player's current special offer under renamed keys. "event" holds a BaseEvent,
        /// "buy" a bool, "productId", "viewCount" and "showCount" ints, "eventId" a string and
        /// "expiredTime" a long.
        /// </summary>
        public Dictionary<string, object> mySpecialOffer = new Dictionary<string, object>();
        /// <summary>
        /// BONUS_EMBLEMCHARGEBONUS events, read by GetAppliedEvent and GetEmblemChargeEvent.
        /// </summary>
        public Dictionary<string, BaseEvent> dragonWakeEvent = new Dictionary<string, BaseEvent>();

        /// <summary>
        /// One handler field serves both event fetch paths. Each Fetch call assigns it, so a second
        /// fetch started before the first reply replaces the first caller's callback.
        /// </summary>
        public delegate void FetchEventDoneCallback();
        public event FetchEventDoneCallback fetchEventDoneHandler;
        public delegate void FetchNoticeListDoneCallback();
        public event FetchNoticeListDoneCallback fetchNoticeListDoneHandler;
        
        /// <summary>
        /// Set by other code and consumed by CheckSpecialOffer. WIN, LOSE and SPECIALDEFENSE each
        /// select their own placement chance, while NONE triggers no battle roll.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum battleResultState
        {
            NONE,
            WIN,
            LOSE,
            SPECIALDEFENSE,
        };

        public List<NoticeEvent> noticeList { get; private set; }

        /// <summary>
        /// Order matters here: the singleton is published first, then every store is emptied, then
        /// the prune loop starts.
        /// </summary>
        private void Awake()
        {
            instance = this;

            InitDic();

			// ResetEventList reads JWWW.instance, so JWWW must already exist when this component
			// wakes. That call also stamps lastEventUpdateTime, which the next line overwrites.
			ResetEventList();
			// Nothing was fetched yet: the first FetchEventList asks the server.
			lastEventUpdateTime = 0;
			// eventShopProducts is empty at this point, so this call removes nothing from
			// ShopTable and only clears the two dictionaries.
			ResetLimitedEventList();
            ResetMySpecialOffer();

            // The coroutine is tied to this MonoBehaviour and stops when it is disabled or
            // destroyed.
            StartCoroutine(UpdateEventManager());
        }

        private void OnDestroy()
        {
            instance = null;
        }

        /// <summary>
        /// Result of GetAppliedEvent. A non-NONE boostingType with a null eventId means a coupon
        /// supplied the rate. A set eventId means an event did. All defaults, with a rate of 0,
        /// mean nothing applies.
        /// </summary>
        public struct appliedEventInfo
        {
            public string eventId;
            public BoostingCouponType boostingType;
            public int rate;
        }

        /// <summary>
        /// One entry of a server history list, stored in eventHistory under its eventId.
        /// </summary>
        public struct history
        {
            public string eventId;
            public int count;
        }

        /// <summary>
        /// Prunes once right away and then once per 60 seconds. WaitForSeconds counts scaled time,
        /// so a time scale of 0 pauses the pruning.
        /// </summary>
        private IEnumerator UpdateEventManager()
        {
            while (true)
            {
                CheckExpiredEvent();

                yield return new WaitForSeconds(60f);
            }
        }

        /// <summary>
        /// Removes events whose endTime is already strictly past. It covers buildModeEvent,
        /// shopEvent, battleEvent, heroEvent and specialOffer. An event whose endTime equals the
        /// current time survives this pass.
        /// </summary>
        public void CheckExpiredEvent()
        {
            long currentTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            if (buildModeEvent != null)
            {
                // After a removal, i is stepped back so the entry that shifted into index i is
                // examined next. Example with A, B, C where B has ended: at i=1 B is removed, i
                // becomes 0, and the loop increment returns to index 1, which now holds C.
                for (int i = 0; i < buildModeEvent.Count; i++)
                {
                    if (currentTime > buildModeEvent.ElementAt(i).Value.endTime)
                    {
                        buildModeEvent.Remove(buildModeEvent.ElementAt(i).Key);
                        i--;
                    }
                }
            }

            if (shopEvent != null)
            {
                for (int i = 0; i < shopEvent.Count; i++)
                {
                    if (currentTime > shopEvent.ElementAt(i).Value.endTime)
                    {
                        shopEvent.Remove(shopEvent.ElementAt(i).Key);
                        i--;
                    }
                }
            }

            if (battleEvent != null)
            {
                for (int i = 0; i < battleEvent.Count; i++)
                {
                    if (currentTime > battleEvent.ElementAt(i).Value.endTime)
                    {
                        battleEvent.Remove(battleEvent.ElementAt(i).Key);
                        i--;
                    }
                }
            }

            if (heroEvent != null)
            {
                for (int i = 0; i < heroEvent.Count; i++)
                {
                    if (currentTime > heroEvent.ElementAt(i).Value.endTime)
                    {
                        heroEvent.Remove(heroEvent.ElementAt(i).Key);
                        i--;
                    }
                }
            }

            if (specialOffer != null)
            {
                for (int i = 0; i < specialOffer.Count; i++)
                {
                    if (currentTime > specialOffer.ElementAt(i).Value.endTime)
                    {
                        specialOffer.Remove(specialOffer.ElementAt(i).Key);
                        i--;
                    }
                }
            }
        }
       
        /// <summary>
        /// Uses the cached lists unless forced or the cache window has passed. Example: with
        /// lastEventUpdateTime 1000 and a caching time of 300, the server is asked once the current
        /// time exceeds 1300. At exactly 1300 the cached data is used.
        /// </summary>
        public void FetchEventList(FetchEventDoneCallback callback, bool forceFetch = false)
        {
            // Stored first so that both the synchronous cache-hit branch and the later
            // DidEventCheck reply can find the callback.
            this.fetchEventDoneHandler = callback;

            // lastEventUpdateTime is set when a fetched list is stored (ResetEventList).
            long expireTime = lastEventUpdateTime + ConfigDataTable.instance.eventListCachingTime;
            if (forceFetch || expireTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                // The callback runs only from DidEventCheck, and only on success. After a server
                // error the caller is never called back.
                NetworkManager.instance.RequestEventCheck(DidEventCheck);
            }

            else
            {
                if (this.fetchEventDoneHandler != null)
                {
                    // On a cache hit the callback runs synchronously, before FetchEventList
                    // returns.
                    this.fetchEventDoneHandler();
                }
            }
        }

        /// <summary>
        /// Reply handler for RequestEventCheck. On error it shows the system message with a 5f
        /// argument and leaves the old lists in place.
        /// </summary>
        private void DidEventCheck(ServerErrorType errorType, object dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            // Clears the categories and restarts the cache window before parsing, so the new list
            // replaces the old one rather than merging into it.
            ResetEventList();
            SetEventList(errorType, dic);

            if (this.fetchEventDoneHandler != null)
            {
                this.fetchEventDoneHandler();
            }
        }

        /// <summary>
        /// No caching on this path: every call sends a request. It shares fetchEventDoneHandler
        /// with FetchEventList.
        /// </summary>
        public void FetchLimitedEventList(FetchEventDoneCallback callback)
        {
            this.fetchEventDoneHandler = callback;

            NetworkManager.instance.RequestCheckCountableEvent(DidLimitedEventCheck);
        }

        /// <summary>
        /// Reply handler for RequestCheckCountableEvent. On error it returns silently, keeping the
        /// old data and never invoking the callback.
        /// </summary>
        private void DidLimitedEventCheck(ServerErrorType errorType, object dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            // Removes the previous limited products from ShopTable before parsing. This matters
            // because CheckMonthlyCard, called from SetLimitedEventList, only adds a monthly-card
            // item whose id is not already in ShopTable.
            ResetLimitedEventList();
            SetLimitedEventList(errorType, dic);

            if (this.fetchEventDoneHandler != null)
            {
                this.fetchEventDoneHandler();
            }
        }

        /// <summary>
        /// Sends the current language code's enum name and the player's stored country code with
        /// the request.
        /// </summary>
        public void FetchNoticeList(FetchNoticeListDoneCallback callback)
        {
            this.fetchNoticeListDoneHandler = callback;

            string language = LocalizationTable.instance.languageCode.ToString();
            string countryCode = Controller.Main.instance.myPlayerDataManager.playerData.basicData.countryCode;

            NetworkManager.instance.RequestNoticeList(language, countryCode, FetchNoticeListCallback);
        }

        /// <summary>
        /// Rebuilds noticeList from the server reply, keeping only notices whose endTime has not
        /// passed, ordered by priority. Unlike the event fetches, this always ends by invoking the
        /// stored handler, even when list is null or empty.
        /// </summary>
        void FetchNoticeListCallback(List<object> list)
        {   
            if (noticeList == null)
            {
                noticeList = new List<NoticeEvent>();
            }

            // The same list object is reused and emptied, so any holder of noticeList sees it
            // change in place.
            noticeList.Clear();
            
            {
                if (list != null)
                {
                    if (list.Count > 0)
                    {
                        foreach (var raw in list)
                        {
                            Dictionary<string, object> rawNotice = raw as Dictionary<string, object>;
                            NoticeEvent noticeEvent = new NoticeEvent();

                            // id
                            if (rawNotice.ContainsKey("_id"))
                            {
                                noticeEvent.id = rawNotice.GetString("_id");
                            }
                            // event type
                            if (rawNotice.ContainsKey("type"))
                            {
                                string type = rawNotice.GetString("type");
                                // Only the three exact upper-case strings are recognised. "UPDATE"
                                // maps to INFO, and any other value leaves type at its default,
                                // NOTICE (0).
                                if (type.Equals("NOTICE"))
                                {
                                    noticeEvent.type = NoticeEvent.NOTICE_TYPE.NOTICE;
                                }
                                else
                                if (type.Equals("EVENT"))
                                {
                                    noticeEvent.type = NoticeEvent.NOTICE_TYPE.EVENT;
                                }
                                else
                                if (type.Equals("UPDATE"))
                                {
                                    noticeEvent.type = NoticeEvent.NOTICE_TYPE.INFO;
                                }
                            }
                            // title
                            if (rawNotice.ContainsKey("title_type"))
                            {
                                noticeEvent.titleType = rawNotice.GetString("title_type");
                            }
                            // If the title_type key is missing, titleType stays null and no
                            // title branch matches.
                            if (string.Equals(noticeEvent.titleType, "table_code"))
                            {
                                string titleCode = null;
                                if (rawNotice.ContainsKey("title_code"))
                                {
                                    titleCode = rawNotice.GetString("title_code");
                                }

                                // A missing or empty title_code gives the literal title "Title"
                                // rather than a lookup.
                                if (titleCode != null && titleCode.Length > 0)
                                {
                                    noticeEvent.title = LocalizationTable.instance.GetString(titleCode);
                                }
                                else
                                {
                                    noticeEvent.title = "Title";
                                }
                            }
                            else if (string.Equals(noticeEvent.titleType, "custom_eng"))
                            {
                                noticeEvent.title = rawNotice.GetString("title_ENG");
                            }
                            else if (string.Equals(noticeEvent.titleType, "custom_15"))
                            {
                                // The key is "title_" followed by the language code's enum name;
                                // for a code named ENG it is title_ENG. If that key is missing it
                                // falls back to title_ENG, and then to an empty title.
                                string language = "title_" + LocalizationTable.instance.languageCode.ToString();
                                if (rawNotice.ContainsKey(language))
                                {
                                    noticeEvent.title = rawNotice.GetString(language);
                                }
                                else
                                {
                                    string language_eng = "title_ENG";
                                    if (rawNotice.ContainsKey(language_eng))
                                    {
                                        noticeEvent.title = rawNotice.GetString(language_eng);
                                    }
                                    else
                                    {
                                        noticeEvent.title = string.Empty;
                                    }
                                }
                            }

                            // event Start Time
                            if (rawNotice.ContainsKey("evt_sTime"))
                            {
                                // The evt_ pair and the plain startTime and endTime pair are
                                // stored separately. Only endTime is used in this method, for the
                                // expiry filter below.
                                noticeEvent.eventStartTime = rawNotice.GetLong("evt_sTime");
                            }
                            // event End Time 
                            if (rawNotice.ContainsKey("evt_eTime"))
                            {
                                noticeEvent.eventEndTime = rawNotice.GetLong("evt_eTime");
                            }
                            // Start Time
                            if (rawNotice.ContainsKey("startTime"))
                            {
                                noticeEvent.startTime = rawNotice.GetLong("startTime");
                            }
                            // End Time 
                            if (rawNotice.ContainsKey("endTime"))
                            {
                                noticeEvent.endTime = rawNotice.GetLong("endTime");
                            }
                            // Link
                            if (rawNotice.ContainsKey("link"))
                            {
                                noticeEvent.link = rawNotice.GetString("link");
                            }
                            // Image URL
                            if (rawNotice.ContainsKey("imgUrl"))
                            {
                                noticeEvent.imageUrl = rawNotice.GetString("imgUrl");

                                // Image Caching start
                                if (noticeEvent.imageUrl.Length > 0)
                                {
                                    // The image download starts here, before the expiry filter, so
                                    // images of notices that are dropped below are still fetched
                                    // and cached.
                                    StartLoadURL(noticeEvent.imageUrl);
                                }
                            }
                            // priority
                            if (rawNotice.ContainsKey("priority"))
                            {
                                noticeEvent.priority = rawNotice.GetInt("priority");
                            }
                            // popup
                            if (rawNotice.ContainsKey("popup"))
                            {
                                noticeEvent.popup = rawNotice.GetBool("popup");
                            }

                            // Filter expired events
                            if (noticeEvent.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                continue;
                            }

                            noticeList.Add(noticeEvent);
                        }

                        if (noticeList.Count > 0)
                        {
                            // Ascending priority: a lower number comes first. List.Sort is not
                            // stable, so notices with equal priority may end up in any order.
                            noticeList.Sort(delegate(NoticeEvent cmp1, NoticeEvent cmp2)
                            {
                                return cmp1.priority.CompareTo(cmp2.priority);
                            });
                        }
                    }
                }
            }

            if (this.fetchNoticeListDoneHandler != null)
            {
                this.fetchNoticeListDoneHandler();
            }
        }
        
        /// <summary>
        /// Routes each parsed event into one category dictionary, refreshes mySpecialOffer and
        /// eventHistory when the reply carries them, and updates the new-event flag. The shop flag
        /// is checked before the type, so a shop-flagged event of any type goes only to shopEvent.
        /// Within a call, a repeated id keeps the first object.
        /// </summary>
        public void SetEventList(ServerErrorType errorType, object param)
        {
            List<string> newEventList = new List<string>();
            Dictionary<string, object> dic = param as Dictionary<string, object>;

            if (dic != null)
            {
                if (dic.ContainsKey("events"))
                {
                    List<object> eventList = dic.GetObject("events") as List<object>;

                    for (int i = 0; i < eventList.Count; i++)
                    {
                        // Entries that BaseEvent.Create returns null for are skipped entirely and
                        // do not count toward newEventList.
                        BaseEvent temp = BaseEvent.Create(eventList[i] as Dictionary<string, object>);
                        if (temp != null)
                        {
                            if (temp.shop == true)
                            {
                                // RegisterShopEvent for Discount.
                                if (!shopEvent.ContainsKey(temp.id))
                                    shopEvent.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.BONUS_ATTACK ||
                                     temp.eventType == BaseEvent.EventType.DISCOUNT_INSTANTATTACK ||
                                     temp.eventType == BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY)
                            {
                                // BattleEvent
                                if (!battleEvent.ContainsKey(temp.id))
                                    battleEvent.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON ||
                                     temp.eventType == BaseEvent.EventType.DISCOUNT_WINGSUMMONPRICE ||
                                     temp.eventType == BaseEvent.EventType.DISCOUNT_ITEMSTATCHANGE ||
                                     temp.eventType == BaseEvent.EventType.PROBABILITY_SUMMON ||
                                     temp.eventType == BaseEvent.EventType.PROBABILITY_WINGSUMMON ||
                                     temp.eventType == BaseEvent.EventType.BONUS_HEROENCHANTBONUS ||
                                     temp.eventType == BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT ||
                                     temp.eventType == BaseEvent.EventType.HERO_HEROENCHANT)
                            {
                                // HeroEvent
                                if (!heroEvent.ContainsKey(temp.id))
                                    heroEvent.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH ||
                                     temp.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLEGEM)
                            {
                                // SpecialOffer
                                if (!specialOffer.ContainsKey(temp.id))
                                    specialOffer.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.ONETIMEOFFER_STEPPINGSTONE)
                            {
                                // Categories below steppingStone and starterPack are not cleared
                                // by ResetEventList. An id already present from an earlier fetch
                                // keeps its old object here.
                                if (!steppingStone.ContainsKey(temp.id))
                                    steppingStone.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.ONETIMEOFFER_STARTERPACK)
                            {
                                if (!starterPack.ContainsKey(temp.id))
                                    starterPack.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.BONUS_NEWUSERLEVELUP)
                            {
                                if (!levelUpEvent.ContainsKey(temp.id))
                                    levelUpEvent.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.ONETIMEOFFER_HEROPACK)
                            {
                                if (!heroPack.ContainsKey(temp.id))
                                    heroPack.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.TERMOFFER_MONTHLYCARD)
                            {
                                if (!termOfferPack.ContainsKey(temp.id))
                                    termOfferPack.Add(temp.id, temp);
                            }
                            else if (temp.eventType == BaseEvent.EventType.BONUS_EMBLEMCHARGEBONUS)
                            {
                                if (!dragonWakeEvent.ContainsKey(temp.id))
                                    dragonWakeEvent.Add(temp.id, temp);
                            }
                            else
                            {
                                // BuildmodeEvent
                                if (!buildModeEvent.ContainsKey(temp.id))
                                    buildModeEvent.Add(temp.id, temp);
                            }

                            // Only events with a non-empty img count toward the new-event check.
                            if (temp.img != null && temp.img.Length > 0)
                            {
                                newEventList.Add(temp.id);
                            }
                        }
                    }
                }

                // special offer
                if (dic.ContainsKey("my_special_offer"))
                {
                    // Present but not a dictionary clears mySpecialOffer. A dictionary without an
                    // "event" key also leaves it cleared. If the key is absent from the reply
                    // altogether, the previous offer is kept.
                    Dictionary<string, object> special = dic.GetObject("my_special_offer") as Dictionary<string, object>;
                    if (special != null)
                    {
                        mySpecialOffer.Clear();

                        if (special.ContainsKey("event"))
                        {
                            BaseEvent newSpecialOffer = BaseEvent.Create(special.GetObject("event") as Dictionary<string, object>);

                            if (newSpecialOffer != null)
                            {
                                if (!mySpecialOffer.ContainsKey("event"))
                                    mySpecialOffer.Add("event", newSpecialOffer);

                                if (special.ContainsKey("buy") && !mySpecialOffer.ContainsKey("buy"))
                                    mySpecialOffer.Add("buy", Convert.ToBoolean(special["buy"]));

                                if (special.ContainsKey("product_id") && !mySpecialOffer.ContainsKey("productId"))
                                    mySpecialOffer.Add("productId", Convert.ToInt32(special["product_id"]));

                                if (special.ContainsKey("event_id") && !mySpecialOffer.ContainsKey("eventId"))
                                    mySpecialOffer.Add("eventId", Convert.ToString(special["event_id"]));

                                // A direct unbox to long, which works because MiniJSON parses
                                // integer numbers as long. The other fields go through Convert and
                                // accept other numeric types.
                                if (special.ContainsKey("expired_time") && !mySpecialOffer.ContainsKey("expiredTime"))
                                    mySpecialOffer.Add("expiredTime", (long)special["expired_time"]);

                                if (special.ContainsKey("view_cnt") && !mySpecialOffer.ContainsKey("viewCount"))
                                    mySpecialOffer.Add("viewCount", Convert.ToInt32(special["view_cnt"]));

                                if (special.ContainsKey("show_cnt") && !mySpecialOffer.ContainsKey("showCount"))
                                    mySpecialOffer.Add("showCount", Convert.ToInt32(special["show_cnt"]));
                            }
                            else
                            {
                                mySpecialOffer.Clear();
                            }
                        }
                    }
                    else
                    {
                        mySpecialOffer.Clear();
                    }
                }

                // history
                if (dic.ContainsKey("history"))
                {
                    // Cleared only when the reply has a history key. Within one list, the first
                    // entry for an event_id wins.
                    eventHistory.Clear();
                    List<object> eventList = dic.GetObject("history") as List<object>;

                    for (int i = 0; i < eventList.Count; i++)
                    {
                        Dictionary<string, object> eventDic = eventList[i] as Dictionary<string, object>;
                        history h = new history();
                        if (eventDic.ContainsKey("event_id"))
                        {
                            h.eventId = eventDic.GetString("event_id");
                        }
                        if(eventDic.ContainsKey("count"))
                        {
                            h.count = eventDic.GetInt("count");
                        }

						if (!eventHistory.ContainsKey(h.eventId))
						{
							eventHistory.Add(h.eventId, h);
						}
                    }
                }
            }

            // CheckNewEvent must run before the next line, because it compares against the
            // previously saved list that the next line overwrites. Example: saved [a] and new
            // [a,b] gives true and saves [a,b]. The next reply with [a,b] gives false.
            isNewEventExist = CheckNewEvent(newEventList);
            PlayerPrefs.SetString("EventList", Json.Serialize(newEventList));
        }
		
		/// <summary>
		/// Each limited-count event goes to eventShopProducts and shopEvent. CheckMonthlyCard then
		/// runs over eventShopProducts before history is appended.
		/// </summary>
		public void SetLimitedEventList(ServerErrorType errorType, object param)
        {
            Dictionary<string, object> dic = param as Dictionary<string, object>;

            if (dic != null)
            {
                if (dic.ContainsKey("events"))
                {
                    List<object> eventList = dic.GetObject("events") as List<object>;
                    for (int i = 0; i < eventList.Count; i++)
                    {
                        BaseEvent temp = BaseEvent.Create(eventList[i] as Dictionary<string, object>);
                        if (temp != null)
                        {
                            // Added without a ContainsKey check. ResetLimitedEventList empties
                            // this dictionary before each call made by DidLimitedEventCheck.
                            eventShopProducts.Add(temp.id, temp);

                            if (!shopEvent.ContainsKey(temp.id))
                                shopEvent.Add(temp.id, temp);
                        }
                    }
                }

                // Runs whether or not the reply had events. With no events, eventShopProducts is
                // empty, so no card is found and nothing is added.
                CheckMonthlyCard();

                // history
                if (dic.ContainsKey("history"))
                {
                    // Appends to eventHistory. DidLimitedEventCheck cleared it in
                    // ResetLimitedEventList, so any history from the last SetEventList is gone by
                    // now.
                    List<object> eventList = dic.GetObject("history") as List<object>;

                    for (int i = 0; i < eventList.Count; i++)
                    {
                        Dictionary<string, object> eventDic = eventList[i] as Dictionary<string, object>;
                        history h = new history();
                        if (eventDic.ContainsKey("event_id"))
                        {
                            h.eventId = eventDic.GetString("event_id");
                        }
                        if (eventDic.ContainsKey("count"))
                        {
                            h.count = eventDic.GetInt("count");
                        }

                        eventHistory.Add(h.eventId, h);
                    }
                }
            }
        }

        /// <summary>
        /// Called only from Awake. heroPack, termOfferPack and dragonWakeEvent are not cleared here
        /// and start empty from their field initialisers.
        /// </summary>
        private void InitDic()
        {
            shopEvent.Clear();
            buildModeEvent.Clear();
            battleEvent.Clear();
            heroEvent.Clear();
            specialOffer.Clear();

            eventShopProducts.Clear();
            eventHistory.Clear();

            steppingStone.Clear();
            starterPack.Clear();
            mySpecialOffer.Clear();
            levelUpEvent.Clear();
        }

        /// <summary>
        /// Restarts the cache window and empties seven categories. Clearing shopEvent also drops
        /// the limited-count entries SetLimitedEventList added, while eventShopProducts keeps them
        /// until the next limited fetch. levelUpEvent, heroPack, termOfferPack and dragonWakeEvent
        /// keep their entries across fetches.
        /// </summary>
        private void ResetEventList()
        {
            lastEventUpdateTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

			shopEvent.Clear();
			buildModeEvent.Clear();
			battleEvent.Clear();
			heroEvent.Clear();
            specialOffer.Clear();
            steppingStone.Clear();
            starterPack.Clear();
		}

		/// <summary>
		/// Removes from ShopTable every item keyed by a limited event's id. This includes the
		/// monthly-card items CheckMonthlyCard inserted under the card's id. It then empties the
		/// limited products and eventHistory.
		/// </summary>
		private void ResetLimitedEventList()
		{
            if (eventShopProducts != null)
            {
                foreach(var ie in eventShopProducts)
                {
                    if (ShopTable.instance.shopItems.ContainsKey(ie.Value.id))
                        ShopTable.instance.shopItems.Remove(ie.Value.id);
                }
            }
			eventShopProducts.Clear();
			eventHistory.Clear();
		}

        public void ResetMySpecialOffer()
        {
            mySpecialOffer.Clear();
        }

        /// <summary>
        /// Returns the first active MISSION_DEFENSE event's missionEventId in dictionary order, or
        /// null if none is active. The start test here is strict, while GetAppliedEvent's
        /// MISSION_DEFENSE case also accepts a start equal to the current time.
        /// </summary>
        public string GetMissionEventId()
        {
            foreach (var e in buildModeEvent)
            {
                if (e.Value.eventType == BaseEvent.EventType.MISSION_DEFENSE &&
                    e.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && 
                    e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    return (e.Value as MissionDefense).missionEventId;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the event or coupon that applies to eventType. The value of rate depends on the
        /// case. BONUS_ATTACK adds a coupon and every matching event together. The mission,
        /// instant-complete, troop and multi-search cases keep the single highest rate, and a later
        /// event replaces a coupon only if its rate is strictly higher. Most other cases keep the
        /// last matching event found, in dictionary order. The build-only cases return nothing
        /// outside BUILD mode. With checkValidPeriod false, the multi-search case also takes events
        /// outside their start and end times.
        /// </summary>
        public appliedEventInfo GetAppliedEvent(BaseEvent.EventType eventType, bool excludeCoupon = false, string typeString = null, int userLevel = 1, bool checkValidPeriod = true)
        {
            // May be null. Each coupon branch checks BD before using it, so with no boosting data
            // only events count.
            BoostingData BD = Controller.Main.instance.myPlayerDataManager.playerData.boostingData;
            appliedEventInfo info = new appliedEventInfo();

            info.boostingType = BoostingCouponType.NONE;
            info.eventId = null;
            info.rate = 0;

            // Upper-casing lets callers pass any case. Product lists and keys then match only
            // entries stored in upper case.
            if (!string.IsNullOrEmpty(typeString))
            {
                typeString = typeString.ToUpperInvariant();
            }

            switch (eventType)
            {
                // MISSION_DEFENSE
                case BaseEvent.EventType.MISSION_DEFENSE:
                {
                    foreach (var e in buildModeEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.MISSION_DEFENSE &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            // No rate is set for this case. The last active mission in dictionary
                            // order supplies the eventId.
                            info.eventId = e.Key;
                        }
                    }
                }
                break;
                // PROBABILITY
                case BaseEvent.EventType.PROBABILITY_SUMMON:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as ProbabilitySummon).rate;
                        }
                    }
                }
                break;
                // PROBABILITY
                case BaseEvent.EventType.PROBABILITY_WINGSUMMON:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.PROBABILITY_WINGSUMMON &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as ProbabilitySummonWing).rate;
                        }
                    }
                }
                break;
                // BONUS_ATTACK
                case BaseEvent.EventType.BONUS_ATTACK:
                {
                    // 약탈 증가 쿠폰 : 최우선, 모든 이벤트 버프에 대해 무조건 적용된다.
                    if (!excludeCoupon && BD != null && BD.CheckBoostingCouponAppliedByType(BoostingCouponType.PLUNDER_UP))
                    {
                        // The expiry check is repeated here on the coupon object itself, on top of
                        // the applied-by-type test.
                        BoostingData.BoostingCoupon plunder = BD.GetBoostInfo(BoostingCouponType.PLUNDER_UP);
                        if (plunder != null && plunder.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.rate += plunder.rate;
                            info.boostingType = BoostingCouponType.PLUNDER_UP;
                            info.eventId = null;
                        }
                    }

                    // Each active attack event listing typeString adds its own bonus. Example:
                    // coupon 10 plus events of 20 and 15 gives a rate of 45. eventId ends as the
                    // last matching event, and boostingType stays PLUNDER_UP when the coupon
                    // applied, so both sources show in the result.
                    foreach (var e in battleEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.BONUS_ATTACK &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            BonusAttack ee = e.Value as BonusAttack;
                            if (ee.products.ContainsKey(typeString))
                            {
                                info.eventId = ee.id;
                                info.rate += ee.products[typeString];
                            }
                        }
                    }
                }
                break;
                // BONUS_HEROENCHANTBONUS
                case BaseEvent.EventType.BONUS_HEROENCHANTBONUS:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.BONUS_HEROENCHANTBONUS &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            BonusHeroEnchant ee = e.Value as BonusHeroEnchant;
                            info.eventId = ee.id;
                            info.rate = ee.rate;
                        }
                    }
                }
                break;
                // DISCOUNT_SHOP
                case BaseEvent.EventType.DISCOUNT_SHOP:
                {
                    foreach (var e in shopEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_SHOP &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            // An event listing "ALL" matches any typeString. When several match,
                            // the last one in dictionary order sets both rate and id.
                            if ((e.Value as DiscountShop).products.Contains(typeString) || (e.Value as DiscountShop).products.Contains("ALL"))
                            {
                                info.rate = (e.Value as DiscountShop).rate;
                                info.eventId = e.Key;
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_BGUPGRADE
                case BaseEvent.EventType.DISCOUNT_BGUPGRADE:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        // typeString must be a BgType name, since Enum.Parse throws on null or an
                        // unknown name. Outside BUILD mode this line is never reached.
                        BgType type = (BgType)System.Enum.Parse(typeof(BgType), typeString);

                        foreach (var e in buildModeEvent)
                        {
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_BGUPGRADE &&
                                e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if ((e.Value as DiscountBgUpgrade).products.Contains(type) || (e.Value as DiscountBgUpgrade).products.Contains(BgType.ALL))
                                {
                                    info.rate = (e.Value as DiscountBgUpgrade).rate;
                                    info.eventId = e.Key;
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_CLOUDALTARNECTAR
                case BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR:
                {
                    // Unlike the other build discounts, this case does not depend on the game
                    // mode.
                    foreach (var e in buildModeEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.rate = (e.Value as DiscountCloudAltarNectar).rate;
                            info.eventId = e.Key;
                        }
                    }
                }
                break;
                // DISCOUNT_MISSIONGEM
                case BaseEvent.EventType.DISCOUNT_MISSIONGEM:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        // 지옥문 할인 쿠폰 : 최우선
                        if (!excludeCoupon && BD != null && BD.CheckBoostingCouponAppliedByType(BoostingCouponType.HELLGATE_KEY_DC))
                        {
                            // The coupon sets a baseline rate. An event below replaces it only
                            // with a strictly higher rate. Example: coupon 30 and events 20 and 40
                            // give the 40 event, with boostingType reset to NONE. An event of
                            // exactly 30 leaves the coupon in place.
                            BoostingData.BoostingCoupon missionGemDiscount = BD.GetBoostInfo(BoostingCouponType.HELLGATE_KEY_DC);
                            if (missionGemDiscount != null && missionGemDiscount.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                info.rate = missionGemDiscount.rate;
                                info.boostingType = BoostingCouponType.HELLGATE_KEY_DC;
                                info.eventId = null;
                            }
                        }

                        foreach (var e in buildModeEvent)
                        {
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_MISSIONGEM &&
                                e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if ((e.Value as DiscountMissionGem).rate > info.rate)
                                {
                                    info.rate = (e.Value as DiscountMissionGem).rate;
                                    info.eventId = e.Key;
                                    info.boostingType = BoostingCouponType.NONE;
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_BGINSTANTCOMPLETE
                case BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        // 건물 바로 완료 쿠폰 : 최우선
                        if (!excludeCoupon && BD != null && BD.appliedBoostingData.ContainsKey(BoostingCouponType.BG_QC) && 
                            BD.appliedBoostingData[BoostingCouponType.BG_QC].expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.rate = BD.appliedBoostingData[BoostingCouponType.BG_QC].rate;
                            info.boostingType = BoostingCouponType.BG_QC;
                            info.eventId = null;
                        }

                        // With no typeString the type stays NONE, so only events whose product
                        // list contains ALL, or NONE itself, can match.
                        BgType type = BgType.NONE;
                        if (!string.IsNullOrEmpty(typeString))
                        {
                            type = (BgType)System.Enum.Parse(typeof(BgType), typeString);
                        }

                        foreach (var e in buildModeEvent)
                        {
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE &&
                                e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if ((e.Value as DiscountBgInstantComplete).products.Contains(type) || (e.Value as DiscountBgInstantComplete).products.Contains(BgType.ALL))
                                {
                                    if ((e.Value as DiscountBgInstantComplete).rate > info.rate)
                                    {
                                        info.rate = (e.Value as DiscountBgInstantComplete).rate;
                                        info.boostingType = BoostingCouponType.NONE;
                                        info.eventId = e.Key;
                                    }
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_TROOPUPGRADE
                case BaseEvent.EventType.DISCOUNT_TROOPUPGRADE:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        // 병사 연구 쿠폰 : 최우선
                        if (!excludeCoupon && BD != null && BD.CheckBoostingCouponAppliedByType(BoostingCouponType.RESEARCH_DC) && 
                            BD.appliedBoostingData[BoostingCouponType.RESEARCH_DC].expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.rate = BD.appliedBoostingData[BoostingCouponType.RESEARCH_DC].rate;
                            info.boostingType = BoostingCouponType.RESEARCH_DC;
                            info.eventId = null;
                        }

                        foreach (var e in buildModeEvent)
                        {
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_TROOPUPGRADE &&
                                e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if ((e.Value as DiscountTroopUpgrade).rate > info.rate)
                                {
                                    info.eventId = e.Key;
                                    info.boostingType = BoostingCouponType.NONE;
                                    info.rate = (e.Value as DiscountTroopUpgrade).rate;
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_MULTISEARCHUPGRADE
                case BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        foreach (var e in buildModeEvent)
                        {
                            // With checkValidPeriod false, every DISCOUNT_MULTISEARCHUPGRADE event
                            // in buildModeEvent competes, even ones not yet started or already
                            // ended but not yet pruned.
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE && (!checkValidPeriod ||
                                (e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())))
                            {
                                if ((e.Value as DiscountMultiSearchUpgrade).rate > info.rate)
                                {
                                    info.eventId = e.Key;
                                    info.boostingType = BoostingCouponType.NONE;
                                    info.rate = (e.Value as DiscountMultiSearchUpgrade).rate;
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_TROOPINSTANTCOMPLETE
                case BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE:
                {
                    if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
                    {
                        // 병사 바로 완료 쿠폰 : 최우선
                        if (!excludeCoupon && BD != null && BD.appliedBoostingData.ContainsKey(BoostingCouponType.TROOP_QC) && 
                            BD.appliedBoostingData[BoostingCouponType.TROOP_QC].expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.rate = BD.appliedBoostingData[BoostingCouponType.TROOP_QC].rate;
                            info.boostingType = BoostingCouponType.TROOP_QC;
                            info.eventId = null;
                        }

                        foreach (var e in buildModeEvent)
                        {
                            if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE &&
                                e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                                e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if ((e.Value as DiscountTroopInstantComplete).rate > info.rate)
                                {
                                    info.boostingType = BoostingCouponType.NONE;
                                    info.eventId = e.Key;
                                    info.rate = (e.Value as DiscountTroopInstantComplete).rate;
                                }
                            }
                        }
                    }
                }
                break;
                // DISCOUNT_HEROSUMMON
                case BaseEvent.EventType.DISCOUNT_HEROSUMMON:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as DiscountHeroSummon).rate;
                        }
                    }
                }
                break;
                // DISCOUNT_WINGSUMMONPRICE
                case BaseEvent.EventType.DISCOUNT_WINGSUMMONPRICE:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_WINGSUMMONPRICE &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as DiscountWingSummon).rate;
                        }
                    }
                }
                break;
                // DISCOUNT_ITEMSTATCHANGE
                case BaseEvent.EventType.DISCOUNT_ITEMSTATCHANGE:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_ITEMSTATCHANGE &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as DiscountWingChangeAbility).rate;
                        }
                    }
                }
                break;
                // DISCOUNT_INSTANTATTACK
                case BaseEvent.EventType.DISCOUNT_INSTANTATTACK:
                {
                    foreach (var e in battleEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_INSTANTATTACK &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as DiscountInstantAttack).rate;
                        }
                    }
                }
                break;
                // DISCOUNT_HEROEQUIPDISCOUNT
                case BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT:
                {
                    foreach (var e in heroEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            // A typeString naming neither HERO_WEAPON nor HERO_ARMOR sets eventId
                            // but leaves rate at its earlier value. With a null typeString the
                            // larger of the two rates is used; weapon 10 and armor 25 give 25.
                            if (typeString != null)
                            {
                                DiscountHeroEquipment.DiscountType type = (DiscountHeroEquipment.DiscountType)System.Enum.Parse(typeof(DiscountHeroEquipment.DiscountType), typeString);
                                if (type == DiscountHeroEquipment.DiscountType.HERO_WEAPON)
                                {
                                    info.rate = (e.Value as DiscountHeroEquipment).hero_weapon;
                                }
                                else if (type == DiscountHeroEquipment.DiscountType.HERO_ARMOR)
                                {
                                    info.rate = (e.Value as DiscountHeroEquipment).hero_armor;
                                }
                            }
                            else
                            {
                                info.rate = Mathf.Max((e.Value as DiscountHeroEquipment).hero_weapon, (e.Value as DiscountHeroEquipment).hero_armor);
                            }
                        }
                    }
                }
                break;
                // HERO_HEROENCHANT
                case BaseEvent.EventType.HERO_HEROENCHANT:
                {
                    foreach (var temp in heroEvent)
                    {
                        if (temp.Value.eventType == BaseEvent.EventType.HERO_HEROENCHANT &&
                            temp.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            temp.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = temp.Key;
                            info.rate = (temp.Value as HeroEnchant).rate;
                        }
                    }
                }
                break;
                case BaseEvent.EventType.BONUS_NEWUSERLEVELUP:
                {
                    foreach (var e in levelUpEvent)
                    {
                        // Only an event whose placement level equals userLevel counts, and
                        // userLevel defaults to 1. No rate is set.
                        if (e.Value.eventType == BaseEvent.EventType.BONUS_NEWUSERLEVELUP && e.Value.placement.level == userLevel &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                        }
                    }
                }
                break;
                case BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY:
                {
                    foreach (var e in battleEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as DiscountWinningStreakRetry).rate;
                        }
                    }
                }
                break;
                case BaseEvent.EventType.BONUS_EMBLEMCHARGEBONUS:
                {
                    foreach(var e in dragonWakeEvent)
                    {
                        if (e.Value.eventType == BaseEvent.EventType.BONUS_EMBLEMCHARGEBONUS &&
                            e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                            e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            info.eventId = e.Key;
                            info.rate = (e.Value as BonusEmblemChargeBonus).rate;
                        }
                    }
                }
                break;
                default:
                break;
            }

            return info;
        }

        /// <summary>
        /// Returns true if any id in newEventList is missing from the list saved under "EventList".
        /// An empty input is never new, and when nothing usable is saved, any input is new.
        /// </summary>
        public bool CheckNewEvent(List<string> newEventList)
        {
            if (newEventList == null || newEventList.Count == 0)
            {
                return false;
            }

            bool ret = false;

            // PlayerPrefs returns an empty string for a missing key, which counts the same as no
            // saved list.
            string save = PlayerPrefs.GetString("EventList");

            if (save == null || save.Length == 0)
            {
                ret = newEventList.Count > 0 ? true : false;
                return ret;
            }

            List<object> saveList = new List<object>();
            saveList = MiniJSON.Json.Deserialize(save) as List<object>;
            if (saveList == null || saveList.Count == 0)
            {
                ret = newEventList.Count > 0 ? true : false;
                return ret;
            }
            else
            {
                for (int i = 0; i < newEventList.Count; i++)
                {
                    // The saved entries are deserialised strings, and List.Contains compares them
                    // by string value.
                    if (!saveList.Contains(newEventList[i]))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Records every current shopEvent key, of any type, as seen. CheckNewEventInShop compares
        /// against this list.
        /// </summary>
        public void SaveEventListInShop()
        {
            PlayerPrefs.SetString("EventShopProductList", Json.Serialize(shopEvent.Keys.ToList()));
        }

        /// <summary>
        /// Without a usable saved list, any shopEvent entry counts as new, whatever its type or
        /// period. With one, only an active LIMITEDCOUNT_EVENTSHOP entry whose id was not saved
        /// makes this true.
        /// </summary>
        public bool CheckNewEventInShop()
        {
            if (shopEvent == null || shopEvent.Count == 0)
            {
                return false;
            }

            bool ret = false;

            string save = PlayerPrefs.GetString("EventShopProductList");

            if (save == null || save.Length == 0)
            {
                ret = shopEvent.Count > 0 ? true : false;
            }
            else
            {
                List<object> saveList = new List<object>();
                saveList = MiniJSON.Json.Deserialize(save) as List<object>;
                if (saveList == null || saveList.Count == 0)
                {
                    ret = shopEvent.Count > 0 ? true : false;
                }
                else
                {
                    for (int i = 0; i < shopEvent.Count; i++)
                    {
                        if (shopEvent.ElementAt(i).Value.eventType == BaseEvent.EventType.LIMITEDCOUNT_EVENTSHOP)
                        {
                            if (shopEvent.ElementAt(i).Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                            {
                                if (shopEvent.ElementAt(i).Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                                {
                                    if (!saveList.Contains(shopEvent.ElementAt(i).Key))
                                    {
                                        ret = true;
                                        break;
                                    }  
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Inserts the monthly-card shop item matching the player's card state. If
        /// eventShopProducts holds several cards of one kind, the last one in dictionary order is
        /// used. Each item is added only while the card's period strictly contains the current time
        /// and its id is not already in ShopTable.
        /// </summary>
        private void CheckMonthlyCard()
        {
            MonthlyCardFirst firstCard = null;
            MonthlyCardRepurchase repurchaseCard = null;

            foreach (var e in eventShopProducts)
            {
                if (e.Value is MonthlyCardFirst)
                    firstCard = e.Value as MonthlyCardFirst;
                else if (e.Value is MonthlyCardRepurchase)
                    repurchaseCard = e.Value as MonthlyCardRepurchase;
            }

            long currentPlayTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            // When this end time is positive but no repurchase card was offered, nothing is added.
            // The first-card branch below is nested under the repurchase-card check.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
            {
                // 월정액 사용중
                if (repurchaseCard != null)
                {
                    // Repurchase applies when purchasing is stopped or the current time is at or
                    // before postPeriodLong. Otherwise the first card is offered instead, and only
                    // if its all field reads "true" in any case.
                    if (repurchaseCard.stopPurchase || currentPlayTimestamp <= repurchaseCard.postPeriodLong)
                    {
                        // 월정액이 사용중이었을 때 다시 구매한 경우
                        if (!ShopTable.instance.shopItems.ContainsKey(repurchaseCard.id) && repurchaseCard.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && repurchaseCard.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            var shopItem = new ShopTable.ShopItem();
                            // The four listed market types share one product id, and every other
                            // market uses the other. The same switch is repeated in each branch
                            // below.
                            switch (JWWW.instance.myIni.marketType)
                            {
                                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                                case JWWW.MyIni.MarketType.WINDOWS_STORE:
                                    shopItem.productId = 100000030;
                                    break;
                                default:
                                    shopItem.productId = 100000000;
                                    break;
                            }
                            shopItem.shopId = repurchaseCard.id;
                            shopItem.category = ShopTable.ShopCategory.EVENT;
                            shopItem.shopCode = 1;
                            shopItem.productType = ShopTable.ProductType.MONTHLYCARD_REPURCHASE;

                            // Keyed by the card's event id, which is how ResetLimitedEventList
                            // later finds and removes it.
                            ShopTable.instance.shopItems.Add(repurchaseCard.id, shopItem);
                        }
                    }
                    else if (firstCard != null)
                    {
                        // 월정액 미사용
                        if (!ShopTable.instance.shopItems.ContainsKey(firstCard.id) && firstCard.all.ToLower().Equals("true") && firstCard.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && firstCard.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            var shopItem = new ShopTable.ShopItem();
                            switch (JWWW.instance.myIni.marketType)
                            {
                                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                                case JWWW.MyIni.MarketType.WINDOWS_STORE:
                                    shopItem.productId = 100000030;
                                    break;
                                default:
                                    shopItem.productId = 100000000;
                                    break;
                            }
                            shopItem.shopId = firstCard.id;
                            shopItem.category = ShopTable.ShopCategory.EVENT;
                            shopItem.shopCode = 1;
                            shopItem.productType = ShopTable.ProductType.MONTHLYCARD_FIRST;

                            ShopTable.instance.shopItems.Add(firstCard.id, shopItem);
                        }
                    }
                }
            }
            else
            {
                // 월정액 미사용
                if (firstCard != null)
                {
                    // In this branch the all field is not checked, unlike the first-card branch
                    // above.
                    if (!ShopTable.instance.shopItems.ContainsKey(firstCard.id) && firstCard.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && firstCard.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                    {
                        var shopItem = new ShopTable.ShopItem();
                        switch (JWWW.instance.myIni.marketType)
                        {
                            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                            case JWWW.MyIni.MarketType.WINDOWS_STORE:
                                shopItem.productId = 100000030;
                                break;
                            default:
                                shopItem.productId = 100000000;
                                break;
                        }
                        shopItem.shopId = firstCard.id;
                        shopItem.category = ShopTable.ShopCategory.EVENT;
                        shopItem.shopCode = 1;
                        shopItem.productType = ShopTable.ProductType.MONTHLYCARD_FIRST;

                        ShopTable.instance.shopItems.Add(firstCard.id, shopItem);
                    }
                }
            }
        }

        /// <summary>
        /// Walks active cash bundles in dictionary order and shows at most one per call. An offer
        /// must pass every placement range test before any chance roll. The first successful roll
        /// calls SetSpecialOfferPopup and returns.
        /// </summary>
        public void CheckSpecialOffer()
        {
            int rand = 0;
            _curEventId = null;

            PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

            if (specialOffer != null && specialOffer.Count > 0)
            {
                foreach (var e in specialOffer)
                {
                    if (e.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH &&
                        e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                        e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                    {
                        // check condition
                        if (e.Value.placement.minLevel > playerData.basicData.level || e.Value.placement.maxLevel < playerData.basicData.level)
                            continue;

                        if (e.Value.placement.minGem > playerData.basicData.gem || e.Value.placement.maxGem < playerData.basicData.gem)
                            continue;

                        if (e.Value.placement.minTrophy > playerData.basicData.trophy || e.Value.placement.maxTrophy < playerData.basicData.trophy)
                            continue;

                        if (e.Value.placement.minTownhall > playerData.bgData.GetTownHallLevel() || e.Value.placement.maxTownhall < playerData.bgData.GetTownHallLevel())
                            continue;

                        // The offer is shown only while the player's highest hero grade is
                        // strictly below maxHeroGrade.
                        if (e.Value.placement.maxHeroGrade <= playerData.heroData.GetMaxGradeInHeroObjects())
                            continue;

                        // method type
                        if (battleResult == battleResultState.WIN && e.Value.placement.battleWin > 0)
                        {
                            // The battle result is spent on the first eligible offer with a
                            // non-zero chance, whether or not its roll succeeds. Later offers in
                            // this call and later calls see NONE.
                            battleResult = battleResultState.NONE;
                            // Range(0, 10000) gives 0 to 9999, and the chance is scaled by 100. A
                            // battleWin of 25 succeeds for rolls 0 to 2499, which is a 25% chance.
                            rand = UnityEngine.Random.Range(0, 10000);
                            if (rand < e.Value.placement.battleWin * 100)
                            {
                                SetSpecialOfferPopup(e.Value as SpecialOfferBundleCash);
                                return;
                            }
                        }
                        if (battleResult == battleResultState.LOSE && e.Value.placement.battleLose > 0)
                        {
                            battleResult = battleResultState.NONE;
                            rand = UnityEngine.Random.Range(0, 10000);
                            if (rand < e.Value.placement.battleLose * 100)
                            {
                                SetSpecialOfferPopup(e.Value as SpecialOfferBundleCash);
                                return;
                            }
                        }
                        if (battleResult == battleResultState.SPECIALDEFENSE && e.Value.placement.specialDefense > 0)
                        {
                            battleResult = battleResultState.NONE;
                            rand = UnityEngine.Random.Range(0, 10000);
                            if (rand < e.Value.placement.specialDefense * 100)
                            {
                                SetSpecialOfferPopup(e.Value as SpecialOfferBundleCash);
                                return;
                            }
                        }
                        // The loading roll does not depend on battleResult and is tried on every
                        // call for each eligible offer.
                        if (e.Value.placement.loading > 0)
                        {
                            rand = UnityEngine.Random.Range(0, 10000);
                            if (rand < e.Value.placement.loading * 100)
                            {
                                SetSpecialOfferPopup(e.Value as SpecialOfferBundleCash);
                                return;
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Does nothing while mySpecialOffer holds "buy" equal to false. Otherwise it registers the
        /// offer with the server and waits for ShowSpecialOfferPopup. The offer must still be in
        /// specialOffer.
        /// </summary>
        public void SetSpecialOfferPopup(SpecialOfferBundleCash curEvent)
        {
            if (mySpecialOffer != null && mySpecialOffer.ContainsKey("buy") && Convert.ToBoolean(mySpecialOffer["buy"]) == false)
            {
                return;
            }

            if (specialOffer.ContainsKey(curEvent.id))
            {
                // Remembered so the reply handler knows which offer to show, since the server
                // reply carries no id here.
                _curEventId = curEvent.id;
                NetworkManager.instance.RequestSpecialOfferRegister(curEvent.id, ShowSpecialOfferPopup);
            }
        }

        /// <summary>
        /// Reply handler for the register request. The popup is queued only if there was no error,
        /// the game is in BUILD mode, and the offer was not pruned from specialOffer in the
        /// meantime.
        /// </summary>
        public void ShowSpecialOfferPopup(ServerErrorType errorType, object p_object)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            if (Controller.Main.instance.gameMode != Controller.Main.GameModeType.BUILD)
            {
                return;
            }

            if (specialOffer.ContainsKey(_curEventId))
            {
                SpecialOfferBundleCash curEvent = specialOffer[_curEventId] as SpecialOfferBundleCash;

                if (curEvent != null)
                {
                    SpecialOfferPopup.InitArg arg = new SpecialOfferPopup.InitArg();
                    arg.eventId = curEvent.id;
                    arg.eventTitle = curEvent.title;
                    arg.eventDesc = curEvent.desc;

                    PopupManager.instance.Enqueue<SpecialOfferPopup>(arg);
                }
            }
        }

        /// <summary>
        /// Returns value reduced by discountRate percent, rounded half up, but never below 1 unless
        /// value is 0 or the rate is 100. Example: value 1000 at 25 gives 750. Value 3 at 90 gives
        /// 30/100, which rounds to 0 and is raised to 1.
        /// </summary>
        public int CalcDiscountedValue(int value, int discountRate)
        {
            int ret = 0;
            int temp = 0;

            if (value == 0 || discountRate == 100)
            {
                ret = 0;
            }
            else if (discountRate == 0)
            {
                ret = value;
            }
            else
            {
                temp = CalcMultipliedValue(value, 100 - discountRate);

                ret = temp == 0 ? 1 : temp;
            }

            return ret;
        }

        /// <summary>
        /// Returns value times multiplyRate percent, rounded half up. Multiplying in long avoids an
        /// intermediate overflow, but the final int cast wraps, unchecked, for results above
        /// int.MaxValue. Example: 2,000,000,000 at 150 gives 3,000,000,000, which wraps.
        /// </summary>
        public int CalcMultipliedValue(int value, int multiplyRate)
        {
            return (int)CalcDivideThroughCeillingToInt((long)value * (long)multiplyRate, 100);
        }

        /// <summary>
        /// Rounds to the nearest whole quotient, with halves going up, for positive dividends. With
        /// divisor 100, 149 gives 1 and 150 gives 2. For an odd divisor such as 7 the threshold is
        /// 4. A negative dividend leaves a negative remainder and truncates toward zero: -150 gives
        /// -1. A zero divisor throws.
        /// </summary>
        public long CalcDivideThroughCeillingToInt(long dividend, int divisor)
        {
            long _dividend = dividend;
            long _divisor = divisor;

            long _quotient = _dividend / _divisor;
            long _remainder = _dividend % _divisor;

            if (_remainder > 0 && _remainder >= (_divisor / 2 + _divisor % 2))
                return _quotient + 1;

            return _quotient;
        }
        /// <summary>
        /// Starts a download only if the URL is not yet in the inbox image cache.
        /// </summary>
        void StartLoadURL(string url)
        {
            if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(url))
            {
                StartCoroutine(LoadUrlAsync(url));
            }
        }

        /// <summary>
        /// The cache is checked again after the download, because two notices with the same URL can
        /// both start a download before either finishes. The WWW object is disposed when the using
        /// block ends.
        /// </summary>
        IEnumerator LoadUrlAsync(string url)
        {
            using (WWW www = new WWW(url))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    // Save Image
                    if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(url))
                    {
                        RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.Add(url, www.texture);
                    }
                }
            }
        }

        /// <summary>
        /// The next allowed time for a notice is stored as a string under its id plus "_TS".
        /// Example: saved "5000" gives false at 4999 and true at 5000. When that time has passed,
        /// the int stored under the bare id is reset to 0 and PlayerPrefs is saved. With nothing
        /// stored, it returns true.
        /// </summary>
        public bool PassedNextTime(NoticeEvent notice)
        {
            string key = notice.id;
            string timestamp = key + "_TS";
            string nextTs = PlayerPrefs.GetString(timestamp);
            if (nextTs != null && nextTs.Length > 0)
            {
                // The saved text must be a plain integer, since Convert.ToInt64 throws on anything
                // else.
                long val = System.Convert.ToInt64(nextTs);

                if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= val)
                {
                    PlayerPrefs.SetInt(notice.id, 0);
                    PlayerPrefs.Save();

                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Finds the last active level-up event for this level in dictionary order and grants its
        /// items. It then replaces the current popup with a reward popup. Returns true whenever a
        /// matching event was found, even if it is not a NewUserLevelUpEvent and so nothing was
        /// granted.
        /// </summary>
        public bool CheckLevelUpEvent(int level)
        {
            string key = string.Empty;
            NewUserLevelUpEvent nuLevelUp = null;

            foreach (var _event in levelUpEvent)
            {
                if (_event.Value.eventType == BaseEvent.EventType.BONUS_NEWUSERLEVELUP &&
                    _event.Value.placement.level == level &&
                    _event.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    _event.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    key = _event.Key;
                    nuLevelUp = _event.Value as NewUserLevelUpEvent;
                }
            }

            if (nuLevelUp != null)
            {
                nuLevelUp.ReceiveItem();
            }

            if (!string.IsNullOrEmpty(key))
            {
                // Removes the popup currently at the front of the queue before queueing the reward
                // popup. Both buttons dequeue the reward popup again.
                PopupManager.instance.Dequeue();

                OneButtonPopup.InitArguments _popupInit = new OneButtonPopup.InitArguments();
                _popupInit.titleText = LocalizationTable.instance.GetString(LocalizationType.LevelUpEventReward_Title);
                _popupInit.descText = LocalizationTable.instance.GetString(LocalizationType.LevelUpEventReward_Desc);
                _popupInit.resourceType = BasePopup.ResourceType.NONE;

                _popupInit.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
                _popupInit.buttonArg = true;
                _popupInit.buttonClickHandler = (arg) =>
                {
                    PopupManager.instance.Dequeue();
                };

                _popupInit.closeButtonArg = true;
                _popupInit.closeButtonClilckHandler = (arg) =>
                {
                    PopupManager.instance.Dequeue();
                };

                PopupManager.instance.Enqueue<OneButtonPopup>(_popupInit);

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when GetEmblemChargeEvent finds an active emblem charge event.
        /// </summary>
        public bool CheckDragonWakeEvent()
        {
            if (GetEmblemChargeEvent() == null)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the first active entry in dictionary order, whereas GetAppliedEvent's emblem
        /// case keeps the last one.
        /// </summary>
        public BonusEmblemChargeBonus GetEmblemChargeEvent()
        {
            foreach (var e in dragonWakeEvent)
            {
                if (e.Value.eventType == BaseEvent.EventType.BONUS_EMBLEMCHARGEBONUS &&
                    e.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    e.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    return e.Value as BonusEmblemChargeBonus;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the starter packs cast to their concrete type, ordered from the lowest
        /// tablePrice up. Entries of another type become null elements of the list.
        /// </summary>
        public List<OneTimeOfferStarterPack> GetOnetimeOfferStartPackList()
        {
            var templist = instance.starterPack.Values.ToList<BaseEvent>();

            var list = new List<OneTimeOfferStarterPack>();

            for (int i = 0; i < templist.Count; i++)
            {
                list.Add(templist[i] as OneTimeOfferStarterPack);
            }

            if (list.Count > 1)
            {
                list.Sort(delegate(OneTimeOfferStarterPack cmp1, OneTimeOfferStarterPack cmp2)
                {
                    return cmp1.tablePrice.CompareTo(cmp2.tablePrice);
                });
            }

            return list;
        }

        /// <summary>
        /// Same pattern as the starter-pack list, for heroPack.
        /// </summary>
        public List<OneTimeOfferHeroPack> GetOnetimeOfferHeroPackList()
        {
            var templist = instance.heroPack.Values.ToList<BaseEvent>();

            var list = new List<OneTimeOfferHeroPack>();

            for (int i = 0; i < templist.Count; i++)
            {
                list.Add(templist[i] as OneTimeOfferHeroPack);
            }

            if (list.Count > 1)
            {
                list.Sort(delegate(OneTimeOfferHeroPack cmp1, OneTimeOfferHeroPack cmp2)
                {
                    return cmp1.tablePrice.CompareTo(cmp2.tablePrice);
                });
            }

            return list;
        }

        /// <summary>
        /// Same pattern as the starter-pack list, for termOfferPack.
        /// </summary>
        public List<TermOfferMonthlyPack> GetTermOfferMonthlyPackList()
        {
            var templist = instance.termOfferPack.Values.ToList<BaseEvent>();

            var list = new List<TermOfferMonthlyPack>();

            for (int i = 0; i < templist.Count; i++)
            {
                list.Add(templist[i] as TermOfferMonthlyPack);
            }

            if (list.Count > 1)
            {
                list.Sort(delegate(TermOfferMonthlyPack cmp1, TermOfferMonthlyPack cmp2)
                {
                    return cmp1.tablePrice.CompareTo(cmp2.tablePrice);
                });
            }

            return list;
        }

        /// <summary>
        /// Built by FetchNoticeListCallback, with one instance per notice kept in noticeList.
        /// Fields missing from the server data keep their defaults: null, 0 or false.
        /// </summary>
        public class NoticeEvent
        {
            /// <summary>
            /// NOTICE is the default and also covers unrecognised server types. The server string
            /// "UPDATE" maps to INFO.
            /// </summary>
            [Beebyte.Obfuscator.Skip]
            public enum NOTICE_TYPE
            {
                NOTICE = 0,
                EVENT,
                INFO,
            }

            public string id;
            public string title;
            public NOTICE_TYPE type;
            public string link;
            public string imageUrl;
            public string titleType;
            public int priority;
            public bool popup;

            public long eventStartTime;
            public long eventEndTime;
            public long startTime;
            public long endTime;
        }
    }
}
