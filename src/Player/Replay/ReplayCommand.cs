/*
 * Replay command codes with explicit values 0 to 10, so reordering members keeps each number.
 */
namespace Player.Replay
{
	[Beebyte.Obfuscator.Skip]
	public enum ReplayCommand 
	{
		DEPLOY = 0,
		MOVE = 1,
		ATTACK = 2,
		DAMAGE = 3,
		HEROSKILL = 4,
		DESTRUCT = 5,
		DONATION = 6,
		LOG = 7,
		SUMMON = 8,
		FOUND = 9,
		UNKNOWN = 10,
	}
}
