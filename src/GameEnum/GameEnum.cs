namespace GameEnum
{
	/// <summary>
	/// Keys of the argument dictionary handed to a game mode (written for the program: the first
	/// commit calls it without holding it). The member name, by ToString(), is the dictionary key.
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
