/*
 * A scene singleton that loads assets from registered AssetBundles or from Resources and caches
 * each result by path and type. Awake builds an "Objects" root with child parents for troop, bg
 * and pool objects. Bundles are stored with AddAssetBundle and indexed with RegisterAssets, which
 * maps each asset's lower-case file name to the bundle entries that hold it. LoadResource finds
 * that name, picks the entry whose folder path matches, and falls back to Resources.Load for names
 * never registered. PreloadResources fills the builder prefabs from inspector paths, SetFonts
 * swaps the dynamic font by language, and OnDestroy empties the caches and unloads all stored
 * bundles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

using Object = UnityEngine.Object;

namespace RenriVo.Manager
{
    public class ResourceManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; whichever instance ran Awake last is the one
        /// held.
        /// </summary>
        public static ResourceManager instance;

        public Transform troopObjectsParent { get; private set; }
        public Transform bgObjectsParent { get; private set; }
        public Transform poolObjectsParent { get; private set; }

        private GameObject _baseGo;

        /// <summary>
        /// Cache keyed as path plus "_" plus the type name. Null results are cached too, so a
        /// failed load is not retried until its entry is removed or the cache is cleared.
        /// </summary>
        private Dictionary<string, Object> _resources = new Dictionary<string, Object>();

        public List<AnimationClip> shakeFromEastSet = new List<AnimationClip>();
        public List<AnimationClip> shakeFromWestSet = new List<AnimationClip>();
        public List<AnimationClip> shakeFromSouthSet = new List<AnimationClip>();
        public List<AnimationClip> shakeFromNorthSet = new List<AnimationClip>();

        public AnimationClip bounceScale;

        // resources for builder
        [GameObjectWeakRef]
        public string bgUpgradableSignRes;
        /// <summary>
        /// Each Res string is an asset path set in the inspector; the matching prefab field stays
        /// null until PreloadResources runs.
        /// </summary>
        private GameObject _bgUpgradableSignPrefab;

        [GameObjectWeakRef]
        public string bgUpgradeFence1x1Res;
        private GameObject _bgUpgradeFence1x1Prefab;

        [GameObjectWeakRef]
        public string bgUpgradeFence2x2Res;
        private GameObject _bgUpgradeFence2x2Prefab;

        [GameObjectWeakRef]
        public string bgUpgradeFence3x3Res;
        private GameObject _bgUpgradeFence3x3Prefab;

        [GameObjectWeakRef]
        public string bgUpgradeFence4x4Res;
        private GameObject _bgUpgradeFence4x4Prefab;

        [GameObjectWeakRef]
        public string targetPointRes;
        private GameObject _targetPointPrefab;

        /// <summary>
        /// Maps a lower-case file name without folder or extension to every bundle entry with that
        /// name. Assets with the same name in different folders or bundles share one list.
        /// </summary>
        private Dictionary<string, List<AssetInfo>> _assetBundleForObject = new Dictionary<string, List<AssetInfo>>();
        /// <summary>
        /// LoadResource reads a bundle from here by the name stored in an AssetInfo. RegisterAssets
        /// does not fill this dictionary, so AddAssetBundle must also be called for the same name.
        /// </summary>
        private Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// Holds the lower-case full asset path, as passed to LoadAsset, and the name of the bundle
        /// that holds it.
        /// </summary>
        private class AssetInfo
        {
            public string assetPath;
            public string assetBundleName;
        }

        public GameObject bgUpgradableSignPrefab
        {
            get
            {
                return _bgUpgradableSignPrefab;
            }
        }

        public GameObject bgUpgradeFence1x1Prefab
        {
            get
            {
                return _bgUpgradeFence1x1Prefab;
            }
        }

        public GameObject bgUpgradeFence2x2Prefab
        {
            get
            {
                return _bgUpgradeFence2x2Prefab;
            }
        }

        public GameObject bgUpgradeFence3x3Prefab
        {
            get
            {
                return _bgUpgradeFence3x3Prefab;
            }
        }

        public GameObject bgUpgradeFence4x4Prefab
        {
            get
            {
                return _bgUpgradeFence4x4Prefab;
            }
        }

        public GameObject targetPointPrefab
        {
            get
            {
                return _targetPointPrefab;
            }
        }

        private void Awake()
        {
            instance = this;

            // Troop, bg and pool objects are parented under this one root so they stay grouped in
            // the hierarchy.
            _baseGo = new GameObject("Objects");

           
            GameObject troopGo = new GameObject("TroopObjects");
            troopGo.transform.parent = _baseGo.transform;
            troopObjectsParent = troopGo.transform;
            GameObject bgGo = new GameObject("BgObjects");
            bgGo.transform.parent = _baseGo.transform;
            bgObjectsParent = bgGo.transform;
            GameObject poolGo = new GameObject("PoolObjects");
            poolGo.transform.parent = _baseGo.transform;
            poolObjectsParent = poolGo.transform;
        }

        private void OnDestroy()
        {
            _bgUpgradableSignPrefab = null;
            _bgUpgradeFence1x1Prefab = null;
            _bgUpgradeFence2x2Prefab = null;
            _bgUpgradeFence3x3Prefab = null;
            _bgUpgradeFence4x4Prefab = null;
            _targetPointPrefab = null;

            // The cache is emptied before GC.Collect and UnloadUnusedAssets so its references do
            // not keep assets loaded.
            _resources.Clear();

            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            // Unload(true) also destroys objects already loaded from each bundle.
            foreach (KeyValuePair<string, AssetBundle> iter in _assetBundles)
            {
                if (iter.Value != null)
                    iter.Value.Unload(true);
            }

            _assetBundles.Clear();

            instance = null;
        }

        /// <summary>
        /// Loads go through the cache. If a prefab's bundle is not yet registered, the Resources
        /// result, even null, is cached under that key, so bundles should be registered before this
        /// runs.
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

        public void AddAssetBundle(string assetBundleName, AssetBundle assetBundle)
        {
            // Dictionary.Add throws if the same bundle name is added twice.
            _assetBundles.Add(assetBundleName, assetBundle);
        }

        public void RegisterAssets(string assetBundleName, AssetBundle assetBundle)
        {
            string[] assetNames = assetBundle.GetAllAssetNames();

            foreach (string assetName in assetNames)
            {
                // Lower-cased so keys match LoadResource, which lower-cases its lookup name.
                string path = assetName.ToLower();

                if (path.StartsWith("assets/resources/"))
                {
                    // 17 is the length of "assets/resources/", so only the path after that folder
                    // is kept.
                    path = path.Substring(17);
                }

                // Cuts at the first dot, so "ui/a.b.prefab" becomes "ui/a".
                path = path.Split('.')[0];

                string assetKey = path;

                int index = path.LastIndexOf('/');

                // A path with no folder uses the whole name as its key. For example
                // "assets/resources/ui/btn.prefab" gives the key "btn", and "btn.prefab" gives "btn".
                if (index > 0)
                {
                    assetKey = path.Substring(index + 1, path.Length - 1 - index);
                }

                AssetInfo assetInfo = new AssetInfo();
                // The stored path keeps its folder and extension, because LoadAsset needs the
                // asset's full name in the bundle.
                assetInfo.assetPath = assetName.ToLower();
                assetInfo.assetBundleName = assetBundleName;

                if (_assetBundleForObject.ContainsKey(assetKey))
                {
                    List<AssetInfo> pathList = _assetBundleForObject[assetKey];

                    // A key mapped to a null list is left as is and the asset is not recorded.
                    if (pathList == null) continue;

                    pathList.Add(assetInfo);
                }
                else
                {
                    List<AssetInfo> pathList = new List<AssetInfo>();
                    pathList.Add(assetInfo);

                    _assetBundleForObject[assetKey] = pathList;
                }
            }
        }

        /// <summary>
        /// If the loaded object is not a T, the as cast gives null.
        /// </summary>
        public T LoadResource<T>(string path) where T : Object
        {
            Object res = LoadResource(path, typeof(T));

            return res == null ? null : res as T;
        }

        /// <summary>
        /// The path is matched case-sensitively against "Assets/Resources/", unlike RegisterAssets,
        /// which lower-cases first. The file name selects the bundle entry list, and the folder
        /// picks the matching asset within it.
        /// </summary>
        private Object LoadResource(string assetPath, Type type)
        {
            // remove path omit
            if (assetPath.StartsWith("Assets/Resources/"))
            {
                assetPath = assetPath.Substring(17);
            }

            // remove extend name
            int index = assetPath.LastIndexOf('.');

            // Cuts at the last dot, so "UI/btn.prefab" becomes "UI/btn".
            if (index >= 0)
            {
                assetPath = assetPath.Substring(0, index);
            }

            string assetKey = assetPath;

            index = assetPath.LastIndexOf('/');


            // The key is the part after the last slash: "UI/btn" gives "btn". A slash at index 0
            // keeps the whole path as the key.
            if (index > 0)
            {
                assetKey = assetPath.Substring(index + 1, assetPath.Length - 1 - index);
            }

            Object res = null;
            // The cache key keeps the folder and the original letter case, for example
            // "UI/btn_UnityEngine.GameObject". The same asset asked for in another case is cached
            // under a separate key.
            string key = assetPath + "_" + type.ToString();


            if (!_resources.TryGetValue(key, out res))
            {
                string assetBundleName = string.Empty;


                List<AssetInfo> assetInfoList = null;

                if (_assetBundleForObject.TryGetValue(assetKey.ToLower(), out assetInfoList))
                {
                    if (assetInfoList == null)
                    {
                        // This return and the next one skip caching, so the lookup runs again on
                        // the next call.
                        return null;
                    }

                    if (assetInfoList.Count == 0)
                    {
                        return null;
                    }

                    // Any exception, such as a bundle name missing from _assetBundles, is
                    // swallowed. res stays null unless an earlier entry loaded, and that result is
                    // still cached below.
                    try
                    {
                        for (int i = 0; i < assetInfoList.Count; i++)
                        {
                            assetBundleName = assetInfoList[i].assetBundleName;

                            // An entry matches only when its folder path matches too.
                            // "assets/resources/ui/btn.prefab" gives "ui/btn", which matches the
                            // request "UI/btn".
                            if (! string.IsNullOrEmpty(assetBundleName)
                                && GetBundleLookupPath(assetInfoList[i].assetPath) == assetPath.ToLower())
                            {
                                // The first entry that loads a non-null object wins.
                                res = _assetBundles[assetBundleName].LoadAsset(assetInfoList[i].assetPath, type);

                                if (res != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    _resources.Add(key, res);
                }
                else
                {
                    // Names never registered go to Resources.Load with the stripped path in its
                    // original letter case.
                    res = Resources.Load(assetPath, type);
                    _resources.Add(key, res);
                }
            }

            return res;
        }

        /// <summary>
        /// Applies the same normalization RegisterAssets uses, so bundle entries compare against
        /// the lower-cased request.
        /// </summary>
        private static string GetBundleLookupPath(string assetName)
        {
            string path = assetName.ToLower();

            if (path.StartsWith("assets/resources/"))
            {
                path = path.Substring(17);
            }

            return path.Split('.')[0];
        }

        /// <summary>
        /// Builds the same cache key as LoadResource but drops only the cache entry; the asset is
        /// not unloaded.
        /// </summary>
        public void RemoveResource<T>(string path)
        {
            // remove path omit
            if (path.StartsWith("Assets/Resources/"))
            {
                path = path.Substring(17);
            }

            // remove extend name
            int index = path.LastIndexOf('.');

            if (index >= 0)
            {
                path = path.Substring(0, index);
            }

            string key = path + "_" + typeof(T).ToString();

            if (_resources.ContainsKey(key))
            {
                _resources.Remove(key);
            }
        }

        /// <summary>
        /// Reports only whether a cache entry exists; the cached value may be null.
        /// </summary>
        public bool HasResource<T>(string path)
        {
            // remove path omit
            if (path.StartsWith("Assets/Resources/"))
            {
                path = path.Substring(17);
            }

            // remove extend name
            int index = path.LastIndexOf('.');

            if (index >= 0)
            {
                path = path.Substring(0, index);
            }

            string key = path + "_" + typeof(T).ToString();

            return _resources.ContainsKey(key);
        }

        public void ClearResourceCaches()
        {
            _resources.Clear();
        }

        /// <summary>
        /// A coroutine: the cache is cleared only on low-spec devices or when the Main flag is set,
        /// so otherwise cached assets stay referenced and survive UnloadUnusedAssets.
        /// </summary>
        public IEnumerator UnloadUnusedAssets()
        {
            if (RenriVo.AssistantSystem.J.JWWW.instance.myIni.lowSpec || RenriVo.Controller.Main.instance.freeUnusedResource)
            {
                ClearResourceCaches();
            }

            System.GC.Collect();                        // unreference memory free
            System.GC.WaitForPendingFinalizers();       // memory free complete

            yield return Resources.UnloadUnusedAssets();// unused memory free
        }

        #region Atlas

        public static void InitAtlasForExport()
        {
        }

        public void SetAtlas()
        {
        }

        #endregion

        /// <summary>
        /// Each RemoveResource before a load forces a fresh load past the cache. The UIFont on the
        /// DynamicFont prefab gets a TUR font, a VIE font, or a default font, and then its
        /// material.
        /// </summary>
        public void SetFonts()
        {
            RemoveResource<GameObject>(@"Fonts/DynamicFont");
            GameObject obj = LoadResource<GameObject>(@"Fonts/DynamicFont");

            if (obj != null)
            {
                UIFont font = obj.GetComponent<UIFont>();

                if (font != null)
                {
                        if (LocalizationSystem.LocalizationTable.instance.languageCode == LocalizationSystem.LocalizationTable.LanguageCodeType.TUR)
                        {
                            RemoveResource<Font>(@"Fonts/PoetsenOne-Regular");
                            UnityEngine.Font uFont = instance.LoadResource<Font>(@"Fonts/PoetsenOne-Regular");
                            if (uFont != null)
                            {
                                uFont.RequestCharactersInTexture(@"ヒーロー");
                                font.dynamicFont = uFont;
                            }
                        }
                        else if (LocalizationSystem.LocalizationTable.instance.languageCode == LocalizationSystem.LocalizationTable.LanguageCodeType.VIE)
                        {
                            RemoveResource<Font>(@"Fonts/ArialGlobal");
                            UnityEngine.Font uFont = instance.LoadResource<Font>(@"Fonts/ArialGlobal");
                            if (uFont != null)
                            {
                                uFont.RequestCharactersInTexture(@"ヒーロー");
                                font.dynamicFont = uFont;
                            }
                        }
                        else
                        {
                            RemoveResource<Font>(@"Fonts/berlin_demiBold_fixed");
                            UnityEngine.Font uFont = instance.LoadResource<Font>(@"Fonts/berlin_demiBold_fixed");
                            if (uFont != null)
                            {
                                uFont.RequestCharactersInTexture(@"ヒーロー");
                                font.dynamicFont = uFont;
                            }
                        }


                        // Loaded from the same path as the prefab, but cached under a different
                        // key because the type differs.
                        RemoveResource<Material>(@"Fonts/DynamicFont");
                        UnityEngine.Material uMaterial = instance.LoadResource<Material>(@"Fonts/DynamicFont");
                        if (uMaterial != null)
                        {
                            font.material = uMaterial;
                        }
                }
            }
        }
    }
}
