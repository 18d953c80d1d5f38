/*
 * Loads one configuration sheet from a text resource and exposes its cells as typed values on a
 * single shared instance. Init loads the text asset and passes its contents to Parse. Parse builds
 * a JInOut.Table and reads every value from row 1 by column name. Along the way it converts each
 * cell, scales some of them, and gathers numbered columns into ordered lists. The instance getter
 * fetches the table from TableManager on first use and caches it, and Destroy clears that cache.
 * Until Parse runs, numeric properties hold zero and most list properties are null.
 */
using UnityEngine;
using JInOut;
using RenriVo.Base;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds every value read from row 1 of the sheet. All settings except the two god statue fields
/// are public properties with private setters, so only Parse can change them after loading.
/// </summary>
public class ConfigDataTable : Table
{
	#region Singleton
	/// <summary>
	/// Cached reference filled on first access to instance and reset by Destroy. It is the only
	/// state shared between the getter and the lifecycle methods.
	/// </summary>
	static ConfigDataTable _instance;
	/// <summary>
	/// Lazy accessor for the shared table. It does not load or parse anything itself; whatever
	/// TableManager hands back is cached and returned unchanged.
	/// </summary>
	public static ConfigDataTable instance
	{
		get
		{
			// The lookup runs only while the cache is empty. After Destroy sets it back to null,
			// the next read asks TableManager again instead of keeping a stale reference.
			if (_instance == null)
			{
				// If GetTable returns null, the cache stays null, and the lookup is repeated on
				// every later access.
				_instance = TableManager.instance.GetTable<ConfigDataTable>();
			}
			return _instance;
		}
	}
	#endregion

    /// <summary>
    /// Unlike the rest of the settings, these two are public fields with no private setter, so any
    /// caller can overwrite them after Parse has filled them.
    /// </summary>
    public int godStatueGemLow;
    public int godStatueGemHigh;
    
    /// <summary>
    /// Float properties read through Convert.ToSingle keep the cell value unscaled.
    /// </summary>
    public float fsmNextStateDelay {get; private set;}
	public float autoDeployStartTime {get; private set;}
	public float autoDeployIntervalTime {get; private set;}
	public float deployRandomPosition {get; private set;}
	/// <summary>
	/// Filled by Parse as the cell value times 1000. For example, a cell of 180 is stored as
	/// 180000. attackScoutTime is scaled the same way.
	/// </summary>
	public int attackTime {get; private set;}
	public int attackScoutTime {get; private set;}
	/// <summary>
	/// All six fever multipliers are stored as the integer cell divided by 100. A cell of 150
	/// becomes 1.5f and a cell of 100 becomes 1.0f.
	/// </summary>
	public float feverTroopSpeed {get; private set;}
	public float feverTroopDamage {get; private set;}
	public float feverTroopHp {get; private set;}
	public float feverHeroSpeed {get; private set;}
	public float feverHeroDamage {get; private set;}
	public float feverHeroHp {get; private set;}
	/// <summary>
	/// Typed as float but read through Convert.ToInt32, so it only ever holds a whole number.
	/// </summary>
	public float feverCount {get; private set;}
    public int minimumAttackLevel { get; private set; }
    
    public int nextBattleNectarDiscountRate { get; private set; }
    public int nextBattleGemDiscountRate { get; private set; }
    public int plunderablePerStorage { get; private set; }
    public int plunderablePerProductHigh3 { get; private set; }
    public int plunderablePerProductHigh2 { get; private set; }
    public int plunderablePerProductHigh1 { get; private set; }
    public int plunderablePerProductDefault { get; private set; }
    public int plunderablePerTownhall { get; private set; }
    public int plunderMultiplyLow4 { get; private set; }
    public int plunderMultiplyLow3 { get; private set; }
    public int plunderMultiplyLow2 { get; private set; }
    public int plunderMultiplyLow1 { get; private set; }
    public int plunderMultiplyHigh0 { get; private set; }
    public int plunderMultiplyHigh1 { get; private set; }
    public int plunderMultiplyHigh2 { get; private set; }
    public int plunderMultiplyHigh3 { get; private set; }
    /// <summary>
    /// Ordered list of ten entries. Index 0 comes from the TH1 column through index 8 from TH9, and
    /// index 9 from the THMax column.
    /// </summary>
    public List<int> attackRewardMoreChanceByTownhallLevel { get; private set; }
    /// <summary>
    /// Read with Convert.ToInt64 and not scaled, so it keeps the units written in the sheet. This
    /// holds for every long-typed caching, cool-down and reward-time property below that Parse does
    /// not multiply.
    /// </summary>
    public long attackStartSendTimeSinceEnterAttackMode { get; private set; }
    public int shield_40_time { get; private set; }
    public int shield_90_time { get; private set; }

    public int maxPlunderablePerProduct { get; private set; }
    public int maxPlunderableTotalStorage { get; private set; }
    public int speedUpAllowedStarCount { get; private set; }
    public int bgStorageFullRate { get; private set; }
    public int bgStorageHighRate { get; private set; }
    public int bgStorageLowRate { get; private set; }
    public int bgStorageEmptyRate { get; private set; }
    public int bgResourceFullRate { get; private set; }
    public int bgResourceHalfRate { get; private set; }
    public int bgResourceEmptyRate { get; private set; }
    public int bgFarmFullRate { get; private set; }
    public int bgFarmHalfRate { get; private set; }
    public int bgFarmEmptyRate { get; private set; }
    public int harvestButtonRegenTime { get; private set; }
    /// <summary>
    /// Declared long, but Parse computes it as an int product before it is widened. A cell of 3 is
    /// stored as 3000.
    /// </summary>
    public long disappearBuildHudWaitingTime { get; private set; }
    public int disappearBuildHudTotalTime { get; private set; }
    public int maxObstacleCount { get; private set; }

    public int recoverPerSecond { get; private set; }
    public int recoverMinHp { get; private set; }

    public int recoverTimeDamagedBgObject { get; private set; }
    public int recoverPercentageForNormalBgObject { get; private set; }

    public int villagerMovementSpeed { get; private set; }
    public int villagerStandProbability { get; private set; }

    public float doubleTouchedIntervalTime { get; private set; }

    public float scrollMinX { get; private set; }
    public float scrollMaxX { get; private set; }
    public float scrollMinZ { get; private set; }
    public float scrollMaxZ { get; private set; }

    public float guildFortScrollMinX { get; private set; }
    public float guildFortScrollMaxX { get; private set; }
    public float guildFortScrollMinZ { get; private set; }
    public float guildFortScrollMaxZ { get; private set; }

    /// <summary>
    /// The three broadcasting times are declared float but read through Convert.ToInt32, so they
    /// carry only whole values.
    /// </summary>
    public float broadcastingWaitingTime { get; private set; }
    public float broadcastingHoldingTime { get; private set; }
    public float broadcastingConnectingTime { get; private set; }

    public int expStoneNectarRatio { get; private set; }

    public int serverInboxRefreshInterval { get; private set; }

    public int defenseMissionOneStarDestroyRate { get; private set; }
    public int defenseMissionTwoStarDestroyRate { get; private set; }
    public int defenseMissionThreeStarDestroyRate { get; private set; }

    public int guildGenerateCost { get; private set; }
    public long recommendGuildListCachingTime { get; private set; }
    public long guildInfoCachingTime { get; private set; }
    public long chatListCachingTime { get; private set; }

    public float showTouchActionButtonTime { get; private set; }

    public int guildMasterWarnPushTime1 { get; private set; }
    public int guildMasterWarnPushTime2 { get; private set; }
    public int guildMasterWarnPushTime3 { get; private set; }

    public int minDonateTownHallLevel { get; private set; }
    public int guildPushGem { get; private set; }
    public int guildAdCoolTime { get; private set; }
    public int guildAdPrice { get; private set; }

    public int guildWarTicketCount { get; private set; }
    public int guildWarApplyAvailableMemberCount { get; private set; }
    public int guildWarWinGem { get; private set; }
    public int guildWarLoseGem { get; private set; }

    public int equipmentLimitCount { get; private set; }
    public int heroLimitCount { get; private set; }
    public int heroLimitMaxCount { get; private set; }
    public int purchaseHeroSlotGem { get; private set; }
    public int summonMaxCount { get; private set; }
    /// <summary>
    /// Long-typed, but Parse fills it with an int cell value times 1000. For example, 30 becomes
    /// 30000.
    /// </summary>
    public long summonRechargeTime { get; private set; }
    /// <summary>
    /// Four ordered entries: index 0 holds changeActiveSkillByHeroLevel1 through index 3 holding
    /// changeActiveSkillByHeroLevel4.
    /// </summary>
    public List<int> changeActiveSkillByHeroLevelList { get; private set; }
    public int maxLevel { get; private set; }
    public int premium10Price { get; private set; }

    /// <summary>
    /// goldRange, nectarRange and starRange each hold eight entries in column order 1 to 8.
    /// </summary>
    public List<int> goldRange { get; private set; }
    public List<int> nectarRange { get; private set; }
    public List<int> starRange { get; private set; }
    /// <summary>
    /// goldToGem, nectarToGem and starToGem each hold eight entries. Entry i sits alongside entry i
    /// of the matching range list, because both are filled in the same 1 to 8 column order.
    /// </summary>
    public List<int> goldToGem { get; private set; }
    public List<int> nectarToGem { get; private set; }
    public List<int> starToGem { get; private set; }
    /// <summary>
    /// timeRange and timeToGem hold four entries each. They are paired by index in the same way as
    /// the resource lists.
    /// </summary>
    public List<int> timeRange { get; private set; }
    public List<int> timeToGem { get; private set; }
    /// <summary>
    /// A single scalar read separately from the four-entry time lists.
    /// </summary>
    public int timeMax { get; private set; }

    public int hintLimit { get; private set; }
    public int inputRecommendReward { get; private set; }
    public int maxRecommendationCount { get; private set; }
    public int recommendedReward { get; private set; }
    public int reloadTimeWhenNoInput { get; private set; }

    public int reviewConditionPlunder { get; private set; }
    public int reviewDelayTime { get; private set; }
    public int reviewPopupMaxCount { get; private set; }
    public int reviewRewardGem { get; private set; }

    public int pauseActionTimeForContinuing { get; private set; }
    public int pauseActionTimeForGoingBuildMode { get; private set; }

    public long userRankingListCachingTime{ get; private set; }
    public long guildRankingListCachingTime{ get; private set; }

    public long uerHeroRankingListCachingTime{ get; private set; }
    public long userStarRankingListCachingTime { get; private set; }

    public long userResourceRankingListCachingTime { get; private set; }
    public long friendListCachingTime { get; private set; }
    public long compensationPaymentTime { get; private set; }
    
    public int maxHeroCountInScore { get; private set; }

    public long timeSpanFrequentUser { get; private set; }
    public long timeSpanLessFrequentUser { get; private set; }

    public long boostingLimitTime { get; private set; }
    public long friendRecommendListCachingTime { get; private set; }
    public long socialBoostingListCachingTime { get; private set; }
    
    public long userInfoCachingTime { get; private set; }
    public int maxFriendCount {get; private set;}
    public int maxWaitFriendCount {get; private set;}
    public int socialBoostingListCount { get; private set; }
    public int socialBoostingRequestMaxCount { get; private set; }
    public long guildCampInfoCachingTime { get; private set; }
    
    public long guildDonationCoolTime1 { get; private set; }
    public long guildDonationCoolTime2 { get; private set; }
    public long guildDonationCoolTime3 { get; private set; }

    public long guildSendCoolTime1 { get; private set; }
    public long guildSendCoolTime2 { get; private set; }
    public long guildSendCoolTime3 { get; private set; }

    /// <summary>
    /// Four entries from donationTimeRange1 to 4, paired by index with the four entries in
    /// donationTimeToGem.
    /// </summary>
    public List<int> donationTimeRange { get; private set; }
    public List<int> donationTimeToGem { get; private set; }

    public long attackRewardTime{ get; private set; }
    public long recommendRewardTime{ get; private set; }
    public long recommenderCachingTime { get; private set; }
    public long dailyRewardTime{ get; private set; }
    public long reviewRewardTime{ get; private set; }
    public long couponRewardTime{ get; private set; }
    public long defaultTime{ get; private set; }
    public long specialOfferTime{ get; private set; }
    public long gemBonusTime { get; private set; }
    public long eventListCachingTime{ get; private set; }
    
    public int specialMissionPurchase1 { get; private set; }
    public int specialMissionPurchase2 { get; private set; }
    public int specialMissionPurchase3 { get; private set; }
    public int specialMissionPurchase4 { get; private set; }

    public int specialMissionPurchaseRange1 { get; private set; }
    public int specialMissionPurchaseRange2 { get; private set; }
    public int specialMissionPurchaseRange3 { get; private set; }

    public int accountLinkShowPopupDay { get; private set; }
    public int accountLinkRewardGem { get; private set; }

    public int DefenseSuccessDailyReward { get; private set; }

    public int kakaoInvite1Reward { get; private set; }

    /// <summary>
    /// Ordered copy of the four scalar invite counts below, built by Parse after those scalars have
    /// been read.
    /// </summary>
    public List<int> kakaoInviteCounts { get; private set; }
    public int kakaoInvite10 { get; private set; }
    public int kakaoInvite20 { get; private set; }
    public int kakaoInvite30 { get; private set; }
    public int kakaoInvite40 { get; private set; }

    /// <summary>
    /// Ordered copy of the four scalar invite rewards, index 0 for the 10 entry through index 3 for
    /// the 40 entry. It lines up index for index with kakaoInviteCounts.
    /// </summary>
    public List<int> kakaoInviteRewards { get; private set; }
    public int kakaoInvite10Reward { get; private set; }
    public int kakaoInvite20Reward { get; private set; }
    public int kakaoInvite30Reward { get; private set; }
    public int kakaoInvite40Reward { get; private set; }

    public int maxFriendNumberPerPage { get; private set; }
    public long connectingTimeKakaoFriends { get; private set; }

    public int monthlyCardReward { get; private set; }
    public int monthlyCardRemain { get; private set; }
    public int monthlyCardBonusGem { get; private set; }
    /// <summary>
    /// The only setting kept as text. Parse stores the cell through Convert.ToString without any
    /// numeric conversion.
    /// </summary>
    public string monthlyCardShopGem { get; private set; }

    public int dailyMissionCompleteRewardGem { get; private set; }

    public int everyplayRecordingWarningTime { get; private set; }
    public int everyplayRecordingStopTime { get; private set; }

    public float MoveToMousePosTime { get; private set; }

    public int vipWarningDay { get; private set; }

    public long globalChatMsgSendCoolTime { get; private set; }
    public long globalChatMsgGetIntervalTime { get; private set; }
    public int globalChatMsgMaxLength { get; private set; }
    public int globalChatBanListMaxCount { get; private set; }

    public int guildTraningNectar { get; private set; }

    /// <summary>
    /// Loads the sheet text and fills every property. It returns true whenever it finishes without
    /// throwing; no path inside returns false.
    /// </summary>
    public override bool Init ()
	{
		// These four lists are created here and then replaced by fresh lists at the start of
		// Parse, so only the lists Parse builds are ever kept.
		goldRange = new List<int>();
		goldToGem = new List<int>();
		timeRange = new List<int>();
		timeToGem = new List<int>();

		// The resource path is fixed, so every load reads the same asset. Parse receives its whole
		// text at once.
		TextAsset table  = ResourceManager.instance.LoadResource<TextAsset>("Table/ConfigDataTable");
		Parse(table.text);
		return true;
	}

	/// <summary>
	/// Only clears the cached reference. The values already parsed stay on this object until it is
	/// discarded.
	/// </summary>
	public override void Destroy ()
	{
		// Resetting the cache forces the next instance access to fetch a table from TableManager
		// again.
		_instance = null;
	}

	/// <summary>
	/// Fills every setting from the sheet text in one pass. Lists are allocated first so the Add
	/// calls below have somewhere to go. Every lookup reads row 1 by exact column key, and rows
	/// other than 1 are never consulted. A conversion that throws stops Parse partway, leaving
	/// earlier properties set and later ones unchanged.
	/// </summary>
	private void Parse( string tableText )
	{
		// Every list is replaced with an empty one before filling. This way a second call to Parse
		// rebuilds each list to its fixed length instead of appending a second copy.
		goldRange = new List<int>();
		goldToGem = new List<int>();
		nectarRange = new List<int>();
		nectarToGem = new List<int>();
		starRange = new List<int>();
		starToGem = new List<int>();
		timeRange = new List<int>();
		timeToGem = new List<int>();
		donationTimeRange = new List<int>();
		donationTimeToGem = new List<int>();

		// These two lists have no other allocation in this class, so they stay null until Parse
		// reaches this point.
		attackRewardMoreChanceByTownhallLevel = new List<int>();
		changeActiveSkillByHeroLevelList = new List<int>();

        // Both invite lists must exist before the Add calls near the end of Parse.
        kakaoInviteCounts = new List<int>();
        kakaoInviteRewards = new List<int>();

		// Written with its namespace to name the parser type explicitly, since this class also
		// derives from a type named Table.
		JInOut.Table table = new JInOut.Table(tableText);

		// Float settings go through Convert.ToSingle with no scaling.
		fsmNextStateDelay = Convert.ToSingle(table.GetValue(1, "fsmNextStateDelay"));
		// Both attack times are multiplied by 1000 after conversion. A cell of 30 for
		// attackScoutTime becomes 30000.
		attackScoutTime = Convert.ToInt32(table.GetValue(1, "attackScoutTime")) * 1000;
		attackTime = Convert.ToInt32(table.GetValue(1, "attackTime")) * 1000;
		autoDeployIntervalTime = Convert.ToSingle(table.GetValue(1, "autoDeployIntervalTime"));
		autoDeployStartTime = Convert.ToSingle(table.GetValue(1, "autoDeployStartTime"));
		deployRandomPosition = Convert.ToSingle(table.GetValue(1, "deployRandomPosition"));
		// Each fever cell is converted to int and then multiplied by 0.01f. A cell of 120 yields
		// 1.2f, so cells are written as whole percentages.
		feverHeroDamage = Convert.ToInt32(table.GetValue(1, "feverHeroDamage")) * 0.01f;
		feverHeroHp = Convert.ToInt32(table.GetValue(1, "feverHeroHp")) * 0.01f;
		feverHeroSpeed = Convert.ToInt32(table.GetValue(1, "feverHeroSpeed")) * 0.01f;
		feverTroopDamage = Convert.ToInt32(table.GetValue(1, "feverTroopDamage")) * 0.01f;
		feverTroopHp = Convert.ToInt32(table.GetValue(1, "feverTroopHp")) * 0.01f;
		feverTroopSpeed = Convert.ToInt32(table.GetValue(1, "feverTroopSpeed")) * 0.01f;
		// Integer conversion first, then implicit widening to the float property. A cell of 3
		// stores 3.0f.
		feverCount = Convert.ToInt32(table.GetValue(1, "feverCount"));
		minimumAttackLevel  = Convert.ToInt32(table.GetValue(1, "minimumAttackLevel"));
		nextBattleGemDiscountRate  = Convert.ToInt32(table.GetValue(1, "nextBattleGemDiscountRate"));
		nextBattleNectarDiscountRate  = Convert.ToInt32(table.GetValue(1, "nextBattleNectarDiscountRate"));
		plunderablePerProductHigh3 = Convert.ToInt32(table.GetValue(1, "plunderablePerProductHigh3"));
		plunderablePerProductHigh2 = Convert.ToInt32(table.GetValue(1, "plunderablePerProductHigh2"));
		plunderablePerProductHigh1 = Convert.ToInt32(table.GetValue(1, "plunderablePerProductHigh1"));
		plunderablePerProductDefault = Convert.ToInt32(table.GetValue(1, "plunderablePerProductDefault"));
		plunderablePerStorage  = Convert.ToInt32(table.GetValue(1, "plunderablePerStorage"));
		plunderablePerTownhall  = Convert.ToInt32(table.GetValue(1, "plunderablePerTownhall"));
		plunderMultiplyHigh0  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyHigh0"));
		plunderMultiplyHigh1  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyHigh1"));
		plunderMultiplyHigh2  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyHigh2"));
		plunderMultiplyHigh3  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyHigh3"));
		plunderMultiplyLow1  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyLow1"));
		plunderMultiplyLow2  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyLow2"));
		plunderMultiplyLow3  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyLow3"));
		plunderMultiplyLow4  = Convert.ToInt32(table.GetValue(1, "plunderMultiplyLow4"));
		// Ten appends in fixed order define the list indices. Index n holds the value for TH(n+1),
		// so inserting or reordering a line would shift every later entry.
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH1")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH2")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH3")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH4")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH5")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH6")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH7")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH8")));
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTH9")));
		// The final entry, index 9, comes from the THMax column rather than a numbered one.
		attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(table.GetValue(1, "attackRewardMoreChanceByTHMax")));
		attackStartSendTimeSinceEnterAttackMode  = Convert.ToInt64(table.GetValue(1, "attackStartSendTimeSinceEnterAttackMode"));
		// The lookup keys here start with a capital S while the properties start lowercase. Column
		// keys are matched exactly as written in these strings, not taken from property names.
		shield_40_time  = Convert.ToInt32(table.GetValue(1, "Shield_40_Time"));
		shield_90_time  = Convert.ToInt32(table.GetValue(1, "Shield_90_Time"));
		maxPlunderablePerProduct  = Convert.ToInt32(table.GetValue(1, "maxPlunderablePerProduct"));
		maxPlunderableTotalStorage  = Convert.ToInt32(table.GetValue(1, "maxPlunderableTotalStorage"));
		speedUpAllowedStarCount  = Convert.ToInt32(table.GetValue(1, "speedUpAllowedStarCount"));
		// Stored as the cell times 1000, so a cell of 5 becomes 5000.
		harvestButtonRegenTime  = Convert.ToInt32(table.GetValue(1, "harvestButtonRegenTime")) * 1000;
		disappearBuildHudTotalTime  = Convert.ToInt32(table.GetValue(1, "disappearBuildHudTotalTime"));
		// The int conversion and the multiplication by 1000 happen in 32-bit arithmetic before the
		// result is widened to the long property.
		disappearBuildHudWaitingTime  = Convert.ToInt32(table.GetValue(1, "disappearBuildHudWaitingTime")) * 1000;
		maxObstacleCount  = Convert.ToInt32(table.GetValue(1, "maxObstacleCount"));
		recoverMinHp  = Convert.ToInt32(table.GetValue(1, "recoverMinHp"));
		recoverPerSecond  = Convert.ToInt32(table.GetValue(1, "recoverPerSecond"));
		recoverTimeDamagedBgObject  = Convert.ToInt32(table.GetValue(1, "recoverTimeDamagedBgObject"));
		recoverPercentageForNormalBgObject  = Convert.ToInt32(table.GetValue(1, "recoverPercentageForNormalBgObject"));
		villagerMovementSpeed  = Convert.ToInt32(table.GetValue(1, "villagerMovementSpeed"));
		villagerStandProbability  = Convert.ToInt32(table.GetValue(1, "villagerStandProbability"));
		// The double-touch interval is the last of the gameplay timing values read before the
		// camera bounds.
		doubleTouchedIntervalTime  = Convert.ToSingle(table.GetValue(1, "doubleTouchedIntervalTime"));
		
        // Camera bounds on the X and Z axes, read unscaled. The guild fort block that follows has
        // its own separate set of four bounds.
        scrollMinX = Convert.ToSingle(table.GetValue(1, "scrollMinX"));
        scrollMaxX = Convert.ToSingle(table.GetValue(1, "scrollMaxX"));
        scrollMinZ = Convert.ToSingle(table.GetValue(1, "scrollMinZ"));
        scrollMaxZ = Convert.ToSingle(table.GetValue(1, "scrollMaxZ"));

        guildFortScrollMinX = Convert.ToSingle(table.GetValue(1, "guildFortScrollMinX"));
        guildFortScrollMaxX = Convert.ToSingle(table.GetValue(1, "guildFortScrollMaxX"));
        guildFortScrollMinZ = Convert.ToSingle(table.GetValue(1, "guildFortScrollMinZ"));
        guildFortScrollMaxZ = Convert.ToSingle(table.GetValue(1, "guildFortScrollMaxZ"));

        // Read as int and widened to float, unlike the scroll bounds, which use Convert.ToSingle.
        broadcastingWaitingTime  = Convert.ToInt32(table.GetValue(1, "broadcastingWaitingTime"));
        broadcastingHoldingTime  = Convert.ToInt32(table.GetValue(1, "broadcastingHoldingTime"));
        broadcastingConnectingTime  = Convert.ToInt32(table.GetValue(1, "broadcastingConnectingTime"));

        // Also read as int and widened into a float property.
        showTouchActionButtonTime = Convert.ToInt32(table.GetValue(1, "showTouchActionButtonTime"));

        // The lookup key starts with a capital E while the property starts lowercase.
        expStoneNectarRatio  = Convert.ToInt32(table.GetValue(1, "ExpStoneNectarRatio"));
	
		bgFarmEmptyRate  = Convert.ToInt32(table.GetValue(1, "bgFarmEmptyRate"));
		bgFarmFullRate  = Convert.ToInt32(table.GetValue(1, "bgFarmFullRate"));
		bgFarmHalfRate  = Convert.ToInt32(table.GetValue(1, "bgFarmHalfRate"));
		bgResourceEmptyRate  = Convert.ToInt32(table.GetValue(1, "bgResourceEmptyRate"));
		bgResourceFullRate  = Convert.ToInt32(table.GetValue(1, "bgResourceFullRate"));
		bgResourceHalfRate  = Convert.ToInt32(table.GetValue(1, "bgResourceHalfRate"));
		bgStorageEmptyRate  = Convert.ToInt32(table.GetValue(1, "bgStorageEmptyRate"));
		bgStorageFullRate  = Convert.ToInt32(table.GetValue(1, "bgStorageFullRate"));
		bgStorageHighRate  = Convert.ToInt32(table.GetValue(1, "bgStorageHighRate"));
		bgStorageLowRate  = Convert.ToInt32(table.GetValue(1, "bgStorageLowRate"));

        serverInboxRefreshInterval = Convert.ToInt32(table.GetValue(1, "serverInboxRefreshInterval"));

        defenseMissionOneStarDestroyRate = Convert.ToInt32(table.GetValue(1, "defenseMissionOneStarDestroyRate"));
        defenseMissionTwoStarDestroyRate = Convert.ToInt32(table.GetValue(1, "defenseMissionTwoStarDestroyRate"));
        defenseMissionThreeStarDestroyRate = Convert.ToInt32(table.GetValue(1, "defenseMissionThreeStarDestroyRate"));

        guildGenerateCost = Convert.ToInt32(table.GetValue(1, "guildGenerateCost"));
        recommendGuildListCachingTime = Convert.ToInt64(table.GetValue(1, "recommendGuildListCachingTime"));
        guildInfoCachingTime = Convert.ToInt64(table.GetValue(1, "guildInfoCachingTime"));
        chatListCachingTime = Convert.ToInt64(table.GetValue(1, "chatListCachingTime"));

        guildMasterWarnPushTime1 = Convert.ToInt32(table.GetValue(1, "guildMasterWarnPushTime1"));
        guildMasterWarnPushTime2 = Convert.ToInt32(table.GetValue(1, "guildMasterWarnPushTime2"));
        guildMasterWarnPushTime3 = Convert.ToInt32(table.GetValue(1, "guildMasterWarnPushTime3"));

        // The key is written entirely in lowercase, which differs from the camel-cased property
        // name.
        minDonateTownHallLevel = Convert.ToInt32(table.GetValue(1, "mindonatetownhalllevel"));
        // The property name and the column key differ. The value comes from the
        // GuildNotificationPrice column.
        guildPushGem = Convert.ToInt32(table.GetValue(1, "GuildNotificationPrice"));
        // Holds the raw cell only briefly; the next line replaces it with a divided value.
        guildAdCoolTime = Convert.ToInt32(table.GetValue(1, "guildAdCoolTime"));
        // Integer division truncates. For example, 7200000 becomes 2, 5400000 becomes 1, and any
        // cell below 3600000 becomes 0.
        guildAdCoolTime = guildAdCoolTime/3600000;
        guildAdPrice = Convert.ToInt32(table.GetValue(1, "guildAdPrice"));

        guildWarTicketCount = Convert.ToInt32(table.GetValue(1, "guildWarTicketCount"));
        guildWarApplyAvailableMemberCount = Convert.ToInt32(table.GetValue(1, "GuildWarApplyAvailableMemberCount"));
        guildWarWinGem = Convert.ToInt32(table.GetValue(1, "guildWarWinGem"));
        guildWarLoseGem = Convert.ToInt32(table.GetValue(1, "guildWarLoseGem"));

       
        equipmentLimitCount = Convert.ToInt32(table.GetValue(1, "equipmentLimitCount"));
        heroLimitCount = Convert.ToInt32(table.GetValue(1, "heroLimitCount"));
        heroLimitMaxCount = Convert.ToInt32(table.GetValue(1, "heroLimitMaxCount"));
        purchaseHeroSlotGem = Convert.ToInt32(table.GetValue(1, "purchaseHeroSlotGem"));
        summonMaxCount = Convert.ToInt32(table.GetValue(1, "summonMaxCount"));
        // The int product is computed before being stored in the long property. A cell of 600
        // becomes 600000.
        summonRechargeTime = Convert.ToInt32(table.GetValue(1, "summonRechargeTime")) * 1000;
        // Four appends in fixed order. Level1 lands at index 0 and Level4 at index 3.
        changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(table.GetValue(1, "changeActiveSkillByHeroLevel1")));
        changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(table.GetValue(1, "changeActiveSkillByHeroLevel2")));
        changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(table.GetValue(1, "changeActiveSkillByHeroLevel3")));
        changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(table.GetValue(1, "changeActiveSkillByHeroLevel4")));
        maxLevel = Convert.ToInt32(table.GetValue(1, "maxLevel"));
        premium10Price = Convert.ToInt32(table.GetValue(1, "premium10Price"));

        // Eight appends, so goldRange index i holds column goldRange(i+1). The same pattern
        // repeats for every ranged list below.
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange1")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange2")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange3")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange4")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange5")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange6")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange7")));
        goldRange.Add(Convert.ToInt32(table.GetValue(1, "goldRange8")));
        
        // goldToGem is filled in the same 1 to 8 order, which keeps it aligned index for index
        // with goldRange.
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem1")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem2")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem3")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem4")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem5")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem6")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem7")));
        goldToGem.Add(Convert.ToInt32(table.GetValue(1, "goldToGem8")));

        // nectarRange and nectarToGem follow the same eight-entry, paired-by-index layout as the
        // gold lists.
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange1")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange2")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange3")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange4")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange5")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange6")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange7")));
        nectarRange.Add(Convert.ToInt32(table.GetValue(1, "nectarRange8")));
 
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem1")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem2")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem3")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem4")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem5")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem6")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem7")));
        nectarToGem.Add(Convert.ToInt32(table.GetValue(1, "nectarToGem8")));

        // starRange and starToGem use the same eight-entry pairing.
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange1")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange2")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange3")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange4")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange5")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange6")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange7")));
        starRange.Add(Convert.ToInt32(table.GetValue(1, "starRange8")));
        
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem1")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem2")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem3")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem4")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem5")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem6")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem7")));
        starToGem.Add(Convert.ToInt32(table.GetValue(1, "starToGem8")));

        // timeMax is a separate scalar and is not appended to either time list.
        timeMax = Convert.ToInt32(table.GetValue(1, "timeMax"));

        // Only four time brackets are read, half the length of the resource lists.
        timeRange.Add(Convert.ToInt32(table.GetValue(1, "timeRange1")));
        timeRange.Add(Convert.ToInt32(table.GetValue(1, "timeRange2")));
        timeRange.Add(Convert.ToInt32(table.GetValue(1, "timeRange3")));
        timeRange.Add(Convert.ToInt32(table.GetValue(1, "timeRange4")));
        
        timeToGem.Add(Convert.ToInt32(table.GetValue(1, "timeToGem1")));
        timeToGem.Add(Convert.ToInt32(table.GetValue(1, "timeToGem2")));
        timeToGem.Add(Convert.ToInt32(table.GetValue(1, "timeToGem3")));
        timeToGem.Add(Convert.ToInt32(table.GetValue(1, "timeToGem4")));
        hintLimit = Convert.ToInt32(table.GetValue(1, "hintLimit"));
        inputRecommendReward = Convert.ToInt32(table.GetValue(1, "inputRecommendReward"));
        maxRecommendationCount = Convert.ToInt32(table.GetValue(1, "maxRecommendationCount"));
        // Multiplied by 1000, so a cell of 10 becomes 10000.
        reloadTimeWhenNoInput = Convert.ToInt32(table.GetValue(1, "reloadTimeWhenNoInput")) * 1000;

        reviewConditionPlunder = Convert.ToInt32(table.GetValue(1, "reviewConditionPlunder"));
        reviewDelayTime = Convert.ToInt32(table.GetValue(1, "reviewDelayTime"));
        reviewPopupMaxCount = Convert.ToInt32(table.GetValue(1, "reviewPopupMaxCount"));
        // The property name carries a Gem suffix that the column key does not; the key is
        // reviewReward.
        reviewRewardGem = Convert.ToInt32(table.GetValue(1, "reviewReward"));

        // Both pause times are multiplied by 1000 after conversion. A cell of 2 becomes 2000.
        pauseActionTimeForContinuing = Convert.ToInt32(table.GetValue(1, "pauseActionTimeForContinuing")) * 1000;
        pauseActionTimeForGoingBuildMode = Convert.ToInt32(table.GetValue(1, "pauseActionTimeForGoingBuildMode")) * 1000;

        recommendedReward = Convert.ToInt32(table.GetValue(1, "recommendedReward"));

        // Ranking caching times are read as long with no scaling, so they keep the sheet's units.
        userRankingListCachingTime = Convert.ToInt64(table.GetValue(1, "userRankingListCachingTime"));
        guildRankingListCachingTime = Convert.ToInt64(table.GetValue(1, "guildRankingListCachingTime"));

        uerHeroRankingListCachingTime = Convert.ToInt64(table.GetValue(1, "uerHeroRankingListCachingTime"));
        userStarRankingListCachingTime = Convert.ToInt64(table.GetValue(1, "userStarRankingListCachingTime"));
        userResourceRankingListCachingTime = Convert.ToInt64(table.GetValue(1, "userResourceRankingListCachingTime"));
        compensationPaymentTime = Convert.ToInt64(table.GetValue(1, "compensationPaymentTime"));

        maxHeroCountInScore = Convert.ToInt32(table.GetValue(1, "maxHeroCountInScore"));

        timeSpanFrequentUser = Convert.ToInt64(table.GetValue(1, "timeSpanFrequentUser"));
        timeSpanLessFrequentUser = Convert.ToInt64(table.GetValue(1, "timeSpanLessFrequentUser"));

        friendListCachingTime = Convert.ToInt64(table.GetValue(1, "friendListCachingTime"));
        boostingLimitTime = Convert.ToInt64(table.GetValue(1, "boostingLimitTime"));
        friendRecommendListCachingTime = Convert.ToInt64(table.GetValue(1, "friendRecommendListCachingTime"));
        userInfoCachingTime = Convert.ToInt64(table.GetValue(1, "userInfoCachingTime"));
        maxFriendCount = Convert.ToInt32(table.GetValue(1, "maxFriendCount"));
        maxWaitFriendCount = Convert.ToInt32(table.GetValue(1, "maxWaitFriendCount"));
        socialBoostingListCachingTime = Convert.ToInt64(table.GetValue(1, "socialBoostingListCachingTime"));
        socialBoostingListCount = Convert.ToInt32(table.GetValue(1, "socialBoostingListCount"));
        socialBoostingRequestMaxCount = Convert.ToInt32(table.GetValue(1, "socialBoostingRequestMaxCount"));
        guildCampInfoCachingTime = Convert.ToInt64(table.GetValue(1, "guildCampInfoCachingTime"));

        // Three donation cool-down tiers, stored as-is in separate long properties.
        guildDonationCoolTime1 = Convert.ToInt64(table.GetValue(1, "guildDonation_CoolTime1"));
        guildDonationCoolTime2 = Convert.ToInt64(table.GetValue(1, "guildDonation_CoolTime2"));
        guildDonationCoolTime3 = Convert.ToInt64(table.GetValue(1, "guildDonation_CoolTime3"));

        // The send cool-downs come from columns prefixed guildDonation_Send, not from keys
        // matching the property names.
        guildSendCoolTime1 = Convert.ToInt64(table.GetValue(1, "guildDonation_SendCoolTime1"));
        guildSendCoolTime2 = Convert.ToInt64(table.GetValue(1, "guildDonation_SendCoolTime2"));
        guildSendCoolTime3 = Convert.ToInt64(table.GetValue(1, "guildDonation_SendCoolTime3"));

        // Four range entries followed by four gem entries, each list filled in column order 1 to
        // 4.
        donationTimeRange.Add(Convert.ToInt32(table.GetValue(1, "donationTimeRange1")));
        donationTimeRange.Add(Convert.ToInt32(table.GetValue(1, "donationTimeRange2")));
        donationTimeRange.Add(Convert.ToInt32(table.GetValue(1, "donationTimeRange3")));
        donationTimeRange.Add(Convert.ToInt32(table.GetValue(1, "donationTimeRange4")));
        donationTimeToGem.Add(Convert.ToInt32(table.GetValue(1, "donationTimeToGem1")));
        donationTimeToGem.Add(Convert.ToInt32(table.GetValue(1, "donationTimeToGem2")));
        donationTimeToGem.Add(Convert.ToInt32(table.GetValue(1, "donationTimeToGem3")));
        donationTimeToGem.Add(Convert.ToInt32(table.GetValue(1, "donationTimeToGem4")));

        // Reward and offer times are long and unscaled, so they keep the sheet's units.
        attackRewardTime = Convert.ToInt64(table.GetValue(1, "attackRewardTime"));
        recommendRewardTime = Convert.ToInt64(table.GetValue(1, "recommendRewardTime"));
        dailyRewardTime = Convert.ToInt64(table.GetValue(1, "dailyRewardTime"));
        reviewRewardTime = Convert.ToInt64(table.GetValue(1, "reviewRewardTime"));
        couponRewardTime = Convert.ToInt64(table.GetValue(1, "couponRewardTime"));
        defaultTime = Convert.ToInt64(table.GetValue(1, "defaultTime"));
        specialOfferTime = Convert.ToInt64(table.GetValue(1, "specialOfferTime"));
        gemBonusTime = Convert.ToInt64(table.GetValue(1, "gemBonusTime"));
        recommenderCachingTime = Convert.ToInt64(table.GetValue(1, "recommenderCachingTime"));

        eventListCachingTime = Convert.ToInt64(table.GetValue(1, "eventListCachingTime"));

        // The column keys are capitalized while the properties are not. Four purchase values are
        // read here, and three range values follow.
        specialMissionPurchase1 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchase1"));
        specialMissionPurchase2 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchase2"));
        specialMissionPurchase3 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchase3"));
        specialMissionPurchase4 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchase4"));

        specialMissionPurchaseRange1 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchaseRange1"));
        specialMissionPurchaseRange2 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchaseRange2"));
        specialMissionPurchaseRange3 = Convert.ToInt32(table.GetValue(1, "SpecialMissionPurchaseRange3"));

        accountLinkShowPopupDay = Convert.ToInt32(table.GetValue(1, "accountLinkShowPopupDay"));
        accountLinkRewardGem = Convert.ToInt32(table.GetValue(1, "accountLinkRewardGem"));

        DefenseSuccessDailyReward = Convert.ToInt32(table.GetValue(1, "DefenseSuccessDailyReward"));
        // These write directly to the two public fields declared near the top of the class.
        godStatueGemLow = Convert.ToInt32(table.GetValue(1, "GodStatueGemLow"));
        godStatueGemHigh = Convert.ToInt32(table.GetValue(1, "GodStatueGemHigh"));

        // The invite counts are filled from facebookInvite columns even though the properties
        // carry a kakao prefix.
        kakaoInvite10 = Convert.ToInt32(table.GetValue(1, "facebookInvite10")); 
        kakaoInvite20 = Convert.ToInt32(table.GetValue(1, "facebookInvite20")); 
        kakaoInvite30 = Convert.ToInt32(table.GetValue(1, "facebookInvite30")); 
        kakaoInvite40 = Convert.ToInt32(table.GetValue(1, "facebookInvite40"));

        // These appends read the scalars just assigned above. Moving them before those assignments
        // would fill the list with zeros, or with values from an earlier Parse.
        kakaoInviteCounts.Add(kakaoInvite10);
        kakaoInviteCounts.Add(kakaoInvite20);
        kakaoInviteCounts.Add(kakaoInvite30);
        kakaoInviteCounts.Add(kakaoInvite40);

        // Reward scalars also come from facebookInvite columns, with a Reward suffix on each key.
        kakaoInvite10Reward = Convert.ToInt32(table.GetValue(1, "facebookInvite10Reward"));
        kakaoInvite20Reward = Convert.ToInt32(table.GetValue(1, "facebookInvite20Reward"));
        kakaoInvite30Reward = Convert.ToInt32(table.GetValue(1, "facebookInvite30Reward"));
        kakaoInvite40Reward = Convert.ToInt32(table.GetValue(1, "facebookInvite40Reward"));

        // Like the counts, these appends must run after the reward scalars are set. That keeps
        // index i matched to the same tier as kakaoInviteCounts.
        kakaoInviteRewards.Add(kakaoInvite10Reward);
        kakaoInviteRewards.Add(kakaoInvite20Reward);
        kakaoInviteRewards.Add(kakaoInvite30Reward);
        kakaoInviteRewards.Add(kakaoInvite40Reward);

        maxFriendNumberPerPage = Convert.ToInt32(table.GetValue(1, "maxFriendNumberPerPage"));
        // Read as long with no scaling.
        connectingTimeKakaoFriends = Convert.ToInt64(table.GetValue(1, "connectingTimeKakaoFriends"));

        monthlyCardReward = Convert.ToInt32(table.GetValue(1, "MonthlyCardReward"));
        monthlyCardRemain = Convert.ToInt32(table.GetValue(1, "MonthlyCardRemain"));
        // The property is named BonusGem, but the column is MonthlyCardGem.
        monthlyCardBonusGem = Convert.ToInt32(table.GetValue(1, "MonthlyCardGem"));
        // Kept as a string through Convert.ToString, with no numeric parsing.
        monthlyCardShopGem = Convert.ToString(table.GetValue(1, "MonthlyCardShopGem"));

        // The property adds a Gem suffix that the column key DailyMissionCompleteReward lacks.
        dailyMissionCompleteRewardGem = Convert.ToInt32(table.GetValue(1, "DailyMissionCompleteReward"));

        everyplayRecordingWarningTime = Convert.ToInt32(table.GetValue(1, "everyplayRecordingWarningTime"));
        everyplayRecordingStopTime = Convert.ToInt32(table.GetValue(1, "everyplayRecordingStopTime"));

        // Float read through Convert.ToSingle, unscaled.
        MoveToMousePosTime = Convert.ToSingle(table.GetValue(1, "MoveToMousePosTime"));

        vipWarningDay = Convert.ToInt32(table.GetValue(1, "vipWarningDay"));

        // Chat timing values are long and unscaled, while the length and ban-list limits are plain
        // ints.
        globalChatMsgSendCoolTime = Convert.ToInt64(table.GetValue(1, "globalChatMsgSendCoolTime"));
        globalChatMsgGetIntervalTime = Convert.ToInt64(table.GetValue(1, "globalChatMsgGetIntervalTime"));
        globalChatMsgMaxLength = Convert.ToInt32(table.GetValue(1, "globalChatMsgMaxLength"));
        globalChatBanListMaxCount = Convert.ToInt32(table.GetValue(1, "globalChatBanListMaxCount"));

        // The last value Parse reads. The property name differs from its column key,
        // GuildMemberSparringPrice.
        guildTraningNectar = Convert.ToInt32(table.GetValue(1, "GuildMemberSparringPrice"));
    }
}
