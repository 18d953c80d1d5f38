/*
 * Carries one guild-war reward's type, amount, grade and isForGuildMember flag.
 */
namespace Player.Guild
{
	public struct GuildWarReward
	{
		public GuildWarRewardType type;
		public int count;
		public int grade;
		public bool isForGuildMember;
	}
}
