/*
 * Declares hero enums for equipment, animations, body, gender, state and term type. It also
 * declares a hero callback delegate and a struct grouping level, hp, damage and a bar percentage.
 * Nested namespaces hold the attack and destruction handler types and the FSM state and transition
 * types. Each enum here that ends in LENGTH counts from zero, so LENGTH equals the number of
 * members before it.
 */
using Beebyte.Obfuscator;
using Player.Hero.FSM;
using Player.Hero.Handler;
using Player.Component.Utilities;
using Player.Component.Interface;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using Player.Component;
using PathFinder = RenriVo.AssistantSystem.PathFinder.PathFinder;
using Player.Bg;
using Player.Common.Interface;
using Player.Guardian;
using Player.Guild;

namespace Player
{
	namespace Hero
	{
		#region ----------------------------------------------------------- DELEGATES -----------------------------------------------------------
		public delegate void CallbackHeroObjectDelegate(BaseHeroObject heroObject);
		#endregion

		#region ----------------------------------------------------------- ENUMS -----------------------------------------------------------
		[Skip]
		public enum EquipmentVoucherType
		{
			VOUCHER_WEAPON,
			VOUCHER_ARMOR,
			VOUCHER_WING
		}
		[Skip]
		public enum FaceEmotionType
		{
			NORMAL,
			PAIN
		}
		/// <summary>
		/// Attack and hit animations come in left and right pairs for each of three heights, while
		/// guards have one per height. LENGTH is 17.
		/// </summary>
		[Skip]
		public enum HeroAniType
		{
			IDLE,
			READY,
			ATTACK_HIGH_L,
			ATTACK_HIGH_R,
			ATTACK_MID_L,
			ATTACK_MID_R,
			ATTACK_LOW_L,
			ATTACK_LOW_R,
			HIT_HIGH_L,
			HIT_HIGH_R,
			HIT_MID_L,
			HIT_MID_R,
			HIT_LOW_L,
			HIT_LOW_R,
			GUARD_HIGH,
			GUARD_MID,
			GUARD_LOW,
			LENGTH
		}
		/// <summary>
		/// Its three values match the HIGH, MID and LOW heights that HeroAniType uses for attacks,
		/// hits and guards.
		/// </summary>
		[Skip]
		public enum HeroAttackPositionType
		{
			HIGH,
			MID,
			LOW,
		}
		/// <summary>
		/// NONE is last rather than zero, so default(HeroBodyType) is the first listed member, not
		/// NONE.
		/// </summary>
		[Skip]
		public enum HeroBodyType
		{
			SM,
			SF,
			ST,
			SD,
			NONE
		}
		[Skip]
		public enum HeroCategory
		{
			NORMAL,			// 일반 (기사)
			GUARDIAN,		// 수호신
			BOSS,			// 보스
			LENGTH
		}

		[Skip]
		public enum HeroEquipPartsType
		{
			FACE,				// 얼굴
			HAIR,				// 머리
			SKIN,				// 피부
			UPPER,				// 상의
			LOWER,				// 하의
			SHOULDER,			// 어깨
			BRACERS,			// 팔
			GLOVES,				// 손
			GREAVES,			// 정강이
			SHOES,				// 발
			WEAPON,				// 무기
			BACK,
			ALL,
		}

		/// <summary>
		/// Values follow source order, so the unused members still hold their numbers. Removing
		/// them would shift every later slot; HAIR is 5 and LENGTH is 22.
		/// </summary>
		[Skip]
		public enum HeroEquipSlotType
		{
			FACE,
			HAIRCOLOR,		// 미사용
			SKINCOLOR,		// 미사용
			UPUNDERWEAR,	// 미사용
			LOWUNDERWEAR,	// 미사용
			HAIR,
			UPPER,
			LOWER,
			GLOVES,
			SHOES,
			SHOULDER,
			HANDITEM,
			BACK,
			FACEACC,
			HAIRACC,
			NECKLACE,
			BRACERS,
			GREAVES,
			RING,
			HORSE,
			EXTERNAL,
			BACK2,			// 두번쨰 이펙트 아이템

			LENGTH
		}

		/// <summary>
		/// Numbered separately from HeroEquipSlotType: HAIR is 2 here but 5 there, so a value cast
		/// from one enum to the other names a different item. LENGTH is 24.
		/// </summary>
		[Skip]
		public enum HeroEquipType
		{
			FACE,				// 얼굴
			FACEACC,			// 얼굴장식
			HAIR,				// 머리
			HAT,				// 모자
			BRACERS,			// 손목팔찌
			NECKLACE,			// 목걸이
			HAIRCOLOR,			// 미사용
			SKINCOLOR,			// 미사용
			UPUNDERWEAR,		// 미사용
			LOWUNDERWEAR,		// 미사용
			UPPER,				// 상의
			LOWER,				// 하의
			SHOULDER,			// 견갑
			BACK,				// 망토(등)
			GLOVES,				// 장갑
			SHOES,				// 신발
			GREAVES,			// 정강이
			ONEPIECE,			// 원피스
			RING,				// 반지
			SWORD,				// 한손검
			HAMMER,				// 둔기
			SPEAR,
			BOW,				// 화살
			HORSE,				// 탈것
			LENGTH,
		}

		/// <summary>
		/// NONE is 0, so an unset gender reads as NONE. LENGTH is 3 and counts NONE as well.
		/// </summary>
		[Skip]
		public enum HeroGender
		{
			NONE = 0,
			MALE,
			FEMALE,
			LENGTH
		}
		[Skip]
		public enum HeroHorseType
		{
			NONE = 0,
			HORSE
		}

		public struct HeroInfoContainer
		{
			public int level;
			public int hp;
			public int dmg;
			public float barPercent;
		}

		/// <summary>
		/// Values are fixed explicitly, so reordering the members would not change them.
		/// </summary>
		[Skip]
		public enum HeroSkillTypeOld
		{
			NONE = 0,
			FIST = 1,
			FOOT = 2,
		}
		/// <summary>
		/// NONE is the zero value, so a default HeroState is NONE rather than IDLE.
		/// </summary>
		[Skip] public enum HeroState
		{
			NONE,
			IDLE,
			SLEEPING,
			COMBINING,
			COMBINE_COMPLETE_AND_STANDBY,
			HERO_SHIP,
			EXPIRED_HERO			// 기간제 영웅 기간만료
		}

		/// <summary>
		/// Explicit values keep TERM at 1 and TERM_GROWTH at 2 whatever order the members are
		/// written in.
		/// </summary>
		[Skip]
		public enum TermHeroType
		{
			NONE = 0,
			TERM = 1, //기간제
			TERM_GROWTH = 2, //기간제강화
		}
		#endregion
	}

	namespace Hero
	{
		namespace Handler
		{
			/// <summary>
			/// NONE is 0, so an unset handler type selects neither single nor splash attack.
			/// </summary>
			[Skip]
			public enum AttackHandlerType
			{
				NONE,
				SINGLE_ATTACK,
				SPLASH_ATTACK,
			};

			[Skip]
			public enum DestructionHandlerType
			{
				NONE,
				GHOST,
			};
		}
		namespace FSM
		{
			/// <summary>
			/// IDLE is first, so a HeroStateType field that is never assigned holds IDLE.
			/// </summary>
			[Skip]
			public enum HeroStateType
			{
				IDLE,
				WANDER_AROUND_TEMPLE,
				CAST_SPELL_TARGET,
				ATTACK_TARGET,
				FIND_TARGET,
				FOLLOW_TARGET,
				AVENGE,
				MOVE_TO_POINT,
				STAY_IN_TEMPLE,
				WAIT_NEXT_STATE,
				SEARCH_TARGET,
				DEAD,
				HERO_DISAPPEAR,
			} ;

			[Skip]
			public enum HeroTransitionType
			{
				TRIGGER_SKILL,
				LOST_TARGET,
				FOUND_TARGET,
				REACHED_TARGET,
				FREEZE,
				GAMEOVER,
				REPLAY_ATTACK,
				AVENGE_ON_ATTACKER,
				CANT_REACH_TARGET,
				MOVE_TO_POINT,
				END_WAIT_TIME,
				PATH_ENDED,
			} ;
		}
	}
}
