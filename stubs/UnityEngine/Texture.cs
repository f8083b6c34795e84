// Stand-in for the Unity engine (UnityEngine): textures held as pixel arrays (Texture, Texture2D, RenderTexture) and sprites.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Textures are kept as Color arrays in process memory with no GPU side. Pixel writes are seen
    /// at once by reads and by EncodeToPNG, which builds a real PNG file from the array.
    /// RenderTexture's Create and Release only allocate and drop its array.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        DXT1 = 10,
        DXT5 = 12,
        DXT1Crunched = 28,
        DXT5Crunched = 29,
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private readonly int w;
        private readonly int h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and only one pixel level is kept, unlike Unity, which allocates a
        /// mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            format = textureFormat;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        }

        public override int width { get => w; set => throw new NotSupportedException("Texture2D size is fixed"); }
        public override int height { get => h; set => throw new NotSupportedException("Texture2D size is fixed"); }
        public TextureFormat format { get; }

        // Coordinates outside the texture are clamped to its edge.
        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return Color.clear;
            return pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>
        /// Does nothing here, unlike Unity, where it uploads the changes to the GPU; with no GPU
        /// copy, SetPixel's changes are already in place.
        /// </summary>
        public void Apply() { }

        // Copies a rectangle of the screen (what the last camera rendered to it) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Always reads what the last camera left on the screen, unlike Unity, which reads from
            // RenderTexture.active when one is set; parts of the source rectangle outside the
            // screen come out black.
            Color[] screen = Camera.screenPixels;
            int sw = Camera.screenPixelsWidth, sh = screen.Length / Math.Max(1, sw);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color c = sx >= 0 && sy >= 0 && sx < sw && sy < sh ? screen[sy * sw + sx] : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
        }

        // A real PNG: 8-bit RGB, or RGBA for formats with alpha; row 0 of the file is the top row (y = height - 1).
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.DXT1 && format != TextureFormat.DXT1Crunched;
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[h * (1 + w * channels)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(output, "IHDR", header);
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            WriteChunk(output, "IDAT", compressed.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            WriteBigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(b, 8 + data.Length, crc ^ 0xFFFFFFFFu);
            s.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        internal Color[] pixels = new Color[0];

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        private bool created;

        public bool IsCreated() => created;

        public bool Create()
        {
            pixels = new Color[width * height];
            created = true;
            return true;
        }

        public void Release()
        {
            pixels = new Color[0];
            created = false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as the engine reports it.
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
