// Stand-in for the Unity engine: game objects, their components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        internal bool m_Dying;

        public GameObject() : this("New Game Object") { }

        /// <summary>A new root game object of the active scene, with its transform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            m_Components.Add(new Transform { m_GameObject = this });
            SceneManager.AddRoot(this, SceneManager.GetActiveScene().handle);
        }

        public Transform transform => (Transform)m_Components[0];
        public Scene scene => SceneManager.SceneFromHandle(transform.root.gameObject.m_SceneHandle);

        public bool activeInHierarchy
        {
            get {
                for (var t = transform; t != null; t = t.parent) {
                    if (!t.gameObject.m_ActiveSelf) { return false; }
                }
                return true;
            }
        }

        /// <summary>True when the object is active in the hierarchy of a loaded scene: only then do its behaviours get messages.</summary>
        internal bool isLive => activeInHierarchy && scene.isLoaded;

        /// <summary>Runs a change of activity, parent or scene, then sends OnDisable to the behaviours of the hierarchy that stopped running,
        /// and Awake (once) and OnEnable to those that started.</summary>
        internal void ApplyChange(Action change)
        {
            var behaviours = GetComponentsInChildren<Behaviour>(true);
            var wasRunning = new bool[behaviours.Length];
            for (int i = 0; i < behaviours.Length; ++i) { wasRunning[i] = behaviours[i].isActiveAndEnabled; }
            change();
            for (int i = 0; i < behaviours.Length; ++i) {
                if (wasRunning[i] && !IsNull(behaviours[i]) && !behaviours[i].isActiveAndEnabled) { behaviours[i].SendDisable(); }
            }
            for (int i = 0; i < behaviours.Length; ++i) {
                var behaviour = behaviours[i];
                if (IsNull(behaviour) || !behaviour.m_GameObject.isLive) { continue; }
                behaviour.SendAwake();
                if (!wasRunning[i] && behaviour.isActiveAndEnabled) { behaviour.SendEnable(); }
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Creates the component and adds it; a behaviour of a running object then gets Awake and (when enabled) OnEnable.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null) { throw new ArgumentNullException(nameof(componentType)); }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform)) {
                throw new ArgumentException("AddComponent: the type " + componentType.Name + " cannot be added to a game object.");
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is Behaviour behaviour && isLive) {
                behaviour.SendAwake();
                if (!IsNull(behaviour) && behaviour.isActiveAndEnabled) { behaviour.SendEnable(); }
            }
            return component;
        }

        internal void RemoveComponent(Component component) { m_Components.Remove(component); }

        /// <summary>The first component of the type (a class or an interface), or null.</summary>
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var component in m_Components) {
                if (type.IsInstanceOfType(component)) { return component; }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var component in m_Components) {
                if (component is T typed) { list.Add(typed); }
            }
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var component in m_Components) {
                if (type.IsInstanceOfType(component)) { list.Add(component); }
            }
            return list.ToArray();
        }

        /// <summary>Components of this object and its descendants, depth first; those of inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) { return; }
            list.AddRange(GetComponents<T>());
            foreach (var child in transform.m_Children) { child.gameObject.CollectInChildren(list, includeInactive); }
        }

        /// <summary>A copy of the object, its components (serialized fields) and its children; references to objects inside the
        /// hierarchy point to their copies. The copy (in the active scene, or in none for a prefab asset) starts running once complete.</summary>
        internal GameObject Clone(bool asPrefabAsset)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CreateCopy(null, asPrefabAsset, map);
            foreach (var pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) { ObjectCloner.CopySerializedFields(pair.Key, pair.Value, map); }
            }
            var active = m_ActiveSelf;
            copy.ApplyChange(() => copy.m_ActiveSelf = active);
            return copy;
        }

        /// <summary>Makes the (inactive) copies of the hierarchy's game objects and components, recording original to copy.</summary>
        private GameObject CreateCopy(Transform parent, bool asPrefabAsset, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null && !asPrefabAsset ? name + "(Clone)" : name);
            copy.m_ActiveSelf = false;
            if (asPrefabAsset) { SceneManager.HostMakePrefabAsset(copy); }
            if (parent != null) { copy.transform.SetParent(parent, false); }
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.hideFlags = hideFlags;
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (var component in m_Components) {
                if (component is Transform) { continue; }
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.m_GameObject = copy;
                copy.m_Components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in transform.m_Children) { child.gameObject.CreateCopy(copy.transform, false, map).m_ActiveSelf = child.gameObject.m_ActiveSelf; }
            return copy;
        }

        /// <summary>Destroys the children, then the components (OnDisable/OnDestroy), then leaves the parent or the scene.</summary>
        internal override void OnDestroying()
        {
            m_Dying = true;
            foreach (var child in transform.m_Children.ToArray()) { DestroyImmediate(child.gameObject); }
            for (int i = m_Components.Count - 1; i >= 0; --i) { DestroyImmediate(m_Components[i]); }
            if (transform.m_Parent != null) {
                transform.m_Parent.m_Children.Remove(transform);
            } else {
                SceneManager.RemoveRoot(this);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        /// <summary>A component is named after its game object.</summary>
        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) { m_GameObject.name = value; } else { base.name = value; } }
        }

        /// <summary>Destroying a component sends OnDisable (if it was running) and OnDestroy (if it got Awake).</summary>
        internal override void OnDestroying()
        {
            if (this is Transform && m_GameObject != null && !m_GameObject.m_Dying) {
                throw new InvalidOperationException("Destroying the transform component is not permitted. Destroy the game object instead.");
            }
            if (this is Behaviour behaviour && behaviour.isActiveAndEnabled) { behaviour.SendDisable(); }
            if (m_Awoken) { InvokeMessage("OnDestroy"); }
        }

        /// <summary>The component leaves its game object (the transform stays, so that a destroyed object still answers).</summary>
        protected override void OnDestroyed()
        {
            if (!(this is Transform)) { m_GameObject?.RemoveComponent(this); }
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        /// <summary>Enabling or disabling sends OnEnable/OnDisable when the game object is active in a loaded scene.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) { return; }
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.isLive) { return; }
                if (value) {
                    SendAwake();
                    SendEnable();
                } else {
                    SendDisable();
                }
            }
        }

        /// <summary>Enabled, on a game object active in a loaded scene (a prefab asset's behaviours never run).</summary>
        public bool isActiveAndEnabled => m_Enabled && !IsNull(m_GameObject) && m_GameObject.isLive;

        internal void SendAwake()
        {
            if (this is MonoBehaviour && !m_Awoken) {
                m_Awoken = true;
                InvokeMessage("Awake");
            }
        }

        internal void SendEnable() { InvokeMessage("OnEnable"); }

        internal void SendDisable() { InvokeMessage("OnDisable"); }
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position, rotation and scale of a game object and its place in the hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount => m_Children.Count;

        public Transform root
        {
            get {
                var t = this;
                while (t.m_Parent != null) { t = t.m_Parent; }
                return t;
            }
        }

        private Matrix4x4 localToWorldMatrix
        {
            get {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
            }
        }

        public Vector3 position
        {
            get { return m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition; }
            set { localPosition = m_Parent != null ? m_Parent.localToWorldMatrix.inverse.MultiplyPoint3x4(value) : value; }
        }

        /// <summary>The children, in order (a snapshot, so the hierarchy may change while iterating).</summary>
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        private bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.m_Parent) {
                if (t == other) { return true; }
            }
            return false;
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        /// <summary>Moves the object under a new parent (null: a root of its scene), keeping its world position when asked;
        /// behaviours whose running state changes get OnEnable/OnDisable.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) { return; }
            if (parent != null && parent.IsChildOf(this)) { throw new InvalidOperationException("A transform cannot be parented to its own child."); }
            var world = position;
            gameObject.ApplyChange(() => {
                var sceneHandle = root.gameObject.m_SceneHandle;
                if (m_Parent != null) {
                    m_Parent.m_Children.Remove(this);
                } else {
                    SceneManager.RemoveRoot(gameObject);
                }
                m_Parent = parent;
                if (parent != null) {
                    parent.m_Children.Add(this);
                } else {
                    SceneManager.AddRoot(gameObject, sceneHandle);
                }
            });
            if (worldPositionStays) { position = world; }
        }
    }
}
