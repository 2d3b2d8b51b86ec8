// Stand-in for Unity's textures, sprites and line renderer: textures hold their pixels (row 0 at
// the bottom), Blit and ReadPixels copy them; a LineRenderer holds the points it would draw.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// Always Gamma here; Unity reports the colour space set for the project.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }
    }

    public class Texture : Object
    {
        internal Color[] m_pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        protected void Allocate(int w, int h) { width = w; height = h; m_pixels = new Color[w * h]; }
        internal Color Pixel(int x, int y) { return m_pixels[y * width + x]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Allocate(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

        public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return Pixel(x, y); }
        /// <summary>
        /// Does nothing here, since SetPixel writes straight into m_pixels, which every read uses;
        /// in Unity, Apply is what uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public Color32[] GetPixels32()
        {
            var result = new Color32[m_pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] pixels)
        {
            for (int i = 0; i < pixels.Length; i++) m_pixels[i] = pixels[i];
        }

        /// <summary>Copies a block of the active render texture into this one.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, from.Pixel((int)source.x + x, (int)source.y + y));
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private RenderTexture(int width, int height) { Allocate(width, height); }

        /// <summary>
        /// depthBuffer, format and readWrite are ignored and each call makes a new texture; Unity
        /// may hand back one from its pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp) { Destroy(temp); }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels onto the target, scaled by nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.m_pixels[y * dest.width + x] = source.Pixel(x * source.width / dest.width, y * source.height / dest.height);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, textureRect = rect, border = border };
        }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
    }

    /// <summary>Draws nothing: keeps the points it was given.</summary>
    public sealed class LineRenderer : Component
    {
        private Vector3[] m_points = new Vector3[0];

        public Material material { get; set; }
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get { return m_points.Length; }
            set { Array.Resize(ref m_points, value); }
        }

        public void SetPositions(Vector3[] positions) { Array.Copy(positions, m_points, Math.Min(positions.Length, m_points.Length)); }
        public Vector3 GetPosition(int index) { return m_points[index]; }
    }
}
