// Stand-in for the Unity engine: textures with real pixels, image coding, and the drawing objects (not rendered).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    /// <summary>Pixels kept as Color32 with row 0 at the bottom; a read outside the texture repeats it.</summary>
    public sealed class Texture2D : Texture
    {
        int w;
        int h;
        Color32[] px;
        bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        readonly TextureFormat format;
        public override int width => w;
        public override int height => h;
        /// <summary>
        /// Only RGB24 changes what is kept, with alpha held at 255; an Alpha8 texture here stores
        /// all four channels, whereas Unity keeps alpha alone for that format.
        /// </summary>
        bool Opaque => format == TextureFormat.RGB24;

        Color32[] Pixels => readable ? px : throw new UnityException("Texture '" + name + "' is not readable");

        void Allocate(int width, int height)
        {
            w = width;
            h = height;
            px = new Color32[w * h];
            if (Opaque)
            {
                Array.Fill(px, new Color32(0, 0, 0, 255));
            }
        }

        Color32 Fix(Color32 c)
        {
            if (Opaque)
            {
                c.a = 255;
            }
            return c;
        }

        static int Wrap(int v, int n) => (v % n + n) % n;

        public Color GetPixel(int x, int y) => Pixels[Wrap(y, h) * w + Wrap(x, w)];
        public Color[] GetPixels() => GetPixels(0, 0, w, h);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Check(x, y, blockWidth, blockHeight);
            Color32[] p = Pixels;
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = p[(y + j) * w + x + i];
                }
            }
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        /// <summary>A pixel outside the texture repeats, as with Unity's default wrap mode.</summary>
        public void SetPixel(int x, int y, Color color) => Pixels[Wrap(y, h) * w + Wrap(x, w)] = Fix(color);

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);

        /// <summary>
        /// miplevel is ignored and every write lands in the full-size pixels, whereas Unity writes
        /// the named mip level.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            Check(x, y, blockWidth, blockHeight);
            if (colors.Length != blockWidth * blockHeight)
            {
                throw new ArgumentException("SetPixels: the array holds " + colors.Length + " colours for a " + blockWidth + "x" + blockHeight + " block");
            }
            Color32[] p = Pixels;
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    p[(y + j) * w + x + i] = Fix(colors[j * blockWidth + i]);
                }
            }
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            if (colors.Length != w * h)
            {
                throw new ArgumentException("SetPixels32: the array holds " + colors.Length + " colours for a " + w + "x" + h + " texture");
            }
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = Fix(colors[i]);
            }
        }

        void Check(int x, int y, int bw, int bh)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
        }

        /// <summary>
        /// Nothing is uploaded and no mipmaps are built; only makeNoLongerReadable acts, after
        /// which reads and writes throw. In Unity, Apply also sends the pixels to the graphics
        /// card.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable)
            {
                readable = false;
            }
        }

        /// <summary>
        /// The pixels are cleared, or filled with opaque black for RGB24, and the result is always
        /// true; Unity leaves the contents undefined after a resize.
        /// </summary>
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public byte[] EncodeToPNG() => Encode(false, 0);
        public byte[] EncodeToJPG(int quality = 75) => Encode(true, quality);

        byte[] Encode(bool jpg, int quality)
        {
            Color32[] p = Pixels;
            int comps = jpg || Opaque ? 3 : 4;
            var data = new byte[w * h * comps];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color32 c = p[(h - 1 - y) * w + x];
                    int o = (y * w + x) * comps;
                    data[o] = c.r;
                    data[o + 1] = c.g;
                    data[o + 2] = c.b;
                    if (comps == 4)
                    {
                        data[o + 3] = c.a;
                    }
                }
            }
            var cc = comps == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            using var ms = new MemoryStream();
            if (jpg)
            {
                new ImageWriter().WriteJpg(data, w, h, cc, ms, quality);
            }
            else
            {
                new ImageWriter().WritePng(data, w, h, cc, ms);
            }
            return ms.ToArray();
        }

        /// <summary>Decodes a PNG or JPEG and takes its size; false when the data is no picture.</summary>
        public bool LoadImage(byte[] data)
        {
            Color32[] p = Decode(data, out int dw, out int dh);
            if (p == null)
            {
                return false;
            }
            w = dw;
            h = dh;
            px = p;
            readable = true;
            // The texture keeps its own format, so an RGB24 texture drops the picture's alpha;
            // Unity instead switches to RGBA32 for PNG or RGB24 for JPG data.
            for (int i = 0; i < px.Length; i++)
            {
                px[i] = Fix(px[i]);
            }
            return true;
        }

        internal static Color32[] Decode(byte[] data, out int w, out int h)
        {
            w = h = 0;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            w = img.Width;
            h = img.Height;
            var p = new Color32[w * h];
            byte[] d = img.Data;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int o = ((h - 1 - y) * w + x) * 4;
                    p[y * w + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            }
            return p;
        }

        /// <summary>Copies a block of RenderTexture.active (the screen is never drawn: nothing then) to destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; rt && j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height && dx >= 0 && dy >= 0 && dx < w && dy < h)
                    {
                        Pixels[dy * w + dx] = Fix(rt.px[sy * rt.width + sx]);
                    }
                }
            }
        }
    }

    public sealed class RenderTexture : Texture
    {
        internal readonly Color32[] px;
        readonly int w;
        readonly int h;

        public RenderTexture(int width, int height, int depth) => (w, h, px) = (width, height, new Color32[width * height]);

        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;
        public override int width => w;
        public override int height => h;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// rect and pivot are not kept, so the sprite holds only its texture and name; Unity's
        /// sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader here, made once and then reused for that name; Unity gives null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader s))
            {
                found[name] = s = new Shader { name = name };
            }
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            matrices = new Dictionary<string, Matrix4x4>(source.matrices);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetMatrix(string name, Matrix4x4 value) => matrices[name] = value;
    }

    /// <summary>Mesh data; the arrays are copied on every get and set.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0];
        Vector3[] n = new Vector3[0];
        Vector2[] u = new Vector2[0];
        int[] t = new int[0];

        internal Mesh Copy() => new Mesh { v = v, n = n, u = u, t = t };

        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])u.Clone(); set => u = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])t.Clone(); set => t = (int[])value.Clone(); }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized]
        bool instanced;

        /// <summary>This filter's own mesh: on first read a copy of the shared one (or a new empty mesh).</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    shared = shared ? shared.Copy() : new Mesh();
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    public sealed class MeshCollider : Component
    {
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized]
        bool instanced;

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own material, made on first read from the shared one.</summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    shared = shared ? new Material(shared) : new Material(Shader.Find("Standard"));
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class CanvasRenderer : Component
    {
        internal Texture texture;

        public void SetTexture(Texture texture) => this.texture = texture;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn: the target is cleared to the default background colour.</summary>
        public void Render()
        {
            if (targetTexture)
            {
                Array.Fill(targetTexture.px, new Color32(49, 77, 121, 0));
            }
        }
    }
}
