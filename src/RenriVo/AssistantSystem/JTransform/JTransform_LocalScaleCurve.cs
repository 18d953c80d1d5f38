/*
 * Plays per-axis AnimationCurves as factors on the local scale the object had at Awake. Awake
 * caches that scale and calls InitCurve, Play stamps the start time and enables Update, and
 * OnDisable puts the start scale back. A curve value of 1 means the original size on that axis.
 */
#region NAMESPACES
using UnityEngine;
#endregion

namespace RenriVo.AssistantSystem.JTransform {
    /// <summary>
    /// Transform Animation Sequencer of this Scaling
    /// </summary>
	public class 

	JTransform_LocalScaleCurve : MonoBehaviour
	{
	    /// <summary>
	    /// Run length in curve time: the latest last key over the active axes.
	    /// </summary>
	    private float _lifeTime;
        private float _timeAnimationStarted;
        private Vector3 _orginalLocalScale;
        private Transform _transform;

        /// <summary>
        /// Animated scaling mode on each axis.
        /// </summary>
        public bool x = true;
        public bool y = true;
        public bool z = true;
        /// <summary>
        /// When true, animation restarts after the last key.
        /// </summary>
        public bool loop = false;
        /// <summary>
        /// Selects Time.realtimeSinceStartup as the clock, so timescale is ignored.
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
        /// Disabled unless playOnAwake, so scaling waits for Play.
        /// </summary>
        void Awake()
        {
            _transform = transform;
            _orginalLocalScale = _transform.localScale;

            InitCurve();

            if (!playOnAwake)
            {
                enabled = false;
            }
        }

        /// <summary>
        /// Empty curves turn their axis off for good, even across SetCurve, and null curves leave
        /// the flag on. Run length is the largest last-key time.
        /// </summary>
        private void InitCurve()
        {
            float localScaleX = _orginalLocalScale.x;
            float localScaleY = _orginalLocalScale.y;
            float localScaleZ = _orginalLocalScale.z;

            float lifeTimeX = 0f, lifeTimeY = 0f, lifeTimeZ = 0f;

            if (x && curveX != null)
            {
                if (curveX.keys.Length == 0)
                { x = false; }
                else
                {
                    lifeTimeX = curveX.keys[curveX.length - 1].time;
                    // Before playing, the scale is the start scale times the curve's value at 0,
                    // as Update does.
                    localScaleX = _orginalLocalScale.x * curveX.Evaluate(0);
                }
            }
            if (y && curveY != null)
            {
                if (curveY.keys.Length == 0)
                { y = false; }
                else
                {
                    lifeTimeY = curveY.keys[curveY.length - 1].time;
			        localScaleY = _orginalLocalScale.y * curveY.Evaluate(0);
                }
            }
            if (z && curveZ != null)
            {
                if (curveZ.keys.Length == 0)
                { z = false; }
                else
                {
                    lifeTimeZ = curveZ.keys[curveZ.length - 1].time;
                    localScaleZ = _orginalLocalScale.z * curveZ.Evaluate(0);
                }
            }

            _lifeTime = Mathf.Max(new float[] { lifeTimeX, lifeTimeY, lifeTimeZ });

            _transform.localScale = new Vector3(localScaleX, localScaleY, localScaleZ);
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
        /// A null argument keeps the existing curve; InitCurve recomputes the run length and
        /// reapplies the starting scale at once.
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
        /// Every disable, including the one at the end of a run, restores the Awake scale.
        /// </summary>
        void OnDisable()
        {
            _transform.localScale = _orginalLocalScale;
        }

        void Update()
        {
            float currentTime;
            float movedPosX, movedPosY, movedPosZ;

            // Calculate time
            if (ignoreTimeScale)
            {
                // A start stamp ahead of the real-time clock is reset to now, keeping elapsed time
                // non-negative.
                currentTime = Time.realtimeSinceStartup;
                if (_timeAnimationStarted > Time.realtimeSinceStartup)
                { _timeAnimationStarted = currentTime; }
            }
            else
            { currentTime = Time.time; }

            // Runs for _lifeTime / speed seconds while reading the curves at elapsed times speed.
            // Run length 3 with speed 0.5 lasts 6 s, and 2 s in reads the curves at 1.
            if (currentTime < (_timeAnimationStarted + _lifeTime / speed))
            {
                // Scale Calculate
                if (x)
                {
					// Multiply stretches the curve's distance from 1, and invert negates the whole
					// factor. Start 2, curve 1.5 and multiply 2 give 4, or -4 when inverted; a
					// curve value of 1 keeps the start scale whatever multiply is.
					movedPosX =
						_orginalLocalScale.x *
						(( (
							curveX.Evaluate( ( currentTime - _timeAnimationStarted ) * speed ) - 1
						) * multiply + 1 ) * ( xInvese ? -1f : 1f ) );
                }
                else
                { movedPosX = _orginalLocalScale.x; }

                if (y)
                {
                    movedPosY =
                        _orginalLocalScale.y *
						(( (
							curveY.Evaluate( ( currentTime - _timeAnimationStarted ) * speed ) - 1
						) * multiply + 1 ) * ( yInvese ? -1f : 1f ) );
                }
                else
                { movedPosY = _orginalLocalScale.y; }

                if (z)
                {
                    movedPosZ =
                        _orginalLocalScale.z *
						(( (
							curveZ.Evaluate( ( currentTime - _timeAnimationStarted ) * speed ) - 1
						) * multiply + 1 ) * ( zInvese ? -1f : 1f ) );
                }
                else
                { movedPosZ = _orginalLocalScale.z; }

                _transform.localScale = new Vector3(movedPosX, movedPosY, movedPosZ);
            }
            else
            {
                // Looping restarts the clock. Without loop, a component not set to playOnAwake
                // disables itself and OnDisable restores the scale; a playOnAwake one stays
                // enabled at its last frame's scale.
                if (loop)
                { _timeAnimationStarted = currentTime; }
                else if (!playOnAwake)
                { enabled = false; }
            }
        }
    }
}
