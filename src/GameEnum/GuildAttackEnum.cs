namespace GameEnum
{
	/// <summary>
	/// Keys of the argument dictionary handed to a guild attack. The member name, by ToString(), is the key.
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
