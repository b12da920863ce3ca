// Stand-in for Unity's Android bridge. The host's activity exists only when the host has set a
// package name (stand-in only); else, as off a phone, the lookup throws. Starting an activity
// prints the intent's class and extras on one line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Stand-in only: the host activity's package name; null off a phone.</summary>
        public static string HostPackageName;

        /// <summary>Stand-in only: the line printed for the last activity started.</summary>
        public static string LastStartedActivity;

        private string _ClassName;
        private List<string> _Values = new List<string>();

        public AndroidJavaObject(string className, params object[] args)
        {
            _ClassName = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getPackageName")
                return (T)(object)HostPackageName;
            if (methodName == "setClassName")
                _ClassName = args[0] + "/" + args[1];
            if (methodName == "putExtra")
                _Values.Add(args[0] + "=" + args[1]);
            return (T)(object)this;
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "startActivity")
            {
                AndroidJavaObject intent = (AndroidJavaObject)args[0];
                LastStartedActivity = "[startActivity] " + intent._ClassName + " " + string.Join(" ", intent._Values);
                Console.Out.WriteLine(LastStartedActivity);
            }
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (HostPackageName == null)
                throw new Exception("AndroidJavaClass: no Android activity (not running on a phone)");
            return (T)(object)new AndroidJavaObject("android.app.Activity");
        }
    }
}
