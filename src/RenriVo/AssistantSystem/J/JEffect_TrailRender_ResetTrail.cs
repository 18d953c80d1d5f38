/*
 * Clears a child trail when the object is re-enabled by setting its trail time to zero for one
 * frame and then restoring it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace RenriVo.AssistantSystem.J
{
	public class JEffect_TrailRender_ResetTrail:MonoBehaviour
	{
		private TrailRenderer _trailRenderer;  
		private float _oldTrailTime = 0;  
		
		void Awake(){  
			_trailRenderer = GetComponentInChildren<TrailRenderer>();  
		}  
		
		void OnEnable(){  
			if(_trailRenderer){  
				_oldTrailTime = _trailRenderer.time;  					
				_trailRenderer.time = 0;  
				StartCoroutine(RevertToOldTrailTime());  
			}  
		}  
		
		/// <summary>
		/// Also restores the time here, because disabling stops the coroutine before it can run.
		/// </summary>
		void OnDisable(){  
			_trailRenderer.time = _oldTrailTime;  
		}  
		
		IEnumerator RevertToOldTrailTime(){  
			yield return null;
			_trailRenderer.time = _oldTrailTime;  
		}  

	}
}
