/*
 * Drives a troop's sprite animation from its movement. Init links the troop's move handler and
 * root transform and builds shared idle and walk clip names. Update then picks an idle or walk
 * clip for the current facing, but only on frames where the target direction changes. Facing is
 * the root's Y rotation sorted into six directions. PlayAttack and CheerUp play one-off clips and
 * set the tracked state to IDLE.
 */
namespace Player.Component
{
    using Beebyte.Obfuscator;
    using RenriVo.AssistantSystem.J;
    using Player.Component.Interface;
    using UnityEngine;

    public class CompTroopAnimatorJSprite : MonoBehaviour, ICompTroopAnimator
    {
        [SkipAttribute]
        private enum StateType
        {
            IDLE,
            WALK,
            ATTACK
        }

        /// <summary>
        /// Last target direction seen by Update, which does nothing until the new direction
        /// differs, so clips only restart on a direction change.
        /// </summary>
        private Vector3 _oldMoveDirection = Vector3.zero;

        private ICompMovable _moveHandler;

        private Animation _anim;

        private JSpritePlane _jSpritePlane;

        private Transform _topParentTransform;

        private CompTroopAnimatorJSprite.StateType _state;

        /// <summary>
        /// Shared by every instance and filled once by the first Init; GetDirectionNumber's result
        /// indexes these tables.
        /// </summary>
        private static string[] idleAnimationNames = null;

        private static string[] walkAnimationNames;

        /// <summary>
        /// On first use, finds the first JSpritePlane among the children, inactive ones included,
        /// and caches it. It stays null if there is none; Update checks for that, but the Play
        /// methods do not.
        /// </summary>
        private JSpritePlane jSpritePlane
        {
            get
            {
                if (_jSpritePlane == null)
                {
                    JSpritePlane[] componentsInChildren = base.GetComponentsInChildren<JSpritePlane>(true);
                    if (componentsInChildren != null && componentsInChildren.Length > 0)
                    {
                        _jSpritePlane = componentsInChildren[0];
                    }
                }

                return _jSpritePlane;
            }

            set
            {
                _jSpritePlane = value;
            }
        }

        public void Init(CompTroopObject compTroopObject)
        {
            _moveHandler = compTroopObject;
            _topParentTransform = compTroopObject.gameObject.transform;
            if (idleAnimationNames == null)
            {
                idleAnimationNames = new string[10];
                for (int i = 0; i < 10; i++)
                {
                    idleAnimationNames[i] = "idle_" + i;
                }
            }
            if (walkAnimationNames == null)
            {
                walkAnimationNames = new string[10];
                for (int i = 0; i < 10; i++)
                {
                    walkAnimationNames[i] = "walk_" + i;
                }
            }
            // Only a positive rate changes the sprite speed; zero or a negative rate leaves it
            // unchanged.
            if (compTroopObject.troopObject.attackSpeedIncreaseRate > 0f)
            {
                SetAnimationSpeed(compTroopObject.troopObject.attackSpeedIncreaseRate);
            }
        }

        private void Start()
        {
            _state = StateType.IDLE;
        }

        private void OnDestroy()
        {
            _moveHandler = null;
            _anim = null;
            _jSpritePlane = null;
            _topParentTransform = null;
        }

        /// <summary>
        /// Needs Init to have run first, because _moveHandler is read without a null check.
        /// </summary>
        private void Update()
        {
            Vector3 targetDirection = _moveHandler.targetDirection;
            if (targetDirection == _oldMoveDirection)
            {
                return;
            }
            _oldMoveDirection = targetDirection;
            int directionNumber = GetDirectionNumber();
            // In ATTACK, only starting to move switches to walk; standing still keeps the current
            // clip.
            if (_state == StateType.ATTACK)
            {
                if (_moveHandler.IsMoving())
                {
                    _state = StateType.WALK;
                    if (jSpritePlane != null)
                    {
                        jSpritePlane.Play(walkAnimationNames[directionNumber], false);
                    }
                }
            }
            else if (!_moveHandler.IsMoving())
            {
                // Idle is played only on entering IDLE, so turning while already idle does not
                // restart it.
                if (_state != StateType.IDLE)
                {
                    _state = StateType.IDLE;
                    if (jSpritePlane != null)
                    {
                        jSpritePlane.Play(idleAnimationNames[directionNumber], false);
                    }
                }
            }
            else
            {
                _state = StateType.WALK;
                if (jSpritePlane != null)
                {
                    jSpritePlane.Play(walkAnimationNames[directionNumber], false);
                }
            }
        }

        public void PlayIdle()
        {
            int directionNumber = GetDirectionNumber();
            jSpritePlane.Play("idle_" + directionNumber, false);
        }

        public void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback)
        {
            // With the state reset to IDLE, a direction change while standing won't play idle over
            // the attack, but starting to move switches to walk.
            _state = StateType.IDLE;
            jSpritePlane.Play("attackA_" + GetDirectionNumber(), animFinishedCallback, true);
        }

        public void CheerUp()
        {
            _state = StateType.IDLE;
            jSpritePlane.Play("touch_3", false);
        }

        /// <summary>
        /// Maps Y rotation to an index from 0 to 5. Degrees become a fraction of a turn, wrapped
        /// into 0..1, shifted back half a sector and scaled by six. For example, 90° gives (0.25 −
        /// 0.041667) × 6 = 1.25, which rounds to 1, and 355° gives about 5.67, which rounds to 6
        /// and wraps to 0.
        /// </summary>
        private int GetDirectionNumber()
        {
            float turn = _topParentTransform.eulerAngles.y * 0.00277777f;
            if (turn < 0f)
            {
                turn = Mathf.Ceil(Mathf.Abs(turn)) + turn;
            }
            else if (turn > 1f)
            {
                turn = Mathf.Abs(Mathf.Floor(turn) - turn);
            }
            int directionNumber = Mathf.RoundToInt((turn - 0.041667f) * 6f);
            if (directionNumber == 6)
            {
                directionNumber = 0;
            }
            // The modulo keeps the index inside the ten-entry name tables.
            return directionNumber % 10;
        }

        /// <summary>
        /// Sets the speed on the whole sprite plane, so it affects every clip it plays.
        /// </summary>
        public void SetAnimationSpeed(float speed)
        {
            jSpritePlane.globalSpeed = speed;
        }
    }
}
