/*
 * Loads one row of game settings from the text asset at Table/ConfigDataTable and exposes each
 * column as a typed member of a table object reached through a static accessor. Init gets the
 * asset's text through ResourceManager and hands it to Parse. Parse wraps the text in a JInOut
 * Table and copies named cells of row 1 into properties, public fields and lists, rescaling some
 * values on the way. The instance getter takes the object from TableManager on first use and
 * caches it until Destroy clears the cache. On a newly built object, before Init runs, numeric
 * members are 0 and the lists are null.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Manager;
using UnityEngine;

namespace RenriVo.Base
{
    /// <summary>
    /// Holds a single flat record rather than a set of rows: each member takes one column of row 1,
    /// and some numbered columns are gathered into lists in index order. Properties have private
    /// setters, so within this class only Parse writes them. The public fields declared after the
    /// instance accessor can also be written by any caller.
    /// </summary>
    public class ConfigDataTable : Table
    {
        //! 인스턴스.
        private static ConfigDataTable _instance;

        /// <summary>
        /// Stored exactly as converted, with no scaling or range check.
        /// </summary>
        public float fsmNextStateDelay { get; private set; }
        /// <summary>
        /// Both auto-deploy timings are stored as the floats read from the table, and Parse does
        /// not relate the start time to the interval.
        /// </summary>
        public float autoDeployStartTime { get; private set; }
        public float autoDeployIntervalTime { get; private set; }
        /// <summary>
        /// Stored as the raw float from the table, with no scaling or bound applied.
        /// </summary>
        public float deployRandomPosition { get; private set; }
        /// <summary>
        /// attackTime, hadesMissionTime and attackScoutTime each hold their table cell multiplied
        /// by 1000, so a cell of 180 is stored as 180000.
        /// </summary>
        public int attackTime { get; private set; }
        public int hadesMissionTime { get; private set; }
        public int attackScoutTime { get; private set; }
        /// <summary>
        /// The six fever multipliers are read as whole numbers and multiplied by 0.01f. A cell of
        /// 150 is stored as 1.5f and a cell of 5 as 0.05f, so the table cannot express a step finer
        /// than one hundredth.
        /// </summary>
        public float feverTroopSpeed { get; private set; }
        public float feverTroopDamage { get; private set; }
        public float feverTroopHp { get; private set; }
        public float feverHeroSpeed { get; private set; }
        public float feverHeroDamage { get; private set; }
        public float feverHeroHp { get; private set; }
        /// <summary>
        /// Declared as a float but filled through Convert.ToInt32, so it only ever holds a whole
        /// number such as 3f.
        /// </summary>
        public float feverCount { get; private set; }
        public int minimumAttackLevel { get; private set; }
        /// <summary>
        /// The three discount rates keep the raw integers from the table and get none of the 0.01
        /// scaling applied to the fever values.
        /// </summary>
        public int nextBattleNectarDiscountRate { get; private set; }
        public int nextBattleGemDiscountRate { get; private set; }
        public int nextBattleAetherDiscountRate { get; private set; }
        /// <summary>
        /// The plunderablePer values are stored unscaled. Parse assigns them in a different order
        /// than they are declared, which has no effect because each one is a separate assignment.
        /// </summary>
        public int plunderablePerStorage { get; private set; }
        public int plunderablePerProductHigh3 { get; private set; }
        public int plunderablePerProductHigh2 { get; private set; }
        public int plunderablePerProductHigh1 { get; private set; }
        public int plunderablePerProductDefault { get; private set; }
        public int plunderablePerTownhall { get; private set; }
        /// <summary>
        /// Nine plunder multipliers, Low4 to Low1 and High0 to High3, each kept as the raw integer
        /// from its own column.
        /// </summary>
        public int plunderMultiplyLow4 { get; private set; }
        public int plunderMultiplyLow3 { get; private set; }
        public int plunderMultiplyLow2 { get; private set; }
        public int plunderMultiplyLow1 { get; private set; }
        public int plunderMultiplyHigh0 { get; private set; }
        public int plunderMultiplyHigh1 { get; private set; }
        public int plunderMultiplyHigh2 { get; private set; }
        public int plunderMultiplyHigh3 { get; private set; }
        /// <summary>
        /// Holds ten entries after Parse. The columns for town hall 1 to 9 fill indices 0 to 8 in
        /// that order, so level n sits at index n - 1, and the THMax column is appended last at
        /// index 9.
        /// </summary>
        public List<int> attackRewardMoreChanceByTownhallLevel { get; private set; }
        /// <summary>
        /// Both attack-start send times are read with Convert.ToInt64 and kept unscaled, unlike
        /// attackTime, which is multiplied by 1000.
        /// </summary>
        public long attackStartSendTimeSinceEnterAttackMode { get; private set; }
        public long attackStartSendTimeSinceFirstDeployGuildAttackMode { get; private set; }
        /// <summary>
        /// Filled from the columns Shield_40_Time and Shield_90_Time, which are capitalised
        /// differently from the property names. The values are stored unscaled.
        /// </summary>
        public int shield_40_time { get; private set; }
        public int shield_90_time { get; private set; }
        /// <summary>
        /// The two plunder caps are raw integers, and Parse does not compare them with the
        /// plunderablePer values.
        /// </summary>
        public int maxPlunderablePerProduct { get; private set; }
        public int maxPlunderableTotalStorage { get; private set; }
        public int speedUpAllowedStarCount { get; private set; }
        /// <summary>
        /// retryAttackPrice and the two hadesMission values below it are raw integers copied
        /// straight from their columns.
        /// </summary>
        public int retryAttackPrice { get; private set; }
        public int hadesMissionEnergy { get; private set; }
        public int hadesMissionRequireTownHallLevel { get; private set; }

        /// <summary>
        /// Raw integer from the reviveItemMaxCount column, with no lower or upper bound enforced
        /// here.
        /// </summary>
        public int reviveItemMaxCount { get; private set; }

        /// <summary>
        /// 재료생산 창고 채우기율(퍼센트)
        /// </summary>
        public int bgStorageFullRate { get; private set; }
        /// <summary>
        /// 재료생산 창고 75%채우기율(퍼센트)
        /// </summary>
        public int bgStorageHighRate { get; private set; }
        /// <summary>
        /// 재료생산 창고 25%채우기율(퍼센트)
        /// </summary>
        public int bgStorageLowRate { get; private set; }
        /// <summary>
        /// 재료생산 창고 0%채우기율(퍼센트)
        /// </summary>
        public int bgStorageEmptyRate { get; private set; }

        /// <summary>
        /// 재료생산 보급소 채우기율(퍼센트)
        /// </summary>
        public int bgResourceFullRate { get; private set; }
        /// <summary>
        /// 재료생산 보급소 50%채우기율(퍼센트)
        /// </summary>
        public int bgResourceHalfRate { get; private set; }
        /// <summary>
        /// 재료생산 보급소 0%채우기율(퍼센트)
        /// </summary>
        public int bgResourceEmptyRate { get; private set; }

        /// <summary>
        /// 재료생산 태양농장 채우기율(퍼센트)
        /// </summary>
        public int bgFarmFullRate { get; private set; }
        /// <summary>
        /// 재료생산 태양농장 50%채우기율(퍼센트)
        /// </summary>
        public int bgFarmHalfRate { get; private set; }
        /// <summary>
        /// 재료생산 태양농장 0%채우기율(퍼센트)
        /// </summary>
        public int bgFarmEmptyRate { get; private set; }

        /// <summary>
        /// 건설/훈련 상시 표출버튼 활성화 주기(분)
        /// </summary>
        public int harvestButtonRegenTime { get; private set; }
        ///해당시간(10초) 이상 방치할시 Ui를 숨김(건설,훈련 버튼)
        public long disappearBuildHudWaitingTime { get; private set; }
        //UI가 사라진후 20초간 유지
        public int disappearBuildHudTotalTime { get; private set; }
        /// <summary>
        /// 마을 맵에 배치가능한 최대 장애물 개수
        /// </summary>
        public int maxObstacleCount { get; private set; }

        /// <summary>
        /// 초당 회복량
        /// </summary>
        public int recoverPerSecond { get; private set; }
        /// <summary>
        /// 멈추기 전 최소 체력
        /// </summary>
        public int recoverMinHp { get; private set; }
        /// <summary>
        /// 파괴된 건물이 모두 복구되기 까지 걸리는 시간(초)
        /// </summary>
        public int recoverTimeDamagedBgObject { get; private set; }

        /// <summary>
        /// 파괴되지 않은 건물을 회복시킬 때 % 단위 비율
        /// </summary>
        public int recoverPercentageForNormalBgObject { get; private set; }

        /// <summary>
        /// 주민 이동 속도(밀리초)
        /// </summary>
        public int villagerMovementSpeed { get; private set; }

        /// <summary>
        /// 주민 정지 확률 값(%)
        /// </summary>
        public int villagerStandProbability { get; private set; }

        /// <summary>
        /// 지형을 연속으로 터치했다고 판단하기 위한 터치 인터벌 값(초)
        /// </summary>
        public float doubleTouchedIntervalTime { get; private set; }

        /// <summary>
        /// 스크롤 제한 범위(최소 X) 값
        /// </summary>
        public float scrollMinX { get; private set; }

        /// <summary>
        /// 스크롤 제한 범위(최대 X) 값
        /// </summary>
        public float scrollMaxX { get; private set; }

        /// <summary>
        /// 스크롤 제한 범위(최소 Z) 값
        /// </summary>
        public float scrollMinZ { get; private set; }

        /// <summary>
        /// 스크롤 제한 범위(최대 Z) 값
        /// </summary>
        public float scrollMaxZ { get; private set; }

        /// <summary>
        /// 행성 제한 범위(최소 X) 값
        /// </summary>
        public float guildFortScrollMinX { get; private set; }

        /// <summary>
        /// 행성 제한 범위(최대 X) 값
        /// </summary>
        public float guildFortScrollMaxX { get; private set; }

        /// <summary>
        /// 행성 제한 범위(최소 Z) 값
        /// </summary>
        public float guildFortScrollMinZ { get; private set; }

        /// <summary>
        /// 행성 제한 범위(최대 Z) 값
        /// </summary>
        public float guildFortScrollMaxZ { get; private set; }

        /// <summary> 
        /// (방송 상황에서)몬스터 생성까지 대기 시간. 사용자에게 연습시간을 제낃람
        /// </summary>
        public float broadcastingWaitingTime { get; private set; }

        /// <summary> 
        /// (방송 상황에서)산타 대기 시간
        /// </summary>
        public float broadcastingHoldingTime { get; private set; }

        /// <summary> 
        /// (방송 상황에서)몬스터 생성까지 걸리는 시간
        /// </summary>
        public float broadcastingConnectingTime { get; private set; }
        
        /// <summary> 
        /// 넥타필팩 버전 컨버전 비율(넥타) 
        /// </summary>
        public int expStoneNectarRatio { get; private set; }
        
        /// <summary> 
        /// 넥타필팩 버전 컨버전 비율(에테르) 
        /// </summary>
        public int expStoneAetherRatio { get; private set; }

        /// <summary> 
        /// 서버 우편 주기 
        /// </summary>
        public int serverInboxRefreshInterval { get; private set; }

        /// <summary> 
        /// 디펜스 미션 1스타 획득 파괴율 (%) 
        /// </summary>
        public int defenseMissionOneStarDestroyRate { get; private set; }

        /// <summary> 
        /// 디펜스 미션 2스타 획득 파괴율 (%) 
        /// </summary>
        public int defenseMissionTwoStarDestroyRate { get; private set; }

        /// <summary> 
        /// 디펜스 미션 3스타 획득 파괴율 (%) 
        /// </summary>
        public int defenseMissionThreeStarDestroyRate { get; private set; }

        /// <summary> 
        /// 길드 창설소 젬 
        /// </summary>
        public int guildGenerateCost { get; private set; }

        /// <summary> 
        /// 추천 길드 캐싱 주기 
        /// </summary>
        public long recommendGuildListCachingTime { get; private set; }

        /// <summary> 
        /// 길드 상세 정보 캐싱 주기 
        /// </summary>
        public long guildInfoCachingTime { get; private set; }

        /// <summary> 
        /// 채팅 캐싱 주기 
        /// </summary>
        public long chatListCachingTime { get; private set; }

        /// <summary> 
        /// 타운홀 공격시 출정 / 미출정 버튼 표시시간(초) 
        /// </summary>
        public float showTouchActionButtonTime { get; private set; }

        /// <summary>
        /// 미접속 길드장 강퇴 안내 Push 발송 (미접속일수 - 1)
        /// </summary>
        public int guildMasterWarnPushTime1 { get; private set; }

        /// <summary>
        /// 미접속 길드장 강퇴 안내 Push 발송 (미접속일수 - 2)
        /// </summary>
        public int guildMasterWarnPushTime2 { get; private set; }

        /// <summary>
        /// 미접속 길드장 강퇴 안내 Push 발송 (미접속일수 - 3)
        /// </summary>
        public int guildMasterWarnPushTime3 { get; private set; }

        /// <summary>
        /// 기부 가능한 최소 타운홀 레벨
        /// </summary>
        public int minDonateTownHallLevel { get; private set; }

        /// <summary>
        /// 길드 Push 재화
        /// </summary>
        public int guildPushGem { get; private set; }

        /// <summary>
        /// 길드 광고 주기
        /// </summary>
        public int guildAdCoolTime { get; private set; }

        /// <summary>
        /// 길드 광고 재화
        /// </summary>
        public int guildAdPrice { get; private set; }

        /// <summary>
        /// 길드 이름 변경 주기
        /// </summary>
        public long changeGuildNameCoolTime { get; private set; }

        /// <summary>
        /// 길드 이름 변경 재화
        /// </summary>
        public int changeGuildNamePrice { get; private set; }

        /// <summary>
        /// 길드 성벽 최대 슬롯
        /// </summary>
        public int guildGuardianMaximumSlot { get; private set; }

        /// <summary>
        /// 길드 성벽 슬롯 구입 가격
        /// </summary>
        public int guildGuardianSlotPrice { get; private set; }

        /// <summary>
        /// 길드 전쟁 티켓 수
        /// </summary>
        public int guildWarTicketCount { get; private set; }

        /// <summary>
        /// 길드전 신청 최소 길드원 수
        /// </summary>
        public int guildWarApplyAvailableMemberCount { get; private set; }

        /// <summary>
        /// 길드전 승리 보상
        /// </summary>
        public int guildWarWinGem { get; private set; }

        /// <summary>
        /// 길드전 패배 보상
        /// </summary>
        public int guildWarLoseGem { get; private set; }

        /// <summary>
        /// 장비 인벤토리 초기 제한 수
        /// </summary>
        public int equipmentLimitCount { get; private set; }

        /// <summary>
        /// 장비 인벤토리 최대 제한 수
        /// </summary>
        public int equipmentLimitMaxCount { get; private set; }

        /// <summary>
        /// 장비 인벤토리 슬롯 구매 젬 비용
        /// </summary>
        public int purchaseInvenSlotGem { get; private set; }


        /// <summary>
        /// 영웅 인벤토리 초기 제한 수
        /// </summary>
        public int heroLimitCount { get; private set; }

        /// <summary>
        /// 영웅 인벤토리 최대 제한 수
        /// </summary>
        public int heroLimitMaxCount { get; private set; }

        /// <summary>
        /// 영웅 인벤토리 슬롯 구매 젬 비용
        /// </summary>
        public int purchaseHeroSlotGem { get; private set; }

        /// <summary>
        /// 소환 카운트
        /// </summary>
        public int summonMaxCount { get; private set; }

        /// <summary>
        /// 영웅 레벨에 의한 스텟 변경
        /// </summary>
        public List<int> changeActiveSkillByHeroLevelList { get; private set; }

        /// <summary>
        /// 경험치 통 아이템 제외한 모든 아이템 갱신시 최대 레벨
        /// </summary>
        public int maxLevel { get; private set; }

        /// <summary>
        /// 프리미엄 뽑기 10회 가격
        /// </summary>
        public int premium10Price { get; private set; }

        /// <summary>
        /// 신화 확정 뽑기 
        /// </summary>
        public int summonGuarantee_5star { get; private set; }

        /// <summary>
        /// 전설 확정 뽑기 
        /// </summary>
        public int summonGuarantee_6star { get; private set; }

        /// <summary>
        /// 날개 포인트 선택시 가격
        /// </summary>
        public int changeWingAbilityGem { get; private set; }

        /// <summary>
        /// 드래곤 최대 충전량
        /// </summary>
        public int dragonMaxCharge { get; private set; }

        /// <summary>
        /// 드래곤 최대 소환 횟수
        /// </summary>
        public int dragonMaxSummonCount { get; private set; }

        /// <summary>
        /// 드래곤 필요 영웅 등급
        /// </summary>
        public int dragonRequiredHeroGrade { get; private set; }

        /// <summary>
        /// 드래곤 필요 영웅 레벨
        /// </summary>
        public int dragonRequiredHeroLevel { get; private set; }

        /// <summary>
        /// 골드 범위
        /// </summary>
        public List<int> goldRange { get; private set; }

        /// <summary>
        /// 엔젤 흐름 범위
        /// </summary>
        public List<int> nectarRange { get; private set; }

        /// <summary>
        /// 에테르 범위
        /// </summary>
        public List<int> aetherRange { get; private set; }

        /// <summary>
        /// 별 범위
        /// </summary>
        public List<int> starRange { get; private set; }

        /// <summary>
        /// 골드 젬 가치
        /// </summary>
        public List<int> goldToGem { get; private set; }

        /// <summary>
        /// 엔젤 흐름 젬 가치
        /// </summary>
        public List<int> nectarToGem { get; private set; }

        /// <summary>
        /// 에테르 젬 가치
        /// </summary>
        public List<int> aetherToGem { get; private set; }

        /// <summary>
        /// 별 이펙트 젬 가치
        /// </summary>
        public List<int> starToGem { get; private set; }

        /// <summary>
        /// 시간 범위
        /// </summary>
        public List<int> timeRange { get; private set; }

        /// <summary>
        /// 시간 젬 가치
        /// </summary>
        public List<int> timeToGem { get; private set; }

        /// <summary>
        /// 최대 가속 시간
        /// </summary>
        public int timeMax { get; private set; }

        /// <summary>
        /// 하루 3번 코드 입력할 수 있음(운영)
        /// </summary>
        public int hintLimit { get; private set; }

        /// <summary>
        /// 코드 입력해 입력할 시 보상
        /// </summary>
        public int inputRecommendReward { get; private set; }

        /// <summary>
        /// 입력 최대개수
        /// </summary>
        public int maxRecommendationCount { get; private set; }

        /// <summary>
        /// 추천인 보상
        /// </summary>
        public int recommendedReward { get; private set; }

        /// <summary>
        /// 밀리초
        /// </summary>
        public int reloadTimeWhenNoInput { get; private set; }

        /// <summary>
        /// 약탈 조건
        /// </summary>
        public int reviewConditionPlunder { get; private set; }

        /// <summary>
        /// 딜레이 초
        /// </summary>
        public int reviewDelayTime { get; private set; }

        /// <summary>
        /// 팝업 최대 수
        /// </summary>
        public int reviewPopupMaxCount { get; private set; }

        /// <summary>
        /// 리뷰 완료시 보상
        /// </summary>
        public int reviewRewardGem { get; private set; }

        /// <summary>
        /// 이어하기 방지 대기시간 (밀가초)
        /// </summary>
        public int pauseActionTimeForContinuing { get; private set; }

        /// <summary>
        /// 임시 액션 중지 대기시간
        /// </summary>
        public int pauseActionTimeForGoingBuildMode { get; private set; }

        /// <summary>
        /// The ranking caching times are longs read with Convert.ToInt64 and stored unscaled, so
        /// they keep whatever unit the table uses.
        /// </summary>
        public long userRankingListCachingTime { get; private set; }

        public long guildRankingListCachingTime { get; private set; }

        /// <summary>
        /// Parse looks this value up under the same spelling as the property name. Renaming the
        /// property leaves the lookup unchanged, but the table header has to keep that exact
        /// spelling.
        /// </summary>
        public long uerHeroRankingListCachingTime { get; private set; }

        public long userStarRankingListCachingTime { get; private set; }

        public long userResourceRankingListCachingTime { get; private set; }

        public long friendListCachingTime { get; private set; }

        public long compensationPaymentTime { get; private set; }

        /// <summary>
        /// Raw integer copied from the maxHeroCountInScore column.
        /// </summary>
        public int maxHeroCountInScore { get; private set; }

        /// <summary>
        /// The two user time spans are read as longs and stored as written, and Parse does not
        /// check which one is larger.
        /// </summary>
        public long timeSpanFrequentUser { get; private set; }

        public long timeSpanLessFrequentUser { get; private set; }

        /// <summary>
        /// boostingLimitTime and the two caching times that follow are longs copied unscaled from
        /// columns with matching names.
        /// </summary>
        public long boostingLimitTime { get; private set; }

        public long friendRecommendListCachingTime { get; private set; }

        public long socialBoostingListCachingTime { get; private set; }

        public long userInfoCachingTime { get; private set; }

        /// <summary>
        /// The friend limits are raw integers, and no relation between maxFriendCount and
        /// maxWaitFriendCount is enforced.
        /// </summary>
        public int maxFriendCount { get; private set; }

        public int maxWaitFriendCount { get; private set; }

        /// <summary>
        /// The two social boosting counts are raw integers and are not checked against each other.
        /// </summary>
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
        /// Each list holds four entries after Parse, filled from columns numbered 1 to 4 in order.
        /// Index i of the range list pairs with index i of donationTimeToGem only through that
        /// shared order.
        /// </summary>
        public List<int> donationTimeRange { get; private set; }

        public List<int> donationTimeToGem { get; private set; }

        /// <summary>
        /// The reward times here and the members below, down to eventListCachingTime, are longs
        /// stored unscaled from their columns.
        /// </summary>
        public long attackRewardTime { get; private set; }

        public long recommendRewardTime { get; private set; }

        public long recommenderCachingTime { get; private set; }

        public long dailyRewardTime { get; private set; }

        public long reviewRewardTime { get; private set; }

        public long couponRewardTime { get; private set; }

        public long defaultTime { get; private set; }

        public long specialOfferTime { get; private set; }

        public long gemBonusTime { get; private set; }

        public long altarTermHeroTime { get; private set; }

        public long eventListCachingTime { get; private set; }

        /// <summary>
        /// Four purchase values and three range values, each read from a column whose name starts
        /// with a capital S. They are separate properties rather than lists, so a fifth tier would
        /// need a new property and a new line in Parse.
        /// </summary>
        public int specialMissionPurchase1 { get; private set; }
        public int specialMissionPurchase2 { get; private set; }
        public int specialMissionPurchase3 { get; private set; }
        public int specialMissionPurchase4 { get; private set; }

        public int specialMissionPurchaseRange1 { get; private set; }
        public int specialMissionPurchaseRange2 { get; private set; }
        public int specialMissionPurchaseRange3 { get; private set; }

        /// <summary>
        /// accountLinkShowPopupDay and accountLinkRewardGem are raw integers read from columns with
        /// the same names.
        /// </summary>
        public int accountLinkShowPopupDay { get; private set; }
        public int accountLinkRewardGem { get; private set; }
        /// <summary>
        /// Capitalised like its column, DefenseSuccessDailyReward, and stored as a raw integer.
        /// </summary>
        public int DefenseSuccessDailyReward { get; private set; }

        /// <summary>
        /// Both lists end with six entries, and the invite count at index i pairs with the reward
        /// at index i of socialFriendInviteRewards.
        /// </summary>
        public List<int> socialFriendInviteCounts { get; private set; }
        public List<int> socialFriendInviteRewards { get; private set; }

        public int maxFriendNumberPerPage { get; private set; }

        public long connectingTimeSocialFriends { get; private set; }

        /// <summary>
        /// The monthly card values are raw integers, except monthlyCardShopGem below, which stays
        /// text.
        /// </summary>
        public int monthlyCardReward { get; private set; }
        public int monthlyCardRemain { get; private set; }
        public int monthlyCardBonusGem { get; private set; }
        /// <summary>
        /// The only member kept as text. Parse passes the cell through Convert.ToString instead of
        /// a numeric conversion, so its contents are never checked against a number format.
        /// </summary>
        public string monthlyCardShopGem { get; private set; }

        public int dailyMissionCompleteRewardGem { get; private set; }

        /// <summary>
        /// Both recording times are raw integers, and Parse does not check that the warning time
        /// comes before the stop time.
        /// </summary>
        public int everyplayRecordingWarningTime { get; private set; }
        public int everyplayRecordingStopTime { get; private set; }

        /// <summary>
        /// Stored as the converted float with no scaling.
        /// </summary>
        public float MoveToMousePosTime { get; private set; }

        public int vipWarningDay { get; private set; }

        /// <summary>
        /// The two chat timings are longs and the two chat limits are ints. All four are copied
        /// unscaled from columns with the same names.
        /// </summary>
        public long globalChatMsgSendCoolTime { get; private set; }
        public long globalChatMsgGetIntervalTime { get; private set; }
        public int globalChatMsgMaxLength { get; private set; }
        public int globalChatBanListMaxCount { get; private set; }

        public int guildTraningNectar { get; private set; }

        /// <summary>
        /// Lazy accessor for the shared table. The first read asks TableManager for its
        /// ConfigDataTable and caches the result in _instance. Later reads return the cached object
        /// without asking again, until Destroy resets the cache.
        /// </summary>
        public static ConfigDataTable instance
        {
            get
            {
                // If GetTable returns null, _instance stays null and this read returns null. The
                // next read then asks TableManager again.
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<ConfigDataTable>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// These members, and every later member declared as a field, are public and writable by
        /// any caller, unlike the private-set properties above. Parse is still the only code here
        /// that assigns them.
        /// </summary>
        public int godStatueGemLow;
        public int godStatueGemHigh;

        /// <summary>
        /// The hades score, cost, range and revive members are raw integers copied without scaling,
        /// some of them from columns whose names differ from the property names.
        /// </summary>
        public int hadesObjectTotalScore { get; private set; }
        public int hadesTroopScore { get; private set; }
        public int hadesHealthTotalScore { get; private set; }
        public int hadesRemainTimeTotalScore { get; private set; }
        public int hadesPlayerTroopDeathScore { get; private set; }
        public int hadesContinueBasicCost { get; private set; }
        public int hadesContinueMaxCost { get; private set; }
        public int hadesMissionRewardOpenCost { get; private set; }
        public int hadesMissionBossAttackRange { get; private set; }
        public int hadesMissionTroopAttackRange { get; private set; }
        public int hadesMissionHeroAttackRange { get; private set; }
        public int hadesMissionTroopReviveCoolTime { get; private set; }
        public int hadesMissionHeroHpAdd { get; private set; }
        public int hadesMissionHeroDmgAdd { get; private set; }
        public int hadesNectarTroopReviveGemCost { get; private set; }
        public int hadesAetherTroopReviveGemCost { get; private set; }
        /// <summary>
        /// Public list fields that each hold four entries after Parse. Index i of the time range
        /// pairs with index i of the gem value, matched only by the order of the Add calls.
        /// </summary>
        public List<int> heroQuestTimeRange;
        public List<int> heroQuestTimeToGem;
        public long HeroQuestCachingTime;
        public long heroQuestRewardRemainTime;

        /// <summary>
        /// laboratorySlotPrice and laboratorySlotCount are raw integers from columns with the same
        /// names.
        /// </summary>
        public int laboratorySlotPrice;
        public int laboratorySlotCount;

        /// <summary>
        /// The three term-extension values are raw integers. Parse assigns them in a different
        /// order than they are declared, which has no effect.
        /// </summary>
        public int termExtend1Day;
        public int termExtendMax;
        public int termExtend1DayPrice;

        /// <summary>
        /// shieldTimeReduce and the multi-search values below are raw integers copied from columns
        /// with matching names. No relation between multiSearchCost and the three cost-down values
        /// is computed here.
        /// </summary>
        public int shieldTimeReduce;
        public int multiSearchResourceAmountA;
        public int multiSearchResourceAmountB;
        public int multiSearchResourceAmountC;
        public int multiSearchEyeOfHermesCost;
        public int multiSearchCostDown1;
        public int multiSearchCostDown2;
        public int multiSearchCostDown3;
        public int multiSearchCost;

        /// <summary>
        /// Raw integer from the column with the same name, with no range applied.
        /// </summary>
        public int maxEventShopProductRemainCountForNoLimit;

        /// <summary>
        /// 지상 유닛의 벽 공격 가능 범위
        /// </summary>
        public int groundTroopAttackableWallRange;

        /// <summary>
        /// 공중 유닛이 오브젝트 반격 가능 범위
        /// </summary>
        public int airTroopObjectCounterAttackRange;

        /// <summary>
        /// 연승전 추가 도전 1회 비용
        /// </summary>
        public int winningStreakRechallenge;

        /// <summary>
        /// 연승전 1등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade1HeroReviveCost;

        /// <summary>
        /// 연승전 2등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade2HeroReviveCost;

        /// <summary>
        /// 연승전 3등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade3HeroReviveCost;

        /// <summary>
        /// 연승전 4등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade4HeroReviveCost;

        /// <summary>
        /// 연승전 5등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade5HeroReviveCost;

        /// <summary>
        /// 연승전 6등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade6HeroReviveCost;

        /// <summary>
        /// 연승전 7등급 영웅 부활 비용
        /// </summary>
        public int winningStreakGrade7HeroReviveCost;

        /// <summary>
        /// 연승전 1스타 승리 조건
        /// </summary>
        public int winningStreakWinConditionStar1;

        /// <summary>
        /// 연승전 2스타 승리 조건
        /// </summary>
        public int winningStreakWinConditionStar2;

        /// <summary>
        /// 연승전 3스타 승리 조건
        /// </summary>
        public int winningStreakWinConditionStar3;

        /// <summary>
        /// Reads the table asset and fills every member. It either returns true or throws, because
        /// nothing here catches a failure from loading or parsing.
        /// </summary>
        public override bool Init()
        {
            goldRange = new List<int>();
            goldToGem = new List<int>();
            timeRange = new List<int>();
            timeToGem = new List<int>();

            // Loads the TextAsset at Table/ConfigDataTable through ResourceManager. If the result
            // is null, reading file.text throws NullReferenceException before any member is set.
            var file = ResourceManager.instance.LoadResource <TextAsset>("Table/ConfigDataTable");
            // Any conversion failure inside Parse propagates out of Init. The members assigned
            // before the failing cell stay set, and the rest keep their previous values.
            Parse(file.text);

            return true;
        }

        /// <summary>
        /// Clears only the static cache, so the next read of instance asks TableManager again. The
        /// parsed values on this object are left untouched. It clears _instance whichever object it
        /// is called on.
        /// </summary>
        public override void Destroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Reads every setting from row 1 of the parsed table by column name, with one assignment
        /// per member, in an order unrelated to the declarations. A cell that Convert cannot turn
        /// into the target type throws and stops the parse at that line. A null cell becomes 0 in
        /// the numeric conversions.
        /// </summary>
        private void Parse(string tableText)
        {
            // Every list is created anew before any value is added. Calling Parse again therefore
            // rebuilds each list instead of appending a second set of entries to the old one.
            goldRange = new List<int>();
            goldToGem = new List<int>();
            nectarRange = new List<int>();
            nectarToGem = new List<int>();
            aetherRange = new List<int>();
            aetherToGem = new List<int>();
            starRange = new List<int>();
            starToGem = new List<int>();
            timeRange = new List<int>();
            timeToGem = new List<int>();
            donationTimeRange = new List<int>();
            donationTimeToGem = new List<int>();
            heroQuestTimeRange = new List<int>();
            heroQuestTimeToGem = new List<int>();
            attackRewardMoreChanceByTownhallLevel = new List<int>();
            changeActiveSkillByHeroLevelList = new List<int>();
            socialFriendInviteCounts = new List<int>();
            socialFriendInviteRewards = new List<int>();


            // The fully qualified name picks the JInOut parser type explicitly, since this class's
            // own base type is also called Table.
            var csv = new RenriVo.AssistantSystem.J.JInOut.Table(tableText);
            // Decimal cells are read with the invariant culture, so they hold a decimal point on
            // every device.
            fsmNextStateDelay = Convert.ToSingle(csv.GetValue(1, "fsmNextStateDelay"), System.Globalization.CultureInfo.InvariantCulture);
            // The multiplication is done in int arithmetic. In the default unchecked context, a
            // cell above 2147483 wraps around instead of throwing, and the same applies to the
            // other int values scaled by 1000.
            attackScoutTime = Convert.ToInt32(csv.GetValue(1, "attackScoutTime"))*1000;
            attackTime = Convert.ToInt32(csv.GetValue(1, "attackTime")) * 1000;
            hadesMissionTime = Convert.ToInt32(csv.GetValue(1, "hadesMissionTime")) * 1000;
            autoDeployIntervalTime = Convert.ToSingle(csv.GetValue(1, "autoDeployIntervalTime"), System.Globalization.CultureInfo.InvariantCulture);
            autoDeployStartTime = Convert.ToSingle(csv.GetValue(1, "autoDeployStartTime"), System.Globalization.CultureInfo.InvariantCulture);
            deployRandomPosition = Convert.ToSingle(csv.GetValue(1, "deployRandomPosition"), System.Globalization.CultureInfo.InvariantCulture);
            // An int multiplied by 0.01f gives a float, so 120 becomes about 1.2f. Hundredths are
            // not exact in binary, so the stored value can differ slightly from the decimal.
            feverHeroDamage = Convert.ToInt32(csv.GetValue(1, "feverHeroDamage"))*0.01f;   
            feverHeroHp = Convert.ToInt32(csv.GetValue(1, "feverHeroHp"))*0.01f;
            feverHeroSpeed = Convert.ToInt32(csv.GetValue(1, "feverHeroSpeed"))*0.01f;
            feverTroopDamage = Convert.ToInt32(csv.GetValue(1, "feverTroopDamage")) * 0.01f;
            feverTroopHp = Convert.ToInt32(csv.GetValue(1, "feverTroopHp")) * 0.01f;
            feverTroopSpeed = Convert.ToInt32(csv.GetValue(1, "feverTroopSpeed")) * 0.01f;
            feverCount = Convert.ToInt32(csv.GetValue(1, "feverCount"));
            minimumAttackLevel = Convert.ToInt32(csv.GetValue(1, "minimumAttackLevel"));
            nextBattleGemDiscountRate = Convert.ToInt32(csv.GetValue(1, "nextBattleGemDiscountRate"));
            nextBattleAetherDiscountRate = Convert.ToInt32(csv.GetValue(1, "nextBattleAetherDiscountRate"));
            nextBattleNectarDiscountRate = Convert.ToInt32(csv.GetValue(1, "nextBattleNectarDiscountRate"));

            plunderablePerProductHigh3 = Convert.ToInt32(csv.GetValue(1, "plunderablePerProductHigh3"));
            plunderablePerProductHigh2 = Convert.ToInt32(csv.GetValue(1, "plunderablePerProductHigh2"));
            plunderablePerProductHigh1 = Convert.ToInt32(csv.GetValue(1, "plunderablePerProductHigh1"));
            plunderablePerProductDefault = Convert.ToInt32(csv.GetValue(1, "plunderablePerProductDefault"));
            plunderablePerStorage = Convert.ToInt32(csv.GetValue(1, "plunderablePerStorage"));
            plunderablePerTownhall = Convert.ToInt32(csv.GetValue(1, "plunderablePerTownhall"));
            plunderMultiplyHigh0 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyHigh0"));
            plunderMultiplyHigh1 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyHigh1"));
            plunderMultiplyHigh2 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyHigh2"));
            plunderMultiplyHigh3 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyHigh3"));
            plunderMultiplyLow1 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyLow1"));
            plunderMultiplyLow2 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyLow2"));
            plunderMultiplyLow3 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyLow3"));
            plunderMultiplyLow4 = Convert.ToInt32(csv.GetValue(1, "plunderMultiplyLow4"));
            // The order of the Add calls fixes the indices. Inserting a column line here shifts
            // every later town hall level by one place, and the THMax line must stay last.
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH1")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH2")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH3")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH4")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH5")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH6")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH7")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH8")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTH9")));
            attackRewardMoreChanceByTownhallLevel.Add(Convert.ToInt32(csv.GetValue(1, "attackRewardMoreChanceByTHMax")));
            attackStartSendTimeSinceEnterAttackMode = Convert.ToInt64(csv.GetValue(1, "attackStartSendTimeSinceEnterAttackMode"));
            attackStartSendTimeSinceFirstDeployGuildAttackMode = Convert.ToInt64(csv.GetValue(1, "attackStartSendTimeSinceFirstDeployGuildAttackMode"));
            shield_40_time = Convert.ToInt32(csv.GetValue(1, "Shield_40_Time"));
            shield_90_time = Convert.ToInt32(csv.GetValue(1, "Shield_90_Time"));
            maxPlunderablePerProduct = Convert.ToInt32(csv.GetValue(1, "maxPlunderablePerProduct"));
            maxPlunderableTotalStorage = Convert.ToInt32(csv.GetValue(1, "maxPlunderableTotalStorage"));
            speedUpAllowedStarCount = Convert.ToInt32(csv.GetValue(1, "speedUpAllowedStarCount"));
            retryAttackPrice = Convert.ToInt32(csv.GetValue(1, "retryAttackPrice"));
            hadesMissionEnergy = Convert.ToInt32(csv.GetValue(1, "hadesMissionEnergy"));
            hadesMissionRequireTownHallLevel = Convert.ToInt32(csv.GetValue(1, "hadesMissionRequireTownHallLevel"));
            reviveItemMaxCount = Convert.ToInt32(csv.GetValue(1, "reviveItemMaxCount"));
            // Stored as the cell times 1000 in int arithmetic, so a cell of 5 becomes 5000.
            harvestButtonRegenTime = Convert.ToInt32(csv.GetValue(1, "harvestButtonRegenTime")) * 1000;
            // Stored as the raw cell, while the next line multiplies disappearBuildHudWaitingTime
            // by 1000. The same cell value therefore ends up on different scales in the two
            // members.
            disappearBuildHudTotalTime= Convert.ToInt32(csv.GetValue(1, "disappearBuildHudTotalTime"));
            // The product of the cell and 1000 is computed as an int and only then widened to the
            // long property. A cell of 10 gives 10000, and the int range still limits the cell.
            disappearBuildHudWaitingTime = Convert.ToInt32(csv.GetValue(1, "disappearBuildHudWaitingTime")) * 1000;
            maxObstacleCount = Convert.ToInt32(csv.GetValue(1, "maxObstacleCount"));
            // The four recovery values are raw integers from columns with the same names.
            recoverMinHp = Convert.ToInt32(csv.GetValue(1, "recoverMinHp"));
            recoverPerSecond = Convert.ToInt32(csv.GetValue(1, "recoverPerSecond"));
            recoverTimeDamagedBgObject = Convert.ToInt32(csv.GetValue(1, "recoverTimeDamagedBgObject"));
            recoverPercentageForNormalBgObject= Convert.ToInt32(csv.GetValue(1, "recoverPercentageForNormalBgObject"));
            // Both villager values are raw integers copied from their columns.
            villagerMovementSpeed = Convert.ToInt32(csv.GetValue(1, "villagerMovementSpeed"));
            villagerStandProbability = Convert.ToInt32(csv.GetValue(1, "villagerStandProbability"));
            doubleTouchedIntervalTime = Convert.ToSingle(csv.GetValue(1, "doubleTouchedIntervalTime"), System.Globalization.CultureInfo.InvariantCulture);
            // The eight scroll bounds form two sets of X and Z limits, one for the scroll
            // properties and one for the guildFort properties. Each is stored exactly as written,
            // and Parse does not check that a minimum lies below its maximum.
            scrollMinX = Convert.ToSingle(csv.GetValue(1, "scrollMinX"), System.Globalization.CultureInfo.InvariantCulture);
            scrollMaxX = Convert.ToSingle(csv.GetValue(1, "scrollMaxX"), System.Globalization.CultureInfo.InvariantCulture);
            scrollMinZ = Convert.ToSingle(csv.GetValue(1, "scrollMinZ"), System.Globalization.CultureInfo.InvariantCulture);
            scrollMaxZ = Convert.ToSingle(csv.GetValue(1, "scrollMaxZ"), System.Globalization.CultureInfo.InvariantCulture);
            guildFortScrollMinX = Convert.ToSingle(csv.GetValue(1, "guildFortScrollMinX"), System.Globalization.CultureInfo.InvariantCulture);
            guildFortScrollMaxX = Convert.ToSingle(csv.GetValue(1, "guildFortScrollMaxX"), System.Globalization.CultureInfo.InvariantCulture);
            guildFortScrollMinZ = Convert.ToSingle(csv.GetValue(1, "guildFortScrollMinZ"), System.Globalization.CultureInfo.InvariantCulture);
            guildFortScrollMaxZ = Convert.ToSingle(csv.GetValue(1, "guildFortScrollMaxZ"), System.Globalization.CultureInfo.InvariantCulture);
            // The three broadcasting times are read with Convert.ToInt32 and widened to float
            // properties, so only whole numbers reach them. A cell of 3 is stored as 3f.
            broadcastingWaitingTime = Convert.ToInt32(csv.GetValue(1, "broadcastingWaitingTime"));
            broadcastingHoldingTime = Convert.ToInt32(csv.GetValue(1, "broadcastingHoldingTime"));
            broadcastingConnectingTime = Convert.ToInt32(csv.GetValue(1, "broadcastingConnectingTime"));
            // Takes the same whole-number path into a float property as the broadcasting times
            // above.
            showTouchActionButtonTime = Convert.ToInt32(csv.GetValue(1, "showTouchActionButtonTime"));
            // The columns begin with a capital E, while the property names begin in lower case.
            expStoneNectarRatio = Convert.ToInt32(csv.GetValue(1, "ExpStoneNectarRatio"));
            expStoneAetherRatio = Convert.ToInt32(csv.GetValue(1, "ExpStoneAetherRatio"));
            // The ten bg rates are raw integers. Parse assigns them alphabetically rather than in
            // declaration order, which has no effect.
            bgFarmEmptyRate = Convert.ToInt32(csv.GetValue(1, "bgFarmEmptyRate"));
            bgFarmFullRate = Convert.ToInt32(csv.GetValue(1, "bgFarmFullRate"));
            bgFarmHalfRate = Convert.ToInt32(csv.GetValue(1, "bgFarmHalfRate"));
            bgResourceEmptyRate = Convert.ToInt32(csv.GetValue(1, "bgResourceEmptyRate"));
            bgResourceFullRate = Convert.ToInt32(csv.GetValue(1, "bgResourceFullRate"));
            bgResourceHalfRate = Convert.ToInt32(csv.GetValue(1, "bgResourceHalfRate"));
            bgStorageEmptyRate = Convert.ToInt32(csv.GetValue(1, "bgStorageEmptyRate"));
            bgStorageFullRate = Convert.ToInt32(csv.GetValue(1, "bgStorageFullRate"));
            bgStorageHighRate = Convert.ToInt32(csv.GetValue(1, "bgStorageHighRate"));
            bgStorageLowRate = Convert.ToInt32(csv.GetValue(1, "bgStorageLowRate"));
            // serverInboxRefreshInterval and the three defense-mission rates are raw integers.
            // Parse does not check that the one-, two- and three-star rates rise in order.
            serverInboxRefreshInterval = Convert.ToInt32(csv.GetValue(1, "serverInboxRefreshInterval"));
            defenseMissionOneStarDestroyRate = Convert.ToInt32(csv.GetValue(1, "defenseMissionOneStarDestroyRate"));
            defenseMissionTwoStarDestroyRate = Convert.ToInt32(csv.GetValue(1, "defenseMissionTwoStarDestroyRate"));
            defenseMissionThreeStarDestroyRate = Convert.ToInt32(csv.GetValue(1, "defenseMissionThreeStarDestroyRate"));
            guildGenerateCost = Convert.ToInt32(csv.GetValue(1, "guildGenerateCost"));

            // The three caching times are read as longs and kept unscaled.
            recommendGuildListCachingTime = Convert.ToInt64(csv.GetValue(1, "recommendGuildListCachingTime"));
            guildInfoCachingTime = Convert.ToInt64(csv.GetValue(1, "guildInfoCachingTime"));
            chatListCachingTime = Convert.ToInt64(csv.GetValue(1, "chatListCachingTime"));
            // The three warning push times are raw integers from columns with matching names, with
            // no check on their order.
            guildMasterWarnPushTime1 = Convert.ToInt32(csv.GetValue(1, "guildMasterWarnPushTime1"));
            guildMasterWarnPushTime2 = Convert.ToInt32(csv.GetValue(1, "guildMasterWarnPushTime2"));
            guildMasterWarnPushTime3 = Convert.ToInt32(csv.GetValue(1, "guildMasterWarnPushTime3"));
            // Read from the all-lowercase column mindonatetownhalllevel.
            minDonateTownHallLevel = Convert.ToInt32(csv.GetValue(1, "mindonatetownhalllevel"));
            // Read from the column GuildNotificationPrice.
            guildPushGem = Convert.ToInt32(csv.GetValue(1, "GuildNotificationPrice"));
            // The cell is stored first and then divided in place on the next line.
            guildAdCoolTime = Convert.ToInt32(csv.GetValue(1, "guildAdCoolTime"));
            // Integer division by 3600000, the number of milliseconds in an hour. A cell of
            // 7200000 becomes 2, 5400000 truncates to 1, and anything below 3600000 becomes 0.
            guildAdCoolTime = guildAdCoolTime / 3600000;
            guildAdPrice = Convert.ToInt32(csv.GetValue(1, "guildAdPrice"));
            // Converted as Int32 and then widened to the long property, so the cell must fit in an
            // int even though the property is a long.
            changeGuildNameCoolTime = Convert.ToInt32(csv.GetValue(1, "changeGuildNameCoolTime"));
            changeGuildNamePrice = Convert.ToInt32(csv.GetValue(1, "changeGuildNamePrice"));
            guildGuardianMaximumSlot = Convert.ToInt32(csv.GetValue(1, "guildGuardianMaximumSlot"));
            guildGuardianSlotPrice = Convert.ToInt32(csv.GetValue(1, "guildGuardianSlotPrice"));
            guildWarTicketCount = Convert.ToInt32(csv.GetValue(1, "guildWarTicketCount"));
            // Read from a column whose name starts with a capital G.
            guildWarApplyAvailableMemberCount = Convert.ToInt32(csv.GetValue(1, "GuildWarApplyAvailableMemberCount"));
            guildWarWinGem = Convert.ToInt32(csv.GetValue(1, "guildWarWinGem"));
            guildWarLoseGem = Convert.ToInt32(csv.GetValue(1, "guildWarLoseGem"));
            // The equipment and hero inventory limits and slot prices are raw integers. Parse does
            // not check that a starting limit is below its maximum.
            equipmentLimitCount = Convert.ToInt32(csv.GetValue(1, "equipmentLimitCount"));
            equipmentLimitMaxCount = Convert.ToInt32(csv.GetValue(1, "equipmentLimitMaxCount"));
            purchaseInvenSlotGem = Convert.ToInt32(csv.GetValue(1, "purchaseInvenSlotGem"));
            heroLimitCount = Convert.ToInt32(csv.GetValue(1, "heroLimitCount"));
            heroLimitMaxCount = Convert.ToInt32(csv.GetValue(1, "heroLimitMaxCount"));
            purchaseHeroSlotGem = Convert.ToInt32(csv.GetValue(1, "purchaseHeroSlotGem"));
            summonMaxCount = Convert.ToInt32(csv.GetValue(1, "summonMaxCount"));
            // Four entries filled from columns 1 to 4 in order, so the value of
            // changeActiveSkillByHeroLevel1 sits at index 0.
            changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(csv.GetValue(1, "changeActiveSkillByHeroLevel1")));
            changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(csv.GetValue(1, "changeActiveSkillByHeroLevel2")));
            changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(csv.GetValue(1, "changeActiveSkillByHeroLevel3")));
            changeActiveSkillByHeroLevelList.Add(Convert.ToInt32(csv.GetValue(1, "changeActiveSkillByHeroLevel4")));
            // maxLevel, premium10Price and the two summon guarantees are raw integers, and the
            // guarantees read columns that begin with a capital S.
            maxLevel = Convert.ToInt32(csv.GetValue(1, "maxLevel"));
            premium10Price = Convert.ToInt32(csv.GetValue(1, "premium10Price"));
            summonGuarantee_5star = Convert.ToInt32(csv.GetValue(1, "SummonGuarantee_5star"));
            summonGuarantee_6star = Convert.ToInt32(csv.GetValue(1, "SummonGuarantee_6star"));
            changeWingAbilityGem = Convert.ToInt32(csv.GetValue(1, "changeWingAbilityGem"));
            // Read from the column dragonChargeMax, whose word order differs from the property
            // name.
            dragonMaxCharge = Convert.ToInt32(csv.GetValue(1, "dragonChargeMax"));
            // Read from the column dragonWakeCount rather than a column named after the property.
            dragonMaxSummonCount = Convert.ToInt32(csv.GetValue(1, "dragonWakeCount"));
            dragonRequiredHeroGrade = Convert.ToInt32(csv.GetValue(1, "dragonRequiredHeroGrade"));
            dragonRequiredHeroLevel = Convert.ToInt32(csv.GetValue(1, "dragonRequiredHeroLevel"));
            // Eight entries from goldRange1 to goldRange8. goldToGem is filled the same way, so
            // goldRange[i] and goldToGem[i] come from columns with the same number.
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange1")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange2")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange3")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange4")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange5")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange6")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange7")));
            goldRange.Add(Convert.ToInt32(csv.GetValue(1, "goldRange8")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem1")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem2")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem3")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem4")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem5")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem6")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem7")));
            goldToGem.Add(Convert.ToInt32(csv.GetValue(1, "goldToGem8")));
            // The aether, nectar and star lists are filled in interleaved order. Each list depends
            // only on the order of its own Add calls, and each ends with eight entries.
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem1")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem2")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem3")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem4")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem5")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem6")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem7")));
            aetherToGem.Add(Convert.ToInt32(csv.GetValue(1, "aetherToGem8")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange1")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange2")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange3")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange4")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange5")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange6")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange7")));
            nectarRange.Add(Convert.ToInt32(csv.GetValue(1, "nectarRange8")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange1")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange2")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange3")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange4")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange5")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange6")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange7")));
            aetherRange.Add(Convert.ToInt32(csv.GetValue(1, "aetherRange8")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem1")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem2")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem3")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem4")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem5")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem6")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem7")));
            nectarToGem.Add(Convert.ToInt32(csv.GetValue(1, "nectarToGem8")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange1")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange2")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange3")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange4")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange5")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange6")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange7")));
            starRange.Add(Convert.ToInt32(csv.GetValue(1, "starRange8")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem1")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem2")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem3")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem4")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem5")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem6")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem7")));
            starToGem.Add(Convert.ToInt32(csv.GetValue(1, "starToGem8")));
            // Raw integer, read separately from the time lists that follow.
            timeMax = Convert.ToInt32(csv.GetValue(1, "timeMax"));
            // timeRange and timeToGem each get four entries, from columns numbered 1 to 4, matched
            // by index.
            timeRange.Add(Convert.ToInt32(csv.GetValue(1, "timeRange1")));
            timeRange.Add(Convert.ToInt32(csv.GetValue(1, "timeRange2")));
            timeRange.Add(Convert.ToInt32(csv.GetValue(1, "timeRange3")));
            timeRange.Add(Convert.ToInt32(csv.GetValue(1, "timeRange4")));
            timeToGem.Add(Convert.ToInt32(csv.GetValue(1, "timeToGem1")));
            timeToGem.Add(Convert.ToInt32(csv.GetValue(1, "timeToGem2")));
            timeToGem.Add(Convert.ToInt32(csv.GetValue(1, "timeToGem3")));
            timeToGem.Add(Convert.ToInt32(csv.GetValue(1, "timeToGem4")));
            // hintLimit and the recommendation values are raw integers with no scaling.
            hintLimit = Convert.ToInt32(csv.GetValue(1, "hintLimit"));
            inputRecommendReward = Convert.ToInt32(csv.GetValue(1, "inputRecommendReward"));
            maxRecommendationCount = Convert.ToInt32(csv.GetValue(1, "maxRecommendationCount"));
            // Stored as the cell times 1000, so a cell of 5 yields 5000, which fits the member's
            // millisecond description.
            reloadTimeWhenNoInput = Convert.ToInt32(csv.GetValue(1, "reloadTimeWhenNoInput"))*1000;
            reviewConditionPlunder = Convert.ToInt32(csv.GetValue(1, "reviewConditionPlunder"));
            // reviewDelayTime and reviewPopupMaxCount are raw integers, unlike the pause times
            // below, which are scaled.
            reviewDelayTime = Convert.ToInt32(csv.GetValue(1, "reviewDelayTime"));
            reviewPopupMaxCount = Convert.ToInt32(csv.GetValue(1, "reviewPopupMaxCount"));
            // Read from the column reviewReward, which lacks the Gem suffix of the property name.
            reviewRewardGem = Convert.ToInt32(csv.GetValue(1, "reviewReward"));
            // Both pause times are the cell times 1000 in int arithmetic, so a cell of 2 gives
            // 2000.
            pauseActionTimeForContinuing = Convert.ToInt32(csv.GetValue(1, "pauseActionTimeForContinuing")) * 1000;
            pauseActionTimeForGoingBuildMode = Convert.ToInt32(csv.GetValue(1, "pauseActionTimeForGoingBuildMode")) * 1000;
            recommendedReward = Convert.ToInt32(csv.GetValue(1, "recommendedReward"));
            // These long caching and time values are copied unscaled, and maxHeroCountInScore
            // among them is an int.
            userRankingListCachingTime = Convert.ToInt64(csv.GetValue(1, "userRankingListCachingTime"));
            guildRankingListCachingTime = Convert.ToInt64(csv.GetValue(1, "guildRankingListCachingTime"));
            uerHeroRankingListCachingTime = Convert.ToInt64(csv.GetValue(1, "uerHeroRankingListCachingTime"));
            userStarRankingListCachingTime = Convert.ToInt64(csv.GetValue(1, "userStarRankingListCachingTime"));
            userResourceRankingListCachingTime = Convert.ToInt64(csv.GetValue(1, "userResourceRankingListCachingTime"));
            compensationPaymentTime = Convert.ToInt64(csv.GetValue(1, "compensationPaymentTime"));
            maxHeroCountInScore = Convert.ToInt32(csv.GetValue(1, "maxHeroCountInScore"));
            timeSpanFrequentUser = Convert.ToInt64(csv.GetValue(1, "timeSpanFrequentUser"));
            timeSpanLessFrequentUser = Convert.ToInt64(csv.GetValue(1, "timeSpanLessFrequentUser"));
            friendListCachingTime = Convert.ToInt64(csv.GetValue(1, "friendListCachingTime"));
            boostingLimitTime = Convert.ToInt64(csv.GetValue(1, "boostingLimitTime"));
            friendRecommendListCachingTime = Convert.ToInt64(csv.GetValue(1, "friendRecommendListCachingTime"));
            userInfoCachingTime = Convert.ToInt64(csv.GetValue(1, "userInfoCachingTime"));
            // The friend and boosting counts here are raw integers.
            maxFriendCount = Convert.ToInt32(csv.GetValue(1, "maxFriendCount"));
            maxWaitFriendCount = Convert.ToInt32(csv.GetValue(1, "maxWaitFriendCount"));
            socialBoostingListCachingTime = Convert.ToInt64(csv.GetValue(1, "socialBoostingListCachingTime"));
            socialBoostingListCount = Convert.ToInt32(csv.GetValue(1, "socialBoostingListCount"));
            socialBoostingRequestMaxCount = Convert.ToInt32(csv.GetValue(1, "socialBoostingRequestMaxCount"));
            guildCampInfoCachingTime = Convert.ToInt64(csv.GetValue(1, "guildCampInfoCachingTime"));
            // The donation cool times read the guildDonation_CoolTime columns, whose names contain
            // an underscore.
            guildDonationCoolTime1 = Convert.ToInt64(csv.GetValue(1, "guildDonation_CoolTime1"));
            guildDonationCoolTime2 = Convert.ToInt64(csv.GetValue(1, "guildDonation_CoolTime2"));
            guildDonationCoolTime3 = Convert.ToInt64(csv.GetValue(1, "guildDonation_CoolTime3"));
            // These read the guildDonation_SendCoolTime columns, so the send cool times share the
            // donation column prefix even though the property names do not.
            guildSendCoolTime1 = Convert.ToInt64(csv.GetValue(1, "guildDonation_SendCoolTime1"));
            guildSendCoolTime2 = Convert.ToInt64(csv.GetValue(1, "guildDonation_SendCoolTime2"));
            guildSendCoolTime3 = Convert.ToInt64(csv.GetValue(1, "guildDonation_SendCoolTime3"));
            donationTimeRange.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeRange1")));
            donationTimeRange.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeRange2")));
            donationTimeRange.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeRange3")));
            donationTimeRange.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeRange4")));
            donationTimeToGem.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeToGem1")));
            donationTimeToGem.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeToGem2")));
            donationTimeToGem.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeToGem3")));
            donationTimeToGem.Add(Convert.ToInt32(csv.GetValue(1, "donationTimeToGem4")));
            // The reward-related times are longs stored unscaled from their columns.
            attackRewardTime = Convert.ToInt64(csv.GetValue(1, "attackRewardTime"));
            recommendRewardTime = Convert.ToInt64(csv.GetValue(1, "recommendRewardTime"));
            dailyRewardTime = Convert.ToInt64(csv.GetValue(1, "dailyRewardTime"));
            reviewRewardTime = Convert.ToInt64(csv.GetValue(1, "reviewRewardTime"));
            couponRewardTime = Convert.ToInt64(csv.GetValue(1, "couponRewardTime"));
            defaultTime = Convert.ToInt64(csv.GetValue(1, "defaultTime"));
            specialOfferTime = Convert.ToInt64(csv.GetValue(1, "specialOfferTime"));
            gemBonusTime = Convert.ToInt64(csv.GetValue(1, "gemBonusTime"));
			recommenderCachingTime = Convert.ToInt64(csv.GetValue(1, "recommenderCachingTime"));
            // Filled from the column AltarOfWishTermHeroReward, which does not share the
            // property's name.
            altarTermHeroTime = Convert.ToInt64(csv.GetValue(1, "AltarOfWishTermHeroReward"));
			eventListCachingTime = Convert.ToInt64(csv.GetValue(1, "eventListCachingTime"));
            // The special mission columns are capitalised, while the properties start in lower
            // case.
            specialMissionPurchase1 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchase1"));
            specialMissionPurchase2 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchase2"));
            specialMissionPurchase3 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchase3"));
            specialMissionPurchase4 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchase4"));
            specialMissionPurchaseRange1 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchaseRange1"));
            specialMissionPurchaseRange2 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchaseRange2"));
            specialMissionPurchaseRange3 = Convert.ToInt32(csv.GetValue(1, "SpecialMissionPurchaseRange3"));
            accountLinkShowPopupDay = Convert.ToInt32(csv.GetValue(1, "accountLinkShowPopupDay"));
            accountLinkRewardGem = Convert.ToInt32(csv.GetValue(1, "accountLinkRewardGem"));
            DefenseSuccessDailyReward = Convert.ToInt32(csv.GetValue(1,"DefenseSuccessDailyReward"));

            // The two god statue values come from the capitalised columns GodStatueGemLow and
            // GodStatueGemHigh, and Parse does not check that Low is below High.
            godStatueGemLow=Convert.ToInt32(csv.GetValue(1,"GodStatueGemLow"));
            godStatueGemHigh=Convert.ToInt32(csv.GetValue(1,"GodStatueGemHigh"));

            // The column suffixes 1, 5, 10, 20, 30 and 40 map to indices 0 to 5, so an index is
            // not the suffix number. The reward list below keeps the same order.
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite1")));
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite5")));
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite10")));
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite20")));
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite30")));
            socialFriendInviteCounts.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite40")));

            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite1Reward")));
            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite5Reward")));
            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite10Reward")));
            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite20Reward")));
            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite30Reward")));
            socialFriendInviteRewards.Add(Convert.ToInt32(csv.GetValue(1, "socialFriendsInvite40Reward")));

            maxFriendNumberPerPage = Convert.ToInt32(csv.GetValue(1, "maxFriendNumberPerPage"));

            // Read as a long from a column whose name differs from the property name, and stored
            // unscaled.
            connectingTimeSocialFriends = Convert.ToInt64(csv.GetValue(1, "connectingTimeKakaoFriends"));

            monthlyCardReward = Convert.ToInt32(csv.GetValue(1, "MonthlyCardReward"));
            monthlyCardRemain = Convert.ToInt32(csv.GetValue(1, "MonthlyCardRemain"));
            // Read from the column MonthlyCardGem, without the Bonus part of the property name.
            monthlyCardBonusGem = Convert.ToInt32(csv.GetValue(1, "MonthlyCardGem"));
            monthlyCardShopGem = Convert.ToString(csv.GetValue(1, "MonthlyCardShopGem"));

            // Read from the column DailyMissionCompleteReward, without the Gem suffix.
            dailyMissionCompleteRewardGem = Convert.ToInt32(csv.GetValue(1, "DailyMissionCompleteReward"));

            everyplayRecordingWarningTime = Convert.ToInt32(csv.GetValue(1, "everyplayRecordingWarningTime"));
            everyplayRecordingStopTime = Convert.ToInt32(csv.GetValue(1, "everyplayRecordingStopTime"));

            MoveToMousePosTime = Convert.ToSingle(csv.GetValue(1, "MoveToMousePosTime"), System.Globalization.CultureInfo.InvariantCulture);

            vipWarningDay = Convert.ToInt32(csv.GetValue(1, "vipWarningDay"));

            globalChatMsgSendCoolTime = Convert.ToInt64(csv.GetValue(1, "globalChatMsgSendCoolTime"));
            globalChatMsgGetIntervalTime = Convert.ToInt64(csv.GetValue(1, "globalChatMsgGetIntervalTime"));
            globalChatMsgMaxLength = Convert.ToInt32(csv.GetValue(1, "globalChatMsgMaxLength"));
            globalChatBanListMaxCount = Convert.ToInt32(csv.GetValue(1, "globalChatBanListMaxCount"));

            // Filled from the column GuildMemberSparringPrice, not from a column named after the
            // property.
            guildTraningNectar = Convert.ToInt32(csv.GetValue(1, "GuildMemberSparringPrice"));

            hadesObjectTotalScore = Convert.ToInt32(csv.GetValue(1, "hadesObjectTotalScore"));
            hadesTroopScore = Convert.ToInt32(csv.GetValue(1, "hadesTroopScore"));
            hadesHealthTotalScore = Convert.ToInt32(csv.GetValue(1, "hadesHealthTotalScore"));
            hadesPlayerTroopDeathScore = Convert.ToInt32(csv.GetValue(1, "hadesPlayerTroopDeathScore"));
            hadesContinueBasicCost = Convert.ToInt32(csv.GetValue(1, "hadesContinueBasicCost"));
            hadesContinueMaxCost = Convert.ToInt32(csv.GetValue(1, "hadesContinueMaxCost"));
            // Read from the column hadesAttackRewardOpenCost, not hadesMissionRewardOpenCost.
            hadesMissionRewardOpenCost = Convert.ToInt32(csv.GetValue(1, "hadesAttackRewardOpenCost"));
            hadesMissionBossAttackRange = Convert.ToInt32(csv.GetValue(1, "hadesMissionBossAttackRange"));
            hadesMissionTroopAttackRange = Convert.ToInt32(csv.GetValue(1, "hadesMissionTroopAttackRange"));
            hadesMissionHeroAttackRange = Convert.ToInt32(csv.GetValue(1, "hadesMissionHeroAttackRange"));
            hadesMissionTroopReviveCoolTime = Convert.ToInt32(csv.GetValue(1, "hadesMissionTroopReviveCoolTime"));
            hadesMissionHeroHpAdd = Convert.ToInt32(csv.GetValue(1, "hadesMissionHeroHpAdd"));
            hadesMissionHeroDmgAdd = Convert.ToInt32(csv.GetValue(1, "hadesMissionHeroDmgAdd"));
            // These two revive costs read columns ending in ReviveCost, without Gem in the name.
            hadesNectarTroopReviveGemCost = Convert.ToInt32(csv.GetValue(1, "hadesNectarTroopReviveCost"));
            hadesAetherTroopReviveGemCost = Convert.ToInt32(csv.GetValue(1, "hadesAetherTroopReviveCost"));

            // The hero quest columns begin with a capital H. Range and gem entries are added in
            // matching order, one to four.
            heroQuestTimeRange.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeRange1")));
            heroQuestTimeRange.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeRange2")));
            heroQuestTimeRange.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeRange3")));
            heroQuestTimeRange.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeRange4")));
            heroQuestTimeToGem.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeToGem1")));
            heroQuestTimeToGem.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeToGem2")));
            heroQuestTimeToGem.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeToGem3")));
            heroQuestTimeToGem.Add(Convert.ToInt32(csv.GetValue(1,"HeroQuestTimeToGem4")));

            // Stored unscaled, while heroQuestRewardRemainTime on the next line is multiplied by
            // 1000.
            HeroQuestCachingTime = Convert.ToInt64(csv.GetValue(1,"HeroQuestCachingTime"));
            // The multiplication is done on a long, so a cell of 86400 becomes 86400000 without
            // the int wrap that limits the int-scaled timings.
            heroQuestRewardRemainTime = Convert.ToInt64(csv.GetValue(1,"heroQuestRewardRemainTime"))*1000;

            laboratorySlotPrice = Convert.ToInt32(csv.GetValue(1,"laboratorySlotPrice"));
            laboratorySlotCount = Convert.ToInt32(csv.GetValue(1,"laboratorySlotCount"));

            // The three term-extension values are read from columns with the same names as their
            // fields.
            termExtend1Day = Convert.ToInt32(csv.GetValue(1,"termExtend1Day"));
            termExtend1DayPrice = Convert.ToInt32(csv.GetValue(1,"termExtend1DayPrice"));
            termExtendMax = Convert.ToInt32(csv.GetValue(1,"termExtendMax"));

            shieldTimeReduce=Convert.ToInt32(csv.GetValue(1,"shieldTimeReduce"));
            multiSearchResourceAmountA=Convert.ToInt32(csv.GetValue(1,"multiSearchResourceAmountA"));
            multiSearchResourceAmountB=Convert.ToInt32(csv.GetValue(1,"multiSearchResourceAmountB"));
            multiSearchResourceAmountC=Convert.ToInt32(csv.GetValue(1,"multiSearchResourceAmountC"));
            multiSearchEyeOfHermesCost=Convert.ToInt32(csv.GetValue(1,"multiSearchEyeOfHermesCost"));
            multiSearchCostDown1=Convert.ToInt32(csv.GetValue(1,"multiSearchCostDown1"));
            multiSearchCostDown2=Convert.ToInt32(csv.GetValue(1,"multiSearchCostDown2"));
            multiSearchCostDown3=Convert.ToInt32(csv.GetValue(1,"multiSearchCostDown3"));
            multiSearchCost=Convert.ToInt32(csv.GetValue(1,"multiSearchCost"));

            // Raw integer copied into the public field with no range applied.
            maxEventShopProductRemainCountForNoLimit=Convert.ToInt32(csv.GetValue(1, "maxEventShopProductRemainCountForNoLimit"));
			
            // The two attack ranges are raw integers copied from columns with the same names.
            groundTroopAttackableWallRange=Convert.ToInt32(csv.GetValue(1, "groundTroopAttackableWallRange"));
            airTroopObjectCounterAttackRange=Convert.ToInt32(csv.GetValue(1, "airTroopObjectCounterAttackRange"));

            winningStreakRechallenge=Convert.ToInt32(csv.GetValue(1, "winningStreakRechallenge"));

            // Seven separate fields rather than a list, one per hero grade, so grade n reads the
            // column winningStreakGrade n HeroReviveCost.
            winningStreakGrade1HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade1HeroReviveCost"));
            winningStreakGrade2HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade2HeroReviveCost"));
            winningStreakGrade3HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade3HeroReviveCost"));
            winningStreakGrade4HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade4HeroReviveCost"));
            winningStreakGrade5HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade5HeroReviveCost"));
            winningStreakGrade6HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade6HeroReviveCost"));
            winningStreakGrade7HeroReviveCost=Convert.ToInt32(csv.GetValue(1, "winningStreakGrade7HeroReviveCost"));

            // The three star conditions are raw integers, and Parse does not check that they rise
            // from one star to three.
            winningStreakWinConditionStar1=Convert.ToInt32(csv.GetValue(1, "winningStreakWinConditionStar1"));
            winningStreakWinConditionStar2=Convert.ToInt32(csv.GetValue(1, "winningStreakWinConditionStar2"));
            winningStreakWinConditionStar3=Convert.ToInt32(csv.GetValue(1, "winningStreakWinConditionStar3"));
        }
    }
}
