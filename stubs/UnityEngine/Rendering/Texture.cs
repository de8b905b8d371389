// Stand-in for UnityEngine Texture, Texture2D, RenderTexture and Sprite: sizes and sampler state; Texture2D reads a PNG's size from its IHDR and encodes blank PNGs; RenderTexture records which camera rendered into it; Sprite keeps its texture and rect.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        static Texture2D black;
        public static Texture2D blackTexture => black ??= new Texture2D(4, 4) { name = "UnityBlack" };

        public TextureFormat format = TextureFormat.RGBA32;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) => this.format = format;

        // Reads width and height from a PNG's IHDR chunk; other data leaves the texture as it was.
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return true;
        }

        public void Apply() { }

        // A valid all-transparent RGBA PNG of this texture's size.
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row);
            }
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static int ReadInt(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits, msaaSamples, volumeDepth;
        public RenderTextureFormat colorFormat;
        public bool useMipMap, autoGenerateMips, sRGB;
        public TextureDimension dimension;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            useMipMap = false;
            autoGenerateMips = true;
            sRGB = false;
            dimension = TextureDimension.Tex2D;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureDescriptor descriptor;
        public override int width { get => descriptor.width; set => descriptor.width = value; }
        public override int height { get => descriptor.height; set => descriptor.height = value; }
        public int depth { get => descriptor.depthBufferBits; set => descriptor.depthBufferBits = value; }
        bool created;

        public int renderCount { get; private set; }
        public Camera lastRenderedBy { get; private set; }

        public RenderTexture(RenderTextureDescriptor desc) => descriptor = desc;
        public RenderTexture(int width, int height, int depth) : this(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depth)) { }

        public bool Create() => created = true;
        public bool IsCreated() => created;
        public void Release() => created = false;

        internal void RecordRender(Camera camera)
        {
            created = true;
            renderCount++;
            lastRenderedBy = camera;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
