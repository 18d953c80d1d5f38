/*
 * Shows one guild's details in a window. Init takes the guild uid, and RefreshGuildInfo either
 * asks the server for the guild or reuses the last response. The reply is parsed into a GuildInfo
 * whose fields fill the labels, the buttons and a recycled member list. The uid and server time of
 * the last response act as a cache shared by the refresh and edit paths. The join, edit and visit
 * buttons start further requests: a successful join updates the local player data and replaces
 * this window with the member window, and a visit loads the guild town through the current
 * controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player;
using Player.Guild;
using RenriVo.Manager;
using LocalizationSystem;
using RenriVo.GUI.Hud;
using Player.Social;
using RenriVo.GUI.Components;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// 길드 정보를 보여주는 길드 창 입니다.
	/// </summary>
	public class GuildInfoWindow : BaseWindow
	{
		/// <summary>
		/// Holds one guild as parsed from a server dictionary by DeserializeGuildInfo; fields whose
		/// keys are missing keep their previous values.
		/// </summary>
		public class GuildInfo
		{
			public long guildUid;			
			public string guildName;	
			public string guildDesc;	
			public int guildRank;		
			public int requiredTrophy;	
			public int totalTrophy;	
			public GuildType guildType;	
			public int memberCount;	
			/// <summary>
			/// Uids read from "master"; stays null when that key is absent, which the member loop
			/// checks before using it.
			/// </summary>
			public List<long> masterList;			
			public List<GuildUserInfo> memberList;			
			public string guildTextureId;				

			/// <summary>
			/// Looks the logo up in the social table by guildTextureId; returns null for an empty
			/// id or for an id with no table entry.
			/// </summary>
			public Texture2D guildSymbolTexture
			{
				get
				{
					if(string.IsNullOrEmpty(guildTextureId) == true)
					{
						return null;
					}

					GuildLogoTable temp;
					SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId,out temp);					
					if(temp != null)
					{
						return temp.logoTexture;
					}

					return null;
				}
			}

			/// <summary>
			/// Reads each key only if present, so a partial response leaves the other fields
			/// unchanged, while memberList is always rebuilt and is empty when there is no
			/// "members" entry.
			/// </summary>
			public void DeserializeGuildInfo(Dictionary<string,object> dic)
			{
				if(dic.ContainsKey("uid") == true)
				{
					guildUid = dic.GetLong("uid");
				}
				
				if(dic.ContainsKey("name") == true)
				{
					guildName = dic.GetString("name");
				}
				
				if(dic.ContainsKey("desc") == true)
				{
					guildDesc = dic.GetString("desc");
				}
				
				if(dic.ContainsKey("rank") == true)
				{
					guildRank = dic.GetInt("rank");
				}
				
				if(dic.ContainsKey("condition") == true)
				{
					Dictionary<string,object> conditionDic = dic.GetObject("condition") as Dictionary<string,object>;					
					if(conditionDic != null && conditionDic.ContainsKey("trophy") == true)
					{
						requiredTrophy = conditionDic.GetInt("trophy");
					}
				}
				
				if(dic.ContainsKey("totalTrophy") == true)
				{
					totalTrophy = dic.GetInt("totalTrophy");
				}
				
				if(dic.ContainsKey("type") == true)
				{
					string typeString = dic.GetString("type");
					// Compared in lower case, so "Public" or "PUBLIC" give PUBLIC and any other
					// string gives PRIVATE.
					if(typeString.ToLower().Equals("public") == true)
					{
						guildType = GuildType.PUBLIC;
					}
					else
					{
						guildType = GuildType.PRIVATE;
					}
				}
				
				if(dic.ContainsKey("numMembers") == true)
				{
					memberCount = dic.GetInt("numMembers");
				}
				
				if(dic.ContainsKey("symbol") == true)
				{
					guildTextureId = dic.GetString("symbol");
				}
				
				if(dic.ContainsKey("master") == true)
				{
					List<object> masterListObject = dic.GetObject("master") as List<object>;					
					// OfType keeps only elements boxed as long; entries boxed as another numeric
					// type are dropped from the list.
					masterList = masterListObject.OfType<long>().ToList();
				}
				
				// Recreated on every call so members from an earlier parse never mix with the new
				// ones.
				memberList = new List<GuildUserInfo>();
				if(dic.ContainsKey("members") == true)
				{
					List<object> membersObject = dic.GetObject("members") as List<object>;					
					for(int i = 0; i < membersObject.Count ; ++i)
					{
						Dictionary<string,object> member = membersObject[i] as Dictionary<string,object>;						
						GuildUserInfo guildUserInfo = new GuildUserInfo();
						guildUserInfo.troopDonationCount = member.GetInt("heroAssistPoint");
						guildUserInfo.troopTakeCount = member.GetInt("heroAssistedPoint");
						guildUserInfo.level = member.GetInt("level");
						guildUserInfo.nickName = member.GetString("nickname");
						guildUserInfo.trophy = member.GetInt("trophy");
						
						// These two keys decide the final counts, falling back to 0, and replace
						// the assist-point values read just above.
						if(member.ContainsKey("troopTakeCount") == true)
						{
							guildUserInfo.troopTakeCount = member.GetLong("troopTakeCount");
						}
						else
						{
							guildUserInfo.troopTakeCount = 0;
						}
						
						if(member.ContainsKey("troopDonationCount") == true)
						{
							guildUserInfo.troopDonationCount = member.GetLong("troopDonationCount");
						}
						else
						{
							guildUserInfo.troopDonationCount = 0;
						}
												
						guildUserInfo.joinedTime = member.GetLong("joinedTime");
						guildUserInfo.uid = member.GetLong("uid");
						// Rank is the member's position in the server's list, starting at 1, not a
						// value taken from the response.
						guildUserInfo.rank = i + 1;
						guildUserInfo.guildUid = guildUid;
						
						// A role sent by the server is used as is; otherwise the status is worked
						// out below.
						if(member.ContainsKey("role") == true)
						{
							guildUserInfo.guildStatus = member.GetString("role");
						}
						else
						{
							guildUserInfo.guildStatus = "member";
							
							// Example: a member who joined 3 days ago becomes "newbie", one who
							// joined 7 or more days ago stays "member"; the master check runs
							// afterwards, so a master who joined yesterday ends up "master".
							if(JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(guildUserInfo.joinedTime) < 7 )
							{
								guildUserInfo.guildStatus = "newbie";
							}
														
							// masterList is only assigned when "master" is present.
							for(int j = 0 ; masterList != null && j < masterList.Count ; ++j)
							{									
								if(masterList[j] == guildUserInfo.uid)
								{
									guildUserInfo.guildStatus = "master";
									break;
								}
							}
						}
						memberList.Add(guildUserInfo);
					}
				}
			}
		}
		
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
		public UICircularGrid guildJoinUserCircular;				
		public UIGrid guildInfoTabButtonGrid;
		
		/// <summary>
		/// Last parsed response; null until the first successful request, and read by
		/// CreateGuildInfoList, SetGuildDesc and the join callback.
		/// </summary>
		private GuildInfo _guildInfo;
		
		/// <summary>
		/// Rows backing the circular grid; points at _guildInfo.memberList after each build.
		/// </summary>
		private List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();
		
		private long _guildUid;

		/// <summary>
		/// Server timestamp of the last successful response; 0 means nothing is cached and forces a
		/// request.
		/// </summary>
		public long _guildInfoConnectedTime=0;
		/// <summary>
		/// Guild uid of that response; when it differs from _guildUid the cached data belongs to
		/// another guild.
		/// </summary>
		public long _lastConnectedGuildUid = -1;
		
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			// The init argument must be a boxed long; unboxing any other type throws
			// InvalidCastException.
			_guildUid = (long)windowInitArg;
	
			// Keeps the info panel hidden until CreateGuildInfoList has data to show.
			if(InfoUI.activeSelf == true)
			{
				InfoUI.SetActive(false);
			}

			RefreshGuildInfo();
		}
			
		public override void Close()
		{		
			base.Close();
		}
		
		/// <summary>
		/// Either requests fresh data or redraws from the cache; both paths end in
		/// CreateGuildInfoList.
		/// </summary>
		public void RefreshGuildInfo()
		{

			//// 콜하지않고 리스트보여주기 새로그쳥시간확인후처리
			if(_guildInfoConnectedTime == 0|| _lastConnectedGuildUid != _guildUid)
			{
				NetworkManager.instance.RequestGuildInfo(_guildUid, DidOnRequestGuildInfo, false);
			}	
			else
			{
				// Example: with a caching time of 60 and 45 elapsed, the cached _guildInfo is
				// redrawn without a request, and at 61 a new request is sent; both values are in
				// whatever unit GetDuration and the config share.
				long elapsedTime = JWWW.instance.serverTimestamp.GetDuration (_guildInfoConnectedTime);
				if(elapsedTime > ConfigDataTable.instance.guildInfoCachingTime)
				{
					NetworkManager.instance.RequestGuildInfo(_guildUid, DidOnRequestGuildInfo, false);
				}
				else
				{
					CreateGuildInfoList();
				}
			}
		}
		
		/// <summary>
		/// On error, shows the server message and keeps the old data and cache times; a null
		/// payload is ignored.
		/// </summary>
		public void DidOnRequestGuildInfo(ServerErrorType errorType, object data)
		{		
			if(errorType != ServerErrorType.ERROR_SUCCESS )
			{			
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			
			if(data == null)
			{
				return;
			}
			
			Dictionary<string, object> responseError = data as Dictionary<string, object>;
			
			GuildInfo recvGuildInfo = new GuildInfo();
			recvGuildInfo.DeserializeGuildInfo(responseError);
			_guildInfo = recvGuildInfo;


			// The cache key comes from the parsed response, not from _guildUid, and the time is
			// recorded after parsing so that RefreshGuildInfo can measure the age of this data.
			_lastConnectedGuildUid = _guildInfo.guildUid;
			_guildInfoConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			CreateGuildInfoList();
		}
		
		public void CreateGuildInfoList()
		{
			// Clears the existing rows so repeated refreshes do not stack up instances.
			guildJoinUserCircular.gameObject.DeleteChildObject(true);
			SetGuildDesc();			
			
			if(InfoUI.activeSelf == false)
			{
				InfoUI.SetActive(true);
			}
			_guildUserInfoList = _guildInfo.memberList;
			// Only as many row objects as the panel can show are created, e.g. 40 members and room
			// for 8 gives 8 rows; the grid then reuses them through OnItemChangeHandler as the
			// list scrolls.
			int createListComponentCount = Mathf.Min(_guildUserInfoList.Count,guildJoinUserCircular.GetMaxObjectCountIndPanel());
			for(int i = 0 ; i < createListComponentCount; ++i)
			{
				GameObject joinUserListComponentObject = GameObject.Instantiate(this.joinUserListComponent) as GameObject;
				GuildJoinUserListComponent joinUserListComponent = joinUserListComponentObject.GetComponent<GuildJoinUserListComponent>();
				joinUserListComponent.Init(_guildUserInfoList[i]);
				joinUserListComponent.transform.parent = guildJoinUserCircular.transform;
				joinUserListComponent.transform.localPosition = Vector3.zero;
				joinUserListComponent.transform.localScale = Vector3.one;
			}
			
			// The handler is set after the rows exist and before ArrangeChildObjects, which places
			// them starting from index 0.
			guildJoinUserCircular.onItemChangeHandler = new UICircularGrid.OnItemChangeHandler(OnItemChangeHandler);
			guildJoinUserCircular.ArrangeChildObjects(0,true);	
		}
		
		/// <summary>
		/// Refills a recycled row with the member at index; returns false past the end of the list
		/// or for an inactive row.
		/// </summary>
		private bool OnItemChangeHandler(GameObject obj, int index)
		{			
			if(index >= _guildUserInfoList.Count)		
			{				
				return false;
			}
			
			if(obj.activeSelf == true)
			{
				GuildJoinUserListComponent joinUserListComponent = obj.GetComponent<GuildJoinUserListComponent>();
				joinUserListComponent.Init(_guildUserInfoList[index]);
				
				return true;
			}
			
			return false;
		}
		
		private void SetGuildDesc()
		{			
			guildRank.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_RankText), _guildInfo.guildRank);
			guildName.text = _guildInfo.guildName;
			SetDetailGuildDesc(guildDetailDesc,_guildInfo.guildDesc);
			guildRequiredTrophy.text = _guildInfo.requiredTrophy.ToString();
			
			if(_guildInfo.guildType == GuildType.PUBLIC)
			{		
				guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
			}
			else
			{
				guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
			}
			
			// The member count is shown against a fixed cap of 50, the same number that hides the
			// join button below.
			guildTotalUser.text = string.Format("{0}/{1}" , _guildInfo.memberCount , 50);
			guildScore.text = _guildInfo.totalTrophy.ToString();
			guildIconImage.mainTexture = _guildInfo.guildSymbolTexture;
			
			// Outside the guild modes, a player whose guild hall is not repaired sees only the
			// join button, and OnClickJoinButton then refuses with a message.
			if(Main.instance.gameMode != Main.GameModeType.GUILD 
				&& Main.instance.gameMode != Main.GameModeType.GUILD_FORT
				&& Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)			
			{	
				leaveButton.SetActive(false);		
				editButton.SetActive(false);		
				joinButton.SetActive(true);	
				guildInfoTabButtonGrid.Reposition();
				return;			
			}
						
			// A positive guildUid means the player already has a guild, so join stays hidden;
			// leave, and edit for a master, appear only when viewing that same guild.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 )
			{	
				joinButton.SetActive(false);		
				editButton.SetActive(false);		
				leaveButton.SetActive(false);		
				
				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _guildUid)
				{			
					leaveButton.SetActive(true);						
					if(Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
					{	
						editButton.SetActive(true);		
					}
				}
			}							
			else
			{			
				leaveButton.SetActive(false);		
				editButton.SetActive(false);		
				joinButton.SetActive(true);						
				
				// Example: a guild with 50 members, or any private guild, hides join even for a
				// player with no guild.
				if(_guildInfo.memberCount == 50 || _guildInfo.guildType == GuildType.PRIVATE)
				{				
					joinButton.SetActive(false);
				}
			}
			
			// Re-lays out the button grid after the set of active buttons changed.
			guildInfoTabButtonGrid.Reposition();
		}
		
		private void SetDetailGuildDesc(UILabel desclabel, string descText)
		{			
			string message = descText;
			
			// A null or empty description falls back to the localized default text.
			if(string.IsNullOrEmpty(descText) == true)
			{				
				message= LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_GuildDefaultDesc);
			}
			
			desclabel.text = message;
		}
		
		[SkipRename]
		private void OnClickCloseButton()
		{		
			WindowManager.instance.PopWindow();
		}
		
		[SkipRename]
		public void OnClickEditButton()
		{	
			EditGuildWindow.InitArguments args = new EditGuildWindow.InitArguments();			
			// The callback clears the cache so that the edited guild is fetched again.
			args.editCompleteCallback = DidEditGuildComplete;					
			WindowManager.instance.PushWindow<EditGuildWindow>(args);
		}
		
		public void DidEditGuildComplete()
		{	
			_guildInfoConnectedTime = 0;
			RefreshGuildInfo();
		}
		
		[SkipRename]
		public void OnClickJoinButton()
		{	
			// Checked on the client; the join request is only sent when the guild hall is
			// repaired.
			if(Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
			{			
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoin_Error),5.0f);			
			}
			else
			{			
				NetworkManager.instance.RequestGuildJoin(_guildUid,DidOnRequestGuildJoin);
			}
		}
		
		/// <summary>
		/// On success, copies the name and symbol from _guildInfo into the player's data, redraws
		/// the hall mark, and resets both ranking timestamps so that those lists are fetched again.
		/// </summary>
		public void DidOnRequestGuildJoin(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.ERROR_SUCCESS )
			{			
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			if(null != playerData)
			{
				// 길드 데이터 갱신
				playerData.basicData.guildName = _guildInfo.guildName;
				playerData.basicData.guildSymbol = _guildInfo.guildTextureId;

				if(playerData.bgData.cachedGuildHall != null)
				{
					playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
				}
			}

			// 길드 랭킹 갱신
			Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

			BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
			if(buildHud != null)
			{
				buildHud.SetGuildWarIcon(true);
			}

			// 길드 가입 시 길드원 창을 보여준다
			WindowManager.instance.PopAllWindow();
			// All windows, this one included, are popped first, so the member window opens on its
			// own with isNew and setFirstTab set.
			GuildJoinUserWindow.InitArguments args = new GuildJoinUserWindow.InitArguments();
			args.isNew = true;
			args.setFirstTab = true;
			WindowManager.instance.PushWindow<GuildJoinUserWindow>(args);			
		}
		
		[SkipRename]
		public void OnClickLeaveButton()
		{
		}
		
		[SkipRename]
		private void OnClickVisitButton()
		{
			// Action logs are synced first; RequestGuildTownData runs as the sync's callback, so
			// the visit request comes after the sync.
			NetworkManager.instance.SyncActionLogData(RequestGuildTownData, true, false, true);
		}

		private void RequestGuildTownData(JWWW.WWWItem item)
		{
			NetworkManager.instance.RequestGuildTownVisit(this._guildUid, GuildTownType.TOWN, ResponseGuildTownVisit);
		}
		
		private void ResponseGuildTownVisit(ServerErrorType errorType, Dictionary<string,object> data)
		{
			if(errorType != ServerErrorType.ERROR_SUCCESS )
			{				
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			
			this.StartCoroutine(MoveToGuildTown(data));
		}

		/// <summary>
		/// Waits for the loading HUD to come up, clears all timers, then hands the visit response
		/// to the current controller to leave for guild mode; with no controller nothing further
		/// happens.
		/// </summary>
		private IEnumerator MoveToGuildTown(Dictionary<string, object> data)
		{
			yield return this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));

			TimerManager.instance.Clear();
			if(Main.instance.currentController != null)
			{
				Main.instance.currentController.Exit(Main.GameModeType.GUILD, data);
			}
		}

		
		/// <summary>
		/// Waits one frame and then resets the panel's drag amount to 0,0; the target must carry a
		/// UIDraggablePanel.
		/// </summary>
		public IEnumerator RefreshList(Transform targetTrans)
		{
			yield return null;
			
			UIDraggablePanel draggablePanel = targetTrans.GetComponent<UIDraggablePanel>();
			
			draggablePanel.SetDragAmount(0f, 0f, false);
		}
	
	}
}
