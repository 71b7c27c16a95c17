// Stand-in for the Unity editor: the asset database. Assets are found by scanning .meta files (project Assets folder and the build output), loaded from their files, or kept in memory when created here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class AssetDatabase
    {
        private static readonly string[] s_SkippedFolders = { "bin", "obj", "Library", "Temp", "node_modules" };

        private static string s_ProjectRoot;
        private static bool s_Scanned;
        private static readonly Dictionary<string, string> s_GuidToPath = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_PathToGuid = new Dictionary<string, string>();
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<Object, string> s_PathOf = new Dictionary<Object, string>();

        /// <summary>The paths the editor opened in an external program (OpenAsset), oldest first.</summary>
        public static readonly List<string> HostOpenedPaths = new List<string>();

        // The engine's Resources.Load reads through the asset database from the moment the stand-in is loaded.
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Initialize() { Resources.HostLoader = LoadFromResources; }
#pragma warning restore CA2255

        /// <summary>The folder holding Assets/ (default: the folder above Application.dataPath, i.e. the current directory).</summary>
        public static string ProjectRoot
        {
            get => (s_ProjectRoot ?? Path.GetDirectoryName(Application.dataPath)).Replace('\\', '/');
            set {
                var root = Path.GetFullPath(value).Replace('\\', '/').TrimEnd('/');
                if (root == ProjectRoot && s_ProjectRoot != null) { return; }
                // Another project: its assets replace those of the previous one (the previous scripts go).
                foreach (var asset in new List<Object>(s_Loaded.Values)) {
                    if (asset is MonoScript) { Object.DestroyImmediate(asset, true); }
                }
                s_Loaded.Clear();
                s_PathOf.Clear();
                s_ProjectRoot = root;
                Application.dataPath = root + "/Assets";
                s_Scanned = false;
            }
        }

        public static string GUIDToAssetPath(string guid)
        {
            EnsureScanned();
            return guid != null && s_GuidToPath.TryGetValue(guid, out var path) ? path : string.Empty;
        }

        public static string AssetPathToGUID(string path)
        {
            EnsureScanned();
            return path != null && s_PathToGuid.TryGetValue(Key(path), out var guid) ? guid : string.Empty;
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object { return LoadAssetAtPath(assetPath, typeof(T)) as T; }

        /// <summary>The main asset if it is of the type, else a component of that type on a prefab.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            var asset = LoadMainAssetAtPath(assetPath);
            if (asset == null) { return null; }
            if (type.IsInstanceOfType(asset)) { return asset; }
            if (asset is GameObject gameObject && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) { return gameObject.GetComponent(type); }
            return null;
        }

        public static Object LoadMainAssetAtPath(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath)) { return null; }
            EnsureScanned();
            var key = Key(assetPath);
            if (s_Loaded.TryGetValue(key, out var loaded) && loaded != null) { return loaded; }
            var fullPath = FullPath(key);
            if (!File.Exists(fullPath)) { return null; }
            var asset = LoadFile(fullPath);
            if (asset != null) { Register(asset, key); }
            return asset;
        }

        /// <summary>Makes the object an asset at the path: writes its file and a .meta file with a new guid; the object stays in memory.</summary>
        public static void CreateAsset(Object asset, string path)
        {
            if (asset == null) { throw new ArgumentNullException(nameof(asset)); }
            var key = Key(path);
            if (!key.StartsWith("Assets/", StringComparison.Ordinal)) { throw new ArgumentException("Couldn't create asset file: the path must be inside the Assets folder: " + path); }
            if (s_PathOf.ContainsKey(asset)) { throw new ArgumentException("The object is already an asset: " + s_PathOf[asset]); }
            EnsureScanned();
            if (s_Loaded.TryGetValue(key, out var old) && !ReferenceEquals(old, asset)) { DeleteAsset(key); }
            asset.name = Path.GetFileNameWithoutExtension(key);
            Register(asset, key);
            WriteAssetFile(asset, key);
            EnsureMeta(key);
        }

        public static bool DeleteAsset(string path)
        {
            if (string.IsNullOrEmpty(path)) { return false; }
            EnsureScanned();
            var key = Key(path);
            var fullPath = FullPath(key);
            var inMemory = s_Loaded.TryGetValue(key, out var asset);
            if (!inMemory && !File.Exists(fullPath) && !Directory.Exists(fullPath)) { return false; }
            if (File.Exists(fullPath)) { File.Delete(fullPath); }
            if (Directory.Exists(fullPath)) { Directory.Delete(fullPath, true); }
            if (File.Exists(fullPath + ".meta")) { File.Delete(fullPath + ".meta"); }
            foreach (var removed in new List<string>(s_PathToGuid.Keys)) {
                if (removed == key || removed.StartsWith(key + "/", StringComparison.Ordinal)) {
                    s_GuidToPath.Remove(s_PathToGuid[removed]);
                    s_PathToGuid.Remove(removed);
                }
            }
            foreach (var removed in new List<string>(s_Loaded.Keys)) {
                if (removed == key || removed.StartsWith(key + "/", StringComparison.Ordinal)) { Unregister(removed, true); }
            }
            return true;
        }

        /// <summary>Registers the file at the path (giving it a .meta file if it has none).</summary>
        public static void ImportAsset(string path)
        {
            EnsureScanned();
            var key = Key(path);
            if (File.Exists(FullPath(key)) || s_Loaded.ContainsKey(key)) { EnsureMeta(key); }
        }

        /// <summary>Scans the folders again: new files under Assets get .meta files, new scripts become MonoScripts.</summary>
        public static void Refresh()
        {
            Scan(true);
        }

        /// <summary>The asset path of the object (of its prefab for a prefab's component), "" if it is not an asset.</summary>
        public static string GetAssetPath(Object assetObject)
        {
            if (assetObject == null) { return string.Empty; }
            if (s_PathOf.TryGetValue(assetObject, out var path)) { return path; }
            var gameObject = assetObject is Component component ? component.gameObject : assetObject as GameObject;
            if (gameObject != null && !ReferenceEquals(gameObject, assetObject) && s_PathOf.TryGetValue(gameObject, out path)) { return path; }
            return string.Empty;
        }

        public static bool Contains(Object obj) { return !string.IsNullOrEmpty(GetAssetPath(obj)); }

        /// <summary>Opens the asset in an external program: the host sees its path in HostOpenedPaths.</summary>
        public static bool OpenAsset(Object target)
        {
            var path = GetAssetPath(target);
            if (string.IsNullOrEmpty(path)) { return false; }
            HostOpenedPaths.Add(path);
            return true;
        }

        /// <summary>Registers an object made elsewhere (a prefab) as the asset at the path, replacing the asset there but keeping its guid.</summary>
        internal static void SetAsset(Object asset, string path)
        {
            EnsureScanned();
            var key = Key(path);
            if (s_Loaded.ContainsKey(key)) { Unregister(key, true); }
            asset.name = Path.GetFileNameWithoutExtension(key);
            Register(asset, key);
            WriteAssetFile(asset, key);
            EnsureMeta(key);
        }

        /// <summary>Engine hook for Resources.Load: an asset in a Resources folder, by its path below that folder without extension.</summary>
        private static Object LoadFromResources(string path, Type type)
        {
            EnsureScanned();
            var candidates = new List<string>(s_Loaded.Keys);
            candidates.AddRange(s_PathToGuid.Keys);
            foreach (var candidate in candidates) {
                var index = candidate.IndexOf("/Resources/" + path + ".", StringComparison.Ordinal);
                if (index < 0 || candidate.IndexOf('/', index + 11 + path.Length) >= 0) { continue; }
                var asset = LoadAssetAtPath(candidate, type);
                if (asset != null) { return asset; }
            }
            return null;
        }

        private static void EnsureScanned()
        {
            if (!s_Scanned) { Scan(false); }
        }

        private static void Scan(bool createMetaFiles)
        {
            s_Scanned = true;
            s_GuidToPath.Clear();
            s_PathToGuid.Clear();
            var root = ProjectRoot;
            var baseDirectory = Path.GetFullPath(AppContext.BaseDirectory).Replace('\\', '/').TrimEnd('/');
            ScanFolder(baseDirectory, baseDirectory, false);
            ScanFolder(root + "/Assets", baseDirectory, createMetaFiles);
            foreach (var loaded in s_Loaded.Keys) {
                if (File.Exists(FullPath(loaded) + ".meta")) { ReadMeta(loaded); }
            }
            // Scripts of the project become MonoScript assets, as the editor loads every script.
            foreach (var file in Files(root, "*.cs", baseDirectory)) {
                var key = Key(file);
                if (!s_Loaded.ContainsKey(key)) { Register(LoadFile(file), key); }
            }
        }

        private static void ScanFolder(string folder, string skipped, bool createMetaFiles)
        {
            if (!Directory.Exists(folder)) { return; }
            foreach (var file in Files(folder, "*", folder == skipped ? null : skipped)) {
                if (file.EndsWith(".meta", StringComparison.Ordinal)) {
                    var assetFile = file.Substring(0, file.Length - 5);
                    if (File.Exists(assetFile) || Directory.Exists(assetFile)) { ReadMeta(Key(assetFile)); }
                } else if (createMetaFiles && !File.Exists(file + ".meta")) {
                    EnsureMeta(Key(file));
                }
            }
        }

        /// <summary>The files below the folder, leaving out build and hidden folders and the skipped folder.</summary>
        private static IEnumerable<string> Files(string folder, string pattern, string skipped)
        {
            if (!Directory.Exists(folder)) { yield break; }
            var folders = new Stack<string>();
            folders.Push(folder);
            while (folders.Count > 0) {
                var current = folders.Pop();
                string[] files, subFolders;
                try {
                    files = Directory.GetFiles(current, pattern);
                    subFolders = Directory.GetDirectories(current);
                } catch (IOException) { continue; } catch (UnauthorizedAccessException) { continue; }
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files) { yield return file.Replace('\\', '/'); }
                foreach (var sub in subFolders) {
                    var name = Path.GetFileName(sub);
                    var normalized = sub.Replace('\\', '/');
                    if (name.StartsWith(".", StringComparison.Ordinal) || Array.IndexOf(s_SkippedFolders, name) >= 0 || normalized == skipped) { continue; }
                    folders.Push(sub);
                }
            }
        }

        private static void ReadMeta(string key)
        {
            foreach (var line in File.ReadLines(FullPath(key) + ".meta")) {
                var trimmed = line.Trim();
                if (!trimmed.StartsWith("guid:", StringComparison.Ordinal)) { continue; }
                var guid = trimmed.Substring(5).Trim();
                s_GuidToPath[guid] = key;
                s_PathToGuid[key] = guid;
                return;
            }
        }

        /// <summary>Gives the asset a guid: read from its .meta file, or a new one written to a new .meta file.</summary>
        private static void EnsureMeta(string key)
        {
            var metaPath = FullPath(key) + ".meta";
            if (!File.Exists(metaPath)) {
                File.WriteAllText(metaPath, "fileFormatVersion: 2\nguid: " + Guid.NewGuid().ToString("N") + "\n");
            }
            ReadMeta(key);
        }

        private static Object LoadFile(string fullPath)
        {
            Object asset;
            switch (Path.GetExtension(fullPath).ToLowerInvariant()) {
                case ".uss":
                    var styleSheet = ScriptableObject.CreateInstance<StyleSheet>();
                    styleSheet.assetPath = Key(fullPath);
                    styleSheet.ReadRules(File.ReadAllText(fullPath));
                    asset = styleSheet;
                    break;
                case ".png":
                    var texture = new Texture2D(0, 0);
                    texture.LoadImage(File.ReadAllBytes(fullPath));
                    asset = texture;
                    break;
                case ".cs":
                    asset = new MonoScript(File.ReadAllText(fullPath), Path.GetFileNameWithoutExtension(fullPath));
                    break;
                default:
                    return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(fullPath);
            return asset;
        }

        private static void Register(Object asset, string key)
        {
            s_Loaded[key] = asset;
            s_PathOf[asset] = key;
        }

        private static void Unregister(string key, bool destroy)
        {
            var asset = s_Loaded[key];
            s_Loaded.Remove(key);
            if (!(asset is null)) {
                s_PathOf.Remove(asset);
                if (destroy) { Object.DestroyImmediate(asset, true); }
            }
        }

        /// <summary>Writes the asset as text: its type and serialized fields (for a prefab, those of each component).</summary>
        private static void WriteAssetFile(Object asset, string key)
        {
            var text = new StringBuilder();
            text.Append("type: ").Append(asset.GetType().FullName).Append('\n');
            text.Append("name: ").Append(asset.name).Append('\n');
            if (asset is GameObject gameObject) {
                foreach (var component in gameObject.GetComponentsInChildren<Component>(true)) {
                    text.Append("component: ").Append(component.GetType().FullName).Append('\n');
                    AppendFields(text, component, "  ");
                }
            } else {
                AppendFields(text, asset, string.Empty);
            }
            var fullPath = FullPath(key);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, text.ToString());
        }

        private static void AppendFields(StringBuilder text, object target, string indent)
        {
            foreach (var pair in SerializedFields.Snapshot(target)) {
                text.Append(indent).Append(pair.Key.Name).Append(": ").Append(pair.Value is Array array ? array.GetType().GetElementType().Name + "[" + array.Length + "]" : pair.Value?.ToString() ?? "null").Append('\n');
            }
        }

        /// <summary>The asset path for a path: relative to the project root for project files, absolute for others (the build output's resources).</summary>
        private static string Key(string path)
        {
            path = path.Replace('\\', '/');
            if (!Path.IsPathRooted(path)) { return path; }
            var root = ProjectRoot + "/";
            var full = Path.GetFullPath(path).Replace('\\', '/');
            return full.StartsWith(root, StringComparison.Ordinal) ? full.Substring(root.Length) : full;
        }

        private static string FullPath(string key) { return Path.IsPathRooted(key) ? key : ProjectRoot + "/" + key; }
    }
}
