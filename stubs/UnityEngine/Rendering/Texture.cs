// Stand-in for the Unity engine's Texture, Texture2D, RenderTexture and Sprite: sizes and CPU-side pixels (PNG export); nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        /// <summary>
        /// Always IntPtr.Zero here, unlike Unity, which returns the graphics API's pointer to the
        /// texture's GPU resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public class RenderTexture : Texture
    {
    }

    public class Texture2D : Texture
    {
        int _width, _height;
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Color.black;
        }

        // Reads the screen into the texture at (destX, destY); nothing is rendered here, so the screen is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < _width && ty < _height) _pixels[ty * _width + tx] = Color.black;
                }
        }

        /// <summary>
        /// Does nothing here. In Unity, Apply uploads pixels changed on the CPU to the GPU copy of
        /// the texture.
        /// </summary>
        public void Apply() { }

        // 8-bit RGB PNG; Unity's row 0 is the bottom row, PNG's the top one.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = _height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < _width; x++)
                {
                    Color c = _pixels[y * _width + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b));
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)_width);
            BigEndian(ihdr, 4, (uint)_height);
            ihdr[8] = 8;
            // Colour type 2 is plain RGB, so alpha is always dropped here; Unity's EncodeToPNG
            // keeps the alpha channel of a texture made with this constructor, which is RGBA32
            // there.
            ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            BigEndian(tail, 0, crc ^ 0xFFFFFFFF);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }
}
