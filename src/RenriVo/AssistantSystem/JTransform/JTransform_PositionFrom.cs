/*
 * Moves the object in from an offset or fixed position back to where it started using
 * iTween.MoveFrom, optionally fading a material colour at the same time. Each enable with autoPlay
 * caches the current position as the start and plays, now or after autoPlayAfter seconds. With
 * loop, each completed run returns to the start and plays again.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace RenriVo.AssistantSystem.JTransform {
	// 움직임
	public class JTransform_PositionFrom : MonoBehaviour
	{
        public bool isFromLocalPosition = true;
        public Vector3 positionFrom;
        public iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
        public float tweenTime = 5;
        public bool loop = true;
        public bool autoPlay = true;
        public float autoPlayAfter = 0;
        private Vector3 _startPosition;
        private Transform _transform;

        public bool useColorTweenAtStart = false;
		public string colorParameterName = "_Color";
        public Color colorFrom = new Color( 1, 1, 1, 0 );
        public Color colorTo = new Color( 1, 1, 1, 1 );
		public float colorTweenTime = 1;
        private Renderer _renderer;

        void Awake() {
            _transform = transform;
            _renderer = GetComponent<Renderer>();
        }

	    /// <summary>
	    /// Play reads _startPosition, so the start must be cached first; PlayFromCurrentPosition
	    /// does both. Local mode offsets the start: start (0,2,0) and positionFrom (0,-1,0) begin
	    /// at local (0,1,0). Otherwise positionFrom is an absolute world position.
	    /// </summary>
	    public void Play()
        {
            if( isFromLocalPosition ) {
                iTween.MoveFrom( gameObject, 
		            iTween.Hash(
			            "x", positionFrom.x + _startPosition.x,
			            "y", positionFrom.y + _startPosition.y,
			            "z", positionFrom.z + _startPosition.z,
			            "islocal", true,
			            "easeType", easeType,
			            "time", tweenTime,
			            "oncompletetarget", gameObject,
			            "oncomplete", "End_PositionFrom"
		            )
	            );
            }
            else {
                iTween.MoveFrom( gameObject, 
		            iTween.Hash(
			            "x", positionFrom.x,
			            "y", positionFrom.y,
			            "z", positionFrom.z,
			            "easeType", easeType,
			            "time", tweenTime,
			            "oncompletetarget", gameObject,
			            "oncomplete", "End_PositionFrom"
		            )
	            );
            }

            // The colour is set to colorFrom before the tween starts, so the old colour never
            // shows. Renderer.material gives this object its own material instance, leaving the
            // shared one as it is.
            if( useColorTweenAtStart && _renderer != null ) {
				_renderer.material.SetColor( colorParameterName, colorFrom );
                iTween.ValueTo( gameObject,
                    iTween.Hash(
                        "from", colorFrom,
                        "to", colorTo,
                        "time", colorTweenTime,
                        "onupdatetarget", gameObject,
                        "onupdate", "Update_ColorTween"
                    )
                );
            }
        }

        [SkipRename]
        private void Update_ColorTween( Color color ) {
            if( _renderer != null ) {
                _renderer.material.SetColor( colorParameterName, color );
            }
        }

        void Start() {
        }
        void OnEnable() {
            // Runs on every enable, so enabling again mid-tween takes the partly moved position as
            // the new start.
            if( autoPlay ) {
                if( autoPlayAfter != 0 )
                { Invoke( "PlayFromCurrentPosition", autoPlayAfter ); }
                else
                { PlayFromCurrentPosition(); }
            }
        }
        [SkipRename]
        public void PlayFromCurrentPosition() {
            Cache_CurrentStartPosition();
            Play();
        }
        [SkipRename]
        public void End_PositionFrom() {
            // Play restarts the colour tween too, so the fade repeats on every loop.
            if( loop ) { 
                if( isFromLocalPosition ) {
                    _transform.localPosition = _startPosition;
                }
                else {
                    _transform.position = _startPosition;
                }
                Play();
            }
        }
        public void Cache_CurrentStartPosition() {
            if( isFromLocalPosition ) {
                _startPosition = _transform.localPosition;
            }
            else {
                _startPosition = _transform.position;
            }
        }

		void OnDestroy()
		{
            // Stops any iTween tweens still running on this object.
            iTween.Stop( gameObject );
		}
	}
}
