namespace GameEnum
{
	/// <summary>
	/// Keys of the argument dictionary handed to a game mode. The member name, by ToString(), is the dictionary key.
	/// </summary>
	public static class GameEnum
	{
		[Beebyte.Obfuscator.Skip]
		public enum GameReadyParam
		{
			FRIEND_PLAYER_DATA,
		}
	}
}
