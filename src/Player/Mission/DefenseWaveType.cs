/*
 * Defense wave kinds with no explicit values: TIME is 0 and KILL is 1.
 */
namespace Player.Mission {
	[Beebyte.Obfuscator.Skip]
	public enum DefenseWaveType {
		TIME,
		KILL,
	}
}
