// The rules the jobs rest on: field text, a missing bone, a hand-written project, errors.
using System.IO;
using UnityEngine;
using Xunit;

public class RuleTests : App
{
    [Fact]
    public void FieldText_EmptyOrNotANumber_CountsAsZero()
    {
        var part = OpenPart();
        // Text that is not a number and the quoted empty text both count as 0: x goes from 2 to 0
        // and z from 3 to 0, while y keeps 1.
        Do("type pt_obj_posx 2", "type pt_obj_posz 3", "type pt_obj_posx abc", "type pt_obj_posz \"\"");
        Assert.True(new Vector3(0, 1, 0) == part.transform.position);
        Do("type pt_obj_scay x");
        // A scale typed as x also becomes 0, flattening the part on that axis.
        Assert.Equal(0f, part.transform.localScale.y);
    }

    [Fact]
    public void BodyPart_ABoneTheAvatarLacks_LeavesThePartUnattached()
    {
        OpenVrm();
        var part = OpenPart();
        // Option 6 is bone 5. With no such bone, the part stays under Area_Obj and its handle
        // keeps LastBone.
        Do("select pt_sel_bodyparts 6");   // LeftFoot: the avatar has none
        Assert.Equal("Area_Obj", part.transform.parent.name);
        Assert.Equal(HumanBodyBones.LastBone, Handle(part).bone);
    }

    [Fact]
    public void Project_WrittenByHand_AppliesMetaAndShaderRecord_Bone55LeavesThePartUnattached()
    {
        string vrm = Models.Vrm(Dir);
        string obj = Models.ObjPart(Dir);
        string png = Path.Combine(Dir, "hat.png");
        string project = Path.Combine(Dir, "hand.voeproj");
        // TargetHumanBodyBone 55 is LastBone, so the part is loaded but not attached. The one
        // shader record gives Hat's material Standard with glossiness 0.25 and a texture from
        // hat.png.
        File.WriteAllText(project, $@"{{""Meta"":{{""Title"":""Hand""}},""VrmPath"":""{vrm}"",""Objects"":[{{""Path"":""{obj}"",""Name"":""hat.obj"",
            ""TargetHumanBodyBone"":55,""Shaders"":[{{""ObjectName"":""Hat"",""ShaderName"":""Standard"",""TexturePath"":""{png}"",""Glossiness"":0.25}}]}}]}}");

        Assert.Equal("True", Do($"call MainBase OpenProject {project}"));
        // The part is placed by a coroutine, so one frame must run before it is checked.
        PlayerLoop.Tick();
        Assert.Equal("Hand", Do("print model_inp_title"));
        var part = Obj("hat.obj");
        Assert.Equal("Area_Obj", part.transform.parent.name);
        var hat = Handle(part).objectInfo.materials[0].material;
        Assert.Equal(0.25f, hat.GetFloat("_Glossiness"));
        Assert.Equal(png, Handle(part).objectInfo.materials[0].texturePath);
    }

    [Fact]
    public void Hierarchy_HoldsLeavesAtEveryDepth()
    {
        var a = new GameObject("A");
        var b = new GameObject("B");
        b.transform.SetParent(a.transform);
        new GameObject("C").transform.SetParent(b.transform);
        var list = new System.Collections.Generic.List<RalleLin.Hierarchy3DObject>();
        // For A with child B and grandchild C, the list gets B then C, and A itself is left out.
        Vmm.FuncBody_EnumerateBone(a, list);
        Assert.Equal(new[] { "B", "C" }, list.ConvertAll(h => h.target.name));
    }

    [Fact]
    public void ExportVrm_ResizeOn_NoBodyMeshOrMainTexture_StillWritesTheFile()
    {
        // The faceOnly avatar has no Body mesh and its Face has no main texture; the resize still
        // lets the export write the file.
        OpenVrm(faceOnly: true);
        string file = Path.Combine(Dir, "out.vrm");
        Do("toggle optp_tgl_resizetex on", $"call MainBase SaveVRM {file}");
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void Errors_MissingVrmOrEmptyProjectPath_LoadNothingAndTheAppGoesOn()
    {
        // A VRM that does not exist leaves LoadedVRM null, and an empty project path gives false.
        // Neither stops a later open from working.
        Do($"call MainBase OpenVRM {Path.Combine(Dir, "none.vrm")}");
        Assert.True(Vmm.LoadedVRM == null);
        Assert.False(Vmm.OpenProject(""));
        OpenVrm();
        Assert.Equal("Tiny", Do("print model_inp_title"));
    }
}
