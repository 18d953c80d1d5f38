// Stand-in for the Unity engine (a host program, not rebuilt): the host's frame loop.
// Plain but real behaviour so the game's code can run: calls the scripts' message methods (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) by reflection, runs coroutines, invokes and pending destroys,
// and advances Time by a fixed step per frame. A test or the program's start calls RunFrames/Step.
// The host also makes the engine's assets: prefabs (MakeAsset, handed to Resources.AddAsset) and scenes (AddScene),
// whose objects are made and woken when Application.LoadLevel/LoadLevelAdditive loads them at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Each Step advances Time by exactly this thirtieth of a second, whatever time really
        /// passes; in Unity, deltaTime measures each real frame.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static readonly Stack<List<GameObject>> assetScopes = new Stack<List<GameObject>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<string, bool>> pendingLevels = new List<KeyValuePair<string, bool>>();

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>
        /// Unlike Unity, no FixedUpdate, OnGUI or physics and rendering messages are ever sent
        /// here. A frame is Start, Update, due invokes, coroutines, LateUpdate, end-of-frame
        /// coroutines, due destroys, then level loads.
        /// </summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && Running(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Behaviours()) if (b.started && Running(b)) Send(b, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour b in Behaviours()) if (b.started && Running(b)) Send(b, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            RunLevelLoads();
        }

        // Destroys every object not kept by DontDestroyOnLoad (a scene change).
        public static void UnloadScene()
        {
            foreach (GameObject g in GameObjects()) if (g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
        }

        // Destroys every object, kept ones too, as the engine does when the player quits.
        public static void UnloadAll()
        {
            pendingLevels.Clear();
            foreach (GameObject g in GameObjects()) if (g.transform.parent == null) DestroyNow(g);
        }

        static bool Running(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in objects) foreach (Component c in g.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static MethodInfo FindMethod(Type type, string name, int maxArgs)
        {
            string key = type.FullName + ":" + name + ":" + maxArgs;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxArgs && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }

        internal static object Call(MonoBehaviour b, MethodInfo m, object arg)
        {
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name, 0);
            if (m == null) return;
            IEnumerator routine = Call(b, m, null) as IEnumerator;
            if (routine != null) StartCoroutine(b, routine);
        }

        // ---- object model ----

        internal static void Register(GameObject g)
        {
            if (assetScopes.Count == 0)
            {
                objects.Add(g);
                return;
            }
            g.isAsset = true;
            assetScopes.Peek().Add(g);
        }

        // ---- assets and scenes (the host's part) ----

        // Runs make with every GameObject it makes being an asset: out of the scene, its scripts not woken.
        public static T MakeAsset<T>(Func<T> make)
        {
            T result = default(T);
            MakeAssets(() => result = make());
            return result;
        }

        static List<GameObject> MakeAssets(Action make)
        {
            List<GameObject> made = new List<GameObject>();
            assetScopes.Push(made);
            try
            {
                make();
            }
            finally
            {
                assetScopes.Pop();
            }
            return made;
        }

        // The objects of the named scene are the ones make makes, each time the scene is loaded.
        public static void AddScene(string name, Action make) { scenes[name] = make; }

        internal static void LoadLevel(string name, bool additive) { pendingLevels.Add(new KeyValuePair<string, bool>(name, additive)); }

        // Loads the scenes asked for during the frame: a whole load first unloads the current scene; then the scene's
        // objects are made, put into the scene, and woken.
        static void RunLevelLoads()
        {
            foreach (KeyValuePair<string, bool> level in pendingLevels.ToArray())
            {
                pendingLevels.Remove(level);
                Action make;
                if (!scenes.TryGetValue(level.Key, out make))
                {
                    Debug.LogError("Scene '" + level.Key + "' couldn't be loaded because it has not been added to the build settings.");
                    continue;
                }
                if (!level.Value) UnloadScene();
                List<GameObject> sceneObjects = MakeAssets(make);
                foreach (GameObject g in sceneObjects)
                {
                    g.isAsset = false;
                    objects.Add(g);
                }
                foreach (GameObject g in sceneObjects)
                {
                    if (!g.activeInHierarchy) continue;
                    foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Wake((MonoBehaviour)c);
                }
            }
        }

        internal static List<GameObject> GameObjects() { return new List<GameObject>(objects); }

        internal static List<Object> LiveObjects(Type type)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject g in objects)
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) list.Add(g);
                foreach (Component c in g.components) if (type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        internal static void KeepOnLoad(Object obj)
        {
            GameObject g = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
            if (g != null) g.transform.root.gameObject.keepOnLoad = true;
        }

        internal static Component AddComponent(GameObject g, Type type, bool wake)
        {
            if (wake)
            {
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type needed in r.types) if (g.GetComponent(needed) == null) AddComponent(g, needed, wake);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = g;
            g.components.Add(c);
            MonoBehaviour b = c as MonoBehaviour;
            if (wake && b != null && g.activeInHierarchy && !g.isAsset) Wake(b);
            return c;
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableSent && !b.destroyed)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            Send(b, "OnDisable");
        }

        static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform child in t.children) Subtree(child, into);
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g.activeSelfFlag == value) return;
            if (g.isAsset)
            {
                g.activeSelfFlag = value;
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Subtree(g.transform, tree);
            List<bool> before = tree.ConvertAll(x => x.activeInHierarchy);
            g.activeSelfFlag = value;
            for (int i = 0; i < tree.Count; i++)
            {
                if (tree[i].activeInHierarchy == before[i]) continue;
                foreach (Component c in tree[i].components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null) continue;
                    if (before[i]) Sleep(b); else Wake(b);
                    if (before[i]) coroutines.RemoveAll(co => co.owner == b);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj) pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> p in pendingDestroys.ToArray())
            {
                if (p.Value > Time.time) continue;
                pendingDestroys.Remove(p);
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject)
            {
                GameObject g = (GameObject)obj;
                List<GameObject> tree = new List<GameObject>();
                Subtree(g.transform, tree);
                foreach (GameObject x in tree) foreach (Component c in x.components.ToArray()) if (c is MonoBehaviour) Sleep((MonoBehaviour)c);
                foreach (GameObject x in tree)
                {
                    foreach (Component c in x.components.ToArray()) DestroyComponent(c);
                    x.destroyed = true;
                    objects.Remove(x);
                }
                g.transform.SetParent(null, false);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform of '" + obj.name + "' is not allowed; destroy its GameObject.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                if (c is MonoBehaviour) Sleep((MonoBehaviour)c);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                coroutines.RemoveAll(co => co.owner == b);
                invokes.RemoveAll(i => i.owner == b);
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- instantiate ----

        // Copies an object; a GameObject (or a component's GameObject) is copied with its children and scripts,
        // placed at position/rotation when place is set, and then woken.
        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            GameObject root = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (root == null) return original.CloneShallow();
            List<GameObject> tree = new List<GameObject>();
            Subtree(root.transform, tree);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            foreach (GameObject x in tree)
            {
                GameObject copy = new GameObject(x == root ? x.name + "(Clone)" : x.name);
                copy.activeSelfFlag = x.activeSelfFlag;
                copy.tag = x.tag;
                copy.layer = x.layer;
                map[x] = copy;
                map[x.transform] = copy.transform;
                foreach (Component c in x.components)
                {
                    if (c is Transform) continue;
                    map[c] = AddComponent(copy, c.GetType(), false);
                }
            }
            foreach (GameObject x in tree)
            {
                Transform t = x.transform, ct = ((GameObject)map[x]).transform;
                if (x != root) ct.SetParent((Transform)map[t.parent], false);
                ct.localPosition = t.localPosition;
                ct.localRotation = t.localRotation;
                ct.localScale = t.localScale;
                foreach (Component c in x.components)
                {
                    if (c is Transform) continue;
                    CopyFields(c, (Component)map[c], map);
                    if (c is Behaviour) ((Behaviour)map[c]).enabled = ((Behaviour)c).enabled;
                }
            }
            GameObject rootCopy = (GameObject)map[root];
            if (place)
            {
                rootCopy.transform.position = position;
                rootCopy.transform.rotation = rotation;
            }
            if (rootCopy.activeInHierarchy && !rootCopy.isAsset)
            {
                foreach (GameObject x in tree)
                {
                    GameObject copy = (GameObject)map[x];
                    if (!copy.activeInHierarchy) continue;
                    foreach (Component c in copy.components.ToArray()) if (c is MonoBehaviour) Wake((MonoBehaviour)c);
                }
            }
            return map[original];
        }

        // Copies the fields of an engine component, or the serialized fields (public, or marked SerializeField) of a script,
        // pointing references into the copied tree.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool all = !(from is MonoBehaviour);
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!all && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (o != null) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array)
            {
                Array a = (Array)((Array)value).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
                return a;
            }
            if (value is IList && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other reference value, such as an instance of a serializable class, ends up
            // shared by the original and the copy. Unity's Instantiate copies such serialized
            // values, so a change made through one shows in the other only in this stub.
            return value;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object of " + owner.GetType().Name + " is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Stops the given coroutine of owner, or all of them when none is given.
        internal static void StopCoroutines(MonoBehaviour owner, Coroutine which)
        {
            coroutines.RemoveAll(co => co.owner == owner && (which == null || which == co));
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.stack.Clear();
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    co.stack.Push((IEnumerator)y);
                    continue;
                }
                co.wait = y;
                if (y is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(co);
                    continue;
                }
                object w = co.wait;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || co.lastFrame == Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= co.waitUntil;
                else if (w is Coroutine) ready = ((Coroutine)w).done;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else ready = true;
                if (ready) Advance(co);
            }
        }

        // ---- invokes ----

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Exists(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.due > Time.time || !invokes.Contains(i)) continue;
                if (i.repeat > 0f) i.due += i.repeat; else invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, m, null);
            }
        }
    }
}
