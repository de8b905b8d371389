// Stand-in for UnityEngine Texture, Texture2D, RenderTexture and Sprite: sizes and sampler state; RenderTexture records which camera rendered into it.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where `Create` reports whether the texture could be created, this stub always
    /// returns true and allocates nothing.
    /// </summary>
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 = 0 }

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

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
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
        bool created;

        public int renderCount { get; private set; }
        public Camera lastRenderedBy { get; private set; }

        public RenderTexture(RenderTextureDescriptor desc) => descriptor = desc;

        public bool Create() => created = true;
        public void Release() => created = false;

        /// <summary>
        /// `RecordRender` is not part of Unity's `RenderTexture`. Here it marks the texture
        /// created, counts the render and keeps the camera.
        /// </summary>
        internal void RecordRender(Camera camera)
        {
            created = true;
            renderCount++;
            lastRenderedBy = camera;
        }
    }

    public class Sprite : Object
    {
    }
}
