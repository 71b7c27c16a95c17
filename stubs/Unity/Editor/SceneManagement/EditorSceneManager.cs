// Stand-in for the Unity editor: the editor's scene manager. It reports active scene changes made outside play mode and lets the host make a new scene.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup
    {
        EmptyScene
    }

    public enum NewSceneMode
    {
        Single,
        Additive
    }

    public sealed class EditorSceneManager
    {
        public static Action<Scene, Scene> activeSceneChangedInEditMode;

        static EditorSceneManager()
        {
            SceneManager.activeSceneChanged += (previous, active) => {
                if (!Application.isPlaying) { activeSceneChangedInEditMode?.Invoke(previous, active); }
            };
        }

        /// <summary>Makes a new empty untitled scene; with NewSceneMode.Single the open scenes are closed and it becomes the active scene.</summary>
        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode = NewSceneMode.Single)
        {
            var scene = SceneManager.HostCreateScene("Untitled");
            if (mode == NewSceneMode.Single) {
                SceneManager.HostSetActiveScene(scene);
                for (int i = SceneManager.sceneCount - 1; i >= 0; --i) {
                    var open = SceneManager.GetSceneAt(i);
                    if (open != scene) { SceneManager.HostCloseScene(open); }
                }
            }
            return scene;
        }
    }
}
