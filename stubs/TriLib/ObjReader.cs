// Stand-in for TriLib (not the real library): the Wavefront OBJ/MTL reader that builds the GameObjects, meshes and materials.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TriLibCore
{
    internal static class ObjReader
    {
        class Group
        {
            public string Name;
            public List<string> Mats = new List<string>();
            public List<List<int>> Subs = new List<List<int>>();
            public List<(int v, int t, int n)> Verts = new List<(int, int, int)>();
            public Dictionary<(int, int, int), int> Map = new Dictionary<(int, int, int), int>();
            public List<int> Sub(string mat)
            {
                int i = Mats.IndexOf(mat);
                if (i < 0) { Mats.Add(mat); Subs.Add(new List<int>()); i = Mats.Count - 1; }
                return Subs[i];
            }
        }

        static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static int Idx(string s, int count)
        {
            int k = int.Parse(s, CultureInfo.InvariantCulture), i = k > 0 ? k - 1 : count + k;
            if (k == 0 || i < 0 || i >= count) throw new FormatException("index " + s + " out of range");
            return i;
        }

        // Calls f(key, rest of line, tokens) for each non-empty, non-comment line; a bad line becomes a FormatException naming it.
        static void Lines(Stream s, string file, Action<string, string, string[]> f)
        {
            using var r = new StreamReader(s);
            int n = 0;
            for (string line; (line = r.ReadLine()) != null;)
            {
                n++;
                var t = line.Trim();
                if (t == "" || t[0] == '#') continue;
                var a = t.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try { f(a[0], t.Substring(a[0].Length).Trim(), a); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                { throw new FormatException($"{file} line {n}: bad '{t}' ({e.Message})", e); }
            }
        }

        static string Rel(string dir, string path) { path = path.Replace('\\', '/'); return dir == "" || Path.IsPathRooted(path) ? path : dir + "/" + path; }

        /// <summary>
        /// Every material here uses Unity's built-in Standard shader with only colour, opacity and
        /// diffuse texture set; TriLib instead builds its materials through its own material
        /// mappers and shaders.
        /// </summary>
        static Material NewMat(string name) => new Material(Shader.Find("Standard")) { name = name, color = Color.white };

        public static GameObject Load(Stream obj, string name, Func<string, Stream> open, GameObject wrapper)
        {
            var v = new List<Vector3>(); var vt = new List<Vector2>(); var vn = new List<Vector3>();
            var groups = new List<Group>(); var libs = new List<string>();
            Group g = null; string mat = "default";
            Group Get(string n) { var x = groups.Find(y => y.Name == n); if (x == null) groups.Add(x = new Group { Name = n }); return x; }
            int Vert(string tok)
            {
                var p = tok.Split('/');
                var key = (Idx(p[0], v.Count), p.Length > 1 && p[1] != "" ? Idx(p[1], vt.Count) : -1, p.Length > 2 && p[2] != "" ? Idx(p[2], vn.Count) : -1);
                if (!g.Map.TryGetValue(key, out int i)) { g.Map[key] = i = g.Verts.Count; g.Verts.Add(key); }
                return i;
            }
            Lines(obj, name + ".obj", (k, rest, a) =>
            {
                switch (k)
                {
                    case "v": v.Add(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
                    case "vt": vt.Add(new Vector2(F(a[1]), a.Length > 2 ? F(a[2]) : 0)); break;
                    case "vn": vn.Add(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
                    case "o": case "g": g = Get(rest == "" ? "default" : rest); break;
                    case "usemtl": mat = rest; break;
                    case "mtllib": libs.Add(rest); break;
                    case "f":
                        if (a.Length < 4) throw new FormatException("a face needs 3 vertices");
                        g ??= Get(name);
                        var tris = g.Sub(mat);
                        int first = Vert(a[1]), prev = Vert(a[2]);
                        for (int i = 3; i < a.Length; i++) { int cur = Vert(a[i]); tris.Add(first); tris.Add(prev); tris.Add(cur); prev = cur; }
                        break;
                }
            });
            if (!groups.Any(x => x.Verts.Count > 0)) throw new InvalidDataException("No faces in " + name + ".obj");

            var mats = new Dictionary<string, Material>();
            var texs = new Dictionary<string, Texture2D>();
            foreach (var lib in libs)
            {
                var ls = open(lib.Replace('\\', '/'));
                if (ls == null) continue;
                var dir = Path.GetDirectoryName(lib.Replace('\\', '/')).Replace('\\', '/');
                Material m = null;
                Lines(ls, lib, (k, rest, a) =>
                {
                    if (k == "newmtl") mats[rest] = m = NewMat(rest);
                    else if (m == null) return;
                    var c = m.color;
                    if (k == "Kd") m.color = new Color(F(a[1]), F(a[2]), F(a[3]), c.a);
                    else if (k == "d" || k == "Tr") { float d = F(a[1]); m.color = new Color(c.r, c.g, c.b, k == "d" ? d : 1 - d); }
                    else if (k == "map_Kd") { var t = Tex(Rel(dir, rest.StartsWith("-") ? a[^1] : rest), open, texs); if (t != null) m.mainTexture = t; }
                });
            }

            var root = new GameObject(name);
            if (wrapper != null) root.transform.SetParent(wrapper.transform, false);
            foreach (var gr in groups.Where(x => x.Verts.Count > 0))
            {
                var go = new GameObject(gr.Name);
                go.transform.SetParent(root.transform, false);
                var mesh = new Mesh { name = gr.Name };
                mesh.vertices = gr.Verts.Select(x => v[x.v]).ToArray();
                if (gr.Verts.Any(x => x.t >= 0)) mesh.uv = gr.Verts.Select(x => x.t >= 0 ? vt[x.t] : Vector2.zero).ToArray();
                if (gr.Verts.Any(x => x.n >= 0)) mesh.normals = gr.Verts.Select(x => x.n >= 0 ? vn[x.n] : Vector3.zero).ToArray();
                mesh.subMeshCount = gr.Subs.Count;
                for (int i = 0; i < gr.Subs.Count; i++) mesh.SetTriangles(gr.Subs[i].ToArray(), i);
                mesh.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = gr.Mats.Select(n => mats.TryGetValue(n, out var m) ? m : mats[n] = NewMat(n)).ToArray();
            }
            return root;
        }

        static Texture2D Tex(string path, Func<string, Stream> open, Dictionary<string, Texture2D> cache)
        {
            if (cache.TryGetValue(path, out var t)) return t;
            using (var s = open(path))
                if (s != null)
                {
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    t = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(path) };
                    if (!t.LoadImage(ms.ToArray())) t = null;
                }
            return cache[path] = t;
        }
    }
}
