/*
 * Shows one guild's details and member list, either by asking the server for them or by reusing
 * the last fetched copy. Init stores the guild uid, hides the content and calls RefreshGuildInfo.
 * RefreshGuildInfo either sends a request, whose callback DidOnRequestGuildInfo parses the reply
 * into GuildInfo and records the fetch time, or goes straight to CreateGuildInfoList.
 * CreateGuildInfoList fills the labels, creates one row per member and then shows the content. The
 * join and visit buttons start server requests; their callbacks update the player's guild data or
 * switch to the guild game mode.
 */
using UnityEngine;
using System.Collections;
using LocalizationSystem;
using System.Collections.Generic;
using System.Linq;
using Player;
using Player.Guild;
using Player.Social;
using RenriVo.Base;
using System;

public class GuildInfoWindow : BaseWindow
{
	public GameObject InfoUI;
	public UILabel guildRank;
	public UILabel guildName;
	public UILabel guildScore;
	public UILabel guildTotalUser;
	public UILabel guildType;
	public UILabel guildRequiredTrophy;
	public UILabel guildDetailDesc;
	public UITexture guildIconImage;	
	public GameObject editButton;
	public GameObject joinButton;
	public GameObject leaveButton;
	public GameObject joinUserListComponent;
	public UIGrid guildJoinUserListGrid;

	public UIGrid guildInfoTabButtonGrid;

	GuildInfo  _guildInfo;
	private List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();
	private long _guildUid;

	/// <summary>
	/// Server time of the last successful fetch, and zero when there is none; Init does not reset
	/// it. DidEditGuildComplete sets it back to zero to force a new request.
	/// </summary>
	public long _guildInfoConnectedTime;
	/// <summary>
	/// Uid of the guild whose data sits in _guildInfo, taken from the response. Together with a
	/// zero fetch time, the first refresh always goes to the server.
	/// </summary>
	public long _lastConnectedGuildUid = -1;

	#region BaseWindow

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// windowInitArg must be a boxed long; unboxing a boxed int, for example, throws
		// InvalidCastException.
		_guildUid = (long)windowInitArg;

		// The content stays hidden until CreateGuildInfoList has filled it.
		if(InfoUI.activeSelf){
			InfoUI.SetActive(false);
		}

		RefreshGuildInfo();
	}

	public override void Close() {
		base.Close ();
	}

	#endregion

	public void RefreshGuildInfo() {
		
		// Rows from an earlier refresh are removed first, so refreshing does not add a second set
		// of member rows.
		RenriVoUtility.DeleteChildObject(guildJoinUserListGrid.gameObject);

		// A request is made when nothing has been fetched yet or when the cached data belongs to a
		// different guild.
		if( _guildInfoConnectedTime == 0 || _lastConnectedGuildUid != _guildUid )
		{
			NetworkManager.instance.RequestGuildInfo(_guildUid,  new JWWW.DelegateCallbackDictionary(DidOnRequestGuildInfo), false);

		}else{

			long intervalTime = JWWW.instance.serverTimestamp.GetDuration(_guildInfoConnectedTime);

			// Cached data is reused only while it is no older than the configured caching time.
			// For example, with a limit of 60, an elapsed time of 30 reuses _guildInfo and 61
			// fetches again.
			if(intervalTime > ConfigDataTable.instance.guildInfoCachingTime)
			{
				NetworkManager.instance.RequestGuildInfo(_guildUid,  new JWWW.DelegateCallbackDictionary(DidOnRequestGuildInfo), false);
			}else
			{
				CreateGuildInfoList();
			}
		}
	}

	public void DidOnRequestGuildInfo( ServerErrorType errorType, object data ) {
		
		// On error, a message is shown and the previous data and visibility stay as they were.
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}
		
		if (data == null)
		{
			return;
		}

		Dictionary<string, object> dic = data as Dictionary<string, object>;

		GuildInfo info = new GuildInfo();
		
		info.DeserializeGuildInfo(dic);

		_guildInfo = info;

		// The uid comes from the response, not from _guildUid. If the reply has no "uid" key,
		// guildUid stays 0, so the next refresh fetches again.
		_lastConnectedGuildUid = _guildInfo.guildUid;
		
		_guildInfoConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		CreateGuildInfoList();
	}

	public void CreateGuildInfoList()
	{
		SetGuildDesc ();
		
		// The member list is shared by reference with _guildInfo, not copied.
		_guildUserInfoList = _guildInfo.memberList;
		for(int i = 0 ; i < _guildUserInfoList.Count ; i++){
			
			GameObject obj = Instantiate(joinUserListComponent) as GameObject;
			
			GuildJoinUserListComponent component = obj.GetComponent<GuildJoinUserListComponent>();

			component.Init(_guildUserInfoList[i]);

			component.transform.parent = guildJoinUserListGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one;
		}
		
		if(guildInfoTabButtonGrid != null){
			guildInfoTabButtonGrid.repositionNow = true;
		}	
		
		guildJoinUserListGrid.repositionNow = true;

		// The grid repositions on a later frame, so the scroll reset waits a frame in RefreshList.
		// The grid's parent must carry a UIDraggablePanel.
		StartCoroutine(RefreshList(guildJoinUserListGrid.transform.parent));
	
		if(InfoUI.activeSelf == false){
			InfoUI.SetActive(true);
		}
	}

	private void SetGuildDesc()
	{
		guildRank.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_RankText) ,_guildInfo.guildRank);

		guildName.text = _guildInfo.guildName;

		SetDetailGuildDesc(guildDetailDesc, _guildInfo.guildDesc);

		guildRequiredTrophy.text = _guildInfo.requiredTrophy.ToString();

		if(_guildInfo.guildType == GuildType.PUBLIC)
		{
			guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
		}
		else
		{
			guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
		}

		// Guild capacity is written as 50, the same number the join check below uses.
		guildTotalUser.text = _guildInfo.memberCount + "/" + 50;

		guildScore.text = _guildInfo.totalTrophy.ToString();
		
		guildIconImage.mainTexture = _guildInfo.guildSymbolTexture;
		
		// Outside the guild game modes, if the player's guild hall is not repaired, only Join is
		// shown; pressing it then shows the error message in OnClickJoinButton.
		if( (Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT) && Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
		{
			leaveButton.SetActive(false);
			editButton.SetActive(false);
			
			joinButton.SetActive(true);
		}else{
			
			// A guildUid above zero means the player already belongs to a guild. All buttons are
			// hidden, then Leave is shown for the player's own guild and Edit is added only for
			// its master.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0){
				
				joinButton.SetActive(false);
				editButton.SetActive(false);
				leaveButton.SetActive(false);
				
				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _guildUid)
				{
					leaveButton.SetActive(true);
					
					if(Main.instance.myPlayerDataManager.playerData.basicData.isMaster ){
						
						editButton.SetActive(true);
					}
				}
				
			}else{
				
				leaveButton.SetActive(false);
				editButton.SetActive(false);
				
				joinButton.SetActive(true);
				
				// A player without a guild cannot join a full guild (50 of 50) or a private one.
				if(_guildInfo.memberCount == 50 || _guildInfo.guildType == GuildType.PRIVATE)
				{
					joinButton.SetActive(false);
				}
			}
		}
	}

	private void SetDetailGuildDesc(UILabel desclabel, string descText)
	{
		string result = descText;

		// A null or empty description is replaced by the localized default text.
		if(string.IsNullOrEmpty(descText)){
			result = LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_GuildDefaultDesc);
		}

		desclabel.text = result;
	}


	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	public void OnClickEditButton()
	{
		EditGuildWindow.InitArguments editGuildWindow = new EditGuildWindow.InitArguments();
		editGuildWindow.editCompleteCallback  = DidEditGuildComplete;
		
		
		WindowManager.instance.PushWindow<EditGuildWindow>(editGuildWindow);
	}

	public void DidEditGuildComplete() {

		// Setting the timestamp to zero makes RefreshGuildInfo take the network branch, so the
		// edited values are shown.
		_guildInfoConnectedTime = 0;
		RefreshGuildInfo ();
	}

	public void OnClickJoinButton()
	{
		// Joining requires a repaired guild hall; otherwise a system message is shown and no
		// request is sent.
		if(Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoin_Error),5);
			return;
		}

		NetworkManager.instance.RequestGuildJoin( _guildUid,  new JWWW.DelegateCallbackObjectData(DidOnRequestGuildJoin));

	}

	public void DidOnRequestGuildJoin( ServerErrorType errorType, object data ){
		
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}
		
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		if( playerData != null )
		{
			// The name and symbol of the displayed guild are copied into the player's data, so the
			// guild hall mark can be rebuilt without another fetch.
			playerData.basicData.guildName = _guildInfo.guildName;
			playerData.basicData.guildSymbol = _guildInfo.guildTextureId;
			
			if( playerData.bgData.cachedGuildHall != null )
			{
				playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
			}
		}
		// Clearing both ranking timestamps makes those lists reload, since the player's guild has
		// changed.
		Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
		Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
		
		BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
		if ( buildHud != null ) {
			buildHud.SetGuildWarIcon(true);
		}
		
		// Every window, this one included, is closed before the guild window opens in its
		// new-member state.
		WindowManager.instance.PopAllWindow();
		
		GuildJoinUserWindow.InitArguments args = new GuildJoinUserWindow.InitArguments();
		args.isNew = true;
		args.setFirstTab = true;
		WindowManager.instance.PushWindow<GuildJoinUserWindow>(args);
	}

	public void OnClickLeaveButton()
	{
	}

	void OnClickVisitButton()
	{
		StartCoroutine(MoveToGuildTown());
	}

	IEnumerator MoveToGuildTown()
	{
		// Steps run in order: wait for the loading HUD, clear timers, sync the action log, then
		// RequestGuildTownData sends the visit request. ResponseGuildTownVisit passes the reply to
		// Exit with the GUILD mode.
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));
		TimerManager.instance.Clear();
		
		Main.instance.myPlayerDataManager.SyncActionLogData(RequestGuildTownData, true, false, true);
	}

	void RequestGuildTownData(JWWW.WWWItem item)
	{
		NetworkManager.instance.RequestGuildTownVisit(_guildUid, GuildTownType.TOWN, ResponseGuildTownVisit);
	}

	void ResponseGuildTownVisit(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}		
		if( Main.instance.currentController != null)
		{
			Main.instance.currentController.Exit( Main.GameModeType.GUILD,  data );
		}
		
	}

	public IEnumerator RefreshList(Transform targetTrans)
	{
		// Waiting one frame lets the grid apply repositionNow before the scroll position is reset
		// to the start.
		yield return null;
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
	}

	public class GuildInfo
	{
		public long guildUid;			//uid
		public string guildName;		//name
		public string guildDesc;		//desc
		public int guildRank;			//rank
		public int requiredTrophy;		//required trophy
		public int totalTrophy;			//total trophy
		public GuildType	guildType;			//public, private
		public int memberCount;			//members
		public List<long> masterList;		//master
		public List<GuildUserInfo> memberList;		//members
		public string guildTextureId;

		public Texture2D guildSymbolTexture 
		{
			get
			{
				// Returns null when there is no symbol id or the id is not in the logo table.
				if(string.IsNullOrEmpty(guildTextureId))
				{
					return null;
				}
				
				GuildLogoTable newGuildSymbol;
				SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out newGuildSymbol);

				if(newGuildSymbol != null)
				{
					return newGuildSymbol.logoTexture;
				}
				
				return null;

			}

		}

		/// <summary>
		/// Every top-level key is optional, and a missing key leaves that field unchanged.
		/// memberList, however, is always rebuilt, and it is empty when "members" is absent.
		/// </summary>
		public void DeserializeGuildInfo(Dictionary<string,object> dic)
		{
			if( dic.ContainsKey("uid"))
			{
				guildUid = dic.GetLong("uid");
			}
			
			if( dic.ContainsKey("name"))
			{
				guildName = dic.GetString("name");
			}
			
			if( dic.ContainsKey("desc"))
			{
				guildDesc = dic.GetString("desc");
			}
			
			if( dic.ContainsKey("rank"))
			{
				guildRank = dic.GetInt("rank");
			}
			
			if( dic.ContainsKey("condition"))
			{
				Dictionary<string, object> condition = dic.GetObject("condition") as Dictionary<string, object>;
				if( condition != null )
				{
					if( condition.ContainsKey("trophy"))
					{
						requiredTrophy = condition.GetInt("trophy");
					}
				}
				
			}
			
			if( dic.ContainsKey("totalTrophy"))
			{
				totalTrophy = dic.GetInt("totalTrophy");
			}
			
			if( dic.ContainsKey("type"))
			{
				string str = dic.GetString ("type");
				
				// Any value other than "public", ignoring case, becomes PRIVATE; for example
				// "Closed" or "" both give PRIVATE.
				if (str.ToLower().Equals ("public")) 
				{
					guildType = GuildType.PUBLIC;
				}
				else
				{
					guildType = GuildType.PRIVATE;
				}
			}
			
			if( dic.ContainsKey("numMembers"))
			{
				memberCount = dic.GetInt("numMembers");
			}
			
			if( dic.ContainsKey("symbol"))
			{
				guildTextureId = dic.GetString("symbol");
			}
			
			if( dic.ContainsKey("master"))
			{
				List<object> list = dic.GetObject("master") as List<object>;
				
				// OfType<long> keeps only elements boxed as long, so ids parsed as int or double
				// are dropped silently.
				masterList = list.OfType<long>().ToList();
			}
			
			
			memberList = new List<GuildUserInfo>();
			
			if( dic.ContainsKey("members"))
			{
				List<object> list = dic.GetObject("members") as List<object>;
				
				for(int i = 0 ; i < list.Count ; i++)
				{
					Dictionary<string,object> guildUserDic = list[i] as Dictionary<string,object>;
					
					GuildUserInfo info = new GuildUserInfo();
					info.troopDonationCount = (int)guildUserDic.GetInt("heroAssistPoint" );
					info.troopTakeCount = (int)guildUserDic.GetInt("heroAssistedPoint" );
					info.level = guildUserDic.GetInt("level" );
					info.nickName = guildUserDic.GetString("nickname");
					info.trophy = guildUserDic.GetInt("trophy");
					if(guildUserDic.ContainsKey("troopTakeCount"))
					{
						info.troopTakeCount = guildUserDic.GetLong("troopTakeCount" );
					}else{
						info.troopTakeCount = 0;
					}
					if(guildUserDic.ContainsKey("troopDonationCount"))
					{
						info.troopDonationCount = guildUserDic.GetLong("troopDonationCount" );
					}else{
						info.troopDonationCount = 0;
					}
					info.joinedTime = guildUserDic.GetLong("joinedTime" );
					info.uid = guildUserDic.GetLong("uid" );
					// Rank is the member's 1-based position in the server's list; the third entry
					// gets rank 3.
					info.rank = i + 1;
					info.guildUid = guildUid;
					
					// A role sent by the server is used as is. Otherwise the status starts as
					// "member", becomes "newbie" if the player joined fewer than 7 days ago, and
					// becomes "master" if the uid is in masterList, which overrides "newbie".
					if(guildUserDic.ContainsKey("role"))
					{
						info.guildStatus = guildUserDic.GetString("role");
					}else{
						
						info.guildStatus = "member";
						if(JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(info.joinedTime ) < 7 )
						{
							info.guildStatus = "newbie";
						}
						
						for(int j = 0 ; j < masterList.Count ; j++)
						{
							if(masterList[j] == info.uid)
							{
								info.guildStatus = "master";
								break;
							}
						}
						
					}
					memberList.Add(info);
				}
			}
			
		}
	}
}
