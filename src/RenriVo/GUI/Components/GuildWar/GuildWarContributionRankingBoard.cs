/*
 * Fetches and shows the guild war contribution ranking for one guild.
 * CreateGuildWarContributionList records the guild and shows either the ally or the enemy info
 * panel. It then clears the old rows and asks the server for ranking data. The response callback
 * fills a member dictionary keyed by uid and an ordered uid list, then CreateContributionList
 * builds up to ten rows, the summary labels and the guild image. After that the grid calls
 * onItemChangeHandlerForContribution, which initializes rows for other positions from the same two
 * collections.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Guild;

namespace RenriVo.GUI.Components.GuildWar
{
	public class GuildWarContributionRankingBoard : MonoBehaviour {
		
		public GameObject guildWarRankingComponent;
		public GameObject guildContributionComponent;
		
		public GameObject allyContributionInfoGo;
		public GameObject enemyContributionInfoGo;
		
		public UICircularGrid userContributionRankingListGrid;
		
		public UILabel guildWarJoinMemberLabel;
		public UILabel guildWarProgressLabel;
		
		public UILabel enemyGuildNameLabel;
		public UITexture guildImage;
		
		/// <summary>
		/// Set before the request is sent; the response path reads its uid and texture id.
		/// </summary>
		private GuildData _guildData = null;
		/// <summary>
		/// Member data keyed by uid, rebuilt from the "members" array of each response.
		/// </summary>
		private Dictionary<long,RenriVo.GUI.Windows.GuildTownLeaderBoardWindow.GuildTownUserRankingData> _guildTownUserRankingList = new Dictionary<long, RenriVo.GUI.Windows.GuildTownLeaderBoardWindow.GuildTownUserRankingData>();
		private List<GuildRankingListComponent.GuildRankInfo> _guildRankingList = new List<GuildRankingListComponent.GuildRankInfo>();
		/// <summary>
		/// Member uids in server ranking order, so position i means rank i + 1. After
		/// CreateContributionList it holds only uids that have member data.
		/// </summary>
		private List<int> _contributionRankingList = new List<int>();
		// The label's original text, kept as the format string for later calls.
		private string _enemyGuildNameFormat = null;
		
		public void CreateGuildWarContributionList( GuildData guildData )
		{
			_guildData = guildData;
			
			// Any guild other than the player's own counts as the enemy, so exactly one of the two
			// info panels is active.
			bool isGuildWarEnemy = ( _guildData.guildUid != Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid );
			allyContributionInfoGo.SetActive( !isGuildWarEnemy );
			enemyContributionInfoGo.SetActive( isGuildWarEnemy );
			
			if( isGuildWarEnemy )
			{
				// Without this check, a second enemy call would format the already filled name,
				// which no longer holds a placeholder.
				if( _enemyGuildNameFormat == null )
					_enemyGuildNameFormat = enemyGuildNameLabel.text;
				enemyGuildNameLabel.text = string.Format( _enemyGuildNameFormat, _guildData.guildName );
			}
			
			// Removes rows from the previous board so they do not mix with rows built from the new
			// response.
			RenriVo.Base.RenriVoUtility.DeleteChildObject( userContributionRankingListGrid.gameObject, true );
			
			// The board is filled asynchronously; nothing more is built until the response
			// arrives.
			Manager.NetworkManager.instance.RequestGuildWarRankingContribution( _guildData.guildUid, ResponseGuildWarRankingContribution );
		}
		
		
		private void CreateContributionList()
		{
			// Uids without member data are collected first and removed after the loop, so the
			// forward index never skips an entry. Example: ranking [5, 7, 9] with data only for 5
			// and 9 becomes [5, 9], and uid 9 then shows rank 2.
			List<int> removeuidList = new List<int>();
			
			for( int i = 0; i < _contributionRankingList.Count; ++i )
			{
				if( !_guildTownUserRankingList.ContainsKey( _contributionRankingList[i] ) )
				{
					removeuidList.Add( _contributionRankingList[i] );
				}
			}
			
			for( int i = 0; i < removeuidList.Count; ++i )
			{
				_contributionRankingList.Remove( removeuidList[i] );
			}
			
			// Instantiates at most ten rows. With 25 ranked members, max is 10 and the rows get
			// ranks 1 to 10; onItemChangeHandlerForContribution fills rows for other indexes.
			for( int i = 0, max = Mathf.Min( _contributionRankingList.Count, 10 ); i < max; ++i )
			{
				if( !_guildTownUserRankingList.ContainsKey( _contributionRankingList[i] ) )
				{
					continue;
				}
				
				GameObject instantiatedComponent = (GameObject)Instantiate( guildContributionComponent );		
				
				GuildDonationRankingListComponent donationRankingListComponent = instantiatedComponent.GetComponent<GuildDonationRankingListComponent>();
				// The displayed rank is the position in the filtered list, not in the server's raw
				// list.
				donationRankingListComponent.Init( _guildTownUserRankingList[_contributionRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Contribution );
				
				donationRankingListComponent.transform.parent = userContributionRankingListGrid.transform;
				donationRankingListComponent.transform.localPosition = Vector3.one;
				donationRankingListComponent.transform.localScale = Vector3.one;
			}
						
			// Stays 0 when the player's id is not in the list, for example on an enemy guild's
			// board, and 0 is what the label then shows.
			int myContributionRank = 0;
			for( int i = 0 ; i < _contributionRankingList.Count ; ++i )
			{
				if( _contributionRankingList[i] == Controller.Main.instance.myPlayerDataManager.userId )
				{
					myContributionRank = i + 1;
					break;
				}
			}
			
			// The format receives the number of ranked members with data, then the player's rank.
			guildWarJoinMemberLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildTownRankingBoard_ContributionDesc ), _contributionRankingList.Count, myContributionRank );
				
			string viewProgressDesc = null;
			
			// Reads the guild war status from the global guild data manager, not from the guild
			// being viewed.
			switch( Controller.Main.instance.guildDataManager.guildWarStatus )
			{
				case GuildWarStatus.NONE:
					viewProgressDesc =  LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_None );
					break;
				case GuildWarStatus.REGISTER:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_Register );
					break;
				case GuildWarStatus.READY:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready );
					break;
				case GuildWarStatus.WAR1:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_War1 );
					break;
				case GuildWarStatus.WAR2:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_War2 );
					break;
				case GuildWarStatus.SCORING:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring );
					break;
				case GuildWarStatus.END:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_End );
					break;
				case GuildWarStatus.TRUCE:
					viewProgressDesc = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce );
					break;
			}
			
			guildWarProgressLabel.text = viewProgressDesc;
			
			// Uses the viewed guild's texture id, so an enemy board shows the enemy guild's image.
			Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( guildImage, _guildData.guildTextureId );
			
			// The handler is assigned before ArrangeChildObjects so arranging can call back into
			// it.
			userContributionRankingListGrid.onItemChangeHandler = onItemChangeHandlerForContribution;
			userContributionRankingListGrid.ArrangeChildObjects( 0, true );
		}
		
		/// <summary>
		/// Returns true after re-initializing the row with rank index + 1 when the index maps to a
		/// ranked member with data. Returns false past the end of the list.
		/// </summary>
		private bool onItemChangeHandlerForContribution( GameObject obj, int index )
		{
			GuildDonationRankingListComponent rankingListComponent = obj.GetComponent<GuildDonationRankingListComponent>();
			
			if( index < _contributionRankingList.Count && _guildTownUserRankingList.ContainsKey( _contributionRankingList[ index ] ) )
			{
			    rankingListComponent.Init( _guildTownUserRankingList[ _contributionRankingList[index] ], index + 1, GuildDonationRankingListComponent.RankType.Contribution );
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// errorType is not read. A payload that is not a dictionary returns before anything is
		/// cleared, so the previous data stays.
		/// </summary>
		private void ResponseGuildWarRankingContribution( ServerErrorType errorType, object p_object )
		{
			Dictionary<string, object> dicData = p_object as Dictionary<string, object>;
			if( dicData == null )
				return;
			// Clearing keeps repeated responses from accumulating rows; without it, the Add below
			// would also throw on uids already stored.
			_guildTownUserRankingList.Clear();
			_contributionRankingList.Clear();
			
			if( dicData.ContainsKey( "members" ) )
			{
				List<object> memberList = dicData.GetObject( "members" ) as List<object>;
				
				for( int i = 0; i < memberList.Count; ++i )
				{
				    RenriVo.GUI.Windows.GuildTownLeaderBoardWindow.GuildTownUserRankingData guildTownRankingUserData;
					guildTownRankingUserData = new RenriVo.GUI.Windows.GuildTownLeaderBoardWindow.GuildTownUserRankingData();
				
				    Dictionary<string, object> memberInfo = memberList[ i ] as Dictionary<string, object>; 
					// Keys absent from a member entry leave the defaults of the new objects.
					guildTownRankingUserData.info = new GuildUserInfo();	
					
					if( memberInfo.ContainsKey( "nickname" ) )
					{
					  guildTownRankingUserData.info.nickName = memberInfo.GetString( "nickname" );
					}
					if( memberInfo.ContainsKey( "trophy" ) )
					{
					 guildTownRankingUserData.info.trophy = memberInfo.GetInt( "trophy" );
					}
					if( memberInfo.ContainsKey( "uid" ) )
					{
					 guildTownRankingUserData.info.uid = memberInfo.GetLong( "uid" );
					}
					if( memberInfo.ContainsKey( "level" ) )
					{
					 guildTownRankingUserData.info.level = memberInfo.GetInt( "level" );
					}
					if( memberInfo.ContainsKey( "role" ) )
					{
					 guildTownRankingUserData.info.guildStatus = memberInfo.GetString( "role" );
					}
										
					if( memberInfo.ContainsKey( "starDonation" ) )
					{
					 guildTownRankingUserData.starAmount = memberInfo.GetInt( "starDonation" );
					}
					if( memberInfo.ContainsKey( "gemDonation" ) )
					{
					 guildTownRankingUserData.gemAmount = memberInfo.GetInt( "gemDonation" );
					}
					if( memberInfo.ContainsKey( "resourcesDonation" ) )
					{
					 guildTownRankingUserData.resourceAmount = memberInfo.GetInt( "resourcesDonation" );
					}
					if( memberInfo.ContainsKey( "starDonationToday" ) )
					{
					 guildTownRankingUserData.dailyStarAmount = memberInfo.GetInt( "starDonationToday" );
					}
					if( memberInfo.ContainsKey( "contributionScore" ) )
					{
					 guildTownRankingUserData.contributionAmount = memberInfo.GetInt( "contributionScore" );
					}
					if( memberInfo.ContainsKey( "useTicketCnt" ) )
					{
					 guildTownRankingUserData.usedTicketCount = memberInfo.GetInt( "useTicketCnt" );
					}
					Player.Social.LeagueTable leagueTable;
					
					// The member's trophy count selects a league table, and that table's star
					// limit becomes the member's daily star maximum.
					Player.Social.LeagueTable deviceLeagueTable = Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable( guildTownRankingUserData.info.trophy, out leagueTable );
					
					guildTownRankingUserData.maxDailyStarAmount = deviceLeagueTable.starLimit;
					
					// Dictionary.Add throws if one response lists the same uid twice.
					_guildTownUserRankingList.Add( guildTownRankingUserData.info.uid, guildTownRankingUserData );
					
				}
			}
			
			
			// The order of this array defines the ranks.
			if( dicData.ContainsKey( "ranking_guild_war_contribution" ) )
			{
				List<object> contributionRankingList = dicData.GetObject( "ranking_guild_war_contribution" ) as List<object>;
				
				
				for( int i = 0; i < contributionRankingList.Count; ++i )
				{
					// Convert.ToInt32 accepts any boxed numeric type from the parsed data, but
					// throws OverflowException for values outside the int range.
					int uid = System.Convert.ToInt32( contributionRankingList[i] );
					_contributionRankingList.Add( uid );
				}
			}
			
			
			// Runs only after both collections are filled, because the filtering step needs both.
			CreateContributionList();
		}
		
		/// <summary>
		/// Only deactivates the board. The cached collections and the enemy name format stay for
		/// the next CreateGuildWarContributionList call.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickCloseButton()
		{
			gameObject.SetActive( false );
		}
		
		
	}
}
