// Stand-in for the Unity engine: the base of every engine object, with instance ids and names.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID = 1;
        private static readonly Dictionary<int, Object> s_Objects = new Dictionary<int, Object>();

        private readonly int m_InstanceID;
        private bool m_Destroyed;

        public string name { get; set; }

        public Object()
        {
            m_InstanceID = s_NextInstanceID++;
            s_Objects[m_InstanceID] = this;
        }

        public int GetInstanceID() { return m_InstanceID; }

        /// <summary>Finds a live object by its instance id (used by the editor's InstanceIDToObject).</summary>
        public static Object FindByInstanceID(int instanceID)
        {
            return s_Objects.TryGetValue(instanceID, out var obj) && !obj.m_Destroyed ? obj : null;
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null) { return; }
            obj.m_Destroyed = true;
            s_Objects.Remove(obj.m_InstanceID);
            obj.OnDestroyed();
        }

        public static void Destroy(Object obj) { DestroyImmediate(obj); }

        /// <summary>Called when the object is destroyed, so that owners can drop it.</summary>
        protected virtual void OnDestroyed() { }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other is Object o && IsNull(this) && IsNull(o)); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        private static bool IsNull(Object obj) { return obj is null || obj.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a)) { return IsNull(b); }
            if (IsNull(b)) { return false; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object obj) { return !IsNull(obj); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(System.Type type)
        {
            var instance = (ScriptableObject)System.Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            instance.Awake();
            instance.OnEnable();
            return instance;
        }

        private void Awake() { InvokeMessage("Awake"); }

        private void OnEnable() { InvokeMessage("OnEnable"); }

        /// <summary>Calls a Unity message method (Awake, OnEnable, …) declared by the subclass, as the engine does.</summary>
        protected internal void InvokeMessage(string message)
        {
            for (var type = GetType(); type != null && type != typeof(ScriptableObject); type = type.BaseType) {
                var method = type.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }
    }
}
