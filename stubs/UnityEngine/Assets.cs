// Stand-in for the Unity engine (a host program, not rebuilt): text assets, scriptable objects, Resources and asset
// bundles. Only text assets have content: Resources.Load reads them from files under the resources folder that ships
// with the program (environment variable UNITY_RESOURCES_PATH, else a folder "Resources" in the working directory,
// else one next to the program); a text asset with no file is not found (null). Art (textures, materials, clips,
// prefabs, ...) is a blank placeholder object with no content, and so is everything in an asset bundle, except what
// the host made and handed over for a path (AddAsset: the program's start makes its prefabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data = new byte[0];

        public TextAsset() { }

        internal TextAsset(byte[] data) { this.data = data; }

        public byte[] bytes { get { return data; } }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> hosted = new Dictionary<string, Object>();

        // The host hands over the asset (e.g. a prefab made with EngineLoop.MakeAsset) that Load gives for path.
        public static void AddAsset(string path, Object asset) { hosted[path] = asset; }

        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(root)) return root;
                root = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
                return Directory.Exists(root) ? root : Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        // The same path and type give the same object until it is unloaded or destroyed.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset != null) return asset;
            if (hosted.TryGetValue(path, out asset) && asset != null)
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) return ((GameObject)asset).GetComponent(systemTypeInstance);
            }
            asset = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) asset = ReadText(path);
            if (asset == null && systemTypeInstance != typeof(TextAsset)) asset = Placeholder(systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance, Path.GetFileName(path));
            if (asset != null) loaded[key] = asset;
            return asset;
        }

        // The file named path plus any extension under the resources folder.
        static TextAsset ReadText(string path)
        {
            string file = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(file), name = Path.GetFileName(file);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) != name) continue;
                TextAsset t = new TextAsset(File.ReadAllBytes(f));
                t.name = name;
                return t;
            }
            return null;
        }

        // A blank object of the asked type; a prefab is a GameObject asset, out of the scene.
        internal static Object Placeholder(Type type, string name)
        {
            Object o;
            if (type == typeof(GameObject)) o = EngineLoop.MakeAsset(() => new GameObject(name));
            else if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type)) return null;
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        // Assets are not held by anything else here, so there is nothing more to free.
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(loaded))
                if (ReferenceEquals(entry.Value, assetToUnload)) loaded.Remove(entry.Key);
        }
    }

    public struct Hash128 { }

    // The download cache: nothing is cached on this host, so every bundle is downloaded again.
    public static class Caching
    {
        public static bool ready { get { return true; } }

        public static long maximumAvailableDiskSpace;

        public static bool CleanCache() { return true; }

        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
    }

    // A bundle's data is not read here: it holds no assets, and asking for one gives a blank placeholder.
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            return new AssetBundleCreateRequest { assetBundle = bundle };
        }

        public string[] GetAllAssetNames() { return new string[0]; }

        public Object LoadAsset(string name, Type type) { return Resources.Placeholder(type, Path.GetFileNameWithoutExtension(name)); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }

        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
