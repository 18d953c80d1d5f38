/*
 * Gives a background object an attack flag that starts false and is set true by ResetGamePlayData.
 * Attack reports success and has no other effect.
 */
using UnityEngine;

using RenriVo.Base;

using Player.Troop;
using Player.Guild;
using Player.Bg.Interface;
using Player.Bg;

namespace Player.Bg
{
    public class BgAttackableObject : IBgAttackable
    {
        BgObject _bgObject;
        IBgAttackable _bgAttackable;

        public BgAttackableObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            // Null when the wrapped object does not implement IBgAttackable.
            _bgAttackable = bgObject as IBgAttackable;
        }

        public void ArrangeData()
        {
        }

        public void ResetGamePlayData()
        {
            isAttackAllowed = true;
        }

        public bool isAttackAllowed { get; set; }

        public bool Attack()
        {
            return true;
        }
    }
}
