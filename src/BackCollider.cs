/*
 * On a click with a subscriber, runs the handler, then reactivates the quarter map camera parent
 * if it is inactive; without a subscriber nothing happens.
 */
using UnityEngine;

public class BackCollider : MonoBehaviour {
	public delegate void OnClickBackColliderDelegate();
	public event OnClickBackColliderDelegate backColliderHandler;
	
	void OnClickBackCollider () {
		if(backColliderHandler != null) {
			backColliderHandler();
			if(Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf == false) {
				Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive(true);
			}
		}
	}
}
