/*
 * Loads Unity assets by path, either from registered asset bundles or from Resources, caches each
 * result per path and type, and owns the scene parents for troop, background and pooled objects.
 * Awake sets the static instance and builds that hierarchy. AddAssetBundle stores a bundle by
 * name, and RegisterAssetBundle maps each object path listed in the bundle's info asset to that
 * name; LoadResource checks this map before falling back to Resources.Load. PreloadResources fills
 * the prefab fields from the inspector-set paths, SetFonts reloads the dynamic font for the
 * current language, and OnDestroy drops the cache and unloads every bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; a later instance's Awake replaces it.
	/// </summary>
	public static ResourceManager instance;

	GameObject _baseGo;

	/// <summary>
	/// Cache keyed by normalized path plus type name, such as UI/Icon_UnityEngine.GameObject;
	/// entries may hold null.
	/// </summary>
	Dictionary<string, Object> _resources = new Dictionary<string, Object>();

	/// <summary>
	/// Maps a lower-cased, normalized object path to a bundle name; filled by RegisterAssetBundle.
	/// </summary>
	Dictionary<string, string> _assetBundleForObject = new Dictionary<string, string>();
	/// <summary>
	/// Maps a bundle name to its loaded bundle; filled by AddAssetBundle, and LoadResource indexes
	/// it with names taken from _assetBundleForObject.
	/// </summary>
	Dictionary<string, AssetBundleInfo> _assetBundles = new Dictionary<string, AssetBundleInfo>();

	public Transform troopObjectsParent { get; private set; }
	public Transform bgObjectsParent { get; private set; }
	public Transform poolObjectsParent { get; private set; }

	public List<AnimationClip> shakeFromEastSet;
	public List<AnimationClip> shakeFromWestSet;
	public List<AnimationClip> shakeFromSouthSet;
	public List<AnimationClip> shakeFromNorthSet;
	public AnimationClip bounceScale;

	class AssetBundleInfo
	{
		public AssetBundle assetBundle;
		public string url;
		public int version;
	}

	void Awake()
	{
		instance = this;
			
		// All three parents hang under one root object named Objects.
		_baseGo = new GameObject("Objects");

		var go = new GameObject("TroopObjects");
		go.transform.parent = _baseGo.transform;
		troopObjectsParent = go.transform;

		go = new GameObject("BgObjects");
		go.transform.parent = _baseGo.transform;
		bgObjectsParent = go.transform;

		go = new GameObject("PoolObjects");
		go.transform.parent = _baseGo.transform;
		poolObjectsParent = go.transform;
	}

	void OnDestroy()
	{
		_bgUpgradableSignPrefab = null;
		_bgUpgradeFence1x1Prefab = null;
		_bgUpgradeFence2x2Prefab = null;
		_bgUpgradeFence3x3Prefab = null;
		_bgUpgradeFence4x4Prefab = null;
		_targetPointPrefab = null;
		_resources.Clear();

		// The cache and prefab fields are cleared first so their objects are no longer referenced
		// when unused assets are unloaded; UnloadUnusedAssets starts an asynchronous operation
		// that is not awaited here.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		
		foreach (var ab in _assetBundles)
		{
			if (ab.Value != null)
				ab.Value.assetBundle.Unload(true);
		}

		_assetBundles.Clear();

		instance = null;
	}

	/// <summary>
	/// Must run after the Res fields are set; until then the prefab properties return null.
	/// </summary>
	public void PreloadResources()
	{
		_bgUpgradableSignPrefab = LoadResource<GameObject>(bgUpgradableSignRes);
		_bgUpgradeFence1x1Prefab = LoadResource<GameObject>(bgUpgradeFence1x1Res);
		_bgUpgradeFence2x2Prefab = LoadResource<GameObject>(bgUpgradeFence2x2Res);
		_bgUpgradeFence3x3Prefab = LoadResource<GameObject>(bgUpgradeFence3x3Res);
		_bgUpgradeFence4x4Prefab = LoadResource<GameObject>(bgUpgradeFence4x4Res);
		_targetPointPrefab = LoadResource<GameObject>(targetPointRes);
	}
	
	public void AddAssetBundle(string name, AssetBundle assetBundle, string url, int version)
	{
		AssetBundleInfo ab = new AssetBundleInfo();
		ab.assetBundle = assetBundle;
		ab.url = url;
		ab.version = version;

		// Dictionary.Add throws ArgumentException if a bundle with the same name was added
		// earlier.
		_assetBundles.Add(name, ab);
	}

	/// <summary>
	/// Only records which objects a bundle holds; the bundle itself must also be stored through
	/// AddAssetBundle under the same name, or LoadResource throws KeyNotFoundException for those
	/// objects.
	/// </summary>
	public void RegisterAssetBundle(string name, AssetBundle assetBundle)
	{
		// Splitting at the first dot removes the extension, giving Assets/ABInfo as the name to
		// load.
		string fileName = "Assets/ABInfo.asset".Split('.')[0];

		AssetBundleInfoHolder holder = assetBundle.Load(fileName) as AssetBundleInfoHolder;

		foreach (string n in holder.Info.objects)
		{
			string obj = n;

			if (obj.StartsWith("Assets/Resources/"))
			{
				// 17 is the length of Assets/Resources/, so the stored path is relative to
				// Resources.
				obj = obj.Substring(17);
			}

			// The path is cut at its first dot and lower-cased; a later bundle that lists the same
			// object overwrites the earlier mapping.
			obj = obj.Split('.')[0];
			obj = obj.ToLower();

			_assetBundleForObject[obj] = name;
		}
	}
	
	private Object LoadResource(string path, System.Type type)
	{
		if (path.StartsWith("Assets/Resources/"))
		{
			path = path.Substring(17);
		}

		int dotPos = path.LastIndexOf('.');

		if (dotPos >= 0)
		{
			path = path.Substring(0, dotPos); // 확장자를 제거
		}

		Object obj = null;
		// For example, Assets/Resources/UI/Icon.prefab loaded as a GameObject becomes path UI/Icon
		// and key UI/Icon_UnityEngine.GameObject; the key keeps its case, while the bundle lookup
		// uses ui/icon.
		string key = path + "_" + type.ToString();

		if (!_resources.TryGetValue(key, out obj))
		{
			string name;

			if (_assetBundleForObject.TryGetValue(path.ToLower(), out name))
			{
				// Bundle assets are loaded by their full Assets/Resources path, rebuilt from the
				// stripped path without its extension.
				obj = _assetBundles[name].assetBundle.Load("Assets/Resources/" + path, type);
				_resources.Add(key, obj);
			}
			else
			{
				obj = Resources.Load(path, type);
				// A null result is cached too, so a missing asset stays null on later calls until
				// RemoveResource removes its key.
				_resources.Add(key, obj);
			}
		}

		return obj;
	}

	/// <summary>
	/// The cache key uses typeof(T), so one path loaded as two types makes two separate entries.
	/// </summary>
	public T LoadResource<T>(string path) where T : Object
	{
		Object obj = LoadResource(path, typeof(T));

		if (obj != null)
			return obj as T;

		return null;
	}

	/// <summary>
	/// Normalizes the path the same way LoadResource does so it finds the same key; it only drops
	/// the cache entry and does not unload the asset.
	/// </summary>
	public void RemoveResource<T>(string path)
	{
		if (path.StartsWith("Assets/Resources/"))
		{
			path = path.Substring(17);
		}

		int dotPos = path.LastIndexOf('.');

		if (dotPos >= 0)
		{
			path = path.Substring(0, dotPos); // 확장자를 제거
		}

		string key = path + "_" + typeof(T).ToString();

		if(_resources.ContainsKey(key))
		{
			_resources.Remove(key);
		}
	}

	public IEnumerator UnloadUnusedAssets()
	{
		// On low-spec devices the whole cache is dropped so its objects lose their references and
		// can be unloaded; otherwise cached assets stay loaded.
		if(JWWW.instance.myIni.lowSpec == true)
			_resources.Clear();

		System.GC.Collect();

		// Yielding the AsyncOperation makes the coroutine finish only after Unity has completed
		// the unload.
		yield return Resources.UnloadUnusedAssets();
	}

	static public void InitAtlasForExport()
	{
	}

	public void SetAtlas()
	{
	}

	public void SetFonts()
	{
		// Each asset is removed from the cache before it is loaded, so a fresh copy is fetched
		// instead of the cached one.
		RemoveResource<GameObject>("Fonts/DynamicFont");
		GameObject fontGo = LoadResource<GameObject>("Fonts/DynamicFont");
		if (fontGo != null)
		{
			UIFont font = fontGo.GetComponent<UIFont>();
			
			if (font != null)
			{
				// The dynamic font depends on the language: TUR uses PoetsenOne-Regular, VIE uses
				// ArialGlobal, and every other language uses berlin_demiBold_fixed.
				if (LocalizationSystem.LocalizationTable.instance.languageCode == LocalizationSystem.LocalizationTable.LanguageCodeType.TUR)
				{
					RemoveResource<Font>("Fonts/PoetsenOne-Regular");
					var tmpFont = instance.LoadResource<Font>("Fonts/PoetsenOne-Regular");
					// RequestCharactersInTexture asks the font to add these characters to its
					// texture before it is assigned.
					tmpFont.RequestCharactersInTexture("ヒーロー");	
					if (tmpFont != null)
					{
						font.dynamicFont = tmpFont;
					}
				}
				else if (LocalizationSystem.LocalizationTable.instance.languageCode == LocalizationSystem.LocalizationTable.LanguageCodeType.VIE)
				{
					RemoveResource<Font>("Fonts/ArialGlobal");
					var tmpFont = instance.LoadResource<Font>("Fonts/ArialGlobal");
					tmpFont.RequestCharactersInTexture("ヒーロー");	
					if (tmpFont != null)
					{
						font.dynamicFont = tmpFont;
					}
				}
				else
				{
					RemoveResource<Font>("Fonts/berlin_demiBold_fixed");				
					var tmpFont = instance.LoadResource<Font>("Fonts/berlin_demiBold_fixed");
					tmpFont.RequestCharactersInTexture("ヒーロー");	
					if (tmpFont != null)
					{
						font.dynamicFont = tmpFont;
					}
				}
							
				// The material is reloaded the same way and assigned after the font.
				RemoveResource<Material>("Fonts/DynamicFont");
				var tmpMaterial = instance.LoadResource<Material>("Fonts/DynamicFont");
				if (tmpMaterial != null)
				{
					font.material = tmpMaterial;
				}
			}
		}
	}

	#region Prefabs
	/// <summary>
	/// Each prefab has an inspector-set path, a private field that PreloadResources fills and
	/// OnDestroy clears, and a read-only property.
	/// </summary>
	[GameObjectWeakRef]
	public string bgUpgradableSignRes;
	GameObject _bgUpgradableSignPrefab;
	public GameObject bgUpgradableSignPrefab { get { return _bgUpgradableSignPrefab; } }

	[GameObjectWeakRef]
	public string bgUpgradeFence1x1Res;
	GameObject _bgUpgradeFence1x1Prefab;
	public GameObject bgUpgradeFence1x1Prefab { get { return _bgUpgradeFence1x1Prefab; } }

	[GameObjectWeakRef]
	public string bgUpgradeFence2x2Res;
	GameObject _bgUpgradeFence2x2Prefab;
	public GameObject bgUpgradeFence2x2Prefab { get { return _bgUpgradeFence2x2Prefab; } }

	[GameObjectWeakRef]
	public string bgUpgradeFence3x3Res;
	GameObject _bgUpgradeFence3x3Prefab;
	public GameObject bgUpgradeFence3x3Prefab { get { return _bgUpgradeFence3x3Prefab; } }

	[GameObjectWeakRef]
	public string bgUpgradeFence4x4Res;
	GameObject _bgUpgradeFence4x4Prefab;
	public GameObject bgUpgradeFence4x4Prefab { get { return _bgUpgradeFence4x4Prefab; } }

	// 타겟 포인트 임시 표시용
	[GameObjectWeakRef]
	public string targetPointRes;
	GameObject _targetPointPrefab;
	public GameObject targetPointPrefab { get { return _targetPointPrefab; } }
	#endregion
}
