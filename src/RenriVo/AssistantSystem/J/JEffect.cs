/*
 * Keeps a named catalogue of visual effects set up in the inspector and plays them by name at a
 * position. Each effect is either spawned from a JPool pool or instantiated from a loaded
 * resource. Awake builds the name lookup and creates the pools, so Play, Allocate and the cull
 * methods only find names registered there. OnDestroy deletes only the pools this component
 * created and destroys the non-pooled instances it spawned. The static instance is the last
 * JEffect to wake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;

namespace RenriVo.AssistantSystem.J
{
	public class JEffectClassTypeAttribute : PropertyAttribute
	{
	}
	
	public class JEffect : MonoBehaviour
	{
		/// <summary>
		/// One inspector entry. Its pool name is jPoolName when that is non-empty and otherwise
		/// name, and every method derives it the same way.
		/// </summary>
		[Serializable]
		public class Effect
		{
			public string name = string.Empty;
			[GameObjectWeakRef]
			public string goEffectRes = string.Empty;
			/// <summary>
			/// Multiplied component-wise with the scale passed to Play, e.g. a caller scale of
			/// (2,2,2) times (0.5,1,1) gives (1,2,2).
			/// </summary>
			public Vector3 scale = new Vector3 (1.0f, 1.0f, 1.0f);
			public bool isJPool = false;
			public string jPoolName = string.Empty;
			/// <summary>
			/// Set only when CreatePool returned a list, and OnDestroy deletes the pool and removes
			/// the resource only in that case.
			/// </summary>
			[HideInInspector]
			public bool isPoolCreatedByMe = false;
			public int initialPoolCount = 0;
			/// <summary>
			/// Above zero, each played object is despawned or destroyed after this many seconds.
			/// Zero or less leaves it alive.
			/// </summary>
			public float lifeTime = 0.0f;
			/// <summary>
			/// False for an entry whose name was already registered, so OnDestroy skips it.
			/// </summary>
			[HideInInspector]
			public bool isInit = false;
		}
		public List<JEffect.Effect> listEffects;
		Dictionary<string, JEffect.Effect> _dicEffect = new Dictionary<string, JEffect.Effect>();
		
		/// <summary>
		/// Non-pooled instances, destroyed in OnDestroy. Entries stay in the list after their
		/// lifetime has destroyed them.
		/// </summary>
		public List<GameObject> instanciatedEffects = new List<GameObject>();

		bool _isInit = false;

		//Singleton instance
		public static JEffect instance;

		// Use this for initialization
		void Awake ()
		{
			bool isLifeTimeZero = true;
			instance = this;
			
			instanciatedEffects = new List<GameObject> ();
			foreach (JEffect.Effect effect in listEffects) {
				// Only the first entry with a given name is registered, and later duplicates are
				// skipped.
				if (_dicEffect.ContainsKey (effect.name)) {
					effect.isInit = false;
					continue;
				}
				_dicEffect.Add (effect.name, effect);
				if (effect.isJPool) {
					// The pool is created under the effect name when jPoolName is empty.
					string poolName = string.IsNullOrEmpty (effect.jPoolName) ? effect.name : effect.jPoolName;
					// If loading fails no pool is made, but the entry is still registered and
					// marked initialised.
					GameObject objInPool = ResourceManager.instance.LoadResource<GameObject> (effect.goEffectRes);
					if (objInPool != null) {
						// True when lifeTime is zero or less, and passed on to CreatePool.
						isLifeTimeZero = effect.lifeTime > 0 ? false : true;
						var listPool = JPool.instance.CreatePool (objInPool, poolName, effect.initialPoolCount, isLifeTimeZero, false);
						if (listPool != null) {
							effect.isPoolCreatedByMe = true;
						}
					}
				}
				effect.isInit = true;
			}
			_isInit = true;
		}

		/// <summary>
		/// Returns null for an empty or unregistered name. Otherwise it returns the spawned or
		/// instantiated object, which can itself be null.
		/// </summary>
		public GameObject Play (string name, Vector3 position, Quaternion rotation, Vector3 scale)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			
			if (_dicEffect.TryGetValue (name, out JEffect.Effect recordEffect)) {
				GameObject go;
				if (recordEffect.isJPool) {
					// The pool receives the component-wise product of the caller's scale and the
					// entry's scale.
					go = JPool.instance.Spawn (string.IsNullOrEmpty (recordEffect.jPoolName) ? recordEffect.name : recordEffect.jPoolName, position, rotation, Vector3.Scale (scale, recordEffect.scale));
					if (go != null && recordEffect.lifeTime > 0.0f) {
						// A spawned object is expected to carry a JPoolObject.
						go.GetComponent<JPoolObject> ().Despawn (recordEffect.lifeTime);
					}
				} else {
					GameObject resouceForGo = ResourceManager.instance.LoadResource<GameObject> (recordEffect.goEffectRes);
					go = Instantiate (resouceForGo, position, rotation) as GameObject;
					if (go != null) {
						go.transform.localScale = Vector3.Scale (scale, recordEffect.scale);
						if (recordEffect.lifeTime > 0.0f) {
							JGameObject_Destroy jDestroy = go.AddComponent<JGameObject_Destroy> ();
							// With a start delay of zero, Init schedules Destroy after lifeTime
							// seconds.
							jDestroy.Init (0.0f, recordEffect.lifeTime);
						}
						instanciatedEffects.Add (go);
					}
				}
				return go;
			}
			return null;
		}
	
		/// <summary>
		/// Pre-fills the pool of a pooled effect. Unknown names and non-pooled effects are ignored.
		/// </summary>
		public void Allocate (string p_name, int count)
		{
			if (_dicEffect.TryGetValue (p_name, out JEffect.Effect recordEffect)) {
				if (recordEffect.isJPool) {
					JPool.instance.Allocate (string.IsNullOrEmpty (recordEffect.jPoolName) ? recordEffect.name : recordEffect.jPoolName, count);
				}
			}
		}
	
		public void EnableUpdateCull (string strName, bool bIsEnable)
		{
			if (!_dicEffect.TryGetValue (strName, out JEffect.Effect effectRecord))
				return;
			if (!effectRecord.isJPool)
				return;
			JPool.instance.EnableUpdateCull (string.IsNullOrEmpty (effectRecord.jPoolName) ? effectRecord.name : effectRecord.jPoolName, bIsEnable);
			
		}
	
		public void EnableAllEffectUpdateCull (bool bIsEnable)
		{
			// Walks the inspector list rather than the lookup, so entries with duplicate names
			// call the pool again.
			foreach (JEffect.Effect effectRecord in listEffects) {
				if (!effectRecord.isJPool) 
					continue;
				JPool.instance.EnableUpdateCull (string.IsNullOrEmpty (effectRecord.jPoolName) ? effectRecord.name : effectRecord.jPoolName, bIsEnable);
			}
		}

		/// <summary>
		/// Counts the active MonoBehaviours in loaded scenes that are instances of type, subclasses
		/// included.
		/// </summary>
		int GetObjectsCount (Type type)
		{
			int count = 0;
			UnityEngine.Object[] array = FindObjectsOfType(typeof(MonoBehaviour));
			for (int i = 0; i < array.Length; i++)
			{
				if (type.IsInstanceOfType(array[i]))
				{
					count += 1;
				}
			}
			return count;
		}

		void OnDestroy ()
		{
			// Without a finished Awake nothing was registered, so there is nothing to release.
			if (!_isInit)
				return;
			
			foreach (JEffect.Effect effectRecord in listEffects) {
				if (!effectRecord.isInit)
					continue;
				_dicEffect.Remove (effectRecord.name);
				if (effectRecord.isJPool && effectRecord.isPoolCreatedByMe) { 
					if (JPool.instance != null) {
						JPool.instance.DeletePool (string.IsNullOrEmpty (effectRecord.jPoolName) ? effectRecord.name : effectRecord.jPoolName);
						ResourceManager.instance.RemoveResource<GameObject>(effectRecord.goEffectRes);
					}
				}
			}
			
			foreach (GameObject effect in instanciatedEffects) {
				RenriVoUtility.DestroyImmediate(effect);
			}
			
			_dicEffect = null;
			listEffects = null;
			instanciatedEffects = null;
			// Clears the static only if no newer JEffect has replaced it.
			if (instance == this)
				instance = null;
		}
	}
}
