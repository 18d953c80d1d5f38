/*
 * Runs the friends window, which has three main tabs: game friends (with list and add sub tabs),
 * social-platform friends (with list and invite sub tabs), and a recommender tab. Every tab
 * handler returns early when its tab is already showing, unless needRefresh is set. Otherwise it
 * toggles panels and either rebuilds its list from cached data or asks the server or social
 * platform, whose callbacks fill the private lists. Those lists become UI rows by instantiating a
 * prefab under a grid. Circular grids create only the rows that fit and rebind them later through
 * onItemChangeHandler callbacks. Cached data is timed with server timestamps, where 0 means "fetch
 * next time".
 */
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using RenriVo.Manager.GameService.Facebook;
using LocalizationSystem;
using MiniJSON;
using Player;
using Player.Basic;
using Player.Bg;
using Player.Social;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace RenriVo.GUI.Windows
{

    /// <summary>
    /// A window managed by WindowManager. Init must run first because it caches _socialData, which
    /// almost every other method reads. Tab handlers are public so that friend row components and
    /// other windows can force a rebuild through needRefresh and RefreshLastOpenedTab.
    /// </summary>
    public class FriendsWindow : BaseWindow
    {
        /// <summary>
        /// Options passed to Init as windowInitArg. When no argument is given, Init behaves as if
        /// both flags were false.
        /// </summary>
        public class InitArguments
        {
            /// <summary>
            /// When true, Init hides the social friend tab button so that tab cannot be chosen.
            /// </summary>
            public bool cannotChoiceSocialFriends = false;
            /// <summary>
            /// When true, Init checks only the game friend tab. RefreshLastOpenedTab then opens the
            /// game friend list, because Init has already marked the list sub tab as the selected
            /// one.
            /// </summary>
            public bool forceFriendListTab = false;
        }

        /// <summary>
        /// Tracks the top-level tab on screen. Each main tab handler compares against it to skip a
        /// redundant rebuild.
        /// </summary>
        [Skip]
        private enum MainTabType
        {
            NONE,
            GAME_FRIEND,
            SOCIAL_FRIEND,
            RECOMMENDER
        }

        /// <summary>
        /// Tracks the sub tab on screen. The recommender has no sub tabs and uses its own single
        /// value.
        /// </summary>
        [Skip]
        private enum TabType
        {
            NONE,
            GAME_FRIEND_LIST,
            GAME_FRIEND_ADD,
            SOCIAL_FRIEND_LIST,
            SOCIAL_FRIEND_INVITE,
            RECOMMENDER
        }


        /**
         * @defgroup ComponentVariables
         * @{
         */
        public GameObject helpButton;

        public UICheckbox gameFriendTabButton;
        public GameObject gameFriendTabRoot;
        /// <summary>
        /// The isEnabled flag of these two buttons also records which sub tab is selected: the
        /// disabled one is the current sub tab. OnClickGameFriendTabButton reads this to reopen the
        /// same sub tab.
        /// </summary>
        public UIImageButton gameFriendSubTabListButton;
        public UIImageButton gameFriendSubTabAddButton;
        public GameObject gameFriendListTab;
        public GameObject gameFriendAddTab;

        public UICheckbox socialFriendTabButton;
        public GameObject socialFriendTabRoot;
        /// <summary>
        /// Same convention as the game friend sub tab buttons: the disabled button marks the
        /// selected sub tab, and OnClickSocialFriendTabButton relies on this.
        /// </summary>
        public UIImageButton socialFriendSubTabListButton;
        public UIImageButton socialFriendSubTabInviteButton;
        public GameObject socialFriendListTab;
        public GameObject socialFriendInviteTab;
        public UILabel socialFriendTabLabel;
        public UILabel socialFriendSubTabListLabel;
        public UISprite socialFriendSubTabListImage;
        public UILabel socialFriendSubTabInviteLabel;
        public UISprite socialFriendSubTabInviteImage;

        public UICheckbox recommenderTabButton;
        public GameObject recommenderTab;
        //*** Game Friend list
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

        //*** Game Friend add
        public UILabel waitingCountLabel;
        /// <summary>
        /// Row prefab shared by the recommendation list and the nickname search results; it must
        /// carry an AddFriendComponent.
        /// </summary>
        public GameObject recommendedFriendComponent;
        /// <summary>
        /// Row prefab for incoming friend requests, initialised in waiting mode (second Init
        /// argument true).
        /// </summary>
        public GameObject waitingUserComponent;
        public UIGrid waitingFriendGrid;
        public UIGrid recommendGameFriendGrid;
        public UILabel gameFriendNicknameInputLabel;

        //*** Social Friend list
        public GameObject socialFriendsListComponentPrefab;
        /// <summary>
        /// Circular grid: only as many rows as fit the panel are created. Further entries are bound
        /// to reused rows through OnSocialFriendCircularItemChanged.
        /// </summary>
        public UICircularGrid socialGameFriendListGrid;
        public UILabel noSocialGameFriendLabel;
        public UILabel socialGameFriendEmptyLabel;
        public GameObject socialFriendListTabLineConnectButton;
        //*** Social Friend invite
        public GameObject socialFriendInviteComponentPrefab;
        /// <summary>
        /// Circular grid for invitable platform friends. At most ten rows are created, and the rest
        /// are bound through OnSocialInviteCircularItemChanged.
        /// </summary>
        public UICircularGrid socialInviteGrid;
        public UILabel socialFriendInviteSum;
        public UILabel socialFriendInviteDesc;
        /// <summary>
        /// Parallel to socialFriendInviteRewardLabels and to the config arrays
        /// socialFriendInviteCounts and socialFriendInviteRewards. The invite tab loops over this
        /// array's length, so the other three must be at least as long.
        /// </summary>
        public UILabel[] socialFriendInviteCountLabels;
        public UILabel[] socialFriendInviteRewardLabels;
        public UILabel noInvitableFriendsLabel;
        public UILabel invitableSocialFriendNicknameInputLabel;
        public GameObject socialFriendInviteTabLineConnectButton;

        //*** Recommender
        public GameObject RenaPanel;
        public GameObject InputPanel;
        public GameObject ResultPanel;
        public UILabel recommendationCount;
        public UILabel defaultRewardDesc;
        public UIInput inputNickName;
        public UILabel inputRewardDesc;
        public UILabel inputRewardGemCount;
        public GameObject InputRewardGemRoot;
        public GameObject submitButton;

        public GameObject nicknameInputGo;
        public GameObject rewardCompleteTextGo;
        /// <summary>
        /// The reward arrays below are indexed by reward grade. InitInputField walks them by the
        /// count of recommendRewardTable, except rewardsCompleteImageGo, which is walked by its own
        /// length.
        /// </summary>
        public GameObject[] rewardsCompleteImageGo;
        public UILabel[] rewardsConditionLabel;
        public GameObject[] rewardGemGo;
        public UILabel[] rewardsGemCountLabel;
        public GameObject[] rewardVoucherGo;
        public UILabel[] rewardsHeroLabel;
        /**
         * @}
         */



        //**Data Values
        private SocialData _socialData;
        /// <summary>
        /// Holds whatever list _socialData.friendList returns. It is refilled and re-sorted on each
        /// CreateFriendList.
        /// </summary>
        private List<FriendInfo> _friendList = new List<FriendInfo>();
        //*** Game Friend list
        public int currentFriendCount { get; private set; }
        /// <summary>
        /// Direction of the next trophy sort. SortByTrophy flips it after sorting, so consecutive
        /// presses alternate.
        /// </summary>
        private bool _isDescending = false;


        //*** Game Friend add
        private List<FriendInfo> _friendRecommendList = new List<FriendInfo>();
        private List<FriendInfo> _friendWaitingList = new List<FriendInfo>();

        //*** Social API
        private List<FriendInfo> _socialGameFriendList = new List<FriendInfo>();
        /// <summary>
        /// The full invitable list. _socialInviteSearchList holds the subset matching the last
        /// search, and isSocialFriendSearching decides which list the invite grid shows.
        /// </summary>
        private List<SocialUserInfo> _socialInviteList = new List<SocialUserInfo>();
        private List<SocialUserInfo> _socialInviteSearchList = new List<SocialUserInfo>();
        /// <summary>
        /// Maps a platform user id to the server timestamp of the invite. AddInvitedUserId writes
        /// the whole map as JSON to PlayerPrefs under _invitedUserIdListKey.
        /// </summary>
        public Dictionary<string, long> alreadyInvitedUserIdList = new Dictionary<string, long>();
        private string _invitedUserIdListKey = "invitedUserIdList";

        //***Tab Type 
        private MainTabType _currentMainTabType = MainTabType.NONE;
        /// <summary>
        /// Leaving the add tab while search results are shown discards them. This clears
        /// _friendRecommendList, so the next visit sees an empty list and refetches recommendations
        /// from the server instead of showing stale search hits.
        /// </summary>
        private TabType currentTabType
        {
            get
        {
                return _currentTabType;
        }
            set
            {
                if (_currentTabType == TabType.GAME_FRIEND_ADD && value != TabType.GAME_FRIEND_ADD && isGameFriendSearching)
            {
                    _friendRecommendList.Clear();
                    RenriVoUtility.DeleteChildObject(recommendGameFriendGrid.gameObject, true);
                    isGameFriendSearching = false;
                }
                _currentTabType = value;
            }
        }
        private TabType _currentTabType = TabType.NONE;
        /// <summary>
        /// Server timestamp of the last recommendation fetch. Zero forces
        /// OnClickRecommenderTabButton to request again.
        /// </summary>
        private long _recommenderConnectedTime = 0;

        /// <summary>
        /// Throttle stamps for loading platform friends and invitable friends. Zero means "load on
        /// next visit", and failures reset the stamp to zero so the next visit retries.
        /// </summary>
        private long _connectingTimeSocialFriends = 0;
        private long _connectingTimeSocialInviteFriends = 0;
        /// <summary>
        /// Set after a collect-all empties the boosting list, so the next GetFriendResourceInfo
        /// goes to the server instead of skipping the request.
        /// </summary>
        private bool _resetSocialBoosting = false;

        /// <summary>
        /// Lets a tab handler run even when its tab is already showing. Sub tab handlers and the
        /// recommender handler clear it. Main game and social tab handlers leave it set so the sub
        /// tab handler they call also rebuilds.
        /// </summary>
        public bool needRefresh = false;
        public bool isGameFriendSearching = false;
        public bool isSocialFriendSearching = false;
        public int totalInviteCount = 0;
        public int todayInviteCount = 0;

        /// <summary>
        /// Placeholder text of whichever search field was last opened. A search whose text equals
        /// it counts as empty. Both the add tab and the invite tab overwrite it on entry.
        /// </summary>
        private string _defaultInputText = string.Empty;

        /// <summary>
        /// Blocks repeated collect-all presses until the server response arrives or the
        /// storage-full check fails.
        /// </summary>
        private bool isClicked = false;

        //*** Functions

        /**
         * @defgroup CoreDelegateFunctions
         * @{
         */
        protected override void OnDisable()
        {
            // Resetting both tab trackers makes the next opening rebuild from scratch. Setting
            // currentTabType through the property also discards search results. StopAllCoroutines
            // cancels any half-finished list generation or scroll reset.
            base.OnDisable();
            _currentMainTabType = MainTabType.NONE;
            currentTabType = TabType.NONE;
            StopAllCoroutines();
        }

        /// <summary>
        /// Sets up sub tab state and tab visibility, then asks the social data to refresh friends.
        /// Building the actual tab content happens later, in RefreshLastOpenedTab, once that
        /// refresh calls back.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            InitArguments args = new InitArguments();

            // With an argument, the social tab's visibility follows cannotChoiceSocialFriends.
            // Without one, the tab is always shown.
            if (windowInitArg != null)
            {
                args = windowInitArg as InitArguments;
                socialFriendTabButton.gameObject.SetActive((args.cannotChoiceSocialFriends) ? false : true);
            }
            else
            {
                socialFriendTabButton.gameObject.SetActive(true);
            }

            noFriendLabel.gameObject.SetActive(false);
            listDesc.gameObject.SetActive(false);


            _resetSocialBoosting = false;
            _socialData = Main.instance.myPlayerDataManager.playerData.socialData;
            /********** UI Initialize **********/
            UpdateUISocailInfo();

            //** Game Friend Initailize
            gameFriendSubTabListButton.isEnabled = false;
            gameFriendSubTabAddButton.isEnabled = true;

            //** Social Friend Initialize
            socialFriendSubTabListButton.isEnabled = false;
            socialFriendSubTabInviteButton.isEnabled = true;
            /********** **** **** **** **** **** ********/

            if (args.forceFriendListTab)
            {
                gameFriendTabButton.isChecked = true;
                socialFriendTabButton.isChecked = false;
                recommenderTabButton.isChecked = false;
            }

            // RefreshLastOpenedTab runs as the completion callback, so no tab is built until
            // friend data is current. Which tab opens depends on which checkbox is checked at that
            // moment.
            _socialData.RefreshFriendList(RefreshLastOpenedTab);

            #region 5.1App Initialize
            // The recommender tab and its button are hidden entirely when the server message's
            // recommendFlag is false.
            if (JWWW.instance.serverMessage.recommendFlag == false)
            {
                recommenderTab.SetActive(false);
                recommenderTabButton.gameObject.SetActive(false);
            }
            #endregion

            // Places the gem icon just after the reward description text: x = description x + icon
            // width + description scale × printed text width. For example, with the description at
            // x 10, scale 1, printed width 120, and root scale 0.5 times child scale 40 (iconScale
            // 20), the icon lands at 10 + 20 + 120 = 150.
            float iconScale = InputRewardGemRoot.transform.localScale.x * InputRewardGemRoot.transform.GetChild(0).localScale.x;
            UIFont font = inputRewardDesc.font;
            Vector2 descSize = font.CalculatePrintedSize(inputRewardDesc.text, inputRewardDesc.supportEncoding, inputRewardDesc.symbolStyle);
            float iconPosX = inputRewardDesc.transform.localPosition.x + iconScale + inputRewardDesc.transform.localScale.x * descSize.x;
            InputRewardGemRoot.transform.localPosition = new Vector3(iconPosX, InputRewardGemRoot.transform.localPosition.y, InputRewardGemRoot.transform.localPosition.z);

            UpdateLineConnectButton();
        }

        /// <summary>
        /// Both platform connect buttons are hidden unconditionally here, whatever the current
        /// platform.
        /// </summary>
        public void UpdateLineConnectButton()
        {
            socialFriendListTabLineConnectButton.SetActive(false);
            socialFriendInviteTabLineConnectButton.SetActive(false);
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Re-runs the handler of whichever main tab is checked, trying game, then social, then
        /// recommender. If the same tab is already showing and needRefresh is false, that handler
        /// returns at once, so callers that want a rebuild set needRefresh first.
        /// </summary>
        public void RefreshLastOpenedTab()
        {
            if (gameFriendTabButton.isChecked)
            {
                OnClickGameFriendTabButton();
            }
            else if (socialFriendTabButton.isChecked)
            {OnClickSocialFriendTabButton();}
            else if (recommenderTabButton.isChecked)
            {OnClickRecommenderTabButton();}
        }

        /// <summary>
        /// Removes only the first entry with this uid. The break matters: removing from a list
        /// inside foreach and then continuing would throw on the next iteration. needRefresh then
        /// forces the current tab to rebuild.
        /// </summary>
        public void RemoveFriendRecommend(long uid)
        {
            foreach (FriendInfo friend in _friendRecommendList)
            {
                if (friend.uid == uid)
                {
                    _friendRecommendList.Remove(friend);
                    break;
                }
            }
            needRefresh = true;
            RefreshLastOpenedTab();
        }

        //***  홈을 나갔다 돌아온 후 친구 정보가 갱신되도록 초기화 시키는 메서드
        public void ResetFriendConnectedTime()
        {
            _socialData.ResetFriendConnectedTime();
        }
        /**
         * @}
         */

        public IEnumerator RefreshList(Transform targetTrans)
        {
            yield return null;
            targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
        }


        /**
         * @defgroup UIDelegateFunctions
         * @{
         */
        [SkipRename]
        private void OnClickCloseButton()
        {
            if (Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList != null &&
                Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList.Count == 0)
            {
                Main.instance.myPlayerDataManager.playerData.socialData.DeleteSocialFreindEffect();
            }

            WindowManager.instance.PopWindow(null);
        }
        /**
         * @}
         */

        private void UpdateUISocailInfo()
        {
            socialFriendSubTabListLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_PlayingGameFriends);
            socialFriendSubTabInviteLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_PlatformFriendsInvite);

            switch (GameServiceManager.instance.currentIntegratedServiceType)
            {
                case GameServiceManager.GameServiceType.Line:
                    socialFriendTabLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LineFriends);
                    socialFriendSubTabListImage.spriteName = "lineicon";
                    socialFriendSubTabInviteImage.spriteName = "lineicon";
                    break;
                case GameServiceManager.GameServiceType.None:
                    socialFriendTabLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_FacebookFriends);
                    socialFriendSubTabListImage.spriteName = "facebookicon";
                    socialFriendSubTabInviteImage.spriteName = "facebookicon";
                    break;
                default:
                    socialFriendTabLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_FacebookFriends);
                    socialFriendSubTabListImage.spriteName = "facebookicon";
                    socialFriendSubTabInviteImage.spriteName = "facebookicon";
                    break;
            }
        }

        #region Game Friend Tab Area

        [SkipRename]
        public void OnClickGameFriendTabButton()
        {
            if (_currentMainTabType == MainTabType.GAME_FRIEND && needRefresh == false)
        {
            return;
        }

            _currentMainTabType = MainTabType.GAME_FRIEND;

            gameFriendTabButton.isChecked = true;
            socialFriendTabButton.isChecked = false;
            recommenderTabButton.isChecked = false;

            gameFriendTabRoot.SetActive(true);
            gameFriendSubTabListButton.gameObject.SetActive(true);
            gameFriendSubTabAddButton.gameObject.SetActive(true);

            socialFriendTabRoot.SetActive(false);
            socialFriendSubTabListButton.gameObject.SetActive(false);
            socialFriendSubTabInviteButton.gameObject.SetActive(false);
            recommenderTab.SetActive(false);

            helpButton.SetActive(true);

            if (gameFriendSubTabAddButton.isEnabled)
            {
                OnClickGameFriendTabListButton();
            }
            else if (gameFriendSubTabListButton.isEnabled)
            {
                OnClickGameFriendTabAddButton();
            } 
        }

        #region Friend List

        [SkipRename] 
        public void OnClickGameFriendTabListButton()
        {
            if (currentTabType == TabType.GAME_FRIEND_LIST && needRefresh == false)
        {
            return;
        }

            currentTabType = TabType.GAME_FRIEND_LIST;
            needRefresh = false;

            gameFriendSubTabListButton.isEnabled = false;
            gameFriendSubTabAddButton.isEnabled = true;

            // An unsorted grid keeps children in insertion order. That order is the boosting-time
            // order produced by CreateFriendList.
            friendsListGrid.sorted = false;
            _isDescending = true;
            upImage.gameObject.SetActive(_isDescending);
            downImage.gameObject.SetActive(!_isDescending);

            gameFriendListTab.SetActive(true);
            gameFriendAddTab.SetActive(false);
            socialFriendListTab.SetActive(false);
            socialFriendInviteTab.SetActive(false);
            recommenderTab.SetActive(false);

            // Disabled until RefreshCompletedResources, at the end of CreateFriendList, decides
            // whether collecting is possible.
            collectButton.GetComponent<UIImageButton>().isEnabled = false;

            _socialData.CalculateCompleteGoldNectar();

            // Starts the chain RefreshFriendList → GetFriendResourceInfo →
            // ResponseFriendBoostingResourceRead → CreateFriendList.
            GetFriendList();

            DeactivateWindowHelp();
        }


        public void GetFriendList()
        {
            _socialData.RefreshFriendList(GetFriendResourceInfo);
        }

        /// <summary>
        /// Asks the server for boosting resources only when a reset is pending or the social data
        /// reports it is connecting, and stamps the receive time first. Otherwise it calls the
        /// response handler directly with Succeed and null, skipping the network.
        /// </summary>
        private void GetFriendResourceInfo()
        {
            bool isConnect = _socialData.isSocialConnecting;
            if (_resetSocialBoosting || isConnect)
            {
                _resetSocialBoosting = false;
            _socialData.socialResourceReceivedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            NetworkManager.instance.RequestFriendBoostingResourceRead(ResponseFriendBoostingResourceRead);//*** Friend Boosting Resource Read.
            }
            else
            {
                ResponseFriendBoostingResourceRead(ServerErrorType.Succeed, null);
            }
        }

        #region ********* Boosting *********
        /// <summary>
        /// On error the message is shown and the list is left as it was. On success the response
        /// data is not read; the list is rebuilt from _socialData.
        /// </summary>
        private void ResponseFriendBoostingResourceRead(ServerErrorType errorType, object objData)
        {
            if (errorType.IsError())
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            return;
        }

            CreateFriendList();
        }
        #endregion

        /// <summary>
        /// Sorts by boostingTime ascending, with ties broken by level descending. For example,
        /// A(boost 0, level 5), B(boost 0, level 9) and C(boost 100) become B, A, C.
        /// </summary>
        public void CreateFriendList()
        {
            //**Client Create Process
            _friendList = _socialData.friendList;
            _friendList.Sort(delegate(FriendInfo cmp1, FriendInfo cmp2) 
            {
                if (cmp2.boostingTime == cmp1.boostingTime)
                {return cmp2.level.CompareTo(cmp1.level);}
                return cmp1.boostingTime.CompareTo(cmp2.boostingTime);
            });
            // Old rows are destroyed before new ones are added. Without this, each rebuild would
            // append duplicates.
            RenriVoUtility.DeleteChildObject(friendsListGrid.gameObject, true);

            for (int i = 0; i < _friendList.Count; i++)
            {
                GameObject cloneFriend = (GameObject)GameObject.Instantiate(friendsListComponentPrefab);
                FriendListComponent friend = cloneFriend.GetComponent<FriendListComponent>();
                friend.Init(_friendList[i]);
                // Reparenting keeps the world transform, so local position and scale are reset to
                // let the grid control placement and size.
                friend.transform.parent = friendsListGrid.transform;
                friend.transform.localPosition = Vector3.zero;
                friend.transform.localScale = Vector3.one;
            }

            friendsListGrid.sorted = false;
            friendsListGrid.repositionNow = true;

            currentFriendCount = _friendList.Count;
            // Shows the current friend count against the configured maximum.
            friendsListCountLabel.text =
                string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_ListCount), currentFriendCount, ConfigDataTable.instance.maxFriendCount);

            if (_friendList.Count > 0)
            {
                listDesc.gameObject.SetActive(true);
                noFriendLabel.gameObject.SetActive(false);
                // When friends exist, the description shows the total boosting count against the
                // configured request maximum. Otherwise only the "no friend" label is shown.
                listDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.SocialResourceWindow_ProduceFriend), _socialData.totalSocialBoostingCount, ConfigDataTable.instance.socialBoostingRequestMaxCount);
            }
            else
            {
                listDesc.gameObject.SetActive(false);
                noFriendLabel.gameObject.SetActive(true);
            }

            // Unity refuses to start a coroutine on an inactive GameObject, so the scroll reset is
            // skipped while the window is hidden.
            if (gameObject.activeSelf)
            {
                StartCoroutine(RefreshList(friendsListGrid.transform.parent));
            }

            RefreshCompletedResources();
        }


        /// <summary>
        /// Removes only the first matching entry from the local list; no UI is rebuilt here.
        /// </summary>
        public void DeleteFriend(long uid)
        {
            foreach (FriendInfo friend in _friendList)
            {
                if (friend.uid == uid)
                {
                    _friendList.Remove(friend);
                    break;
                }
            }
        }

        [SkipRename]
        private void SortByTrophy()
        {
            // sorting game object name
            for (int i = 0; i < friendsListGrid.transform.childCount; ++i)
            {
                FriendListComponent component = friendsListGrid.transform.GetChild(i).GetComponent<FriendListComponent>();
                if (component != null)
                {
                    if (_isDescending)
                    {
                        friendsListGrid.transform.GetChild(i).gameObject.name = (int.MaxValue - component.friendInfo.trophy).ToString("D10") + (1000 - component.friendInfo.level).ToString("D3");
                    }
                    else
                    {
                        friendsListGrid.transform.GetChild(i).gameObject.name = component.friendInfo.trophy.ToString("D10") + component.friendInfo.level.ToString("D3");
                    }
                }
            }

            friendsListGrid.sorted = true;
            friendsListGrid.repositionNow = true;

            // The flag flips after sorting, so the arrows show the direction of the next press.
            _isDescending = !_isDescending;// sorting direction change

            upImage.gameObject.SetActive(_isDescending);
            downImage.gameObject.SetActive(!_isDescending);
        }

        /// <summary>
        /// Recomputes the completed gold and nectar totals and shows them. Collecting is enabled
        /// only when the social data reports isMultiBoosting.
        /// </summary>
        public void RefreshCompletedResources()
        {
            _socialData.CalculateCompleteGoldNectar();
            completedGoldLabel.text = _socialData.totalGold.ToString();
            completedNectarLabel.text = _socialData.totalNectar.ToString();

            if (_socialData.isMultiBoosting == true)
            {
                collectButton.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                collectButton.GetComponent<UIImageButton>().isEnabled = false;
            }
        }

        #region Collect All Button on Friend List

        [SkipRename]
        private void OnClickCollectAllButton()
        {
            if (isClicked) return;
            isClicked = true;


            BgData recentBgData = Main.instance.myPlayerDataManager.playerData.bgData;
            if (recentBgData.totalGold == recentBgData.totalGoldCapacity ||
                recentBgData.totalNectar == recentBgData.totalNectarCapacity)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendsWindow_FullStorage), 5.0f);
                isClicked = false;
                return;
            }

            //멀티 부스트
            NetworkManager.instance.RequestFriendMultiBoosting(ResponseFriendMultiBoosting);
        }

        /// <summary>
        /// Runs only when response data is present; otherwise it just releases the click guard.
        /// Missing keys leave their defaults of zero or an empty list.
        /// </summary>
        private void ResponseFriendMultiBoosting(ServerErrorType errorType, object p_Data)
        {
            if (p_Data != null)
            {
                #region Sheet 12. BH
                Dictionary<string, object> responseData = p_Data as Dictionary<string, object>;
                int collected_resource = 0;
                List<long> collected_fuids = new List<long>();
                List<long> boost_fuids = new List<long>();
                int remain_nectar = 0;
                int remain_gold = 0;
                // Object로 받은 데이터 타입 확정
                if (responseData.ContainsKey("collected_resource"))
                {
                    collected_resource = responseData.GetInt("collected_resource");
                }
                if (responseData.ContainsKey("collected_fuids"))
                {
                    // MiniJSON yields number arrays as List<object> holding boxed longs, so each
                    // element is unboxed with a direct (long) cast.
                    List<object> obj_collected_fuids = responseData.GetObject("collected_fuids") as List<object>;
                    if (obj_collected_fuids != null)
                    {
                        for (int i = 0; i < obj_collected_fuids.Count; ++i)
                        {
                            collected_fuids.Add((long)obj_collected_fuids[i]);
                        }
                    }
                }
                if (responseData.ContainsKey("boost_fuids"))
                {
                    List<object> obj_boost_fuids = responseData.GetObject("boost_fuids") as List<object>;
                    if (obj_boost_fuids != null)
                    {
                        for (int i = 0; i < obj_boost_fuids.Count; ++i)
                        {
                            boost_fuids.Add((long)obj_boost_fuids[i]);
                        }
                    }
                }
                if (responseData.ContainsKey("remain_nectar"))
                {
                    remain_nectar = responseData.GetInt("remain_nectar");
                }
                if (responseData.ContainsKey("remain_gold"))
                {
                    remain_gold = responseData.GetInt("remain_gold");
                }
                //자원량 확정
                PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
                // The server sends remaining totals, not deltas, so the amount gained is remaining
                // minus local. For example, local gold 300 and remain_gold 450 store 150. A result
                // of zero or less, including a missing key read as 0, stores nothing.
                int addedGold = (remain_gold - playerData.bgData.totalGold);
                int addedNectar = (remain_nectar - playerData.bgData.totalNectar);

                if ((remain_gold - playerData.bgData.totalGold) > 0)
                {
                    int carryOverLoss;//넘치면 버림
                    playerData.bgData.StoreGold(addedGold, out carryOverLoss);
                }
                if ((remain_nectar - playerData.bgData.totalNectar) > 0)
                {
                    int carryOverLoss;//넘치면 버림
                    playerData.bgData.StoreNectar(addedNectar, out carryOverLoss);
                }

                // Hands the collected and boosted friend ids to the social data before the
                // follow-up counters and effect are updated.
                _socialData.CollectCompletedSocialBoosting(collected_fuids, boost_fuids);
                if (collected_fuids != null || boost_fuids != null)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendsWindow_CollectComplete), 5.0f);
                    playerData.socialData.ResetsocialResourceReceivedTime();
            playerData.socialData.CreateSocialFreindEffect(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.compBgObject.transform, false);
            playerData.achievementData.AccumulateAchievementTargetCount("boost_socialResource", 1);
            playerData.socialData.mySocialBoostingCount++;
            playerData.socialData.totalSocialBoostingCount++;
                }

                // If no boosting data remains, the reset flag makes the GetFriendResourceInfo call
                // below re-read resources from the server.
                if (_socialData.boostingDataList.Count == 0)
                {
                    _resetSocialBoosting = true;
                }

                // Reports the collect to the analytics tracker: player level, friend count and the
                // computed gold and nectar gains.
                FiveRocksManager.instance.TrackResourceBoost(playerData.basicData.level,
                                                             _friendList.Count,
                                                             addedGold,
                                                             addedNectar);
                #endregion

                // Rebuilds the friend list through the usual resource-read path so the rows show
                // the new boosting state.
                GetFriendResourceInfo();
            }

            isClicked = false;
        }
        #endregion
        #endregion

        #region AddFriend tab area

        [SkipRename]
        public void OnClickGameFriendTabAddButton()
        {
            if (currentTabType == TabType.GAME_FRIEND_ADD && needRefresh == false)
        {
            return;
        }

            currentTabType = TabType.GAME_FRIEND_ADD;
            needRefresh = false;

            gameFriendSubTabListButton.isEnabled = true;
            gameFriendSubTabAddButton.isEnabled = false;

            gameFriendListTab.SetActive(false);
            gameFriendAddTab.SetActive(true);
            socialFriendListTab.SetActive(false);
            socialFriendInviteTab.SetActive(false);
            recommenderTab.SetActive(false);

            gameFriendNicknameInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_FindNickname);
            // The localized prompt becomes the placeholder that OnClickGameFriendAddSearchButton
            // treats as empty input.
            _defaultInputText = gameFriendNicknameInputLabel.text;

            RenriVoUtility.DeleteChildObject(recommendGameFriendGrid.gameObject, true);
            RenriVoUtility.DeleteChildObject(waitingFriendGrid.gameObject, true);
            
            if(_socialData.friendRecommendListConnectedTime == 0 || _friendRecommendList.Count == 0)
            {
                NetworkManager.instance.RequestFriendWaitingList(callbackFriendWaitingList);
            }
            else
            {
                long durationRecommendListTime = JWWW.instance.serverTimestamp.GetDuration(_socialData.friendRecommendListConnectedTime);
                if (durationRecommendListTime > ConfigDataTable.instance.friendRecommendListCachingTime)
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

            /// <summary>
            /// Requests run in sequence: the waiting list arrives first and is drawn at once, then
            /// recommendations are requested. Any failure stops the chain silently and leaves the
            /// grids empty.
            /// </summary>
            public void callbackFriendWaitingList(ServerErrorType errorType, object p_Data)
        {
                if (errorType != ServerErrorType.Succeed)
                return;

                _friendWaitingList = p_Data as List<FriendInfo>;
                NetworkManager.instance.RequestFriendRecommendList(callbackFriendRecommendList);
            CreateFriendWaitingList();
                }

        /// <summary>
        /// Only appends rows, so the caller must clear waitingFriendGrid first, as
        /// OnClickGameFriendTabAddButton does. The count label shows waiting requests against
        /// maxWaitFriendCount.
        /// </summary>
        public void CreateFriendWaitingList()
        {
            for (int i = 0; i < _friendWaitingList.Count; ++i)
            {
                GameObject cloneFriend = (GameObject)GameObject.Instantiate(waitingUserComponent);
                AddFriendComponent friend = cloneFriend.GetComponent<AddFriendComponent>();
                friend.Init(_friendWaitingList[i], true);
                friend.transform.parent = waitingFriendGrid.transform;
                friend.transform.localPosition = Vector3.zero;
                friend.transform.localScale = Vector3.one;
            }
            
            waitingFriendGrid.repositionNow = true;
            waitingCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_WaitingCount), _friendWaitingList.Count, ConfigDataTable.instance.maxWaitFriendCount);
            StartCoroutine(RefreshList(waitingFriendGrid.transform.parent));
        }



        /// <summary>
        /// Stamps the cache time, then removes anyone already in _friendList. It walks backwards so
        /// RemoveAt does not shift entries not yet visited. For example, [X, Y, Z] with Y a friend:
        /// i=2 keeps Z, i=1 removes Y, giving [X, Z].
        /// </summary>
        public void callbackFriendRecommendList(ServerErrorType errorType, object p_Data)
        {
                if (errorType != ServerErrorType.Succeed)
                return;

                _socialData.friendRecommendListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                _friendRecommendList = p_Data as List<FriendInfo>;
            for (int i = _friendRecommendList.Count - 1; i >= 0; --i)
            {
                foreach(var j in _friendList)
                {
                    if (j.uid == _friendRecommendList[i].uid)
                    {
                        _friendRecommendList.RemoveAt(i);
                        break;
                }
            }
        }
            CreateFriendRecommendList();
        }

        /// <summary>
        /// Filters search results the same way as recommendations and also stamps the cache time.
        /// The currentTabType setter clears these results when the add tab is left.
        /// </summary>
        private void DidFriendSearch(ServerErrorType errorType, object p_Data)
        {
            if (errorType.IsError())
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType);
                    return;
                    }

            _socialData.friendRecommendListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            _friendRecommendList = p_Data as List<FriendInfo>;

            for (int i = _friendRecommendList.Count - 1; i >= 0; --i)
            {
                foreach (var j in _friendList)
                {
                    if (j.uid == _friendRecommendList[i].uid)
                    {
                        _friendRecommendList.RemoveAt(i);
                        break;
                    }
                }
            }
            CreateFriendSearchList();
        }

        /// <summary>
        /// Removes the first matching waiting request, then forces the current tab to rebuild so
        /// the row disappears.
        /// </summary>
        public void DeleteFriendWaiting(long uid)
        {
            foreach(FriendInfo friend in _friendWaitingList)
            {
                if( friend.uid==uid)
                {
                    _friendWaitingList.Remove(friend);
                    break;
                }
            }
            needRefresh = true;
            RefreshLastOpenedTab();
        }

        /// <summary>
        /// Skips users already requested or already friends. Reposition is deferred to the grid's
        /// next update through repositionNow.
        /// </summary>
        public void CreateFriendRecommendList()
        {             
            for (int i = 0; i < _friendRecommendList.Count; ++i)
            {
                long uid = _friendRecommendList[i].uid;
                if (Main.instance.myPlayerDataManager.isAlreadyRequestFriend(uid) || Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(uid))
                {
                    continue;
                }
                    
                GameObject cloneFriend = (GameObject)GameObject.Instantiate(recommendedFriendComponent);
                AddFriendComponent friend = cloneFriend.GetComponent<AddFriendComponent>();
                friend.Init(_friendRecommendList[i], false);
                friend.transform.parent = recommendGameFriendGrid.transform;
                friend.transform.localPosition = Vector3.zero;
                friend.transform.localScale = Vector3.one;
            }

            recommendGameFriendGrid.repositionNow = true;

            StartCoroutine(RefreshList(recommendGameFriendGrid.transform.parent));
        }

        /// <summary>
        /// Unlike CreateFriendRecommendList, this does not skip pending requests or friends, and it
        /// repositions the grid immediately.
        /// </summary>
        public void CreateFriendSearchList()
        {
            for (int i = 0; i < _friendRecommendList.Count; ++i)
            {
                GameObject cloneFriend = (GameObject)GameObject.Instantiate(recommendedFriendComponent);
                AddFriendComponent friend = cloneFriend.GetComponent<AddFriendComponent>();
                friend.Init(_friendRecommendList[i], false);
                friend.transform.parent = recommendGameFriendGrid.transform;
                friend.transform.localPosition = Vector3.zero;
                friend.transform.localScale = Vector3.one;
            }

            recommendGameFriendGrid.Reposition();

            StartCoroutine(RefreshList(recommendGameFriendGrid.transform.parent));
        }

        #region Search Area on Add Friend Tab
        [SkipRename]
        private void OnClickGameFriendAddSearchButton()
        {

            if (string.IsNullOrEmpty(gameFriendNicknameInputLabel.text.Trim()) ||
                string.Equals(gameFriendNicknameInputLabel.text, _defaultInputText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_FriendSearch), 5.0f);
                return;
            }

            RenriVoUtility.DeleteChildObject(recommendGameFriendGrid.gameObject, false);
            NetworkManager.instance.RequestFriendFind(gameFriendNicknameInputLabel.text, DidFriendSearch);
            isGameFriendSearching = true;
        }
        #endregion
        #endregion
        #endregion

        #region Social Friend Tab Area

        [SkipRename]
        public void OnClickSocialFriendTabButton()
        {
            if (_currentMainTabType == MainTabType.SOCIAL_FRIEND && needRefresh == false)
            {
                return;
            }

            _currentMainTabType = MainTabType.SOCIAL_FRIEND;

            gameFriendTabButton.isChecked = false;
            socialFriendTabButton.isChecked = true;
            recommenderTabButton.isChecked = false;

            gameFriendTabRoot.SetActive(false);
            gameFriendSubTabListButton.gameObject.SetActive(false);
            gameFriendSubTabAddButton.gameObject.SetActive(false);

            socialFriendTabRoot.SetActive(true);
            socialFriendSubTabListButton.gameObject.SetActive(true);
            socialFriendSubTabInviteButton.gameObject.SetActive(true);
            recommenderTab.SetActive(false);

            helpButton.SetActive(false);

            if (socialFriendSubTabListButton.isEnabled)
            {
                OnClickSocialFriendTabInviteButton();
            }
            else if (socialFriendSubTabInviteButton.isEnabled)
            {
                OnClickSocialFriendTabListButton();
            }
        }

        [SkipRename]
        private void OnClickLineConnectButton()
        {
        }

        private void GameServiceLoginResultCallback(GameServiceManager.GameServiceType type, bool success)
        {
        }

        [SkipRename]
        public void OnClickSocialFriendTabListButton()
        {
            if (currentTabType == TabType.SOCIAL_FRIEND_LIST && needRefresh == false)
        {
            return;
        }

            currentTabType = TabType.SOCIAL_FRIEND_LIST;
            needRefresh = false;

            socialFriendSubTabListButton.isEnabled = false;
            socialFriendSubTabInviteButton.isEnabled = true;
            gameFriendListTab.SetActive(false);
            gameFriendAddTab.SetActive(false);
            socialFriendListTab.SetActive(true);
            socialFriendInviteTab.SetActive(false);
            recommenderTab.SetActive(false);

            DeactivateWindowHelp();
            socialGameFriendEmptyLabel.gameObject.SetActive(false);
            RefreshSocialGameFriends();
        }

        #region Facebook Friends
        /// <summary>
        /// Clears the grid, shows the given message, and closes the loading dialog.
        /// skipHideProgressDialog is cleared right before HideProgressDialog wherever this window
        /// ends a load.
        /// </summary>
        private void SetEmptyFriendsList(LocalizationType stringType)
        {
            //** 친구 목록 초기화
            RenriVoUtility.DeleteChildObject(socialGameFriendListGrid.gameObject, false);

            socialGameFriendEmptyLabel.gameObject.SetActive(true);
            socialGameFriendEmptyLabel.text = LocalizationTable.instance.GetString(stringType);
            NguiController.instance.skipHideProgressDialog = false;
            NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
        }

        /// <summary>
        /// Only Facebook and Line can list friends. Platform friends are reloaded when never loaded
        /// or older than connectingTimeSocialFriends. Otherwise CreateSocialGameFriendList(false)
        /// just closes the dialog and keeps the existing rows.
        /// </summary>
        private void RefreshSocialGameFriends()
        {
            if (GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Facebook ||
                GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Line)
                {
                // 로딩창 업데이트.
                NguiController.instance.ShowProgressDialog();
                NguiController.instance.skipHideProgressDialog = true;

                if (_connectingTimeSocialFriends == 0 ||
                    JWWW.instance.serverTimestamp.GetDuration(_connectingTimeSocialFriends) > ConfigDataTable.instance.connectingTimeSocialFriends)
                        {
                    _connectingTimeSocialFriends = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                    GameServiceManager.instance.LoadFriends(GameServiceManager.instance.currentIntegratedServiceType,
                        delegate(bool success, GameServiceManager.GameServiceType type)
                    {
                        // On failure the throttle stamp resets so the next visit retries. The
                        // platform's own error text is preferred over the generic no-friend text.
                        if (success)
                            {
                            CreateSocialGameFriendList(true);
                        }
                        else
                            {
                            NguiController.instance.skipHideProgressDialog = false;
                            NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
                            _connectingTimeSocialFriends = 0;
                            if (string.IsNullOrEmpty(GameServiceManager.instance.lastErrorMessage))
                        {
                                ShowErrorMessage(LocalizationTable.instance.GetString(LocalizationType.LineFriendList_NoFriend));
                            }
                            else
                            {
                                ShowErrorMessage(GameServiceManager.instance.lastErrorMessage);
                            }
                        }
                    });
                }
                else
                {
                    CreateSocialGameFriendList(false);
                }
            }
            else
        {
                // With no supported platform connected, the list shows a not-connected message.
                // Line gets its own text and every other type gets the Facebook text.
                switch (GameServiceManager.instance.currentIntegratedServiceType)
            {
                case GameServiceManager.GameServiceType.Facebook:
                            SetEmptyFriendsList(LocalizationType.FacebookFriendList_NotConnect);
                    break;
                case GameServiceManager.GameServiceType.Line:
                    SetEmptyFriendsList(LocalizationType.LineFriendList_NotConnect);
                    break;
                default:
                            SetEmptyFriendsList(LocalizationType.FacebookFriendList_NotConnect);
                    break;
            }
        }
        }

        /// <summary>
        /// With isRefresh false, the current rows are kept and only the dialog is closed. Otherwise
        /// the platform ids are sent to the server for the connected service, and the server
        /// answers with the matching game players.
        /// </summary>
        private void GetSocialGameFriendList(IUserProfile[] userProfiles, bool isRefresh)
        {
            if (!isRefresh)
            {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
                return;
            }

            // No platform friends means the no-friend message for Facebook or Line; other service
            // types fall through without a message.
            if (userProfiles == null || userProfiles.Length < 1)
            {
                switch (GameServiceManager.instance.currentIntegratedServiceType)
                {
                    case GameServiceManager.GameServiceType.Facebook:
                        SetEmptyFriendsList(LocalizationType.FacebookFriendList_NoFriend);
                        break;
                    case GameServiceManager.GameServiceType.Line:
                        SetEmptyFriendsList(LocalizationType.LineFriendList_NoFriend);
                        break;
                    default:
                        break;
                }
                return;
            }

            Dictionary<string, object> requestParam = new Dictionary<string, object>();
            List<string> friendIds = new List<string>();
            for (int i = 0; i < userProfiles.Length; ++i)
            {
                friendIds.Add(userProfiles[i].id);
            }
            requestParam.Add("friends_ids", friendIds);

            switch (GameServiceManager.instance.currentIntegratedServiceType)
            {
                case GameServiceManager.GameServiceType.Facebook:
                    NetworkManager.instance.RequestFriendListFacebook(DidGetSocialGameFriendList, requestParam);
                    break;
                case GameServiceManager.GameServiceType.Line:
                    NetworkManager.instance.RequestFriendListLine(DidGetSocialGameFriendList, requestParam);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A server error closes the dialog and resets the throttle stamp so the next visit
        /// reloads. On success the list is built over several frames by the coroutine chain.
        /// </summary>
        private void DidGetSocialGameFriendList(ServerErrorType error, object arg)
        {
            if (error.IsError())
            {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
                _connectingTimeSocialFriends = 0;
                NetworkManager.instance.ShowSystemMessageServerError(error);
                return;
            }
            if (_socialGameFriendList != null)
            {
                StartCoroutine(coGetSocialGameFriendList(arg));
            }
        }

        /// <summary>
        /// Rows are created only after the generator has finished enriching every entry.
        /// </summary>
        private IEnumerator coGetSocialGameFriendList(object arg)
        {
            yield return StartCoroutine(coGenerateSocialFriendList(arg));
            CreateSocialGameFriendListItems();
        }

        /// <summary>
        /// Replaces the list with the server result. Each entry gets its platform profile, name, id
        /// and, on Facebook, its image URL, plus the boosting time from this player's own boosting
        /// entries for that friend. Any frame that runs past the budget yields, so a long list does
        /// not freeze a frame.
        /// </summary>
        private IEnumerator coGenerateSocialFriendList(object arg)
        {
            long loopTime = System.DateTime.UtcNow.Ticks + 3000000; // 0.3sec
            _socialGameFriendList = arg as List<FriendInfo>;

            for (int i = 0; i < _socialGameFriendList.Count; ++i)
            {
                IUserProfile up = GameServiceManager.instance.GetFriend(GameServiceManager.instance.currentIntegratedServiceType, _socialGameFriendList[i].socialId);
                _socialGameFriendList[i].socialUserInfo = new SocialUserInfo();
                if (up != null)
                {
                    _socialGameFriendList[i].socialUserInfo.userProfile = up;
                    _socialGameFriendList[i].socialUserInfo.userId = up.id;
                    _socialGameFriendList[i].socialUserInfo.nickName = up.userName;
                    if (GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Facebook)
                    {
                        _socialGameFriendList[i].socialUserInfo.profileImageUrl = ((FacebookUserProfile)up).imageUrl;
                    }
                }

                // Only boosting entries marked isMine count. If several match the same friend, the
                // last one wins.
                foreach (SocialBoostingData boosting in _socialData.boostingDataList)
                {
                    if (_socialGameFriendList[i].uid == boosting.fuid && boosting.isMine)
                    {
                        _socialGameFriendList[i].boostingTime = boosting.boostingTime;
                    }
                }

                if (System.DateTime.UtcNow.Ticks > loopTime)
                {
                    loopTime = System.DateTime.UtcNow.Ticks + 3000000;
                    yield return null;
                }
            }
            yield return null;
        }

        /// <summary>
        /// Closes the loading dialog first, whatever the outcome. It sorts by trophy descending,
        /// then level descending, creates only as many rows as the panel holds, and installs the
        /// rebinding handler in both branches.
        /// </summary>
        public void CreateSocialGameFriendListItems()
        {
            NguiController.instance.skipHideProgressDialog = false;
            NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제

            if (_socialGameFriendList == null)
            {
                return;
            }

            if (_socialGameFriendList.Count > 0)
            {
                _socialGameFriendList.Sort(delegate(FriendInfo cmp1, FriendInfo cmp2)
                {
                    if (cmp2.trophy == cmp1.trophy)
                    {
                        return cmp2.level.CompareTo(cmp1.level);
                    }
                    return cmp2.trophy.CompareTo(cmp1.trophy);
                });

                RenriVoUtility.DeleteChildObject(socialGameFriendListGrid.gameObject, true);

                for (int i = 0, cnt = Mathf.Min(_socialGameFriendList.Count, socialGameFriendListGrid.GetMaxObjectCountIndPanel()); i < cnt; ++i)
                {
                    GameObject cloneFriend = (GameObject)GameObject.Instantiate(socialFriendsListComponentPrefab);
                    KakaoFriendListComponent friend = cloneFriend.GetComponent<KakaoFriendListComponent>();
                    friend.Init(_socialGameFriendList[i]);
                    // The name carries the list index padded to five digits, e.g. "00007".
                    // OnSocialFriendCircularItemChanged assigns names the same way when it reuses
                    // a row.
                    friend.name = i.ToString("D5");
                    friend.transform.parent = socialGameFriendListGrid.transform;
                    friend.transform.localPosition = Vector3.zero;
                    friend.transform.localScale = Vector3.one;
                }

                noSocialGameFriendLabel.gameObject.SetActive(false);
                socialGameFriendListGrid.ArrangeChildObjects(0, true);

                if (gameObject.activeSelf)
                {
                    StartCoroutine(RefreshList(socialGameFriendListGrid.transform.parent));
                }
            }
            else
            {
                switch (GameServiceManager.instance.currentIntegratedServiceType)
                {
                    case GameServiceManager.GameServiceType.Facebook:
                        SetEmptyFriendsList(LocalizationType.FacebookFriendList_NoFriend);
                        break;
                    case GameServiceManager.GameServiceType.Line:
                        SetEmptyFriendsList(LocalizationType.LineFriendList_NoFriend);
                        break;
                    default:
                        SetEmptyFriendsList(LocalizationType.FacebookFriendList_NoFriend);
                        break;
                }
                noSocialGameFriendLabel.gameObject.SetActive(true);
            }

            socialGameFriendListGrid.onItemChangeHandler = OnSocialFriendCircularItemChanged;
        }

        /// <summary>
        /// Rebinds a reused row to the entry at index. Returning false tells the grid there is no
        /// entry that far down.
        /// </summary>
        public bool OnSocialFriendCircularItemChanged(GameObject obj, int index)
        {
            if (index < _socialGameFriendList.Count)
            {
                KakaoFriendListComponent friend = obj.GetComponent<KakaoFriendListComponent>();
                friend.Init(_socialGameFriendList[index]);
                friend.name = index.ToString("D5");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the platform's currently loaded friends to GetSocialGameFriendList. isRefresh
        /// decides whether the server is asked again.
        /// </summary>
        public void CreateSocialGameFriendList(bool isRefresh)
        {
            IUserProfile[] friends = GameServiceManager.instance.GetFriends(GameServiceManager.instance.currentIntegratedServiceType);
            GetSocialGameFriendList(friends, isRefresh);
        }

        /// <summary>
        /// Sorts by nickname ascending, with equal nicknames ordered by userId descending. For
        /// example, ("Ann", 2), ("Ann", 9) and ("Bo", 1) become Ann/9, Ann/2, Bo/1.
        /// </summary>
        private void SortSocialInviteList()
        {
            if (_socialInviteList.Count > 0)
            {
                _socialInviteList.Sort(delegate (SocialUserInfo cmp1, SocialUserInfo cmp2)
                {
                    if (cmp2.nickName == cmp1.nickName)
                    {
                        return cmp2.userId.CompareTo(cmp1.userId);
                    }
                    return cmp1.nickName.CompareTo(cmp2.nickName);
                });
            }
        }
        
        public void RefreshInvitedUserId()
        {
            socialFriendInviteSum.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_Sum), _socialData.totalInviteCount);
        }

        /// <summary>
        /// Stores the current server time unless an entry exists whose time plus the fixed window
        /// is still in the future; in that case the original time is kept. The whole map is written
        /// to PlayerPrefs on every call.
        /// </summary>
        public void AddInvitedUserId(string userId)
        { 
            if (!(alreadyInvitedUserIdList.ContainsKey(userId) &&
                (alreadyInvitedUserIdList[userId] + 2678400000) > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()))
            {
                alreadyInvitedUserIdList[userId] = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            }
            string json = Json.Serialize(alreadyInvitedUserIdList);
            PlayerPrefs.SetString(_invitedUserIdListKey, json);
            PlayerPrefs.Save();

            RefreshInvitedUserId();
        }

        /// <summary>
        /// Shows the search subset while searching, otherwise the full list. At most ten rows are
        /// created and the rest are bound by rebinding. On Facebook, dragging past the end loads
        /// another page. The loading dialog is closed at the end in every case.
        /// </summary>
        public void CreateSocialInviteList()
        {
            RenriVoUtility.DeleteChildObject(socialInviteGrid.gameObject, true);

            List<SocialUserInfo> socialFriendList = new List<SocialUserInfo>();
                if (isSocialFriendSearching)
            {
                    socialFriendList.AddRange(_socialInviteSearchList);
                }
                else
                {
                    socialFriendList.AddRange(_socialInviteList);
            }

            if (socialFriendList.Count > 0)
            {
                noInvitableFriendsLabel.gameObject.SetActive(false);

                int index = 0;
                for (int i = 0, cnt = Mathf.Min(socialFriendList.Count, 10); i < cnt; ++i)
                {
                        GameObject cloneFriend = (GameObject)GameObject.Instantiate(socialFriendInviteComponentPrefab);
                    KakaoFriendInviteComponent friend = cloneFriend.GetComponent<KakaoFriendInviteComponent>();
                    friend.Init(socialFriendList[i]);
                    friend.name = i.ToString("D5");
                        friend.transform.parent = socialInviteGrid.transform;
                        friend.transform.localPosition = Vector3.zero;
                        friend.transform.localScale = Vector3.one;
                        friend.IUserProfile = socialFriendList[i].userProfile;
                    
                    #region Facebook 버틀러 스트립
                        index++;
                    #endregion
                }
                socialFriendList.Clear();



                socialInviteGrid.ArrangeChildObjects(0, true);
                if (GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Facebook)
                {
                    socialInviteGrid.SetEndDragingEvent(OnInviteGridEndDragingHandlerForFB);
                }
                else
                {
                    socialInviteGrid.SetEndDragingEvent(null);
                }

                if (gameObject.activeSelf)
                {
                    StartCoroutine(RefreshList(socialInviteGrid.transform.parent));
                }
            }
            else
            {
                SetEmptyInvitableFriendsList();
            }
            socialFriendList = null;

            socialInviteGrid.onItemChangeHandler = OnSocialInviteCircularItemChanged;

                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
            }

        /// <summary>
        /// Builds a fresh copy of the chosen list on each call, then binds the row at index. A
        /// false return tells the grid the index is past the end.
        /// </summary>
        public bool OnSocialInviteCircularItemChanged(GameObject obj, int index)
            {
            List<SocialUserInfo> socialFriendList = new List<SocialUserInfo>();
                if (isSocialFriendSearching)
            {
                    socialFriendList.AddRange(_socialInviteSearchList);
                }
                else
                {
                    socialFriendList.AddRange(_socialInviteList);
            }

            if (index < socialFriendList.Count)
            {
                KakaoFriendInviteComponent friend = obj.GetComponent<KakaoFriendInviteComponent>();
                friend.Init(socialFriendList[index]);
                friend.name = index.ToString("D5");
                    friend.IUserProfile = socialFriendList[index].userProfile;
                return true;
            }
                socialFriendList.Clear();
                socialFriendList = null;

            return false;
            }

            
        /// <summary>
        /// Used when there is nothing to invite or no supported platform is connected. The text
        /// always comes from the not-connected strings, with Line getting its own text.
        /// </summary>
        private void SetEmptyInvitableFriendsList()
            {
            RenriVoUtility.DeleteChildObject(socialInviteGrid.gameObject, false);
            noInvitableFriendsLabel.gameObject.SetActive(true);
            switch (GameServiceManager.instance.currentIntegratedServiceType)
            {
                case GameServiceManager.GameServiceType.Facebook:
                    noInvitableFriendsLabel.text = LocalizationTable.instance.GetString(LocalizationType.FacebookFriendList_NotConnect);
                    break;
                case GameServiceManager.GameServiceType.Line:
                    noInvitableFriendsLabel.text = LocalizationTable.instance.GetString(LocalizationType.LineFriendList_NotConnect);
                    break;
                default:
                    noInvitableFriendsLabel.text = LocalizationTable.instance.GetString(LocalizationType.FacebookFriendList_NotConnect);
                    break;
            }

                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
        }

        /// <summary>
        /// Only Facebook and Line are queried. The callback closes the dialog. On success a
        /// coroutine adds the profiles to the invite list. On failure the throttle stamp resets and
        /// the platform error is shown if there is one.
        /// </summary>
        public void GetSocialInvitableFriendList(int limitCount, GameServiceManager.PagingCursor cursor, bool clearList)
        {
            if (GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Facebook ||
                GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Line)
            {
                // 로딩창 업데이트.
                NguiController.instance.ShowProgressDialog();
                NguiController.instance.skipHideProgressDialog = true;
                GameServiceManager.instance.LoadInvitableFriends(GameServiceManager.instance.currentIntegratedServiceType,
                    delegate (bool success, GameServiceManager.GameServiceType type, IUserProfile[] array, bool before, bool after) 
                    {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog(false); // 로딩창 리소스 삭제
                    if (success == true)
                        {
                        StartCoroutine(coGenerateSocialInvitableFriendList(array, clearList));
                        }
                        else
                        {
                        _connectingTimeSocialInviteFriends = 0;
                        if (string.IsNullOrEmpty(GameServiceManager.instance.lastErrorMessage) == false)
                        ShowErrorMessage(GameServiceManager.instance.lastErrorMessage);
                    }
                }, limitCount, cursor);
            }
            else
            {
                SetEmptyInvitableFriendsList();
            }
                }
        
        /// <summary>
        /// clearList marks a first page. The list is cleared and the grid rebuilt once all profiles
        /// are added. Later pages are only appended and reach the screen through rebinding as the
        /// grid scrolls. Frames are yielded on the same time budget as the friend list.
        /// </summary>
        private IEnumerator coGenerateSocialInvitableFriendList(IUserProfile[] array, bool clearList)
        {
            if (clearList)
            {
            _socialInviteList.Clear();
        }

            long loopTime = System.DateTime.UtcNow.Ticks + 3000000; // 0.3sec    

            foreach(IUserProfile up in array)
            {
            SocialUserInfo sui = new SocialUserInfo();
                    sui.userId = up.id;
                    sui.nickName = up.userName;
            if (GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.Facebook)
            {
                        sui.profileImageUrl = ((FacebookUserProfile)up).imageUrl;
            }

                    sui.userProfile = up;
            _socialInviteList.Add(sui);

            if (System.DateTime.UtcNow.Ticks > loopTime)
            {
                loopTime = System.DateTime.UtcNow.Ticks + 3000000;
                yield return null;
            }
        }

            if (clearList)
        {
                CreateSocialInviteList();
            }
            yield return null;
        }

        /// <summary>
        /// A drag delta above 200 on the y axis at drag end requests the next 25 invitable friends.
        /// </summary>
        private void OnInviteGridEndDragingHandlerForFB(Vector2 delta)
        {
            if (delta.y > 200f)
            {
                GetMoreFacebookInvitableFriendsList(25);
            }
        }

        /// <summary>
        /// NEXT with clearList false appends to the existing list without rebuilding the grid.
        /// </summary>
        public void GetMoreFacebookInvitableFriendsList(int limitCount)
        {
            GetSocialInvitableFriendList(limitCount, GameServiceManager.PagingCursor.NEXT, false);
        }

        /// <summary>
        /// Empty messages are dropped; anything else is shown in an OK popup.
        /// </summary>
        private void ShowErrorMessage(string error)
        {
            if (string.IsNullOrEmpty(error))
        {
            return;
        }

            PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title), error);
        }

        #region UI delegate function for Social Friends

        [SkipRename]
            private void OnClickSocialFriendTabInviteButton()
            {
            if (currentTabType == TabType.SOCIAL_FRIEND_INVITE && needRefresh == false)
                {
                    return;
                }

            currentTabType = TabType.SOCIAL_FRIEND_INVITE;
            needRefresh = false;

            socialFriendSubTabListButton.isEnabled = true;
            socialFriendSubTabInviteButton.isEnabled = false;
            gameFriendListTab.SetActive(false);
            gameFriendAddTab.SetActive(false);
            socialFriendListTab.SetActive(false);
            socialFriendInviteTab.SetActive(true);
            recommenderTab.SetActive(false);
            // Captures whatever the search label shows on entry as the placeholder that counts as
            // empty input.
            _defaultInputText = invitableSocialFriendNicknameInputLabel.text;

            DeactivateWindowHelp();
            socialFriendInviteDesc.text = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_Desc);

            // Localization Reward
            String rewardText = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_RewardTitle);
            String rewardDesc = LocalizationTable.instance.GetString(LocalizationType.FacebookInviteWindow_RewardDesc);

            for (int i = 0; i < socialFriendInviteCountLabels.Length; ++i)
        {
                socialFriendInviteCountLabels[i].text = string.Format(rewardText, ConfigDataTable.instance.socialFriendInviteCounts[i]);
                socialFriendInviteRewardLabels[i].text = string.Format(rewardDesc, ConfigDataTable.instance.socialFriendInviteRewards[i]);
            }

                // Refresh Current invite Count
            RefreshInvitedUserId();

            if (Main.instance.iSocialFriends != null)
            {
                _socialInviteList = Main.instance.iSocialFriends.socialFriendsInfoList;
                SortSocialInviteList();
                CreateSocialInviteList();
            }
            else
            {
                if (_connectingTimeSocialInviteFriends == 0 ||
                    JWWW.instance.serverTimestamp.GetDuration(_connectingTimeSocialInviteFriends) > ConfigDataTable.instance.connectingTimeSocialFriends)
                {
                    _connectingTimeSocialInviteFriends = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                    GetSocialInvitableFriendList(10000, GameServiceManager.PagingCursor.FIRST, true);
                }
                else if (isSocialFriendSearching)
            {
                    isSocialFriendSearching = false;
                CreateSocialInviteList();
        }
            }
    }

        [SkipRename]
        private void OnClickInvitableSocialFriendSearchButton()
        {
            if (string.IsNullOrEmpty(invitableSocialFriendNicknameInputLabel.text.Trim()) ||
                string.Equals(invitableSocialFriendNicknameInputLabel.text, _defaultInputText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_FriendSearch), 5.0f);
                return;
            }

            RenriVoUtility.DeleteChildObject(socialInviteGrid.gameObject, false);
            _socialInviteSearchList.Clear();
            for (int i = 0; i < _socialInviteList.Count; ++i)
            {
                SocialUserInfo userInfo = _socialInviteList[i];
                if (userInfo != null && userInfo.userProfile != null &&
                    userInfo.userProfile.userName.Contains(invitableSocialFriendNicknameInputLabel.text))
                {
                    _socialInviteSearchList.Add(userInfo);
                }
            }
            isSocialFriendSearching = true;
            CreateSocialInviteList();
        }
    #endregion
        #endregion
        #endregion

        #region Recommender

        [SkipRename]
        public void OnClickRecommenderTabButton()
        {
            if (_currentMainTabType == MainTabType.RECOMMENDER && needRefresh == false)
        {
            return;
        }

            _currentMainTabType = MainTabType.RECOMMENDER;

            currentTabType = TabType.RECOMMENDER;
            needRefresh = false;

            gameFriendTabButton.isChecked = false;
            socialFriendTabButton.isChecked = false;
            recommenderTabButton.isChecked = true;

            gameFriendTabRoot.SetActive(false);
            gameFriendSubTabListButton.gameObject.SetActive(false);
            gameFriendSubTabAddButton.gameObject.SetActive(false);
            gameFriendListTab.SetActive(false);
            gameFriendAddTab.SetActive(false);

            socialFriendTabRoot.SetActive(false);
            socialFriendListTab.SetActive(false);
            socialFriendSubTabListButton.gameObject.SetActive(false);
            socialFriendSubTabInviteButton.gameObject.SetActive(false);
            socialFriendInviteTab.SetActive(false);
            recommenderTab.SetActive(true);

            helpButton.SetActive(false);
            

            DeactivateWindowHelp();

            long durationTime = JWWW.instance.serverTimestamp.GetDuration(_recommenderConnectedTime);
            if (_recommenderConnectedTime == 0)
            {
                NetworkManager.instance.RequestGetMyRecommendation(DidGetMyRecommendation);
            }
            else
            {
                if (durationTime > ConfigDataTable.instance.recommenderCachingTime)
                {
                    NetworkManager.instance.RequestGetMyRecommendation(DidGetMyRecommendation);
            }
            else
            {
                InitInputField();
                inputRewardGemCount.text =
                    string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_GemRewardUnit),
                                  ConfigDataTable.instance.inputRecommendReward);

                RenaPanel.SetActive(true);
                InputPanel.SetActive(true);
                ResultPanel.SetActive(true);
            }
        }
        }

        /// <summary>
        /// Updates the player's basic data when the response contains it, redraws the panels, and
        /// stamps the fetch time so later visits within the caching time skip the request.
        /// </summary>
        private void DidGetMyRecommendation(ServerErrorType errorType, object param)
        {
            #region Sheet 12. BL
            if (errorType.IsError())
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType);
                return;
            }

            Dictionary<string, object> responseData = param as Dictionary<string, object>;
            Dictionary<string, object> playerData = responseData.GetObject("basicData") as Dictionary<string, object>;
            if (playerData != null)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(playerData);
            }

            InitInputField();
            inputRewardGemCount.text =
                string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_GemRewardUnit),
                              ConfigDataTable.instance.inputRecommendReward);

            RenaPanel.SetActive(true);
            InputPanel.SetActive(true);
            ResultPanel.SetActive(true);

            _recommenderConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            #endregion
        }

        /// <summary>
        /// Shows the nickname input until the player has recommended someone, and shows the
        /// completed text after. It also fills one reward row per grade from recommendRewardTable
        /// and the progress count.
        /// </summary>
        public void InitInputField()
        {
            #region Active or InActivate Input Field or Reward Field
            if (Main.instance.myPlayerDataManager.playerData.basicData.recommended == true)
            {
                rewardCompleteTextGo.SetActive(true);
                nicknameInputGo.SetActive(false);
            }
            else
            {
                rewardCompleteTextGo.SetActive(false);
                nicknameInputGo.SetActive(true);
            }
            #endregion

            #region Initalize Reward UI
            int[] rewardedConditions = new int[BasicTable.instance.recommendRewardTable.Count];

            for (int i = 0; i < BasicTable.instance.recommendRewardTable.Count; ++i)
            {
                // Grades are keyed by 1-based index, so i = 0 reads "recommendGrade1".
                string key = string.Format("recommendGrade{0}", ( i + 1));
                rewardsConditionLabel[i].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_ConditionUnit), BasicTable.instance.recommendRewardTable[key].condition);
                rewardedConditions[i] = BasicTable.instance.recommendRewardTable[key].condition;

                // A positive gem reward shows the gem row; otherwise the hero voucher row is shown
                // with its localized text and voucher count.
                if (BasicTable.instance.recommendRewardTable[key].gemReward > 0)
                {
                    rewardGemGo[i].SetActive(true);
                    rewardVoucherGo[i].SetActive(false);
                    rewardsGemCountLabel[i].text = string.Format("+{0}", BasicTable.instance.recommendRewardTable[key].gemReward);
                }
                else
                {
                    rewardGemGo[i].SetActive(false);
                    rewardVoucherGo[i].SetActive(true);
                    rewardsHeroLabel[i].text = string.Format(LocalizationTable.instance.GetString(BasicTable.instance.recommendRewardTable[key].stringId), BasicTable.instance.recommendRewardTable[key].heroVoucherCount);
                }
            }

            inputNickName.text = string.Empty;
            inputNickName.defaultText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_InputNickname);
            defaultRewardDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_DefaultRewardDesc), ConfigDataTable.instance.recommendedReward);

            int recomendation = Main.instance.myPlayerDataManager.playerData.basicData.recommendation;
            recommendationCount.text =
                string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_AchievementProgress),
                              recomendation,
                              ConfigDataTable.instance.maxRecommendationCount);

            // A grade is marked complete when its condition is at most the player's recommendation
            // count. For example, conditions 5, 10 and 20 with a count of 12 mark the first two.
            for (int i = 0; i < rewardsCompleteImageGo.Length; ++i)
            {
                string key = string.Format("recommendGrade{0}", (i + 1));
                if (BasicTable.instance.recommendRewardTable[key].condition <= recomendation)
                {
                    rewardsCompleteImageGo[i].SetActive(true);
                }
                else
                {
                    rewardsCompleteImageGo[i].SetActive(false);
                }
            }
            #endregion
        }

        /// <summary>
        /// Called once the inbox refresh finishes, so the HUD's inbox count matches the new data.
        /// </summary>
        private void OnRefreshServerInboxData()
        {
            NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
        }

        private void OnClickPopupOk(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        [SkipRename]
        private void OnClickRecommenderSubmitButton()
        {
            String label = inputNickName.text;
            if (string.IsNullOrEmpty(label.Trim())
                || string.Equals(label, inputNickName.defaultText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_InputNickname), 5.0f);
                return;
            }

            if (string.Equals(label, Main.instance.myPlayerDataManager.playerData.basicData.nickname))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_MyNickname), 5.0f);
                return;
            }

            // 게스트 유저가 가입에 사용시 팝업 노출
            if (!Main.instance.IntegrationOK)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_ErrorGuestUser), 5.0f);
                return;
            }

            NetworkManager.instance.RequestInputRecommendation(label, DidOnClickSubmitButton);
        }

        /// <summary>
        /// Both outcomes queue a one-button popup that dequeues itself on OK. On success the inbox
        /// is refreshed, the recommended flag is taken from the response, and the fetch stamp is
        /// zeroed so the next visit refetches.
        /// </summary>
        private void DidOnClickSubmitButton(ServerErrorType errorType, object param)
        {
            #region Sheet 12. BM
            String desc = null;
            Dictionary<String, object> responseData = param as Dictionary<String, object>;
            OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
            if (errorType.IsError())
            {
            desc = NetworkManager.instance.GetErrorMessage(errorType);
                args.titleText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_Fail);
                args.descText = desc;
                args.resourceType = BasePopup.ResourceType.NONE;
                args.buttonText = LocalizationTable.instance.GetString(LocalizationType.LevelUpPopup_Ok);
                args.buttonClickHandler = OnClickPopupOk;
                PopupManager.instance.Enqueue<OneButtonPopup>(args);
            }
            else
            {
            Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData);
                args.titleText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_Succeed);
                args.descText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_SucceedMessage);
                args.resourceType = BasePopup.ResourceType.NONE;
                args.buttonText = LocalizationTable.instance.GetString(LocalizationType.LevelUpPopup_Ok);
                args.buttonClickHandler = OnClickPopupOk;
                PopupManager.instance.Enqueue<OneButtonPopup>(args);
                Dictionary<string, object> responseParam = responseData.GetObject("basicData") as Dictionary<string, object>;
                Main.instance.myPlayerDataManager.playerData.basicData.recommended = responseParam.GetBool("RECOMMENDED");
                _recommenderConnectedTime = 0;
                InitInputField();
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Empties both social grids, all social lists and both throttle stamps, so the next visit
        /// loads everything again from the newly connected platform.
        /// </summary>
        public void SocialPlatformChanged()
            {
            RenriVoUtility.DeleteChildObject(socialGameFriendListGrid.gameObject, true);
            RenriVoUtility.DeleteChildObject(socialInviteGrid.gameObject, true);
            _socialInviteSearchList.Clear();
            _socialInviteList.Clear();
            _socialGameFriendList.Clear();
            _connectingTimeSocialFriends = 0;
            _connectingTimeSocialInviteFriends = 0;
            }

        /// <summary>
        /// Zeroing the stamp makes the next recommender tab visit request data from the server.
        /// </summary>
        public void InitRecommenderConnectedTime()
        {
            _recommenderConnectedTime = 0;
        }
    }
}
