// Stand-in for the Unity engine: the entities package types that the editor uses (Hash128, EntityPrefabReference).
using System;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>A 128-bit hash stored as four 32-bit words; ToString gives the 32 hex digits of an asset GUID.</summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        public uint x, y, z, w;

        /// <summary>Parses 32 hex digits (a GUID string); anything else gives the default (invalid) hash.</summary>
        public Hash128(string value)
        {
            x = y = z = w = 0;
            if (value == null || value.Length != 32) { return; }
            var words = new uint[4];
            for (int i = 0; i < 4; ++i) {
                // Each word holds eight hex digits, least significant nibble first, as the engine's GUID layout does.
                uint word = 0;
                for (int j = 7; j >= 0; --j) {
                    var digit = HexValue(value[i * 8 + j]);
                    if (digit < 0) { return; }
                    word = (word << 4) | (uint)digit;
                }
                words[i] = word;
            }
            x = words[0]; y = words[1]; z = words[2]; w = words[3];
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') { return c - '0'; }
            if (c >= 'a' && c <= 'f') { return c - 'a' + 10; }
            if (c >= 'A' && c <= 'F') { return c - 'A' + 10; }
            return -1;
        }

        public override string ToString()
        {
            var chars = new char[32];
            var words = new[] { x, y, z, w };
            const string hex = "0123456789abcdef";
            for (int i = 0; i < 4; ++i) {
                var word = words[i];
                for (int j = 0; j < 8; ++j) {
                    chars[i * 8 + j] = hex[(int)(word & 0xF)];
                    word >>= 4;
                }
            }
            return new string(chars);
        }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
        public bool Equals(Hash128 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return (int)(x ^ (y * 397) ^ (z * 7919) ^ (w * 104729)); }
    }
}

namespace Unity.Entities.Serialization
{
    using Unity.Entities;

    /// <summary>A weak reference to a prefab, kept as the prefab asset's GUID.</summary>
    [Serializable]
    public struct EntityPrefabReference : IEquatable<EntityPrefabReference>
    {
        [SerializeField] private Hash128 m_AssetGUID;

        /// <summary>Takes the GUID of the prefab asset from the editor's asset database (the default reference if it is not an asset).</summary>
        public EntityPrefabReference(GameObject prefab) { m_AssetGUID = new Hash128(AssetGuidOf(prefab)); }

        public Hash128 AssetGUID => m_AssetGUID;

        /// <summary>The asset GUID from the editor's AssetDatabase (GetAssetPath, then AssetPathToGUID); null when the object is not an asset.</summary>
        private static string AssetGuidOf(UnityEngine.Object obj)
        {
            if (obj == null) { return null; }
            var path = UnityEditor.AssetDatabase.GetAssetPath(obj);
            return string.IsNullOrEmpty(path) ? null : UnityEditor.AssetDatabase.AssetPathToGUID(path);
        }

        public static bool operator ==(EntityPrefabReference a, EntityPrefabReference b) { return a.m_AssetGUID == b.m_AssetGUID; }
        public static bool operator !=(EntityPrefabReference a, EntityPrefabReference b) { return a.m_AssetGUID != b.m_AssetGUID; }
        public bool Equals(EntityPrefabReference other) { return m_AssetGUID == other.m_AssetGUID; }
        public override bool Equals(object obj) { return obj is EntityPrefabReference r && Equals(r); }
        public override int GetHashCode() { return m_AssetGUID.GetHashCode(); }
    }
}
