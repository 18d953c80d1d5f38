/*
 * Moves the object along the path transforms with iTween over tweenTime seconds, facing along the
 * path. On completion iTween calls End_Path by name, which jumps back to the saved local position
 * and replays when loop is set. Start saves that position and plays at once, or after
 * autoPlayAfter seconds through PlayFromCurrentPosition, which saves it again first.
 */
using UnityEngine;


public class JTransform_Path : MonoBehaviour {

	public iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
	public Transform[] path; 
	public float tweenTime = 5;
	public bool autoPlay=true;
	public bool loop=true;
	public float autoPlayAfter = 0f;

	private Vector3 _localPosition;
	
	void OnDrawGizmos()
	{
		iTween.DrawPath(path);
	}
	
	public void  Play ()
	{
			// The tween length is taken from tweenTime.
			iTween.MoveTo(gameObject, iTween.Hash(
				"path", path,
				"time", tweenTime,
				"orienttopath", true,
				"looktime", .6,
				"easetype",easeType,
				"oncomplete","End_Path"));
		
	}
	
	// Use this for initialization
	void  Start ()
	{
		_localPosition = this.transform.localPosition;
		if (autoPlay)
        {
			if(autoPlayAfter != 0)
			{
				// Invoke finds the method by name, so renaming PlayFromCurrentPosition breaks the
				// delayed start.
				this.Invoke("PlayFromCurrentPosition", autoPlayAfter);
			}else{
				Play();
			}
        }
			
	}

	public void PlayFromCurrentPosition()
	{
		_localPosition = this.transform.localPosition;
		Play();
	}
	
	public void End_Path()
	{
		if (loop)
		{
			this.transform.localPosition = _localPosition;
			this.Play();
		}
	}

}
