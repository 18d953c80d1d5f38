// Stand-in for the Unity engine (a host program, not rebuilt): the bridge to Java on Android. This host has no Java
// VM: calls do nothing and return the type's default value (null for objects).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return default(T); }

        public T Get<T>(string fieldName) { return default(T); }

        public T GetStatic<T>(string fieldName) { return default(T); }

        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
