// Stand-in for the Unity engine: textures and text assets.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width => m_Width;
        public int height => m_Height;
    }

    /// <summary>A texture; an image loaded into it keeps its encoded bytes and its size (pixels are not decoded: nothing renders them).</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>The encoded image the texture was loaded from (null when made in memory).</summary>
        public byte[] EncodedData { get; private set; }

        /// <summary>Takes a PNG or JPEG image: reads its size from the header and keeps its bytes. False (texture unchanged) if it is neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || !TryReadImageSize(data, out var w, out var h)) { return false; }
            m_Width = w;
            m_Height = h;
            EncodedData = (byte[])data.Clone();
            return true;
        }

        private static bool TryReadImageSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            // PNG: signature then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            // JPEG: walk the segments to the first start-of-frame marker.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8) {
                int i = 2;
                while (i + 9 < data.Length) {
                    if (data[i] != 0xFF) { return false; }
                    var marker = data[i + 1];
                    var length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }

        private TextAsset(byte[] bytes) { m_Bytes = bytes; }

        /// <summary>Host hook: the text asset of a file, named after it.</summary>
        public static TextAsset HostFromFile(string path)
        {
            var asset = new TextAsset(File.ReadAllBytes(path));
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();

        public override string ToString() { return text; }
    }
}
