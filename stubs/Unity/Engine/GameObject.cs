// Stand-in for the Unity engine: game objects, their components, transforms and behaviours.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> m_Components = new List<Component>();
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
        public Scene scene => SceneManager.SceneFromHandle(m_SceneHandle);

        /// <summary>True when the object is in a loaded scene: only then do its behaviours run.</summary>
        internal bool isLive => scene.isLoaded;

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Creates the component and adds it.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null) { throw new ArgumentNullException(nameof(componentType)); }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform)) {
                throw new ArgumentException("AddComponent: the type " + componentType.Name + " cannot be added to a game object.");
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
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

        /// <summary>The components of the object (game objects have no children here); includeInactive makes no difference.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponents<T>(); }

        /// <summary>A copy of the object (in the active scene) and its components (serialized fields); references to objects inside it
        /// point to their copies.</summary>
        internal GameObject Clone()
        {
            var map = new Dictionary<Object, Object>();
            var copy = CreateCopy(map);
            foreach (var pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) { ObjectCloner.CopySerializedFields(pair.Key, pair.Value, map); }
            }
            return copy;
        }

        /// <summary>Makes the copies of the game object and its components, recording original to copy.</summary>
        private GameObject CreateCopy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name + "(Clone)");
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
            return copy;
        }

        /// <summary>Destroys the components, then leaves the scene.</summary>
        internal override void OnDestroying()
        {
            m_Dying = true;
            for (int i = m_Components.Count - 1; i >= 0; --i) { DestroyImmediate(m_Components[i]); }
            SceneManager.RemoveRoot(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        /// <summary>A component is named after its game object.</summary>
        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) { m_GameObject.name = value; } else { base.name = value; } }
        }

        /// <summary>Only the game object's own destruction may destroy its transform.</summary>
        internal override void OnDestroying()
        {
            if (this is Transform && m_GameObject != null && !m_GameObject.m_Dying) {
                throw new InvalidOperationException("Destroying the transform component is not permitted. Destroy the game object instead.");
            }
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

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>Enabled, on a game object in a loaded scene (a prefab asset's behaviours never run).</summary>
        public bool isActiveAndEnabled => m_Enabled && !IsNull(m_GameObject) && m_GameObject.isLive;
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position, rotation and scale of a game object (every game object is a root here).</summary>
    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>A root's position is its local position.</summary>
        public Vector3 position { get { return localPosition; } set { localPosition = value; } }
    }
}
