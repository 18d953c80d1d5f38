/*
 * Plays per-axis AnimationCurves as offsets added to the local position the object had at Awake.
 * Awake stores that start position, and InitCurve derives the run length and moves the object to
 * the curves' first values. Play stamps a start time and enables the component so Update evaluates
 * the curves each frame. Disabling restores the start position.
 */
#region NAMESPACES
using UnityEngine;
#endregion

namespace RenriVo.AssistantSystem.JTransform {
    /// <summary>
    /// Transform Animation Sequencer of position
    /// </summary>
	public class 

	JTransform_LocalPositionCurve : MonoBehaviour
	{
	    /// <summary>
	    /// Latest last-key time over the active axes, in curve time.
	    /// </summary>
	    private float _lifeTime;
        private float _timeAnimationStarted;
        private Vector3 _orginalLocalPosition;
        private Transform _transform;

        /// <summary>
        /// Animated position changing mode on each axis.
        /// </summary>
        public bool x = true;
        public bool y = true;
        public bool z = true;
        /// <summary>
        /// When true, animation restarts after the last key.
        /// </summary>
        public bool loop = false;
        /// <summary>
        /// Uses Time.realtimeSinceStartup instead of Time.time, so timescale has no effect.
        /// </summary>
        public bool ignoreTimeScale = false;
        public bool playOnAwake = false;

        [Space(10)]

        /// <summary>
        /// Determines how much the animated value will be multiplied by.
        /// </summary>
        public float multiply = 1f;
        public float speed = 1f;
        [Space(10)]
        public AnimationCurve curveX;
        public bool xInvese = false;
        public AnimationCurve curveY;
        public bool yInvese = false;
        public AnimationCurve curveZ;
        public bool zInvese = false;

        /// <summary>
        /// Stays disabled unless playOnAwake, so nothing moves until Play is called.
        /// </summary>
        void Awake()
        {
            _transform = transform;
            _orginalLocalPosition = _transform.localPosition;

            InitCurve();

            if (!playOnAwake)
            {
                enabled = false;
            }
        }

        /// <summary>
        /// An axis whose curve has no keys is switched off and stays off, even after SetCurve,
        /// while a null curve leaves its flag set. Curves ending at 1.5, 2 and 0 give a run length
        /// of 2.
        /// </summary>
        private void InitCurve()
        {
            float localPosX = _orginalLocalPosition.x;
            float localPosY = _orginalLocalPosition.y;
            float localPosZ = _orginalLocalPosition.z;

            float lifeTimeX = 0f, lifeTimeY = 0f, lifeTimeZ = 0f;

            if (x && curveX != null)
            {
                if (curveX.keys.Length == 0)
                { x = false; }
                else
                {
                    lifeTimeX = curveX.keys[curveX.length - 1].time;
                    localPosX = _orginalLocalPosition.x + curveX.Evaluate(0);
                }
            }
            if (y && curveY != null)
            {
                if (curveY.keys.Length == 0)
                { y = false; }
                else
                {
                    lifeTimeY = curveY.keys[curveY.length - 1].time;
                    localPosY = _orginalLocalPosition.y + curveY.Evaluate(0);
                }
            }
            if (z && curveZ != null)
            {
                if (curveZ.keys.Length == 0)
                { z = false; }
                else
                {
                    lifeTimeZ = curveZ.keys[curveZ.length - 1].time;
                    localPosZ = _orginalLocalPosition.z + curveZ.Evaluate(0);
                }
            }

            _lifeTime = Mathf.Max(new float[] { lifeTimeX, lifeTimeY, lifeTimeZ });

            _transform.localPosition = new Vector3(localPosX, localPosY, localPosZ);
        }

        public void Play()
        {
            float realTime;
            if (ignoreTimeScale)
            { realTime = Time.realtimeSinceStartup; }
            else
            { realTime = Time.time; }
            _timeAnimationStarted = realTime;
            enabled = true;
        }

        /// <summary>
        /// A null argument keeps that axis's curve; InitCurve then recomputes the run length and
        /// resets the pose, even during play.
        /// </summary>
        public void SetCurve(AnimationCurve p_CurveX, AnimationCurve p_CurveY, AnimationCurve p_CurveZ)
        {
            if (p_CurveX != null)
            { curveX = p_CurveX; }
            if (p_CurveY != null)
            { curveY = p_CurveY; }
            if (p_CurveZ != null)
            { curveZ = p_CurveZ; }

            InitCurve();
        }

        void OnEnable()
        {
            if (playOnAwake) { Play(); }
        }

        /// <summary>
        /// Every disable, including the automatic one at the end of a run, puts the object back at
        /// its Awake position.
        /// </summary>
        void OnDisable()
        {
            _transform.localPosition = _orginalLocalPosition;
        }

        void Update()
        {
            float currentTime;
            float movedPosX, movedPosY, movedPosZ;

            // Calculate time
            if (ignoreTimeScale)
            {
                // A start stamp later than the real-time clock is pulled back to now, so elapsed
                // time is never negative.
                currentTime = Time.realtimeSinceStartup;
                if (_timeAnimationStarted > Time.realtimeSinceStartup)
                { _timeAnimationStarted = currentTime; }
            }
            else
            { currentTime = Time.time; }

            // The run lasts _lifeTime / speed seconds, and the curves are read at elapsed time
            // times speed. Run length 2 with speed 2 finishes after 1 s, and 0.5 s in reads the
            // curves at 1.
            if (currentTime < (_timeAnimationStarted + _lifeTime / speed))
            {
                // Position Calculate
                if (x)
                {
                    // Start plus curve value, negated if inverted, times multiply: start 3, curve
                    // 0.5 and multiply 2 give 4, or 2 when inverted.
                    movedPosX =
                        _orginalLocalPosition.x +
                        curveX.Evaluate((currentTime - _timeAnimationStarted) * speed) *
                        (xInvese ? -1f : 1f) *
                        multiply;
                }
                else
                { movedPosX = _orginalLocalPosition.x; }

                if (y)
                {
                    movedPosY =
                        _orginalLocalPosition.y +
                        curveY.Evaluate((currentTime - _timeAnimationStarted) * speed) *
                        (yInvese ? -1f : 1f) *
                        multiply;
                }
                else
                { movedPosY = _orginalLocalPosition.y; }

                if (z)
                {
                    movedPosZ = 
                        _orginalLocalPosition.z +
                        curveZ.Evaluate((currentTime - _timeAnimationStarted) * speed) *
                        (zInvese ? -1f : 1f) *
						multiply;
                }
                else
                { movedPosZ = _orginalLocalPosition.z; }

                _transform.localPosition = new Vector3(movedPosX, movedPosY, movedPosZ);
            }
            else
            {
                // Looping restarts the clock. Otherwise the component disables itself, which
                // resets the position, unless playOnAwake is set; in that case it keeps the last
                // frame's position.
                if (loop)
                { _timeAnimationStarted = currentTime; }
                else if (!playOnAwake)
                { enabled = false; }
            }
        }
    }
}
