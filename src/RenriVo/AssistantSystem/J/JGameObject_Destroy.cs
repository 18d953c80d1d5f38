/*
 * Destroys its GameObject after an optional start delay, during which the object is hidden. With
 * autoPlay set, Awake starts this using the inspector values.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
	public class JGameObject_Destroy:MonoBehaviour
	{
		public float startDelay = 0;
		public float lifeTime = 0;
		public bool autoPlay = false;

		void Awake ()
		{
			if (!autoPlay)
				return;
			Init(startDelay, lifeTime);
		}

		[Beebyte.Obfuscator.SkipRename]
		void StartDelay ()
		{
			gameObject.SetActive (true);
			if (lifeTime != 0) {
				Destroy (gameObject, lifeTime);
			}
		}

		public void Init (float p_StartDelay, float p_lifeTime)
		{
			startDelay = p_StartDelay;
			lifeTime = p_lifeTime;
			
			// With a delay, the lifetime counts from when the object reappears, so Init(1, 2)
			// removes it 3 s after the call. A zero lifetime never destroys it.
			if (p_StartDelay != 0) {
				gameObject.SetActive (false);
				// Invoke looks StartDelay up by its name string.
				Invoke ("StartDelay", p_StartDelay);
			}else if(lifeTime != 0){
				Destroy (gameObject, lifeTime);
			}
		}
	}
	
}
