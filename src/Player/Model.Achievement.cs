/*
 * Lists the kinds of player actions an achievement can track, from upgrades and removals to wins,
 * kills, steals and boosts.
 */
using Player.Achievement;
using Player.Common.Interface;
using Player.Hero.Handler;
using UnityEngine;

using Beebyte.Obfuscator;
using Player.DailyMission;
using Player.Guild;

namespace Player
{
	namespace Achievement
	{
		[Skip]
		public enum AchievementType
		{
			UPGRADE,
			COUNT,
			REMOVE,
			DESTROY,
			WIN,
			KILL,
			STEAL,
			BOOST
		}
	}
}
