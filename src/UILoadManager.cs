/*
 * Loads UI window prefabs on demand and caches one instance per type name, as the common base for
 * a window manager. A lookup first checks the instance dictionary. On a miss it searches the
 * preload list and then the main list for a matching type name, instantiates that prefab under
 * this object, tags it UIWindow, and caches the component found by that name. The bulk-create
 * methods fill the cache by running the lookup over a list, and flags make each run once. The
 * destroy methods remove tagged children or inactive instances and clear or prune the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Manager;

namespace RenriVo.GUI.BaseSystem;

///<summary>UI 로드 매니저. WindowManager 와 PopupManager 의 base 가 됨</summary>
public class UILoadManager : MonoBehaviour, ISceneSaveHandler {
    [Serializable]
    public class WindowTypeInfo {
        [GUIWindowPrefabPath, SerializeField]
        public string path;

        [SerializeField, HideInInspector]
        public string typeName;
    }

    /// <summary>
    /// Searched after preloadWindowPrefabs, so a type name listed in both resolves from the preload
    /// entry.
    /// </summary>
    public List<WindowTypeInfo> WindowPrefabs;
    public List<WindowTypeInfo> preloadWindowPrefabs;

    protected System.Type _baseType;
    protected Dictionary<string, MonoBehaviour> _windows = new Dictionary<string, MonoBehaviour>(); // 인스턴스화된 UI windows

    // windows already created
    private bool _createdAllWindows;
    /// <summary>
    /// DestroyWindows resets _createdAllWindows; once the preload flag is set, it stays set.
    /// </summary>
    private bool _createdAllPreloadWindows;	
	
    public UILoadManager(System.Type baseType) {
        _baseType = baseType; // BaseWindow, BasePopup 의 타입이 됨
    }

    public T GetWindow<T>() where T : MonoBehaviour {
        // Keys by the simple class name, so T's Name must match a typeName entry and the component
        // name on the prefab.
        return GetWindowByType(typeof(T).Name) as T;
    }

    ///<param name="windowTypeName">&quot;WindowHome&quot; or &quot;Popups/PopupFlag&quot;</param>
    ///<returns>If window instance doesn't exist, create it</returns>
    public MonoBehaviour GetWindowByType(string windowTypeName) {
        MonoBehaviour result = null;
        // A cached instance wins, so repeated calls return the same object without loading again.
        if (_windows.TryGetValue(windowTypeName, out result))
            return result;

        foreach (WindowTypeInfo wti in preloadWindowPrefabs) {
            if (wti.typeName == windowTypeName) {
                // If the resource fails to load, nothing is cached and null is returned, so a
                // later call tries the load again.
                GameObject source = ResourceManager.instance.LoadResource<GameObject>(wti.path);
                if (source != null) {
					GameObject go = Instantiate (source, transform.position, transform.rotation) as GameObject;
					go.name = source.name;
					go.tag = "UIWindow";
					
					// set parent
					go.transform.parent = transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;

					// The component is fetched by its type name string; if the prefab lacks it,
					// null is cached under that key and later lookups return that null.
					result = go.transform.GetComponent(windowTypeName) as MonoBehaviour;
					// Add throws on a duplicate key, but the TryGetValue miss above means the key
					// is absent here.
					_windows.Add(windowTypeName, result);
                }

                // Returns on the first matching entry even when loading failed, so the main list
                // is not consulted for that name.
                return result;
            }
        }

        foreach (WindowTypeInfo wti in WindowPrefabs) {
            if (wti.typeName == windowTypeName) {
                GameObject source = ResourceManager.instance.LoadResource<GameObject>(wti.path);
                if (source != null) {
					GameObject go = Instantiate (source, transform.position, transform.rotation) as GameObject;
					go.name = source.name;
					go.tag = "UIWindow";
					
					// set parent
					go.transform.parent = transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;

					result = go.transform.GetComponent(windowTypeName) as MonoBehaviour;
					_windows.Add(windowTypeName, result);
                }

                return result;
            }
        }

        // Unknown type names yield null and cache nothing.
        return null;
    }

    ///<summary>Pre-Caches all window UI prefabs</summary>
    public void CreateAllPreloadWindows() {
		if(_createdAllPreloadWindows){
            return;
        }

        // Entries with an empty type name are skipped; names already cached are only looked up.
        foreach (WindowTypeInfo wti in preloadWindowPrefabs) {
            if (!string.IsNullOrEmpty(wti.typeName))
                GetWindowByType(wti.typeName);
        }
		
		_createdAllPreloadWindows = true;
    }
    
    ///<summary>Pre-Caches all window UI prefabs</summary>
    public void CreateAllWindows() {
        if (_createdAllWindows) {
            return;
        }

        // Clears every tagged child and the whole cache first, preloaded instances included; those
        // are then recreated on their next lookup.
        DestroyWindows();

        foreach (WindowTypeInfo wti in WindowPrefabs) {
            if (!string.IsNullOrEmpty(wti.typeName))
                GetWindowByType(wti.typeName);
        }

        _createdAllWindows = true;
    }

    public void DestroyInvisibleWindows() {
        // Keys are gathered first and removed afterwards, because a Dictionary cannot be modified
        // while it is being enumerated.
        List<string> removeTargetKeyList = new List<string>();

        foreach (KeyValuePair<string, MonoBehaviour> kvp in _windows) {
            // Only instances whose own active flag is off are destroyed; a window that is active
            // itself under an inactive parent is kept.
            if (kvp.Value.gameObject != null && kvp.Value.gameObject.activeSelf == false) {
                Destroy(kvp.Value.gameObject);
                removeTargetKeyList.Add(kvp.Key);
            }
        }

        foreach (string key in removeTargetKeyList)
            _windows.Remove(key);
    }

    public void DestroyWindows() {
        List<GameObject> windowGoList = new List<GameObject>();
        // Children are collected before any are destroyed, so an immediate destroy in edit mode
        // cannot shift the indices being walked.
        for (int i = 0; i < transform.childCount; i++) {
            GameObject childGo = transform.GetChild(i).gameObject;
            if (childGo.tag == "UIWindow") {
                windowGoList.Add(childGo);
            }
        }
        foreach (GameObject go in windowGoList) {
            // Destroy is deferred and meant for play mode; DestroyImmediate handles calls made in
            // the editor.
            if (Application.isPlaying)
                Destroy(go);
            else
                GameObject.DestroyImmediate(go);
        }

        // The whole cache is cleared, including entries whose objects were not tagged children
        // here.
        _windows.Clear();

        _createdAllWindows = false;
    }

    protected void Awake() {
    }

    public void OnWindowPrefabsChanged() {
    }

    protected void OnDestroy() {
        _windows.Clear();
    }
    
    public void OnWillSaveAssets()
    {
    }
}
