// Stand-in for the Unity engine: scenes and the scene manager (one active scene holding the root game objects).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>A handle to a scene kept by the scene manager; default(Scene) is the invalid scene.</summary>
    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        [SerializeField] private int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public bool IsValid() { return SceneManager.Data(m_Handle) != null; }
        public string name => SceneManager.Data(m_Handle)?.Name;
        public string path => SceneManager.Data(m_Handle)?.Path ?? string.Empty;
        public bool isLoaded => SceneManager.Data(m_Handle) != null;

        public GameObject[] GetRootGameObjects()
        {
            var data = SceneManager.Data(m_Handle);
            if (data == null) { throw new ArgumentException("The scene is invalid."); }
            return data.Roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
        public override string ToString() { return name ?? "(invalid scene)"; }
    }

    public static class SceneManager
    {
        /// <summary>An open scene: its name, path and root game objects in order.</summary>
        internal class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static int s_NextHandle = 1;
        private static SceneData s_Active;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The open scenes (an "Untitled" scene is opened on first use).</summary>
        public static int sceneCount { get { EnsureScene(); return s_Scenes.Count; } }

        public static Scene GetActiveScene() { EnsureScene(); return new Scene(s_Active.Handle); }

        public static Scene GetSceneAt(int index) { EnsureScene(); return new Scene(s_Scenes[index].Handle); }

        /// <summary>Host hook: opens a new empty scene (not active yet).</summary>
        public static Scene HostCreateScene(string name, string path = "")
        {
            var data = new SceneData { Handle = s_NextHandle++, Name = name, Path = path ?? string.Empty };
            s_Scenes.Add(data);
            return new Scene(data.Handle);
        }

        /// <summary>Host hook: makes the open scene the active one (new game objects go to it), raising activeSceneChanged.</summary>
        public static void HostSetActiveScene(Scene scene)
        {
            var data = Data(scene.handle);
            if (data == null) { throw new ArgumentException("The scene is not open."); }
            var previous = s_Active != null ? new Scene(s_Active.Handle) : default(Scene);
            s_Active = data;
            if (previous != scene) { activeSceneChanged?.Invoke(previous, scene); }
        }

        /// <summary>Host hook: closes the scene, destroying its game objects; if it was active, the first open scene becomes active
        /// (a new "Untitled" one if none is left), raising activeSceneChanged.</summary>
        public static void HostCloseScene(Scene scene)
        {
            var data = Data(scene.handle);
            if (data == null) { return; }
            foreach (var root in data.Roots.ToArray()) { Object.DestroyImmediate(root); }
            s_Scenes.Remove(data);
            if (s_Active == data) {
                if (s_Scenes.Count == 0) { HostCreateScene("Untitled"); }
                s_Active = s_Scenes[0];
                activeSceneChanged?.Invoke(scene, new Scene(s_Active.Handle));
            }
        }

        /// <summary>Host hook: takes a game object out of every scene, as a prefab asset is (its scene becomes invalid, its behaviours stop).</summary>
        public static void HostMakePrefabAsset(GameObject gameObject)
        {
            RemoveRoot(gameObject);
            gameObject.m_SceneHandle = 0;
        }

        private static void EnsureScene()
        {
            if (s_Active == null) {
                if (s_Scenes.Count == 0) { HostCreateScene("Untitled"); }
                s_Active = s_Scenes[0];
            }
        }

        internal static SceneData Data(int handle)
        {
            if (handle == 0) { return null; }
            return s_Scenes.Find(s => s.Handle == handle);
        }

        internal static Scene SceneFromHandle(int handle) { return Data(handle) != null ? new Scene(handle) : default(Scene); }

        internal static void AddRoot(GameObject gameObject, int handle)
        {
            var data = Data(handle);
            gameObject.m_SceneHandle = data != null ? handle : 0;
            if (data != null && !data.Roots.Contains(gameObject)) { data.Roots.Add(gameObject); }
        }

        internal static void RemoveRoot(GameObject gameObject) { Data(gameObject.m_SceneHandle)?.Roots.Remove(gameObject); }
    }
}
