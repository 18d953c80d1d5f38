using Defines;
using Packet;
using Game;
using RenriVo.AssistantSystem.ExcelData;
using Player.Achievement;
using Player.Common.Interface;
using Player.Hero.Handler;
using UnityEngine;

using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.PevDFS;
using Player.DailyMission;
using Player.Guild;
using Guild = Player.Guild.GuildModel;
using Hero = Player.Hero.HeroModelOld;
using War = Player.Guild.War;

namespace Player
{
	namespace Achievement
	{
		/// <summary>
		/// The values follow declaration order, UPGRADE 0 through BOOST 7. Inserting a member
		/// renumbers every later one.
		/// </summary>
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
