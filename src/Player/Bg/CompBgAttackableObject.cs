/*
 * Keeps the owning BgObject, its IBgAttackable view and a settable isAttacker flag. Attack and
 * CancelAttack have empty bodies, so calling them does nothing.
 */
namespace Player.Bg
{
    public class CompBgAttackableObject : Component.Interface.ICompAttackable
    {
        BgObject _bgObject;
        Bg.Interface.IBgAttackable _bgAttackable;

        public CompBgAttackableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            _bgAttackable = bgObject as Bg.Interface.IBgAttackable;
        }

        public bool isAttacker
        {
            get;
            set;
        }

        public void Attack()
        {
        }

        public void CancelAttack()
        {
        }
    }
}
