// Stand-in for UnityEngine.Networking.DownloadHandler(+Buffer, Texture) and UnityWebRequestTexture: hold the reply
// bytes; the texture handler reads a PNG's width and height (other data gives Unity's 8x8 "bad image" size).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] received = Array.Empty<byte>();
        public byte[] data => received;
        public string text => Encoding.UTF8.GetString(received);
        public bool isDone { get; private set; }
        internal virtual void Receive(byte[] bytes) { received = bytes ?? Array.Empty<byte>(); isDone = true; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D made;

        public Texture2D texture
        {
            get
            {
                if (made == null && isDone)
                {
                    byte[] png = data;
                    // Only PNG is read and no pixels are loaded, so a JPEG, which Unity would
                    // decode, also gets the 8x8 size here.
                    bool isPng = png.Length >= 24 && png[0] == 0x89 && png[1] == 'P' && png[2] == 'N' && png[3] == 'G';
                    made = isPng ? new Texture2D(BigEndian(png, 16), BigEndian(png, 20)) : new Texture2D(8, 8);
                }
                return made;
            }
        }

        static int BigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
