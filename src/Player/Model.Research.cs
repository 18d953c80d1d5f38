/*
 * Declares enums for mission rewards, multi-search criteria, research kinds and winning-streak
 * battle phases.
 */
using System.Collections.Concurrent;
using Beebyte.Obfuscator;
using UnityEngine;
using Player.Hero;
using Player.Achievement;

namespace Player
{
	#region -------------------------------------------------- ENUMS --------------------------------------------------
	[Skip]
	public enum MissionRewardType
	{
		GOLD,
		NECTAR,
		AETHER,
		GEM,
		EQUIPMENT_VOUCHER,
		HERO_EXP_STONE_GRADE_1,
		HERO_EXP_STONE_GRADE_2,
		HERO_EXP_STONE_GRADE_3,
		HERO_EXP_STONE_GRADE_4,
		HERO_EXP_STONE_GRADE_5,
		HERO_EXP_STONE_GRADE_6,
		BUILDING,
		HERO_EXP,
		/// <summary>
		/// COUNT is 13, the number of reward kinds listed before it.
		/// </summary>
		COUNT,
	};

	/// <summary>
	/// After NONE, members count from 0, so USERLEVEL is 0 and LENGTH is 9, one per criterion.
	/// </summary>
	public enum MultiSearchResearchType
	{
		// CAUTION: Do not change the order of Name (It's important!!)
		NONE = -1,
		USERLEVEL,
		USERTROPHY,
		FINDCOUNT,
		FINDCOST,
		USERGOLD,
		USERNECTAR,
		USERAETHER,
		USERGUILD,
		USERHEROES,
		LENGTH,
	};

	public enum ResearchType
	{
		NONE = -1,
		TROOP,
		MULTISEARCH,
	};

	public enum WinningStreakBattleInfoType
	{
		READY,
		START,
		END,
	};
	#endregion
}
