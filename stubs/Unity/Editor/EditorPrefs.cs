// Stand-in for the Unity editor: editor preferences, kept in memory for the life of the process.
using System.Collections.Generic;

namespace UnityEditor
{
    public sealed class EditorPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        private static T Get<T>(string key, T defaultValue) { return s_Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue; }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static bool GetBool(string key, bool defaultValue = false) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetBool(string key, bool value) { s_Values[key] = value; }

        public static void DeleteKey(string key) { s_Values.Remove(key); }
    }
}
