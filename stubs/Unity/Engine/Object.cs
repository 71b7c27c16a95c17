// Stand-in for the Unity engine: the base of every engine object, with instance ids, names, destruction and lookup.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID = 1;
        private static readonly Dictionary<int, Object> s_Objects = new Dictionary<int, Object>();

        private readonly int m_InstanceID;
        private bool m_Destroyed;
        private string m_Name;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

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

        /// <summary>Every live object, in creation order.</summary>
        internal static List<Object> LiveObjects()
        {
            var list = new List<Object>(s_Objects.Values);
            list.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            return list;
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) { return; }
            // The messages run while the object is still alive, as in the engine.
            obj.OnDestroying();
            obj.m_Destroyed = true;
            s_Objects.Remove(obj.m_InstanceID);
            obj.OnDestroyed();
        }

        /// <summary>Called before the object is marked destroyed: sends OnDisable/OnDestroy, destroys owned objects.</summary>
        internal virtual void OnDestroying() { }

        /// <summary>Called when the object is destroyed, so that owners can drop it.</summary>
        protected virtual void OnDestroyed() { }

        /// <summary>The first (oldest) live object of the type; components and game objects count only when in a loaded scene.</summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var obj in LiveObjects()) {
                if (!(obj is T typed)) { continue; }
                GameObject gameObject = obj is Component component ? component.gameObject : obj as GameObject;
                if (!(gameObject is null) && !gameObject.isLive) { continue; }
                return typed;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        /// <summary>Copies the object: a game object with its components, or any other object by its serialized fields.</summary>
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) { throw new ArgumentException("The Object you want to instantiate is null."); }
            if (original is GameObject gameObject) { return gameObject.Clone(); }
            if (original is Component component) { return component.gameObject.Clone().GetComponent(component.GetType()); }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            ObjectCloner.CopySerializedFields(original, copy, new Dictionary<Object, Object> { { original, copy } });
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject) {
                copy.InvokeMessage("Awake");
                copy.InvokeMessage("OnEnable");
            }
            return copy;
        }

        /// <summary>Calls a message method (Awake, OnEnable, …) declared by the subclass, as the engine does.</summary>
        protected internal void InvokeMessage(string message)
        {
            for (var type = GetType(); type != null && type != typeof(Object); type = type.BaseType) {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) {
                    try {
                        method.Invoke(this, null);
                    } catch (TargetInvocationException e) {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other is Object o && IsNull(this) && IsNull(o)); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object obj) { return obj is null || obj.m_Destroyed; }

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

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            instance.InvokeMessage("Awake");
            instance.InvokeMessage("OnEnable");
            return instance;
        }

        internal override void OnDestroying()
        {
            InvokeMessage("OnDisable");
            InvokeMessage("OnDestroy");
        }
    }
}
