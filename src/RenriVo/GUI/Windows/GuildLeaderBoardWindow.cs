/*
 * Shows a window with six leaderboard tabs: user trophies (local or world), guild, guild war, hero
 * score, daily star wins and daily plunder. Each tab handler hides the other five tab roots, then
 * either asks NetworkManager for a fresh list or rebuilds the rows from its cached list. That
 * choice depends on whether the list is empty, the connected timestamp stored on the player's
 * basic data, a caching duration from ConfigDataTable, or a change in trophy count. Each callback
 * parses the server dictionary into GuildUserInfo or GuildRankInfo entries, stamps the fetch time,
 * and builds at most ten row clones into a UICircularGrid whose item-change handler rebinds rows
 * by index from the same list. Countdown labels are kept current by repeating Unity invokes that
 * the callbacks and tab handlers start.
 */
using Player.Guild;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Components;
using RenriVo.Manager.GameService;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Every tab handler records its tab in _cachedArguments, so that object always names the tab
	/// last opened.
	/// </summary>
	public class GuildLeaderBoardWindow : BaseWindow
	{
		/// <summary>
		/// Chooses which tab Init opens; DAILY_WIN maps to the star tab and DAILY_PLUNDER to the
		/// resource tab.
		/// </summary>
		[Beebyte.Obfuscator.SkipAttribute]
		public enum TabType
		{
			USER_RANKING,
			GUILD_RANKING,
			GUILDWAR_RANKING,
			HERO_RANKING,
			/// <summary>
			/// Opens the star ranking tab.
			/// </summary>
			DAILY_WIN,
			/// <summary>
			/// Opens the resource ranking tab.
			/// </summary>
			DAILY_PLUNDER
		}
		
		/// <summary>
		/// Init reads this argument to pick the opening tab, then keeps the same instance as
		/// _cachedArguments, whose tabType each tab handler overwrites.
		/// </summary>
		public class InitArguments
		{
			public TabType tabType;
		}

		/// <summary>
		/// Offset subtracted from the daily period end time. If the current server time is still
		/// earlier than end minus this value, the countdown targets that earlier moment and shows
		/// the reward guide text. Both daily callbacks and RefreshRemainingTime use it.
		/// </summary>
		private const long DailyRankingReward_CheckTime = 75600000;

		public GameObject helpButton;

		/// <summary>
		/// Init checks exactly one of these six and unchecks the other five to match the tab it
		/// opens.
		/// </summary>
		public UICheckbox userRankingTabButton;
		public UICheckbox GuildRankingTabButton;
		public UICheckbox GuildWarRankingTabButton;
		public UICheckbox heroRankingTabButton;
        public UICheckbox starRankingTabButton;
		public UICheckbox resourceRankingTabButton;

		/// <summary>
		/// Tab roots. Each handler activates its own root and deactivates the other five, and
		/// returns early if its own root is already active, which keeps repeated clicks from
		/// reloading.
		/// </summary>
		public GameObject userRankingTab;
		public GameObject guildRankingTab;
		public GameObject guildWarRankingTab;
		public GameObject heroRankingTab;
        public GameObject starRankingTab;
		public GameObject resourceRankingTab;

		/// <summary>
		/// SwitchButtonState enables exactly one of these two; the button for the list currently
		/// shown is the disabled one.
		/// </summary>
		public UIImageButton worldRankingButton;
		public UIImageButton localRankingButton;


		/// <summary>
		/// The player's own row, reinitialised on every CreateUserRankingList call.
		/// </summary>
		public GameObject myRankingListComponent;
        /// <summary>
        /// Template object cloned once per visible user row.
        /// </summary>
        public GameObject userRankingListComponent;
        public UIPanel shortUserRankingListPanel;
		public UICircularGrid userRankingListGrid;
		
		/// <summary>
		/// Store leaderboard block; SetGameCenterUI shows it with a market-specific sprite or hides
		/// it.
		/// </summary>
		public GameObject gameCenterObj;
		public UISprite gameCenterImg;
		public UISprite gameCenterBtnImg;
		public UILabel	gameCenterBtnLbl;

		/// <summary>
		/// Exactly one of these two frames is active, chosen by whether the player's guildUid is
		/// above 0. CreateGuildRankingList builds into the grid that belongs to the active frame.
		/// </summary>
		public GameObject frameWithMyRank;
		public GameObject frameWithoutMyRank;
		public GameObject myGuildRankingListComponent;
		public UILabel myGuildRankingPercentage;
		public GameObject guildRankingListComponent;
		public UICircularGrid guildRankingListGridWithMyGuild;
		public UICircularGrid guildRankingListGridWithoutMyGuild;
		public UILabel guildTournamentRemainTime;

		/// <summary>
		/// Guild-war counterparts of the guild frames, chosen by the same guildUid test and read by
		/// CreateGuildWarRankingList.
		/// </summary>
		public GameObject guildWarFrameWithMyRank;
		public GameObject guildWarFrameWithoutMyRank;
		public GameObject myGuildWarRankingListComponent;
		public GameObject guildWarRankingListComponent;
		public UICircularGrid guildWarRankingListGridWithMyGuild;
		public UICircularGrid guildWarRankingListGridWithoutMyGuild;
		public UILabel guildWarTournamentRemainTime;

		/// <summary>
		/// Filled once in Init with the configured maximum hero count.
		/// </summary>
		public UILabel heroScoreDescLabel;
		public GameObject myHeroRankingListComponent;
		public GameObject userHeroRankingListComponent;
		public UICircularGrid heroRankingListGrid;

		public GameObject myStarRankingListComponent;
		public GameObject userStarRankingListComponent;
		public UICircularGrid userStarRankingListGrid;

		public UILabel starTournamentRemainTimeGuide;
		public UILabel starTournamentRemainTime;
		/// <summary>
		/// Reward guide and count labels, indexed in step with the daily ranking reward table
		/// entries. callbackUserStarRankingList writes one pair per table entry, so each array
		/// needs at least that many elements.
		/// </summary>
		public UILabel[] dailyStarRewardGuideLabel;
		public UILabel[] dailyStarRewardCountLabel;

		public GameObject myResourceRankingListComponent;
		public GameObject userResourceRankingListComponent;
		public UICircularGrid userResourceRankingListGrid;

		public UILabel resourceTournamentRemainTimeGuide;
		public UILabel resourceTournamentRemainTime;

		/// <summary>
		/// World list and the player's own world entry, both written only by
		/// callbackWorldRankingList.
		/// </summary>
		List<GuildUserInfo> _worldRankingList = new List<GuildUserInfo>();
		GuildUserInfo 		_myWorldRankingInfo	= null;

		/// <summary>
		/// Local list and the player's own local entry, written only by callbackLocalRankingList;
		/// the own entry stays null until a response contains "my_rank".
		/// </summary>
		List<GuildUserInfo> _localRankingList 	= new List<GuildUserInfo>();
		GuildUserInfo 		_myLocalRankingInfo	= null;
		/// <summary>
		/// Trophy count at the last local or hero callback. The user, star and resource tabs
		/// compare it with the current trophy count, and a difference forces a refetch.
		/// </summary>
		int cachedLocalTrophy					= 0;
		/// <summary>
		/// Trophy count at the last world callback, compared by OnClickWorldRankingButton.
		/// </summary>
		int cachedWorldTrophy					= 0;



		/// <summary>
		/// Guild and guild-war lists; their callbacks clear and refill them in place, and the
		/// item-change handlers read them by index.
		/// </summary>
		List<GuildRankingListComponent.GuildRankInfo> 	_guildRankingList	= new List<GuildRankingListComponent.GuildRankInfo>();
		List<GuildRankingListComponent.GuildRankInfo> 	_guildWarRankingList	= new List<GuildRankingListComponent.GuildRankInfo>();
		/// <summary>
		/// Hero, star and resource lists; their callbacks replace them with freshly built lists.
		/// </summary>
		List<GuildUserInfo> _heroRankingList	= new List<GuildUserInfo>();
		List<GuildUserInfo> _userStarRankingList = new List<GuildUserInfo>();
		List<GuildUserInfo> _userResourceRankingList = new List<GuildUserInfo>();

		/// <summary>
		/// Deadlines from "tournament_deadline". They stay 0 until a response carries one, and
		/// RefreshRemainingTimeForGuildRanking treats 0 or below as absent.
		/// </summary>
		long				_guildTournamentEndTime = 0;
		long				_guildWarTournamentEndTime = 0;

        /// <summary>
        /// Shared by the star and resource tabs, so whichever daily callback ran last sets the
        /// target. RefreshRemainingTime shifts it while it switches between the period and reward
        /// countdowns.
        /// </summary>
        long                _dailyRankingEndTime = 0;
        /// <summary>
        /// True while the daily countdown targets the reward moment instead of the period end.
        /// </summary>
        bool                _isDailyRankingCompensationTime = false;

		/// <summary>
		/// Never null after Init, which every tab handler relies on when it writes tabType.
		/// </summary>
		private InitArguments _cachedArguments;

        /// <summary>
        /// Points at whichever user list, local or world, was built last;
        /// onItemChangeHandlerForUser reads rows from it.
        /// </summary>
        List<GuildUserInfo> _currentRankingDataList;

		public override void Init (object windowInitArg)
		{
			// The base window initialises first, then the opening tab is chosen from the argument.
			base.Init (windowInitArg);

			// Any argument that is not an InitArguments, null included, falls through to the user
			// tab with a fresh default argument object.
			_cachedArguments = windowInitArg as InitArguments;
            if(_cachedArguments == null)
            {
				_cachedArguments = new InitArguments();
				// Deactivating the root first gets past the handler's active-state guard, so the
				// tab loads even when the scene left it active.
				this.userRankingTab.SetActive(false);
				this.OnClickUserRankingTabButton();
				this.userRankingTabButton.isChecked = true;
				this.GuildRankingTabButton.isChecked = false;
				this.GuildWarRankingTabButton.isChecked = false;
				this.heroRankingTabButton.isChecked = false;
				this.starRankingTabButton.isChecked = false;
				this.resourceRankingTabButton.isChecked = false;
			}
			else
			{
				// A tabType outside these six cases opens no tab and changes no checkbox.
				switch(this._cachedArguments.tabType)
				{
				case TabType.USER_RANKING:
					this.userRankingTab.SetActive(false);
					this.OnClickUserRankingTabButton();
					this.userRankingTabButton.isChecked = true;
					this.GuildRankingTabButton.isChecked = false;
					this.GuildWarRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = false;
					this.starRankingTabButton.isChecked = false;
					this.resourceRankingTabButton.isChecked = false;
					break;
				case TabType.GUILD_RANKING:
					this.guildRankingTab.SetActive(false);
					this.OnClickGuildRankingTabButton();
					this.userRankingTabButton.isChecked = false;
					this.GuildRankingTabButton.isChecked = true;
					this.GuildWarRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = false;
					this.starRankingTabButton.isChecked = false;
					this.resourceRankingTabButton.isChecked = false;
					break;
				case TabType.GUILDWAR_RANKING:
					// No deactivation is done before this call, so if the guild-war tab is already
					// active in the scene, the handler returns without loading anything. The same
					// applies to the daily-win and daily-plunder cases below.
					this.OnClickGuildWarRankingTabButton();
					this.userRankingTabButton.isChecked = false;
					this.GuildRankingTabButton.isChecked = false;
					this.GuildWarRankingTabButton.isChecked = true;
					this.starRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = false;
					this.resourceRankingTabButton.isChecked = false;
					break;
				case TabType.HERO_RANKING:
					this.heroRankingTab.SetActive(false);
					this.OnClickHeroRankingTabButton();
					this.userRankingTabButton.isChecked = false;
					this.GuildRankingTabButton.isChecked = false;
					this.GuildWarRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = true;
					this.starRankingTabButton.isChecked = false;
					this.resourceRankingTabButton.isChecked = false;
					break;
				case TabType.DAILY_WIN:
					this.OnClickStarRankingTabButton();
					this.userRankingTabButton.isChecked = false;
					this.GuildRankingTabButton.isChecked = false;
					this.GuildWarRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = false;
					this.starRankingTabButton.isChecked = true;
					this.resourceRankingTabButton.isChecked = false;
					break;
				case TabType.DAILY_PLUNDER:
					this.OnClickResourceRankingTabButton();
					this.userRankingTabButton.isChecked = false;
					this.GuildRankingTabButton.isChecked = false;
					this.GuildWarRankingTabButton.isChecked = false;
					this.heroRankingTabButton.isChecked = false;
					this.starRankingTabButton.isChecked = false;
					this.resourceRankingTabButton.isChecked = true;
					break;
				}
            }

            // The localized description has the configured maximum hero count formatted into its
            // first placeholder.
            this.heroScoreDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_HeroRanking_Desc), ConfigDataTable.instance.maxHeroCountInScore);
		}

		/// <summary>
		/// Closes the base window and stops the one-second guild countdown if it is repeating.
		/// </summary>
		public override void Close ()
		{
			base.Close ();

			if(base.IsInvoking("RefreshRemainingTimeForGuildRanking"))
			{
				base.CancelInvoke("RefreshRemainingTimeForGuildRanking");
			}
        }

		/// <summary>
		/// Shows the user ranking tab and always starts on the local list.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickUserRankingTabButton()
		{
			// activeInHierarchy is false whenever any parent is inactive, so this guard only stops
			// a reload while the window itself is visible.
			if(this.userRankingTab.activeInHierarchy) return;

			this._cachedArguments.tabType = TabType.USER_RANKING;
            this.userRankingTab.SetActive(true);
			this.guildRankingTab.SetActive(false);
			this.guildWarRankingTab.SetActive(false);
            this.starRankingTab.SetActive(false);
			this.heroRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(false);

			// Passing false enables the world button and disables the local one, matching the
			// local list that follows.
			this.SwitchButtonState(false);

            // Requests a new local list when none is cached or when no user ranking fetch was ever
            // stamped. For example, a cached list fetched at 1200 trophies is rebuilt only while
            // the player still has 1200; at 1250 it is requested again. There is no time-based
            // expiry on this path.
            if(_localRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            {
				NetworkManager.instance.RequestLocalLeaderBoard(this.callbackLocalRankingList);
            }
            else
            {
                if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != this.cachedLocalTrophy)
                {
					NetworkManager.instance.RequestLocalLeaderBoard(this.callbackLocalRankingList);
                }
                else
                {
					this.CreateUserRankingList(this._localRankingList, this._myLocalRankingInfo);
					this.userRankingListGrid.ArrangeChildObjects();
                }
            }

			this.DeactivateWindowHelp();
        }

		/// <summary>
		/// Opens the platform leaderboard UI for the two global store markets; any other market
		/// type does nothing.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickShowLeaderboardButton()
		{
			switch(JWWW.instance.myIni.marketType)
			{
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					GameServiceManager.instance.ShowLeaderboardUI(GameServiceManager.GameServiceType.GameCenter);
					break;
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					GameServiceManager.instance.ShowLeaderboardUI(GameServiceManager.GameServiceType.GooglePlay);
					break;
			}
		}

		/// <summary>
		/// Binds the row at index from _currentRankingDataList. It returns false once index reaches
		/// the list's count, so the grid gets no data for that slot.
		/// </summary>
		private bool onItemChangeHandlerForUser(GameObject obj, int index)
		{
			UserRankingListComponent item = obj.GetComponent<UserRankingListComponent>();

			if(index < this._currentRankingDataList.Count)
			{
				item.Init(this._currentRankingDataList[index]);
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Stores the current trophy count before parsing, so a later world click can detect a
		/// change.
		/// </summary>
		public void callbackWorldRankingList(ServerErrorType errorType, object p_object)
		{
            this.cachedWorldTrophy = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
			
			// The own entry is replaced through ref only when the response has "my_rank";
			// otherwise the previous world entry is kept.
			this._worldRankingList = this.ParseGuildUserInfo(p_object as Dictionary<string, object>, ref this._myWorldRankingInfo);

			this.CreateUserRankingList(this._worldRankingList, this._myWorldRankingInfo);
		}

		/// <summary>
		/// Local counterpart of the world callback; it also stamps the shared user ranking
		/// connected time through ParseGuildUserInfo.
		/// </summary>
		public void callbackLocalRankingList(ServerErrorType errorType, object p_object)
		{
			this.cachedLocalTrophy = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
			
			this._localRankingList = this.ParseGuildUserInfo(p_object as Dictionary<string, object>, ref this._myLocalRankingInfo);

			if(this._localRankingList.Count > 0 && !this.CheckMyRankingInList(this._localRankingList) && this._localRankingList[this._localRankingList.Count-1].trophy < this.cachedLocalTrophy)
			{
			}

			this.CreateUserRankingList(this._localRankingList, this._myLocalRankingInfo);
		}

		/// <summary>
		/// Scans the list for an entry whose uid equals the player's userId and returns true at the
		/// first match, or false for an empty list.
		/// </summary>
		bool CheckMyRankingInList(List<GuildUserInfo> list)
		{
			for(int i=0;i<list.Count;i++)
			{
				if(list[i].uid == Main.instance.myPlayerDataManager.userId)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Turns a leaderboard response into entries. From "my_rank" only the rank comes from the
		/// server; name, trophy, level, country and guild come from local player data. Each "top"
		/// element maps nick, guild fields, num, score, uid and lv; for example
		/// {"num":3,"score":1500} becomes rank 3 with trophy 1500. The method ends by stamping one
		/// connected time shared by the world and local lists.
		/// </summary>
		private List<GuildUserInfo> ParseGuildUserInfo(Dictionary<string, object> dic, ref GuildUserInfo myGuildUserInfo)
		{
			List<GuildUserInfo> guildUserInfoList = new List<GuildUserInfo>();

			// The player's own country code fills in any "top" entry that has no "cn" key.
			string countryCode = Main.instance.myPlayerDataManager.playerData.basicData.countryCode;

			if(dic.ContainsKey("my_rank"))
			{
				Dictionary<string, object> dic_my_rank = dic.GetObject("my_rank") as Dictionary<string, object>;
				myGuildUserInfo = new GuildUserInfo();
				myGuildUserInfo.nickName = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
				myGuildUserInfo.rank = dic_my_rank.GetInt("num");
				myGuildUserInfo.trophy = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
				myGuildUserInfo.uid = Main.instance.myPlayerDataManager.userId;
				myGuildUserInfo.level = Main.instance.myPlayerDataManager.playerData.basicData.level;
				myGuildUserInfo.countryCode = countryCode;

				// Guild fields are copied only for a guildUid above 0; otherwise the icon name is
				// set empty and guildUid and guildName keep their defaults.
				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
				{
					myGuildUserInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					myGuildUserInfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                    myGuildUserInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				}
                else
                    myGuildUserInfo.guildIconName = string.Empty;
			}

			if(dic.ContainsKey("top"))
			{
				// Entries are added in the server's order; no sorting or filtering happens here.
				List<object> guildUserList = dic.GetObject("top") as List<object>;
				for(int i=0;i<guildUserList.Count;i++)
				{
					Dictionary<string, object> somebodyDic = guildUserList[i] as Dictionary<string, object>;

					GuildUserInfo userInfo = new GuildUserInfo();
	                userInfo.nickName = somebodyDic.GetString("nick");
					userInfo.guildName = somebodyDic.GetString("guild_name");
					userInfo.guildUid = somebodyDic.GetLong("guild_uid");
	                userInfo.guildIconName = somebodyDic.GetString("guild_symbol");
					userInfo.rank = somebodyDic.GetInt("num");
					userInfo.trophy = somebodyDic.GetInt("score");
					userInfo.uid = somebodyDic.GetInt("uid");
	                userInfo.level = somebodyDic.GetInt("lv");

	                if(somebodyDic.ContainsKey("cn"))
	                    userInfo.countryCode = somebodyDic.GetString("cn");
	                else
	                    userInfo.countryCode = countryCode;

					guildUserInfoList.Add(userInfo);
				}
			}

            // Stamping here, for either list, makes the other list's connected-time-is-zero check
            // pass on its next click.
            Main.instance.myPlayerDataManager.playerData.basicData.SetUserRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			
			return guildUserInfoList;
		}

		/// <summary>
		/// Rebuilds the user grid from the given list. It clears the old children, initialises the
		/// own row (possibly with null), builds at most ten clones, and then attaches the index
		/// handler before arranging. With 37 entries, 10 clones are made, and entries past index 9
		/// can only reach the screen through onItemChangeHandlerForUser.
		/// </summary>
		private void CreateUserRankingList(List<GuildUserInfo> guildUserData, GuildUserInfo myGuildUserInfo)
		{
			this.SetGameCenterUI();

			RenriVo.Base.RenriVoUtility.DeleteChildObject(this.userRankingListGrid.gameObject, true);

			UserRankingListComponent myUserRankingComponent = this.myRankingListComponent.GetComponent<UserRankingListComponent>();
            myUserRankingComponent.Init(myGuildUserInfo);

            // Must be set before ArrangeChildObjects, because the grid's item handler reads this
            // field.
            this._currentRankingDataList = guildUserData;
            int length = Mathf.Min(guildUserData.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.userRankingListComponent) as GameObject;
				UserRankingListComponent ranker = clone.GetComponent<UserRankingListComponent>();
				ranker.Init(guildUserData[i]);
                
                // Each clone is parented and then reset to zero position and unit scale, so every
                // row starts at the grid origin at its template size before the grid lays them
                // out.
                ranker.transform.parent = this.userRankingListGrid.transform;
				ranker.transform.localPosition = Vector3.zero;
				ranker.transform.localScale = Vector3.one;
			}
			
			// Replacing the handler on each build makes index lookups follow the list just built.
			userRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForUser;
			userRankingListGrid.ArrangeChildObjects();
		}

		/// <summary>
		/// Shows the world list. Unlike the tab handlers there is no active-state guard, so every
		/// click runs the cache check again.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickWorldRankingButton()
		{
			// Passing true disables the world button while the world list is shown.
			this.SwitchButtonState(true);

			// Same rule as the local list: refetch if nothing is cached, no fetch was stamped, or
			// the trophy count differs from cachedWorldTrophy.
			if(this._worldRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
			{
				NetworkManager.instance.RequestWorldLeaderBoard(this.callbackWorldRankingList);
			}
			else
            {
                if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != this.cachedWorldTrophy)
                {
					NetworkManager.instance.RequestWorldLeaderBoard(this.callbackWorldRankingList);
                }
                else
                {
					this.CreateUserRankingList(this._worldRankingList, this._myWorldRankingInfo);
					this.userRankingListGrid.ArrangeChildObjects();
                }
            }

			this.DeactivateWindowHelp();
        }

		/// <summary>
		/// Switches back to the local list with the same cache rule that the user tab uses.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickLocalRankingButton()
		{
			this.SwitchButtonState(false);

			if(this._localRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
			{
				NetworkManager.instance.RequestLocalLeaderBoard(this.callbackLocalRankingList);
			}
			else
            {
                if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != this.cachedLocalTrophy)
                {
					NetworkManager.instance.RequestLocalLeaderBoard(this.callbackLocalRankingList);
                }
                else
                {
					this.CreateUserRankingList(this._localRankingList, this._myLocalRankingInfo);
					this.userRankingListGrid.ArrangeChildObjects();
                }
            }

			this.DeactivateWindowHelp();
        }
		
		/// <summary>
		/// true enables the local button and disables the world one, which is the state while the
		/// world list is shown; false does the reverse.
		/// </summary>
		void SwitchButtonState(bool localButtonEnabled)
		{
			this.worldRankingButton.isEnabled = !localButtonEnabled;
			this.localRankingButton.isEnabled = localButtonEnabled;
		}

		/// <summary>
		/// Shows the guild tab. It guards with activeSelf, so it returns whenever the root's own
		/// flag is set, whether or not the window is visible.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGuildRankingTabButton()
		{
			if(this.guildRankingTab.activeSelf) return;

			this._cachedArguments.tabType = TabType.GUILD_RANKING;

			// The frame is chosen before any cached rebuild, because CreateGuildRankingList picks
			// its grid by checking frameWithMyRank.activeSelf.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				this.frameWithMyRank.SetActive(true);
				this.frameWithoutMyRank.SetActive(false);
			}
			else
			{
				this.frameWithMyRank.SetActive(false);
				this.frameWithoutMyRank.SetActive(true);
			}

			this.userRankingTab.SetActive(false);
			this.guildRankingTab.SetActive(true);
			this.guildWarRankingTab.SetActive(false);
			this.heroRankingTab.SetActive(false);
            this.starRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(false);

			// Refetches when nothing was ever fetched, the list is empty, or the time since the
			// stamped fetch exceeds guildRankingListCachingTime. A duration exactly equal to the
			// caching time still uses the cache.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildRankingConnectedTime == 0 || this._guildRankingList.Count == 0)
            {
				NetworkManager.instance.RequestGuildLeaderBoard(this.callbackGuildRankingList);
            }
			else
			{
                long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildRankingConnectedTime);
				if(duration > ConfigDataTable.instance.guildRankingListCachingTime)
                {
					NetworkManager.instance.RequestGuildLeaderBoard(this.callbackGuildRankingList);
                }
                else
                {
					this.CreateGuildRankingList();
                }
            }

			// The IsInvoking check keeps a second repeating invoke from stacking; the first tick
			// runs at once and then once per second.
			if(!base.IsInvoking("RefreshRemainingTimeForGuildRanking"))
			{
				base.InvokeRepeating("RefreshRemainingTimeForGuildRanking", 0, 1f);
			}

			this.DeactivateWindowHelp();
		}

		/// <summary>
		/// Binds guild rows from _guildRankingList by index and returns false past its end.
		/// </summary>
		private bool onItemChangeHandlerForGuild(GameObject obj, int index)
		{
			GuildRankingListComponent item = obj.GetComponent<GuildRankingListComponent>();
			
			if(index < this._guildRankingList.Count)
			{
				item.Init(this._guildRankingList[index]);
				
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Clears and refills _guildRankingList. Entries without "name" are skipped, so
		/// ranks in the list can have gaps.
		/// </summary>
		public void callbackGuildRankingList(ServerErrorType errorType, object p_object)
		{
			this._guildRankingList.Clear();
			
			Dictionary<string, object> toDecode = p_object as Dictionary<string, object>;

			// The own-guild row is filled only for a player whose guildUid is above 0 and only
			// when the response has "my_guild_rank"; guild name, symbol and uid come from local
			// data.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				this.frameWithMyRank.SetActive(true);
				this.frameWithoutMyRank.SetActive(false);

				if(toDecode.ContainsKey("my_guild_rank"))
				{
					Dictionary<string, object> dic = toDecode.GetObject("my_guild_rank") as Dictionary<string, object>;

					GuildRankingListComponent.GuildRankInfo myGuildInfo = new GuildRankingListComponent.GuildRankInfo();
					myGuildInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
					myGuildInfo.guildTextureId = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
					myGuildInfo.rank = dic.GetInt("num");
					myGuildInfo.totalTrophy = dic.GetInt("trophy");
					myGuildInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					
					// The percentage is shown as an integer followed by a percent sign, for
					// example 12 becomes "12%".
					this.myGuildRankingPercentage.text = dic.GetInt("percentage").ToString() + "%";
					
					GuildRankingListComponent guildMyRanking = this.myGuildRankingListComponent.GetComponent<GuildRankingListComponent>();
					guildMyRanking.Init(myGuildInfo);
				}
			}
			else
			{
				this.frameWithMyRank.SetActive(false);
				this.frameWithoutMyRank.SetActive(true);
			}

			// Resets the grid's local position to zero before it is refilled.
			this.guildRankingListGridWithMyGuild.transform.localPosition = Vector3.zero;
			
			if(toDecode.ContainsKey("top"))
			{
				List<object> guildTop = toDecode.GetObject("top") as List<object>;
				
				for(int i=0;i<guildTop.Count;i++)
				{
					Dictionary<string, object> info = guildTop[i] as Dictionary<string, object>;
					
					GuildRankingListComponent.GuildRankInfo guildInfo = new GuildRankingListComponent.GuildRankInfo();
					
					if(info.ContainsKey("name"))
					{
						guildInfo.guildName = info.GetString("name");
						guildInfo.rank = info.GetInt("num");
						guildInfo.guildUid = info.GetInt("uid");
						guildInfo.totalTrophy = info.GetInt("totalTrophy");
						guildInfo.guildTextureId = info.GetString("symbol");
						
						this._guildRankingList.Add(guildInfo);
					}
				}
			}
			
			// The label is filled at once from the new deadline, so it does not wait for the next
			// timer tick.
			if(toDecode.ContainsKey("tournament_deadline"))
			{
				this._guildTournamentEndTime = toDecode.GetLong("tournament_deadline");
				
				this.guildTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(this._guildTournamentEndTime));
			}

            // The fetch is stamped before the rows are built; later tab clicks measure the caching
            // duration from this moment.
            Main.instance.myPlayerDataManager.playerData.basicData.SetGuildRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			
			this.CreateGuildRankingList();
		}
		
		/// <summary>
		/// Rebuilds the guild grid inside whichever frame is active, from at most the first ten
		/// entries of _guildRankingList; the index handler supplies any further rows the grid asks
		/// for.
		/// </summary>
		private void CreateGuildRankingList()
		{
			UICircularGrid guildRankingListGrid = null;

			if(this.frameWithMyRank.activeSelf)
			{
				guildRankingListGrid = this.guildRankingListGridWithMyGuild;
			}
			else
			{
				guildRankingListGrid = this.guildRankingListGridWithoutMyGuild;
			}

			RenriVo.Base.RenriVoUtility.DeleteChildObject(guildRankingListGrid.gameObject, true);

            int length = Mathf.Min(this._guildRankingList.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.guildRankingListComponent) as GameObject;
				GuildRankingListComponent myGuildInformer = clone.GetComponent<GuildRankingListComponent>();
				myGuildInformer.Init(this._guildRankingList[i]);
				
				myGuildInformer.transform.parent = guildRankingListGrid.transform;
				myGuildInformer.transform.localPosition = Vector3.zero;
				myGuildInformer.transform.localScale = Vector3.one;
			}

            guildRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForGuild;
            guildRankingListGrid.ArrangeChildObjects();
		}

		/// <summary>
		/// Shows the guild-war tab. It shares the guild tab's caching duration and its countdown
		/// timer.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGuildWarRankingTabButton()
		{
			if(this.guildWarRankingTab.activeSelf) return;

			this._cachedArguments.tabType = TabType.GUILDWAR_RANKING;

			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				this.guildWarFrameWithMyRank.SetActive(true);
				this.guildWarFrameWithoutMyRank.SetActive(false);
			}
			else
			{
				this.guildWarFrameWithMyRank.SetActive(false);
				this.guildWarFrameWithoutMyRank.SetActive(true);
			}

			this.userRankingTab.SetActive(false);
			this.guildRankingTab.SetActive(false);
			this.guildWarRankingTab.SetActive(true);
			this.heroRankingTab.SetActive(false);
            this.starRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(false);

			// This fetch decision checks _guildWarRankingList, which only the guild-war callback
			// fills.
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime == 0 || this._guildWarRankingList.Count == 0)
			{
				NetworkManager.instance.RequestGuildWarLeaderBoard(this.callbackGuildWarRankingList);
			}
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildWarRankingConnectedTime);
				if(duration > ConfigDataTable.instance.guildRankingListCachingTime)
				{
					NetworkManager.instance.RequestGuildWarLeaderBoard(this.callbackGuildWarRankingList);
				}
				else
				{
					this.CreateGuildWarRankingList();
				}
			}

			if(!base.IsInvoking("RefreshRemainingTimeForGuildRanking"))
			{
				base.InvokeRepeating("RefreshRemainingTimeForGuildRanking", 0, 1f);
			}

			this.DeactivateWindowHelp();
		}

		/// <summary>
		/// Binds guild-war rows from _guildWarRankingList by index and returns false past its end.
		/// </summary>
		private bool onItemChangeHandlerForGuildWar(GameObject obj, int index)
		{
			GuildRankingListComponent item = obj.GetComponent<GuildRankingListComponent>();
			
			if(index < this._guildWarRankingList.Count)
			{
				item.Init(this._guildWarRankingList[index]);
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Guild-war rows read "score" where the guild tab reads "totalTrophy", but they go into
		/// the same totalTrophy field.
		/// </summary>
		public void callbackGuildWarRankingList(ServerErrorType errorType, object p_object)
		{
			this._guildWarRankingList.Clear();
			
			Dictionary<string, object> toDecode = p_object as Dictionary<string, object>;
			
			if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				this.guildWarFrameWithMyRank.SetActive(true);
				this.guildWarFrameWithoutMyRank.SetActive(false);
				
				// The guild-war response uses "my_rank" for the own guild and carries no
				// percentage, unlike the guild response.
				if(toDecode.ContainsKey("my_rank"))
				{
					Dictionary<string, object> dic = toDecode.GetObject("my_rank") as Dictionary<string, object>;
					
					GuildRankingListComponent.GuildRankInfo myGuildInfo = new GuildRankingListComponent.GuildRankInfo();
					myGuildInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
					myGuildInfo.guildTextureId = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
					myGuildInfo.rank = dic.GetInt("num");
					myGuildInfo.totalTrophy = dic.GetInt("score");
					myGuildInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					
					GuildRankingListComponent guildWarMyRanking = this.myGuildWarRankingListComponent.GetComponent<GuildRankingListComponent>();
					guildWarMyRanking.Init(myGuildInfo);
				}
			}
			else
			{
				this.guildWarFrameWithMyRank.SetActive(false);
				this.guildWarFrameWithoutMyRank.SetActive(true);
			}
			
			this.guildRankingListGridWithMyGuild.transform.localPosition = Vector3.zero;
			
			if(toDecode.ContainsKey("top"))
			{
				List<object> guildTop = toDecode.GetObject("top") as List<object>;

				for(int i=0;i<guildTop.Count;i++)
				{
					Dictionary<string, object> info = guildTop[i] as Dictionary<string, object>;
					
					GuildRankingListComponent.GuildRankInfo guildInfo = new GuildRankingListComponent.GuildRankInfo();
					
					if(info.ContainsKey("name"))
					{
						guildInfo.guildName = info.GetString("name");
						guildInfo.rank = info.GetInt("num");
						guildInfo.guildUid = info.GetInt("uid");
						guildInfo.totalTrophy = info.GetInt("score");
						guildInfo.guildTextureId = info.GetString("symbol");
						
						this._guildWarRankingList.Add(guildInfo);
					}
				}
			}
			
			if(toDecode.ContainsKey("tournament_deadline"))
			{
				this._guildWarTournamentEndTime = toDecode.GetLong("tournament_deadline");
				
				this.guildWarTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(this._guildWarTournamentEndTime));

				// The tab handler's timer can already have stopped on its first tick, because no
				// end time was above 0 then, so a deadline that arrives later starts it again
				// here.
				if(!base.IsInvoking("RefreshRemainingTimeForGuildRanking"))
				{
					base.InvokeRepeating("RefreshRemainingTimeForGuildRanking", 0, 1f);
				}
			}

			// Stamps the guild-war fetch time that OnClickGuildWarRankingTabButton compares with
			// the caching duration.
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildWarRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			
			this.CreateGuildWarRankingList();
		}
		
		/// <summary>
		/// Same build as the guild grid, but it uses the guild-war frames, template and list.
		/// </summary>
		private void CreateGuildWarRankingList()
		{
			UICircularGrid guildRankingListGrid = null;
			
			if(this.guildWarFrameWithMyRank.activeSelf)
			{
				guildRankingListGrid = this.guildWarRankingListGridWithMyGuild;
			}
			else
			{
				guildRankingListGrid = this.guildWarRankingListGridWithoutMyGuild;
			}
			
			RenriVo.Base.RenriVoUtility.DeleteChildObject(guildRankingListGrid.gameObject, true);

			int length = Mathf.Min(this._guildWarRankingList.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.guildWarRankingListComponent) as GameObject;
				GuildRankingListComponent myGuildInformer = clone.GetComponent<GuildRankingListComponent>();
				myGuildInformer.Init(this._guildWarRankingList[i]);
				
				myGuildInformer.transform.parent = guildRankingListGrid.transform;
				myGuildInformer.transform.localPosition = Vector3.zero;
				myGuildInformer.transform.localScale = Vector3.one;
			}
			
			guildRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForGuildWar;
			guildRankingListGrid.ArrangeChildObjects();
		}

		/// <summary>
		/// Shows the hero tab. The cache expires only by time, through
		/// uerHeroRankingListCachingTime, and trophy changes are not checked.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickHeroRankingTabButton()
		{
            if (this.heroRankingTab.activeInHierarchy) return;
            
			this._cachedArguments.tabType = TabType.HERO_RANKING;

            this.userRankingTab.SetActive(false);
			this.guildRankingTab.SetActive(false);
			this.guildWarRankingTab.SetActive(false);
			this.heroRankingTab.SetActive(true);
            this.starRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(false);

			if(this._heroRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.heroRankingConnectedTime == 0)
			{
				NetworkManager.instance.RequestHeroLeaderBoard(this.callbackHeroRankingList);
			}
			else
			{
                long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.heroRankingConnectedTime);
                if(duration > ConfigDataTable.instance.uerHeroRankingListCachingTime)
                {
					NetworkManager.instance.RequestHeroLeaderBoard(this.callbackHeroRankingList);
                }
                else
                {
					this.CreateHeroRankingList();
					this.heroRankingListGrid.ArrangeChildObjects();
                }
            }

			this.DeactivateWindowHelp();
		}

		public void callbackHeroRankingList(ServerErrorType errorType, object p_object)
		{
			// This callback also overwrites cachedLocalTrophy, so after a hero fetch the user,
			// star and resource tabs compare against the trophy count taken at this moment.
			this.cachedLocalTrophy = Main.instance.myPlayerDataManager.playerData.basicData.trophy;
			
			Dictionary<string, object> toDecode = p_object as Dictionary<string, object>;

			// Entries go into a new list that replaces _heroRankingList only after parsing, so the
			// item handler keeps reading the old list until then.
			List<GuildUserInfo> heroRankingList = new List<GuildUserInfo>();
			
			if(toDecode.ContainsKey("my_rank"))
			{
                Dictionary<string, object> dic = toDecode.GetObject("my_rank") as Dictionary<string, object>;

				GuildUserInfo myGuildInfo = new GuildUserInfo();
				myGuildInfo.nickName = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
				myGuildInfo.rank = dic.GetInt("num");
				// For the hero board the server "score" goes into the trophy field of the own
				// entry, unlike the user board, which uses the local trophy count.
				myGuildInfo.trophy = dic.GetInt("score");
				myGuildInfo.uid = Main.instance.myPlayerDataManager.userId;
                myGuildInfo.level = Main.instance.myPlayerDataManager.playerData.basicData.level;

				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
				{
					myGuildInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					myGuildInfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
					myGuildInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				}
				else
					myGuildInfo.guildIconName = string.Empty;

				// If "my_rank" is absent the own hero row keeps whatever it showed before; the
				// star and resource callbacks reset theirs instead.
				UserRankingListComponent myRankingComponent = this.myHeroRankingListComponent.GetComponent<UserRankingListComponent>();
				myRankingComponent.Init(myGuildInfo, true);
			}

			if(toDecode.ContainsKey("top"))
			{
				List<object> guildTop = toDecode.GetObject("top") as List<object>;
				for(int i=0;i<guildTop.Count;i++)
				{
                    Dictionary<string, object> info = guildTop[i] as Dictionary<string, object>;
					
					GuildUserInfo heroInfo = new GuildUserInfo();
					heroInfo.nickName = info.GetString("nick");
					heroInfo.guildName = info.GetString("guild_name");
					heroInfo.guildUid = info.GetLong("guild_uid");
                    heroInfo.guildIconName = info.GetString("guild_symbol");
					heroInfo.rank = info.GetInt("num");
					heroInfo.trophy = info.GetInt("score");
					heroInfo.uid = info.GetInt("uid");
                    heroInfo.level = info.GetInt("lv");

					heroRankingList.Add(heroInfo);
				}
			}

            Main.instance.myPlayerDataManager.playerData.basicData.SetHeroRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			this._heroRankingList = heroRankingList;
			this.CreateHeroRankingList();
		}

		/// <summary>
		/// Binds hero rows by index with the same extra true argument used for every hero row, and
		/// returns false past the list's end.
		/// </summary>
		private bool onItemChangeHandlerForHero(GameObject obj, int index)
		{
			UserRankingListComponent item = obj.GetComponent<UserRankingListComponent>();
			
			if(index < this._heroRankingList.Count)
			{
				item.Init(this._heroRankingList[index], true);
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Clears the hero grid and clones at most ten rows from userHeroRankingListComponent, then
		/// attaches the hero index handler and arranges the grid.
		/// </summary>
		private void CreateHeroRankingList()
        {
            RenriVo.Base.RenriVoUtility.DeleteChildObject(this.heroRankingListGrid.gameObject, true);
            int length = Mathf.Min(this._heroRankingList.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.userHeroRankingListComponent) as GameObject;
				UserRankingListComponent myUserInfomer = clone.GetComponent<UserRankingListComponent>();
				myUserInfomer.Init(this._heroRankingList[i], true);
				
				myUserInfomer.transform.parent = heroRankingListGrid.transform;
				myUserInfomer.transform.localPosition = Vector3.zero;
				myUserInfomer.transform.localScale = Vector3.one;
			}

			heroRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForHero;
			heroRankingListGrid.ArrangeChildObjects();
		}

        /// <summary>
        /// Shows the star tab. It refetches when nothing is cached, nothing was stamped, the trophy
        /// count differs from cachedLocalTrophy, or the time since the last fetch exceeds
        /// userStarRankingListCachingTime.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickStarRankingTabButton()
        {
            if(this.starRankingTab.activeInHierarchy) return;

			this._cachedArguments.tabType = TabType.DAILY_WIN;
            this.userRankingTab.SetActive(false);
			this.guildRankingTab.SetActive(false);
			this.guildWarRankingTab.SetActive(false);
			this.starRankingTab.SetActive(true);
			this.heroRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(false);
            
            if(this._userStarRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.starRankingConnectedTime == 0)
			{
				NetworkManager.instance.RequestUserStarLeaderBoard(this.callbackUserStarRankingList);
			}
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.starRankingConnectedTime);
				if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != this.cachedLocalTrophy || duration > ConfigDataTable.instance.userStarRankingListCachingTime)
				{
					NetworkManager.instance.RequestUserStarLeaderBoard(this.callbackUserStarRankingList);
				}
				else
				{
					this.CreateStarRankingList();
					this.userStarRankingListGrid.ArrangeChildObjects();
				}
			}

			this.DeactivateWindowHelp();
        }

		/// <summary>
		/// Binds star rows from _userStarRankingList by index and returns false past its end.
		/// </summary>
		private bool onItemChangeHandlerForStar(GameObject obj, int index)
		{
			UserRankingListComponent item = obj.GetComponent<UserRankingListComponent>();
			
			if(index < this._userStarRankingList.Count)
			{
				item.Init(this._userStarRankingList[index], true);
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Parses the star board, fills the reward guide labels from the daily ranking reward
		/// table, and sets the shared daily countdown from "period_time".
		/// </summary>
		public void callbackUserStarRankingList(ServerErrorType errorType, object p_object)
		{
			Dictionary<string, object> toDecode = p_object as Dictionary<string, object>;

			List<GuildUserInfo> starRankingList = new List<GuildUserInfo>();

			UserRankingListComponent myUserRankingComponent = this.myStarRankingListComponent.GetComponent<UserRankingListComponent>();

			if(toDecode.ContainsKey("my_rank"))
			{
                Dictionary<string, object> dic = toDecode.GetObject("my_rank") as Dictionary<string, object>;

				GuildUserInfo myGuildInfo = new GuildUserInfo();
				myGuildInfo.nickName = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
				myGuildInfo.rank = dic.GetInt("num");
				myGuildInfo.trophy = dic.GetInt("score");
				myGuildInfo.uid = Main.instance.myPlayerDataManager.userId;
                myGuildInfo.level = Main.instance.myPlayerDataManager.playerData.basicData.level;

				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
				{
					myGuildInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					myGuildInfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
					myGuildInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				}
				else
					myGuildInfo.guildIconName = string.Empty;

				myUserRankingComponent.Init(myGuildInfo, true);
			}
            else
            {
                // Without "my_rank" the own row is reset by InitMyDataWithoutInfo, so it does not
                // keep data from an earlier response.
                myUserRankingComponent.InitMyDataWithoutInfo();
            }

			if(toDecode.ContainsKey("top"))
			{
				List<object> top = toDecode.GetObject("top") as List<object>;
				for(int i=0;i<top.Count;i++)
				{
                    Dictionary<string, object> info = top[i] as Dictionary<string, object>;
					
					GuildUserInfo starInfo = new GuildUserInfo();
					starInfo.nickName = info.GetString("nick");
					starInfo.guildName = info.GetString("guild_name");
					starInfo.guildUid = info.GetLong("guild_uid");
                    starInfo.guildIconName = info.GetString("guild_symbol");
					starInfo.rank = info.GetInt("num");
					starInfo.trophy = info.GetInt("score");
					starInfo.uid = info.GetInt("uid");
                    starInfo.level = info.GetInt("lv");

					starRankingList.Add(starInfo);
				}
			}

			// Reward entries are looked up by the string keys "1", "2" and so on, and entry i
			// fills label i. An entry with rankFirst 1 and rankLast 1 uses the single-rank text
			// with 1; one with rankFirst 4 and rankLast 10 uses the range text with 4 and 10.
			for(int i=0;i<Player.Guild.GuildTable.instance.dailyRankingReward.Count;i++)
			{
				Player.Guild.DailyRankingReward dailyRankingData;
				Player.Guild.GuildTable.instance.dailyRankingReward.TryGetValue((i+1).ToString(), out dailyRankingData);
				if(dailyRankingData.rankFirst == dailyRankingData.rankLast)
				{
					this.dailyStarRewardGuideLabel[i].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_DailyRank), dailyRankingData.rankFirst);
				}
				else
				{
					this.dailyStarRewardGuideLabel[i].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_DailyRankRange), dailyRankingData.rankFirst, dailyRankingData.rankLast);
				}

				this.dailyStarRewardCountLabel[i].text = dailyRankingData.reward.ToString();
			}
  
 			if(toDecode.ContainsKey("period_time"))
			{
				this._dailyRankingEndTime = toDecode.GetLong("period_time");
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                // If the period ends at E and the current time is still before E minus the offset,
                // the countdown targets that earlier moment with the reward guide text and the
                // flag set; otherwise it counts down to E with the plain remaining-time text.
                if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < this._dailyRankingEndTime - DailyRankingReward_CheckTime)
                {
					this._isDailyRankingCompensationTime = true;
					this._dailyRankingEndTime = this._dailyRankingEndTime - DailyRankingReward_CheckTime;
					this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
					remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                }
                else
                {
					this._isDailyRankingCompensationTime = false;
					this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime);
                }

				this.starTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);

				// Starts the one-second daily countdown only if none is running; the resource
				// callback starts the same method at half a second, and whichever starts first
				// fixes the interval.
				if(!base.IsInvoking("RefreshRemainingTime"))
				{
					base.InvokeRepeating("RefreshRemainingTime", 0, 1f);
				}
			}

			// The timestamp is written before the new list is assigned and built, matching the
			// other daily callback.
			Main.instance.myPlayerDataManager.playerData.basicData.SetStarRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			
			this._userStarRankingList = starRankingList;
			this.CreateStarRankingList();
		}

		/// <summary>
		/// Clears the star grid and clones at most ten rows from userStarRankingListComponent
		/// before attaching the star index handler.
		/// </summary>
		private void CreateStarRankingList()
        {
            RenriVo.Base.RenriVoUtility.DeleteChildObject(this.userStarRankingListGrid.gameObject, true);
            int length = Mathf.Min(this._userStarRankingList.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.userStarRankingListComponent) as GameObject;
				UserRankingListComponent myUserInfomer = clone.GetComponent<UserRankingListComponent>();
                myUserInfomer.Init(this._userStarRankingList[i], true);

				myUserInfomer.transform.parent = userStarRankingListGrid.transform;
				myUserInfomer.transform.localPosition = Vector3.zero;
				myUserInfomer.transform.localScale = Vector3.one;
			}

			userStarRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForStar;
			userStarRankingListGrid.ArrangeChildObjects();
		}

        /// <summary>
        /// Shows the resource tab with the star tab's cache rule, using
        /// resourceRankingConnectedTime and userResourceRankingListCachingTime.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickResourceRankingTabButton()
        {
            if(this.resourceRankingTab.activeInHierarchy) return;

			this._cachedArguments.tabType = TabType.DAILY_PLUNDER;
            this.userRankingTab.SetActive(false);
			this.guildRankingTab.SetActive(false);
			this.guildWarRankingTab.SetActive(false);
			this.starRankingTab.SetActive(false);
			this.heroRankingTab.SetActive(false);
			this.resourceRankingTab.SetActive(true);
			
			if(this._userResourceRankingList.Count == 0 || Main.instance.myPlayerDataManager.playerData.basicData.resourceRankingConnectedTime == 0)
            {
				NetworkManager.instance.RequestUserResourceLeaderBoard(this.callbackUserResourceRankingList);
            }
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.resourceRankingConnectedTime);
                if(Main.instance.myPlayerDataManager.playerData.basicData.trophy != this.cachedLocalTrophy || duration > ConfigDataTable.instance.userResourceRankingListCachingTime)
                {
					NetworkManager.instance.RequestUserResourceLeaderBoard(this.callbackUserResourceRankingList);
                }
                else
                {
					this.CreateResourceRankingList();
					this.userResourceRankingListGrid.ArrangeChildObjects();
                }
            }
            
			this.DeactivateWindowHelp();
        }

		/// <summary>
		/// Binds resource rows from _userResourceRankingList by index and returns false past its
		/// end.
		/// </summary>
		private bool onItemChangeHandlerForResource(GameObject obj, int index)
		{
			UserRankingListComponent item = obj.GetComponent<UserRankingListComponent>();
			
			if(index < this._userResourceRankingList.Count)
			{
				item.Init(this._userResourceRankingList[index], true);
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Mirrors the star callback without the reward labels. It writes the same
		/// _dailyRankingEndTime and compensation flag, so the shared countdown follows whichever
		/// daily response arrived last.
		/// </summary>
		public void callbackUserResourceRankingList(ServerErrorType errorType, object p_object)
		{
			Dictionary<string, object> toDecode = p_object as Dictionary<string, object>;

            List<GuildUserInfo> resourceRankingList = new List<GuildUserInfo>();

			UserRankingListComponent myUserRankingComponent = this.myResourceRankingListComponent.GetComponent<UserRankingListComponent>();

			if(toDecode.ContainsKey("my_rank"))
			{
                Dictionary<string, object> dic = toDecode.GetObject("my_rank") as Dictionary<string, object>;

				GuildUserInfo myGuildInfo = new GuildUserInfo();
				myGuildInfo.nickName = Main.instance.myPlayerDataManager.playerData.basicData.nickname;
				myGuildInfo.rank = dic.GetInt("num");
				myGuildInfo.trophy = dic.GetInt("score");
				myGuildInfo.uid = Main.instance.myPlayerDataManager.userId;
                myGuildInfo.level = Main.instance.myPlayerDataManager.playerData.basicData.level;

				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
				{
					myGuildInfo.guildUid = Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
					myGuildInfo.guildIconName = Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
					myGuildInfo.guildName = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				}
				else
					myGuildInfo.guildIconName = string.Empty;

				myUserRankingComponent.Init(myGuildInfo, true);
			}
            else
            {
                myUserRankingComponent.InitMyDataWithoutInfo();
            }

			if(toDecode.ContainsKey("top"))
			{
				List<object> top = toDecode.GetObject("top") as List<object>;
				for(int i=0;i<top.Count;i++)
				{
                    Dictionary<string, object> info = top[i] as Dictionary<string, object>;
					
					GuildUserInfo resourceInfo = new GuildUserInfo();
					resourceInfo.nickName = info.GetString("nick");
					resourceInfo.guildName = info.GetString("guild_name");
					resourceInfo.guildUid = info.GetLong("guild_uid");
                    resourceInfo.guildIconName = info.GetString("guild_symbol");
					resourceInfo.rank = info.GetInt("num");
					resourceInfo.trophy = info.GetInt("score");
					resourceInfo.uid = info.GetInt("uid");
                    resourceInfo.level = info.GetInt("lv");

					resourceRankingList.Add(resourceInfo);
				}
			}

			if(toDecode.ContainsKey("period_time"))
			{
				// Same offset rule as the star callback, but it updates the resource guide and
				// countdown labels.
				this._dailyRankingEndTime = toDecode.GetLong("period_time");
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < this._dailyRankingEndTime - DailyRankingReward_CheckTime)
                {
					this._isDailyRankingCompensationTime = true;
					this._dailyRankingEndTime = this._dailyRankingEndTime - DailyRankingReward_CheckTime;
					this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
					remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                }
                else
                {
					this._isDailyRankingCompensationTime = false;
					this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime);
                }

				this.resourceTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);

				if(!base.IsInvoking("RefreshRemainingTime"))
				{
					base.InvokeRepeating("RefreshRemainingTime", 0, 0.5f);
				}
			}

			Main.instance.myPlayerDataManager.playerData.basicData.SetResourceRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

			this._userResourceRankingList = resourceRankingList;
            this.CreateResourceRankingList();	
		}
        
		/// <summary>
		/// Clears the resource grid and clones at most ten rows from
		/// userResourceRankingListComponent before attaching the resource index handler.
		/// </summary>
		private void CreateResourceRankingList()
        {
            RenriVo.Base.RenriVoUtility.DeleteChildObject(this.userResourceRankingListGrid.gameObject, true);

			int length = Mathf.Min(this._userResourceRankingList.Count, 10);

			for(int i=0;i<length;i++)
			{
				GameObject clone = GameObject.Instantiate(this.userResourceRankingListComponent) as GameObject;
				UserRankingListComponent myUserInfomer = clone.GetComponent<UserRankingListComponent>();
				myUserInfomer.Init(this._userResourceRankingList[i], true);
				
				myUserInfomer.transform.parent = userResourceRankingListGrid.transform;
				myUserInfomer.transform.localPosition = Vector3.zero;
				myUserInfomer.transform.localScale = Vector3.one;
			}

			userResourceRankingListGrid.onItemChangeHandler = this.onItemChangeHandlerForResource;
			userResourceRankingListGrid.ArrangeChildObjects();
        }
        
		/// <summary>
		/// Removes this window through WindowManager.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

        /// <summary>
        /// Queues the daily plunder reward popup through PopupManager.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickPlunderReward()
        {
			PopupManager.instance.Enqueue<DailyPlunderRewardPopup>();
        }

        /// <summary>
        /// Queues the guild tournament reward popup.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickGuildRewardButton()
        {
			PopupManager.instance.Enqueue<GuildTournamentRewardPopup>();
        }

        /// <summary>
        /// Queues the daily ranking reward popup.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickDailyRewardButton()
        {
			PopupManager.instance.Enqueue<DailyRankingRewardPopup>();
        }
        
        /// <summary>
        /// Pushes MyLeagueWindow through WindowManager.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickLeagueInfoButton()
        {
			WindowManager.instance.PushWindow<MyLeagueWindow>();
        }

		/// <summary>
		/// Runs on every user list build. It shows the store block with the App Store or Google
		/// Play sprite for those two markets and hides it for every other market type.
		/// </summary>
		void SetGameCenterUI()
		{
			switch(JWWW.instance.myIni.marketType)
			{
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					this.gameCenterObj.SetActive(true);
					this.gameCenterImg.spriteName="GameCenter";
					break;
				
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					this.gameCenterObj.SetActive(true);
					this.gameCenterImg.spriteName="googleplaygames";
					break;
				default:
					this.gameCenterObj.SetActive(false);
					break;
			}
		}
		
		/// <summary>
		/// Must run as a coroutine. It waits one frame and then resets the drag amount of the
		/// UIDraggablePanel on targetTrans to 0,0; the target needs that component.
		/// </summary>
		public IEnumerator RefreshList(Transform targetTrans)
		{	
			yield return null;
			
			targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0,0,false);			
		}

        /// <summary>
        /// Ticks the shared daily countdown and does nothing while the end time is 0 or below.
        /// Before end minus the offset, it moves the target back by the offset and shows the reward
        /// text. Once the target has passed with the flag clear, it adds compensationPaymentTime
        /// and sets the flag; if it passes again with the flag set, it clears the flag and stops.
        /// The star and resource labels are both updated on every tick, whichever tab is showing.
        /// </summary>
        public void RefreshRemainingTime()
        {
            if(this._dailyRankingEndTime > 0)
            {
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);

                if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < this._dailyRankingEndTime - DailyRankingReward_CheckTime)
                {
					this._isDailyRankingCompensationTime = true;
					this._dailyRankingEndTime = this._dailyRankingEndTime - DailyRankingReward_CheckTime;
					this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
					this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
					remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                }
                else if(remainingTime < 0)
                {
                    // For example, with the flag clear and the end passed by a few seconds, the
                    // end moves forward by compensationPaymentTime and the countdown restarts
                    // toward it with the reward text. When that moment passes as well, the flag is
                    // cleared and the invoke is cancelled.
                    if(!this._isDailyRankingCompensationTime)
                    {
						this._isDailyRankingCompensationTime = true;
						this._dailyRankingEndTime = this._dailyRankingEndTime + ConfigDataTable.instance.compensationPaymentTime;
						this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
						this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
						remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._dailyRankingEndTime);
                    }
                    else
                    {
						this._isDailyRankingCompensationTime = false;
						// After the cancel, this tick still writes the labels using the negative
						// remaining time computed above.
						base.CancelInvoke("RefreshRemainingTime");
                    }
                }
                else if(this._isDailyRankingCompensationTime)
                {
					this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
					this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.DailyRankingReward_RemainRewardTime);
                }
                else
                {
					this.starTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime);
					this.resourceTournamentRemainTimeGuide.text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime);
                }

                // Both tabs show the same value because they share one end time.
                this.starTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);
                this.resourceTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);
            }
		}

		/// <summary>
		/// A guild end time of 0 or below shows the plain label text. The timer stops when neither
		/// the guild nor the guild-war end time is above 0, so it stops on its first tick if no
		/// deadline was ever received.
		/// </summary>
		public void RefreshRemainingTimeForGuildRanking()
		{
			// The guild-war label changes only while its end time is above 0; otherwise it keeps
			// its last text.
			if(this._guildWarTournamentEndTime > 0)
			{
				this.guildWarTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(this._guildWarTournamentEndTime));
			}

			if(this._guildTournamentEndTime > 0)
			{
				this.guildTournamentRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(this._guildTournamentEndTime));
			}
			else
			{
				this.guildTournamentRemainTime.text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime);
				if(this._guildWarTournamentEndTime <= 0)
				{
					base.CancelInvoke("RefreshRemainingTimeForGuildRanking");
				}
			}
		}
	}
}
