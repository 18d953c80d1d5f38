/*
 * Drives a guild lobby window with four mutually exclusive tabs: recommended guilds, invitations,
 * name search, and guild creation. The recommendation and invitation lists come from network
 * requests, and their callbacks rebuild the grids from cached lists. A server timestamp per list
 * lets the window reuse that cache until a configured duration has passed. The creation tab edits
 * one shared GuildListInfo through the label and button handlers, validates it, checks the gold
 * cost, and sends it as a dictionary. On success the window closes and opens the member window
 * instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Guild;
using Player.Basic;

public class GuildGuestWindow : BaseWindow
{
	public UICheckbox		recommendTabButton;
	public GameObject		recommendTab;
	public GameObject		invitationTab;
	public GameObject		searchTab;
	public GameObject		createTab;
	
	public GameObject		nothingLabel;
	public GameObject		guildRecommendListComponent;
	public UIGrid			guildRecommendListGrid;
	
	public GameObject		nothingInvitationLabel;
	public GameObject		invitationListComponent;
	public UIGrid			invitationListGrid;
	
	public GameObject		guildSearchListComponent;
	public UIGrid			guildSearchListGrid;
	public UILabel			searchInputNameLabel;
	public GameObject		guildSearchButton;
	
	public UILabel			createInputNameLabel;
	public UILabel			createInputDescLabel;
	public UILabel			createGuildTypeLabel;
	public UILabel			createGuildConditionLabel;
	public UITexture		createGuildImage;
	
	/// <summary>
	/// Draft of the guild being created. It persists across tab switches and window reopenings
	/// until InitCreateGuildInfo resets it.
	/// </summary>
	private GuildListComponent.GuildListInfo _guildListInfo = new GuildListComponent.GuildListInfo();
	
	private List<GuildListComponent.GuildListInfo>	_guildSearchList = new List<GuildListComponent.GuildListInfo>();
	
	private List<GuildListComponent.GuildListInfo> 	_guildRecommendList = new List<GuildListComponent.GuildListInfo>();
	/// <summary>
	/// Server timestamp of the last successful recommendation fetch, where 0 means never fetched.
	/// OnClickRecommendTabButton compares it against the caching time to decide between a new
	/// request and the cached list.
	/// </summary>
	public long							_recommendGuildListConnectedTime = 0;
	
	private List<BasicData.GuildInvitation>		_guildInvitationList = new List<BasicData.GuildInvitation>();
	/// <summary>
	/// Same role as the recommendation timestamp but for invitations; ResetInvitationConnectionTime
	/// sets it back to 0 to force a new request.
	/// </summary>
	public long							_guildInvitationListConnectedTime = 0;
	
	/// <summary>
	/// Placeholder text of whichever input was last set up, search or create. Validation rejects
	/// input still equal to it, so opening a tab overwrites the other's value.
	/// </summary>
	private string						_defaultInputText = string.Empty;
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		// When the recommendation tab is selected its list is rebuilt; otherwise only the creation
		// labels are refreshed from the retained draft.
		if (recommendTabButton.isChecked)
		{
			OnClickRecommendTabButton();
		}
		else
		{
			UpdateCreateGuildInputField();
		}
	}
	
	public override void Close()
	{
		base.Close();
		
		// Clears the creation tab's labels and texture on close. The draft in _guildListInfo is
		// kept, so Init can redisplay it.
		createInputNameLabel.text = null;
		createInputDescLabel.text = null;
		createGuildTypeLabel.text = null;
		createGuildConditionLabel.text = null;
		createGuildImage.mainTexture = null;
	}
	
	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
	
	public void OnClickRecommendTabButton()
	{
		recommendTabButton.isChecked = true;
		
		recommendTab.SetActive(true);
		invitationTab.SetActive(false);
		searchTab.SetActive(false);
		createTab.SetActive(false);
		
		// Old rows are removed before either the request or the cached rebuild adds new ones, so
		// rows never accumulate across tab clicks.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(guildRecommendListGrid.gameObject);
		
		if ( _recommendGuildListConnectedTime == 0 )
		{
			NetworkManager.instance.RequestRecommendGuildList(DidOnRecommendList);
		}
		else 
		{
			// Elapsed time since the last fetch. For example, with a caching time of 60, a fetch
			// 61 units ago triggers a new request while one 30 units ago reuses
			// _guildRecommendList.
			long duration = JWWW.instance.serverTimestamp.GetDuration(_recommendGuildListConnectedTime);
			
			if ( duration > ConfigDataTable.instance.recommendGuildListCachingTime )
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
	
	private void CreateRecommendGuildList()
	{
		// An empty list shows the placeholder label and skips the grid and scroll reset.
		if ( _guildRecommendList.Count == 0 )
		{
			nothingLabel.SetActive(true);
			return;
		}
		else
		{
			nothingLabel.SetActive(false);
		}
		
		for (int i = 0 ; i < _guildRecommendList.Count ; ++ i)
		{
			GameObject tempGameObject = Instantiate( guildRecommendListComponent ) as GameObject;
			if (tempGameObject != null)
			{
				GuildListComponent component = tempGameObject.GetComponent< GuildListComponent >();
				if (component != null)
				{
					component.Init( _guildRecommendList[i] );
					// Each row is reparented under the grid with zeroed position and unit scale so
					// the grid, not the prefab, decides the layout.
					component.transform.parent = guildRecommendListGrid.transform;
					component.transform.localPosition = Vector3.zero;
					component.transform.localScale = Vector3.one;
				}
			}
		}
		
		guildRecommendListGrid.repositionNow = true;
		// Coroutines cannot be started on an inactive GameObject, so the scroll reset is skipped
		// if a callback arrives while the window is hidden.
		if (gameObject.activeSelf)
			StartCoroutine( RefreshList(guildRecommendListGrid.transform.parent) );
	}
	
	private void DidOnRecommendList(ServerErrorType errorType, object data)
	{
		if ( errorType != ServerErrorType.OK )
		{
			NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
			return;
		}
		
		// A null payload returns before the timestamp is set, so the next tab click requests again
		// rather than trusting an empty cache.
		if ( data == null )
			return;
		
		_guildRecommendList.Clear();
			
		// The payload is a list of dictionaries, each turned into a GuildListInfo by
		// DeserializeGuildListInfo.
		List<object> dataList = data as List<object>;
		foreach (object dic in dataList) 
		{
			var dictionary = dic as Dictionary<string, object>;
			var guildListInfo = new GuildListComponent.GuildListInfo();
			
			guildListInfo.DeserializeGuildListInfo( dictionary );
			_guildRecommendList.Add( guildListInfo );
		}
		
		// The fetch time is recorded only after the list has been replaced, which starts the
		// caching window used by OnClickRecommendTabButton.
		_recommendGuildListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			
		CreateRecommendGuildList();
	}
	
	public void OnClickInvitationTabButton()
	{
		recommendTabButton.isChecked = false;
		
		recommendTab.SetActive(false);
		invitationTab.SetActive(true);
		searchTab.SetActive(false);
		createTab.SetActive(false);
		
		RenriVo.Base.RenriVoUtility.DeleteChildObject(invitationListGrid.gameObject);

		if (_guildInvitationListConnectedTime == 0)
		{
			NetworkManager.instance.RequestGuildInvitationList(Main.instance.myPlayerDataManager.playerData.userId, DidOnGuildInvitationList);
		}
		else 
		{
			long duration = JWWW.instance.serverTimestamp.GetDuration(_guildInvitationListConnectedTime);
			
			// Invitations use the same recommendGuildListCachingTime setting to decide whether the
			// cached list is still fresh.
			if ( duration > ConfigDataTable.instance.recommendGuildListCachingTime )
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
	
	private void CreateGuildInvitationList()
	{
		if ( _guildInvitationList.Count == 0 )
		{
			nothingInvitationLabel.SetActive(true);
			return;
		}
		else
		{
			nothingInvitationLabel.SetActive(false);
		}

		for (int i = 0 ; i < _guildInvitationList.Count ; ++ i)
		{
			GameObject tempGameObject = Instantiate( invitationListComponent ) as GameObject;
			GuildInvitationListComponent component = tempGameObject.GetComponent< GuildInvitationListComponent >();
			component.Init( _guildInvitationList[i] );
			component.transform.parent = invitationListGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one;
		}
		
		invitationListGrid.repositionNow = true;
		// Unlike the recommendation list, this starts the coroutine without checking whether the
		// window is active.
		StartCoroutine( RefreshList(invitationListGrid.transform.parent) );
	}
	
	void DidOnGuildInvitationList(ServerErrorType errorType, object data)
	{
		if ( errorType != ServerErrorType.OK )
		{
			NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
			return;
		}
		
		// The whole list is replaced by the received object instead of being filled in place.
		_guildInvitationList = data as List<BasicData.GuildInvitation>;
		_guildInvitationListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
		CreateGuildInvitationList();
	}

	public void ResetInvitationConnectionTime()
	{
		_guildInvitationListConnectedTime = 0;
	}
	
	public void ResetTabButton()
	{
		recommendTabButton.isChecked = true;
	}
	
	/// <summary>
	/// Removes only the cached entry whose id matches; the rows already in the grid are left as
	/// they are.
	/// </summary>
	public void DeleteInvitationItem( string invitation_uid )
	{
		foreach ( BasicData.GuildInvitation guildInvitationData in _guildInvitationList )
		{
			if ( guildInvitationData.id == invitation_uid )
			{
				// Breaking right after Remove is required, because continuing a foreach over a
				// list that was just modified throws an InvalidOperationException.
				_guildInvitationList.Remove( guildInvitationData );
				break;
			}
		}
	}
	
	public void OnClickSearchTabButton()
	{
		recommendTabButton.isChecked = false;
		
		recommendTab.SetActive(false);
		invitationTab.SetActive(false);
		searchTab.SetActive(true);
		createTab.SetActive(false);
		
		// Resets the search field to its localized prompt and stores that prompt so
		// OnClickSearchButton can tell when nothing was typed.
		searchInputNameLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildUnrepairedWindow_FindGuildName );
		_defaultInputText = searchInputNameLabel.text;
		
		RenriVo.Base.RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject);
		
		DeactivateWindowHelp();
	}

	void OnClickSearchButton()
	{
		// Rejects blank input, the untouched prompt, and names shorter than two characters. For
		// example, "a" fails the length test, while " a" passes it because the length is measured
		// before trimming.
		if (string.IsNullOrEmpty(searchInputNameLabel.text.Trim())
			|| string.Equals(searchInputNameLabel.text, _defaultInputText)
			|| searchInputNameLabel.text.Length < 2)
		{
			NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.Guild_GuildNameLengthError ), 5.0f );
			return;
		}
		
		NetworkManager.instance.RequestFindGuild(searchInputNameLabel.text, DidOnClickSearchButton);
	}
	
	void DidOnClickSearchButton(ServerErrorType errorType, object data)
	{
		if ( errorType != ServerErrorType.OK )
		{
			NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
			return;
		}
		
		// Previous results are removed only after a successful reply, so a failed search leaves
		// the old rows visible.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject);
		
		_guildSearchList.Clear();
		_guildSearchList = data as List<GuildListComponent.GuildListInfo>;
		// No matches shows a message instead of an empty grid; the grid was already cleared above.
		if ( _guildSearchList.Count == 0 )
		{
			NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.Guild_SearchErrorNoname ), 5.0f );
			return;
		}
		
		for (int i = 0 ; i < _guildSearchList.Count ; ++ i)
		{
			GameObject tempGameObject = Instantiate( guildSearchListComponent ) as GameObject;
			GuildListComponent component = tempGameObject.GetComponent< GuildListComponent >();
			component.Init( _guildSearchList[i] );
			component.transform.parent = guildSearchListGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one;
		}
		
		guildSearchListGrid.repositionNow = true;
		StartCoroutine( RefreshList(guildSearchListGrid.transform.parent) );
	}
	
	void InitCreateGuildInfo()
	{
		_guildListInfo.guildName = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildNameInput );
		_defaultInputText = _guildListInfo.guildName;
		_guildListInfo.guildDesc = string.Empty;
		// "none" is the marker for "no symbol chosen"; CheckNeedToCreateField refuses to create a
		// guild while it remains.
		_guildListInfo.guildTextureId = "none";
		
		_guildListInfo.guildType = GuildType.PUBLIC;
		_guildListInfo.requiredTrophy = 0;
		_guildListInfo.guildRank = 0;
	}
	
	/// <summary>
	/// Pushes the draft into every creation-tab control; the type and condition labels are
	/// formatted by their own methods.
	/// </summary>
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
		// A trophy requirement of 0 is shown as the localized "none" text rather than the number.
		if (_guildListInfo.requiredTrophy == 0)
			createGuildConditionLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildCondition_None );
		else
			createGuildConditionLabel.text = _guildListInfo.requiredTrophy.ToString();
	}
	
	public void UpdateGuildType()
	{
		createGuildTypeLabel.text = _guildListInfo.guildType == GuildType.PUBLIC
		? LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open )
		: LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed );
	}
	
	public void OnClickCreateGuildTabButton()
	{
		recommendTabButton.isChecked = false;
		
		recommendTab.SetActive(false);
		invitationTab.SetActive(false);
		searchTab.SetActive(false);
		createTab.SetActive(true);

		// Opening the creation tab always starts a fresh draft, discarding any earlier input.
		InitCreateGuildInfo();
		UpdateCreateGuildInputField();
		
		DeactivateWindowHelp();
	}
	
	public void OnClickSelectGuildImageButton()
	{
		// Typed text is saved first because the image window's callback redraws the labels from
		// _guildListInfo, which would otherwise overwrite unsaved input.
		SaveInputField();
		WindowManager.instance.PushWindow< SelectGuildImageWindow >( DidOnClickSelectGuildImageButton, true );
	}
	
	public void DidOnClickSelectGuildImageButton( object arg )
	{
		// The selected image window returns the chosen symbol id as a string.
		_guildListInfo.guildTextureId = (string)arg;
		UpdateCreateGuildInputField();
	}
	
	public void OnClickCreateGuildButton()
	{
		// Validation runs first; the gold check only happens for a valid draft.
		if ( CheckNeedToCreateField() )
		{
			int needGold = ConfigDataTable.instance.guildGenerateCost;
			
			if ( needGold > 0 )
			{
				// With enough gold, CreateGuild is handed to SyncActionLogData as its callback,
				// and that callback sends the create request.
				if ( needGold <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold )
				{
					Main.instance.myPlayerDataManager.SyncActionLogData(CreateGuild, true, false, true);
				}
				else
				{
					// If the cost is greater than the gold capacity, no top-up could ever cover
					// it, so only an error is shown.
					if ( needGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity )
					{
						NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold ), 5 );
						return;
					}
					
					// Otherwise the popup offers the missing amount, for example 500 when the cost
					// is 1500 and the player holds 1000, and it re-enters this method as its
					// callback so every check runs again.
					PopupHelper.instance.NeedResourcePopup( 
						needGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, 
						NguiController.CostType.GOLD, 
						OnClickCreateGuildButton 
					);
				}
			}
		}
	}
	
	private void CreateGuild(JWWW.WWWItem item)
	{
		NetworkManager.instance.RequestGuildCreate(makeGuildListInfo() , DidOnClickCreateGuildButton);
	}
	
	public void DidOnClickCreateGuildButton(ServerErrorType errorType, object data)
	{
		if ( errorType != ServerErrorType.OK )
		{
			NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
			return;
		}
		
		// After the server confirms, the cost is deducted locally and the new name and symbol are
		// written to the player's data.
		Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(ConfigDataTable.instance.guildGenerateCost);
		Main.instance.myPlayerDataManager.playerData.basicData.guildName = _guildListInfo.guildName;
		Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = _guildListInfo.guildTextureId;
		
		if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
			Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();

		NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.Guild_GuildGenerateMessage ), 5 );
		
		// Ranking timestamps are reset so those lists are fetched again with the new guild.
		Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
		Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
		
		// Tabs are returned to the recommendation view so a later reopen starts there. The window
		// is then popped and the member window is pushed for the new guild.
		recommendTabButton.isChecked = true;
		recommendTab.SetActive(true);
		invitationTab.SetActive(false);
		searchTab.SetActive(false);
		createTab.SetActive(false);
		
		OnClickCloseButton();

		GuildJoinUserWindow.InitArguments tempArguments = new GuildJoinUserWindow.InitArguments();
		tempArguments.isNew = true;
		tempArguments.setFirstTab = true;
		
		WindowManager.instance.PushWindow< GuildJoinUserWindow >( tempArguments, true );
	}
	
	void SaveInputField()
	{	
		// Copies the labels' current text into the draft. Both validation and the image picker
		// rely on this happening before they read or redraw the draft.
		_guildListInfo.guildName = createInputNameLabel.text;
		_guildListInfo.guildDesc = createInputDescLabel.text;
	}

	public bool CheckNeedToCreateField()
	{
		SaveInputField();
		
		// Applies the same name rules as the search field. A name equal to _defaultInputText is
		// rejected, which is the create prompt when the creation tab was opened last.
		if (string.IsNullOrEmpty(_guildListInfo.guildName.Trim())
			|| string.Equals(_guildListInfo.guildName, _defaultInputText)
			|| _guildListInfo.guildName.Length < 2)
		{
			NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.Guild_GuildGenerateLengthError ), 5.0f );
			return false;
		}
		
		if (_guildListInfo.guildTextureId == "none")
		{
			NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.Guild_GuildGenerateSymbolError ), 5.0f );
			return false;
		}

		return true;
	}

	/// <summary>
	/// Builds the create request body, with "type" as the enum name (for example "PUBLIC") and the
	/// trophy requirement nested under "condition".
	/// </summary>
	private Dictionary<string, object> makeGuildListInfo()
	{
		var dictionaryInfo = new Dictionary<string, object>();
		dictionaryInfo.Add("name", _guildListInfo.guildName);
		dictionaryInfo.Add("desc", _guildListInfo.guildDesc);
		dictionaryInfo.Add("type", _guildListInfo.guildType.ToString());
		
		var dictionaryCondition = new Dictionary<string, object>();
		dictionaryCondition.Add("trophy", _guildListInfo.requiredTrophy);
		dictionaryInfo.Add("condition", dictionaryCondition);
		
		dictionaryInfo.Add("symbol", _guildListInfo.guildTextureId);
		
		return dictionaryInfo;
	}

	public void OnClickShowPrevTypeButton()
	{
		// With only two types, both arrow buttons simply toggle between PUBLIC and PRIVATE.
		if (_guildListInfo.guildType == GuildType.PUBLIC)
			_guildListInfo.guildType = GuildType.PRIVATE;
		else if (_guildListInfo.guildType == GuildType.PRIVATE)
			_guildListInfo.guildType = GuildType.PUBLIC;
		
		UpdateGuildType();
	}
	
	public void OnClickShowNextTypeButton()
	{
		if (_guildListInfo.guildType == GuildType.PUBLIC)
			_guildListInfo.guildType = GuildType.PRIVATE;
		else if (_guildListInfo.guildType == GuildType.PRIVATE)
			_guildListInfo.guildType = GuildType.PUBLIC;
		
		UpdateGuildType();
	}
	
	public void OnClickIncTrophyButton()
	{
		// Steps the requirement up by 100 and wraps past 3000 back to 0. For example, 2900 goes to
		// 3000, and the next click goes to 0.
		if (_guildListInfo.requiredTrophy + 100 <= 3000)
			_guildListInfo.requiredTrophy += 100;
		else
			_guildListInfo.requiredTrophy = 0;
		
		UpdateGuildCondition();
	}
	
	public void OnClickDecTrophyButton()
	{
		// Steps down by 100 and wraps below 0 to 3000, so a click at 0 goes straight to 3000.
		if (_guildListInfo.requiredTrophy - 100 >= 0)
			_guildListInfo.requiredTrophy -= 100;
		else
			_guildListInfo.requiredTrophy = 3000;
		
		UpdateGuildCondition();
	}
	
	public IEnumerator RefreshList(Transform targetTrans)
	{
		// Waits one frame so the grid's pending reposition can run before the scroll panel is
		// reset to its start.
		yield return null;
		
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
	}
}
