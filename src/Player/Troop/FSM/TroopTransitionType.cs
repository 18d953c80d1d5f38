/*
 * Troop transition values numbered from LOST_TARGET at 0 to ENDED_WAITING_TIME at 14.
 */
namespace Player.Troop.FSM
{	
	[Beebyte.Obfuscator.Skip]
	public enum TroopTransitionType
	{
        LOST_TARGET = 0,
        FOUND_TARGET,
        FREEZE,
        GAME_END,
        EVACUATE,
        FREE_BUILDER,
        WORK_BUILDER,
        REACHED_ARMYSHIP,
		REACHED_TARGET,
		RANDOM_TARGET,
		REPLAY_ATTACK,
        /// <summary>
        /// CHEER_UP is 11 here but 10 in TroopStateType, so casting between the two enums does not
        /// map CHEER_UP to CHEER_UP.
        /// </summary>
        CHEER_UP,
		MOVE_TO_TRAP,
		ENDED_TRAP_TIME,
		ENDED_WAITING_TIME,
	}

}
