// Stand-in for the Unity editor: the editor's selection, raising selectionChanged when it changes.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Selection
    {
        private static Object s_ActiveObject;

        public static Action selectionChanged;

        /// <summary>The selected object (null once it is destroyed); a change raises selectionChanged.</summary>
        public static Object activeObject
        {
            get => s_ActiveObject != null ? s_ActiveObject : null;
            set {
                var next = value != null ? value : null;
                if (ReferenceEquals(next, activeObject)) { return; }
                s_ActiveObject = next;
                selectionChanged?.Invoke();
            }
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject;
            set => activeObject = value;
        }
    }
}
