// Stand-in for the Unity engine (a host program, not rebuilt): the base of every engine object.
// Plain but real behaviour so the game's code can run: names, destroy (a destroyed object compares equal to null),
// instantiate (copies a GameObject tree with its components' fields) and finding live objects.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objName;
        internal bool destroyed;

        public virtual string name { get { return objName; } set { objName = value; } }

        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        /// <summary>
        /// Two distinct destroyed objects are unequal here, unlike Unity, whose Equals treats both
        /// as null and so calls them equal.
        /// </summary>
        public override bool Equals(object other) { return other is Object ? ReferenceEquals(this, other) : other == null && IsNull(this); }

        public override int GetHashCode() { return instanceId; }

        /// <summary>
        /// The short type name is used, giving "Cube (GameObject)", where Unity prints the full
        /// name, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { EngineLoop.ScheduleDestroy(obj, t); }

        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target) { EngineLoop.KeepOnLoad(target); }

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        public static Object Instantiate(Object original) { return EngineLoop.Clone(original, false, Vector3.zero, Quaternion.identity); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineLoop.Clone(original, true, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.LiveObjects(type)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) { return EngineLoop.LiveObjects(type).ToArray(); }
    }
}
