/*
 * Troop state values, numbered by position from IDLE at 0 to ATTACK_FORWARD at 16.
 */
namespace Player.Troop.FSM
{
	[Beebyte.Obfuscator.Skip]
	public enum TroopStateType
	{
		IDLE = 0,
		WANDER_IN_ARMYSHIP,
		WANDER_IN_TOWN,
		FIND_TARGET,
		FOLLOW_TARGET,
		COMEBACK_TOWNHALL,
        COMEBACK_BUILDERSHURT,
		WORK_BG_TARGET,
        FOLLOW_ARMYSHIP,
        ATTACK_TARGET,
        /// <summary>
        /// CHEER_UP is 10 here but 11 in TroopTransitionType, so the two enums do not share
        /// numbers.
        /// </summary>
        CHEER_UP,
        MOVE_TO_POSITION,
		MOVE_TO_POSITION_ATTACK,
		MOVE_STRAIGHT_ATTACK,
		WAIT_NEXT_STATE,
		MOVE_FORWARD,
		ATTACK_FORWARD,
	}
	
}
