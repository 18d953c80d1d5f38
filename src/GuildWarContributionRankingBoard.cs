/*
 * Builds the guild war contribution ranking board for one guild, either the player's own or an
 * enemy. CreateContributionList sets the ally or enemy header, clears the grid and requests
 * ranking data from the server. The response handler fills a member dictionary keyed by uid and an
 * ordered list of ranked ids, then CreateContributionList builds up to ten rows, the summary
 * labels and the guild image. It also installs a row callback on the circular grid, so rows the
 * grid reuses are filled from the same two collections.
 */
using System.Collections.Generic;
using RenriVo.Base;
using Player.Guild;
using UnityEngine;

public class GuildWarContributionRankingBoard : MonoBehaviour {
  public GameObject guildWarRankingComponent;
  public GameObject guildContributionComponent;
  public GameObject allyContributionInfoGo;
  public GameObject enemyContributionInfoGo;

  public UICircularContents userContributionRankingListGrid;
  public UILabel guildWarJoinMemberLabel;
  public UILabel guildWarProgressLabel;
  public UILabel enemyGuildNameLabel;
  public UITexture guildImage;

  private GuildData _guildData = null;
  private string _enemyGuildNameFormat = null;

  /// <summary>
  /// Member data from the latest response, keyed by uid; it is cleared at the start of each
  /// response.
  /// </summary>
  private Dictionary<long, GuildTownLeaderBoardWindow.GuildTownUserRankingData> _guildTownUserRankingList = new Dictionary<long, GuildTownLeaderBoardWindow.GuildTownUserRankingData>();
  private List<GuildRankingListComponent.GuildRankInfo> _guildRankingList = new List<GuildRankingListComponent.GuildRankInfo>();
  /// <summary>
  /// Ranked user ids in server order; list position plus one is the displayed rank.
  /// </summary>
  private List<int> _contributionRankingList = new List<int>();

  #region Public
  public void CreateGuildWarContributionList(GuildData guildData) {
    _guildData = guildData;
    // A guild counts as an enemy whenever its uid differs from the player's own guild uid.
    bool isEnemy = _guildData.guildUid != Main.instance.myPlayerDataManager.playerData.basicData.guildUid;

    allyContributionInfoGo.SetActive(!isEnemy);
    enemyContributionInfoGo.SetActive(isEnemy);

    // The label's original text is kept as the format string, so calling this again on the same
    // board still finds the placeholder.
    if (isEnemy) {
      if (_enemyGuildNameFormat == null) {
        _enemyGuildNameFormat = enemyGuildNameLabel.text;
      }
      enemyGuildNameLabel.text = string.Format(_enemyGuildNameFormat, _guildData.guildName);
    }

    // Rows from an earlier call are removed before the asynchronous request, so the grid stays
    // empty until the response arrives.
    RenriVoUtility.DeleteChildObject(userContributionRankingListGrid.gameObject, true);
    
    NetworkManager.instance.RequestGuildWarRankingContribution(_guildData.guildUid, ResponseGuildWarRankingContribution);
  }
  #endregion

  #region Private
  /// <summary>
  /// Ids with no member entry are dropped first so that ranks have no gaps. For example, ranking
  /// [5, 9, 7] with members {5, 7} becomes [5, 7], and user 7 is ranked 2.
  /// </summary>
  private void CreateContributionList() {
    List<int> removeIndex = new List<int>();
    for (int i = 0; i < _contributionRankingList.Count; i++) {
      if (!_guildTownUserRankingList.ContainsKey(_contributionRankingList[i])) {
        removeIndex.Add(_contributionRankingList[i]);
      }
    }

    // Remove deletes the first matching id, which is why the ids are collected first and removed
    // in a second pass rather than while the first loop runs.
    for (int i = 0; i < removeIndex.Count; i++) {
      _contributionRankingList.Remove(removeIndex[i]);
    }

    // At most ten rows are instantiated here; the grid's item callback can fill reused rows beyond
    // them.
    int rankingListCount = Mathf.Min(_contributionRankingList.Count, 10);
    for (int i = 0; i < rankingListCount; i++) {
      if (!_guildTownUserRankingList.ContainsKey(_contributionRankingList[i])) {
        continue;
      }

      GameObject instantiatedRankingListGo = Instantiate(guildContributionComponent) as GameObject;
      GuildDonationRankingListComponent instantiatedRankingListComponent = instantiatedRankingListGo.GetComponent<GuildDonationRankingListComponent>();
      instantiatedRankingListComponent.Init(_guildTownUserRankingList[_contributionRankingList[i]], i + 1, GuildDonationRankingListComponent.RankType.Contribution);
      instantiatedRankingListComponent.transform.parent = userContributionRankingListGrid.transform;
      instantiatedRankingListComponent.transform.localPosition = Vector3.one;
      instantiatedRankingListComponent.transform.localScale = Vector3.one;
    }

    // myRanking stays 0 when the player's id is not in the filtered list.
    int myRanking = 0;
    for (int i = 0; i < _contributionRankingList.Count; i++) {
      if (_contributionRankingList[i] == Main.instance.myPlayerDataManager.userId) {
        myRanking = i + 1;
        break;
      }
    }

    // The description receives the filtered ranking count and the player's rank, 0 if unranked.
    guildWarJoinMemberLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownRankingBoard_ContributionDesc), _contributionRankingList.Count, myRanking);

    string progressStr = null;
    // A status with no case here leaves progressStr null, so the label text is set to null.
    switch (Main.instance.guildDataManager.guildWarStatus) {
    case GuildWarStatus.NONE:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None);
      break;
    case GuildWarStatus.REGISTER:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register);
      break;
    case GuildWarStatus.READY:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready);
      break;
    case GuildWarStatus.WAR1:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1);
      break;
    case GuildWarStatus.WAR2:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2);
      break;
    case GuildWarStatus.SCORING:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring);
      break;
    case GuildWarStatus.END:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End);
      break;
    case GuildWarStatus.TRUCE:
      progressStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce);
      break;
    }
    guildWarProgressLabel.text = progressStr;

    Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, _guildData.guildTextureId);

    // The handler is installed before ArrangeChildObjects, so the grid can call it while
    // arranging.
    userContributionRankingListGrid.onItemChangeHandler = onItemChangeHandlerForContribution;
    userContributionRankingListGrid.ArrangeChildObjects();
  }
  #endregion

  #region Call Back
  /// <summary>
  /// Called by the grid with a row object and an index. It fills the row only when the index is
  /// within the ranking list and that id has member data, and returns false otherwise.
  /// </summary>
  private bool onItemChangeHandlerForContribution(GameObject obj, int index) {
    GuildDonationRankingListComponent donationRankingListComponent = obj.GetComponent<GuildDonationRankingListComponent>();
    if (index < _contributionRankingList.Count && _guildTownUserRankingList.ContainsKey(_contributionRankingList[index])) {
      donationRankingListComponent.Init(_guildTownUserRankingList[_contributionRankingList[index]], index + 1, GuildDonationRankingListComponent.RankType.Contribution);
      return true;
    }
    return false;
  }

  private void ResponseGuildWarRankingContribution(ServerErrorType errorType, object p_object) {
    var result = p_object as Dictionary<string, object>;

    // Both collections are rebuilt from scratch on every response, so data from a previous guild
    // does not linger.
    _guildTownUserRankingList.Clear();
    _contributionRankingList.Clear();

    if (result.ContainsKey("members")) {
      List<object> tempUserRankingList = result.GetObject("members") as List<object>;
      // Each member field is read only when its key is present; missing fields keep the defaults
      // of the new objects.
      for (int i = 0; i < tempUserRankingList.Count; i++) {
        GuildTownLeaderBoardWindow.GuildTownUserRankingData guildTownUserRankingData = new GuildTownLeaderBoardWindow.GuildTownUserRankingData();
        var item = tempUserRankingList[i] as Dictionary<string, object>;
        guildTownUserRankingData.info = new GuildUserInfo();
        if (item.ContainsKey("nickname")) {
          guildTownUserRankingData.info.nickName = item.GetString("nickname");
        }

        if (item.ContainsKey("trophy")) {
          guildTownUserRankingData.info.trophy = item.GetInt("trophy");
        }

        if (item.ContainsKey("uid")) {
          guildTownUserRankingData.info.uid = item.GetLong("uid");
        }

        if (item.ContainsKey("level")) {
          guildTownUserRankingData.info.level = item.GetInt("level");
        }

        if (item.ContainsKey("role")) {
          guildTownUserRankingData.info.guildStatus = item.GetString("role");
        }

        if (item.ContainsKey("starDonation")) {
          guildTownUserRankingData.starAmount = item.GetInt("starDonation");
        }

        if (item.ContainsKey("gemDonation")) {
          guildTownUserRankingData.gemAmount = item.GetInt("gemDonation");
        }

        if (item.ContainsKey("resourcesDonation")) {
          guildTownUserRankingData.resourceAmount = item.GetInt("resourcesDonation");
        }

        if (item.ContainsKey("starDonationToday")) {
          guildTownUserRankingData.dailyStarAmount = item.GetInt("starDonationToday");
        }
        
        if (item.ContainsKey("contributionScore")) {
          guildTownUserRankingData.contributionAmount = item.GetInt("contributionScore");
        }

        if (item.ContainsKey("useTicketCnt")) {
          guildTownUserRankingData.usedTicketCount = item.GetInt("useTicketCnt");
        }

        Player.Social.LeagueTable nextLeague;
        // The daily star limit comes from the league table that matches the member's trophy count.
        var myLeague = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(guildTownUserRankingData.info.trophy, out nextLeague);

        guildTownUserRankingData.maxDailyStarAmount = myLeague.starLimit;

        // Dictionary.Add throws if two members in one response share a uid.
        _guildTownUserRankingList.Add(guildTownUserRankingData.info.uid, guildTownUserRankingData);
      }
    }

    if (result.ContainsKey("ranking_guild_war_contribution")) {
      List<object> resultGuildContributionRankingList = result.GetObject("ranking_guild_war_contribution") as List<object>;
      for (int i = 0; i < resultGuildContributionRankingList.Count; i++) {
        // Ranked ids are converted to int, then matched against the long member keys.
        int userId = System.Convert.ToInt32(resultGuildContributionRankingList[i]);
        _contributionRankingList.Add(userId);
      }
    }

    CreateContributionList();
  }
  #endregion


  #region OnClick Event
  /// <summary>
  /// Only hides the board; its data stays until the next CreateGuildWarContributionList call.
  /// </summary>
  public void OnClickCloseButton() {
    gameObject.SetActive(false);
  }
  #endregion
}
