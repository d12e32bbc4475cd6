// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject): the app shell's activity is played
// by the host, which installs a handler for currentActivity.Call(...); with none, the call is logged.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>Host-only: receives every call on the current activity (method name, arguments).</summary>
        public static Action<string, object[]> ActivityHandler;

        public void Call(string methodName, params object[] args)
        {
            if (ActivityHandler != null) ActivityHandler(methodName, args);
            else Debug.Log("Android activity: " + methodName + "(" + string.Join(", ", args) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject, new() => new T();
    }
}
