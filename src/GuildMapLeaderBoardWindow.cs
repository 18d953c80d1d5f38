/*
 * Runs a two-tab leaderboard panel. One tab ranks guilds in the guild war. The other ranks members
 * of the player's guild by war contribution and shows the war's progress. Each tab either sends a
 * server request or rebuilds its rows from lists kept in this component, depending on how long ago
 * the last request, recorded on the player's basic data, was made compared with a configured
 * caching time. Server callbacks parse the reply dictionaries into the private fields and then
 * call the matching Create method, which instantiates up to ten row prefabs under a circular grid
 * and installs a handler that fills rows by index.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Guild;
using RenriVo.Base;


public class GuildMapLeaderBoardWindow : MonoBehaviour {

	public GameObject guildWarRankingTab;
	public GameObject guildWarRankingComponent;
	public GameObject myGuildWarRankingListComponent;
	public UICircularContents guildWarRankingGrid;
	public UICheckbox guildWarRankingTabButton;
	
	public GameObject guildWarContributionTab;
	public GameObject guildContributionComponent;
	public UICircularContents userContributionRankingListGrid;

	public UILabel guildWarJoinMemberLabel;
	public UILabel guildWarProgressLabel;
	public UITexture guildImage;
	public UICheckbox guildWarContributionTabButton;

	/// <summary>
	/// Member details keyed by user uid, filled only by DidOnGuildTownRankinigList; the
	/// contribution tab looks each ranked id up here to build its row.
	/// </summary>
	Dictionary<long, GuildTownLeaderBoardWindow.GuildTownUserRankingData> _guildTownUserRankingList = new Dictionary<long, GuildTownLeaderBoardWindow.GuildTownUserRankingData>();
	/// <summary>
	/// Guild war entries in the order they were parsed; the player's own guild goes to the separate
	/// fixed row and is not added here.
	/// </summary>
	List<GuildInfo> _guildRankingList = new List<GuildInfo>();
	/// <summary>
	/// Member ids in contribution order, so position ii is shown as rank ii + 1; they are ints
	/// while the member keys are longs, so lookups widen them.
	/// </summary>
	List<int> _contributionRankingList = new List<int>();
	
	/// <summary>
	/// The contribution tab button returns early when its tab is already active, so this refresh
	/// only takes effect when the panel is enabled with the ranking tab showing.
	/// </summary>
	public void OnEnable()
	{
		//길드 기여도 랭킹 refresh
		OnClickContributionRankingButton();
	}
	
	public void OnClickGuildWarRankingTabButton()
	{
		// Returning early stops repeated clicks on the open tab from sending requests or
		// rebuilding the list again.
		if(guildWarRankingTab.activeSelf == true)
		{
			return;
		}
		
		guildWarRankingTab.SetActive(true);
		guildWarContributionTab.SetActive(false);
		
		guildWarRankingTabButton.isChecked	= true;
		guildWarContributionTabButton.isChecked = false;

		// A connected time of zero means no reply has been recorded yet; otherwise cached data is
		// reused until the elapsed duration exceeds the caching time, e.g. caching time 300 and
		// duration 120 rebuilds from _guildRankingList without a request.
		if(Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime == 0)
		{
			NetworkManager.instance.RequestGuildWarLeaderBoard(callbackGuildWarRankingList);
		}
		else
		{
			long diffTime = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime);
			if(diffTime > ConfigDataTable.instance.guildRankingListCachingTime)
			{
				NetworkManager.instance.RequestGuildWarLeaderBoard(callbackGuildWarRankingList);
			}
			else
			{
				CreateGuildWarRankingList();
			}
		}
	}
	
	/// <summary>
	/// The time is stamped only here, after a reply is parsed, so until one arrives every click on
	/// the tab sends another request.
	/// </summary>
	public void callbackGuildWarRankingList(ServerErrorType errorType, object p_object)
	{
		_guildRankingList.Clear();
		Dictionary<string, object> recivedData	= p_object as Dictionary<string, object>;
		
		// The own-guild row is filled only when the player has a guild (uid above zero) and the
		// reply holds "my_rank"; name and symbol come from local data, rank and score from the
		// reply.
		if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 &&
			recivedData.ContainsKey("my_rank"))
		{
			Dictionary<string, object> myRanking	= recivedData.GetObject("my_rank") as Dictionary<string, object>;
			GuildInfo info							= new GuildInfo();
			info.guildName							= Main.instance.myPlayerDataManager.playerData.basicData.guildName;
			info.guildTextureId						= Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
			info.rank								= myRanking.GetInt("num");
			info.totalTrophy						= myRanking.GetInt("score");
			info.guildUid							= Main.instance.myPlayerDataManager.playerData.basicData.guildUid;

			GuildRankingListComponent com			= myGuildWarRankingListComponent.GetComponent<GuildRankingListComponent>();
			com.Init(info);
		}

		if(recivedData.ContainsKey("top"))
		{
			List<object> rankingList = recivedData.GetObject("top") as List<object>;
			
			for(int ii = 0; ii < rankingList.Count; ++ii)
			{
				Dictionary<string, object> rank = rankingList[ii] as Dictionary<string, object>;
				
				GuildInfo info = new GuildInfo();
				
				// Entries without a "name" key are skipped, so list positions can differ from
				// reply positions; each row still shows the rank taken from its own "num".
				if(rank.ContainsKey("name") == true)
				{
					info.guildName			= rank.GetString("name");
					info.rank				= rank.GetInt("num");
					info.guildUid			= rank.GetInt("uid");
					info.totalTrophy		= rank.GetInt("score");
					info.guildTextureId		= rank.GetString("symbol");

					_guildRankingList.Add(info);
				}
			}
		}
		
		// Stamping the current server time here starts the caching window checked in
		// OnClickGuildWarRankingTabButton.
		Main.instance.myPlayerDataManager.playerData.basicData.SetGuildRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
		CreateGuildWarRankingList();
	}
	
	void CreateGuildWarRankingList()
	{
		// Earlier rows are removed first so a rebuild replaces the list instead of appending to
		// it.
		guildWarRankingGrid.gameObject.DeleteChildObject(true);
		
		// At most ten rows are instantiated; with 25 guilds, rows for indexes 0 to 9 are created
		// and later entries are left to the item change handler, which indexes the full list.
		int maxLimit = Mathf.Min(_guildRankingList.Count, 10);
		for(int ii = 0; ii < maxLimit; ++ii)
		{
			GameObject obj						= Instantiate(guildWarRankingComponent) as GameObject;
			GuildRankingListComponent com		= obj.GetComponent<GuildRankingListComponent>();
			com.Init(_guildRankingList[ii]);
			com.transform.parent				= guildWarRankingGrid.transform;
			com.transform.localPosition			= Vector3.zero;
			com.transform.localScale			= Vector3.one;
		}
		
		guildWarRankingGrid.onItemChangeHandler	= onItemChangeHandlerForGuildWar;
		guildWarRankingGrid.ArrangeChildObjects(0);
	}
	
	/// <summary>
	/// Fills the recycled row and returns true when the index falls inside _guildRankingList; past
	/// the end it returns false and leaves the row untouched.
	/// </summary>
	bool onItemChangeHandlerForGuildWar(GameObject obj, int index)
	{
		GuildRankingListComponent com	= obj.GetComponent<GuildRankingListComponent>();
		
		if(index < _guildRankingList.Count)
		{
			com.Init(_guildRankingList[index]);
			return true;
		}
		
		return false;
	}


	public void OnClickContributionRankingButton()
	{
		// Same guard as the war tab, which also keeps RefreshRankingData from running while this
		// tab is already showing.
		if(guildWarContributionTab.activeSelf == true)
		{
			return;
		}
		
		guildWarRankingTab.SetActive(false);
		guildWarContributionTab.SetActive(true);
		
		guildWarRankingTabButton.isChecked		= false;
		guildWarContributionTabButton.isChecked	= true;

		RefreshRankingData();
	}

	void CreateContributionRankingList()
	{
		userContributionRankingListGrid.gameObject.DeleteChildObject(true);
		
		// Capped at ten rows like the war tab; the rank passed to each row is its position plus
		// one.
		int maxLimit = Mathf.Min(_contributionRankingList.Count, 10);
		for(int ii = 0; ii < maxLimit; ++ii)
		{
			GameObject obj								= Instantiate(guildContributionComponent) as GameObject;
			GuildDonationRankingListComponent com		= obj.GetComponent<GuildDonationRankingListComponent>();
			if(_guildTownUserRankingList.ContainsKey(_contributionRankingList[ii]) == true)
			{
				com.Init(_guildTownUserRankingList[_contributionRankingList[ii]], ii + 1, GuildDonationRankingListComponent.RankType.Contribution);
			}
			com.transform.parent						= userContributionRankingListGrid.transform;
			com.transform.localPosition					= Vector3.one;
			com.transform.localScale					= Vector3.one;
			
		}
		
		// Stays 0 when the player's userId is absent; for ids [7, 42, 9] and userId 42 the loop
		// gives 2, and the label formats count 3 and rank 2.
		int myRanking				= 0;

		for(int ii = 0; ii < _contributionRankingList.Count; ++ii)
		{
			if(_contributionRankingList[ii] == Main.instance.myPlayerDataManager.userId)
			{
				myRanking			= ii + 1;
				break;
			}
			
		}
		
		guildWarJoinMemberLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownRankingBoard_ContributionDesc), _contributionRankingList.Count, myRanking);
		
		string progressString	= null;
		// A status outside the eight listed cases leaves progressString null, and that null is
		// what the label receives.
		switch(Main.instance.myPlayerDataManager.guildWarStatus)
		{
		case GuildWarStatus.NONE:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None);
			break;
		case GuildWarStatus.REGISTER:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register);
			break;
		case GuildWarStatus.READY:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready);
			break;
		case GuildWarStatus.WAR1:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1);
			break;
		case GuildWarStatus.WAR2:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2);
			break;
		case GuildWarStatus.SCORING:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring);
			break;
		case GuildWarStatus.END:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End);
			break;
		case GuildWarStatus.TRUCE:
			progressString	= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce);
			break;
		}

		guildWarProgressLabel.text = progressString;
		// The emblem comes from the player's own guild symbol, not from the reply.
		Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);

		userContributionRankingListGrid.onItemChangeHandler					= onItemChangeHandlerForContribution;
		// The contribution grid receives the full list count, whereas the war grid is arranged
		// with 0.
		userContributionRankingListGrid.ArrangeChildObjects(_contributionRankingList.Count);
	}
	
	bool onItemChangeHandlerForContribution(GameObject obj, int index)
	{
		GuildDonationRankingListComponent com	= obj.GetComponent<GuildDonationRankingListComponent>();
		
		if(index < _contributionRankingList.Count)
		{
			// A ranked id that is not among the members leaves the row uninitialised, as in the
			// initial rows.
			if(_guildTownUserRankingList.ContainsKey(_contributionRankingList[index]) == true)
			{
				com.Init(_guildTownUserRankingList[_contributionRankingList[index]], index + 1, GuildDonationRankingListComponent.RankType.Contribution);
			}
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Requests fresh data when no member entries are held or no request time is recorded;
	/// otherwise it rebuilds from cache until the caching time is exceeded.
	/// </summary>
	public void RefreshRankingData()
	{
		if(_guildTownUserRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime == 0)
		{
			// The time is stamped before sending, so the caching window starts at the request
			// rather than at the reply.
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
		}
		else
		{
			long diffTime		= JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildTownDonationRankingConnectedTime);
			if(diffTime > ConfigDataTable.instance.guildRankingListCachingTime)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetGuildTownDonationRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
				NetworkManager.instance.RequestGuildTownLeaderBoard(DidOnGuildTownRankinigList, Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
			}
			else
			{
				CreateContributionRankingList();
			}
		}
	}
	/// <summary>
	/// Both lists are cleared before parsing, so each reply replaces the earlier data instead of
	/// merging with it; members are parsed first, then ranked ids, then the rows are rebuilt.
	/// </summary>
	void DidOnGuildTownRankinigList(ServerErrorType errorType, object p_object)
	{
		Dictionary<string, object> recivedData		= p_object as Dictionary<string, object>;
		_guildTownUserRankingList.Clear();
		_contributionRankingList.Clear();

		if(recivedData.ContainsKey("members") == true)
		{
			List<object> membersRanking				= recivedData.GetObject("members") as List<object>;
			
			for(int ii = 0; ii < membersRanking.Count; ++ii)
			{
				GuildTownLeaderBoardWindow.GuildTownUserRankingData userInfo;
				userInfo	= new GuildTownLeaderBoardWindow.GuildTownUserRankingData();

				
				Dictionary<string, object> rank		= membersRanking[ii] as Dictionary<string, object>;
				
				
				userInfo.info						= new GuildUserInfo();
				userInfo.info.nickName				= rank.GetString("nickname");
				userInfo.info.trophy				= rank.GetInt("trophy");
				userInfo.info.uid					= rank.GetLong("uid");
				userInfo.info.level					= rank.GetInt("level");
				userInfo.info.guildStatus			= rank.GetString("role");
				
				userInfo.starAmount					= rank.GetInt("starDonation");	
				userInfo.gemAmount					= rank.GetInt("gemDonation");
				userInfo.resourceAmount				= rank.GetInt("resourcesDonation");

				userInfo.dailyStarAmount			= rank.GetInt("starDonationToday");
				userInfo.contributionAmount			= rank.GetInt("contributionScore");

				// GetMyLeagueTable is chosen by this member's trophy count; only the starLimit of
				// its returned table is used, and the out table is ignored.
				Player.Social.LeagueTable table		= null;

				Player.Social.LeagueTable myLeagueTable		= Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(userInfo.info.trophy, out table);
				userInfo.maxDailyStarAmount			= myLeagueTable.starLimit;

				// Dictionary.Add throws ArgumentException if the reply lists the same uid twice.
				_guildTownUserRankingList.Add(userInfo.info.uid, userInfo);
			}
		}
		
		if(recivedData.ContainsKey("ranking_guild_war_contribution") == true)
		{
			List<object> contributionRankingList		= recivedData.GetObject("ranking_guild_war_contribution") as List<object>;
			
			for(int ii = 0; ii < contributionRankingList.Count; ++ii)
			{
				// Convert.ToInt32 accepts boxed numbers or numeric strings, and throws
				// OverflowException for values outside the int range.
				int rank	= System.Convert.ToInt32(contributionRankingList[ii]);
				_contributionRankingList.Add(rank);
			}
		}

		CreateContributionRankingList();
	}
	
	/// <summary>
	/// Deactivation keeps the cached lists, so reopening the panel reuses them while the caching
	/// time has not passed.
	/// </summary>
	public void OnClickCloseButton()
	{
		gameObject.SetActive(false);
	}
}
