// Stand-in for the Unity editor: prefab assets. A prefab asset is a copy of a game object kept by the asset database, outside every scene.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor
{
    public sealed class PrefabUtility
    {
        /// <summary>Saves a copy of the game object (with its components) as the prefab asset at the path and returns it.</summary>
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath)
        {
            var prefab = Object.Instantiate(instanceRoot);
            SceneManager.HostMakePrefabAsset(prefab);
            AssetDatabase.SetAsset(prefab, assetPath);
            return prefab;
        }

        /// <summary>True for a prefab asset's game object or component (prefab instances in scenes are not tracked).</summary>
        public static bool IsPartOfAnyPrefab(Object componentOrGameObject) { return IsPartOfPrefabAsset(componentOrGameObject); }

        public static bool IsPartOfPrefabAsset(Object componentOrGameObject)
        {
            var gameObject = componentOrGameObject is Component component ? component.gameObject : componentOrGameObject as GameObject;
            return gameObject != null && AssetDatabase.Contains(gameObject);
        }
    }
}
