using Beebyte.Obfuscator;
using Player.Guild;
using Player.Hero;

namespace Player
{
	namespace Boosting
	{
		#region ENUMS
		/// <summary>
		/// NONE is -1, so TROOP_QC is 0 and Length equals the coupon count (9). New coupons go
		/// before Length and must not be troop coupons, as the closing note says.
		/// </summary>
		[Skip]
		public enum BoostingCouponType
		{
			NONE = -1,

			TROOP_QC,				// 0, 병사준비시간 감소
			BG_QC,					// 1, 건물 건설 업그레이드 시간 감소
			PLUNDER_UP,				// 2, 약탈량 증가
			HERO_SUMMON_UP,			// 3, 영웅소환 상급 확률 증가
			HELLGATE_KEY_DC,		// 4, 헬게이트 열쇠 드랍수 증가
			REVIVAL,				// 5, 부활조각 드랍수 증가
			HERO_SLOT_EXPANSION,	// 6, 영웅 수용치 확장
			RESEARCH_DC,			// 7, 연구 속도 증가
			BATTLE_FEVER,			// 8, 전투중 경험치 획득량 증가
			Length,
		} //	DO NOT ADD TROOP DISITAL COUPON HERE.
		#endregion
	}
}
