// Stand-in for the Unity editor: dialogs and file panels answered by the host, dirty marks and object lookup.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class EditorUtility
    {
        /// <summary>The host's answers to the next dialogs (true = ok).</summary>
        public static readonly Queue<bool> HostDialogAnswers = new Queue<bool>();
        /// <summary>The host's answers to the next file panels (a full path, or "" to cancel).</summary>
        public static readonly Queue<string> HostFilePanelAnswers = new Queue<string>();
        /// <summary>The dialogs and panels shown so far ("title: message"), for the host to display.</summary>
        public static readonly List<string> HostShown = new List<string>();

        private static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            HostShown.Add(title + ": " + message);
            if (HostDialogAnswers.Count == 0) { throw new InvalidOperationException("No answer given by the host"); }
            return HostDialogAnswers.Dequeue();
        }

        /// <summary>The path the host chose, or "" when it cancelled.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            HostShown.Add(title + ": " + defaultName);
            if (HostFilePanelAnswers.Count == 0) { throw new InvalidOperationException("No answer given by the host"); }
            return HostFilePanelAnswers.Dequeue() ?? string.Empty;
        }

        public static void SetDirty(Object target)
        {
            if (target != null) { s_Dirty.Add(target); }
        }

        public static bool IsDirty(Object target) { return target != null && s_Dirty.Contains(target); }

        public static Object InstanceIDToObject(int instanceID) { return Object.FindByInstanceID(instanceID); }
    }
}
