// Stand-in for Unity's Android bridge (AndroidJavaClass/Object), Handheld and SystemInfo: Java calls are only
// logged and never call back; the device's identity is what the host set.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Desktop = 3 }
    public enum FullScreenMovieControlMode { Full = 0, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1 }

    /// <summary>Each Java call is logged as "AndroidJava: class.method(args)" and returns the default value;
    /// a Java object asked for (such as UnityPlayer.currentActivity) is another logging handle.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string javaName;
        internal AndroidJavaObject(string className) { javaName = className; }
        public AndroidJavaObject(string className, params object[] args) : this(className) { Log("<init>", args); }

        public void Call(string methodName, params object[] args) { Log(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
        public T GetStatic<T>(string fieldName) { return Result<T>(fieldName); }
        public void Dispose() { }
        public override string ToString() { return javaName; }

        T Result<T>(string member)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(javaName + "." + member);
            return default(T);
        }

        void Log(string method, object[] args)
        {
            Debug.Log("AndroidJava: " + javaName + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(Show)) + ")");
        }
        static string Show(object a)
        {
            if (a == null) return "null";
            if (a is Array arr && !(a is string)) return "[" + string.Join(", ", arr.Cast<object>().Select(Show)) + "]";
            return a.ToString();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie(" + path + ")");
            return true;
        }
        public static void Vibrate() { Debug.Log("Handheld.Vibrate()"); }
    }

    public static class SystemInfo
    {
        /// <summary>Stand-in only: the device id the host gives this machine.</summary>
        public static string HostDeviceId = "0123456789abcdef";
        /// <summary>Stand-in only: the device model the host gives this machine.</summary>
        public static string HostDeviceModel = "Stand-in TV box";

        public static string deviceUniqueIdentifier { get { return HostDeviceId; } }
        public static string deviceModel { get { return HostDeviceModel; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return ProcLine("/proc/cpuinfo", "model name") ?? "unknown"; } }
        /// <summary>In megabytes, from /proc/meminfo.</summary>
        public static int systemMemorySize
        {
            get
            {
                var kb = (ProcLine("/proc/meminfo", "MemTotal") ?? "0").Split(' ')[0];
                return int.TryParse(kb, out var k) ? k / 1024 : 0;
            }
        }
        /// <summary>No graphics device: Unity's name for that case.</summary>
        public static string graphicsDeviceName { get { return "Null Device"; } }

        static string ProcLine(string file, string key)
        {
            if (!File.Exists(file)) return null;
            var line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key));
            return line == null ? null : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
