// Stand-in for UniVRM 0.102 (not the real library): VRMExporter, which writes a GameObject tree as a VRM 0.x glb.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UniGLTF;
using VRMShaders;

namespace VRM
{
    public static class VRMExporter
    {
        /// <summary>
        /// The textureSerializer argument is ignored here, and images are always PNG-encoded from
        /// the stub texture's pixel data, whereas UniVRM passes textures to the given serializer.
        /// </summary>
        public static ExportingGltfData Export(GltfExportSettings settings, GameObject root, RuntimeTextureSerializer textureSerializer)
        {
            if (settings.InverseAxis != Axes.Z) throw new Exception("VRM specification requires InverseAxis settings as Z");
            return new VrmWriter().Write(root);
        }
    }

    class VrmWriter
    {
        readonly MemoryStream bin = new();
        readonly JsonArray views = new(), accs = new(), meshes = new(), mats = new(), mprops = new(), images = new(), textures = new();
        readonly List<Transform> all = new();
        readonly Dictionary<Transform, int> ni = new(ReferenceEqualityComparer.Instance);
        readonly Dictionary<(Mesh, string), int> mi = new();
        readonly Dictionary<Material, int> mti = new(ReferenceEqualityComparer.Instance);
        readonly Dictionary<Texture, int> ti = new(ReferenceEqualityComparer.Instance);

        static Vector3 V(Vector3 v) => new Vector3(v.x, v.y, 0f - v.z);
        static JsonArray Arr(params float[] f) => new JsonArray(f.Select(x => (JsonNode)x).ToArray());
        static JsonArray Ints(IEnumerable<int> f) => new JsonArray(f.Select(x => (JsonNode)x).ToArray());
        static JsonObject Xyz(Vector3 v) => new() { ["x"] = v.x, ["y"] = v.y, ["z"] = v.z };
        float[] Flat(Vector3[] vs) => vs.SelectMany(v => { var c = V(v); return new[] { c.x, c.y, c.z }; }).ToArray();
        static string S(string s) => s ?? "";

        void Walk(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) { var c = t.GetChild(i); ni[c] = all.Count; all.Add(c); Walk(c); }
        }

        int View(byte[] data)
        {
            while (bin.Length % 4 != 0) bin.WriteByte(0);
            views.Add(new JsonObject { ["buffer"] = 0, ["byteOffset"] = bin.Length, ["byteLength"] = data.Length });
            bin.Write(data);
            return views.Count - 1;
        }

        int Acc(float[] f, int comps)
        {
            var b = new byte[f.Length * 4];
            for (int i = 0; i < f.Length; i++) BinaryPrimitives.WriteSingleLittleEndian(b.AsSpan(i * 4), f[i]);
            var a = new JsonObject { ["bufferView"] = View(b), ["componentType"] = 5126, ["count"] = f.Length / comps, ["type"] = comps == 3 ? "VEC3" : "VEC2" };
            if (comps == 3 && f.Length > 0)
            {
                a["min"] = Arr(Enumerable.Range(0, 3).Select(c => f.Where((_, i) => i % 3 == c).Min()).ToArray());
                a["max"] = Arr(Enumerable.Range(0, 3).Select(c => f.Where((_, i) => i % 3 == c).Max()).ToArray());
            }
            accs.Add(a);
            return accs.Count - 1;
        }

        int Idx(int[] ix)
        {
            var b = new byte[ix.Length * 4];
            for (int i = 0; i < ix.Length; i++) BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(i * 4), (uint)ix[i]);
            accs.Add(new JsonObject { ["bufferView"] = View(b), ["componentType"] = 5125, ["count"] = ix.Length, ["type"] = "SCALAR" });
            return accs.Count - 1;
        }

        public ExportingGltfData Write(GameObject root)
        {
            Walk(root.transform);
            var nodes = new JsonArray();
            foreach (var t in all)
            {
                var p = V(t.localPosition); var q = t.localRotation; var s = t.localScale;
                var n = new JsonObject
                {
                    ["name"] = t.name,
                    ["translation"] = Arr(p.x, p.y, p.z),
                    ["rotation"] = Arr(0f - q.x, 0f - q.y, q.z, q.w),
                    ["scale"] = Arr(s.x, s.y, s.z),
                };
                if (t.childCount > 0) n["children"] = Ints(Enumerable.Range(0, t.childCount).Select(c => ni[t.GetChild(c)]));
                Mesh m = null; Material[] ms = null;
                var smr = t.GetComponent<SkinnedMeshRenderer>();
                var mf = t.GetComponent<MeshFilter>(); var mr = t.GetComponent<MeshRenderer>();
                if (smr != null) { m = smr.sharedMesh; ms = smr.sharedMaterials; }
                else if (mf != null && mr != null) { m = mf.sharedMesh; ms = mr.sharedMaterials; }
                if (m != null && m.vertices != null && m.vertices.Length > 0) n["mesh"] = WriteMesh(m, ms ?? new Material[0]);
                nodes.Add(n);
            }

            var meta = root.GetComponent<VRMMeta>()?.Meta ?? ScriptableObject.CreateInstance<VRMMetaObject>();
            var jmeta = new JsonObject
            {
                ["title"] = S(meta.Title), ["version"] = S(meta.Version), ["author"] = S(meta.Author),
                ["contactInformation"] = S(meta.ContactInformation), ["reference"] = S(meta.Reference),
                ["texture"] = Tex(meta.Thumbnail),
                ["allowedUserName"] = meta.AllowedUser.ToString(),
                ["violentUssageName"] = meta.ViolentUssage.ToString(),
                ["sexualUssageName"] = meta.SexualUssage.ToString(),
                ["commercialUssageName"] = meta.CommercialUssage.ToString(),
                ["otherPermissionUrl"] = S(meta.OtherPermissionUrl),
                ["licenseName"] = meta.LicenseType.ToString(),
                ["otherLicenseUrl"] = S(meta.OtherLicenseUrl),
            };

            var bones = new JsonArray();
            var anim = root.GetComponent<Animator>();
            if (anim != null)
                foreach (var b in Enum.GetValues<HumanBodyBones>())
                {
                    if (b == HumanBodyBones.LastBone) continue;
                    var t = anim.GetBoneTransform(b);
                    if (t != null && ni.TryGetValue(t, out int n))
                        bones.Add(new JsonObject { ["bone"] = char.ToLowerInvariant(b.ToString()[0]) + b.ToString().Substring(1), ["node"] = n, ["useDefaultValues"] = true });
                }

            var cgs = root.GetComponentsInChildren<VRMSpringBoneColliderGroup>(true).Where(g => ni.ContainsKey(g.transform)).ToList();
            var jcg = new JsonArray(cgs.Select(g => (JsonNode)new JsonObject
            {
                ["node"] = ni[g.transform],
                ["colliders"] = new JsonArray((g.Colliders ?? new VRMSpringBoneColliderGroup.SphereCollider[0]).Where(c => c != null)
                    .Select(c => (JsonNode)new JsonObject { ["offset"] = Xyz(V(c.Offset)), ["radius"] = c.Radius }).ToArray()),
            }).ToArray());
            // Every bone group gets center -1 in this stub, while UniVRM writes the node of the
            // spring bone's center transform.
            var jbg = new JsonArray(root.GetComponentsInChildren<VRMSpringBone>(true).Select(sb => (JsonNode)new JsonObject
            {
                ["comment"] = S(sb.m_comment),
                ["stiffiness"] = sb.m_stiffnessForce,
                ["gravityPower"] = sb.m_gravityPower,
                ["gravityDir"] = Xyz(V(sb.m_gravityDir)),
                ["dragForce"] = sb.m_dragForce,
                ["center"] = -1,
                ["hitRadius"] = sb.m_hitRadius,
                ["bones"] = Ints((sb.RootBones ?? new List<Transform>()).Where(t => t != null && ni.ContainsKey(t)).Select(t => ni[t])),
                ["colliderGroups"] = Ints((sb.ColliderGroups ?? new VRMSpringBoneColliderGroup[0]).Select(g => cgs.IndexOf(g)).Where(i => i >= 0)),
            }).ToArray());

            // blendShapeGroups is always written empty, and no firstPerson or lookAt section is
            // written, unlike UniVRM, which fills these from the avatar's blend shape clips and
            // first-person and look-at components.
            var vrm = new JsonObject
            {
                ["exporterVersion"] = string.IsNullOrEmpty(meta.ExporterVersion) ? "UniVRM-0.102.0" : meta.ExporterVersion,
                ["specVersion"] = "0.0",
                ["meta"] = jmeta,
                ["humanoid"] = new JsonObject { ["humanBones"] = bones },
                ["blendShapeMaster"] = new JsonObject { ["blendShapeGroups"] = new JsonArray() },
                ["secondaryAnimation"] = new JsonObject { ["boneGroups"] = jbg, ["colliderGroups"] = jcg },
                ["materialProperties"] = mprops,
            };
            var j = new JsonObject
            {
                ["asset"] = new JsonObject { ["version"] = "2.0", ["generator"] = "UniVRM-0.102.0" },
                ["extensionsUsed"] = new JsonArray("VRM"),
                ["scene"] = 0,
                ["scenes"] = new JsonArray(new JsonObject { ["nodes"] = Ints(Enumerable.Range(0, root.transform.childCount).Select(c => ni[root.transform.GetChild(c)])) }),
                ["nodes"] = nodes, ["meshes"] = meshes, ["materials"] = mats, ["textures"] = textures, ["images"] = images,
                ["accessors"] = accs, ["bufferViews"] = views,
                ["extensions"] = new JsonObject { ["VRM"] = vrm },
            };
            if (bin.Length > 0) j["buffers"] = new JsonArray(new JsonObject { ["byteLength"] = bin.Length });
            return new ExportingGltfData(j.ToJsonString(), bin.ToArray());
        }

        int WriteMesh(Mesh m, Material[] ms)
        {
            var mix = Enumerable.Range(0, Math.Max(1, m.subMeshCount)).Select(s => s < ms.Length && ms[s] != null ? Mat(ms[s]) : -1).ToArray();
            var key = (m, string.Join(",", mix));
            if (mi.TryGetValue(key, out int have)) return have;
            var vs = m.vertices; int n = vs.Length;
            var attr = new JsonObject { ["POSITION"] = Acc(Flat(vs), 3) };
            if (m.normals?.Length == n) attr["NORMAL"] = Acc(Flat(m.normals), 3);
            if (m.uv?.Length == n) attr["TEXCOORD_0"] = Acc(m.uv.SelectMany(u => new[] { u.x, 1 - u.y }).ToArray(), 2);
            var targets = new List<int>(); var names = new JsonArray();
            for (int k = 0; k < m.blendShapeCount; k++)
            {
                var d = new Vector3[n];
                m.GetBlendShapeFrameVertices(k, 0, d, new Vector3[n], new Vector3[n]);
                targets.Add(Acc(Flat(d), 3));
                names.Add(m.GetBlendShapeName(k));
            }
            var prims = new JsonArray();
            for (int s = 0; s < mix.Length; s++)
            {
                var ix = (s < m.subMeshCount ? m.GetTriangles(s) : new int[0]).ToArray();
                for (int t = 0; t + 2 < ix.Length; t += 3) (ix[t + 1], ix[t + 2]) = (ix[t + 2], ix[t + 1]);
                var p = new JsonObject { ["mode"] = 4, ["attributes"] = attr.DeepClone(), ["indices"] = Idx(ix) };
                if (mix[s] >= 0) p["material"] = mix[s];
                if (targets.Count > 0) p["targets"] = new JsonArray(targets.Select(t => (JsonNode)new JsonObject { ["POSITION"] = t }).ToArray());
                prims.Add(p);
            }
            meshes.Add(new JsonObject { ["name"] = S(m.name), ["primitives"] = prims, ["extras"] = new JsonObject { ["targetNames"] = names } });
            return mi[key] = meshes.Count - 1;
        }

        int Mat(Material mat)
        {
            if (mti.TryGetValue(mat, out int have)) return have;
            var c = mat.GetColor("_Color");
            var pbr = new JsonObject { ["baseColorFactor"] = Arr(c.r, c.g, c.b, c.a), ["metallicFactor"] = 0, ["roughnessFactor"] = 1 };
            var fp = new JsonObject(); var vp = new JsonObject(); var tp = new JsonObject(); var km = new JsonObject();
            foreach (var k in mat.GetFloatPropertyNames()) fp[k] = mat.GetFloat(k);
            foreach (var k in mat.GetColorPropertyNames()) { var v = mat.GetColor(k); vp[k] = Arr(v.r, v.g, v.b, v.a); }
            foreach (var k in mat.GetTexturePropertyNames()) { int t = Tex(mat.GetTexture(k)); if (t >= 0) tp[k] = t; }
            foreach (var k in mat.shaderKeywords ?? new string[0]) km[k] = true;
            if (tp["_MainTex"] != null) pbr["baseColorTexture"] = new JsonObject { ["index"] = (int)tp["_MainTex"] };
            mats.Add(new JsonObject { ["name"] = S(mat.name), ["pbrMetallicRoughness"] = pbr });
            // renderQueue is fixed at 2000 and tagMap is left empty in this stub, whereas UniVRM
            // writes the material's own render queue and its RenderType tag.
            mprops.Add(new JsonObject
            {
                ["name"] = S(mat.name), ["shader"] = mat.shader != null ? mat.shader.name : "Standard", ["renderQueue"] = 2000,
                ["floatProperties"] = fp, ["vectorProperties"] = vp, ["textureProperties"] = tp, ["keywordMap"] = km, ["tagMap"] = new JsonObject(),
            });
            return mti[mat] = mats.Count - 1;
        }

        int Tex(Texture tex)
        {
            if (tex is not Texture2D t || t == null || t.width <= 0 || t.height <= 0) return -1;
            if (ti.TryGetValue(t, out int have)) return have;
            images.Add(new JsonObject { ["name"] = S(t.name), ["bufferView"] = View(t.EncodeToPNG()), ["mimeType"] = "image/png" });
            textures.Add(new JsonObject { ["source"] = images.Count - 1 });
            return ti[t] = textures.Count - 1;
        }
    }
}
