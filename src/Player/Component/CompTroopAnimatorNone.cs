/*
 * Implements the troop animator interface with empty methods, so a troop using it plays no
 * animation and ignores speed changes.
 */
namespace Player.Component
{
    using Beebyte.Obfuscator;
    using RenriVo.AssistantSystem.J;
    using Player.Component.Interface;
    using UnityEngine;

    public class CompTroopAnimatorNone : MonoBehaviour, ICompTroopAnimator
    {
        public void Init(CompTroopObject compTroopObject)
        {
        }

        public void PlayIdle()
        {
        }

        /// <summary>
        /// The finished callback is never invoked here.
        /// </summary>
        public void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback)
        {
        }

        public void CheerUp()
        {
        }

        public void SetAnimationSpeed(float speed)
        {
        }
    }
}
