/*
 * Moves the object through the positions of the path transforms with iTween, turning it to face
 * along the path. Start plays at once or after autoPlayAfter seconds. With loop, each finished run
 * snaps back to the cached local position and plays again.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace RenriVo.AssistantSystem.JTransform {
	// 경로주파
	public class JTransform_Path : MonoBehaviour
	{
        public Transform[] path;
        public float autoPlayAfter = 0;
        public iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
        public float tweenTime = 5;
        public bool autoPlay = true;
        public bool loop = true;
        private Vector3 _localPosition;

		void OnDrawGizmos(){
            iTween.DrawPath(path);
        }

        public void Play() {
            // The duration is taken from tweenTime.
            iTween.MoveTo(gameObject, 
                iTween.Hash(
                    "path", path,
                    "time", tweenTime,
                    "orienttopath", true,
                    "looktime", .6,
                    "easetype", easeType,
					"oncomplete", "End_Path"));
        }

	    // Use this for initialization
		void Start () {
            _localPosition = transform.localPosition;

            if (autoPlay)
            {
                // With no delay, play starts straight away. A delay calls PlayFromCurrentPosition
                // by name, which caches the position at that later moment.
                if (autoPlayAfter != 0)
                { Invoke("PlayFromCurrentPosition", autoPlayAfter); }
                else
                { Play(); }
            }
		}
        [SkipRename]
        public void PlayFromCurrentPosition() {
            _localPosition = transform.localPosition;
            Play();
        }
        [SkipRename]
        public void End_Path() {
			// iTween calls this by name at completion; without loop the object stays at the path's
			// end.
			if( loop ) {
            	transform.localPosition = _localPosition;
            	Play();
			}
        }
	}
}
