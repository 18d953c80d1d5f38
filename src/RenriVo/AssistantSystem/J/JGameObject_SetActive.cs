/*
 * Sets each listed GameObject active or inactive once its delay has passed, measured from Start in
 * scaled or unscaled time. Each entry is applied only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
	public class JGameObject_SetActive : MonoBehaviour
	{
		[Serializable]
		public class CGameObject
		{
			public GameObject go;
			//在哪個時間點會被作動
			public float delayTime = 0;
			[NonSerialized]
			public bool isFired = false;
            public bool active = true;
		}

		//是否要受TimeScale影響，預設是false也就是會受影響
		public bool ignoreTimeScale = false;
		public List<CGameObject> gameObjectList;

		private float _startTime;
		/// <summary>
		/// Number of entries already applied. Update does nothing once this equals the list count.
		/// </summary>
		private int _firedCount;

		// Use this for initialization
		void Start ()
		{
			//即時時間
			if (ignoreTimeScale) {
				_startTime = Time.realtimeSinceStartup;
			}else{
				// Start runs only once per component, so disabling and re-enabling does not
				// restart the timings.
				_startTime = Time.time;
			}
			_firedCount = 0;
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (_firedCount == gameObjectList.Count) {
				return;
			}
            //即時時間
            float takenTime;
            if(ignoreTimeScale)
            {
                takenTime = Time.realtimeSinceStartup - _startTime;
            }
            else
            {
                takenTime = Time.time - _startTime;
            }

			foreach (CGameObject goItem in gameObjectList) {
				// A delay of 0 fires on the first Update. For example, delays of 0, 0.5 and 2
				// switch their objects in that order over two seconds.
				if (!goItem.isFired && takenTime >= goItem.delayTime) {
					goItem.isFired = true;
					_firedCount++;

					goItem.go.SetActive (goItem.active);
				}
			}
		}

		//在編輯器裏面藉由[SendMessage]來
		public void SetActive_True (GameObject go)
		{
			// Both SetActive methods ignore a missing or destroyed object.
			if (go) {
				go.SetActive (true);
			}
		}


		public void SetActive_False (GameObject go)
		{
			if (go) {
				go.SetActive (false);
			}
		}
	}
}
