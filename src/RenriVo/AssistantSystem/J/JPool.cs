/*
 * Keeps named pools of inactive GameObject copies so they can be reused instead of being
 * instantiated and destroyed each time. A scene component registers itself as JPool.instance, maps
 * each pool name to a Pool, and once a second asks every pool to cull its surplus. Each Pool
 * clones its prefab and tags each copy with a JPoolObject carrying the pool name. It parks the
 * copy inactive under ResourceManager's pool parent and hands copies out from a stack. Spawn
 * places and activates a copy, and Despawn deactivates it and pushes it back, with the tagged pool
 * name routing each object to its own pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using RenriVo.Manager;
using RenriVo.AssistantSystem.HsTools;

namespace RenriVo.AssistantSystem.J
{
    public class JPool : MonoBehaviour
    {
        /// <summary>
        /// Holds one prefab's copies: _listPool keeps every copy ever allocated and is what Clear
        /// destroys, while _stackPool holds only the idle copies ready to hand out.
        /// </summary>
        public class Pool : HsDisposable
        {
            /// <summary>
            /// Private so pools are only made through CreatePool, which also builds both
            /// collections.
            /// </summary>
            private Pool() {}

            public string poolName = string.Empty;
            public GameObject goJPoolObject;

            /// <summary>
            /// Copies added per growth step when Pop finds the stack empty; these are not added to
            /// cullAbove, so UpdateCull can destroy them again later.
            /// </summary>
            public int allocateCountWhenPoolIsEmpty = 1;
            private Stack<GameObject> _stackPool;
            private List<GameObject> _listPool;
            public Stack<GameObject> StackPool
            {
                get
                {
                    return _stackPool;
                }
            }
            public List<GameObject> ListPool
            {
                get
                {
                    return _listPool;
                }
            }
            
            /// <summary>
            /// Governs two things: whether UpdateCull trims the idle stack, and whether Pop grows
            /// an empty pool instead of returning null.
            /// </summary>
            public bool cull = true;
            /// <summary>
            /// Number of idle copies UpdateCull keeps; it rises with each Allocate called with
            /// raiseMinSize, so the initial count and explicit allocations are kept through
            /// culling.
            /// </summary>
            public int cullAbove;
            public float cullDelay = 10;
            /// <summary>
            /// Starts at float.MinValue so the first check in UpdateCull is not held back by
            /// cullDelay; adding a few seconds to a float that large in magnitude leaves it
            /// unchanged.
            /// </summary>
            private float _timeOfLastCull = float.MinValue;
            
            #region Implementation of HsDisposable
            /// <summary>
            /// Only a user dispose clears the pool; with bUserDispose false nothing is released
            /// here.
            /// </summary>
            protected override void Release(bool bUserDispose)
            {
                if(bUserDispose)
                {
                    Clear();
                    return;
                }
            }
            #endregion

            public static Pool CreatePool(GameObject goPooling, string poolName, int initialCount, bool bIsCull=true)
            {
                // Returns null for a null prefab or an empty name.
                if(goPooling == null || string.IsNullOrEmpty(poolName)) { return null; }
                Pool newPool = new Pool();
                newPool.poolName   = poolName;
                newPool.goJPoolObject = goPooling;
                newPool.cull       = bIsCull;
                newPool._stackPool = new Stack<GameObject>();
                newPool._listPool  = new List<GameObject>();
                // raiseMinSize true makes cullAbove equal initialCount, so the starting copies
                // survive culling.
                newPool.Allocate(initialCount, true);
                return newPool;
            }

            /// <summary>
            /// Returns false only when the prefab has been cleared. A count of zero or less adds no
            /// copies but still returns true, and with raiseMinSize it still adds that count to
            /// cullAbove.
            /// </summary>
            public bool Allocate(int count, bool raiseMinSize)
            {
                if(goJPoolObject == null) { return false; }
                for(int i=0; i<count; i++)
                {
                    GameObject goAllocated    = GameObject.Instantiate(goJPoolObject) as GameObject;
                    //check JPoolObject
                    JPoolObject poolObject = goAllocated.GetComponent<JPoolObject>();
                    // Prefabs without a JPoolObject get one, so every copy can carry its pool name
                    // back through Despawn.
                    if(poolObject == null) poolObject = goAllocated.AddComponent<JPoolObject>(); //for safety coding
                    poolObject.poolName    = poolName;
                    
                    // Copies are deactivated before being reparented and stay inactive until Spawn
                    // calls OnSpawn; ResourceManager.instance must exist whenever copies are
                    // allocated.
                    goAllocated.SetActive(false);
                    goAllocated.transform.parent = ResourceManager.instance.poolObjectsParent;
                    _stackPool.Push(goAllocated);
                    _listPool.Add(goAllocated);
                }
                if(raiseMinSize)
                    cullAbove += count;
                return true;
            }
            /// <summary>
            /// Leaves _listPool untouched, so a handed-out copy is still tracked there and is
            /// destroyed by Clear even while in use. With an empty stack and cull on, it allocates
            /// allocateCountWhenPoolIsEmpty more copies and retries; with the default of 1, one
            /// copy is made and returned at once.
            /// </summary>
            public GameObject Pop()
            {
                if(_stackPool.Count > 0)
                { 
                    return _stackPool.Pop();
                }
                else if(cull)
                {
                    bool bResult = this.Allocate(this.allocateCountWhenPoolIsEmpty, false);
                    return bResult ? Pop() : null;
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// Adds without any check; Despawn is the path that verifies the pool name and
            /// deactivates first.
            /// </summary>
            public void Push(GameObject go)
            {
                _stackPool.Push(go);
            }
            /// <summary>
            /// Destroys idle copies above cullAbove, at most once per cullDelay seconds. E.g.
            /// cullAbove 5 and 8 idle copies: the loop runs for i = 5, 6, 7 and pops 3, leaving 5.
            /// Destroyed copies stay as entries in _listPool; Clear skips them because destroyed
            /// Unity objects compare equal to null.
            /// </summary>
            public void UpdateCull()
            {
                if(cull)
                {
                    if(_stackPool == null || _stackPool.Count <= cullAbove){return;}
                    if(Time.time <= _timeOfLastCull + cullDelay){return;}
                    int nMax = _stackPool.Count;
                    for(int i=cullAbove; i<nMax; i++)
                    {
                        GameObject go = _stackPool.Pop();
                        if(go != null)
                        {
                            GameObject.Destroy(go); go = null;
                        }
                    }
                    _timeOfLastCull = Time.time;
                }
            }
            /// <summary>
            /// Acts only when count equals the number of copies ever allocated, culled ones
            /// included; e.g. with 10 allocated, Delete(10) clears the pool and Delete(3) does
            /// nothing.
            /// </summary>
            public void Delete(int count)
            {
                if(_listPool.Count == count)
                {
                    Clear();
                }
            }
            /// <summary>
            /// Destroys every allocated copy, spawned or idle, then drains what is left on the
            /// stack and drops the prefab, after which Allocate returns false and Pop returns null.
            /// </summary>
            public void Clear()
            {
                if(_listPool != null && _listPool.Count > 0)
                {
                    for(int i=0; i<_listPool.Count; i++)
                    {
                        if(_listPool[i] != null)
                        {
                            GameObject.Destroy(_listPool[i]);
                            _listPool[i] = null;
                        }
                    }
                    _listPool.Clear();
                }
                if(_stackPool != null && _stackPool.Count > 0)
                {
                    while(_stackPool.Count > 0)
                    {
                        GameObject go = _stackPool.Pop();
                        if(go != null)
                        {
                            GameObject.Destroy(go); go = null;
                        }
                    }
                    _stackPool.Clear();
                }
                goJPoolObject = null;
            }
            
            /// <summary>
            /// The transform is set before OnSpawn activates the copy, so it first appears at the
            /// new pose. GetComponentsInChildren needs true because the copy is still inactive; the
            /// search includes the root itself.
            /// </summary>
            public GameObject Spawn(Vector3 position, Quaternion rotation, Vector3 scale)
            {
                GameObject go = this.Pop();
                if(go != null)
                {
                    go.transform.position = position;
                    go.transform.rotation = rotation;
                    go.transform.localScale = scale;
                    //Init the variables of the JPoolObject
                    go.GetComponentsInChildren<JPoolObject>(true)[0].OnSpawn();
                }
                return go;
            }
            /// <summary>
            /// Ignores objects without a JPoolObject or tagged for another pool; otherwise
            /// OnDespawn deactivates the copy and raises Despawned before it goes back on the
            /// stack.
            /// </summary>
            public void Despawn(GameObject goPushToPool)
            {
                //check JPoolObject
                JPoolObject poolObject = goPushToPool.GetComponent<JPoolObject>();
                if(poolObject == null || poolObject.poolName != poolName) //for safety coding
                { 
                    return;
                }

                poolObject.OnDespawn();
                this.Push(goPushToPool);
            }
        }
        
        /// <summary>
        /// Seconds between passes of the cull coroutine; each pool still applies its own cullDelay.
        /// </summary>
        private const float UPDATE_CULL_INTERVAL = 1f;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; JPoolObject.Despawn reaches the pools through it.
        /// </summary>
        public static JPool instance;

        private Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();
        public Dictionary<string, Pool> Pools
        {
            get
            {
                return this._pools;
            }
        }

        #region Unity functions

        void Awake()
        {
            JPool.instance = this;
        }
        void Start()
        {
            //Cullling current pools
            StartCoroutine(UpdateCull());
        }
        /// <summary>
        /// Disposes every pool first, which destroys all pooled copies, including those currently
        /// spawned.
        /// </summary>
        void OnDestroy()
        {
            ClearAll();
            JPool.instance = null;
        }

        #endregion

        /// <summary>
        /// Never ends on its own; each pass gives every pool a chance to cull, and Pool.UpdateCull
        /// itself decides whether cull is on and the delay has passed.
        /// </summary>
        private IEnumerator UpdateCull()
        {
            while(true)
            {
                yield return new WaitForSeconds(UPDATE_CULL_INTERVAL);
                foreach(Pool pool in _pools.Values)
                {
                    pool.UpdateCull();
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// With isAdditionalAllocate, an existing pool grows and is returned; otherwise a duplicate
        /// name returns null. A null from Pool.CreatePool is returned without being stored.
        /// </summary>
        public Pool CreatePool(GameObject goPooling, string poolName, int initialCount, bool bIsCull=true, bool isAdditionalAllocate=false)
        {
            if(isAdditionalAllocate)
            {
                if(_pools.ContainsKey(poolName))
                {
                    Pool pool = _pools[poolName];
                    // For an existing pool, goPooling and bIsCull are ignored; the new copies come
                    // from the pool's own prefab and raise its cullAbove.
                    pool.Allocate(initialCount, true);
                    return pool;
                }
                else
                {
                    Pool pool = Pool.CreatePool(goPooling, poolName, initialCount, bIsCull);
                    if(pool != null) { _pools.Add(poolName, pool); }
                    return pool;
                }
            }
            else
            {
                if(_pools.ContainsKey(poolName))
                {
                    return null;
                }
                else
                {
                    Pool pool = Pool.CreatePool(goPooling, poolName, initialCount, bIsCull);
                    if(pool != null) { _pools.Add(poolName, pool); }
                    return pool;
                }
            }
        }
        /// <summary>
        /// Disposes the pool, destroying all its copies, then removes the entry; an unknown name
        /// does nothing.
        /// </summary>
        public void DeletePool(string poolName)
        {
            if(_pools.ContainsKey(poolName))
            {
                if(_pools[poolName] != null) { _pools[poolName].Dispose(); _pools[poolName] = null; }
                _pools.Remove(poolName);
            }
        }
        /// <summary>
        /// Removes the pool only when count matches every copy it has allocated (see Pool.Delete);
        /// any other positive count leaves both pool and entry in place. An entry holding null is
        /// removed outright.
        /// </summary>
        public void DeletePool(string poolName, int count)
        {
            if(count <= 0) { return; }
            if(_pools.ContainsKey(poolName))
            {
                Pool pool = _pools[poolName]; 
                if(pool != null)
                {
                    pool.Delete(count); //if kill all objects in this pool, then delete the pool.
                }
                //kill all objects in this pool, then delete the pool.
                if(pool == null || pool.ListPool.Count == 0)
                {
                    _pools.Remove(poolName);
                }
            }
        }
        /// <summary>
        /// Finds the pool through the name tagged on the given copy, so any copy from a pool can be
        /// used to delete that whole pool.
        /// </summary>
        public void DeletePool(GameObject goPoolObjectInPool)
        {
            JPoolObject poolObject = goPoolObjectInPool.GetComponent<JPoolObject>();
            if(poolObject != null)
            {
                if(_pools.ContainsKey(poolObject.poolName))
                {
                    if(_pools[poolObject.poolName] != null) { _pools[poolObject.poolName].Dispose(); _pools[poolObject.poolName] = null; }
                    _pools.Remove(poolObject.poolName);
                }
            }
        }
        /// <summary>
        /// Each pool is disposed inside the loop but the dictionary is emptied only after it, since
        /// changing a Dictionary while enumerating it throws.
        /// </summary>
        public void ClearAll()
        {
            foreach(KeyValuePair<string, Pool> kvp in _pools)
            {
                Pool pool = kvp.Value;
                if(pool != null) { pool.Dispose(); pool = null; }
            }
            _pools.Clear();
        }

        /// <summary>
        /// True when go carries a JPoolObject whose pool name is registered, whether or not go is
        /// currently spawned.
        /// </summary>
        public bool IsPoolExists(GameObject go)
        {
            if(go == null) { return false; }
            JPoolObject poolObject = go.GetComponent<JPoolObject>();
            if(poolObject == null) { return false; }
            return _pools.ContainsKey(poolObject.poolName);
        }

        /// <summary>
        /// Unknown name gives null; otherwise the result of Pool.Spawn, which can also be null when
        /// the pool cannot grow.
        /// </summary>
        public GameObject Spawn(string poolName, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Pool pool;
            if(_pools.TryGetValue(poolName, out pool))
            {
                return pool.Spawn(position, rotation, scale);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Spawns another copy from the pool the given object belongs to; the given object itself
        /// is not reused.
        /// </summary>
        public GameObject Spawn(GameObject goPoolObjectInSamePool, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            JPoolObject poolObject = goPoolObjectInSamePool.GetComponent<JPoolObject>();
            if(poolObject != null)
            {
                if(_pools.ContainsKey(poolObject.poolName))
                {
                    return _pools[poolObject.poolName].Spawn(position, rotation, scale);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Three outcomes: tagged for a registered pool, it returns to that pool; tagged for a pool
        /// that no longer exists, it is left as is; untagged, it is destroyed.
        /// </summary>
        public void Despawn(GameObject goPushToPool)
        {
            if(goPushToPool == null) { return; }

            JPoolObject poolObject = goPushToPool.GetComponent<JPoolObject>();
            if(poolObject != null)
            {
                if(_pools.ContainsKey(poolObject.poolName))
                {
                    _pools[poolObject.poolName].Despawn(goPushToPool);
                }
            }
            else
            {
                //recovery not used resource
                GameObject.Destroy(goPushToPool);
                goPushToPool = null;
            }
        }

        /// <summary>
        /// Explicit growth raises cullAbove so these copies are not culled; unknown names are
        /// ignored.
        /// </summary>
        public void Allocate(string poolName, int count)
        {
            Pool pool;
            if(_pools.TryGetValue(poolName, out pool))
            {
                pool.Allocate(count, true);
            }
        }

        /// <summary>
        /// Turning this off also stops Pop from growing the pool when it runs dry.
        /// </summary>
        public void EnableUpdateCull(string poolName, bool bIsEnable)
        {
            Pool pool = null;
            if(_pools.TryGetValue(poolName, out pool))
            {
                pool.cull = bIsEnable;
            }
        }

        #endregion Public Methods
    }
}
