/*
 * Balance operation kinds ADD, MULTIPLY, DIVIDE and SUBTRACT, with NONE as 0.
 */
namespace Player.Troop
{
	[Beebyte.Obfuscator.Skip]
	public enum BalanceOpType
	{
		NONE = 0,
		ADD,
		MULTIPLY,
		DIVIDE,
		SUBTRACT,
	}
}
