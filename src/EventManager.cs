using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

public class EventManager : MonoBehaviour
{
	public static EventManager instance;	// static instance of EventManager

	//-------------------------
	// PRIVATE MEMBER VARIABLES
	//-------------------------
	string _curEventId;
	battleResultState _battleResult = battleResultState.NONE;
	
	//-------------------------
	// DELEGATE
	//-------------------------
	public delegate void FetchEventDoneCallback();
	public event FetchEventDoneCallback fetchEventDoneHandler;
	public delegate void FetchNoticeListDoneCallback();
	public event FetchNoticeListDoneCallback fetchNoticeListDoneHandler;
	
	//-------------------------
	// PUBLIC MEMBER VARIABLES
	//-------------------------
	public battleResultState battleResult { get { return _battleResult;} set {_battleResult = value;}}
	public long lastEventUpdateTime {get; private set;}
	public long lastSpecialOfferStartTime { get; private set; }

	public bool isNewEventExist { get; set; }

	public Dictionary<string, BaseEvent> limitedHeroEvent { get; protected set; }		// 한정영웅 이벤트
	public Dictionary<string, BaseEvent> shopEvent { get; protected set; }				// Shop 이벤트
	public Dictionary<string, BaseEvent> buildModeEvent { get; protected set; }					// Build 이벤트
	public Dictionary<string, BaseEvent> battleEvent { get; protected set; }			// Attack 이벤트
	public Dictionary<string, BaseEvent> heroEvent { get; protected set; }				// Hero 이벤트
	public Dictionary<string, BaseEvent> specialOffer { get; protected set; }				
	public Dictionary<string, history> eventHistory { get; protected set; }
	public Dictionary<string, object> mySpecialOffer { get; private set; }
	public List<NoticeEvent> noticeList { get; private set; }
	
	/// <summary>
	/// Event Manager를 시작
	/// </summary>	
	void Awake()
	{
		instance = this;

		ResetEventList();
		ResetLimitedEventList();
		ResetMySpecialOffer();

		StartCoroutine(UpdateEventManager());
	}

	/// <summary>
	/// 종료시 매니저 인스턴스를 파괴
	/// </summary>		
	void OnDestroy()
	{
		instance = null;
	}

	IEnumerator UpdateEventManager()
	{
		while(true) 
		{
			CheckExpiredEvent();
			yield return new WaitForSeconds(60.0f);
		}
	}
	public void CheckExpiredEvent()
	{
		
		long curTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if(buildModeEvent != null)
		{	
			for(int i=0; i<buildModeEvent.Count;i++)
			{
				if(curTimestamp > buildModeEvent.ElementAt(i).Value.endTime)
				{
					buildModeEvent.Remove(buildModeEvent.ElementAt(i).Key);
				}
			}
		}
		if(shopEvent != null)
		{	
			for(int i=0; i<shopEvent.Count;i++)
			{
				if(curTimestamp > shopEvent.ElementAt(i).Value.endTime)
				{
					shopEvent.Remove(shopEvent.ElementAt(i).Key);
				}
			}
		}
		if(battleEvent != null)
		{
			for(int i=0; i<battleEvent.Count;i++)
			{
				if(curTimestamp > battleEvent.ElementAt(i).Value.endTime)
				{
					battleEvent.Remove(battleEvent.ElementAt(i).Key);
				}
			}
		}

		if(heroEvent != null)
		{
			for(int i=0; i<heroEvent.Count;i++)
			{
				if(curTimestamp > heroEvent.ElementAt(i).Value.endTime)
				{
					heroEvent.Remove(heroEvent.ElementAt(i).Key);	
				}
			}
		}

		if(specialOffer != null)
		{
			for(int i=0; i<specialOffer.Count;i++)
			{
				if(curTimestamp > specialOffer.ElementAt(i).Value.endTime)
				{
					specialOffer.Remove(specialOffer.ElementAt(i).Key);	
				}
			}
		}
	}

	/// <summary>
	/// Event 리스트를 받아옴. (서버 통신 발생)
	/// </summary>		
	public void FetchEventList(FetchEventDoneCallback callback,bool forceFetch = false)
	{
		fetchEventDoneHandler = callback;
		
		long lastUpdateTime = this.lastEventUpdateTime + ConfigDataTable.instance.eventListCachingTime;

		if(forceFetch || lastUpdateTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
		{
			NetworkManager.instance.RequestEventCheck(DidEventCheck );
		}
		else if (fetchEventDoneHandler != null)
		{
			fetchEventDoneHandler();
		}
		

	}
	
	void DidEventCheck(ServerErrorType errorType, object dic)
	{ 
		if(errorType != ServerErrorType.NOERROR)
			return;
		
		ResetEventList();
		SetEventList(errorType,dic);

		if (fetchEventDoneHandler != null)
		{
			fetchEventDoneHandler();
		}
	}
	
	/// <summary>
	/// Limited Event 리스트를 받아옴. (서버 통신 발생)
	/// </summary>	
	public void FetchLimitedEventList(FetchEventDoneCallback callback)
	{
		fetchEventDoneHandler = callback;
		
		NetworkManager.instance.RequestCheckCountableEvent(DidLimitedEventCheck );
	}
	void DidLimitedEventCheck(ServerErrorType errorType, object dic)
	{
		if(errorType != ServerErrorType.NOERROR)
			return;
		
		ResetLimitedEventList();
		SetLimitedEventList(errorType,dic);
		
		if (fetchEventDoneHandler != null)
		{
			fetchEventDoneHandler();
		}
	}

	/// <summary>
	/// Notice List 리스트를 받아옴. (서버 통신 발생)
	/// </summary>	
	public void FetchNoticeList(FetchNoticeListDoneCallback callback)
	{
		fetchNoticeListDoneHandler = callback;

		NetworkManager.instance.RequestNoticeList(FetchNoticeListCallback);
	}

	void FetchNoticeListCallback(List<object> list)
	{
		if(noticeList == null)
		{
			noticeList = new List<NoticeEvent>();
		}

		noticeList.Clear();

		if(list != null && list.Count > 0)
		{
		 	foreach(object d in list)
			{
				Dictionary<string, object> dic = d as Dictionary<string,object>;

				NoticeEvent evt = new NoticeEvent();

				if(dic.ContainsKey("_id"))
				{
					evt.id = dic.GetString("_id");
				}

				if(dic.ContainsKey("type"))
				{
					string noticeType = dic.GetString("type");
				
					if(noticeType.Equals("NOTICE"))
					{
						evt.type = NoticeEvent.NOTICE_TYPE.NOTICE;	
					}
					else if(noticeType.Equals("EVENT"))
					{
						evt.type = NoticeEvent.NOTICE_TYPE.EVENT;	
					}
					else if(noticeType.Equals("UPDATE"))
					{
						evt.type = NoticeEvent.NOTICE_TYPE.INFO;	
					}
				}

				
				if(dic.ContainsKey("title_type"))
				{
					evt.titleType = dic.GetString("title_type");
				}

				if(string.Equals(evt.titleType, "table_code"))
				{
					string titleCode = null;

					if(dic.ContainsKey("title_code"))
					{
						titleCode = dic.GetString("title_code");
					}

					if(titleCode != null && titleCode.Length > 0)
					{
						evt.title = LocalizationSystem.LocalizationTable.instance.GetString(titleCode);
					}
					else
					{
						evt.title = "Title";
					}
				}
				else if(string.Equals(evt.titleType, "custom_eng"))
				{
					evt.title = dic.GetString("title_ENG");
				}
				else if(string.Equals(evt.titleType, "custom_15"))
				{
					string key = "title_" + LocalizationSystem.LocalizationTable.instance.languageCode.ToString();

					evt.title = dic.GetString(key);
				}

				if(dic.ContainsKey("evt_sTime"))
				{
					evt.eventStartTime = dic.GetLong("evt_sTime");
				}

				if(dic.ContainsKey("evt_eTime"))
				{
					evt.eventEndTime = dic.GetLong("evt_eTime");
				}

				if(dic.ContainsKey("startTime"))
				{
					evt.startTime = dic.GetLong("startTime");
				}

				if(dic.ContainsKey("endTime"))
				{
					evt.endTime = dic.GetLong("endTime");
				}

				if(dic.ContainsKey("link"))
				{
					evt.link = dic.GetString("link");
				}

				if(dic.ContainsKey("imgUrl"))
				{
					evt.imageUrl = dic.GetString("imgUrl");

					if(evt.imageUrl.Length > 0)
					{
						StartLoadURL(evt.imageUrl);
					}
				}

				if(dic.ContainsKey("priority"))
				{
					evt.priority = dic.GetInt("priority");
				}

				if(dic.ContainsKey("popup"))
				{
					evt.popup = dic.GetBool("popup");
				}
				if(evt.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					continue;
				}

				noticeList.Add(evt);
			}

			if(noticeList.Count > 0)
			{
				noticeList.Sort(delegate(NoticeEvent cmp1, NoticeEvent cmp2){
					return cmp1.priority.CompareTo(cmp2.priority);
				});
			}
		}

		if (fetchNoticeListDoneHandler != null)
		{
			fetchNoticeListDoneHandler();
		}
	}

	/// <summary>
	/// 받아온 event list를 Event Manager에 적용
	/// </summary>	
	public void SetEventList(ServerErrorType errorType, object param)
	{
		List<string> newEvents = new List<string>();

		Dictionary<string, object> dic = param as Dictionary<string, object>;
		if(dic != null)
		{
			if(dic.ContainsKey("events")) {

				List<object> objectList = dic.GetObject("events") as List<object>;

				for(int i=0;i<objectList.Count;i++)
				{
					BaseEvent evt = BaseEvent.Create(objectList[i] as Dictionary<string, object>);

					if(evt != null)
					{
						if(evt.shop)
						{
							shopEvent.Add(evt.id,evt);
						}
						else if(evt.eventType == global::BaseEvent.EventType.BONUS_ATTACK 
						|| evt.eventType == global::BaseEvent.EventType.DISCOUNT_INSTANTATTACK)
						{
							battleEvent.Add(evt.id,evt);
						}
						else if(evt.eventType == global::BaseEvent.EventType.DISCOUNT_HEROSUMMON 
						|| evt.eventType == global::BaseEvent.EventType.PROBABILITY_SUMMON
						|| evt.eventType == global::BaseEvent.EventType.BONUS_HEROENCHANTBONUS
						|| evt.eventType == global::BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT)
						{
							heroEvent.Add(evt.id,evt);
						}
						else if(evt.eventType == global::BaseEvent.EventType.SPECIALOFFER_BUNDLECASH
							|| evt.eventType == global::BaseEvent.EventType.SPECIALOFFER_BUNDLEGEM
						)
						{
							specialOffer.Add(evt.id,evt);
						}
						else
						{
							buildModeEvent.Add(evt.id,evt);
						}

						if(evt.img != null && evt.img.Length > 0)
						{
							newEvents.Add(evt.id);
						}
					}
				}
			}
			if(dic.ContainsKey("my_special_offer"))
			{
				Dictionary<string, object> myOffer = dic.GetObject("my_special_offer") as Dictionary<string, object>;
				
				if(myOffer != null)
				{
					mySpecialOffer = new Dictionary<string, object>();	

					if(myOffer.ContainsKey("event"))
					{
						BaseEvent evt = BaseEvent.Create(myOffer.GetObject("event") as Dictionary<string, object >);

						if(evt != null)
						{
							mySpecialOffer.Add("event",evt);

							if(myOffer.ContainsKey("buy"))
							{
								mySpecialOffer.Add("buy",Convert.ToBoolean(myOffer["buy"]));
							}

							if(myOffer.ContainsKey("product_id"))
							{
								mySpecialOffer.Add("productId",Convert.ToInt32(myOffer["product_id"]));
							}

							if(myOffer.ContainsKey("event_id"))
							{
								mySpecialOffer.Add("eventId",Convert.ToString(myOffer["event_id"]));
							}

							if(myOffer.ContainsKey("expired_time"))
							{
								mySpecialOffer.Add("expiredTime",(long)myOffer["expired_time"]);
							}
							
							if(myOffer.ContainsKey("view_cnt"))
							{
								mySpecialOffer.Add("viewCount",Convert.ToInt32(myOffer["view_cnt"]));
							}
							
							if(myOffer.ContainsKey("show_cnt"))
							{
								mySpecialOffer.Add("showCount",Convert.ToInt32(myOffer["show_cnt"]));
							}
						}
						else
						{
							mySpecialOffer = null;
						}
					}
				}
				else
				{
					mySpecialOffer = null;
				}
			}
			if(dic.ContainsKey("history"))
			{
				eventHistory = new Dictionary<string, history>();
				
				List<object> historyList = dic.GetObject("history") as List<object>;		// Event history list는 서버에서 전달 받은 그대로를 사용
				
				for(int i=0;i<historyList.Count;i++)
				{
					Dictionary<string, object> history = historyList[i] as Dictionary<string, object>;
					
					history data;
					
					data = new history();
					
					if(history.ContainsKey("event_id"))
					{
						data.eventId = history.GetString("event_id");
					}
					
					if(history.ContainsKey("count"))
					{
						data.count = history.GetInt("count");
					}
					
					if(history.ContainsKey("uid"))
					{
						data.uid = history.GetInt("uid");
					}
					
					if(history.ContainsKey("last_time"))
					{
						data.lastTime = history.GetLong("last_time");
					}
					
					eventHistory.Add(data.eventId, data);
				}
			}

		}

		isNewEventExist = CheckNewEvent(newEvents);

		PlayerPrefs.SetString("EventList", Json.Serialize(newEvents));
	}
	public void SetLimitedEventList(ServerErrorType errorType, object param)
	{
		Dictionary<string, object> dic = param as Dictionary<string, object>;
		if(dic != null)
		{
			if(dic.ContainsKey("events")) {
				
				List<object> objectList = dic.GetObject("events") as List<object>;
				
				for(int i=0;i<objectList.Count;i++)
				{
					BaseEvent evt = BaseEvent.Create(objectList[i] as Dictionary<string, object>);
					
					if(evt != null)
					{
						limitedHeroEvent.Add(evt.id,evt);
					}
					else
					{
						return;
					}
				}
			}

			// monthly card check
			CheckMonthlyCard();

			if(dic.ContainsKey("history"))
			{
				List<object> historyList = dic.GetObject("history") as List<object>;		// Event history list는 서버에서 전달 받은 그대로를 사용
				
				for(int i=0;i<historyList.Count;i++)
				{
					Dictionary<string, object> history = historyList[i] as Dictionary<string, object>;
					
					history data;
					
					data = new history();
					
					if(history.ContainsKey("event_id"))
					{
						data.eventId = history.GetString("event_id");
					}
					
					if(history.ContainsKey("count"))
					{
						data.count = history.GetInt("count");
					}
					
					if(history.ContainsKey("uid"))
					{
						data.uid = history.GetInt("uid");
					}
					
					if(history.ContainsKey("last_time"))
					{
						data.lastTime = history.GetLong("last_time");
					}
					
					eventHistory.Add(data.eventId, data);
				}
			}
		}
	}
	
	/// <summary>
	/// Event Manager 캐쉬 리셋
	/// </summary>
	void ResetEventList()
	{
		lastEventUpdateTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
		shopEvent = new Dictionary<string, BaseEvent>();
		buildModeEvent = new Dictionary<string, BaseEvent>();
		battleEvent = new Dictionary<string, BaseEvent>();
		heroEvent = new Dictionary<string, BaseEvent>();
		specialOffer = new Dictionary<string, BaseEvent>();
	}
	void ResetLimitedEventList()
	{
		if(limitedHeroEvent != null)
		{
			foreach(KeyValuePair<string,BaseEvent> evt in limitedHeroEvent)
			{
				if(ShopTable.instance.shopItems.ContainsKey(evt.Value.id))
				{
					ShopTable.instance.shopItems.Remove(evt.Value.id);
				}
			}
		}

		limitedHeroEvent = new Dictionary<string, BaseEvent>();
		eventHistory = new Dictionary<string, history>();

	}
	public void ResetMySpecialOffer()
    {
        mySpecialOffer = new Dictionary<string, object>();
    }
	
	/// <summary>
	/// 현재 미션 이벤트 ID 리턴. 
	/// </summary>
	public string GetMissionEventId ()
	{
		foreach(KeyValuePair<string, BaseEvent> evt in buildModeEvent)
		{
			if(evt.Value.eventType == BaseEvent.EventType.MISSION_DEFENSE
			   && evt.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
			   && evt.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				return ( evt.Value as MissionDefense ).missionEventId;
			}
		}

		return null;
	}

	/// <summary>
	/// 적용중인 이벤트 정보 획득
	/// </summary>
	public appliedEventInfo GetAppliedEvent(BaseEvent.EventType eventType, string typeString = null)
	{
		appliedEventInfo evt;

		evt = new appliedEventInfo();
		evt.boostingType = null;
		evt.eventId = null;
		evt.rate = 0;

		if(typeString != null)
		{
			typeString = typeString.ToUpper();
		}

		switch(eventType)
		{
			case BaseEvent.EventType.MISSION_DEFENSE:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.MISSION_DEFENSE 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;
					}	
				}

			break;
			case BaseEvent.EventType.PROBABILITY_SUMMON:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in heroEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;
						evt.rate = (evtInfo.Value as ProbabilitySummon).rate;
					}	
				}

			break;
			case BaseEvent.EventType.BONUS_ATTACK:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in battleEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.BONUS_ATTACK 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						BonusAttack bonusAttack = evtInfo.Value as BonusAttack;

						if(bonusAttack.products.ContainsKey(typeString))
						{
							evt.eventId = bonusAttack.id;
							evt.rate = bonusAttack.products[typeString];
						}
					}	
				}

			break;
			case BaseEvent.EventType.BONUS_HEROENCHANTBONUS:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in heroEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.BONUS_HEROENCHANTBONUS
						&& evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
						&& evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						BonusHeroEnchant bonusEnchant = evtInfo.Value as BonusHeroEnchant;

						evt.eventId = bonusEnchant.id;
						evt.rate = bonusEnchant.rate;
					}	
				}

			break;
			case BaseEvent.EventType.DISCOUNT_SHOP:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in shopEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_SHOP 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if((evtInfo.Value as DiscountShop).products.Contains(typeString)
							|| (evtInfo.Value as DiscountShop).products.Contains("ALL"))
						{
							evt.rate = (evtInfo.Value as DiscountShop).rate;
							evt.eventId = evtInfo.Key;
						}
					}	
				}

			break;
			case BaseEvent.EventType.DISCOUNT_BGUPGRADE:
				if(Main.instance.gameMode == Main.GameModeType.BUILD)
				{
					Player.Bg.BgType bgtype = (Player.Bg.BgType)Enum.Parse(typeof(Player.Bg.BgType), typeString);

					foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
					{
						if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_BGUPGRADE 
						   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
						   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							if( (evtInfo.Value as DiscountBgUpgrade).products.Contains(bgtype)
								|| (evtInfo.Value as DiscountBgUpgrade).products.Contains(Player.Bg.BgType.ALL)) 
							{
								evt.rate = (evtInfo.Value as DiscountBgUpgrade).rate;
								evt.eventId = evtInfo.Key;
							}
						}	
					}
				}
			break;
			case BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.rate = (evtInfo.Value as DiscountCloudAltarNectar).rate;
						evt.eventId = evtInfo.Key;
					}	
				}
			break;
			case BaseEvent.EventType.DISCOUNT_MISSIONGEM:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_MISSIONGEM
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.rate = (evtInfo.Value as DiscountMissionGem).rate;
						evt.eventId = evtInfo.Key;
					}	
				}
			break;
			case BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE:
			if(Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				Player.Bg.BgType bgtype = (Player.Bg.BgType)Enum.Parse(typeof(Player.Bg.BgType), typeString);

				if(Main.instance.myPlayerDataManager.playerData.boostingData != null 
					&& Main.instance.myPlayerDataManager.playerData.boostingData.bgBoostingData.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					evt.rate = Main.instance.myPlayerDataManager.playerData.boostingData.bgBoostingData.rate;
					evt.boostingType = "BG_QC";
					evt.eventId = null;
				}

				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if( (evtInfo.Value as DiscountBgInstantComplete).products.Contains(bgtype)
							|| (evtInfo.Value as DiscountBgInstantComplete).products.Contains(Player.Bg.BgType.ALL))
						{
							if(((evtInfo.Value as DiscountBgInstantComplete).rate) > evt.rate)
							{
								evt.rate = (evtInfo.Value as DiscountBgInstantComplete).rate;
								evt.boostingType = null;
								evt.eventId = evtInfo.Key;
							}
						}
					}	
				}
			}
			break;
			case BaseEvent.EventType.DISCOUNT_TROOPUPGRADE:
				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_TROOPUPGRADE 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;
						evt.rate = (evtInfo.Value as DiscountTroopUpgrade).rate;
					}	
				}
			break;
			case BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE:

				if(Main.instance.myPlayerDataManager.playerData.boostingData != null
					&& Main.instance.myPlayerDataManager.playerData.boostingData.troopBoostingData.expiredTime 
				    > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					evt.boostingType = "TROOP_QC";
					evt.eventId = null;
					evt.rate = Main.instance.myPlayerDataManager.playerData.boostingData.troopBoostingData.rate;
				}

				foreach(KeyValuePair<string, BaseEvent> evtInfo in buildModeEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
						&& (evtInfo.Value as DiscountTroopInstantComplete).rate > evt.rate)
					{
						evt.boostingType = null;
						evt.eventId = evtInfo.Key;
						evt.rate = (evtInfo.Value as DiscountTroopInstantComplete).rate;
					}	
				}
				break;
			case BaseEvent.EventType.DISCOUNT_HEROSUMMON:
			{
				foreach(KeyValuePair<string, BaseEvent> evtInfo in heroEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;
						evt.rate = (evtInfo.Value as DiscountHeroSummon).rate;
					}	
				}
			}
			break;
			case BaseEvent.EventType.DISCOUNT_INSTANTATTACK:
			{
				foreach(KeyValuePair<string, BaseEvent> evtInfo in battleEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_INSTANTATTACK 
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;
						evt.rate = (evtInfo.Value as DiscountInstantAttack).rate;
					}	
				}
			}
			break;

			case BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT:
			{
				foreach(KeyValuePair<string, BaseEvent> evtInfo in heroEvent)
				{
					if(evtInfo.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT
					   && evtInfo.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					   && evtInfo.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						evt.eventId = evtInfo.Key;

						if(typeString != null)
						{
							DiscountHeroEquipment.DiscountType discountType = (DiscountHeroEquipment.DiscountType)Enum.Parse(typeof(DiscountHeroEquipment.DiscountType), typeString);

							if(discountType == DiscountHeroEquipment.DiscountType.HERO_WEAPON)
							{
								evt.rate = (evtInfo.Value as DiscountHeroEquipment).hero_weapon;
							}
							else if(discountType == DiscountHeroEquipment.DiscountType.HERO_ARMOR)
							{
								evt.rate = (evtInfo.Value as DiscountHeroEquipment).hero_armor;
							}
						}
						else
						{
							evt.rate = Mathf.Max((evtInfo.Value as DiscountHeroEquipment).hero_weapon,(evtInfo.Value as DiscountHeroEquipment).hero_armor);
						}
					}	
				}
			}
			break;
		}

		return evt;
	}

	/// <summary>
	///  새로운 이벤트 발생 체크
	/// </summary>
	public bool CheckNewEvent(List<string> newEventList)
	{
		if(newEventList == null || newEventList.Count == 0)
		{
			return false;	
		}
		
		bool isNewEvent = false;
		
		string eventList =PlayerPrefs.GetString("EventList");
		
		if(eventList == null || eventList.Length == 0)
		{
			
			if(newEventList.Count > 0)
			{
				isNewEvent = true;
			}
			else
			{
				isNewEvent = false;
			}
			
			return isNewEvent;
		}
		
		List<object> eventListObject = new List<object>();
		
		eventListObject = Json.Deserialize(eventList) as List<object>;
		
		if(eventListObject == null || eventListObject.Count == 0)
		{
			
			if(newEventList.Count > 0)
			{
				isNewEvent = true;
			}
			else
			{
				isNewEvent = false;
			}
			
			return isNewEvent;
		}				
		
		for(int i=0;i<newEventList.Count;i++)
		{
			if(eventListObject.Contains(newEventList[i]) == false)
			{
				isNewEvent = true;
				break;
			}
		}
		
		return isNewEvent;
	}

	void CheckMonthlyCard ()
	{
		MonthlyCardFirst first = null;
		MonthlyCardRepurchase repurchase = null;

		foreach(KeyValuePair<string,BaseEvent> evt in limitedHeroEvent)
		{
			if(evt.Value is MonthlyCardFirst)
			{
				first = evt.Value as MonthlyCardFirst;	
			}
			else if(evt.Value is MonthlyCardRepurchase)
			{
				repurchase = evt.Value as MonthlyCardRepurchase;
			}
		}

		long curTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
		{
			if(repurchase != null)
			{
				if(repurchase.stopPurchase || curTime <= repurchase.postPeriodLong)
				{
					if(ShopTable.instance.shopItems.ContainsKey(repurchase.id) == false
					   && repurchase .startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
					   && repurchase.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						// item 추가
						ShopTable.ShopItem monthlyCard = new ShopTable.ShopItem();

						switch(JWWW.instance.myIni.marketType)
						{
						case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
						case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
						case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
							monthlyCard.productId = 100000030;
							break;
						default:
							monthlyCard.productId = 100000000;
							break;
						}

						monthlyCard.shopId = repurchase.id;
						monthlyCard.category = ShopTable.ShopCategory.EVENT;
						monthlyCard.shopCode = 1;
						monthlyCard.productType = ShopTable.ProductType.MONTHLYCARD_REPURCHASE;

						ShopTable.instance.shopItems.Add(repurchase.id,monthlyCard);
					}
				}
				else
				{
					if(first != null)
					{
						if(ShopTable.instance.shopItems.ContainsKey(first.id) == false
						   && first.all.ToLower().Equals("true") 
						   && first .startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
						   && first.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							// item 추가
							ShopTable.ShopItem monthlyCard = new ShopTable.ShopItem();
							
							switch(JWWW.instance.myIni.marketType)
							{
							case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
							case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
							case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
								monthlyCard.productId = 100000030;
								break;
							default:
								monthlyCard.productId = 100000000;
								break;
							}

							monthlyCard.shopId = first.id;
							monthlyCard.category = ShopTable.ShopCategory.EVENT;
							monthlyCard.shopCode = 1;
							monthlyCard.productType = ShopTable.ProductType.MONTHLYCARD_FIRST;
							
							ShopTable.instance.shopItems.Add(first.id,monthlyCard);
						}
					}
				}
			}
		}
		else
		{

			if(first != null)
			{
				if(ShopTable.instance.shopItems.ContainsKey(first.id) == false
				   && first .startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
				   && first.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					// item 추가
					ShopTable.ShopItem monthlyCard = new ShopTable.ShopItem();

					switch(JWWW.instance.myIni.marketType)
					{
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
						monthlyCard.productId = 100000030;
						break;
					default:
						monthlyCard.productId = 100000000;
						break;
					}
					
					monthlyCard.shopId = first.id;
					monthlyCard.category = ShopTable.ShopCategory.EVENT;
					monthlyCard.shopCode = 1;
					monthlyCard.productType = ShopTable.ProductType.MONTHLYCARD_FIRST;
					
					ShopTable.instance.shopItems.Add(first.id,monthlyCard);
				}
			}
		}
	}

	/// <summary>
	/// 스페셜 오퍼 표시 체크
	/// </summary>	
	public void CheckSpecialOffer()
	{
		
		int randValue = 0;
		
		_curEventId = null;
		
		Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		if(specialOffer != null && specialOffer.Count > 0)
		{
			foreach(KeyValuePair<string, BaseEvent> evtData in specialOffer)
			{
				if(evtData.Value.eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH 
				   && evtData.Value.startTime <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
				   && evtData.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) 
				{
					if(evtData.Value.placement.minLevel > playerData.basicData.level || evtData.Value.placement.maxLevel < playerData.basicData.level)
					{
						continue;
					}
					
					if(evtData.Value.placement.minGem > playerData.basicData.gem || evtData.Value.placement.maxGem < playerData.basicData.gem)
					{
						continue;
					}
					
					if(evtData.Value.placement.minTrophy > playerData.basicData.trophy || evtData.Value.placement.maxTrophy < playerData.basicData.trophy)
					{
						continue;
					}
					
					if(evtData.Value.placement.minTownhall > playerData.bgData.GetTownHallLevel() || evtData.Value.placement.maxTownhall < playerData.bgData.GetTownHallLevel())
					{
						continue;
					}
					
					if(evtData.Value.placement.maxHeroGrade <= playerData.heroData.GetMaxGradeInHeroObjects())
					{
						continue;
					}

					if(battleResult == battleResultState.WIN && evtData.Value.placement.battleWin > 0 )
					{
						battleResult = battleResultState.NONE;
						
						randValue = UnityEngine.Random.Range(0,10000);
						
						if(randValue < evtData.Value.placement.battleWin * 100)
						{							
							SetSpecialOfferPopup(evtData.Value as SpecialOfferBundleCash);
							
							return;
						}
					}
					
					if(battleResult == battleResultState.LOSE && evtData.Value.placement.battleLose > 0)
					{
						battleResult = battleResultState.NONE;
						
						randValue = UnityEngine.Random.Range(0,10000);
						
						if(randValue < evtData.Value.placement.battleLose * 100)
						{
							SetSpecialOfferPopup(evtData.Value as SpecialOfferBundleCash);
							
							return;
						}
					}

					if(battleResult == battleResultState.SPECIALDEFENSE && evtData.Value.placement.specialDefense > 0)
					{
						battleResult = battleResultState.NONE;
						
						randValue = UnityEngine.Random.Range(0,10000);
						
						if(randValue < evtData.Value.placement.specialDefense * 100)
						{
							SetSpecialOfferPopup(evtData.Value as SpecialOfferBundleCash);
							
							return;
						}
					}				
					
					if( evtData.Value.placement.loading > 0)
					{
						randValue = UnityEngine.Random.Range(0,10000);
						
						if(randValue < evtData.Value.placement.loading * 100)
						{
							SetSpecialOfferPopup(evtData.Value as SpecialOfferBundleCash);
							
							return;
						}
					}				
				}
			}
		}
		else
		{
			
			return;
		}
		
	}
	public void SetSpecialOfferPopup( SpecialOfferBundleCash curEvent)
	{
		
		if(mySpecialOffer != null && mySpecialOffer.ContainsKey("buy") )
		{
			if(Convert.ToBoolean(mySpecialOffer["buy"]) == false)
			{
				return;
			}
		}
		
		if(specialOffer.ContainsKey(curEvent.id))
		{
			_curEventId = curEvent.id;
			
			NetworkManager.instance.RequestSpecialOfferRegister(curEvent.id,ShowSpecialOfferPopup);
		}
		else
		{
			return;
		}
		
	}
	public void ShowSpecialOfferPopup(ServerErrorType errorType, object p_object)
	{
		if(errorType != ServerErrorType.NOERROR)
		{
			return;
		}
		
		if(Main.instance.gameMode != Main.GameModeType.BUILD)
		{
			return;
		}
		
		if(specialOffer.ContainsKey(_curEventId))
		{
			SpecialOfferBundleCash evt = specialOffer[_curEventId] as SpecialOfferBundleCash;
			
			if(evt != null)
			{
				SpecialOfferPopup.InitArg specialOfferPopupArg;
				specialOfferPopupArg = new SpecialOfferPopup.InitArg();
				specialOfferPopupArg.eventId = evt.id;
				specialOfferPopupArg.eventTitle = evt.title;
				specialOfferPopupArg.eventDesc = evt.desc;
				
				
				PopupManager.instance.Enqueue<SpecialOfferPopup>(specialOfferPopupArg, BasePopup.PopupType.NORMAL);
			}
		}
	}
	public int CalcDiscountedValue(int value, int discountRate)
	{
		if(value == 0 || discountRate == 100)
		{
			return 0;
		}

		if(discountRate == 0)
		{
			return value;
		}

		int discountedValue = (CalcMultipliedValue(value, (100-discountRate)));

		return (discountedValue == 0) ? 1 : discountedValue;
	}
	
	public int CalcMultipliedValue(int value, int multiplyRate)
	{
		return (int) CalcDivideThroughCeillingToInt((long)value * multiplyRate, 100);
		
	}
	
	/// <summary>
	/// 나누기 연산수행 (소수점 이하 반올림)
	/// </summary>
	/// <returns>The divide through round to int.</returns>
	/// <param name="dividend"> 나누어 지는 수 </param>
	/// <param name="divisor">나누는 수</param>
	public long CalcDivideThroughCeillingToInt(long dividend, int divisor)
	{
		
		long longDividend = (long) dividend;
		long longDivisor = (long) divisor;
		
		long result = longDividend / longDivisor;
		long remain = longDividend % longDivisor;
		
		if(remain > 0)
		{
			if(remain >= longDivisor / 2 + longDivisor % 2)
			{
				result = result + 1;
			}
		}
		
		return (long) result;
	}

	void StartLoadURL(string url)
	{
		StartCoroutine(LoadUrlAsync(url));
	}

	IEnumerator LoadUrlAsync(string url)
	{
		WWW www = new WWW(url);
		
		yield return www;
		
		Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[url] = www.texture;
	}

	public bool PassedNextTime(NoticeEvent notice)
	{
		string id = notice.id;

		string key = id + "_TS";

		string nextTime = PlayerPrefs.GetString(key);

		if(nextTime != null && nextTime.Length > 0)
		{
			long ntime = Convert.ToInt64(nextTime);

			if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= ntime)
			{
				PlayerPrefs.SetInt(notice.id,0);
				PlayerPrefs.Save();
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return true;
		}
	}

	public class NoticeEvent
	{
		public enum NOTICE_TYPE
		{
			NOTICE = 0,
			EVENT = 1,
			INFO = 2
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
	public enum battleResultState
	{
		NONE = 0,
		WIN,
		LOSE,
		SPECIALDEFENSE
	}

	public struct appliedEventInfo
	{
		public string eventId;
		public string boostingType;
		public int rate;
	}

	public struct history
	{
		public string eventId;
		public int count;
		public int uid;
		public long lastTime;
	}
}
