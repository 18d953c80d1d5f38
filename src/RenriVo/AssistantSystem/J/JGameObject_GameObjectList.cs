/*
 * Turns an inspector array of name and GameObject pairs into a new lookup dictionary on each
 * GetDictionary call.
 */
using UnityEngine;
using RenriVo.Manager;
using System;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J
{
	public class JGameObject_GameObjectList : MonoBehaviour
	{
		[Serializable]
		public class CGameObject
		{
			public string name;
			public GameObject go;
		}
		
		public CGameObject[] gameObjectList;
		
		public Dictionary<string, GameObject> GetDictionary ()
		{
			Dictionary<string, GameObject> dic = new Dictionary<string, GameObject> ();
			foreach (CGameObject goItem in gameObjectList) {
				// A repeated name makes Add throw ArgumentException.
				dic.Add (goItem.name, goItem.go);
			}
			
			return dic;
		}
	}
}
