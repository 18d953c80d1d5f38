// Stand-in for the Unity engine (a host program, not rebuilt): textures, fonts, materials, meshes, renderers and
// gizmos as plain holders of the values the game's scripts set and read. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat format;

        internal Texture2D() { }

        /// <summary>
        /// The mipmap flag is ignored here; in Unity, true gives the texture a chain of smaller mip
        /// levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        // A texture for downloaded image data: its size comes from a PNG or JPEG header; data that is no
        // image gives the engine's 8x8 error texture. The pixels are not decoded.
        internal static Texture2D FromImage(byte[] data)
        {
            Texture2D t = new Texture2D { width = 8, height = 8 };
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                t.width = BigEndian(data, 16, 4);
                t.height = BigEndian(data, 20, 4);
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        t.height = BigEndian(data, i + 5, 2);
                        t.width = BigEndian(data, i + 7, 2);
                        break;
                    }
                }
            }
            return t;
        }

        static int BigEndian(byte[] b, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
            return v;
        }

        // Nothing is drawn on this host, so the screen reads back black and the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        /// <summary>
        /// Empty here; in Unity, Apply uploads the pixels set on the texture to the graphics card.
        /// </summary>
        public void Apply() { }

        // A PNG of the texture's size; its pixels are all zero (black, and transparent where there is alpha).
        public byte[] EncodeToPNG()
        {
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = (byte)(channels == 3 ? 2 : 6);
            Chunk(png, "IHDR", header);
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * channels];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            png.Write(head, 0, 8);
            png.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            png.Write(tail, 0, 4);
        }
    }

    public sealed class Font : Object
    {
        // Glyphs are not rasterized on this host.
        public void RequestCharactersInTexture(string characters) { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // Shaders are built into the host; each name stands for one shader object.
        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader here, even one that names no shader; Unity's Shader.Find
            // returns null for a name it cannot find.
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        // Replaced, not changed, on each write so a copy made by Instantiate keeps its own values.
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1f, 1f);

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            colors = source.colors;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            Dictionary<string, Color> c = new Dictionary<string, Color>(colors);
            c[name] = value;
            colors = c;
        }

        public Color GetColor(string name)
        {
            Color c;
            return colors.TryGetValue(name, out c) ? c : Color.white;
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// These are plain fields here, read and written by reference, so changing an element of
        /// vertices or of another array changes the mesh at once. Unity's properties hand back
        /// copies, so such a change is lost until the array is assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public int vertexCount { get { return vertices.Length; } }

        // Always worked out from the current vertices, so there is nothing left to recalculate.
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = vertices[0], max = vertices[0];
                foreach (Vector3 v in vertices)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void RecalculateBounds() { }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;

        // Reading mesh gives this filter its own copy of a shared mesh, or a new empty one when it has none, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                else if (!ownMesh)
                {
                    Mesh copy = new Mesh
                    {
                        name = sharedMesh.name,
                        vertices = (Vector3[])sharedMesh.vertices.Clone(),
                        normals = (Vector3[])sharedMesh.normals.Clone(),
                        uv = (Vector2[])sharedMesh.uv.Clone(),
                        colors = (Color[])sharedMesh.colors.Clone(),
                        triangles = (int[])sharedMesh.triangles.Clone(),
                    };
                    sharedMesh = copy;
                }
                ownMesh = true;
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownMesh = true;
            }
        }

        bool ownMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] shared = new Material[0];
        readonly HashSet<Material> owned = new HashSet<Material>();

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { shared = new Material[] { value }; }
        }

        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get { return shared.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) Own(i);
                return (Material[])shared.Clone();
            }
            set
            {
                shared = (Material[])value.Clone();
                foreach (Material m in shared) if (m != null) owned.Add(m);
            }
        }

        Material Own(int i)
        {
            if (shared[i] != null && !owned.Contains(shared[i]))
            {
                // The copy keeps its source's name here; in Unity a material copied for a renderer
                // gets " (Instance)" added to its name.
                shared[i] = new Material(shared[i]);
                owned.Add(shared[i]);
            }
            return shared[i];
        }
    }

    public class MeshRenderer : Renderer { }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public static class Gizmos
    {
        public static Color color;

        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawSphere(Vector3 center, float radius) { }

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
