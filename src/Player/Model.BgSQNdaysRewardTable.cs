/*
 * Lists the daily login reward kinds. NONE is explicitly 0, so the default value means no reward
 * and every real kind counts up from 1.
 */
using Beebyte.Obfuscator;

namespace Player
{
	namespace Basic
	{
		[Skip]
		public enum DailyLoginRewardType
		{
			NONE = 0,
			GOLD,
			NECTAR,
			AETHER,
			GEM,
			HERO_VOUCHER,
			HERO_GIFT,
			WEAPON_VOUCHER,
			ARMOR_VOUCHER,
			EXP_STONE,
			BOOSTING,
			TROOP_QC29,
			BG_QC1,
			BG_QC15,
			BG_QC29,
			PLUNDER_UP1,
			PLUNDER_UP15,
			PLUNDER_UP29,
			RESEARCH_DC1,
			RESEARCH_DC16,
			RESEARCH_DC31,
			HELLGATE_KEY_DC1,
			HELLGATE_KEY_DC15,
			HELLGATE_KEY_DC29,
			REVIVEITEM
		}
	}
}
