/*
 * Drives the guild window shown to a player with no guild, switching between four panels:
 * recommended guilds, received invitations, name search and guild creation. The recommendation and
 * invitation tabs reuse their last server result until a configured caching time has passed, then
 * request again and rebuild their grids in the response callbacks. The creation tab keeps a draft
 * in _guildListInfo that the buttons edit and the labels display. On create it validates the draft
 * and checks gold, syncs action logs, then sends the draft. On success it updates local player
 * data and replaces this window with the guild member window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GUI.Components;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using Player.Basic;
using Player.Guild;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.Guild;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.Base;
using RenriVo.Controller;

namespace RenriVo.GUI.Windows
{
	public class GuildGuestWindow : BaseWindow 
	{
		//추천탭 버튼
		public UICheckbox recommendTabButton;
		//탭
		public GameObject recommendTab;
		public GameObject invitationTab;
		public GameObject searchTab;
		public GameObject createTab;
		//없을때 표시
		public GameObject nothingLabel;
		//길드추천리스트
		public GameObject guildRecommendListComponent;
		public UIGrid guildRecommendListGrid;
		//초대 없을때 표시
		public GameObject nothingInvitationLabel;
		//길드초대리스트
		public GameObject invitationListComponent;
		public UIGrid invitationListGrid;
		//길드검색리스트
		public GameObject guildSearchListComponent;
		public UIGrid guildSearchListGrid;
		public UILabel searchInputNameLabel;
		public GameObject guildSearchButton;
		//길드만들기
		public UILabel createInputNameLabel;
		public UILabel createInputDescLabel;
		public UILabel createGuildTypeLabel;
		public UILabel createGuildConditionLabel;
		public UITexture createGuildImage;

		/// <summary>
		/// Draft of the guild being created. The create-tab buttons edit it and
		/// UpdateCreateGuildInputField copies it into the labels, so typed text must be saved back
		/// with SaveInputField before anything rewrites the labels.
		/// </summary>
		private GuildListComponent.GuildListInfo _guildListInfo = new GuildListComponent.GuildListInfo();
		/// <summary>
		/// Server timestamp of the last recommendation fetch; 0 means nothing has been fetched yet,
		/// which forces a request when the tab opens.
		/// </summary>
		public long _recommendGuildListConnectedTime;
		/// <summary>
		/// Same role as the recommendation timestamp, for invitations;
		/// ResetInvitationConnectionTime sets it back to 0 to force a refetch.
		/// </summary>
		public long _guildInvitationListConnectedTime;
		private List<GuildListComponent.GuildListInfo> _guildSearchList = new List<GuildListComponent.GuildListInfo>();
		private List<GuildListComponent.GuildListInfo> _guildRecommendList = new List<GuildListComponent.GuildListInfo>();
		private List<BasicData.GuildInvitation> _guildInvitationList = new List<BasicData.GuildInvitation>();

		/// <summary>
		/// Placeholder text of whichever input tab (search or create) was opened last; validation
		/// rejects a name equal to it so an untouched field is not submitted.
		/// </summary>
		private string _defaultInputText = string.Empty;

		public override void Init( object windowInitArg)
		{
			base.Init(windowInitArg);

			// Reopening with the recommendation checkbox on reloads that tab; otherwise only the
			// creation labels are refreshed from the current draft.
			if(recommendTabButton.isChecked)
				OnClickRecommendTabButton();
			else
				UpdateCreateGuildInputField();

		}

		public override void Close()
		{
			base.Close();
			// Clears the creation labels and symbol texture so the next opening does not briefly
			// show the previous draft.
			createInputNameLabel.text = null;
			createInputDescLabel.text = null;
			createGuildTypeLabel.text = null;
			createGuildConditionLabel.text = null;
			createGuildImage.mainTexture = null;
		}

		#region COMMON
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}
		#endregion
		
		#region RECOMMEND_Tab
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickRecommendTabButton()
		{
			recommendTabButton.isChecked = true;
			recommendTab.SetActive(true);
			invitationTab.SetActive(false);
			searchTab.SetActive(false);
			createTab.SetActive(false);

			RenriVoUtility.DeleteChildObject(guildRecommendListGrid.gameObject, false);

			// A fresh fetch runs when nothing is cached or when the cached list is older than
			// recommendGuildListCachingTime. Otherwise the grid, emptied just above, is rebuilt
			// from _guildRecommendList without a request.
			if(_recommendGuildListConnectedTime == 0)
			{
				NetworkManager.instance.RequestRecommendGuildList(DidOnRecommendList);
			}
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(_recommendGuildListConnectedTime);

				if(duration > ConfigDataTable.instance.recommendGuildListCachingTime)
				{
					NetworkManager.instance.RequestRecommendGuildList(DidOnRecommendList);
				}
				else
				{
					CreateRecommendGuildList();
				}
			}

			DeactivateWindowHelp();

		}

		/// <summary>
		/// Fills the recommendation grid with one GuildListComponent per cached entry, or shows
		/// nothingLabel when the list is empty. Callers clear the grid first, so entries are not
		/// duplicated.
		/// </summary>
		private void CreateRecommendGuildList()
		{
			if(_guildRecommendList.Count == 0)
			{
				// 추천 할 길드가 없는 경우
				nothingLabel.SetActive(true);
				return;
			}
			else
			{
				nothingLabel.SetActive(false);
			}

			for(int i = 0; i < _guildRecommendList.Count; i++)
			{
				// Copies that fail to instantiate or lack a GuildListComponent are skipped, and
				// the rest of the list is still shown.
				GameObject go = GameObject.Instantiate(guildRecommendListComponent) as GameObject;

				if(go != null)
				{
					GuildListComponent guildListComponent = go.GetComponent<GuildListComponent>();

					if(guildListComponent != null)
					{
						guildListComponent.Init(_guildRecommendList[i]);
						// Local position and scale are reset after reparenting so every row starts
						// from the grid's own space before the grid lays it out.
						guildListComponent.transform.parent = guildRecommendListGrid.transform;
						guildListComponent.transform.localPosition = Vector3.zero;
						guildListComponent.transform.localScale = Vector3.one;
					}
				}
			}

			guildRecommendListGrid.repositionNow = true;

			// The window may have been closed while the request was pending, and Unity cannot
			// start a coroutine on an inactive object, so the scroll reset is skipped then.
			if(gameObject.activeSelf)
				StartCoroutine(RefreshList(guildRecommendListGrid.transform.parent));
		}

		/// <summary>
		/// Server callback for recommendations. On error it shows the message and keeps the old
		/// list and timestamp. A null payload also returns early, leaving the cache untouched.
		/// </summary>
		private void DidOnRecommendList(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.None)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}
			else
			{
				if(data == null)
					return;

				_guildRecommendList.Clear();
				// The payload is a list of dictionaries, each deserialized into a GuildListInfo,
				// and the timestamp is stamped only after the whole list is rebuilt.
				List<object> guildListData = data as List<object>;
				
				foreach(object each in guildListData)
				{
					Dictionary<string, object> eachGuildData = each as Dictionary<string, object>;
					GuildListComponent.GuildListInfo eachInfo = new GuildListComponent.GuildListInfo();
					eachInfo.DeserializeGuildListInfo(eachGuildData);
					_guildRecommendList.Add(eachInfo);
				}

				_recommendGuildListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

				CreateRecommendGuildList();
			}
		}
		#endregion

		#region INVITATION_Tab
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickInvitationTabButton()
		{
			recommendTabButton.isChecked = false;
			recommendTab.SetActive(false);
			invitationTab.SetActive(true);
			searchTab.SetActive(false);
			createTab.SetActive(false);

			RenriVoUtility.DeleteChildObject(invitationListGrid.gameObject, false);

			if(_guildInvitationListConnectedTime == 0)
			{
				NetworkManager.instance.RequestGuildInvitationList(Main.instance.myPlayerDataManager.playerData.userId, DidOnGuildInvitationList);
			}
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(_guildInvitationListConnectedTime);

				// The invitation cache is checked against the same recommendGuildListCachingTime
				// setting used by the recommendation tab.
				if(duration > ConfigDataTable.instance.recommendGuildListCachingTime)
				{
					NetworkManager.instance.RequestGuildInvitationList(Main.instance.myPlayerDataManager.playerData.userId, DidOnGuildInvitationList);
				}
				else
				{
					CreateGuildInvitationList();
				}
			}

			DeactivateWindowHelp();
		}

		/// <summary>
		/// Builds one GuildInvitationListComponent row per cached invitation, or shows
		/// nothingInvitationLabel when there are none.
		/// </summary>
		private void CreateGuildInvitationList()
		{
			if(_guildInvitationList.Count == 0)
			{
				// 받은 길드초대 없는 경우
				nothingInvitationLabel.SetActive(true);
				return;
			}
			else
			{
				nothingInvitationLabel.SetActive(false);
			}

			for(int i = 0; i < _guildInvitationList.Count; i++)
			{
				GameObject go = GameObject.Instantiate(invitationListComponent) as GameObject;
				GuildInvitationListComponent guildInvitationListComponent = go.GetComponent<GuildInvitationListComponent>();
				guildInvitationListComponent.Init(_guildInvitationList[i]);
				guildInvitationListComponent.transform.parent = invitationListGrid.transform;
				guildInvitationListComponent.transform.localPosition = Vector3.zero;
				guildInvitationListComponent.transform.localScale = Vector3.one;
			}

			invitationListGrid.repositionNow = true;
			StartCoroutine(RefreshList(invitationListGrid.transform.parent));
		}

		private void DidOnGuildInvitationList(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.None)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}
			else
			{
				// The payload is used directly as the new list of invitations, replacing the
				// previous list object.
				_guildInvitationList = data as List<BasicData.GuildInvitation>;
				_guildInvitationListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				CreateGuildInvitationList();
			}
		}
		
		/// <summary>
		/// Called from outside to force the next opening of the invitation tab to fetch from the
		/// server instead of using the cache.
		/// </summary>
		public void ResetInvitationConnectionTime()
		{
			_guildInvitationListConnectedTime = 0;
		}

		/// <summary>
		/// Checks the recommendation checkbox so the next Init opens the recommendation tab.
		/// </summary>
		public void ResetTabButton()
		{
			recommendTabButton.isChecked = true;
		}

		/// <summary>
		/// Removes the first cached invitation whose id matches. The loop breaks right after
		/// Remove, so the collection is not enumerated again after the change. Rows already in the
		/// grid are not touched here.
		/// </summary>
		public void DeleteInvitationItem(string invitation_uid)
		{
			foreach(BasicData.GuildInvitation each in _guildInvitationList)
			{
				if(each.id == invitation_uid)
				{
					_guildInvitationList.Remove(each);
					break;
				}
			}
		}
		#endregion

		#region SEARCH_Tab
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickSearchTabButton()
		{
			recommendTabButton.isChecked = false;
			recommendTab.SetActive(false);
			invitationTab.SetActive(false);
			searchTab.SetActive(true);
			createTab.SetActive(false);

			// Resets the search field to its localized placeholder and remembers it as
			// _defaultInputText, so pressing search without typing is rejected.
			searchInputNameLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildUnrepairedWindow_FindGuildName);
			_defaultInputText = searchInputNameLabel.text;

			RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);

			DeactivateWindowHelp();
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickSearchButton()
		{
			// Rejects a blank name, the unchanged placeholder, or fewer than two characters. For
			// example "A" is refused and "AB" is sent.
			if(string.IsNullOrEmpty(searchInputNameLabel.text.Trim()) || string.Equals(searchInputNameLabel.text, _defaultInputText) || (searchInputNameLabel.text.Length < 2))
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildNameLengthError), 5f);
				return;
			}

			NetworkManager.instance.RequestFindGuild(searchInputNameLabel.text, DidOnClickSearchButton);
		}

		private void DidOnClickSearchButton(ServerErrorType errorType,object data)
		{
			if(errorType != ServerErrorType.None)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}
			
			// Old results are cleared only after a successful response, so an error leaves the
			// previous results visible.
			RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject, false);
			_guildSearchList.Clear();
			
			_guildSearchList = data as List<GuildListComponent.GuildListInfo>;
			
			// An empty result shows a "no such name" message instead of rows; the grid stays
			// empty.
			if(_guildSearchList.Count == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_SearchErrorNoname), 5f);
			}
			else
			{
				for(int i = 0; i < _guildSearchList.Count; i++)
				{
					GameObject go = GameObject.Instantiate(guildSearchListComponent) as GameObject;
					GuildListComponent guildListComponent = go.GetComponent<GuildListComponent>();
					guildListComponent.Init(_guildSearchList[i]);
					guildListComponent.transform.parent = guildSearchListGrid.transform;
					guildListComponent.transform.localPosition = Vector3.zero;
					guildListComponent.transform.localScale = Vector3.one;
				}
				
				guildSearchListGrid.repositionNow = true;
				StartCoroutine(RefreshList(guildSearchListGrid.transform.parent));
			}
		}
		#endregion

		#region CREATE_Tab
		/// <summary>
		/// Resets the draft to defaults: placeholder name, empty description, symbol "none" (which
		/// validation refuses), public type, no trophy requirement.
		/// </summary>
		private void InitCreateGuildInfo()
		{
			_guildListInfo.guildName = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildNameInput);
			_defaultInputText = _guildListInfo.guildName;
			_guildListInfo.guildDesc = string.Empty;
			_guildListInfo.guildTextureId = "none";
			_guildListInfo.guildType = GuildType.PUBLIC;
			_guildListInfo.requiredTrophy = 0;
			_guildListInfo.guildRank = 0;
		}

		public void UpdateCreateGuildInputField()
		{
			createInputNameLabel.text = _guildListInfo.guildName;
			createInputDescLabel.text = _guildListInfo.guildDesc;
			UpdateGuildType();
			UpdateGuildCondition();
			createGuildImage.mainTexture = _guildListInfo.guildSymbolTexture;
		}

		public void UpdateGuildCondition()
		{
			// A requirement of 0 is shown as the localized "no condition" text; any other value is
			// shown as the number.
			if(_guildListInfo.requiredTrophy == 0)
			{
				createGuildConditionLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildCondition_None);
			}
			else
			{
				createGuildConditionLabel.text = _guildListInfo.requiredTrophy.ToString();
			}
		}

		public void UpdateGuildType()
		{
			// Only PUBLIC shows the "open" text; every other type shows "closed".
			createGuildTypeLabel.text = _guildListInfo.guildType == GuildType.PUBLIC ? LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open) 
				: LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickCreateGuildTabButton()
		{
			recommendTabButton.isChecked = false;
			recommendTab.SetActive(false);
			invitationTab.SetActive(false);
			searchTab.SetActive(false);
			createTab.SetActive(true);
			
			// Opening this tab always discards the previous draft, so a partly filled form is not
			// kept between tab switches.
			InitCreateGuildInfo();
			UpdateCreateGuildInputField();

			DeactivateWindowHelp();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickSelectGuildImageButton()
		{
			// Typed name and description are saved before opening the picker, because the callback
			// redraws the labels from the draft.
			SaveInputField();
			WindowManager.instance.PushWindow<SelectGuildImageWindow>(new SelectGuildImageWindow.ImageButtonClickedDelegate(DidOnClickSelectGuildImageButton), true);
		}

		public void DidOnClickSelectGuildImageButton(object arg)
		{
			// The picker passes back the chosen symbol id as a string; it replaces "none" so
			// validation can pass.
			_guildListInfo.guildTextureId = (string)arg;
			UpdateCreateGuildInputField();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickCreateGuildButton()
		{
			// 유효성 검사
			if(CheckNeedToCreateField())
			{
				// 길드 만드는데 필요한 cost 체크
				int guildGenerateCost = ConfigDataTable.instance.guildGenerateCost;

				// A cost of zero or less skips the gold check, and the request is sent directly in
				// that case.
				if(guildGenerateCost > 0)
				{
					// With enough gold, action logs are synced first and CreateGuild runs as the
					// sync callback.
					if(guildGenerateCost <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
					{
						NetworkManager.instance.SyncActionLogData(CreateGuild, true, false, true);
					}
					else
					{
						// If the cost exceeds gold capacity, more gold cannot fill the gap, so
						// only a message is shown. Otherwise the popup offers the missing amount
						// and calls this method again. Example: cost 500, gold 300, capacity 1000
						// gives a popup for 200; cost 1500 with capacity 1000 gives the message.
						if(guildGenerateCost > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
						else
							PopupHelper.instance.NeedResourcePopup(guildGenerateCost - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickCreateGuildButton);

						return;
					}
				}
				else
				{
					NetworkManager.instance.SyncActionLogData(CreateGuild, true, false, true);
				}
			}
		}

		/// <summary>
		/// Callback of the action-log sync; the argument is not used, and the draft is sent as the
		/// dictionary built by makeGuildListInfo.
		/// </summary>
		private void CreateGuild(JWWW.WWWItem item)
		{
			NetworkManager.instance.RequestGuildCreate(makeGuildListInfo(), DidOnClickCreateGuildButton);
		}

		/// <summary>
		/// On success the gold is deducted locally and the new guild's name and symbol are written
		/// into the player's data. It also redraws the guild hall mark if a hall is cached and
		/// clears the user and guild ranking caches.
		/// </summary>
		public void DidOnClickCreateGuildButton(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.None)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}
			else
			{
				// 길드 만들 때 소모한 재화 미리 인게임 상의 수치에서 감산
				Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(ConfigDataTable.instance.guildGenerateCost);

				// 길드 가입정보 갱신
				Main.instance.myPlayerDataManager.playerData.basicData.guildName = _guildListInfo.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = _guildListInfo.guildTextureId;

				if(Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
				{
					Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
				}

				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildGenerateMessage), 5f);

				// 유저 및 길드 랭킹 캐싱 무시
				Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
				Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

				// 추천탭 활성화
				recommendTabButton.isChecked = true;
				recommendTab.SetActive(true);
				invitationTab.SetActive(false);
				searchTab.SetActive(false);
				createTab.SetActive(false);

				// This window is popped first, then the guild member window is pushed, marked as a
				// new guild opening on its first tab.
				OnClickCloseButton();
				GuildJoinUserWindow.InitArguments initArg = new GuildJoinUserWindow.InitArguments();
				initArg.isNew = true;
				initArg.setFirstTab = true;
				WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArg, true);
			}
		}

		private void SaveInputField()
		{
			_guildListInfo.guildName = createInputNameLabel.text;
			_guildListInfo.guildDesc = createInputDescLabel.text;
		}

		/// <summary>
		/// Saves the labels into the draft, then checks it. It shows one message and returns false
		/// for the first failing rule: name blank, equal to the placeholder, or under two
		/// characters; then no symbol chosen.
		/// </summary>
		public bool CheckNeedToCreateField()
		{
			SaveInputField();
			// 길드명 2글자 이상
			if(string.IsNullOrEmpty(_guildListInfo.guildName.Trim()) || string.Equals(_guildListInfo.guildName, _defaultInputText) || (_guildListInfo.guildName.Length < 2))
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildGenerateLengthError), 5f);
				return false;
			}
			// 길드마크 선택되어 있음
			else if(_guildListInfo.guildTextureId == "none")
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildGenerateSymbolError), 5f);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Request body for guild creation: name, desc, type as the enum's name (for example
		/// "PUBLIC"), a nested condition map holding trophy, and the symbol id.
		/// </summary>
		private Dictionary<string, object> makeGuildListInfo()
		{
			Dictionary<string, object> makeGuildInfo = new Dictionary<string, object>();
			
			makeGuildInfo.Add("name", _guildListInfo.guildName);
			makeGuildInfo.Add("desc", _guildListInfo.guildDesc);
			makeGuildInfo.Add("type", _guildListInfo.guildType.ToString());
			
			Dictionary<string, object> condition = new Dictionary<string, object>();
			condition.Add("trophy", _guildListInfo.requiredTrophy);
			makeGuildInfo.Add("condition", condition);
			
			makeGuildInfo.Add("symbol", _guildListInfo.guildTextureId);
			
			return makeGuildInfo;
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickShowPrevTypeButton()
		{
			// With only PUBLIC and PRIVATE handled, previous and next both just toggle between the
			// two; any other value is left unchanged.
			if(_guildListInfo.guildType == GuildType.PUBLIC)
				_guildListInfo.guildType = GuildType.PRIVATE;
			else if(_guildListInfo.guildType == GuildType.PRIVATE)
				_guildListInfo.guildType = GuildType.PUBLIC;

			UpdateGuildType();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickShowNextTypeButton()
		{
			// Same toggle as the previous button, so both arrows produce the same result.
			if(_guildListInfo.guildType == GuildType.PUBLIC)
				_guildListInfo.guildType = GuildType.PRIVATE;
			else if(_guildListInfo.guildType == GuildType.PRIVATE)
				_guildListInfo.guildType = GuildType.PUBLIC;

			UpdateGuildType();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickIncTrophyButton()
		{
			// Steps up by 100 and wraps past 3000 back to 0. For example 2900 becomes 3000, and
			// 3000 becomes 0.
			if(_guildListInfo.requiredTrophy + 100 <= 3000)
				_guildListInfo.requiredTrophy += 100;
			else
				_guildListInfo.requiredTrophy = 0;

			UpdateGuildCondition();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickDecTrophyButton()
		{
			// Steps down by 100 and wraps below 0 to 3000. For example 100 becomes 0, and 0
			// becomes 3000.
			if(_guildListInfo.requiredTrophy - 100 >= 0)
				_guildListInfo.requiredTrophy -= 100;
			else
				_guildListInfo.requiredTrophy = 3000;

			UpdateGuildCondition();
		}

		#endregion
		#region COMMON_METHOD
		/// <summary>
		/// Waits one frame so the grid repositioning requested with repositionNow can happen, then
		/// scrolls the parent UIDraggablePanel back to the top-left. The target must carry a
		/// UIDraggablePanel.
		/// </summary>
		public IEnumerator RefreshList(Transform targetTrans)
		{
			yield return null;
			targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
		}
		#endregion
	}
}
