namespace GameEnum
{
	/// <summary>
	/// Keys of the argument dictionary handed to a guild attack (written for the program: the
	/// first commit calls it without holding it). The member name, by ToString(), is the key.
	/// </summary>
	public static class GuildAttackEnum
	{
		[Beebyte.Obfuscator.Skip]
		public enum GuildAttackParam
		{
			ENEMY_DATA,
		}
	}
}
