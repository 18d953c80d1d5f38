/*
 * Drives a tabbed friends window with four tabs: the player's friend list, the add-friend tab with
 * pending requests and recommendations, the Facebook game-friend list and the Facebook invite
 * list. Each tab button handler switches the tab objects, rebuilds that tab's grid from cached
 * lists or from a server or Facebook request, and resets the scroll position one frame later. The
 * handlers share _currentTabType and needRefresh. A handler returns at once when its tab is
 * already shown and needRefresh is false, so actions that change data set needRefresh and call
 * RefreshLastOpenedTab to force a rebuild. Long requests show a progress dialog that the list
 * builders hide again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using Player.Bg;
using Player.Social;
using RenriVo.Base;
using MiniJSON;
using System;
using System.Text;
using System.Linq;

public class FriendsWindow : BaseWindow	
{
	// Common.
	private List<FriendInfo> _friendList = new List<FriendInfo>();
	/// <summary>
	/// Recommended users for the add tab, replaced by each recommend-list or nickname-search
	/// response and reused while the recommend cache time has not passed.
	/// </summary>
	private List<FriendInfo> _friendRecommendList = new List<FriendInfo>();	
	private List<FriendInfo> _friendWaitingList = new List<FriendInfo>();	
	private List<FriendInfo> _kakaoGameFriendList = new List<FriendInfo>();
	private List<SocialUserInfo> _kakaoInviteList = new List<SocialUserInfo>();
	/// <summary>
	/// Maps a social user id to the server timestamp at which an invite to that user was last
	/// recorded; AddInvitedUserId writes the whole map to PlayerPrefs as JSON.
	/// </summary>
	public Dictionary<string, long> alreadyInvitedUserIdList = new Dictionary<string, long>();
	/// <summary>
	/// PlayerPrefs key under which alreadyInvitedUserIdList is stored.
	/// </summary>
	private string _invitedUserIdListKey = "invitedUserIdList";
	
	public GameObject helpButton;	
	public GameObject defaultFriendsWindowTabs;
	public GameObject kakaoFriendsWindowTabs;	
	
	// List.
	public UICheckbox listTabButton;
	public UICheckbox addTabButton;
	public UICheckbox kakaoListTabButton;
	public UICheckbox kakaoInviteTabButton;
	
	public GameObject listTab;
	public GameObject addTab;
	public GameObject kakaoListTab;
	public GameObject kakaoInviteTab;
	
	public UILabel kakaoListTabLabel;
	
	public GameObject friendsListComponentPrefab;	
	public UILabel friendsListCountLabel;	
	public UIGrid friendsListGrid;
	public UILabel listDesc;
	public UILabel noFriendLabel;	
	public UIImageButton sortByTrophyButton;	
	public UISprite upImage;
	public UISprite downImage;	
	
	public UILabel completedGoldLabel;
	public UILabel completedNectarLabel;	
	public GameObject collectButton;
	
	// Add.
	public UILabel waitingCountLabel;	
	public GameObject recommendedFriendComponent;
	public GameObject waitingUserComponent;	
	public UIGrid waitingFriendGrid;
	public UIGrid recommendFriendGrid;	
	public UILabel nicknameInputLabel;
	
	// Friends List.	
	public GameObject kakaoFriendsListComponentPrefab;
	public UIGrid kakaoGameFriendListGrid;
	public UILabel noKakaoGameFriendLabel;
	public UILabel kakaoGameFriendEmptyLabel;
	
	// Invite Friends.
	public GameObject kakaoFriendInviteComponentPrefab;
	public UIGrid kakaoInviteGrid;
	public UILabel pageLabel;
	/// <summary>
	/// Invite-list page count, set by ResetCurrentPageAndLastPage; _curPageNum below is 1-based.
	/// </summary>
	private int _lastPageNum;
	private int _curPageNum = 1;
	
	// Invite.
	public UILabel kakaoFriendInviteSum;
	public UILabel kakaoFriendInviteDesc;
	public UILabel[] kakaoFriendInviteCountLabels;
	public UILabel[] kakaoFriendInviteRewardLabels;
	public int totalInviteCount;
	public int todayInviteCount;
	
	// Refresh flag common, to manage tab switching.
	public bool needRefresh;

	// Current member variables.
	private SocialData _socialData;
	/// <summary>
	/// Server timestamp of the last Facebook LoadFriends call; 0 means friends have not been loaded
	/// since this window object was created, which forces a load.
	/// </summary>
	private long _connectingTimeKakaoFriends;
	public int currentFriendCount { get; private set; }
	
	/// <summary>
	/// Direction the next SortByTrophy call will use; it is flipped after each sort.
	/// </summary>
	private bool _isDescending;
	/// <summary>
	/// Set to NONE on disable so that the first tab handler after reopening always rebuilds.
	/// </summary>
	private TabType _currentTabType;
	/// <summary>
	/// Running totals used only inside OnClickCollectAllButton, reset to 0 at its start.
	/// </summary>
	private int _totalCollectableGold;
	private int _totalCollectableNectar;
	/// <summary>
	/// Placeholder text put into the nickname field, used by OnClickSearchButton to reject a search
	/// that still holds it.
	/// </summary>
	private string _defaultInputText = string.Empty;
	
	// Options when opening.
	public class InitArguments
	{
		public bool cannotChoiceFacebookorKakaoFriends;
		public bool forceFriendListTab;
	}
	
	private enum TabType
	{
		NONE = 0,
		FRIEND_LIST = 1,
		FRIEND_ADD = 2,
		SOCIAL_FRIEND_LIST = 3,
		SOCIAL_FRIEND_INVITE = 4,
	}
	
	/// <summary>
	/// Resetting the tab type and stopping coroutines means a reopened window rebuilds its tab and
	/// no pending RefreshList runs on a hidden grid.
	/// </summary>
	protected override void OnDisable()
	{
	    base.OnDisable();
	    _currentTabType = TabType.NONE;

		// To prevent exceptions appear when pressing the back button
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Shows or hides the Facebook tabs from the arguments, optionally forces the list tab, then
	/// reloads the friend list from the server and lets RefreshLastOpenedTab build whichever tab is
	/// checked.
	/// </summary>
	public override void Init (object windowInitArg)
	{
		base.Init (windowInitArg);
		
		// Apply arguments.
		InitArguments args = new InitArguments();
		
		// If you give arguments, do it discriminately.
		if(windowInitArg != null)
		{
			// With no argument, both Facebook tab buttons are shown; with an argument,
			// cannotChoiceFacebookorKakaoFriends hides them.
			args = windowInitArg as InitArguments;		
			
			kakaoListTabButton.gameObject.SetActive(!args.cannotChoiceFacebookorKakaoFriends);
			kakaoInviteTabButton.gameObject.SetActive(!args.cannotChoiceFacebookorKakaoFriends);
		}
		else
		{
			kakaoListTabButton.gameObject.SetActive(true);
			kakaoInviteTabButton.gameObject.SetActive(true);
		}		
		
		// Initial rendering.
		noFriendLabel.gameObject.SetActive(false);
		listDesc.gameObject.SetActive(false);
		
		// Cached social data shared with every handler below; it must be set before any tab is
		// built.
		_socialData = Main.instance.myPlayerDataManager.playerData.socialData;
		
		// Set tab menu label.
		SetFriendsListTabLabel();
		
		// Activate the SNS friend tab menu.
		defaultFriendsWindowTabs.SetActive(false);
		kakaoFriendsWindowTabs.SetActive(true);
		
		// Only the checkbox state is changed here; the list tab is built later, when
		// RefreshFriendList calls back into RefreshLastOpenedTab.
		if(args.forceFriendListTab == true)
		{
			listTabButton.isChecked = true;
			addTabButton.isChecked = false;
			kakaoListTabButton.isChecked = false;
			kakaoInviteTabButton.isChecked = false;
		}

		// Call the server API to refresh the last list on the tab.
		_socialData.RefreshFriendList(RefreshLastOpenedTab);
	}
	
	public override void Close ()
	{
		base.Close ();
	}

	// Call the server API to refresh the last list on the tab.
	public void RefreshLastOpenedTab()
	{
		// Checks the tabs in a fixed order: list, add, Facebook list, Facebook invite. The
		// Facebook tabs count only while their tab bar is active, and if no button is checked
		// nothing is rebuilt.
		if(listTabButton.isChecked == true)
		{
			OnClickListTabButton();
		}
		else if(addTabButton.isChecked == true)
		{
			OnClickAddTabButton();
		}
		else if(kakaoFriendsWindowTabs.activeSelf == true && kakaoListTabButton.isChecked == true)
		{
			OnClickKakaoGameFriendListTabButton();
		}
		else if(kakaoFriendsWindowTabs.activeSelf == true && kakaoInviteTabButton.isChecked == true)
		{
			OnClickKakaoInviteTabButton();
		}
	}
	
	/// <summary>
	/// Drops one user from the cached recommend list by uid and rebuilds the current tab; breaking
	/// right after Remove keeps the foreach from continuing over a changed list.
	/// </summary>
	public void RemoveFriendRecommend(long uid)
	{
		foreach(FriendInfo info in _friendRecommendList)
		{
			if(info.uid == uid)
			{
				_friendRecommendList.Remove(info);
				break;
			}
		}

		// Setting needRefresh first lets the current tab's handler pass its early-return guard.
		needRefresh = true;
		RefreshLastOpenedTab();
	}
	
	// Reset the friend list connected time.
	public void ResetFriendConnectedTime()
	{
		_socialData.ResetFriendConnectedTime();
	}	

	// Refresh the scroll position after loading list's UI.
	public IEnumerator RefreshList(Transform targetTrans)
	{
		// Waits one frame so the grid's pending reposition runs before the scroll is reset to the
		// top.
		yield return null;
		
		// Set the scroll bar to the top.
		targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
	}

	/// <summary>
	/// Deletes the social friend effect only when the boosting list exists and is empty, then
	/// closes the window.
	/// </summary>
	private void OnClickCloseButton()
	{
		// delete the socialfreind effect
		if(Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList != null)	// region of dict for socialfreind
			if(Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList.Count == 0)
				Main.instance.myPlayerDataManager.playerData.socialData.DeleteSocialFreindEffect();
			
		WindowManager.instance.PopWindow(null);
	}

	private void SetFriendsListTabLabel()
	{
        kakaoListTabLabel.text = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_FaceBookText);
	}	
	
	// Friend list tab, refresh all list.
	public void OnClickListTabButton()
	{
		// Re-clicking the shown tab does nothing unless needRefresh was set.
		if(_currentTabType == TabType.FRIEND_LIST && needRefresh == false)
		{
			return;
		}
		
		_currentTabType = TabType.FRIEND_LIST;
		
		needRefresh = false;
		
		listTabButton.isChecked = true;
		addTabButton.isChecked = false;
		kakaoListTabButton.isChecked = false;
		kakaoInviteTabButton.isChecked = false;

		// Unsorted so the grid keeps the child order in which CreateFriendList instantiates
		// entries.
		friendsListGrid.sorted = false;
		
		// Initial state is trophy descending.
		_isDescending = true;
		upImage.gameObject.SetActive(_isDescending);
		downImage.gameObject.SetActive(!_isDescending);		
		
		listTab.SetActive(true);
		addTab.SetActive(false);
		kakaoListTab.SetActive(false);
		kakaoInviteTab.SetActive(false);
		
		helpButton.SetActive(true);

		// Initial state collect button click disabled, it is enabled after creating the list.
		collectButton.GetComponent<UIImageButton>().isEnabled = false;
		
		// Collect stays disabled until RefreshCompletedResources runs at the end of
		// CreateFriendList.
		_socialData.CalculateCompleteGoldNectar();
		
		GetFriendList();

		DeactivateWindowHelp();
	}
	
	/// <summary>
	/// Reloads friends from the server; GetFriendResourceInfo then runs as the callback.
	/// </summary>
	public void GetFriendList()
	{
		_socialData.RefreshFriendList(GetFriendResourceInfo);
	}

	/// <summary>
	/// When connected to the social service, the collect lock time is stamped and boosting
	/// resources are read from the server first; otherwise the response handler is called directly
	/// with Succeed, so both paths reach CreateFriendList.
	/// </summary>
	private void GetFriendResourceInfo()
	{
		bool isSocialConnecting = _socialData.isSocialConnecting;
		if(isSocialConnecting == true)
		{
			// Set resource friend collect lock time.
			_socialData.socialResourceReceivedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			NetworkManager.instance.RequestFriendBoostingResourceRead(ResponseFriendBoostingResourceRead);
		}
		else
		{
			ResponseFriendBoostingResourceRead(ServerErrorType.Succeed, null);
		}		
	}

	/// <summary>
	/// On error a system message is shown for 5 seconds and the list is not rebuilt.
	/// </summary>
	private void ResponseFriendBoostingResourceRead(ServerErrorType errorType, object objData)
	{
		// Request resource friend list.
		if(errorType != ServerErrorType.Succeed)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);

			return;
		}

		// Create friend list.
		CreateFriendList();
	}
	
	// Friend list, recreate.
	public void CreateFriendList()
	{				
		// Takes the social data's list object itself, so the sort below also reorders that list.
		_friendList = _socialData.friendList;
			
		// Sorting by boosting time and levels.			
		_friendList.Sort(delegate(FriendInfo cmp1, FriendInfo cmp2) { 		
			// Ascending boostingTime, then descending level on equal times; for example times 10,
			// 5, 5 with levels 3, 2, 9 give the order (5,9), (5,2), (10,3).
			return cmp2.boostingTime == cmp1.boostingTime ? cmp2.level.CompareTo(cmp1.level) : cmp1.boostingTime.CompareTo(cmp2.boostingTime); 
		});						
		
		// Refresh again the existing friend list.
		friendsListGrid.gameObject.DeleteChildObject(true);
		
		// Create friend list grid.
		for(int i = 0; i < _friendList.Count; ++i)
		{		
			GameObject listGameObject = Instantiate(friendsListComponentPrefab)as GameObject;
			FriendListComponent listComponent = listGameObject.GetComponent<FriendListComponent>();
			listComponent.Init(_friendList[i]);			
			listComponent.transform.parent = friendsListGrid.transform;
			listComponent.transform.localPosition	= Vector3.zero;
			listComponent.transform.localScale 		= Vector3.one;			
		}			
	
		// Reorder.
		friendsListGrid.sorted = false;
		friendsListGrid.repositionNow = true;
		
		// Display friend list count + xx.
		currentFriendCount = _friendList.Count;
		
		// Shows the friend count against the configured maximum.
		friendsListCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_ListCount),
			currentFriendCount, ConfigDataTable.instance.maxFriendCount);				
		
		// Disable description if there is no friends.
		if(_friendList.Count > 0)
		{
            listDesc.gameObject.SetActive(true);
			noFriendLabel.gameObject.SetActive(false);

            listDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.SocialResourceWindow_Produce), 
				_socialData.totalSocialBoostingCount, ConfigDataTable.instance.socialBoostingRequestMaxCount);
		}
		else
		{
			listDesc.gameObject.SetActive(false);
			noFriendLabel.gameObject.SetActive(true);			
		}
		
		// Refresh scroll position.
		if(gameObject.activeSelf) StartCoroutine(RefreshList(friendsListGrid.transform.parent));
		
		RefreshCompletedResources();
	}
	
	/// <summary>
	/// Removes one friend from the local list by uid without rebuilding the grid; the break follows
	/// Remove so iteration stops before the list is enumerated again.
	/// </summary>
	public void DeleteFriend(long uid)
	{
		foreach(FriendInfo info in _friendList)
		{
			if(info.uid == uid)
			{
				_friendList.Remove(info);
				break;
			}
		}
	}
	
	// Sort friend list by trophy.
	private void SortByTrophy()
	{
		// Encodes the sort key in each child's name because a sorted grid orders children by name.
		// Descending uses int.MaxValue minus trophy, padded to 10 digits, plus 1000 minus level,
		// padded to 3; for trophy 1500 and level 20 that gives "2147482147980". Ascending gives
		// "0000001500020". Higher trophies therefore come first in descending mode, and on equal
		// trophies the higher level comes first.
		for(int labelIndex = 0; labelIndex < friendsListGrid.transform.childCount; ++labelIndex)
		{
			FriendListComponent listComponent = friendsListGrid.transform.GetChild(labelIndex).GetComponent<FriendListComponent>();
			
			if(listComponent != null)
			{
				if(_isDescending == true)
				{
					// Use maximum value - trophy to sort descending order. For operation simplification.
					friendsListGrid.transform.GetChild(labelIndex).gameObject.name = 
						(int.MaxValue - listComponent.friendInfo.trophy).ToString("D10") + (1000 - listComponent.friendInfo.level).ToString("D3");
				}
				else
				{
					// Become ascending.
					friendsListGrid.transform.GetChild(labelIndex).gameObject.name = 
						listComponent.friendInfo.trophy.ToString("D10") + (listComponent.friendInfo.level.ToString("D3"));
				}
			}
		}
		
		// Sorting only takes effect here; CreateFriendList turns sorting off again on every
		// rebuild.
		friendsListGrid.sorted = true;
		friendsListGrid.repositionNow = true;
		
		// Change sort button image.
		_isDescending = !_isDescending;
		
		upImage.gameObject.SetActive(_isDescending);
		downImage.gameObject.SetActive(!_isDescending);
	}
	
	/// <summary>
	/// Recalculates the finished gold and nectar totals and enables collect only when either total
	/// is above 0.
	/// </summary>
	public void RefreshCompletedResources()
	{
		_socialData.CalculateCompleteGoldNectar();
		
		completedGoldLabel.text = _socialData.totalGold.ToString();
		completedNectarLabel.text = _socialData.totalNectar.ToString();
		
		if(_socialData.totalGold > 0 || _socialData.totalNectar > 0)
		{
			collectButton.GetComponent<UIImageButton>().isEnabled = true;
		}
		else
		{
			collectButton.GetComponent<UIImageButton>().isEnabled = false;
		}
	}

	/// <summary>
	/// Collects finished friend boosts into storage without exceeding capacity. Entries are taken
	/// greedily in sorted order; an entry that would push stored plus already-taken amount over
	/// capacity is skipped and flags isOverstored. For example, with gold capacity 1000 and 800
	/// stored, entries of 150 and 100 give 150 taken and 100 skipped.
	/// </summary>
	private void OnClickCollectAllButton()
	{				
		BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
		bool isOverstored = false;
		List<object> objectList = new List<object>();
		List<SocialBoostingData> socialBoostingList = new List<SocialBoostingData>();
		List<SocialBoostingData> completeBoostList = Main.instance.myPlayerDataManager.playerData.socialData.getCompleteSocialBoostingDataList(0);
		_totalCollectableGold = 0;
		_totalCollectableNectar = 0;
		if(completeBoostList.Count > 0)
		{
			// The parameters are swapped, so this orders by type descending and then by
			// resourceValue descending, meaning larger amounts are tried first.
			completeBoostList.Sort(delegate(SocialBoostingData cmp2, SocialBoostingData cmp1)
			{
				return cmp1.type != cmp2.type ? cmp1.type.CompareTo(cmp2.type) : cmp1.resourceValue.CompareTo(cmp2.resourceValue); 		
			});

			for(int i = 0; i < completeBoostList.Count; ++i)
			{
				if(completeBoostList[i].type.ToLower() == "gold")
				{
					int addGold = completeBoostList[i].resourceValue;
					// The check includes amounts already taken in this loop, so several entries
					// cannot together overflow capacity.
					if((addGold + _totalCollectableGold + bgData.totalGold) > bgData.totalGoldCapacity)
					{
						isOverstored = true;
						continue;
					}
					else if((bgData.totalGold + addGold) <= bgData.totalGoldCapacity)
					{
						_totalCollectableGold += addGold;
						List<long> fbUid = new List<long>();
						fbUid.Add(completeBoostList[i].boostingTime);
						fbUid.Add(completeBoostList[i].fuid);
						// Each collected boost is logged as a two-item list of boostingTime and
						// friend uid.
						objectList.Add(fbUid);
						socialBoostingList.Add(completeBoostList[i]);
					}
				}
				if(completeBoostList[i].type.ToLower() == "nectar")
				{
					int addNectar = completeBoostList[i].resourceValue;
					if((addNectar + _totalCollectableNectar + bgData.totalNectar) > bgData.totalNectarCapacity)
					{
						isOverstored = true;
						continue;
					}
					else if((bgData.totalNectar + addNectar) <= bgData.totalNectarCapacity)
					{
						_totalCollectableNectar += addNectar;
						List<long> fbUid = new List<long>();
						fbUid.Add(completeBoostList[i].boostingTime);
						fbUid.Add(completeBoostList[i].fuid);
						objectList.Add(fbUid);
						socialBoostingList.Add(completeBoostList[i]);
					}
				}
			}
		}

		// If nothing fits, the message says storage is full when any entry was skipped for
		// capacity, and otherwise that there is nothing to collect; no request is sent.
		if(objectList.Count == 0)
		{
			if(isOverstored == true)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendsWindow_FullStorage), 5.0f);
			}
			else
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendsWindow_NoCompletedResources), 5.0f);
			return;
		}
		else
		{
			for(int i = 0; i < socialBoostingList.Count; ++i)
			{
				completeBoostList.Remove(socialBoostingList[i]);
			}
		}
		
		// The log request is sent, and the resources are then stored locally without waiting for a
		// response.
		NetworkManager.instance.RequestActionLogFriendResourceCollected(objectList);
		
		if(_totalCollectableGold > 0)
		{
			int addedGold;
			Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_totalCollectableGold, out addedGold);
		}
		if(_totalCollectableNectar > 0)
		{
			int addedNectar;
			Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(_totalCollectableNectar, out addedNectar);
		}

		SocialData socialData = Main.instance.myPlayerDataManager.playerData.socialData;
		// Removes the collected boosts from the social data, after which the current tab is
		// rebuilt through needRefresh.
		socialData.RemoveCollectList(socialBoostingList);

		NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendsWindow_CollectComplete), 5.0f);
		
		needRefresh = true;
		RefreshLastOpenedTab();
	}
	
	// Recommended friends add table.
	public void OnClickAddTabButton()
	{
		// Same guard as the list tab: a rebuild happens only on a tab change or when needRefresh
		// is set.
		if(_currentTabType == TabType.FRIEND_ADD && needRefresh == false)
		{
			return;
		}
		
		_currentTabType = TabType.FRIEND_ADD;
		
		needRefresh = false;
		
		listTabButton.isChecked = false;
		addTabButton.isChecked = true;
		kakaoListTabButton.isChecked = false;
		kakaoInviteTabButton.isChecked = false;
		
		listTab.SetActive(false);
		addTab.SetActive(true);
		kakaoListTab.SetActive(false);
		kakaoInviteTab.SetActive(false);
		
        helpButton.SetActive(false);

		// Initial input field's text.
		nicknameInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_FindNickname);
		// Stored so that a search with the unchanged placeholder can be rejected.
		_defaultInputText = nicknameInputLabel.text;
		
		// Initial list.
		recommendFriendGrid.gameObject.DeleteChildObject(true);
		waitingFriendGrid.gameObject.DeleteChildObject(true);
		
		// Request friend list only after the caching time has passed.
		if(_socialData.friendRecommendListConnectedTime == 0 || _friendRecommendList.Count == 0)
		{
			// No recommend list has been fetched yet, or it is empty, so the waiting list is
			// requested; its callback then requests the recommendations.
			NetworkManager.instance.RequestFriendWaitingList(callbackFriendWaitingList);
		}
		else
		{
			// Time since the last recommend response; past the configured caching time the lists
			// are requested again, otherwise both grids are rebuilt from the cached lists.
			long remainTime = JWWW.instance.serverTimestamp.GetDuration(_socialData.friendRecommendListConnectedTime);
			
			if(remainTime > ConfigDataTable.instance.friendRecommendListCachingTime)
			{
				NetworkManager.instance.RequestFriendWaitingList(callbackFriendWaitingList);
			}
			else
			{
				CreateFriendWaitingList();
				CreateFriendRecommendList();
			}
		}

		DeactivateWindowHelp();
	}
	
	// Callback from the friend waiting list request.
	public void callbackFriendWaitingList(ServerErrorType errorType, object p_Data)
	{
		// On error nothing is built and the recommend request is not sent either.
		if(errorType != ServerErrorType.Succeed) return;
		
		// Save data.
		_friendWaitingList = p_Data as List<FriendInfo>;

		// Request recommend data at the same time.
        NetworkManager.instance.RequestFriendRecommendList(callbackFriendRecommendList);
		
		// Create waiting friend list grid.
		CreateFriendWaitingList();
	}
	
	// Create friend waiting list.
	public void CreateFriendWaitingList()
	{
		// Adds one waiting-user row per pending request, passing true to AddFriendComponent.Init
		// to mark it as a waiting entry; callers clear the grid before this runs.
		for(int i = 0; i < _friendWaitingList.Count; ++i)
		{		
			GameObject listGameObject = Instantiate(waitingUserComponent)as GameObject;
			AddFriendComponent listComponent = listGameObject.GetComponent<AddFriendComponent>();
			listComponent.Init(_friendWaitingList[i], true);
			listComponent.transform.parent = waitingFriendGrid.transform;
			listComponent.transform.localPosition	= Vector3.zero;
			listComponent.transform.localScale 		= Vector3.one;
		}
		
		// The label shows the pending count against the configured maximum.
		waitingFriendGrid.repositionNow = true;
		
		// Initial pendinglabel.
		waitingCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_WaitingCount),	_friendWaitingList.Count, ConfigDataTable.instance.maxWaitFriendCount); 		
		
		// Refresh scroll position.
		StartCoroutine(RefreshList(waitingFriendGrid.transform.parent));
	}	
	
	// Callback from the friend recommend list request.
	public void callbackFriendRecommendList(ServerErrorType errorType, object p_Data)
	{
		// Shared by the recommend request and nickname search. It stamps the cache time, so for
		// the caching period the add tab shows whatever list arrived last, including search
		// results.
		if(errorType != ServerErrorType.Succeed) return;

		// Stamped only after success, so an error leaves the old cache time in place.
		_socialData.friendRecommendListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
		// Save data.
		_friendRecommendList = p_Data as List<FriendInfo>;			

		CreateFriendRecommendList();
	}
	
	// Delete waiting friend.
	public void DeleteFriendWaiting(long uid)
	{
		foreach(FriendInfo info in _friendWaitingList)
		{
			if(info.uid == uid)
			{
				_friendWaitingList.Remove(info);
				break;
			}
		}

		needRefresh = true;
		RefreshLastOpenedTab();
	}

	// New friend list.
	public void CreateFriendRecommendList()
	{
		// Adds one recommend row per user, passing false to AddFriendComponent.Init; the grid is
		// not cleared here.
		for(int i = 0; i < _friendRecommendList.Count; ++i)
		{		
			GameObject listGameObject = Instantiate(recommendedFriendComponent)as GameObject;
			AddFriendComponent listComponent = listGameObject.GetComponent<AddFriendComponent>();
			listComponent.Init(_friendRecommendList[i], false);
			listComponent.transform.parent = recommendFriendGrid.transform;
			listComponent.transform.localPosition	= Vector3.zero;
			listComponent.transform.localScale 		= Vector3.one;
		}		
	
		recommendFriendGrid.repositionNow = true;		
		
		// ScroolBar to 0.
		StartCoroutine(RefreshList(recommendFriendGrid.transform.parent));
	}	
	
	/// <summary>
	/// Rejects a blank or placeholder nickname with a system message; otherwise it clears the
	/// recommend grid and sends the search, whose result replaces the recommend list.
	/// </summary>
	private void OnClickSearchButton()
	{
		// Nickname search, invalid if empty input or default text.
		if(string.IsNullOrEmpty(nicknameInputLabel.text.Trim()) == true ||
			string.Equals(nicknameInputLabel.text, _defaultInputText) == true)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_FriendSearch), 5.0f);

			return;
		}

		// Initial list.
		recommendFriendGrid.gameObject.DeleteChildObject(false);

		// The raw label text, not the trimmed text, is sent as the nickname.
		NetworkManager.instance.RequestFriendFind(nicknameInputLabel.text, DidOnClickSearchButton);
	}

	/// <summary>
	/// Routes search results through the recommend callback, so they are stored and shown as
	/// recommendations.
	/// </summary>
	private void DidOnClickSearchButton(ServerErrorType errorType, object data)
	{
		callbackFriendRecommendList(errorType, data);
	}
	
	// kakao game friend list.
	public void OnClickKakaoGameFriendListTabButton()
	{
		// Same guard as the other tabs.
		if(_currentTabType == TabType.SOCIAL_FRIEND_LIST && needRefresh == false)
		{
			return;
		}
		
		_currentTabType = TabType.SOCIAL_FRIEND_LIST;
		
		needRefresh = false;
		
		listTabButton.isChecked = false;
		addTabButton.isChecked = false;
		kakaoListTabButton.isChecked = true;
		kakaoInviteTabButton.isChecked = false;
		
		listTab.SetActive(false);
		addTab.SetActive(false);
		kakaoListTab.SetActive(true);
		kakaoInviteTab.SetActive(false);
		
		helpButton.SetActive(false);

		DeactivateWindowHelp();
		
		// Hidden here and shown again by SetEmptyFriendsList when there is nothing to list.
		kakaoGameFriendEmptyLabel.gameObject.SetActive(false);
		
		RefreshFacebookGameFriends();
	}
	
	/// <summary>
	/// Clears the Facebook friend grid, shows the given message and hides the progress dialog, so
	/// every empty or error path ends with the dialog closed.
	/// </summary>
	private void SetEmptyFriendsList(LocalizationType stringType)
	{
		kakaoGameFriendListGrid.gameObject.DeleteChildObject(false);
		kakaoGameFriendEmptyLabel.gameObject.SetActive(true);
		kakaoGameFriendEmptyLabel.text = LocalizationTable.instance.GetString(stringType);

		// skipHideProgressDialog must be cleared before HideProgressDialog, since the Facebook
		// load sets it to keep the dialog up.
		NguiController.instance.skipHideProgressDialog = false;
		NguiController.instance.HideProgressDialog(false);
	}
	
	/// <summary>
	/// Without a Facebook link the tab shows a not-connected message. Otherwise friends are loaded
	/// from Facebook only when none were loaded before or the configured interval has passed, and
	/// in between the cached server list is reused.
	/// </summary>
	private void RefreshFacebookGameFriends()
	{
		if(GameServiceManager.instance.GetIntegrated(GameServiceManager.GameServiceType.Facebook))
		{
			// The dialog is kept up across the async load and is hidden by
			// CreateKakaoGameFriendList or SetEmptyFriendsList.
			NguiController.instance.ShowProgressDialog();
			NguiController.instance.skipHideProgressDialog = true;
			
			// Request friend list only after the connecting time has passed.
			if(_connectingTimeKakaoFriends == 0 || 
			   JWWW.instance.serverTimestamp.GetDuration(_connectingTimeKakaoFriends) > ConfigDataTable.instance.connectingTimeKakaoFriends)
			{
				// Stamped before the load starts, so a failed load is also throttled until the
				// interval passes.
				_connectingTimeKakaoFriends = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
				// The callback ignores success and always builds from whatever friends
				// GameServiceManager now holds.
				GameServiceManager.instance.LoadFriends(GameServiceManager.GameServiceType.Facebook, (success, type) =>
				{
					CreateFacebookGameFriendList(true);
				});
			}
			else
			{
				CreateFacebookGameFriendList(false);
			}
		}
		else
		{
			SetEmptyFriendsList(LocalizationType.FacebookFriendList_NotConnect);
		}
	}
	
	// Facebook friend list.
	private void GetFacebookGameFriendList(UnityEngine.SocialPlatforms.IUserProfile[] facebookUsers, bool isRefresh)
	{
		// Without a refresh the last server list in _kakaoGameFriendList is shown again.
		if(!isRefresh)
		{
			// Refresh friends list.
			CreateKakaoGameFriendList();
			
			return;
		}
		
		// No Facebook friends means nothing is sent to the server and the empty message is shown.
		if(facebookUsers == null ||	facebookUsers.Length < 1)
		{
			SetEmptyFriendsList(LocalizationType.FacebookFriendList_NoFriend);
			return;
		}

		// Sends every Facebook friend id under "friends_ids" so the server can return the ones who
		// play the game.
		Dictionary<string, object> dic = new Dictionary<string, object>();
		List<string> fbUidList = new List<string>();
		for(int i = 0; i < facebookUsers.Length; ++i)
		{
			fbUidList.Add(facebookUsers[i].id);
		}

		dic.Add("friends_ids", fbUidList);
		NetworkManager.instance.RequestFriendListFacebook(DidGetFacebookGameFriendList, dic);
	}
	
	private void DidGetFacebookGameFriendList(ServerErrorType error, object arg)
	{
		// The error value is not checked; a response that is not a friend list leaves
		// _kakaoGameFriendList null, and CreateKakaoGameFriendList then only hides the progress
		// dialog.
		_kakaoGameFriendList = arg as List<FriendInfo>;
		
		if(_kakaoGameFriendList != null)
		{
			for(int i = 0; i < _kakaoGameFriendList.Count; ++i)
			{
				UnityEngine.SocialPlatforms.IUserProfile userProfile = 
						GameServiceManager.instance.GetFriend(GameServiceManager.GameServiceType.Facebook, _kakaoGameFriendList[i].kakaoId);
				
				// Each friend gets a fresh SocialUserInfo; its profile fields are filled only when
				// GameServiceManager still knows the Facebook id.
				_kakaoGameFriendList[i].kakaoInfo = new SocialUserInfo();

				if(userProfile != null)
				{
					_kakaoGameFriendList[i].kakaoInfo.userProfile = userProfile;
					_kakaoGameFriendList[i].kakaoInfo.userId = userProfile.id;
					_kakaoGameFriendList[i].kakaoInfo.nickName = userProfile.userName;
					_kakaoGameFriendList[i].kakaoInfo.profileImageUrl = ((FacebookUserProfile)userProfile).imageUrl;
				}
				
				// This setting available only on the facebook boosting list.
				foreach (SocialBoostingData socialBoostingData in _socialData.boostingDataList)
				{
					// Copies the boosting time from boosts that are the player's own and target
					// this friend; if several match, the last one wins.
					if (_kakaoGameFriendList[i].uid == socialBoostingData.fuid &&
						socialBoostingData.isMine == true)
					{
						_kakaoGameFriendList[i].boostingTime = socialBoostingData.boostingTime;
					}
				}
			}
		}
		
		// Refresh friends list.
		CreateKakaoGameFriendList();
	}
	
	/// <summary>
	/// Hides the progress dialog, then rebuilds the Facebook friend grid sorted by trophy and then
	/// level, both descending, or shows the empty message.
	/// </summary>
	public void CreateKakaoGameFriendList()
	{
		NguiController.instance.skipHideProgressDialog = false;
		NguiController.instance.HideProgressDialog(false);
		
		// A null list returns after the dialog is hidden and leaves the old grid as it was.
		if(_kakaoGameFriendList == null)
		{
			return;
		}
		
		if(_kakaoGameFriendList.Count > 0)
		{
			// Sorting by trophy and levels.			
			_kakaoGameFriendList.Sort(delegate(FriendInfo cmp1, FriendInfo cmp2) { return cmp2.trophy == cmp1.trophy ? cmp2.level.CompareTo(cmp1.level) : cmp2.trophy.CompareTo(cmp1.trophy); });
			
			// Refresh again the existing friend list.
			kakaoGameFriendListGrid.gameObject.DeleteChildObject(true);
			
			// Create facebook friend list grid.
			for(int i = 0; i < _kakaoGameFriendList.Count; ++i)
			{		
				GameObject listGameObject = Instantiate(kakaoFriendsListComponentPrefab)as GameObject;
				KakaoFriendListComponent listComponent = listGameObject.GetComponent<KakaoFriendListComponent>();
				listComponent.Init(_kakaoGameFriendList[i]);
				// Zero-padded index names such as "00009" and "00010" keep name order equal to
				// list order.
				listComponent.name = i.ToString("D5");
				listComponent.transform.parent = kakaoGameFriendListGrid.transform;
				listComponent.transform.localPosition	= Vector3.zero;
				listComponent.transform.localScale 		= Vector3.one;			
			}	

			kakaoGameFriendListGrid.repositionNow = true;
			
			noKakaoGameFriendLabel.gameObject.SetActive(false);
			
			// Refresh scroll position.
			if(gameObject.activeSelf) StartCoroutine(RefreshList(kakaoGameFriendListGrid.transform.parent));
		}
		else
		{
			SetEmptyFriendsList(LocalizationType.FacebookFriendList_NoFriend);
			
			noKakaoGameFriendLabel.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Reads the friends GameServiceManager currently holds for Facebook and passes them on with
	/// the refresh flag.
	/// </summary>
	public void CreateFacebookGameFriendList(bool isRefresh)
	{
		UnityEngine.SocialPlatforms.IUserProfile[] localFriendList = GameServiceManager.instance.GetFriends(GameServiceManager.GameServiceType.Facebook);
		GetFacebookGameFriendList(localFriendList, isRefresh);
	}
	
	// Facebook invite.	
	private void OnClickKakaoInviteTabButton()
	{
		// Same guard as the other tabs.
		if(_currentTabType == TabType.SOCIAL_FRIEND_INVITE && needRefresh == false)
		{			
			return;
		}
		
		_currentTabType = TabType.SOCIAL_FRIEND_INVITE;
		
		needRefresh = false;
		
		listTabButton.isChecked = false;
		addTabButton.isChecked = false;
		kakaoListTabButton.isChecked = false;
		kakaoInviteTabButton.isChecked = true;
		
		listTab.SetActive(false);
		addTab.SetActive(false);
		kakaoListTab.SetActive(false);
		kakaoInviteTab.SetActive(true);
		
		helpButton.SetActive(false);

		DeactivateWindowHelp();
		
		// Invite windows.
		kakaoFriendInviteDesc.text = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_Desc);		

		string rewardTitle = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_RewardTitle);		
		string rewardDesc = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_RewardDesc);	
		
		// Fills one count and reward label pair per index, so kakaoFriendInviteRewardLabels and
		// both config arrays need at least as many entries as kakaoFriendInviteCountLabels.
		for(int i = 0; i < kakaoFriendInviteCountLabels.Length; ++i)
		{			
			kakaoFriendInviteCountLabels[i].text = string.Format(rewardTitle, ConfigDataTable.instance.kakaoInviteCounts[i]);
			kakaoFriendInviteRewardLabels[i].text = string.Format(rewardDesc, ConfigDataTable.instance.kakaoInviteRewards[i]);
		}

		RefreshInvitedUserId();
		
		// Get the social friend list from main.
		if(Main.instance.iSocialFriends != null)
		{
			// Uses the list kept on Main directly, so the sort below reorders that list.
			_kakaoInviteList = Main.instance.iSocialFriends.socialFriendsInfoList;
		}
		else
		{
			// With no list on Main, the invitable friends are loaded from Facebook, and the
			// callback sorts, pages and builds the grid, so this method stops here.
			GetFacebookFriendList();
			
			return;
		}		
		
		SortKakaoInviteList();
		
		ResetCurrentPageAndLastPage();
		
		CreateKakaoInviteList();
	}
	
	/// <summary>
	/// Orders by nickname ascending, then by userId descending when nicknames are equal.
	/// </summary>
	private void SortKakaoInviteList()
	{
		// Sorting by name.		
		if(_kakaoInviteList.Count > 0)
		{
			_kakaoInviteList.Sort(delegate(SocialUserInfo cmp1, SocialUserInfo cmp2) { return cmp2.nickName == cmp1.nickName ? 
				cmp2.userId.CompareTo(cmp1.userId) : cmp1.nickName.CompareTo(cmp2.nickName); });
		}
	}
	
	/// <summary>
	/// Returns to the first page and computes the page count at 5 per page; for example 12 users
	/// give ceil(2.4) = 3 pages and 0 users give 0.
	/// </summary>
	private void ResetCurrentPageAndLastPage()
	{
		_curPageNum = 1;
		_lastPageNum = Mathf.CeilToInt(_kakaoInviteList.Count / (float)5);
	}
	
	/// <summary>
	/// Shows the invite total from the social data, not the size of alreadyInvitedUserIdList.
	/// </summary>
	public void RefreshInvitedUserId()
	{
		kakaoFriendInviteSum.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_Sum), _socialData.totalInviteCount);			
	}
	
	/// <summary>
	/// Records the current timestamp for a user unless the stored one plus 2678400000 is still
	/// ahead of the server time, then saves the whole map to PlayerPrefs and refreshes the sum
	/// label.
	/// </summary>
	public void AddInvitedUserId(string userId)
	{
		// Store the invite time unless the user was invited within the last 31 days.
		if (!(alreadyInvitedUserIdList.ContainsKey(userId) && (alreadyInvitedUserIdList[userId] + 2678400000L) > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()))
		{
			alreadyInvitedUserIdList[userId] = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		}

		string json = Json.Serialize(alreadyInvitedUserIdList);
		
		PlayerPrefs.SetString(_invitedUserIdListKey, json);
		PlayerPrefs.Save();
		
		RefreshInvitedUserId();
	}
	
	/// <summary>
	/// Rebuilds only the current page. The first index is (page - 1) times the configured per-page
	/// count, so with 5 per page, page 3 shows indices 10 to 14 or fewer at the end of the list.
	/// </summary>
	public void CreateKakaoInviteList()
	{
		kakaoInviteGrid.gameObject.DeleteChildObject(true);
		
		if(_kakaoInviteList.Count > 0)
		{
			int currentNumberInPage = 0;
			
			// Rows stop at the per-page count or at the end of the list, whichever comes first.
			for(int i = (_curPageNum - 1) * ConfigDataTable.instance.maxFriendNumberPerPage; i < _kakaoInviteList.Count; ++i)
			{
				if(currentNumberInPage < ConfigDataTable.instance.maxFriendNumberPerPage)
				{
					GameObject listGameObject = Instantiate(kakaoFriendInviteComponentPrefab)as GameObject;
					KakaoFriendInviteComponent listComponent = listGameObject.GetComponent<KakaoFriendInviteComponent>();
					listComponent.Init(_kakaoInviteList[i]);
					listComponent.name = i.ToString("D5");
					listComponent.transform.parent = kakaoInviteGrid.transform;
					listComponent.transform.localPosition	= Vector3.zero;
					listComponent.transform.localScale 		= Vector3.one;
					listComponent.IUserProfile = _kakaoInviteList[i].userProfile;
					currentNumberInPage++;
				}
				else
				{
					break;
				}
			}
			
			// The page label is updated only when the list is not empty.
			pageLabel.text = string.Format("{0} / {1}", _curPageNum, _lastPageNum);
			
			kakaoInviteGrid.repositionNow = true;
			
			if(gameObject.activeSelf) StartCoroutine(RefreshList(kakaoInviteGrid.transform.parent));
		}
		
		// Runs on both the empty and non-empty paths, closing the dialog opened by
		// GetFacebookFriendList.
		NguiController.instance.skipHideProgressDialog = false;
		NguiController.instance.HideProgressDialog(false);
	}
	
	/// <summary>
	/// Paging methods do nothing at the matching end and otherwise clamp the target into 1 to
	/// _lastPageNum; for example, page 4 going back 10 lands on page 1.
	/// </summary>
	private void MoveBack10Page()
	{
		if(_curPageNum == 1) return;
		
		// Clamping keeps the target in range even when the jump goes past the first page.
		_curPageNum = Mathf.Clamp(_curPageNum - 10, 1, _lastPageNum);

		CreateKakaoInviteList();
	}
	
	private void MoveBack1Page()
	{
		if(_curPageNum == 1) return;
		
		_curPageNum = Mathf.Clamp(_curPageNum - 1, 1, _lastPageNum);

		CreateKakaoInviteList();
	}
	
	private void MoveNext10Page()
	{
		if(_curPageNum == _lastPageNum) return;
		
		// For example, with 7 pages, page 2 going forward 10 is clamped to page 7.
		_curPageNum = Mathf.Clamp(_curPageNum + 10, 1, _lastPageNum);

		CreateKakaoInviteList();
	}
	
	private void MoveNext1Page()
	{
		if(_curPageNum == _lastPageNum) return;
		
		_curPageNum = Mathf.Clamp(_curPageNum + 1, 1, _lastPageNum);

		CreateKakaoInviteList();
	}
	
	// Facebook friend list.
	public void GetFacebookFriendList()
	{
		// The dialog stays up until CreateKakaoInviteList or the failure branch hides it.
		NguiController.instance.ShowProgressDialog();
		NguiController.instance.skipHideProgressDialog = true;
		
		GameServiceManager.instance.LoadInvitableFriends(GameServiceManager.GameServiceType.Facebook, (success, type, array) =>
		{
			if(success)
			{
				// The list is replaced only on success; a failure keeps the previous entries and
				// grid.
				_kakaoInviteList.Clear();
				
				foreach(UnityEngine.SocialPlatforms.IUserProfile userProfile in array)
				{
					SocialUserInfo info = new SocialUserInfo();
					info.userId = userProfile.id;
					info.nickName = userProfile.userName;
					// Each profile is cast to FacebookUserProfile to read its image URL; any other
					// profile type throws InvalidCastException.
					info.profileImageUrl = ((FacebookUserProfile)userProfile).imageUrl;
					info.userProfile = userProfile;
					
					_kakaoInviteList.Add(info);
				}
				
				SortKakaoInviteList();
				
				ResetCurrentPageAndLastPage();
				
				CreateKakaoInviteList();
			}
			else
			{
				// On failure the dialog is hidden and nothing is rebuilt.
				NguiController.instance.skipHideProgressDialog = false;
				NguiController.instance.HideProgressDialog(false);
			}
		});
	}	
}
