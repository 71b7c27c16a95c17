// Stand-in for the Unity engine: textures and text assets.

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width => m_Width;
        public int height => m_Height;
    }

    /// <summary>A texture; an image loaded into it keeps its size (pixels are not decoded: nothing renders them).</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>Takes a PNG image: reads its size from the header. False (texture unchanged) if it is not one.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || !TryReadImageSize(data, out var w, out var h)) { return false; }
            m_Width = w;
            m_Height = h;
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
            return false;
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }

        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();

        public override string ToString() { return text; }
    }
}
