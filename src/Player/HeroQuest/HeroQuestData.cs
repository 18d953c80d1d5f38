/*
 * Holds the player's hero quest list, which is rebuilt wholesale either from saved player data in
 * Deserialize or from a server response in DidRefreshHeroQuestList. DispatchHeroQuest,
 * CancelHeroQuest and RecieveReward then update single quests. Alongside the list it keeps the
 * hero ship's rewardableMissionCount and each dispatched hero's state in step: heroes become
 * HERO_SHIP when a quest holds them and return to IDLE when the quest is cancelled or rewarded.
 * RefreshHeroQuestList uses nextRefreshTime and heroQuestListConnectedTime to choose between a
 * network request and the cached list, then reports through the stored callback.
 * GetCurrentViewingHeroQuestItems chooses which quests the ship shows and recomputes
 * isDispatchAvailable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Player.Bg;
using Player.Hero;
using Player.Inbox;

using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;

namespace Player.HeroQuest
{
	public class HeroQuestData : BaseData
	{
		/// <summary>
		/// Milliseconds in one day (86,400,000); it is added to the server refresh timestamp to get
		/// the next time the list must be fetched.
		/// </summary>
		private const long ONE_DAY_TS = 86400000L;

		public HeroQuestData( PlayerData playerData )
		{
			this.playerData = playerData;

			version		= 100;
		}

		// handler
		public delegate void HeroQuestCallback();
		/// <summary>
		/// This is a single callback slot: RefreshHeroQuestList assigns to it rather than adding to
		/// it, and either the cached path or DidRefreshHeroQuestList invokes it.
		/// </summary>
		public event HeroQuestCallback heroQuestListDoneHandler;

		/// <summary>
		/// Keyed by quest uid. Both loaders replace this instance instead of clearing it, so a
		/// reference taken from heroQuestItems earlier keeps pointing at the old list.
		/// </summary>
		private Dictionary<string, HeroQuestItem>	_heroQuestItems				= new Dictionary<string, HeroQuestItem>();
		public Dictionary<string, HeroQuestItem>	heroQuestItems
		{
			get { return _heroQuestItems; }
		}

		/// <summary>
		/// Server time of the last load that produced at least one quest; 0 means nothing usable is
		/// cached, and RefreshHeroQuestList then always sends a request.
		/// </summary>
		private long								_heroQuestListConnectedTime;
		public long									heroQuestListConnectedTime
		{
			get { return _heroQuestListConnectedTime; }
			set { _heroQuestListConnectedTime = value; }
		}
		/// <summary>
		/// Server time after which the list is stale: the reported refresh timestamp plus one day.
		/// </summary>
		private long								_nextRefreshTime;
		public long									nextRefreshTime
		{
			get { return _nextRefreshTime; }
			set { _nextRefreshTime = value; }
		}

		public bool									isDispatchAvailable									= false;	// 현재 출정 가능한 원정이 있는지

		public override void ResetGamePlayData()
		{
		}

		public override void ArrangeData()
		{
		}

		/// <summary>
		/// Only the version is persisted; the quest list itself comes from the QUEST_LIST entry of
		/// loaded data or from the server.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			return new Dictionary<string, object>()
			{
				{ "VER", version },
			};
		}

		public override void Deserialize( Dictionary<string, object> dic )
		{
			// Build mode skips quest loading entirely, including the version read at the end.
			if ( Main.instance.gameMode == Main.GameModeType.BUILD )
			{
				return;
			}

			if ( dic.ContainsKey("QUEST_LIST") == true )
			{
				// The list and the ship's rewardable counter are rebuilt from scratch, so counts
				// from an earlier load never accumulate.
				_heroQuestItems = new Dictionary<string, HeroQuestItem>();

				BgHeroShip		_bgHeroShip		= playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip;
				if ( _bgHeroShip != null )
				{
					_bgHeroShip.rewardableMissionCount		= 0;
				}

				if ( dic.ContainsKey("REFRESH_TS") == true )
				{
					// Example: REFRESH_TS 1,000,000 gives nextRefreshTime 87,400,000. Without
					// REFRESH_TS the value is 0.
					nextRefreshTime		= dic.GetLong("REFRESH_TS") + ONE_DAY_TS;
				}
				else
				{
					nextRefreshTime		= 0;
				}

				Dictionary<string, object>	dicQuestList	= new Dictionary<string, object>();
				dicQuestList = dic["QUEST_LIST"] as Dictionary<string, object>;

				if ( dicQuestList == null )
				{
					// Returning here leaves the list empty and skips the connected-time update,
					// the visibility recomputation and the version read.
					return;
				}

				foreach ( KeyValuePair<string, object> item in dicQuestList )
				{
					// Each entry maps the quest uid (the key) to a dictionary with QID, START_TS,
					// END_TS, IS_REWARDED and, for unrewarded quests, HEROES and REWARDS lists.
					Dictionary<string, object>	dicHero		= item.Value as Dictionary<string, object>;

					HeroQuestItem				entityTmp	= new HeroQuestItem();
					entityTmp.uid								= item.Key;
					entityTmp.qid								= dicHero.GetString("QID");
					entityTmp.startTs							= dicHero.GetLong("START_TS");
					entityTmp.endTs								= dicHero.GetLong("END_TS");
					entityTmp.isRewarded						= dicHero.GetBool("IS_REWARDED");

					if ( entityTmp.isRewarded == true )
					{
						// For a rewarded quest the end time is set to now, and its heroes and
						// rewards are not loaded.
						entityTmp.endTs								= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					}
					else
					{
						entityTmp.heroes.Clear();

						// Each HEROES entry carries a hero UID and RESULT_EXP. It is stored as a
						// one-pair dictionary from uid to exp only when that hero exists locally,
						// and that hero is marked HERO_SHIP.
						List<object>			heroUidList					= dicHero.GetObject("HEROES") as List<object>;
						for ( int idx = 0; idx < heroUidList.Count; idx++ )
						{
							if ( heroUidList.Count > idx && heroUidList[idx] != null )
							{
								Dictionary<string, long>		resultExp		= new Dictionary<string, long>();
								string							heroUid			= ( heroUidList[idx] as Dictionary<string, object> ).GetString("UID");
								long							expResult		= ( heroUidList[idx] as Dictionary<string, object> ).GetLong("RESULT_EXP");

								if (  playerData.heroData.GetHeroObjectByHeroID(heroUid) != null )
								{
									playerData.heroData.GetHeroObjectByHeroID(heroUid).state		= HeroState.HERO_SHIP;

									resultExp.Add(heroUid, expResult);
									entityTmp.heroes.Add(resultExp);
								}
							}
						}

						// Each REWARDS entry is a dictionary whose first pair gives the reward
						// type name, parsed into InboxItemType, and its value. An empty entry
						// becomes a NONE placeholder, which RecieveReward skips, so the rewards
						// list keeps one slot per server entry.
						heroUidList					= dicHero.GetObject("REWARDS") as List<object>;
						for ( int idx = 0; idx < heroUidList.Count; idx++ )
						{
							Dictionary<string, object>	fromData		= heroUidList[idx] as Dictionary<string, object>;
							if ( fromData.Count > 0 )
							{
								Dictionary<InboxItemType, object>	inboxRewards	= new Dictionary<InboxItemType, object>();
								inboxRewards.Add((InboxItemType)System.Enum.Parse(typeof(InboxItemType), fromData.ElementAt(0).Key) , fromData.ElementAt(0).Value);
								entityTmp.rewards.Add(inboxRewards);
							}
							else
							{
								Dictionary<InboxItemType, object>	fromData2		= new Dictionary<InboxItemType, object>();
								fromData2.Add(InboxItemType.NONE, new Dictionary<string, object>());
								entityTmp.rewards.Add(fromData2);
							}
						}
					}

					// A quest whose qid has no table row is dropped here. DidRefreshHeroQuestList
					// differs: it keeps such quests with the default sortingOrder.
					if ( HeroQuestTable.instance.GetHeroQuestInfoTable(entityTmp.qid) != null )
					{
						entityTmp.sortingOrder						= HeroQuestTable.instance.GetHeroQuestInfoTable(entityTmp.qid).sortingOrder;

						_heroQuestItems.Add(entityTmp.uid, entityTmp);

						// Counts quests that were started, are not yet rewarded and have already
						// ended, meaning they are ready to claim; RecieveReward decrements the
						// same counter under a matching end-time test.
						if ( entityTmp.isRewarded == false
							&& entityTmp.startTs != 0
							&& entityTmp.endTs < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() )
						{
							( playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip ).rewardableMissionCount++;
						}
					}
					else
					{
					}
				}

				if ( _heroQuestItems.Count > 0 )
				{
					heroQuestListConnectedTime	= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				}
				else
				{
					heroQuestListConnectedTime	= 0;
				}

				// Recomputes isDispatchAvailable for the freshly loaded list; the returned
				// dictionary is discarded.
				GetCurrentViewingHeroQuestItems();
			}

			if ( dic.ContainsKey("VER") == true )		version		= dic.GetInt("VER");
		}



		// networking
		public void RefreshHeroQuestList(HeroQuestCallback callback)
		{
			// Overwrites any earlier callback, so only the latest caller is notified.
			heroQuestListDoneHandler		= callback;

			// A request is made when nothing is cached or the daily refresh time has come.
			// Otherwise the cache is reused until it is older than HeroQuestCachingTime, and while
			// it is reused the callback fires at once.
			if ( heroQuestListConnectedTime == 0 || JWWW.instance.serverTimestamp.GetRemainingTime(nextRefreshTime) <= 0 )
			{
				NetworkManager.instance.RequestHeroQuestList(DidRefreshHeroQuestList);
			}
			else
			{
				long		duration		= JWWW.instance.serverTimestamp.GetDuration(heroQuestListConnectedTime);
				if ( duration > ConfigDataTable.instance.HeroQuestCachingTime )
				{
					NetworkManager.instance.RequestHeroQuestList(DidRefreshHeroQuestList);
				}
				else
				{
					if ( heroQuestListDoneHandler != null )
					{
						heroQuestListDoneHandler();
					}
				}
			}

			// Runs after the branch above on whatever list is held at this moment;
			// DidRefreshHeroQuestList does not call it when it applies its response.
			GetCurrentViewingHeroQuestItems();
		}

		private void DidRefreshHeroQuestList(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			// On a server error the list is left as it was and the callback is not invoked.
			if ( errorType != ServerErrorType.NONE )
			{
				return;
			}

			// These keys are lowercase, unlike the uppercase keys of saved data. Without
			// refresh_ts the next refresh falls one day after now.
			if ( dic.ContainsKey("refresh_ts") == true )
			{
				nextRefreshTime		= dic.GetLong("refresh_ts") + ONE_DAY_TS;
			}
			else
			{
				nextRefreshTime		= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ONE_DAY_TS;
			}

			if ( dic.ContainsKey("quests") )
			{
				_heroQuestItems = new Dictionary<string, HeroQuestItem>();

				( playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip ).rewardableMissionCount		= 0;

				Dictionary<string, object>	dicQuestList	= new Dictionary<string, object>();
				dicQuestList = dic["quests"] as Dictionary<string, object>;

				if ( dicQuestList == null )
				{
					return;
				}

				foreach ( KeyValuePair<string, object> item in dicQuestList )
				{
					Dictionary<string, object>	dicHero		= item.Value as Dictionary<string, object>;

					HeroQuestItem				entityTmp	= new HeroQuestItem();
					entityTmp.uid							= item.Key;
					entityTmp.qid							= dicHero.GetString("QID");
					entityTmp.startTs						= dicHero.GetLong("START_TS");
					entityTmp.endTs							= dicHero.GetLong("END_TS");
					entityTmp.isRewarded					= dicHero.GetBool("IS_REWARDED");

					// A quest with an unknown qid keeps the default sortingOrder and is still
					// stored below.
					if ( HeroQuestTable.instance.GetHeroQuestInfoTable(entityTmp.qid) != null )
					{
						entityTmp.sortingOrder				= HeroQuestTable.instance.GetHeroQuestInfoTable(entityTmp.qid).sortingOrder;
					}
					else
					{
					}

					if ( entityTmp.isRewarded == true )
					{
						entityTmp.endTs						= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					}
					else
					{
						// Unlike Deserialize, every HEROES entry is stored, even for heroes not
						// found locally; only heroes that are found are set to HERO_SHIP.
						List<object>		heroUidList			= dicHero.GetObject("HEROES") as List<object>;
						entityTmp.heroes.Clear();
						for ( int idx = 0; idx < heroUidList.Count; idx++ )
						{
							if ( heroUidList.Count > idx )
							{
								Dictionary<string, long>		heroes		= new Dictionary<string, long>();
								heroes.Add ( ( heroUidList[idx] as Dictionary<string, object> ).GetString("UID"),
											 ( heroUidList[idx] as Dictionary<string, object> ).GetLong("RESULT_EXP"));
								entityTmp.heroes.Add(heroes);
							}

							string		heroUid		= ( heroUidList[idx] as Dictionary<string, object> ).GetString("UID");
							if ( playerData.heroData.GetHeroObjectByHeroID(heroUid) != null )
							{
								playerData.heroData.GetHeroObjectByHeroID(heroUid).state		= HeroState.HERO_SHIP;
							}
						}

						heroUidList									= dicHero.GetObject("REWARDS") as List<object>;
						for ( int idx = 0; idx < heroUidList.Count; idx++ )
						{
							Dictionary<string, object>	fromData		= heroUidList[idx] as Dictionary<string, object>;
							if ( fromData.Count > 0 )
							{
								Dictionary<InboxItemType, object>	inboxRewards	= new Dictionary<InboxItemType, object>();
								inboxRewards.Add((InboxItemType)System.Enum.Parse(typeof(InboxItemType), fromData.ElementAt(0).Key) , fromData.ElementAt(0).Value);
								entityTmp.rewards.Add(inboxRewards);
							}
							else
							{
								Dictionary<InboxItemType, object>	fromData2		= new Dictionary<InboxItemType, object>();
								fromData2.Add(InboxItemType.NONE, new Dictionary<string, object>());
								entityTmp.rewards.Add(fromData2);
							}
						}
					}

					// Added whether or not its qid has a table row.
					_heroQuestItems.Add(entityTmp.uid, entityTmp);

					if ( entityTmp.isRewarded == false
						&& entityTmp.startTs != 0
						&& entityTmp.endTs < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() )
					{
						( playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip ).rewardableMissionCount++;
					}
				}

				if ( _heroQuestItems.Count > 0 )
				{
					heroQuestListConnectedTime	= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				}
				else
				{
					heroQuestListConnectedTime	= 0;
				}
			}

			// Fires whenever the response was not an error, including when it had no quests entry;
			// the early return above for a quests value that is not a dictionary skips it.
			if ( heroQuestListDoneHandler != null )
			{
				heroQuestListDoneHandler();
			}
		}


		// etc
		public HeroQuestItem GetHeroQuestItemByUid(string uid)
		{
			// Returns null for an unknown uid instead of throwing.
			if ( heroQuestItems.ContainsKey(uid) )
			{
				return heroQuestItems[uid];
			}

			return null;
		}

		/// <summary>
		/// Builds the set of quests the ship shows: every rewarded or started quest, plus waiting
		/// quests (startTs 0) up to the capacity left after started ones. It also sets
		/// isDispatchAvailable.
		/// </summary>
		public Dictionary<string, HeroQuestItem> GetCurrentViewingHeroQuestItems()
		{
			BgHeroShip						bgHeroShip							= playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip;

			Dictionary<string, HeroQuestItem>	returnDictionary				= new Dictionary<string, HeroQuestItem>();
			Dictionary<string, HeroQuestItem>	returnDictionaryForWaiting		= new Dictionary<string, HeroQuestItem>();

			int								rewardCount							= 0;
			foreach ( KeyValuePair<string, HeroQuestItem> questItem in heroQuestItems )
			{
				if ( questItem.Value.isRewarded == true )
				{
					returnDictionary.Add(questItem.Key, questItem.Value);
					rewardCount++;
				}
				else if ( questItem.Value.startTs > 0 )
				{
					returnDictionary.Add(questItem.Key, questItem.Value);
				}
				else
				{
					// Waiting quests are keyed by (1000 minus sortingOrder), then an underscore,
					// then the uid, so that the string sort below orders them. Example:
					// sortingOrder 10 gives "990_uid" and 5 gives "995_uid", so the quest with
					// order 10 sorts first.
					returnDictionaryForWaiting.Add((1000-questItem.Value.sortingOrder).ToString() + "_" + questItem.Key, questItem.Value);
				}
			}

			isDispatchAvailable				= false;

			// With no started or rewarded quest, all waiting quests are returned with no capacity
			// limit, keyed by their prefixed sort keys rather than by uid, and a dispatch counts
			// as possible.
			if ( returnDictionary.Count == 0 )
			{
				isDispatchAvailable			= true;

				return returnDictionaryForWaiting;
			}
			else if ( returnDictionaryForWaiting.Count > 0 )
			{
				List<string>		keySortList		= new List<string>();
				keySortList = returnDictionaryForWaiting.Keys.ToList();
				keySortList.Sort(delegate(string cmp1, string cmp2)
													{ return System.Convert.ToString(cmp1).CompareTo(System.Convert.ToString(cmp2)); });

				int				waitingCnt		= returnDictionaryForWaiting.Count;
				int				rewardCnt		= returnDictionary.Count;
				// Free slots are capacity + rewardCount − rewardCnt, which equals capacity minus
				// the started, unrewarded quests. Example: capacity 3 with two rewarded quests and
				// one running quest gives 3 + 2 − 3 = 2, so the first two sorted waiting quests
				// are added. Fewer are added if fewer are waiting, and none if the result is 0 or
				// below.
				for ( int idx = 0; idx < Mathf.Min( bgHeroShip.bgProductTable.capacity + rewardCount - rewardCnt, waitingCnt ); idx++ )
				{
					// Waiting quests are added back under the plain uid.
					returnDictionary.Add(returnDictionaryForWaiting[keySortList[idx]].uid, returnDictionaryForWaiting[keySortList[idx]]);
				}
			}

			// Dispatch is possible only if at least one waiting quest made it into the shown set.
			foreach ( KeyValuePair<string, HeroQuestItem> questItem in returnDictionary )
			{
				if ( questItem.Value.startTs == 0 && questItem.Value.isRewarded == false )
				{
					isDispatchAvailable			= true;
					break;
				}
			}

			return returnDictionary;
		}

		/// <summary>
		/// Returns the flag as last set by GetCurrentViewingHeroQuestItems or CancelHeroQuest,
		/// without recomputing it.
		/// </summary>
		public bool IsDispatchAvailable()
		{
			return isDispatchAvailable;
		}

		/// <summary>
		/// Applies a dispatch response to an existing quest found by QUEST_KEY, changing only the
		/// keys present in the response. The heroQuestListDoneHandler parameter hides the event of
		/// the same name, so the passed callback is invoked instead of the stored one.
		/// </summary>
		public void DispatchHeroQuest(Dictionary<string, object> dicData, HeroQuestCallback heroQuestListDoneHandler)
		{
			HeroQuestItem							fromData			= new HeroQuestItem();

			if ( dicData.ContainsKey("quests") == true )
			{
				Dictionary<string, object>			dicHero				= dicData["quests"] as Dictionary<string, object>;

				string								itemKey				= string.Empty;

				if ( dicHero.ContainsKey("QUEST_KEY") == true )
				{
					itemKey		= dicHero.GetString("QUEST_KEY");
				}
				else
				{
				}

				// An unknown or missing QUEST_KEY returns here without invoking the callback.
				if ( heroQuestItems.ContainsKey(itemKey) == false ) return;

				if ( dicHero.ContainsKey("QID") == true )				_heroQuestItems[itemKey].qid				= dicHero.GetString("QID");
				// END_TS is applied before HEROES so that each hero's heroDispatchEndTime below
				// receives the new end time.
				if ( dicHero.ContainsKey("END_TS") == true )			_heroQuestItems[itemKey].endTs				= dicHero.GetLong("END_TS");
				if ( dicHero.ContainsKey("START_TS") == true )			_heroQuestItems[itemKey].startTs			= dicHero.GetLong("START_TS");
				if ( dicHero.ContainsKey("IS_REWARDED") == true )
				{
					_heroQuestItems[itemKey].isRewarded		= dicHero.GetBool("IS_REWARDED");
					if ( heroQuestItems[itemKey].isRewarded == true )
					{
						_heroQuestItems[itemKey].endTs		= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					}
				}

				if ( dicHero.ContainsKey("HEROES") == true )			
				{
					// The hero list is replaced, not merged.
					List<object>					dicTmp				= dicHero["HEROES"] as List<object>;
					_heroQuestItems[itemKey].heroes.Clear();
					for ( int idx = 0; idx < dicTmp.Count; idx++ )
					{
						if ( dicTmp.Count > idx )
						{
							Dictionary<string, long>		heroes		= new Dictionary<string, long>();
							heroes.Add	( ( dicTmp[idx] as Dictionary<string, object> ).GetString("UID"),
										  ( dicTmp[idx] as Dictionary<string, object> ).GetLong("RESULT_EXP"));
							_heroQuestItems[itemKey].heroes.Add(heroes);

							HeroObject				heroObject		= playerData.heroData.GetHeroObjectByHeroID(heroes.ElementAt(0).Key);
							if ( heroObject != null )
							{
								heroObject.heroDispatchEndTime				= _heroQuestItems[itemKey].endTs;
								heroObject.state							= HeroState.HERO_SHIP;
							}
						}
					}
				}
				if ( dicHero.ContainsKey("REWARDS") == true )
				{
					_heroQuestItems[itemKey].rewards.Clear();
					List<object>						rewardList			= dicHero.GetObject("REWARDS") as List<object>;
					for ( int idx = 0; idx < rewardList.Count; idx++ )
					{
						Dictionary<string, object>		rewardDic			= rewardList[idx] as Dictionary<string, object>;
						if ( rewardDic.Count > 0 )
						{
							Dictionary<InboxItemType, object>	inboxRewards	= new Dictionary<InboxItemType, object>();
							inboxRewards.Add((InboxItemType)System.Enum.Parse(typeof(InboxItemType), rewardDic.ElementAt(0).Key) , rewardDic.ElementAt(0).Value);
							_heroQuestItems[itemKey].rewards.Add(inboxRewards);
						}
						else
						{
							Dictionary<InboxItemType, object>	inboxRewards	= new Dictionary<InboxItemType, object>();
							inboxRewards.Add(InboxItemType.NONE, new Dictionary<string, object>());
							_heroQuestItems[itemKey].rewards.Add(inboxRewards);
						}
					}
				}
				if ( dicHero.ContainsKey("CONDITION_FLAG") == true )
				{
					_heroQuestItems[itemKey].conditionFlag		= (HeroQuestConditionFlag) dicHero.GetInt("CONDITION_FLAG");
				}

				HeroQuestInfoTable						heroQuestInfoTable		= HeroQuestTable.instance.GetHeroQuestInfoTable(_heroQuestItems[itemKey].qid);

				if ( heroQuestInfoTable != null )
				{
					// Counts the LEGEND and ELITE heroes in the dispatched party, looked up
					// through Main's player data, for the TrackSendHeroQuest report. A quest
					// without a table row is not reported.
					int								grade5MinimumCount		= 0;
					int								grade6MinimumCount		= 0;
					for ( int idxH=0, countH=_heroQuestItems[itemKey].heroes.Count; idxH<countH; idxH++ )
					{
						Dictionary<string, long>	theHero					= _heroQuestItems[itemKey].heroes[idxH];
						if ( theHero != null )
						{
							string					heroId					= theHero.ElementAt(0).Key;
							if ( string.IsNullOrEmpty(heroId) == false )
							{
								HeroObject			theHeroObj				= Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroId);
								if ( theHeroObj != null )
								{
									HeroProductTable		theHeroProductInfo		= theHeroObj.heroProductTable;
									if ( theHeroProductInfo.grade == (int)HeroGrade.LEGEND )
									{
										grade6MinimumCount++;
									}
									else if ( theHeroProductInfo.grade == (int)HeroGrade.ELITE )
									{
										grade5MinimumCount++;
									}
								}
							}
						}
					}

					FiveRocksManager.instance.TrackSendHeroQuest(_heroQuestItems[itemKey].qid, _heroQuestItems[itemKey].conditionFlag, grade6MinimumCount, grade5MinimumCount);
				}
			}

			if ( heroQuestListDoneHandler != null )
			{
				heroQuestListDoneHandler();
			}
		}

		/// <summary>
		/// Charges gems for the remaining time and claims the quest at once.
		/// </summary>
		public void FinishHeroQuestNow(string questUid)
		{
			// Read before RecieveReward, which moves endTs to now.
			long		remainingTime	= JWWW.instance.serverTimestamp.GetRemainingTime(heroQuestItems[questUid].endTs);
			int			needGem			= playerData.basicData.CalculateGemByTimeForHeroQuest(remainingTime);

			playerData.basicData.UseGem(needGem);

			RecieveReward(questUid);

			// Remaining time is reported in whole minutes: 150,000 ms becomes 2.
			FiveRocksManager.instance.TrackCompleteHeroQuestRightNow(heroQuestItems[questUid].qid, (int)(remainingTime/60000L), needGem);

			// Re-initialises the hero ship window so it reflects the claimed quest.
			WindowManager.instance.GetWindow<HeroShipWindow>().Init(playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0));
		}

		/// <summary>
		/// Returns the quest to the waiting state, with startTs and endTs both 0, and frees its
		/// heroes; rewardableMissionCount is not changed.
		/// </summary>
		public void CancelHeroQuest(string questUid)
		{
			// cancel quest
			_heroQuestItems[questUid].startTs				= 0;
			_heroQuestItems[questUid].endTs					= 0;

			// cancel hero state
			foreach ( Dictionary<string, long> heroResult in heroQuestItems[questUid].heroes )
			{
				HeroObject					heroObject			= playerData.heroData.GetHeroObjectByHeroID(heroResult.ElementAt(0).Key);
				if ( heroObject != null )
				{
					heroObject.heroDispatchEndTime			= 0;
					heroObject.state						= HeroState.IDLE;
				}
			}

			heroQuestItems[questUid].heroes.Clear();

			// Set directly rather than recomputed: the cancelled quest is waiting again, so a
			// dispatch is possible.
			isDispatchAvailable								= true;
		}

		/// <summary>
		/// Shows the reward popup, turns each reward into an inbox item, frees the heroes and marks
		/// the quest rewarded.
		/// </summary>
		public void RecieveReward(string questUid)
		{
			HeroQuestItem	heroQuestItem		= heroQuestItems[questUid];

			HeroShipRewardPopup.InitArgument		arg;
			arg							= new HeroShipRewardPopup.InitArgument();
			arg.heroes					= heroQuestItem.heroes;
			arg.rewards					= heroQuestItem.rewards;
			PopupManager.instance.Enqueue<HeroShipRewardPopup>(arg, BasePopup.PopupType.NORMAL);

			for ( int idx = 0; idx < heroQuestItem.rewards.Count; idx++ )
			{
				InboxItemType	rewardType			= heroQuestItem.rewards[idx].ElementAt(0).Key;
				InboxItem		newInboxItem		= null;
				int				quantity			= 0;
				// Title and message are the localisation type names as strings.
				string			message				= LocalizationSystem.LocalizationType.HeroQuest_RewardDesc.ToString();

				Dictionary<string, object>		valueDic		= heroQuestItem.rewards[idx].ElementAt(0).Value as Dictionary<string, object>;
				switch ( rewardType )
				{
				// NONE placeholders from empty reward entries create no inbox item.
				case InboxItemType.NONE:
						continue;
				case InboxItemType.GOLD:
				case InboxItemType.NECTAR:
				case InboxItemType.AETHER:
				case InboxItemType.GEM:
					// A currency reward sums base and bonus: base 100 and bonus 20 give 120.
					quantity				= valueDic.GetInt("base") + valueDic.GetInt("bonus");
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					break;

				// An item reward is a single piece whose grade or tid comes from the base value.
				case InboxItemType.EXP_STONE:
					quantity				= 1;
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					(newInboxItem as InboxItemExpStone).grade = valueDic.GetString("base");
					(newInboxItem as InboxItemExpStone).count = 1;
					break;

				case InboxItemType.EQUIPMENT:
					quantity				= 1;
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					(newInboxItem as InboxItemEquipment).tid = valueDic.GetString("base");
					break;

				case InboxItemType.ARMOR_VOUCHER:
					quantity				= 1;
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					(newInboxItem as InboxItemArmorVoucher).tid = valueDic.GetString("base");
					break;

				case InboxItemType.WEAPON_VOUCHER:
					quantity				= 1;
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					(newInboxItem as InboxItemWeaponVoucher).tid = valueDic.GetString("base");
					break;

				case InboxItemType.EMBLEM:
					quantity				= 1;
					newInboxItem			= playerData.inboxData.CreateInboxItem(rewardType, false, true, quantity);
					(newInboxItem as InboxItemEmblem).tid = valueDic.GetString("base");
					break;
				}

				newInboxItem.title			= LocalizationSystem.LocalizationType.HeroQuest_RewardTitle.ToString();
				newInboxItem.message		= message;
				// Inbox items expire heroQuestRewardRemainTime after now.
				newInboxItem.expirationTime	= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.heroQuestRewardRemainTime;
			}

			// This check must run before endTs is moved to now below. It undoes the increment made
			// when a finished, unclaimed quest was loaded; a quest finished early with gems was
			// never counted, so it is not decremented.
			if ( heroQuestItem.endTs < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() )
			{
				( playerData.bgData.GetBgObjectsByBgType(BgType.HEROSHIP).ElementAt(0) as BgHeroShip ).rewardableMissionCount--;
			}

			_heroQuestItems[questUid].endTs		= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

			// cancel hero state
			foreach ( Dictionary<string, long> heroResult in heroQuestItems[questUid].heroes )
			{
				HeroObject					heroObject			= playerData.heroData.GetHeroObjectByHeroID(heroResult.ElementAt(0).Key);
				if ( heroObject != null )
				{
					heroObject.heroDispatchEndTime			= 0;
					heroObject.state						= HeroState.IDLE;
				}
			}

			heroQuestItems[questUid].heroes.Clear();

			_heroQuestItems[questUid].isRewarded				= true;
		}
	}
}
