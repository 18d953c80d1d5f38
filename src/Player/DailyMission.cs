/*
 * Declares the enums that classify daily mission kinds and their reward kinds. In both, the listed
 * members count up from zero and NONE is pinned to -1, so it stays outside that range.
 */
using Beebyte.Obfuscator;
using UnityEngine;

namespace Player
{
	namespace DailyMission
	{
		[Skip]
		public enum DailyMissionType
		{
			BATTLE, //0
			DESTROY_AIRDEFENSE, //1
			DESTROY_ARCHERTOWER, //2
			DESTROY_CANNON, //3
			DESTROY_FARM, //4
			DESTROY_GOLDMINE, //5
			DESTROY_GOLDSTORAGE, //6
			DESTROY_MORTAR, //7
			DESTROY_NECTARSTORAGE, //8
			DESTROY_TESLA, //9
			DESTROY_WIZARDHAND, //10
			ENHANCEHERO, //11
			KILLENEMYHERO, //12
			PLAYHELLGATE, //13
			PLUNDER_AETHER, //14
			PLUNDER_GOLD, //15
			PLUNDER_NECTAR, //16
			REBUILDTROJAN, //17
			SUMMONHERO, //18
			TROOPDONATION, //19
			USECLOUDALTAR, //20
			VICTORY, //21

			/// <summary>
			/// NONE is last in source but its value is explicit, so a member added just above it
			/// takes the next number after VICTORY and NONE stays at -1.
			/// </summary>
			NONE = -1 //-1
		}

		[Skip]
		public enum DailyMissionRewardType
		{
			EXP_STONE, //0
			GOLD, //1
			NECTAR, //2
			AETHER, //3
			GEM, //4
			HERO_VOUCHER, //5
			HERO_GIFT, //6
			WEAPON_VOUCHER, //7
			ARMOR_VOUCHER, //8

			NONE = -1 //-1
		}
	}
}
