// Stand-in for the Unity engine (a host program, not rebuilt): a scene object holding components and child objects.
// Plain but real behaviour so the game's code can run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;
        // An asset (a prefab, or a scene's object before the scene is loaded) is not in the scene: its scripts don't run
        // and nothing finds it; Instantiate copies it into the scene.
        internal bool isAsset;
        readonly Transform transformC;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformC = (Transform)AddComponent(typeof(Transform));
            EngineLoop.Register(this);
        }

        public Transform transform { get { return transformC; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string can be stored here, unlike Unity, where tag is a property that throws for a
        /// tag the project does not define.
        /// </summary>
        public string tag = "Untagged";

        public int layer;

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy { get { return activeSelfFlag && (transformC.parentT == null || transformC.parentT.gameObject.activeInHierarchy); } }

        public void SetActive(bool value) { EngineLoop.SetActive(this, value); }

        public Component AddComponent(Type componentType) { return EngineLoop.AddComponent(this, componentType, true); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(transformC, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components) if (c is T) list.Add((T)(object)c);
            foreach (Transform child in t.children) Collect(child, includeInactive, list);
        }

        // Calls the named method (with no or one argument) on every script of this object.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver) NoReceiver(methodName);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        // Sends the message to this object and every active child below it.
        public void BroadcastMessage(string methodName, object parameter)
        {
            bool received = false;
            foreach (Transform t in GetComponentsInChildren<Transform>(false)) received |= t.gameObject.Deliver(methodName, parameter);
            if (!received) NoReceiver(methodName);
        }

        bool Deliver(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.destroyed) continue;
                MethodInfo m = EngineLoop.FindMethod(b.GetType(), methodName, 1);
                if (m == null) continue;
                received = true;
                EngineLoop.Call(b, m, value);
            }
            return received;
        }

        static void NoReceiver(string methodName) { Debug.LogError("SendMessage " + methodName + " has no receiver!"); }

        /// <summary>
        /// Only the whole name is matched, so a path such as "Parent/Child" finds nothing here,
        /// unlike Unity, which follows such a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in EngineLoop.GameObjects()) if (g.activeInHierarchy && g.name == name) return g;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in EngineLoop.GameObjects()) if (g.activeInHierarchy && g.tag == tag) return g;
            return null;
        }
    }
}
