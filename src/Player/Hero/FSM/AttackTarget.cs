/*
 * Runs a hero's repeated attacks on its current target, one Act call per frame. Act picks
 * GroundHero or AirHero from isGroundType, and both do the same steps. Once the attack animation
 * is at least 90% done, they check the target is still valid. They turn the hero to face the
 * target and start a new swing whenever _attackAccTime reaches attackInterval. Attack is called
 * once per swing, when the animation passes _attackAniTime. The time between swings is counted by
 * a coroutine started on the hero component, not in Act. ClearTarget stops that count, and every
 * failure path clears the target and fires LOST_TARGET.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Player.Hero.FSM
{
    public class AttackTarget : BaseHeroFSM//, IStateStrategy<HeroTransitionType, HeroStateType>
    {
        /// <summary>
        /// Set by CancelStartCoroutineAttackAccTime so that any running AccumulateDeltaTime loop
        /// ends at its next resume; only Enter sets it back to false.
        /// </summary>
        private bool isStopAccTime;
        /// <summary>
        /// True once Attack has been called for the current swing, so each swing deals its hit
        /// once; it is reset when a new swing starts.
        /// </summary>
        private bool isAttacked;

        /// <summary>
        /// Starts at float.MaxValue so the first Act after Enter or Init passes the attackInterval
        /// check and swings at once.
        /// </summary>
        private float _attackAccTime = float.MaxValue;
        /// <summary>
        /// Normalized time of the Attack animation at which Attack is called. It stays
        /// float.MaxValue until Enter loads it from heroProductTable, so no hit can fire before
        /// Enter.
        /// </summary>
        private float _attackAniTime = float.MaxValue;
        /// <summary>
        /// Becomes true when the normalized time is seen at or below 0.2, that is, when the
        /// animation has restarted. This keeps a time still past _attackAniTime from the previous
        /// play from firing a second hit.
        /// </summary>
        private bool isResetNormalizeTime = true;

        public AttackTarget(Player.Component.CompHeroObject compHeroObject)
            : base(compHeroObject)
        {
            stateId = HeroStateType.ATTACK_TARGET;
            // Read once here from the table; a different interval later has to go through the
            // setter.
            attackInterval = _compHeroObject.baseHeroObject.heroProductTable.attackInterval;
        }

        public float attackInterval
        { get; set; }

        public override void Init()
        {
            base.Init();
            // Init puts every counter and flag back to its starting value; Enter then reloads the
            // hit time from the table.
            _attackAccTime = float.MaxValue;
            isAttacked = false;
            isResetNormalizeTime = true;
            _attackAniTime = float.MaxValue;
        }

        public override void Enter()
        {
            // Reloaded on every entry. _attackAccTime is set to MaxValue so the first Act swings
            // at once, and isStopAccTime is cleared so coroutines started during this visit keep
            // counting.
            _attackAniTime = _compHeroObject.baseHeroObject.heroProductTable.attackAniTime;
            _attackAccTime = float.MaxValue;
            isStopAccTime = false;
            _compHeroObject.ChangeAnimation("Idle", false);
            // Records the attack, the target and the hero's position with the replay manager.
            RenriVo.Manager.ReplayManager.instance.Record(Player.Replay.ReplayCommand.ATTACK
                                                        , _compHeroObject
                                                        , _compHeroObject.targetObject
                                                        , _compHeroObject.transform.localPosition);
        }

        public override void Act(params object[] args)
        {
            if (_compHeroObject.isGroundType)
            {
                GroundHero();
            }
            else
            {
                AirHero();
            }
        }

        private void GroundHero()
        {
            // This is read before the target checks because the 0.9 threshold decides whether the
            // target is checked this frame at all.
            float _meleeNormalizeTime = _compHeroObject.GetCurrentAniNormalizeTime("AttackEvent");

            // This null check has to come before anything below reads targetObject.
            if (_compHeroObject.targetObject == null)
            {
                ClearTarget();
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                return;
            }

            // Range and death are only rechecked near the end of the animation, so a swing already
            // under way is not cut off when the target moves.
            if (_meleeNormalizeTime >= 0.9f) // ATTACK 애니메이션의 normalTime이 0.9f보다 클형우 
            {
                if (_compHeroObject.targetObject.isAlive) // 거리가 멀어지는 경우
                {
                    // A moveable target (a unit) that leaves attack range ends the state. A fixed
                    // target is not range-checked; instead the state ends if the originalTarget
                    // saved alongside it has died.
                    if (_compHeroObject.IsMoveableTarget)
                    {
                        if (!_compHeroObject.canAttackTartget)
                        {
                            ClearTarget();
                            _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                            return;
                        }
                    }
                    else
                    {

                        if (_compHeroObject.originalTarget != null && !_compHeroObject.originalTarget.isAlive)
                        {
                            ClearTarget();
                            _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                            return;
                        }
                    }
                }
                else // 타겟이 사망
                {
                    ClearTarget();
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                    return;
                }
            }

            // Setting y to the hero's own height makes LookAt turn the hero only about the
            // vertical axis, without tilting it.
            Vector3 __dir = _compHeroObject.targetObject.attackablePosition;
            __dir.y = _compHeroObject.transform.localPosition.y;
            _compHeroObject.transform.LookAt(__dir);

            float __currentNormalizedTime = _compHeroObject.GetCurrentAniNormalizeTime("AttackEvent");

            // A time at or below 0.2 means the Attack clip has started over, so the next hit is
            // allowed.
            if (__currentNormalizedTime <= 0.2f)
            {
                isResetNormalizeTime = true;
            }

            // Example: attackInterval 1.5. A swing sets _attackAccTime to 0, the coroutine adds
            // deltaTime each frame, and once the total reaches 1.5 the next Act restarts the
            // Attack animation.
            if (_attackAccTime >= attackInterval)
            {
                _attackAccTime = 0;
                isAttacked = false;

                _compHeroObject.ChangeAnimation("Attack", true);

                // Counting for the next swing starts from 0 here.
                _compHeroObject.StartCoroutine(AccumulateDeltaTime());

                // If the target died, the state is left with LOST_TARGET. The else branch is
                // skipped, so nothing else touches the dead target this frame.
                if (!_compHeroObject.targetObject.isAlive)
                {
                    ClearTarget();

                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                }
            }
            else
            {
                // Example: _attackAniTime 0.5. At 0.1 the reset flag is set, and at 0.52 Attack is
                // called. After that, isAttacked and the cleared reset flag block any further hit
                // until the next swing and clip restart.
                if ((__currentNormalizedTime >= _attackAniTime) && (!isAttacked) && (isResetNormalizeTime))
                {
                    isAttacked = true;
                    isResetNormalizeTime = false;

                    _compHeroObject.Attack();
                }

                // After the hit, once the clip is 90% done, the hero shows Idle until the interval
                // runs out.
                if ((isAttacked) && (_meleeNormalizeTime >= 0.9f))
                {
                    _compHeroObject.ChangeAnimation("Idle", true);
                }
            }
        }

        /// <summary>
        /// Same steps as GroundHero, except that the reset check reuses the time read at the start
        /// of the method instead of reading it again after LookAt.
        /// </summary>
        private void AirHero()
        {
            float _rangeNormalizeTime = _compHeroObject.GetCurrentAniNormalizeTime("AttackEvent");

            if (_compHeroObject.targetObject == null)
            {
                ClearTarget();
                _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                return;
            }

            if (_rangeNormalizeTime >= 0.9f)
            {
                if (_compHeroObject.targetObject.isAlive) // 거리가 멀어지는 경우
                {
                    if (_compHeroObject.IsMoveableTarget)
                    {
                        if (!_compHeroObject.canAttackTartget)
                        {
                            ClearTarget();
                            _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                            return;
                        }
                    }
                    else
                    {

                        if (_compHeroObject.originalTarget != null && !_compHeroObject.originalTarget.isAlive)
                        {
                            ClearTarget();
                            _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                            return;
                        }
                    }
                }
                else
                {
                    // 거리가 멀어진 경우 또는 타겟이 사망
                    ClearTarget();
                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                    return;
                }
            }

            Vector3 __dir = _compHeroObject.targetObject.attackablePosition;
            __dir.y = _compHeroObject.transform.localPosition.y;
            _compHeroObject.transform.LookAt(__dir);

            if (_rangeNormalizeTime <= 0.2f)
            {
                isResetNormalizeTime = true;
            }

            if (_attackAccTime >= attackInterval)
            {
                _attackAccTime = 0;
                isAttacked = false;

                _compHeroObject.ChangeAnimation("Attack", true);

                _compHeroObject.StartCoroutine(AccumulateDeltaTime());

                if (!_compHeroObject.targetObject.isAlive)
                {
                    // 적이 사망한 경우
                    ClearTarget();

                    _compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
                }
            }
            else
            {
                if ((_rangeNormalizeTime >= _attackAniTime) && (!isAttacked) && (isResetNormalizeTime))
                {
                    isAttacked = true;
                    isResetNormalizeTime = false;

                    _compHeroObject.Attack();
                }

                if ((isAttacked) && (_rangeNormalizeTime >= 0.9f))
                {
                    _compHeroObject.ChangeAnimation("Idle", true);
                }
            }
        }

        public override void Exit()
        {
            // Cancels any attack in progress on the component. It does not set isStopAccTime.
            _compHeroObject.CancelAttack();
        }

        private void ClearTarget()
        {
            // Sets only the stop flag. Zeroing _attackAccTime below also means Enter must run
            // again to get an immediate swing.
            CancelStartCoroutineAttackAccTime();

            _attackAccTime = 0;
            _compHeroObject.targetObject = null;
            _compHeroObject.originalTarget = null;
            _compHeroObject.targetPosition = Vector3.zero;
        }

        /// <summary>
        /// Runs on the hero component's MonoBehaviour. It yields first, so the frame that starts it
        /// adds nothing, and then adds deltaTime each frame until the stop flag is set or the total
        /// goes past attackInterval.
        /// </summary>
        private IEnumerator AccumulateDeltaTime()
        {
            while ((!isStopAccTime) && (_attackAccTime <= attackInterval))
            {
                yield return null;
                _attackAccTime += Time.deltaTime;
            }
        }

        void CancelStartCoroutineAttackAccTime()
        {
            // The flag stays true until the next Enter, so any coroutine started in between exits
            // after its first yield.
            isStopAccTime = true;
        }
    }

}
