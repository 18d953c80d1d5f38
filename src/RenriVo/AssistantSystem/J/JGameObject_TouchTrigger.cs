/*
 * When a touch or left click is released over this object's own collider, fires each configured
 * Animator trigger and sends each configured message. The release is checked every frame. The ray
 * is cast from a camera found by tag or, when no tag is given, from the main camera, and the
 * camera is looked up again on every release.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J
{
	public class JGameObject_TouchTrigger : MonoBehaviour
	{
		[Serializable]
		public class TouchTriggerItem
		{
			public Animator animator;
			public string triggerName;

			public GameObject targetGameObject;
			public string fuctionName;
		}

		//是否要用RayCast，不填就是MainCamera，Tag來自Unity內定義不可亂用
		public string cameraTagName = "";
		//觸控完後是否要關閉Collider
		public bool disableColliderWhenTouch = false;

		public List<TouchTriggerItem> touchTriggers;

		void Update ()
		{
			// Android and iOS check every touch that ended this frame. Other platforms use a left
			// mouse button released, and not also pressed, in this frame.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				if (Input.touchCount > 0) {
					for (int index = 0; index < Input.touches.Length; index++) {
						Touch touch = Input.touches[index];
						if (touch.phase == TouchPhase.Ended) {
							OnTouchEnd(touch.position);
						}
					}
				}
			} else {
				if (!Input.GetMouseButtonDown(0) && Input.GetMouseButtonUp(0)) {
					OnTouchEnd(Input.mousePosition);
				}
			}
		}

		void OnTouchEnd(Vector2 screenPos) {
			Camera castCamera;
			if (!string.IsNullOrEmpty (cameraTagName)) {
				GameObject cameraObject = GameObject.FindGameObjectWithTag(cameraTagName);
				castCamera = cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
			} else {
				castCamera = Camera.main;
			}
			if (castCamera == null) {
				return;
			}

			Ray touchRay = castCamera.ScreenPointToRay(screenPos);
			RaycastHit hit;
			// Uses the nearest hit on any layer, and only a collider on this exact GameObject
			// counts, not one on a child.
			if (Physics.Raycast(touchRay, out hit) && hit.collider.gameObject.Equals(gameObject)) {

				for (int index = 0; index < touchTriggers.Count; index++)
				{
					if (touchTriggers[index].animator != null && !string.IsNullOrEmpty(touchTriggers[index].triggerName)) {
						touchTriggers[index].animator.SetTrigger(touchTriggers[index].triggerName);
					}
					if (touchTriggers[index].targetGameObject != null & !string.IsNullOrEmpty(touchTriggers[index].fuctionName)) {
						// SendMessage with its default options logs an error when no component on
						// the target has that method.
						touchTriggers[index].targetGameObject.SendMessage (touchTriggers[index].fuctionName);
					}

				}

				if (disableColliderWhenTouch) {
					// Disables the first Collider, so later releases no longer hit this object.
					GetComponent<Collider>().enabled = false;
				}
			}
		}
	}
}
