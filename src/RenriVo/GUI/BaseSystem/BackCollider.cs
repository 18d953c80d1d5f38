/*
 * Raises backColliderHandler when the back collider is clicked, and only if a handler is
 * subscribed reactivates a hidden quarter-map camera parent.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
	public class BackCollider : MonoBehaviour
	{
		public delegate void OnClickBackColliderDelegate();
		public event OnClickBackColliderDelegate backColliderHandler;

		private void OnClickBackCollider()
		{
			if (backColliderHandler != null)
			{
				backColliderHandler();
				if (Controller.Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf == false)
					Controller.Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive(true);
			}
		}
	}
}
