// Stand-in for Unity's UnityEngine (not the real engine): assets (Shader, Material, textures, Sprite, Mesh, Resources, ScriptableObject, Graphics).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable reaches the new instance in this stub, unlike Unity's
        /// CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new();
        public static void Register(string name, Object asset)
        {
            registry[name] = asset;
            if (asset is GameObject g) foreach (var t in g.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true;
        }
        /// <summary>
        /// Load finds only assets added through Register under that exact name, rather than assets
        /// placed in the project's Resources folders.
        /// </summary>
        public static Object Load(string path) => registry.TryGetValue(path, out var o) && o ? o : null;
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, Shader> cache = new();
        // The shaders the player holds, with the defaults of the properties the scripts read.
        static readonly Dictionary<string, (Dictionary<string, float>, Dictionary<string, Color>)> known = new()
        {
            ["Standard"] = (new() { ["_Mode"] = 0, ["_Metallic"] = 0, ["_Glossiness"] = 0.5f },
                new() { ["_Color"] = Color.white, ["_EmissionColor"] = Color.black }),
            ["VRM/MToon"] = (new() { ["_BlendMode"] = 0, ["_CullMode"] = 2, ["_ShadeToony"] = 0.9f, ["_RimFresnelPower"] = 1 },
                new() { ["_Color"] = Color.white, ["_ShadeColor"] = new Color(0.97f, 0.81f, 0.86f), ["_RimColor"] = Color.black, ["_EmissionColor"] = Color.black }),
        };
        internal Dictionary<string, float> floats;
        internal Dictionary<string, Color> colors;
        /// <summary>
        /// Only the two shaders listed above can be found, and any other name gives null, even one
        /// that Unity would find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || !known.TryGetValue(name, out var d)) return null;
            if (!cache.TryGetValue(name, out var s)) cache[name] = s = new Shader { name = name, floats = d.Item1, colors = d.Item2 };
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new();
        Dictionary<string, Color> colors = new();
        Dictionary<string, Texture> textures = new();
        List<string> keywords = new();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader;
            floats = new(source.floats); colors = new(source.colors); textures = new(source.textures); keywords = new(source.keywords);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) || shader != null && shader.floats.TryGetValue(name, out v) ? v : 0;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) || shader != null && shader.colors.TryGetValue(name, out v) ? v : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
        public void EnableKeyword(string k) { if (!keywords.Contains(k)) keywords.Add(k); }
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = (value ?? Array.Empty<string>()).Distinct().ToList(); }
        /// <summary>
        /// GetTexturePropertyNames lists only the textures set on this material, while Unity lists
        /// every texture property its shader declares.
        /// </summary>
        public string[] GetTexturePropertyNames() => textures.Keys.ToArray();
        public string[] GetFloatPropertyNames() => floats.Keys.ToArray();
        public string[] GetColorPropertyNames() => colors.Keys.ToArray();
    }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    public class Texture2D : Texture
    {
        int w, h;
        internal byte[] data;
        public Texture2D(int width, int height) => Reinitialize(width, height);
        public override int width => w;
        public override int height => h;
        public void Reinitialize(int width, int height) { w = width; h = height; data = new byte[w * h * 4]; }
        public void LoadRawTextureData(byte[] bytes)
        {
            if (bytes == null || bytes.Length < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided");
            Array.Copy(bytes, data, data.Length);
        }
        internal static byte[] Flip(byte[] src, int w, int h)
        {
            var dst = new byte[src.Length];
            for (int y = 0; y < h; y++) Array.Copy(src, y * w * 4, dst, (h - 1 - y) * w * 4, w * 4);
            return dst;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.Reinitialize(img.Width, img.Height);
                tex.data = Texture2D.Flip(img.Data, img.Width, img.Height);
                return true;
            }
            catch (Exception) { return false; }
        }
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Texture2D.Flip(tex.data, tex.width, tex.height), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public static class Graphics
    {
        public static bool ConvertTexture(Texture src, Texture dst)
        {
            if (src is not Texture2D s || dst is not Texture2D d || s.width == 0 || s.height == 0) return false;
            for (int y = 0; y < d.height; y++)
                for (int x = 0; x < d.width; x++)
                {
                    float fx = Math.Max(0, (x + .5f) * s.width / d.width - .5f), fy = Math.Max(0, (y + .5f) * s.height / d.height - .5f);
                    int x0 = Math.Min((int)fx, s.width - 1), y0 = Math.Min((int)fy, s.height - 1), x1 = Math.Min(x0 + 1, s.width - 1), y1 = Math.Min(y0 + 1, s.height - 1);
                    float tx = fx - x0, ty = fy - y0;
                    for (int c = 0; c < 4; c++)
                    {
                        float P(int px, int py) => s.data[(py * s.width + px) * 4 + c];
                        float v = (P(x0, y0) * (1 - tx) + P(x1, y0) * tx) * (1 - ty) + (P(x0, y1) * (1 - tx) + P(x1, y1) * tx) * ty;
                        d.data[(y * d.width + x) * 4 + c] = (byte)Math.Clamp((int)MathF.Round(v), 0, 255);
                    }
                }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot arguments are ignored, so the sprite keeps only its texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }

    public class Mesh : Object
    {
        class Shape { public string name; public List<(float w, Vector3[] v, Vector3[] n, Vector3[] t)> frames = new(); }
        Vector3[] m_Vertices = Array.Empty<Vector3>(), m_Normals = Array.Empty<Vector3>();
        Vector2[] m_Uv = Array.Empty<Vector2>();
        List<int[]> subs = new() { Array.Empty<int>() };
        List<Shape> shapes = new();
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }
        /// <summary>
        /// Assigning triangles does not recalculate bounds here, unlike Unity, so bounds change
        /// only through RecalculateBounds or the bounds setter.
        /// </summary>
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set => subs = new() { (int[])(value ?? Array.Empty<int>()).Clone() }; }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(Array.Empty<int>()); if (value < subs.Count) subs.RemoveRange(value, subs.Count - value); }
        }
        /// <summary>
        /// A submesh index past the end grows subMeshCount in this stub, while Unity reports an
        /// out-of-bounds error and sets nothing.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { if (submesh >= subMeshCount) subMeshCount = submesh + 1; subs[submesh] = (int[])triangles.Clone(); }
        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
        public int blendShapeCount => shapes.Count;
        public string GetBlendShapeName(int index) => shapes[index].name;
        public int GetBlendShapeIndex(string name) => shapes.FindIndex(s => s.name == name);
        public void AddBlendShapeFrame(string name, float weight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var s = shapes.Find(x => x.name == name);
            if (s == null) shapes.Add(s = new Shape { name = name });
            s.frames.Add((weight, (Vector3[])deltaVertices?.Clone(), (Vector3[])deltaNormals?.Clone(), (Vector3[])deltaTangents?.Clone()));
        }
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var f = shapes[shapeIndex].frames[frameIndex];
            static void Put(Vector3[] src, Vector3[] dst) { if (src != null && dst != null) Array.Copy(src, dst, Math.Min(src.Length, dst.Length)); }
            Put(f.v, deltaVertices); Put(f.n, deltaNormals); Put(f.t, deltaTangents);
        }
    }
}
