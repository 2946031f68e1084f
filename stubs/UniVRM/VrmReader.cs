// Stand-in for UniVRM 0.102 (not the real library): VrmUtility.LoadAsync, a VRM 0.x (glb) reader that builds the model as GameObjects.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using UniGLTF;
using VRMShaders;

namespace VRM
{
    public static class VrmUtility
    {
        public delegate IMaterialDescriptorGenerator MaterialGeneratorCallback(glTF_VRM_extensions vrm);
        public delegate void MetaCallback(VRMMetaObject meta);

        /// <summary>
        /// UniVRM's LoadAsync is asynchronous, but this one reads and builds everything at once on
        /// the calling thread and returns a finished task. A bad file therefore throws from the
        /// call itself instead of faulting the task. awaitCaller and loadAnimation are ignored.
        /// </summary>
        public static Task<RuntimeGltfInstance> LoadAsync(string path, IAwaitCaller awaitCaller = null, MaterialGeneratorCallback materialGeneratorCallback = null, MetaCallback metaCallback = null, bool loadAnimation = false)
        {
            var bytes = File.ReadAllBytes(path);
            // The generator this callback returns is discarded, and materials come from
            // LoadMaterial below; UniVRM builds its materials with that generator.
            materialGeneratorCallback?.Invoke(new glTF_VRM_extensions());
            var r = new VrmReader();
            RuntimeGltfInstance inst;
            try { inst = r.Load(bytes); }
            catch (Exception e)
            {
                if (r.Root != null) UnityEngine.Object.Destroy(r.Root);
                throw new InvalidDataException($"Cannot read VRM file '{path}': {e.Message}", e);
            }
            metaCallback?.Invoke(inst.GetComponent<VRMMeta>().Meta);
            return Task.FromResult(inst);
        }
    }

    class VrmReader
    {
        public GameObject Root;
        JsonNode j;
        byte[] bin = new byte[0];
        Transform[] nodes;
        readonly Dictionary<int, Texture2D> texs = new();

        static uint U(byte[] b, int at) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(at, 4));
        static float F(JsonNode n, float d = 0) => n == null ? d : (float)n.GetValue<double>();
        static int I(JsonNode n, int d = -1) => n == null ? d : (int)n.GetValue<double>();
        static string S(JsonNode n) => n?.GetValue<string>() ?? "";
        static IEnumerable<JsonNode> A(JsonNode n) => n as JsonArray ?? Enumerable.Empty<JsonNode>();
        static IEnumerable<KeyValuePair<string, JsonNode>> O(JsonNode n) => n as JsonObject ?? Enumerable.Empty<KeyValuePair<string, JsonNode>>();
        static Vector3 V3(JsonNode n, Vector3 d = default) => n is JsonArray a ? new Vector3(F(a[0]), F(a[1]), F(a[2])) : n is JsonObject ? new Vector3(F(n["x"]), F(n["y"]), F(n["z"])) : d;
        static Vector3 Z(Vector3 v) => new Vector3(v.x, v.y, 0f - v.z);
        static Color Col(JsonArray a) => new Color(F(a[0]), F(a[1]), F(a[2]), a.Count > 3 ? F(a[3]) : 1);
        static T E<T>(JsonNode n) where T : struct, Enum => Enum.TryParse(S(n), true, out T v) && Enum.IsDefined(v) ? v : default;

        public RuntimeGltfInstance Load(byte[] b)
        {
            if (b.Length < 20 || U(b, 0) != 0x46546C67) throw new InvalidDataException("not a glb (binary glTF) file");
            for (int p = 12; p + 8 <= b.Length;)
            {
                int len = (int)U(b, p); uint type = U(b, p + 4); p += 8;
                if (len < 0 || p + len > b.Length) throw new InvalidDataException("truncated glb chunk");
                if (type == 0x4E4F534A && j == null) j = JsonNode.Parse(Encoding.UTF8.GetString(b, p, len).TrimEnd('\0', ' '));
                else if (type == 0x004E4942) bin = b.AsSpan(p, len).ToArray();
                p += len;
            }
            if (j is not JsonObject) throw new InvalidDataException("no glTF JSON chunk");
            var vrm = j["extensions"]?["VRM"] ?? throw new InvalidDataException("not a VRM 0.x file: no VRM extension");

            Root = new GameObject("VRM");
            var jn = j["nodes"] as JsonArray ?? new JsonArray();
            nodes = new Transform[jn.Count];
            for (int i = 0; i < nodes.Length; i++) nodes[i] = new GameObject(jn[i]["name"] != null ? S(jn[i]["name"]) : "node" + i).transform;
            var placed = new bool[nodes.Length];
            for (int i = 0; i < nodes.Length; i++)
                foreach (var c in A(jn[i]["children"])) { nodes[I(c)].SetParent(nodes[i], false); placed[I(c)] = true; }
            var scenes = A(j["scenes"]).ToList();
            int si = I(j["scene"], 0);
            var roots = A(si < scenes.Count ? scenes[si]?["nodes"] : null).Select(n => I(n)).Concat(Enumerable.Range(0, nodes.Length));
            foreach (int r in roots) if (!placed[r]) { nodes[r].SetParent(Root.transform, false); placed[r] = true; }
            for (int i = 0; i < nodes.Length; i++)
            {
                var t = nodes[i]; var nd = jn[i];
                if (nd["translation"] != null) t.localPosition = Z(V3(nd["translation"]));
                if (nd["rotation"] is JsonArray q) t.localRotation = new Quaternion(0f - F(q[0]), 0f - F(q[1]), F(q[2]), F(q[3]));
                if (nd["scale"] != null) t.localScale = V3(nd["scale"]);
            }

            var jm = A(j["materials"]).ToList();
            var mp = A(vrm["materialProperties"]).ToList();
            var mats = new List<Material>();
            for (int i = 0; i < jm.Count; i++)
            {
                string mn = S(jm[i]["name"]);
                mats.Add(LoadMaterial(jm[i], i < mp.Count && S(mp[i]["name"]) == mn ? mp[i] : mp.FirstOrDefault(p => S(p["name"]) == mn)));
            }
            var meshes = new Dictionary<int, (Mesh, Material[])>();
            for (int i = 0; i < nodes.Length; i++)
            {
                if (jn[i]["mesh"] == null) continue;
                int k = I(jn[i]["mesh"]);
                if (!meshes.TryGetValue(k, out var mm)) meshes[k] = mm = LoadMesh(j["meshes"][k], mats);
                // Every mesh node gets a SkinnedMeshRenderer with no bones or bind poses, because
                // joints and weights are never read. UniGLTF gives meshes without a skin or morph
                // targets a plain MeshRenderer and binds skinned meshes to their joints.
                var smr = nodes[i].gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = mm.Item1;
                smr.sharedMaterials = mm.Item2;
            }

            var jmeta = vrm["meta"];
            var meta = ScriptableObject.CreateInstance<VRMMetaObject>();
            meta.name = "Meta";
            meta.ExporterVersion = S(vrm["exporterVersion"]);
            meta.Title = S(jmeta?["title"]); meta.Version = S(jmeta?["version"]); meta.Author = S(jmeta?["author"]);
            meta.ContactInformation = S(jmeta?["contactInformation"]); meta.Reference = S(jmeta?["reference"]);
            meta.Thumbnail = Tex(I(jmeta?["texture"]));
            meta.AllowedUser = E<AllowedUser>(jmeta?["allowedUserName"]);
            meta.ViolentUssage = E<UssageLicense>(jmeta?["violentUssageName"]);
            meta.SexualUssage = E<UssageLicense>(jmeta?["sexualUssageName"]);
            meta.CommercialUssage = E<UssageLicense>(jmeta?["commercialUssageName"]);
            meta.OtherPermissionUrl = S(jmeta?["otherPermissionUrl"]);
            meta.LicenseType = E<LicenseType>(jmeta?["licenseName"]);
            meta.OtherLicenseUrl = S(jmeta?["otherLicenseUrl"]);
            Root.AddComponent<VRMMeta>().Meta = meta;

            // No humanoid Avatar is built or assigned here; UniVRM builds one from the humanBones
            // list and gives it to the Animator.
            var anim = Root.AddComponent<Animator>();
            foreach (var hb in A(vrm["humanoid"]?["humanBones"]))
            {
                int n = I(hb["node"]);
                if (Enum.TryParse(S(hb["bone"]), true, out HumanBodyBones bone) && Enum.IsDefined(bone) && bone != HumanBodyBones.LastBone && n >= 0 && n < nodes.Length)
                    anim.SetBoneTransform(bone, nodes[n]);
            }
            // The proxy gets no blend shape clips because blendShapeMaster is never read; UniVRM
            // fills it with a BlendShapeAvatar built from those clips.
            Root.AddComponent<VRMBlendShapeProxy>();

            var sa = vrm["secondaryAnimation"];
            var groups = new List<VRMSpringBoneColliderGroup>();
            foreach (var cg in A(sa?["colliderGroups"]))
            {
                var g = nodes[I(cg["node"])].gameObject.AddComponent<VRMSpringBoneColliderGroup>();
                g.Colliders = A(cg["colliders"]).Select(c => new VRMSpringBoneColliderGroup.SphereCollider { Offset = Z(V3(c["offset"])), Radius = F(c["radius"]) }).ToArray();
                groups.Add(g);
            }
            var bgs = A(sa?["boneGroups"]).ToList();
            if (bgs.Count > 0)
            {
                var sec = nodes.FirstOrDefault(t => t.name == "secondary")?.gameObject;
                if (sec == null) { sec = new GameObject("secondary"); sec.transform.SetParent(Root.transform, false); }
                foreach (var bg in bgs)
                {
                    var sb = sec.AddComponent<VRMSpringBone>();
                    sb.m_comment = S(bg["comment"]);
                    sb.m_stiffnessForce = F(bg["stiffiness"], 1);
                    sb.m_gravityPower = F(bg["gravityPower"]);
                    sb.m_gravityDir = Z(V3(bg["gravityDir"], new Vector3(0, -1, 0)));
                    sb.m_dragForce = F(bg["dragForce"], 0.4f);
                    sb.m_hitRadius = F(bg["hitRadius"], 0.02f);
                    sb.RootBones = A(bg["bones"]).Select(n => nodes[I(n)]).ToList();
                    sb.ColliderGroups = A(bg["colliderGroups"]).Select(n => groups[I(n)]).ToArray();
                }
            }
            return Root.AddComponent<RuntimeGltfInstance>();
        }

        double[] Acc(int ai, out int comps)
        {
            var a = j["accessors"][ai];
            comps = S(a["type"]) switch { "VEC2" => 2, "VEC3" => 3, "VEC4" or "MAT2" => 4, "MAT3" => 9, "MAT4" => 16, _ => 1 };
            int count = I(a["count"], 0), ct = I(a["componentType"], 5126);
            var r = new double[count * comps];
            if (a["bufferView"] != null) Read(I(a["bufferView"]), I(a["byteOffset"], 0), count, comps, ct, r);
            if (a["sparse"] is JsonObject sp)
            {
                int n = I(sp["count"], 0);
                var idx = new double[n]; var val = new double[n * comps];
                Read(I(sp["indices"]["bufferView"]), I(sp["indices"]["byteOffset"], 0), n, 1, I(sp["indices"]["componentType"]), idx);
                Read(I(sp["values"]["bufferView"]), I(sp["values"]["byteOffset"], 0), n, comps, ct, val);
                for (int k = 0; k < n; k++) for (int c = 0; c < comps; c++) r[(int)idx[k] * comps + c] = val[k * comps + c];
            }
            return r;
        }

        void Read(int view, int off, int count, int comps, int ct, double[] r)
        {
            var v = j["bufferViews"][view];
            if (I(v["buffer"], 0) != 0) throw new InvalidDataException("only the glb's own buffer is supported");
            int size = ct switch { 5120 or 5121 => 1, 5122 or 5123 => 2, 5125 or 5126 => 4, _ => throw new InvalidDataException("bad componentType " + ct) };
            int start = I(v["byteOffset"], 0) + off, stride = I(v["byteStride"], 0);
            if (stride == 0) stride = size * comps;
            for (int e = 0; e < count; e++)
                for (int c = 0; c < comps; c++)
                {
                    var s = bin.AsSpan(start + e * stride + c * size, size);
                    r[e * comps + c] = ct switch
                    {
                        5126 => BinaryPrimitives.ReadSingleLittleEndian(s),
                        5125 => BinaryPrimitives.ReadUInt32LittleEndian(s),
                        5123 => BinaryPrimitives.ReadUInt16LittleEndian(s),
                        5122 => BinaryPrimitives.ReadInt16LittleEndian(s),
                        5121 => s[0],
                        _ => (sbyte)s[0],
                    };
                }
        }

        Vector3[] Vec3s(JsonNode ai)
        {
            var d = Acc(I(ai), out int c);
            return Enumerable.Range(0, d.Length / c).Select(i => Z(new Vector3((float)d[i * c], (float)d[i * c + 1], (float)d[i * c + 2]))).ToArray();
        }

        (Mesh, Material[]) LoadMesh(JsonNode m, List<Material> mats)
        {
            var prims = A(m["primitives"]).ToList();
            var names = A(m["extras"]?["targetNames"] ?? prims.FirstOrDefault()?["extras"]?["targetNames"]).Select(S).ToList();
            int nt = prims.Select(p => A(p["targets"]).Count()).DefaultIfEmpty(0).Max();
            while (names.Count < nt) names.Add(names.Count.ToString());
            var pos = new List<Vector3>(); var nrm = new List<Vector3>(); var uv = new List<Vector2>();
            var deltas = names.Select(_ => new List<Vector3>()).ToList();
            var bases = new Dictionary<int, int>();
            var tris = new List<int[]>(); var pm = new List<Material>();
            foreach (var p in prims)
            {
                var at = p["attributes"];
                int pa = I(at["POSITION"]);
                if (!bases.TryGetValue(pa, out int b))
                {
                    bases[pa] = b = pos.Count;
                    var P = Vec3s(at["POSITION"]);
                    pos.AddRange(P);
                    if (at["NORMAL"] != null) nrm.AddRange(Vec3s(at["NORMAL"]));
                    if (at["TEXCOORD_0"] != null)
                    {
                        var d = Acc(I(at["TEXCOORD_0"]), out int c);
                        for (int i = 0; i < d.Length / c; i++) uv.Add(new Vector2((float)d[i * c], 1 - (float)d[i * c + 1]));
                    }
                    var tg = A(p["targets"]).ToList();
                    for (int k = 0; k < deltas.Count; k++)
                        deltas[k].AddRange(k < tg.Count && tg[k]?["POSITION"] != null ? Vec3s(tg[k]["POSITION"]) : new Vector3[P.Length]);
                }
                int cnt = pos.Count - b;
                int[] ix = p["indices"] != null ? Acc(I(p["indices"]), out _).Select(d => (int)d + b).ToArray() : Enumerable.Range(b, cnt - cnt % 3).ToArray();
                for (int t = 0; t + 2 < ix.Length; t += 3) (ix[t + 1], ix[t + 2]) = (ix[t + 2], ix[t + 1]);
                tris.Add(ix);
                pm.Add(p["material"] != null ? mats[I(p["material"])] : null);
            }
            var mesh = new Mesh { name = S(m["name"]) };
            mesh.vertices = pos.ToArray();
            if (nrm.Count == pos.Count) mesh.normals = nrm.ToArray();
            if (uv.Count == pos.Count) mesh.uv = uv.ToArray();
            mesh.subMeshCount = tris.Count;
            for (int i = 0; i < tris.Count; i++) mesh.SetTriangles(tris[i], i);
            mesh.RecalculateBounds();
            for (int k = 0; k < names.Count; k++) mesh.AddBlendShapeFrame(names[k], 100f, deltas[k].ToArray(), null, null);
            return (mesh, pm.ToArray());
        }

        Material LoadMaterial(JsonNode m, JsonNode p)
        {
            bool mtoon = p != null && S(p["shader"]).Equals("VRM/MToon", StringComparison.OrdinalIgnoreCase);
            var mat = new Material(Shader.Find(mtoon ? "VRM/MToon" : "Standard")) { name = S(m["name"]) };
            if (p == null || S(p["shader"]) == "VRM_USE_GLTFSHADER")
            {
                // glTF materials give only a base colour factor and a base colour texture here;
                // UniGLTF also imports metallic-roughness, normal, occlusion and emission maps and
                // the alpha mode.
                var pbr = m["pbrMetallicRoughness"];
                if (pbr?["baseColorFactor"] is JsonArray c) mat.SetColor("_Color", Col(c));
                if (pbr?["baseColorTexture"] != null) mat.SetTexture("_MainTex", Tex(I(pbr["baseColorTexture"]["index"])));
                return mat;
            }
            // The renderQueue and tagMap entries of materialProperties are not applied here,
            // unlike in UniVRM's MToon import, which sets the material's render queue from them.
            foreach (var kv in O(p["floatProperties"])) mat.SetFloat(kv.Key, F(kv.Value));
            foreach (var kv in O(p["vectorProperties"])) if (kv.Key.Contains("Color") && kv.Value is JsonArray a && a.Count >= 3) mat.SetColor(kv.Key, Col(a));
            foreach (var kv in O(p["textureProperties"])) { var t = Tex(I(kv.Value)); if (t != null) mat.SetTexture(kv.Key, t); }
            foreach (var kv in O(p["keywordMap"])) if (kv.Value?.GetValue<bool>() == true) mat.EnableKeyword(kv.Key);
            return mat;
        }

        Texture2D Tex(int ti)
        {
            if (ti < 0) return null;
            if (texs.TryGetValue(ti, out var t)) return t;
            var img = j["images"][I(j["textures"][ti]["source"])];
            var bv = j["bufferViews"][I(img["bufferView"])];
            // Each image is decoded as is with default texture settings; UniGLTF also applies the
            // glTF sampler and picks linear or sRGB colour space by how the texture is used.
            t = new Texture2D(2, 2) { name = S(img["name"]) };
            t.LoadImage(bin.AsSpan(I(bv["byteOffset"], 0), I(bv["byteLength"])).ToArray());
            return texs[ti] = t;
        }
    }
}
