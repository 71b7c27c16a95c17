// Stand-in for the Unity engine: application state, time, logging and object lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_DataPath;

        /// <summary>Play mode flag; the editor stand-in sets it when entering or leaving play mode.</summary>
        public static bool isPlaying { get; set; }

        /// <summary>The Assets folder of the project: [current directory]/Assets unless the host set another one.</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/'); }
            set { s_DataPath = value?.Replace('\\', '/'); }
        }

        /// <summary>The editor platform of the machine running the host.</summary>
        public static RuntimePlatform platform
        {
            get {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) { return RuntimePlatform.OSXEditor; }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) { return RuntimePlatform.WindowsEditor; }
                return RuntimePlatform.LinuxEditor;
            }
        }
    }

    /// <summary>Time from a host clock: it only moves when the host calls HostAdvance.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Host hook: advances the clock by a frame of the given length.</summary>
        public static void HostAdvance(float seconds)
        {
            if (seconds < 0f) { throw new ArgumentOutOfRangeException(nameof(seconds)); }
            realtimeSinceStartup += seconds;
            unscaledDeltaTime = seconds;
            deltaTime = seconds;
            time += seconds;
        }
    }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            var line = type == LogType.Log ? text : (type == LogType.Warning ? "Warning: " : "Error: ") + text;
            if (type == LogType.Log) { Console.Out.WriteLine(line); } else { Console.Error.WriteLine(line); }
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
    }

    public static class Resources
    {
        /// <summary>Host hook: loads an asset from a Resources folder by its path without extension (set by the editor stand-in).</summary>
        public static Func<string, Type, Object> HostLoader { get; set; }

        /// <summary>Every live object of the type, assets and inactive objects included.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (var obj in Object.LiveObjects()) {
                if (type.IsInstanceOfType(obj)) { result.Add(obj); }
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = FindObjectsOfTypeAll(typeof(T));
            var result = new T[found.Length];
            for (int i = 0; i < found.Length; ++i) { result[i] = (T)found[i]; }
            return result;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var obj = HostLoader?.Invoke(path, systemTypeInstance);
            return obj != null && systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
    }
}
