/*
 * Declares a callback delegate that receives a TroopObject and returns nothing.
 */
namespace Player.Troop
{
    public delegate void CallbackTroopObjectDelegate(TroopObject troopObject);
}
