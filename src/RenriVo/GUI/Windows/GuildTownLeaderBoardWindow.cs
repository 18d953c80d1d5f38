/*
 * Shows a guild's donation and war-contribution leaderboards across four tabs: stars, gems,
 * resources and contribution. Picking a tab stores that tab's list builder in a shared delegate
 * and calls RefreshRankingData. RefreshRankingData either asks the server for the board or, while
 * the cached data is still fresh, runs the builder at once. The server callback parses member
 * stats into a uid-keyed dictionary and four ordered uid lists, then runs whatever builder the
 * delegate holds. Each builder creates up to ten rows, fills the current user's own row, and gives
 * a circular grid the full count plus a handler that rebinds rows by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem;
using J = RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;


namespace RenriVo.GUI.Windows
{
	public class GuildTownLeaderBoardWindow : BaseWindow 
	{
		private const long resourcesDeadline_CheckTime = 1000 * 60 * 60 * 21;		// 밤 9시 체크

		/// <summary>
		/// Signature of the tab list builders that run once ranking data is ready, either from
		/// cache or after a server reply.
		/// </summary>
		private delegate void OnFinishRefreshData();

		[Beebyte.Obfuscator.SkipAttribute]
		public enum TabType
		{
			STAR_RANKING,
			GEM_RANKING,
			RESOURCE_RANKING
		}

		/// <summary>
		/// Argument object with a starting tab, defaulting to stars; Init shown here never reads it
		/// and always opens the star tab.
		/// </summary>
		public class InitArguments
		{
			public TabType tabType = TabType.STAR_RANKING;
		}

		/// <summary>
		/// One guild member's leaderboard entry, built per member by DidOnGuildTownRankinigList and
		/// passed whole to each row component's Init.
		/// </summary>
		public struct GuildTownUserRankingData
		{
			public Player.Guild.GuildUserInfo info;							// 유저 정보
			public int starAmount;											// 별
			public int gemAmount;											// 젬
			public int resourceAmount;										// 목재
			public int contributionAmount;									// 공헌도
			public int dailyStarAmount;										// 일일별 기부량
			public int maxDailyStarAmount;									// 일일별 최대 기부량
			public int usedTicketCount;										// 비상 버튼 사용 횟수
		}

		/// <summary>
		/// Member entries keyed by uid; every row lookup goes through this, so a ranking uid
		/// missing here cannot be shown.
		/// </summary>
		private Dictionary<long, GuildTownUserRankingData> _guildTownUserRankingList = new Dictionary<long, GuildTownUserRankingData>();
		/// <summary>
		/// Uids in star ranking order, so list index i is rank i+1; the gem, resource and
		/// contribution lists below work the same way.
		/// </summary>
		private List<int> _starRankingList = new List<int>();
		private List<int> _gemRankingList = new List<int>();
		private List<int> _resourceRankingList = new List<int>();
		private List<int> _contributionRankingList = new List<int>();

		public GameObject helpButton;

		public UICheckbox starRankingTabButton;
		public UICheckbox gemRankingTabButton;
		public UICheckbox resourceRankingTabButton;
		public UICheckbox contributionRankingTabButton;

		public GameObject starRankingTab;
		public GameObject gemRankingTab;
		public GameObject resourceRankingTab;
		public GameObject contributionRankingTab;

		public GameObject commonRankingListComponent;
		public GameObject myStarRankingListComponent;
		public UICircularGrid userStarRankingListGrid;
		public GameObject myGemRankingListComponent;
		public UICircularGrid userGemRankingListGrid;
		public GameObject myResourceRankingListComponent;
		public UICircularGrid userResourceRankingListGrid;
		/// <summary>
		/// Countdown label on the resource tab, updated each second by RefreshRemaining.
		/// </summary>
		public UILabel remaingLabel;
		/// <summary>
		/// Server timestamp from "ts_resources_deadline"; RefreshRemaining treats zero or less as
		/// having no deadline.
		/// </summary>
		private long _resourcesDeadlineTime;

		public UICircularGrid userContributionRankingListGrid;
		public UILabel guildWarJoinMemberLabel;
		public UILabel guildWarProgressLabel;
		public UITexture guildImage;

		/// <summary>
		/// Builder for the tab now showing; each tab click swaps it before refreshing, so a late
		/// server reply builds only the newest tab.
		/// </summary>
		private OnFinishRefreshData OnFinishRefeshDelegate;

		/// <summary>
		/// Ticks the star checkbox and clears the gem and resource ones, then opens the star tab,
		/// which starts the first data load.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init(windowInitArg);

			starRankingTabButton.isChecked = true;
			gemRankingTabButton.isChecked = false;
			resourceRankingTabButton.isChecked = false;
			OnClickStarRankingButton();
		}

		public override void Close ()
		{
			base.Close();
		}

		/// <summary>
		/// Loads fresh data only when needed and then runs OnFinishRefeshDelegate, either at once
		/// on cached data or later in the server callback.
		/// </summary>
		public void RefreshRankingData()
		{
			// An empty member dictionary or a zero saved timestamp means nothing usable is cached,
			// so the request goes out whatever the time. The timestamp is saved before the request
			// is sent.
			if(_guildTownUserRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime == 0)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
				NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.guildDataManager.myGuildData.guildUid);
			}
			else
			{
				// Time since the last request, checked against the configured caching time; say a
				// 60 value and 45 elapsed keeps the cache, while 61 elapsed requests again.
				long execTime = J.JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime);
				if(execTime > Base.ConfigDataTable.instance.guildRankingListCachingTime)
				{
					Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
					NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.guildDataManager.myGuildData.guildUid);
				}
				else
				{
					// Cache still fresh: build the chosen tab straight from the stored dictionary
					// and lists, with no network call.
					if(OnFinishRefeshDelegate != null)
					{
						OnFinishRefeshDelegate();
					}
				}
			}

			// Runs on every path, even while a request is still pending.
			DeactivateWindowHelp();
		}

		/// <summary>
		/// Server reply for the leaderboard: fills the cache on success, closes every window when
		/// the user is no longer a guild member, and shows an error otherwise.
		/// </summary>
		private void DidOnGuildTownRankinigList(ServerErrorType errorType, object p_object)
		{
			if(errorType == ServerErrorType.NONE)
			{
				Dictionary<string, object> receiveData = p_object as Dictionary<string, object>;

				// All five collections are cleared together so ranking lists and member entries
				// always come from the same reply.
				_guildTownUserRankingList.Clear();
				_gemRankingList.Clear();
				_starRankingList.Clear();
				_resourceRankingList.Clear();
				_contributionRankingList.Clear();

				// Each entry in "members" becomes one GuildTownUserRankingData; a uid seen twice
				// makes Dictionary.Add throw.
				if(receiveData.ContainsKey("members"))
				{
					List<object> listData = receiveData.GetObject("members") as List<object>;
					
					for(int i = 0; i < listData.Count; ++i)
					{
						GuildTownUserRankingData data = new GuildTownUserRankingData();
						
						Dictionary<string, object> userData = listData[i] as Dictionary<string, object>;
						data.info = new Player.Guild.GuildUserInfo();
						data.info.nickName = userData.GetString("nickname");
						data.info.trophy = userData.GetInt("trophy");
						data.info.uid = userData.GetLong("uid");
						data.info.level = userData.GetInt("level");
						data.info.guildStatus = userData.GetString("role");
						
						data.starAmount = userData.GetInt("starDonation");
						data.gemAmount = userData.GetInt("gemDonation");
						data.resourceAmount = userData.GetInt("resourcesDonation");
						data.dailyStarAmount = userData.GetInt("starDonationToday");
						data.contributionAmount = userData.GetInt("contributionScore");
						
						// "useTicketCnt" may be missing, in which case usedTicketCount keeps the
						// struct default of zero.
						if(userData.ContainsKey("useTicketCnt") == true)
						{
							data.usedTicketCount = userData.GetInt("useTicketCnt");
						}
						
						// The daily star cap comes from the league table that GetMyLeagueTable
						// returns for the member's trophy count; the out value is not used.
						Player.Social.LeagueTable leagueTebleData;
						Player.Social.LeagueTable myLeagueTableData = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(data.info.trophy, out leagueTebleData);
						data.maxDailyStarAmount = myLeagueTableData.starLimit;
						
						_guildTownUserRankingList.Add(data.info.uid, data);
					}
				}

				// Each ranking array holds uids, best first, and is converted with Convert.ToInt32
				// into the matching list; a missing key leaves that list empty.
				if(receiveData.ContainsKey("ranking_star") == true)
				{
					List<object> listData = receiveData.GetObject("ranking_star") as List<object>;
					for(int i = 0; i < listData.Count; ++i)
					{
						int uid = System.Convert.ToInt32(listData[i]);
						_starRankingList.Add(uid);
					}
				}
				
				if(receiveData.ContainsKey("ranking_gem") == true)
				{
					List<object> listData = receiveData.GetObject("ranking_gem") as List<object>;
					for(int i = 0; i < listData.Count; ++i)
					{
						int uid = System.Convert.ToInt32(listData[i]);
						_gemRankingList.Add(uid);
					}
				}

				if(receiveData.ContainsKey("ranking_resources") == true)
				{
					List<object> listData = receiveData.GetObject("ranking_resources") as List<object>;
					for(int i = 0; i < listData.Count; ++i)
					{
						int uid = System.Convert.ToInt32(listData[i]);
						_resourceRankingList.Add(uid);
					}
				}

				if(receiveData.ContainsKey("ranking_guild_war_contribution") == true)
				{
					List<object> listData = receiveData.GetObject("ranking_guild_war_contribution") as List<object>;
					for(int i = 0; i < listData.Count; ++i)
					{
						int uid = System.Convert.ToInt32(listData[i]);
						_contributionRankingList.Add(uid);
					}
				}
				// Without this key the previous deadline stays, since the field is not reset on
				// refresh.
				if(receiveData.ContainsKey("ts_resources_deadline") == true)
				{
					_resourcesDeadlineTime = receiveData.GetLong("ts_resources_deadline");
				}
			}
			else if(errorType == ServerErrorType.GuildNotInMember)
			{
				// Hides all four tabs before the message and the window stack pop, so no stale
				// board is left on screen.
				starRankingTab.SetActive(false);
				gemRankingTab.SetActive(false);
				resourceRankingTab.SetActive(false);				
				contributionRankingTab.SetActive(false);
				
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5.0f);
				
				WindowManager.instance.PopAllWindow();
				return;
			}
			else
			{
				// Any other error returns before the builder runs, so the tab keeps whatever rows
				// it already had.
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				return;
			}

			// Reached only on success, so a builder never runs on a half-parsed reply.
			if(OnFinishRefeshDelegate != null)
			{
				OnFinishRefeshDelegate();
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickStarRankingButton()
		{
			// Clicking the tab that is already open does nothing, which avoids a rebuild and a
			// refresh.
			if(starRankingTab.activeSelf == true)
			{
				return;
			}
			
			helpButton.SetActive(true);
			starRankingTab.SetActive(true);
			gemRankingTab.SetActive(false);
			resourceRankingTab.SetActive(false);
			contributionRankingTab.SetActive(false);
			
			// Set before RefreshRankingData, which may run the delegate straight away from cache.
			OnFinishRefeshDelegate = CreateStarRankingList;
			RefreshRankingData();
		}

		/// <summary>
		/// Rebuilds the star tab: clears old rows, fills the user's own row, creates the top rows,
		/// then hands the grid the full count.
		/// </summary>
		private void CreateStarRankingList()
		{
			RenriVoUtility.DeleteChildObject(userStarRankingListGrid.gameObject, true);
			
			if(myStarRankingListComponent != null)
			{
				long userUid = Main.instance.myPlayerDataManager.userId;
				// If the current user has no member entry, this returns before any ranking rows
				// are built, leaving the grid empty.
				if(_guildTownUserRankingList.ContainsKey(userUid) == false)
				{
					return;
				}
				
				GUI.Components.GuildDonationRankingListComponent component = myStarRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				// FindIndex gives -1 when the user is not in the star ranking, so the shown rank
				// is 0; index 4 gives rank 5.
				component.Init(_guildTownUserRankingList[userUid], _starRankingList.FindIndex(FindMyUidIndex)+1, GUI.Components.GuildDonationRankingListComponent.RankType.Star);
			}
			
			// At most ten row objects are created; with 25 ranked members, ten are made and the
			// grid is given 25 as its count.
			int rankingListCount = Mathf.Min(_starRankingList.Count, 10);
			for(int i = 0; i < rankingListCount; ++i)
			{
				GameObject newRankingListComponent = (GameObject)GameObject.Instantiate(commonRankingListComponent);
				GUI.Components.GuildDonationRankingListComponent component = newRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[_starRankingList[i]], (i+1), GUI.Components.GuildDonationRankingListComponent.RankType.Star);
				
				component.transform.parent = userStarRankingListGrid.transform;
				component.transform.localPosition = Vector3.one;
				component.transform.localScale = Vector3.one;
			}

			// The handler has to be in place before ArrangeChildObjects, because the grid calls it
			// to bind rows to their indexes.
			userStarRankingListGrid.onItemChangeHandler = onItemChangeHandlerForStar;
			userStarRankingListGrid.ArrangeChildObjects(_starRankingList.Count, true);
		}

		/// <summary>
		/// Binds a grid row to the star entry at index with rank index+1, and returns false past
		/// the list end so the grid can tell it has no data.
		/// </summary>
		private bool onItemChangeHandlerForStar(GameObject obj, int index)
		{
			GUI.Components.GuildDonationRankingListComponent component = obj.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
			if(index < _starRankingList.Count)
			{			
				component.Init(_guildTownUserRankingList[_starRankingList[index]], (index+1), GUI.Components.GuildDonationRankingListComponent.RankType.Star);
				return true;
			}
			
			return false;
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGemRankingButton()
		{
			if(gemRankingTab.activeSelf == true)
			{
				return;
			}
			
			helpButton.SetActive(true);
			starRankingTab.SetActive(false);
			gemRankingTab.SetActive(true);
			resourceRankingTab.SetActive(false);			
			contributionRankingTab.SetActive(false);

			OnFinishRefeshDelegate = CreateGemRankingList;
			RefreshRankingData();
		}

		/// <summary>
		/// Gem version of CreateStarRankingList: same steps over _gemRankingList with the Gem rank
		/// type.
		/// </summary>
		private void CreateGemRankingList()
		{
			RenriVoUtility.DeleteChildObject(userGemRankingListGrid.gameObject, true);
			
			if(myGemRankingListComponent != null)
			{
				long userUid = Main.instance.myPlayerDataManager.userId;
				if(_guildTownUserRankingList.ContainsKey(userUid) == false)
				{
					return;
				}
				
				GUI.Components.GuildDonationRankingListComponent component = myGemRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[userUid], _gemRankingList.FindIndex(FindMyUidIndex)+1, GUI.Components.GuildDonationRankingListComponent.RankType.Gem);
			}
			
			int rankingListCount = Mathf.Min(_gemRankingList.Count, 10);
			for(int i = 0; i < rankingListCount; ++i)
			{
				GameObject newRankingListComponent = (GameObject)GameObject.Instantiate(commonRankingListComponent);
				GUI.Components.GuildDonationRankingListComponent component = newRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[_gemRankingList[i]], (i+1), GUI.Components.GuildDonationRankingListComponent.RankType.Gem);
				
				component.transform.parent = userGemRankingListGrid.transform;
				component.transform.localPosition = Vector3.one;
				component.transform.localScale = Vector3.one;
			}

			userGemRankingListGrid.onItemChangeHandler = onItemChangeHandlerForGem;
			userGemRankingListGrid.ArrangeChildObjects(_gemRankingList.Count, true);
		}

		private bool onItemChangeHandlerForGem(GameObject obj, int index)
		{
			GUI.Components.GuildDonationRankingListComponent component = obj.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
			if(index < _gemRankingList.Count)
			{			
				component.Init(_guildTownUserRankingList[_gemRankingList[index]], (index+1), GUI.Components.GuildDonationRankingListComponent.RankType.Gem);
				return true;
			}
			
			return false;
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickResourceRankingButton()
		{
			if(resourceRankingTab.activeSelf == true)
			{
				return;
			}
			
			helpButton.SetActive(true);
			starRankingTab.SetActive(false);
			gemRankingTab.SetActive(false);
			resourceRankingTab.SetActive(true);			
			contributionRankingTab.SetActive(false);

			OnFinishRefeshDelegate = CreateResourceRankingList;
			RefreshRankingData();
		}

		/// <summary>
		/// Resource version of CreateStarRankingList, which also starts the deadline countdown.
		/// </summary>
		private void CreateResourceRankingList()
		{
			RenriVoUtility.DeleteChildObject(userResourceRankingListGrid.gameObject, true);
			
			if(myResourceRankingListComponent != null)
			{
				long userUid = Main.instance.myPlayerDataManager.userId;
				if(_guildTownUserRankingList.ContainsKey(userUid) == false)
				{
					return;
				}
				
				GUI.Components.GuildDonationRankingListComponent component = myResourceRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[userUid], _resourceRankingList.FindIndex(FindMyUidIndex)+1, GUI.Components.GuildDonationRankingListComponent.RankType.Resources);
			}
			
			int rankingListCount = Mathf.Min(_resourceRankingList.Count, 10);
			for(int i = 0; i < rankingListCount; ++i)
			{
				GameObject newRankingListComponent = (GameObject)GameObject.Instantiate(commonRankingListComponent);
				GUI.Components.GuildDonationRankingListComponent component = newRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[_resourceRankingList[i]], (i+1), GUI.Components.GuildDonationRankingListComponent.RankType.Resources);
				
				component.transform.parent = userResourceRankingListGrid.transform;
				component.transform.localPosition = Vector3.one;
				component.transform.localScale = Vector3.one;
			}

			userResourceRankingListGrid.onItemChangeHandler = onItemChangeHandlerForResource;
			userResourceRankingListGrid.ArrangeChildObjects(_resourceRankingList.Count, true);

			// Only one repeating countdown runs, however often the tab is rebuilt; it fires at
			// once and then every second.
			if(IsInvoking("RefreshRemaining") == false)
			{
				InvokeRepeating("RefreshRemaining", 0, 1);
			}
		}

		private bool onItemChangeHandlerForResource(GameObject obj, int index)
		{
			GUI.Components.GuildDonationRankingListComponent component = obj.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
			if(index < _resourceRankingList.Count)
			{			
				component.Init(_guildTownUserRankingList[_resourceRankingList[index]], (index+1), GUI.Components.GuildDonationRankingListComponent.RankType.Resources);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Shows the time left before the resource deadline and hides the label when it ends.
		/// </summary>
		public void RefreshRemaining()
		{
			// With no deadline the timer keeps firing but leaves the label unchanged.
			if(_resourcesDeadlineTime > 0)
			{
				long remaining = J.JWWW.instance.serverTimestamp.GetRemainingTime(_resourcesDeadlineTime);
				if(remaining > 0)
				{
					remaingLabel.gameObject.SetActive(true);
					remaingLabel.text = J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining, false);
				}
				else
				{
					remaingLabel.gameObject.SetActive(false);
					// Stops ticking once the deadline has passed; revisiting the resource tab
					// starts it again.
					CancelInvoke ("RefreshRemaining");
				}
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickContributionRankingButton()
		{
			if(contributionRankingTab.activeSelf == true)
			{
				return;
			}
			
			// The contribution tab is the only one that hides the help button.
			helpButton.SetActive(false);
			starRankingTab.SetActive(false);
			gemRankingTab.SetActive(false);
			resourceRankingTab.SetActive(false);			
			contributionRankingTab.SetActive(true);
			
			OnFinishRefeshDelegate = CreateContributionRankingList;
			RefreshRankingData();
		}

		/// <summary>
		/// Rebuilds the contribution tab, including the header labels for member count, the user's
		/// rank, guild war status and guild image.
		/// </summary>
		private void CreateContributionRankingList()
		{
			RenriVoUtility.DeleteChildObject(userContributionRankingListGrid.gameObject, true);

			// Uids with no member entry are gathered first and removed afterwards, so the list is
			// not changed while it is being walked.
			List<int> wrongUidList = new List<int>();
			for(int i = 0; i < _contributionRankingList.Count; ++i)
			{
				if(!_guildTownUserRankingList.ContainsKey(_contributionRankingList[i]))
				{
					wrongUidList.Add(_contributionRankingList[i]);
				}
			}

			for(int i = 0; i < wrongUidList.Count; ++i)
			{
				_contributionRankingList.Remove(wrongUidList[i]);
			}

			// After the pruning, positions match ranks among known members; for [5, 9, 7] with 9
			// unknown, the list becomes [5, 7] and uid 7 shows rank 2.
			int rankingListCount = Mathf.Min(_contributionRankingList.Count, 10);
			for(int i = 0; i < rankingListCount; ++i)
			{
				// Cannot be true after the pruning above; the check just guards the lookup.
				if(!_guildTownUserRankingList.ContainsKey(_contributionRankingList[i])) continue;

				GameObject newRankingListComponent = (GameObject)GameObject.Instantiate(commonRankingListComponent);
				GUI.Components.GuildDonationRankingListComponent component = newRankingListComponent.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
				component.Init(_guildTownUserRankingList[_contributionRankingList[i]], (i+1), GUI.Components.GuildDonationRankingListComponent.RankType.Contribution);
				
				component.transform.parent = userContributionRankingListGrid.transform;
				component.transform.localPosition = Vector3.one;
				component.transform.localScale = Vector3.one;
			}

			// Stays 0 when the current user is not in the pruned list, and that 0 is what the
			// description shows.
			int myRanking = 0;
			for(int i = 0; i < _contributionRankingList.Count; ++i)
			{
				if(_contributionRankingList[i] == Main.instance.myPlayerDataManager.userId)
				{
					myRanking = i+1;
					break;
				}
			}

			guildWarJoinMemberLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownRankingBoard_ContributionDesc), _contributionRankingList.Count, myRanking);

			// A status not listed below leaves warProgress null, which is what the label then
			// gets.
			string warProgress = null;
			switch(Main.instance.guildDataManager.guildWarStatus)
			{
				case Player.Guild.GuildWarStatus.NONE:		warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_None); break;
				case Player.Guild.GuildWarStatus.REGISTER:	warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Register); break;
				case Player.Guild.GuildWarStatus.READY:		warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Ready); break;
				case Player.Guild.GuildWarStatus.WAR1: 		warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_War1); break;
				case Player.Guild.GuildWarStatus.WAR2: 		warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_War2); break;
				case Player.Guild.GuildWarStatus.SCORING: 	warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Scoring); break;
				case Player.Guild.GuildWarStatus.END: 		warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_End); break;
				case Player.Guild.GuildWarStatus.TRUCE: 	warProgress = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_Truce); break;
			}

			guildWarProgressLabel.text = warProgress;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.guildDataManager.myGuildData.guildTextureId);

			userContributionRankingListGrid.onItemChangeHandler = onItemChangeHandlerForContribution;
			userContributionRankingListGrid.ArrangeChildObjects(_contributionRankingList.Count, true);
		}

		private bool onItemChangeHandlerForContribution(GameObject obj, int index)
		{
			GUI.Components.GuildDonationRankingListComponent component = obj.GetComponent<GUI.Components.GuildDonationRankingListComponent>();
			// Unlike the other handlers, this one also checks that the uid has a member entry
			// before binding.
			if(index < _contributionRankingList.Count && _guildTownUserRankingList.ContainsKey(_contributionRankingList[index]))
			{			
				component.Init(_guildTownUserRankingList[_contributionRankingList[index]], (index+1), GUI.Components.GuildDonationRankingListComponent.RankType.Contribution);
				return true;
			}
			
			return false;
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			// The countdown is cancelled before the pop so RefreshRemaining does not keep firing
			// after the window leaves the stack.
			if(IsInvoking("RefreshRemaining"))
			{
				CancelInvoke("RefreshRemaining");
			}
			WindowManager.instance.PopWindow();			
		}

		/// <summary>
		/// Predicate for List.FindIndex: matches the logged-in user's id, turning a ranking list
		/// into the user's own position.
		/// </summary>
		private static bool FindMyUidIndex(int uid)
		{
			if(uid == Main.instance.myPlayerDataManager.userId)
			{
				return true;
			}
			
			return false;
		}
	}
}
