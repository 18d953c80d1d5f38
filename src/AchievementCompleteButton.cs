/*
 * Raises two subscriber events from Process: first a state change that is always passed false,
 * then an arrange call. Disabling the object removes every subscriber, so listeners must subscribe
 * again after it is re-enabled.
 */
using UnityEngine;

public class AchievementCompleteButton : MonoBehaviour {
	public delegate void ChangeStateDelegate(bool boolen);
	public event ChangeStateDelegate ChangeStateHandler;

	public delegate void ArrangeDelegate();
	public event ArrangeDelegate ArrangeHandler;

	void OnDisable(){
		if(ChangeStateHandler != null){
			foreach(ChangeStateDelegate d in ChangeStateHandler.GetInvocationList()){
				this.ChangeStateHandler -= d;
			}
		}

		if(ArrangeHandler != null){
			foreach(ArrangeDelegate d in this.ArrangeHandler.GetInvocationList()){
				this.ArrangeHandler -= d;
			}
		}
	}

	void Process(){
		if(ChangeStateHandler != null){
			ChangeStateHandler(false);
		}

		if(ArrangeHandler != null){
			ArrangeHandler();
		}
	}
}
