using UnityEngine;

namespace RenriVo.Manager;

// Tracking 관리(BM)
public enum ActionLogType
{
    BUILDING = 4001,            // 건물 배치
    BUILDING_CANCEL = 4003,         // 배치한 건물 취소
    BUILDING_SELL = 4004,           // 건물 팜
    BUILDING_MOVE = 4005,       // 건물 이동
    BUILDING_UPGRADE = 4101,            // 건물 업글 시작
    BUILDING_REPAIR = 4111,         // 건물 수리 시작
    BUILDING_REPAIR_IMMEDIATE = 4112,           // 건물 즉시수리
    BUILDING_REPAIR_CANCEL = 4113,          // 건물 수리 취소
    BUILDING_REBUILD = 4121,            // 건물 재건설 시작
    BUILDING_REBUILD_IMMEDIATE = 4122,      // 건물 즉시재건설
    BUILDING_REBUILD_CANCEL = 4123,     // 건물 재건설 취소
    /// <summary>
    /// Upgrade codes 4102 to 4104 sit after the 41xx rebuild codes but belong to the 4101 upgrade
    /// group.
    /// </summary>
    BUILDING_UPGRADE_IMMEDIATE = 4102,      // 건물 즉시업글
    BUILDING_UPGRADE_CANCEL = 4103,     // 건물 업글 취소
    BUILDING_UPGRADE_AND_FINISH = 4104,         // 건물 업글 완료
    BUILDING_HARVEST_GOLD = 4201,       // 골드 수확
    BUILDING_HARVEST_NECTAR = 4202,     // 넥타 수확
    BUILDING_HARVEST_AETHER = 4203,     // 에테르 수확
    BUILDING_OBSTACLE_REMOVE = 4301,        // 장애물 제거 시작
    BUILDING_OBSTACLE_REMOVE_IMMEDIATE = 4302,      // 장애물 제거 즉시 사용
    BUILDING_OBSTACLE_REMOVE_CANCEL = 4303,         // 장애물 제거 취소
    BUILDING_OBSTACLE_REMOVE_COMPLETE = 4304,           // 장애물 제거 완료
    BUILDING_OBSTACLE_CREATE = 4311,                    // 장애물 발동
    BUILDING_TOMB_REWARD = 4401,                    // 함정 회수
    BUILDING_TRAP_RECHARGE = 4411,                      // 함정 충전
    BUILDING_TRAP_RECHARGE_ALL = 4412,                          // 함정 일괄 충전
    
    PRESET_SLOT_CHANGE = 4501,                      // 프리셋 슬롯 변경

    /// <summary>
    /// Heroes use the 1xxx range; renumbering any entry changes the code that gets logged.
    /// </summary>
    HERO_SELL = 1011,                      // 영웅 뱅힘
    HERO_COMBINE_IMMEDIATE = 1032,             // 영웅 수혈 즉시완료
    HERO_TEMPLE_PLACED = 1041,                      // 영웅신전 업글
    HERO_COOLTIME_IMMEDIATE = 1051,                 // 영웅 쿨타임 즉시완료
    HERO_EQUIPMENT_BUY = 1101,                      // 영웅 장비 구매 
    HERO_EQUIPMENT_SELL = 1102,                     // 영웅 장비 판매
    HERO_EQUIPMENT_EQUIP = 1111,                    // 영웅 장비 배치
    HERO_COLLECTION_REWARD = 1201,                  // 영웅 도감 보상
    
    GEM_TO_GOLD = 5101,                     // 보석을 골드로 교환
    GEM_TO_NECTAR = 5102,                          // 보석을 넥타로 교환
    
    TROOP_CURRNET_STATE = 2001,                 // 현재의 병사 현황
    TROOP_RESEARCH_START = 2101,                    // 병사 연구 중
    TROOP_RESEARCH_IMMEDIATE = 2102,                    // 병사 연구 즉시사용

    BATTLE_REWARD = 3301,                   // 전투 종료후 획득 보상
    BATTLE_IMMEDIATE = 3401,                        // 전투 중 병사 즉시 투입(중지 시)

    TRAINING_MODE = 3501,			//훈련
	
	MISSION_ATTACK_END = 6001,              // 미션 클리어 시 보상
    MISSION_DEFENSE_END = 6011,                    // 미션 실패시
    MISSION_SPEND_END = 6021,                  // 보스 신속 처치 시
    SPECIAL_MISSION_WAVE_END = 6121,                    // 이벤트 보스 신속 처치 시,
    MISSION_REVIVE = 6401,                  // 미션 재시작

    REWARD_DAILYBOX = 8001,                 // 일일 보상 획득
    /// <summary>
    /// Codes 8001 and above give each reward or event kind its own thousand block, e.g. 12001 for
    /// inbox and 14001 for reinforcement.
    /// </summary>
    REWARD_LEVELUP = 9001,                 // 유저 레벨업 되었을때
    GUIDE_COMPLETE_NOTICE_VIEWED = 9101,                 // 종결 가이드 알림 확인.	 
    REWARD_ACHIEVEMENT = 10001,                 // 도전과제 보상 지급 되었을때
    REWARD_REVIEW = 11001,                      // 리뷰 이벤트 보상
    REWARD_INBOX = 12001,                       // 인박스 이벤트 보상
    SOCIAL_RESOURCE_COLLECTED = 13001,          // 소셜 보상 토벌대 자원 수집
    TROOP_TRANSFER_IMMEDIATE = 14001,           // 증원 즉시완료

    /// <summary>
    /// Later codes, each placed in the block of its group above. No list of the server's codes
    /// is in this source, so each takes the next free number of its block.
    /// </summary>
    BUILDING_FREE_UPGRADE = 4105,               // discounted-to-free building upgrade
    GEM_TO_AETHER = 5103,
    TROOP_RESEARCH_SLOT_ADD = 2103,
    MULTISEARCH_RESEARCH_START = 2111,
    MULTISEARCH_RESEARCH_IMMEDIATE = 2112,
    MULTISEARCH_RESEARCH_SLOT_ADD = 2113,
    TRAINING_RETRY = 3502,
    HADES_MISSION_REWARD = 6201,
    HADES_MISSION_IMMEDIATE = 6202,
    HERO_REVIVE_IMMEDIATE = 1052,
    HERO_SELECTED_MISSION = 1061,
    HERO_SELECTED_MS = 1062,
    HERO_SELECTED_WS = 1063,
    HERO_EQUIPMENT_DISARM = 1112,
    HERO_ITEM_UPGRADE = 1121,
    HERO_ITEM_BREAKDOWN = 1122,
    HERO_EXPSTONE_MAKE = 1131,
    WING_VISIBLE = 1141,
    HERO_QUEST_CANCEL = 1301,
    HERO_QUEST_FINISH_NOW = 1302,
    HERO_QUEST_REWARD = 1303,
    HERO_TERM_GROWTH_VIEW = 1401,
    HERO_TERM_GROWTH_RENEWAL = 1402,
    HERO_TERM_EXPRIRED = 1403,
}
