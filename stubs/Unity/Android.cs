// Stand-in for UnityEngine.AndroidJavaClass / AndroidJavaObject (the bridge to Java on Android).
// There is no Java runtime here: creating one throws, as calling Java off Android does.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) =>
            throw new PlatformNotSupportedException("No Android Java runtime: " + className);

        protected AndroidJavaObject() { }

        public T GetStatic<T>(string fieldName) => throw new PlatformNotSupportedException();
        public T Get<T>(string fieldName) => throw new PlatformNotSupportedException();
        public T Call<T>(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public void Call(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public T CallStatic<T>(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public void CallStatic(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        /// <summary>
        /// Dispose does nothing in this stub, where no Java reference is held; Unity's releases the
        /// object's reference to its Java object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) =>
            throw new PlatformNotSupportedException("No Android Java runtime: " + className);
    }
}
