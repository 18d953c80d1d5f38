/*
 * Shows a guild's donation and guild-war contribution rankings in four tabs (star, gem, resource
 * and contribution). Each tab button first stores its list builder in OnFinishRefeshDelegate and
 * then calls RefreshRankingData. That method either asks the server for the leaderboard or reuses
 * the data already held, then runs the stored builder. The server reply fills a uid-keyed member
 * dictionary plus one ordered uid list per ranking. Each builder creates at most ten row objects
 * and lets a circular grid recycle them through an index callback. The resource tab also runs a
 * once-per-second countdown, which the close button cancels.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Player.Guild;

public class GuildTownLeaderBoardWindow : BaseWindow 
{


	/// <summary>
	/// Tab identifiers for star, gem and resource rankings; the contribution tab has no entry here.
	/// </summary>
	public enum TabType
	{
		STAR_RANKING,
		GEM_RANKING,
		RESOURCE_RANKING,
	}

	public class InitArguments
    {
		public TabType tabType;
	}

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
	public UICircularContents userStarRankingListGrid;
	public GameObject myGemRankingListComponent;
	public UICircularContents userGemRankingListGrid;
	public GameObject myResourceRankingListComponent;
	public UICircularContents userResourceRankingListGrid;
	public UILabel remaingLabel;

	public UICircularContents userContributionRankingListGrid;
	public UILabel guildWarJoinMemberLabel;
	public UILabel guildWarProgressLabel;
	public UITexture guildImage;
	
	const long resourcesDeadline_CheckTime = 75600000L;

	/// <summary>
	/// Server timestamp at which resource donation closes. It is replaced only when a reply carries
	/// "ts_resources_deadline", and RefreshRemaining treats 0 or less as no deadline.
	/// </summary>
	long _resourcesDeadlineTime;

	/// <summary>
	/// Every member from the last server reply, keyed by uid. The ranking lists below hold only
	/// uids, and the builders resolve each uid to a row through this dictionary.
	/// </summary>
	private Dictionary<long, GuildTownUserRankingData> _guildTownUserRankingList = new Dictionary<long, GuildTownUserRankingData>();
	/// <summary>
	/// Uids in ranking order, so the entry at position i is rank i + 1. Each list is cleared and
	/// refilled on every server reply.
	/// </summary>
	private List<int> _starRankingList 		= new List<int>();
	private List<int> _gemRankingList 		= new List<int>();
	private List<int> _resourceRankingList 	= new List<int>();
	private List<int> _contributionRankingList 	= new List<int>();

	/// <summary>
	/// One member's profile and donation totals, built per member from the "members" array.
	/// usedTicketCount stays 0 when the reply omits it.
	/// </summary>
	public struct GuildTownUserRankingData
	{
		/// <summary>
		/// 길드원 정보
		/// </summary>
		public Player.Guild.GuildUserInfo info;
		
		/// <summary>
		/// 별 기부량
		/// </summary>
		public int starAmount;
		
		/// <summary>
		/// 젬 기부량
		/// </summary>
		public int gemAmount;
		
		/// <summary>
		/// 자원 기부량
		/// </summary>
		public int resourceAmount;
		
		/// <summary>
		/// 기억공헌도
		/// </summary>
		public int contributionAmount;
		
		/// <summary>
		/// 별 일일 기부량
		/// </summary>
		public int dailyStarAmount;

		/// <summary>
		/// 별 일일 최대 기부량
		/// </summary>
		public int maxDailyStarAmount;

		/// <summary>
		/// 소환권을 사용한 횟수
		/// </summary>
		public int usedTicketCount;
	}

	private delegate void OnFinishRefreshData();

	/// <summary>
	/// The list builder for the tab selected last. It runs after fresh data arrives and also
	/// straight away when cached data is reused, so a tab must assign it before calling
	/// RefreshRankingData.
	/// </summary>
	private OnFinishRefreshData OnFinishRefeshDelegate;

	/// <summary>
	/// Opens on the star tab. OnClickStarRankingButton returns early when starRankingTab is already
	/// active, so the star list is built here only if that tab starts inactive.
	/// </summary>
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		starRankingTabButton.isChecked = true;
		gemRankingTabButton.isChecked = false;
		resourceRankingTabButton.isChecked = false;
		OnClickStarRankingButton();
	}


	public override void Close()
	{
		base.Close();
	}
	
	/// <summary>
	/// Calls the server when this window has no member data yet or the shared connected time is 0.
	/// It also calls the server when the stored time is older than guildRankingListCachingTime. For
	/// example, with a caching time of 300 and an elapsed 120, no request is sent and the current
	/// tab is rebuilt from the held lists.
	/// </summary>
	public void RefreshRankingData()
	{
		// 초기 데이터를 가져오는것이면
		if (_guildTownUserRankingList.Count == 0 || 
		    Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime == 0)
		{
			// The time is recorded before the request goes out, so the caching window starts when
			// the request is sent. Because it lives in the player's basic data, it persists beyond
			// this window instance.
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.guildDataManager.myGuildData.guildUid);
		}
		else
		{
			long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime);
			
			if (duration > ConfigDataTable.instance.guildRankingListCachingTime)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
				NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.guildDataManager.myGuildData.guildUid);
			}
			else
			{
				// The data is fresh enough, so the selected tab is rebuilt straight from the
				// existing dictionary and lists.
				if (OnFinishRefeshDelegate != null)
				{
					OnFinishRefeshDelegate();
				}
			}
		}
		DeactivateWindowHelp();
	}

	// 타운 리더보드 (기부) 리스팅 되면 
	void DidOnGuildTownRankinigList(ServerErrorType errorType, object p_object)
	{
		// On any error the held data is left untouched and no list is rebuilt.
		if (errorType != ServerErrorType.NONE)
		{
			// A player who is no longer a guild member gets every tab hidden, a notice shown for 5
			// seconds and the whole window stack popped.
			if (errorType == ServerErrorType.GuildNotInMember)
			{
				starRankingTab.SetActive(false);
				gemRankingTab.SetActive(false);
				resourceRankingTab.SetActive(false);
				contributionRankingTab.SetActive(false);
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_BanUserMessage), 5f);
				WindowManager.instance.PopAllWindow();
			}
			else
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
			}
			return;
		}

		Dictionary<string, object> data = p_object as Dictionary<string, object>;

		// All five collections are cleared before parsing. A reply that lacks a key therefore
		// leaves that ranking empty rather than holding old data.
		_guildTownUserRankingList.Clear();

		_gemRankingList.Clear();
		_starRankingList.Clear();
		_resourceRankingList.Clear();
		_contributionRankingList.Clear();
		
		if(data.ContainsKey("members"))
		{
			List<object> dataList = data.GetObject("members") as List<object>;
			for(int i = 0; i < dataList.Count; i++)
			{
				GuildTownUserRankingData user 	= new GuildTownUserRankingData();
				Dictionary<string, object> memberInfo = dataList[i] as Dictionary<string, object>;
				user.info 							= new Player.Guild.GuildUserInfo();
				user.info.nickName 					= memberInfo.GetString("nickname");
				user.info.trophy 					= memberInfo.GetInt("trophy");
				user.info.uid 						= memberInfo.GetLong("uid");
				user.info.level 					= memberInfo.GetInt("level");
				user.info.guildStatus 				= memberInfo.GetString("role");
				user.starAmount 					= memberInfo.GetInt("starDonation");
				user.gemAmount 						= memberInfo.GetInt("gemDonation");
				user.resourceAmount 				= memberInfo.GetInt("resourcesDonation");
				user.dailyStarAmount				= memberInfo.GetInt("starDonationToday");
				user.contributionAmount 			= memberInfo.GetInt("contributionScore");

				// The ticket count is read only when present, so older-shaped replies keep the
				// default of 0.
				if (memberInfo.ContainsKey("useTicketCnt"))
				{
					user.usedTicketCount = memberInfo.GetInt("useTicketCnt");
				}

				// The daily star cap comes from the league table for the member's trophy count.
				// The previous-league output is not used.
				Player.Social.LeagueTable tmpPrevLeagaueTable;
				var leagueTable 					= Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(user.info.trophy, out tmpPrevLeagaueTable);
				user.maxDailyStarAmount 			= leagueTable.starLimit;
				
				// Dictionary.Add throws if the same uid appears twice in one reply.
				_guildTownUserRankingList.Add(user.info.uid, user);
			}
		}
		
		// Each ranking array is read in server order. That order is the rank order the builders
		// display.
		if(data.ContainsKey("ranking_star"))
		{
			List<object> dataList = data.GetObject("ranking_star") as List<object>;
			for(int i = 0; i < dataList.Count; i++)
			{
				// Uids are stored as int. Convert.ToInt32 throws OverflowException for a value
				// outside the int range.
				int uid = Convert.ToInt32(dataList[i]);
				_starRankingList.Add(uid);
			}
		}
		
		if(data.ContainsKey("ranking_gem"))
		{
			List<object> dataList = data.GetObject("ranking_gem") as List<object>;
			for(int i = 0; i < dataList.Count; i++)
			{
				int uid = Convert.ToInt32(dataList[i]);
				_gemRankingList.Add(uid);
			}
		}
		
		if(data.ContainsKey("ranking_resources"))
		{
			List<object> dataList = data.GetObject("ranking_resources") as List<object>;
			for(int i = 0; i < dataList.Count; i++)
			{
				int uid = Convert.ToInt32(dataList[i]);
				_resourceRankingList.Add(uid);
			}
		}

		if (data.ContainsKey("ranking_guild_war_contribution"))
		{
			List<object> dataList = data.GetObject("ranking_guild_war_contribution") as List<object>;
			for (int i = 0; i < dataList.Count; i++)
			{
				int uid = Convert.ToInt32(dataList[i]);
				_contributionRankingList.Add(uid);
			}
		}
		
		// When the key is missing, the earlier deadline stays in force.
		if (data.ContainsKey("ts_resources_deadline"))
		{
			_resourcesDeadlineTime = data.GetLong("ts_resources_deadline");
		}

		// The builder runs last, only after every collection has been refilled.
		if(OnFinishRefeshDelegate != null)
		{
			OnFinishRefeshDelegate();
		}
	}

	public void OnClickStarRankingButton()
	{
		// Clicking the tab that is already showing does nothing, which avoids a second refresh and
		// rebuild.
		if (starRankingTab.activeSelf == true)
		{
			return;
		}
		
		helpButton.SetActive(true);
		
		starRankingTab.SetActive(true);
		gemRankingTab.SetActive(false);
		resourceRankingTab.SetActive(false);
		contributionRankingTab.SetActive(false);

		// The builder must be set before RefreshRankingData, because that call can run it
		// synchronously from the held data.
		OnFinishRefeshDelegate = CreateStarRankingList;
		RefreshRankingData();
	}
	
	void CreateStarRankingList()
	{		
		// Rows from the previous build are destroyed before new ones are added.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(userStarRankingListGrid.gameObject, true);

		if (myStarRankingListComponent != null)
		{
			long myUid = Main.instance.myPlayerDataManager.userId;
			
			// When the player's own uid is not among the members, the method returns here, so no
			// list rows are built either.
			if (_guildTownUserRankingList.ContainsKey(myUid) == false)
			{
				return;
			}
			
			GuildDonationRankingListComponent guildDonationRankingListComponent = myStarRankingListComponent.GetComponent<GuildDonationRankingListComponent>();
			// FindIndex returns -1 when the player is unranked, so the rank passed in is 0. A
			// player at index 2 is shown as rank 3.
			guildDonationRankingListComponent.Init(_guildTownUserRankingList[myUid], _starRankingList.FindIndex(FindMyUidIndex) + 1, GuildDonationRankingListComponent.RankType.Star);
		}
		
		// Caps the row objects at ten. With 25 ranked uids, ten rows are created and the grid is
		// told about all 25.
		int maxCount = Mathf.Min(_starRankingList.Count, 10);
		
		for (int i = 0; i < maxCount; i++)
		{
			GameObject newRankingList = (GameObject) Instantiate(commonRankingListComponent);
			GuildDonationRankingListComponent component = newRankingList.GetComponent<GuildDonationRankingListComponent>();
			// Every ranked uid must exist in the member dictionary; otherwise this lookup throws
			// KeyNotFoundException.
			component.Init(_guildTownUserRankingList[_starRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Star);
			component.transform.parent = userStarRankingListGrid.transform;
			component.transform.localPosition = Vector3.one;
			component.transform.localScale = Vector3.one;
		}
		
		// The grid receives the full count and calls this handler to rebind a recycled row to
		// another index.
		userStarRankingListGrid.onItemChangeHandler = OnItemChangeHandlerForStar;
		userStarRankingListGrid.ArrangeChildObjects(_starRankingList.Count);
	}
	
	bool OnItemChangeHandlerForStar(GameObject obj, int index)
	{
		GuildDonationRankingListComponent component = obj.GetComponent<GuildDonationRankingListComponent>();
		// An index past the end returns false and leaves the row unbound.
		if (index < _starRankingList.Count)
		{
			component.Init(_guildTownUserRankingList[_starRankingList[index]], index+1, GuildDonationRankingListComponent.RankType.Star);
			return true;
		}
		
		return false;
	}
	
	public void OnClickGemRankingButton()
	{
		if (gemRankingTab.activeSelf == true)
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
	
	void CreateGemRankingList()
	{
		RenriVo.Base.RenriVoUtility.DeleteChildObject(userGemRankingListGrid.gameObject, true);
		
		if (myGemRankingListComponent != null)
		{
			long myUid = Main.instance.myPlayerDataManager.userId;
			
			if (_guildTownUserRankingList.ContainsKey(myUid) == false)
			{
				return;
			}
			
			GuildDonationRankingListComponent guildDonationRankingListComponent = myGemRankingListComponent.GetComponent<GuildDonationRankingListComponent>();
			guildDonationRankingListComponent.Init(_guildTownUserRankingList[myUid], _gemRankingList.FindIndex(FindMyUidIndex) + 1, GuildDonationRankingListComponent.RankType.Gem);
		}
		
		int maxCount = Mathf.Min(_gemRankingList.Count, 10);

		for (int i = 0; i < maxCount; i++)
		{
			GameObject newRankingList = (GameObject) Instantiate(commonRankingListComponent);
			GuildDonationRankingListComponent component = newRankingList.GetComponent<GuildDonationRankingListComponent>();
			component.Init(_guildTownUserRankingList[_gemRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Gem);
			component.transform.parent = userGemRankingListGrid.transform;
			component.transform.localPosition = Vector3.one;
			component.transform.localScale = Vector3.one;
		}
		
		userGemRankingListGrid.onItemChangeHandler = OnItemChangeHandlerForGem;
		userGemRankingListGrid.ArrangeChildObjects(_gemRankingList.Count);
	}
	
	bool OnItemChangeHandlerForGem(GameObject obj, int index)
	{
		GuildDonationRankingListComponent component = obj.GetComponent<GuildDonationRankingListComponent>();
		if (index < _gemRankingList.Count)
		{
			component.Init(_guildTownUserRankingList[_gemRankingList[index]], index+1, GuildDonationRankingListComponent.RankType.Gem);
			return true;
		}
		
		return false;
	}

	public void OnClickResourceRankingButton()
	{
		if (resourceRankingTab.activeSelf == true)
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
	
	void CreateResourceRankingList()
	{
		RenriVo.Base.RenriVoUtility.DeleteChildObject(userResourceRankingListGrid.gameObject, true);
		
		if (myResourceRankingListComponent != null)
		{
			long myUid = Main.instance.myPlayerDataManager.userId;
			
			if (_guildTownUserRankingList.ContainsKey(myUid) == false)
			{
				return;
			}
			
			GuildDonationRankingListComponent guildDonationRankingListComponent = myResourceRankingListComponent.GetComponent<GuildDonationRankingListComponent>();
			guildDonationRankingListComponent.Init(_guildTownUserRankingList[myUid], _resourceRankingList.FindIndex(FindMyUidIndex) + 1, GuildDonationRankingListComponent.RankType.Resources);
		}
		
		int maxCount = Mathf.Min(_resourceRankingList.Count, 10);

		for (int i = 0; i < maxCount; i++)
		{
			GameObject newRankingList = (GameObject) Instantiate(commonRankingListComponent);
			GuildDonationRankingListComponent component = newRankingList.GetComponent<GuildDonationRankingListComponent>();
			component.Init(_guildTownUserRankingList[_resourceRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Resources);
			component.transform.parent = userResourceRankingListGrid.transform;
			component.transform.localPosition = Vector3.one;
			component.transform.localScale = Vector3.one;
		}

		userResourceRankingListGrid.onItemChangeHandler = OnItemChangeHandlerForResource;
		userResourceRankingListGrid.ArrangeChildObjects(_resourceRankingList.Count);
		
		// The countdown is started only once, so switching back to this tab does not stack
		// repeating invokes.
		if (IsInvoking("RefreshRemaining") == false)
		{
			InvokeRepeating("RefreshRemaining", 0, 1f);
		}
	}
	
	bool OnItemChangeHandlerForResource(GameObject obj, int index)
	{
		GuildDonationRankingListComponent component = obj.GetComponent<GuildDonationRankingListComponent>();
		if (index < _resourceRankingList.Count)
		{
			component.Init(_guildTownUserRankingList[_resourceRankingList[index]], index+1, GuildDonationRankingListComponent.RankType.Resources);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Runs every second while invoked. It shows the time left until the resource deadline and
	/// stops itself once that time has run out.
	/// </summary>
	public void RefreshRemaining()
	{
		// With no deadline known, the label is left as it is and the invoke keeps running.
		if (_resourcesDeadlineTime > 0)
		{
			long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_resourcesDeadlineTime);
			
			if (remainTime > 0)
			{
				remaingLabel.gameObject.SetActive(true);
				
				remaingLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);
			}
			else
			{
				remaingLabel.gameObject.SetActive(false);
				
				// Cancelling here stops the per-second calls once the countdown has reached zero.
				CancelInvoke("RefreshRemaining");
			}
		}
	}

	public void OnClickContributionRankingButton()
	{
		if (contributionRankingTab.activeSelf == true)
		{
			return;
		}

		// Unlike the other three tabs, the contribution tab hides the help button.
		helpButton.SetActive(false);
		
		starRankingTab.SetActive(false);
		gemRankingTab.SetActive(false);
		resourceRankingTab.SetActive(false);
		contributionRankingTab.SetActive(true);

		OnFinishRefeshDelegate = CreateContributionRankingList;
		RefreshRankingData();
	}
	
	/// <summary>
	/// Removes ranked uids that are not current members before building anything, so a departed
	/// member never reaches a dictionary lookup. Builds up to ten rows and fills the summary labels
	/// from the cleaned list.
	/// </summary>
	void CreateContributionRankingList()
	{
		// 멤버에서 빠진 사람은 랭킹에서 뺀다.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(userContributionRankingListGrid.gameObject, true);

		// Despite its name, this list collects uids rather than positions. Removal happens after
		// the scan so the list is not changed while it is being iterated.
		var delIndexList = new List<int>();

		for (int i = 0; i < _contributionRankingList.Count; i++)
		{
			if (_guildTownUserRankingList.ContainsKey(_contributionRankingList[i]) == false)
			{
				delIndexList.Add(_contributionRankingList[i]);
			}
		}

		// Ranks close up after removal. For [5, 9, 7] with uid 9 gone, the list becomes [5, 7] and
		// uid 7 is shown as rank 2.
		for (int i = 0; i < delIndexList.Count; i++)
		{
			_contributionRankingList.Remove(delIndexList[i]);
		}

		int maxCount = Mathf.Min(_contributionRankingList.Count, 10);
		
		for (int i = 0; i < maxCount; i++)
		{
			if (_guildTownUserRankingList.ContainsKey(_contributionRankingList[i]) == false)
			{
				continue;
			}

			GameObject newRankingList = (GameObject) Instantiate(commonRankingListComponent);
			GuildDonationRankingListComponent component = newRankingList.GetComponent<GuildDonationRankingListComponent>();
			component.Init(_guildTownUserRankingList[_contributionRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Contribution);
			component.transform.parent = userContributionRankingListGrid.transform;
			component.transform.localPosition = Vector3.one;
			component.transform.localScale = Vector3.one;
		}

		// Stays 0 when the player is not in the cleaned ranking.
		int myRank = 0;

		for (int i = 0; i < _contributionRankingList.Count; i++)
		{
			if (_contributionRankingList[i] == Main.instance.myPlayerDataManager.userId)
			{
				myRank = i + 1;
				break;
			}
		}

		// The description receives the number of ranked members and the player's rank, which is 0
		// if unranked.
		guildWarJoinMemberLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownRankingBoard_ContributionDesc), _contributionRankingList.Count, myRank);
		string guildWarProgressStr = null;
		// Maps the guild-war phase to its label text. A status without a case here leaves the
		// label text null.
		switch(Main.instance.guildDataManager.guildWarStatus)
		{
		case GuildWarStatus.NONE:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None);
			break;
		case GuildWarStatus.REGISTER:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register);
			break;
		case GuildWarStatus.READY:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready);
			break;
		case GuildWarStatus.WAR1:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1);
			break;
		case GuildWarStatus.WAR2:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2);
			break;
		case GuildWarStatus.SCORING:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring);
			break;
		case GuildWarStatus.END:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End);
			break;
		case GuildWarStatus.TRUCE:
			guildWarProgressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce);
			break;
			
		}

		guildWarProgressLabel.text = guildWarProgressStr;

		// Draws the guild emblem from the guild's texture id into guildImage.
		Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.guildDataManager.myGuildData.guildTextureId);

		userContributionRankingListGrid.onItemChangeHandler = OnItemChangeHandlerForContribution;
		// Like the other tabs, this one arranges with the list length.
		userContributionRankingListGrid.ArrangeChildObjects(_contributionRankingList.Count);
	}

	bool OnItemChangeHandlerForContribution(GameObject obj, int index)
	{
		GuildDonationRankingListComponent component = obj.GetComponent<GuildDonationRankingListComponent>();
		
		if (index < _contributionRankingList.Count)
		{
			long uid = (long)_contributionRankingList[index];

			// Rebinding a row checks membership again and returns false for a uid without a member
			// entry.
			if (_guildTownUserRankingList.ContainsKey(uid))
			{
				component.Init(_guildTownUserRankingList[uid], index + 1, GuildDonationRankingListComponent.RankType.Contribution);
				return true;
			}
		}
		
		return false;
	}

	private void OnClickCloseButton()
	{
		// The countdown started by the resource tab is cancelled before the window is popped.
		if (IsInvoking("RefreshRemaining"))
		{
			CancelInvoke("RefreshRemaining");
		}

		WindowManager.instance.PopWindow(null);
	}
	
	/// <summary>
	/// A FindIndex predicate that matches the stored int uid against the player's long userId; the
	/// int is widened to long before comparing.
	/// </summary>
	static bool FindMyUidIndex(int uid)
	{
		if (uid == Main.instance.myPlayerDataManager.userId)
		{
			return true;
		}
		
		return false;
	}
}
