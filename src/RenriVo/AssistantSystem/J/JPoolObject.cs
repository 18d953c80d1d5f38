/*
 * Marks a pooled copy with its pool name and spawned state; JPool calls OnSpawn and OnDespawn to
 * activate or deactivate it and raise the events, and Despawn sends the copy back through
 * JPool.instance, optionally after a delay.
 */
using UnityEngine;
using System;
using System.Collections;

namespace RenriVo.AssistantSystem.J
{
	public class JPoolObject : MonoBehaviour
	{
		public EventHandler Spawned;
		public EventHandler Despawned;
		public bool isSpawned;

		public string poolName = string.Empty;
		//true while a delayed return to the pool is pending
		private bool _hasDespawnTimer = false;

		#region Public Functions

		public void OnSpawn()
		{
            if(isSpawned) { return; }
			isSpawned = true;
			gameObject.SetActive(true);
			if (Spawned != null) Spawned(this, null);
		}
		public void OnDespawn()
		{
            if(!isSpawned) { return; }
			isSpawned = false;
			_hasDespawnTimer = false;
			// Cancels a pending delayed Despawn so it cannot fire after the copy is reused.
			StopAllCoroutines();
			gameObject.SetActive(false);
			if (Despawned != null) Despawned(this, null);
		}

		public void Despawn()
		{
			JPool.instance.Despawn(this.gameObject);
		}
		//animation or particle will stop after delayTime
		public void Despawn(float delayTime)
		{
			if (!isSpawned) return;
			// Only one delayed return runs at a time; later calls are ignored until OnDespawn
			// resets the flag.
			if (!_hasDespawnTimer) StartCoroutine(CRDespawnAfterSeconds(delayTime));
		}
		//return pool after timer
		private IEnumerator CRDespawnAfterSeconds(float delayTime)
		{
			_hasDespawnTimer = true;
			yield return new WaitForSeconds(delayTime);
			JPool.instance.Despawn(this.gameObject);
		}
		
		#endregion Public Functions
	}
}
