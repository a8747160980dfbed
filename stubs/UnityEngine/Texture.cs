// Stand-in for UnityEngine.Texture, Texture2D, Sprite, Shader and Material (engine): data kept as set,
// nothing is drawn. Material float properties exist once set (HasProperty).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates outside the texture are dropped here, while Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                m_pixels[y * width + x] = color;
            }
        }

        /// <summary>Encodes the pixels as an RGBA PNG (rows bottom-up like the engine, written top-down).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[height * (width * 4 + 1)];
            int p = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_pixels[y * width + x];
                    raw[p++] = c.r;
                    raw[p++] = c.g;
                    raw[p++] = c.b;
                    raw[p++] = c.a;
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            MemoryStream data = new MemoryStream();
            using (ZLibStream z = new ZLibStream(data, CompressionLevel.Fastest, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }

    /// <summary>Placeholder art: a sprite keeps no data.</summary>
    public sealed class Sprite : Object
    {
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unity gives null for a shader it cannot find, but here any name yields a new shader that
        /// carries that name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_colors = new Dictionary<string, Color>(source.m_colors);
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public int renderQueue { get; set; }

        /// <summary>
        /// This is write-only here, while Unity's Material.color can also be read.
        /// </summary>
        public Color color
        {
            set { SetColor("_Color", value); }
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float v;
            return m_floats.TryGetValue(name, out v) ? v : 0f;
        }

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        /// <summary>True for the properties that were set on this material (or the one it was copied from).</summary>
        public bool HasProperty(string name)
        {
            // Unity answers from the properties the shader declares, but here only a name set
            // through SetFloat, SetColor or color counts.
            return m_floats.ContainsKey(name) || m_colors.ContainsKey(name);
        }

        public bool SetPass(int pass)
        {
            // This always returns true here and binds nothing; in Unity, false means nothing
            // should be drawn with that pass.
            return true;
        }
    }
}
