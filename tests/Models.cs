// Test data made by the tests: a tiny VRM avatar (written through the UniVRM stand-in's exporter),
// an OBJ part with its .mtl and texture, and the same part in a zip.
using System.IO;
using System.IO.Compression;
using UnityEngine;
using VRM;

static class Models
{
    public static Texture2D Texture(int size)
    {
        var tex = new Texture2D(size, size);
        var px = new byte[size * size * 4];
        for (int i = 0; i < px.Length; i++) px[i] = (byte)(i % 4 == 3 ? 255 : 200);
        tex.LoadRawTextureData(px);
        return tex;
    }

    static GameObject Node(string name, Transform parent, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = local;
        return go;
    }

    static void Skin(GameObject go, Material mat, float top, params string[] shapes)
    {
        var mesh = new Mesh { name = go.name };
        mesh.vertices = new[] { new Vector3(0, top - 0.1f, 0), new Vector3(0.1f, top, 0), new Vector3(0, top - 0.05f, 0.1f) };
        mesh.triangles = new[] { 0, 1, 2 };
        mesh.RecalculateBounds();
        foreach (var s in shapes) mesh.AddBlendShapeFrame(s, 100, new Vector3[3], null, null);
        var smr = go.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = mesh;
        smr.sharedMaterials = new[] { mat };
    }

    // Avatar "Tiny": Hips/Spine/Head bones, a "Face" with blend shapes A and Blink
    // (top at y 1.6, so 160 cm) in MToon, a "Body" without blend shapes in Standard.
    // faceOnly: no Body, and the Face has no main texture.
    public static string Vrm(string dir, int texSize = 8, bool faceOnly = false)
    {
        var root = new GameObject("Tiny");
        var hips = Node("Hips", root.transform, new Vector3(0, 1, 0));
        var spine = Node("Spine", hips.transform, new Vector3(0, 0.2f, 0));
        var head = Node("Head", spine.transform, new Vector3(0, 0.3f, 0));
        var anim = root.AddComponent<Animator>();
        anim.SetBoneTransform(HumanBodyBones.Hips, hips.transform);
        anim.SetBoneTransform(HumanBodyBones.Spine, spine.transform);
        anim.SetBoneTransform(HumanBodyBones.Head, head.transform);
        var meta = ScriptableObject.CreateInstance<VRMMetaObject>();
        meta.Title = "Tiny"; meta.Version = "1.0"; meta.Author = "Tester";
        meta.LicenseType = LicenseType.CC_BY; meta.AllowedUser = AllowedUser.Everyone;
        meta.Thumbnail = Texture(2);
        root.AddComponent<VRMMeta>().Meta = meta;

        var toon = new Material(Shader.Find("VRM/MToon")) { name = "FaceMat" };
        if (!faceOnly) toon.SetTexture("_MainTex", Texture(texSize));
        toon.SetTexture("_ShadeTexture", Texture(texSize));
        toon.SetColor("_Color", Color.white);
        var std = new Material(Shader.Find("Standard")) { name = "BodyMat" };
        std.SetTexture("_MainTex", Texture(texSize));
        Skin(Node("Face", root.transform, Vector3.zero), toon, 1.6f, "A", "Blink");
        if (!faceOnly) Skin(Node("Body", root.transform, Vector3.zero), std, 1.4f);

        string path = Path.Combine(dir, "tiny.vrm");
        File.WriteAllBytes(path, VRMExporter.Export(new UniGLTF.GltfExportSettings(), root, new VRMShaders.RuntimeTextureSerializer()).ToGlbBytes());
        Object.Destroy(root);
        return path;
    }

    const string Obj = "mtllib hat.mtl\no Hat\nv 0 0 0\nv 1 0 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 0 1\nusemtl HatMat\nf 1/1 2/2 3/3\no Brim\nv 0 0 1\nv 1 0 1\nv 0 1 1\nusemtl BrimMat\nf 4 5 6\n";
    const string Mtl = "newmtl HatMat\nKd 1 0 0\nmap_Kd hat.png\nnewmtl BrimMat\nKd 0 0 1\n";

    // hat.obj with groups Hat (red, textured) and Brim (blue), then any extra lines; returns the .obj path.
    public static string ObjPart(string dir, string extra = "")
    {
        File.WriteAllText(Path.Combine(dir, "hat.obj"), Obj + extra);
        File.WriteAllText(Path.Combine(dir, "hat.mtl"), Mtl);
        File.WriteAllBytes(Path.Combine(dir, "hat.png"), Texture(4).EncodeToPNG());
        return Path.Combine(dir, "hat.obj");
    }

    public static string ZipPart(string dir)
    {
        string path = Path.Combine(dir, "hat.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, byte[] data) { using var s = zip.CreateEntry(name).Open(); s.Write(data); }
        Add("hat.obj", System.Text.Encoding.ASCII.GetBytes(Obj));
        Add("hat.mtl", System.Text.Encoding.ASCII.GetBytes(Mtl));
        Add("hat.png", Texture(4).EncodeToPNG());
        return path;
    }
}
