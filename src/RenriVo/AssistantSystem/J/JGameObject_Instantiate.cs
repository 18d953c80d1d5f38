/*
 * Clones each listed prefab at this object's position and rotation whenever it is enabled, and
 * destroys those clones when it is disabled, so every enable gives fresh copies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J
{
	public class JGameObject_Instantiate:MonoBehaviour
	{
		[Serializable]
		public class CGameObject
		{
			public GameObject go;
			
			[NonSerialized]
			public GameObject instantiatedGo;
			
			public bool instantiatedAsChild = false;
		}
		public List<CGameObject> gameObjectList;
		
		void OnEnable ()
		{
			foreach (CGameObject goItem in gameObjectList) {
				goItem.instantiatedGo = Instantiate (goItem.go, transform.position, transform.rotation) as GameObject;
				if (goItem.instantiatedAsChild) {
					// Parenting after creation keeps the clone's world pose.
					goItem.instantiatedGo.transform.parent = transform;
				}
			}
		}

		void OnDisable ()
		{
			foreach (CGameObject goItem in gameObjectList) {
				if (goItem.instantiatedGo) {
					Destroy (goItem.instantiatedGo);
				}
			}
		}
	}
}
