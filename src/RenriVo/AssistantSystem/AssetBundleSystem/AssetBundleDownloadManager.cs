/*
 * Finds, starts and collects asset bundle loads from two sources: bundles shipped under the
 * streaming assets path, read with LoadFromFileAsync, and bundles under a remote base URL, fetched
 * through Unity's WWW cache. Init resets the counters, and PrepareDownload reads both manifests,
 * keeps the bundles that match the active variant, starts every request and totals the uncached
 * sizes before calling its callback. LocalLoading and Download then wait on the stored requests
 * one by one and collect the bundles into loadedAssetBundles, calling back only when every request
 * produced a bundle. The progress and size getters index the request dictionaries by how many
 * bundles have loaded so far.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RenriVo.AssistantSystem.AssetBundleSystem
{
    public class AssetBundleDownloadManager
    {
        /// <summary>
        /// PrepareDownload moves downloadStep from INITIALIZED to READY once the cache is ready,
        /// and each coroutine sets LOCALLOADING or DOWNLOAD when it starts; only Init moves it
        /// back.
        /// </summary>
        public enum DownloadStep
        {
            INITIALIZED,
            READY,
            LOCALLOADING,
            DOWNLOAD
        }

        public delegate void PrepareDownloadDelegate(AssetBundleDownloadManager downloadManager);
        public delegate void DownloadDelegate(AssetBundleDownloadManager downloadManager);

        /// <summary>
        /// Requests are keyed by bundle name and stay here until LocalLoading sees every one
        /// succeed; the progress getters read them by position, which matches LocalLoading's walk
        /// because both enumerate this same unchanged dictionary.
        /// </summary>
        private Dictionary<string, AssetBundleCreateRequest> _localLoadingRequests = new Dictionary<string, AssetBundleCreateRequest>();
        /// <summary>
        /// Holds one WWW for every remote bundle of the active variant, cached or not, so its count
        /// can exceed countToDownload.
        /// </summary>
        private Dictionary<string, WWW> _downloadingWWWs = new Dictionary<string, WWW>();
        /// <summary>
        /// Both loading coroutines fill this one dictionary with Add, so a bundle name that is
        /// present both locally and remotely throws on the second add.
        /// </summary>
        private Dictionary<string, AssetBundle> _loadedAssetBundles = new Dictionary<string, AssetBundle>();
        private AssetBundleManifest _assetBundleManifest;
        private ResourceVersionDescriptor _rvd;
        private string _activeVariant;
        private string _baseUrl;
        /// <summary>
        /// _countToWWWLoad counts every remote request, while countToDownload counts only the
        /// uncached ones; Download compares _downloadedCount against the first.
        /// </summary>
        private int _countToWWWLoad = 0;
        private int _localLoadedCount = 0;
        private int _downloadedCount = 0;

        public Dictionary<string, AssetBundle> loadedAssetBundles { get { return _loadedAssetBundles; } }
        public int countToLocalLoad { get; private set; }
        public int countToDownload { get; private set; }
        /// <summary>
        /// requiredDiskSpace and realDownloadSize both receive the same sum of descriptor sizes for
        /// uncached bundles.
        /// </summary>
        public long requiredDiskSpace { get; private set; }
        public long realDownloadSize { get; private set; }
        public int percent { get; private set; }
        public DownloadStep downloadStep { get; private set; }

        /// <summary>
        /// Empties the dictionaries without unloading the bundles they hold, so Destory has to run
        /// first to release loaded bundles; _rvd keeps its previous descriptor.
        /// </summary>
        public void Init()
        {
            downloadStep = DownloadStep.INITIALIZED;
            _assetBundleManifest = null;
            _activeVariant = string.Empty;
            _baseUrl = string.Empty;
            _localLoadedCount = 0;
            _downloadedCount = 0;
            _countToWWWLoad = 0;
            countToLocalLoad = 0;
            countToDownload = 0;
            requiredDiskSpace = 0;
            realDownloadSize = 0;
            percent = 0;
            _localLoadingRequests.Clear();
            _downloadingWWWs.Clear();
            _loadedAssetBundles.Clear();
        }

        /// <summary>
        /// Every early exit ends the coroutine without calling callback, so the caller gets no
        /// signal of failure; the descriptor, base URL and variant are already stored before the
        /// server check.
        /// </summary>
        public IEnumerator PrepareDownload(ResourceVersionDescriptor rvd, string baseUrl, PrepareDownloadDelegate callback)
        {
            if (rvd == null)
                yield break;
            if (string.IsNullOrEmpty(baseUrl))
                yield break;

            _rvd = rvd;
            _baseUrl = baseUrl;
            // The variant is kept in PlayerPrefs; when none is stored, hd is chosen and saved so
            // that later runs pick the same one.
            _activeVariant = PlayerPrefs.GetString("variant");

            if (string.IsNullOrEmpty(_activeVariant))
            {
                _activeVariant = "hd";
                PlayerPrefs.SetString("variant", "hd");
            }

            if (!JWWW.instance.serverMessage.isInit)
            {
                yield break;
            }

            // Waits one frame at a time until Caching reports that it is ready.
            while (!Caching.ready)
                yield return null;

            downloadStep = DownloadStep.READY;

            // Config sizes are in megabytes, so a value of 512 sets a limit of 536,870,912 bytes;
            // the editor uses the Android size, and any other market type leaves the limit
            // unchanged.
            switch (JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.EDITOR:
                Caching.maximumAvailableDiskSpace = JWWW.instance.myIni.cacheSizeForAndroid * 1024 * 1024;
                    break;
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                Caching.maximumAvailableDiskSpace = JWWW.instance.myIni.cacheSizeForApple * 1024 * 1024;
                    break;
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                Caching.maximumAvailableDiskSpace = JWWW.instance.myIni.cacheSizeForAndroid * 1024 * 1024;
                    break;
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                Caching.maximumAvailableDiskSpace = JWWW.instance.myIni.cacheSizeForWeb * 1024 * 1024;
                    break;
                case JWWW.MyIni.MarketType.WINDOWS_STORE:
                Caching.maximumAvailableDiskSpace = JWWW.instance.myIni.cacheSizeForWSA * 1024 * 1024;
                    break;
            }

            // Clearing the cache here makes every remote bundle count as uncached in the totals
            // below.
            if (JWWW.instance.myIni.clearDownloadCache)
                Caching.CleanCache();

            string localBasePath = string.Empty;
            localBasePath = Application.streamingAssetsPath;

            WWW maniWWW = null;
            maniWWW = new WWW(localBasePath + "/StreamingAssets");
            yield return maniWWW;

            if (!string.IsNullOrEmpty(maniWWW.error))
                yield break;

            AssetBundleManifest manifest = maniWWW.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            {
                string[] assetBundles = manifest.GetAllAssetBundles();

                foreach (var assetBundleName in assetBundles)
                {
                    // The variant is the text after the first dot: title.hd yields hd and is kept
                    // only while hd is active, and a name with no dot is kept for every variant.
                    if (assetBundleName.Split('.').Length > 1)
                    {
                        string variant = assetBundleName.Split('.')[1];

                        if (variant != _activeVariant)
                            continue;
                    }

                    // The descriptor's own entry is changed in place, so from here on its url
                    // holds the full path.
                    AssetBundleInfo abInfo = _rvd.GetAssetBundleInfoByName(assetBundleName);
                    // For example, a url of 0/title/title_pc.ab becomes that path under
                    // Application.streamingAssetsPath.
                    abInfo.url = System.IO.Path.Combine(Application.streamingAssetsPath, abInfo.url);

                    AssetBundleCreateRequest request = null;

                    // A throw here stops preparation: requests already started stay in
                    // _localLoadingRequests and the callback is not called.
                    try
                    {
                        request = AssetBundle.LoadFromFileAsync(abInfo.url);
                    }
                    catch (Exception e)
                    {
                        yield break;
                    }
                    
                    if (request != null)
                    {
                        // countToLocalLoad rises only for stored requests, and LocalLoading
                        // compares its loaded count against this number.
                        _localLoadingRequests.Add(abInfo.name, request);
                        countToLocalLoad++;
                    }
                }
            }

            // Unload(true) also destroys the manifest object read from this bundle, so manifest is
            // not used past this point.
            maniWWW.assetBundle.Unload(true);
            maniWWW.Dispose();
            maniWWW = null;

            // The remote manifest bundle is fetched from the base URL plus /AssetBundle.
            maniWWW = new WWW(_baseUrl + "/AssetBundle");
            yield return maniWWW;

            if (!string.IsNullOrEmpty(maniWWW.error))
                yield break;

            {
                AssetBundleManifest manifest2 = maniWWW.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                {
                    string[] assetBundles = manifest2.GetAllAssetBundles();

                    foreach (var assetBundleName in assetBundles)
                    {
                        if (assetBundleName.Split('.').Length > 1)
                        {
                            string variant = assetBundleName.Split('.')[1];

                            if (variant != _activeVariant)
                                continue;
                        }
                        
                        AssetBundleInfo abInfo = _rvd.GetAssetBundleInfoByName(assetBundleName);
                        abInfo.url = _baseUrl + "/" + abInfo.url;

                        // A bundle counts toward the download totals only when the cache lacks the
                        // version with the remote manifest's hash; its size comes from the
                        // descriptor, not from the manifest.
                        if (!Caching.IsVersionCached(abInfo.url, manifest2.GetAssetBundleHash(abInfo.name)))
                        {
                            countToDownload++;
                            realDownloadSize += abInfo.size;
                            requiredDiskSpace += abInfo.size;
                        }
                        
                        // A request starts here for every bundle: cached versions load from the
                        // cache and the others begin downloading now, checked against the
                        // descriptor's CRC when that value is nonzero, so Download only has to
                        // wait on them.
                        WWW www = WWW.LoadFromCacheOrDownload(abInfo.url, manifest2.GetAssetBundleHash(abInfo.name), abInfo.crc);
                        _downloadingWWWs.Add(abInfo.name, www);
                        _countToWWWLoad++;
                    }
                }
            }

            maniWWW.assetBundle.Unload(true);
            maniWWW.Dispose();
            maniWWW = null;

            // The callback runs only after both manifests were read and every request was started.
            if (callback != null)
                callback(this);
        }

        /// <summary>
        /// Waits on each stored request in turn. A request whose bundle comes back null is skipped
        /// without being counted, which leaves the count short, so the callback never runs and the
        /// requests are kept.
        /// </summary>
        public IEnumerator LocalLoading(DownloadDelegate callback)
        {
            NguiController.instance.ShowProgressDialog();
            downloadStep = DownloadStep.LOCALLOADING;

            foreach (var pair in _localLoadingRequests)
            {
                var request = pair.Value;
                yield return request;

                if (request.isDone)
                {
                    string assetBundleName = pair.Key;
                    var assetBundle = request.assetBundle;

                    if (assetBundle == null)
                        continue;

                    _localLoadedCount++;
                    _loadedAssetBundles.Add(assetBundleName, assetBundle);
                }
            }

            // The callback runs before the requests are cleared, so it can still read the progress
            // getters; after the clear, GetLocalLoadProgress reports 1 and the size getter reports
            // 0.
            if (countToLocalLoad == _localLoadedCount)
            {
                if (callback != null)
                    callback(this);

                _localLoadingRequests.Clear();
            }
        }

        /// <summary>
        /// Exits without waiting on anything when the server message is not initialised; otherwise
        /// it waits on each WWW in turn.
        /// </summary>
        public IEnumerator Download(DownloadDelegate callback)
        {
            if (!JWWW.instance.serverMessage.isInit)
                yield break;

            downloadStep = DownloadStep.DOWNLOAD;

            foreach (var pair in _downloadingWWWs)
            {
                var downloadingWWW = pair.Value;
                yield return downloadingWWW;

                // The first error stops the loop: later WWWs are neither waited on nor disposed,
                // and the callback does not run.
                if (!string.IsNullOrEmpty(downloadingWWW.error))
                    yield break;

                string assetBundleName = pair.Key;
                var assetBundle = downloadingWWW.assetBundle;

                if (assetBundle == null)
                    continue;

                _downloadedCount++;
                _loadedAssetBundles.Add(assetBundleName, assetBundle);
            }

            // Success needs every remote request, cached ones included, to yield a bundle, and the
            // WWWs are disposed only after the callback has run.
            if (_countToWWWLoad == _downloadedCount)
            {
                if (callback != null)
                    callback(this);

                foreach (KeyValuePair<string, WWW> pair in _downloadingWWWs)
                {
                    var www = pair.Value;
                    www.Dispose();
                    www = null;
                }

                _downloadingWWWs.Clear();
            }
        }

        /// <summary>
        /// Unload(true) also destroys every asset already loaded from each bundle, so objects still
        /// in use that came from them go missing.
        /// </summary>
        public void Destory()
        {
            foreach (KeyValuePair<string, AssetBundle> pair in _loadedAssetBundles)
            {
                var assetBundle = pair.Value;

                if (assetBundle != null)
                    assetBundle.Unload(true);
            }

            _loadedAssetBundles.Clear();
        }

        /// <summary>
        /// Counts remote requests, cached ones included, and drops to 0 after a successful
        /// Download.
        /// </summary>
        public int GetDownloadingAssetBundleCount()
        {
            return _downloadingWWWs.Count;
        }

        /// <summary>
        /// Reports the request currently being loaded; with no requests left it reports 1.
        /// </summary>
        public float GetLocalLoadProgress()
        {
            var assetBundleRequests = _localLoadingRequests.Values.ToList();
            if (assetBundleRequests.Count == 0)
                return 1f;
            // For example, with 3 requests and 1 bundle loaded this reads the second request; once
            // all 3 have loaded, it stays on the third until the list is cleared.
            int currentIndex = Mathf.Clamp(_localLoadedCount, 0, assetBundleRequests.Count - 1);
            return assetBundleRequests[currentIndex].progress;
        }

        /// <summary>
        /// Clamped by the number of requests, which includes cached bundles, so the index follows
        /// the request being waited on; with no requests left it reports 1.
        /// </summary>
        public float GetCurrentDownloadProgress()
        {
            var downloadingWWWList = _downloadingWWWs.Values.ToList();
            if (downloadingWWWList.Count == 0)
                return 1f;
            int currentIndex = Mathf.Clamp(_downloadedCount, 0, downloadingWWWList.Count - 1);
            return downloadingWWWList[currentIndex].progress;
        }

        public string GetLocalLoadToString()
        {
            // With countToLocalLoad at 3, one loaded bundle gives 2/3 and three loaded bundles
            // stay at 3/3; with nothing to load, Mathf.Clamp returns the upper bound -1, which
            // gives 0/0.
            int currentIndex = Mathf.Clamp(_localLoadedCount, 0, countToLocalLoad - 1);
            return (currentIndex + 1).ToString() + "/" + countToLocalLoad.ToString();;
        }

        public string GetDownloadToString()
        {
            // _downloadedCount also counts cached bundles: with 5 requests of which 2 are
            // uncached, 3 taken bundles clamp the index to 1 and show 2/2.
            int currentIndex = Mathf.Clamp(_downloadedCount, 0, countToDownload - 1);
            return (currentIndex + 1).ToString() + "/" + countToDownload.ToString();
        }

        public long GetSizeOfLocalLoadAssetBundle()
        {
            // Returns 0 before touching _rvd when no requests are held, so it works even before
            // PrepareDownload has run.
            var nameList = _localLoadingRequests.Keys.ToList();
            if (nameList.Count == 0)
                return 0;
            int currentIndex = Mathf.Clamp(_localLoadedCount, 0, nameList.Count - 1);
            string name = nameList[currentIndex];
            AssetBundleInfo info = null;

            // The first descriptor entry with a matching name wins.
            foreach (var abInfo in _rvd.AssetBundles)
            {
                if (abInfo.name == name)
                {
                    info = abInfo;
                    break;
                }
            }

            if (info == null)
                return 0;

            return info.size;
        }

        public long GetSizeOfDownloadingAssetBundle()
        {
            var nameList = _downloadingWWWs.Keys.ToList();
            if (nameList.Count == 0)
                return 0;
            int currentIndex = Mathf.Clamp(_downloadedCount, 0, nameList.Count - 1);
            string name = nameList[currentIndex];
            AssetBundleInfo info = null;

            // With no break, the last descriptor entry with a matching name wins, unlike the local
            // lookup, which takes the first.
            foreach (var abInfo in _rvd.AssetBundles)
            {
                if (abInfo.name == name)
                    info = abInfo;
            }

            if (info == null)
                return 0;

            return info.size;
        }
    }
}
