/*
 * Internal contract for objects that expose a parameterless Attack call.
 */
using UnityEngine;

using Player.Common.Interface;

namespace Player.Bg.Interface
{
    internal interface ICompBgAttackable
    {
        void Attack();
    }
}
