/*
 * Sends a named message to a target GameObject once, `interval` seconds after Send is called. Send
 * runs on enable when playAutomatically is set, or can be called directly. StopActivatedCoroutines
 * cancels a pending send and then runs an optional callback.
 */
using UnityEngine;

namespace Player.Component.Utilities;

public class CallbackInterval : MonoBehaviour {

	public GameObject target;
	public string functionName;
	public bool playAutomatically;
	public float interval = 1.0f;
	
	public delegate void DelegateCallBack();
	
	void OnEnable () {
		if(playAutomatically) {
			Send ();
		}
	}
	void OnDisable () {
		StopAllCoroutines();
	}
	public void Send() {
		// Invoke schedules a single call, so each Send produces at most one message.
		Invoke("SendInterval",interval);
	}
	
	private void SendInterval(){
		// Skips the message while the target is missing or inactive, and DontRequireReceiver lets
		// a target without that method pass silently.
		if(target != null && target.activeSelf) {
			target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void StopActivatedCoroutines(DelegateCallBack callback)
	{
		CancelInvoke("SendInterval");
		
		if(callback != null)
		{
			callback();
		}
	}
}
