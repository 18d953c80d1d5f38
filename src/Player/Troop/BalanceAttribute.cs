namespace Player.Troop
{
    /// <summary>
    /// The delegate takes a single TroopObject and returns nothing.
    /// </summary>
    public delegate void CallbackTroopObjectDelegate(TroopObject troopObject);

	[Beebyte.Obfuscator.Skip]
	public enum BalanceAttribute
	{
        /// <summary>
        /// DAMAGE is currently the only member.
        /// </summary>
        DAMAGE = 0,
	}
}
