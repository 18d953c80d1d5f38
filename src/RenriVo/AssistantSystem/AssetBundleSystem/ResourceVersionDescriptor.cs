/*
 * Holds a resource version descriptor: a build type, a version number and a list of bundle
 * entries. It is built from a JSON string or a file through MiniJSON, or added to in code, and
 * entries are looked up by name. Deserializing also stores the version in PlayerPrefs under
 * CURRENT_RESOURCE_VERSION, and LoadResourceVersion reads it back.
 */
using RenriVo.Base;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace RenriVo.AssistantSystem.AssetBundleSystem
{
    // {"BuildType":"editor", "Version":1, "AssetBundles":[{"url":"0\/title\/title_pc.ab", "name":"title", "hash":"62b829c55b8ee1a21202caa296b08781", "crc":3490109530, "size":798333, "loadingInLocal":true}]}
    public class ResourceVersionDescriptor
    {
        public string BuildType;
        public int Version;
        public List<AssetBundleInfo> AssetBundles = new List<AssetBundleInfo>();

        public ResourceVersionDescriptor()
        {
        }

        public ResourceVersionDescriptor(string data)
        {
            var desc = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
            Deserialize(desc);
        }

        public void AddAssetBundleInfo(string name, uint crc, long size, bool loadingInLocal)
        {
            AssetBundleInfo ab = null;

            // The loop has no break, so with duplicate names the last match is updated; an
            // existing entry keeps its url and loadingInLocal and only receives the new crc and
            // size.
            foreach (var assetBundle in AssetBundles)
            {
                if (assetBundle.name == name)
                {
                    ab = assetBundle;
                }
            }

            if (ab == null)
            {
                ab = new AssetBundleInfo();
                AssetBundles.Add(ab);
                ab.name = name;
                // New entries use the name as their url.
                ab.url = name;
                ab.loadingInLocal = loadingInLocal;
            }

            ab.crc = crc;
            ab.size = size;
        }

        /// <summary>
        /// Returns the first entry whose name matches exactly, including case, or null if none
        /// does.
        /// </summary>
        public AssetBundleInfo GetAssetBundleInfoByName(string assetBundleName)
        {
            foreach (var ab in AssetBundles)
            {
                if (ab.name == assetBundleName)
                {
                    return ab;
                }
            }
            return null;
        }

        public static ResourceVersionDescriptor Load(string filename)
        {
            // Reads the whole file as text and parses it; a missing file throws from StreamReader,
            // and the reader is closed either way.
            using (StreamReader sr = new StreamReader(filename))
            {
                return new ResourceVersionDescriptor(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// A malformed descriptor, or one without an "AssetBundles" list, throws to the caller; the
        /// version is saved only once the list has been read.
        /// </summary>
        public void Deserialize(Dictionary<string, object> dic)
        {
            try
            {
                BuildType = dic.GetString("BuildType");
                Version = dic.GetInt("Version");

                // The list is built separately and assigned at the end, so a failure partway
                // leaves the previous AssetBundles in place, though BuildType and Version are
                // already overwritten.
                var assetBundleInfoList = new List<AssetBundleInfo>();
                var data = dic.GetObject("AssetBundles") as List<object>;

                foreach (var e in data)
                {
                    var assetBundle = e as Dictionary<string, object>;

                    AssetBundleInfo assetBundleInfo = new AssetBundleInfo();
                    assetBundleInfo.Deserialize(assetBundle);
                    assetBundleInfoList.Add(assetBundleInfo);
                }

                AssetBundles = assetBundleInfoList;
                SaveResourceVersion(Version);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public static void SaveResourceVersion(int version)
        {
            PlayerPrefs.SetInt("CURRENT_RESOURCE_VERSION", version);
            // PlayerPrefs.Save writes the value to disk at once instead of waiting for the
            // application to quit.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A stored value wins; RenriVoUtility.resourceVersion is used only when nothing is stored
        /// and it is above zero.
        /// </summary>
        public static int LoadResourceVersion()
        {
            int defaultValue = 0;

            if (RenriVoUtility.resourceVersion > 0)
                defaultValue = RenriVoUtility.resourceVersion;

            // For example, with nothing stored and resourceVersion at 4 this returns 4, with
            // resourceVersion at -1 it returns 0, and a stored 7 returns 7 in both cases.
            return PlayerPrefs.GetInt("CURRENT_RESOURCE_VERSION", defaultValue);
        }
    }
}
