namespace Player.Troop
{
	[Beebyte.Obfuscator.Skip]
	public enum TroopType
	{
		/// <summary>
		/// NONE is -1, so BARBARIAN starts at 0 and the default value 0 means BARBARIAN, not NONE.
		/// </summary>
		NONE = -1,
		BARBARIAN = 0,
		ARCHER,
		BALLOON,
		GIANT,
		GOBLIN,
		WALLBREAKER,
		FAIRY,
		BOMBER,
		GOLEM,
        GRIFFIN,
		CRAZYWITCH,
        SLIME,
		TROJANHORSE,

		DONATION,
		SEPARATOR,
		HERO,
		BUILDER,
        VILLAGER,
        /// <summary>
        /// LENGTH is 18 and counts every member from BARBARIAN up to VILLAGER; ALL comes after it
        /// at 19.
        /// </summary>
        LENGTH,
		ALL,
	}
}
