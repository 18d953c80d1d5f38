using Beebyte.Obfuscator;
using UnityEngine;

namespace Player
{
	namespace Guild
	{
		#region ---------------------------------------- ENUM ----------------------------------------
		[Skip]
		public enum DailyPlunderRewardType
		{
			NONE = -1,
			EXPSTONE,		// 경험의돌
			GOLD,			// 골드
			NECTAR,			// 넥타르
			GEM,			// 젬
			HERO_VOUCHER,	// 영웅이용권
			TERMHERO_VOUCHER,// 기간제영웅이용권
			WEAPON_VOUCHER,	// 무기장비 이용권
			ARMOR_VOUCHER,	// 갑옷장비 이용권
		}

		[Skip]
		public enum GuildMsgType
		{
			CHAT,
			HERO,
			BATTLELOG,
			ROLE,
			HANDOVER,
			CREATE,
			JOIN,
			LEAVE,
			KICKOUT,
			HISTORY,
			DONATE,
			GUILDWAR
		}

		/// <summary>
		/// NONE is -1 and TOWN is pinned to 0, so FORT_A to FORT_C are 1 to 3.
		/// </summary>
		[Skip]
		public enum GuildTownType
		{
			NONE = -1,
			TOWN = 0,
			FORT_A,
			FORT_B,
			FORT_C,
			SANC,
			// Slot ids from here on are protector villages, not forts.
			PROTECTOR_SLOT_MAX
		}

		[Skip]
		public enum GuildType
		{
			PUBLIC,
			PRIVATE
		}

		/// <summary>
		/// Ranks are declared from lowest to highest per the comments, so NEWBIE is 0 and MASTER is
		/// 4.
		/// </summary>
		[Skip]
		public enum GuildUserRoleType
		{
			NEWBIE, 	// 준회원
			MEMBER, 	// 정회원
			ELITE, 		// 정예
			VICE,		// 부길드장
			MASTER,		// 길드장
			NONE = -1	// no role
		}

		/// <summary>
		/// STANDARD is the value set before an update, or when the lookup returns early.
		/// </summary>
		[Skip]
		public enum GuildWarGuildStatus 					
		{
			STANDARD,	//업데이트 전 기준값. earlyreturn될 때 선언값
			UNREGISTERED,	//어제 전쟁에 미참가했으나 금일 전쟁에 참가한 길드
			UNMATCHED, 	//어제 전쟁에 참가했으나 대진표에 편성되지 않은 길드
			WINNER, 	//조회일자의 승리길드
			LOSER,		//조회일자의 패배길드
			WAR_FIRST,
			OFFENSE
		}

		[Skip]
		public enum GuildWarRewardType
		{
			EXPSTONE,			// 경험의돌
			GOLD,				// 골드
			NECTAR,				// 넥타르
			GEM,				// 젬
			HERO_VOUCHER,		// 영웅이용권
			/// <summary>
			/// WEAPONE_VOUCHER is spelled this way in the code, so any lookup by name must use this
			/// spelling.
			/// </summary>
			WEAPONE_VOUCHER,	// 무기장비 이용권
			ARMOR_VOUCHER		// 갑옷장비 이용권
		}

		[Skip]
		public enum GuildWarSlotStatus
		{
			NONE,
			SCOUT,
			ATTACK,
		}

		/// <summary>
		/// The values follow the war cycle in order. LENGTH (8) counts the phases.
		/// </summary>
		[Skip]
		public enum GuildWarStatus
		{
			NONE,				//0 : 소속된 Guild가 없는 User	
			REGISTER,			//1 : 길드전 출전신청 기간
			READY,				//2 : 길드전을 앞둔 준비 기간
			WAR1,				//3 : 길드전 1 (태풍전)
			WAR2,				//4 : 길드전 2 (황금전)
			SCORING,			//5 : 승패 채점 중
			END,				//6 : 길드전 종료 및 보상수령 시간
			TRUCE,				//7 : 정치적 시간
			LENGTH
		}

		/// <summary>
		/// The tens digit encodes the fort and the ones digit the position. FORT_A_2 is 11 and
		/// FORT_C_4 is 33. Only fort C has a fourth slot.
		/// </summary>
		[Skip]
		public enum ProtectorSlot
		{
			NONE = -1,

			FORT_A_1 = 10,
			FORT_A_2,
			FORT_A_3,

			FORT_B_1 = 20,
			FORT_B_2,
			FORT_B_3,

			FORT_C_1 = 30,
			FORT_C_2,
			FORT_C_3,
			FORT_C_4
		}

		public struct GuildFortInfo
		{
			/// <summary>
			/// destroyedRate is an int, unlike the float plunder ratios.
			/// </summary>
			public int destroyedRate;
			public GuildTownType type;
			public bool isEnemy;
		}

		public struct GuildProtectorInfo
		{
			public long uid;
			public int destroyedRate;
			public int level;
			public string nickName;
			public ProtectorSlot slot;
			public bool isEnemy;
		}
		#endregion
	}
}
