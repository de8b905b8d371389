// Stand-in for the avatar service's files: a rendered avatar (.png) is a small one-colour PNG of the asked size,
// a model (.glb) a minimal glTF binary; both generated from the path. Not the real avatars.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GameServer
{
    static class Images
    {
        public static byte[] Png(string path, int size)
        {
            int hash = 0;
            foreach (char c in path) hash = (hash * 31 + c) & 0xFFFFFF;
            var pixels = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                pixels.WriteByte(0); // no filter
                for (int x = 0; x < size; x++)
                {
                    pixels.WriteByte((byte)(hash >> 16));
                    pixels.WriteByte((byte)(hash >> 8));
                    pixels.WriteByte((byte)hash);
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) pixels.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, size);
            BigEndian(header, 4, size);
            header[8] = 8; // bit depth
            header[9] = 2; // RGB
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        public static byte[] Glb(string path)
        {
            string json = "{\"asset\":{\"version\":\"2.0\",\"generator\":\"" + Path.GetFileName(path) + "\"}}";
            while (json.Length % 4 != 0) json += " ";
            byte[] chunk = Encoding.ASCII.GetBytes(json);
            var glb = new byte[12 + 8 + chunk.Length];
            Encoding.ASCII.GetBytes("glTF").CopyTo(glb, 0);
            BitConverter.GetBytes(2).CopyTo(glb, 4);
            BitConverter.GetBytes(glb.Length).CopyTo(glb, 8);
            BitConverter.GetBytes(chunk.Length).CopyTo(glb, 12);
            Encoding.ASCII.GetBytes("JSON").CopyTo(glb, 16);
            chunk.CopyTo(glb, 20);
            return glb;
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            BigEndian(length, 0, data.Length);
            png.Write(length);
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            png.Write(typed);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)Crc(typed));
            png.Write(crc);
        }

        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        static void BigEndian(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24);
            b[at + 1] = (byte)(value >> 16);
            b[at + 2] = (byte)(value >> 8);
            b[at + 3] = (byte)value;
        }
    }
}
