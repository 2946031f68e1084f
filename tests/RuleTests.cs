// The rules the jobs rest on: field text, dropdown/bone mapping, project JSON, colour text, errors.
using System.IO;
using RalleLin;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;

public class RuleTests : App
{
    [Fact]
    public void FieldText_EmptyOrNotANumber_CountsAsZero()
    {
        var part = OpenPart();
        Do("type pt_obj_posx abc", "type pt_obj_posz \"\"");
        Assert.True(new Vector3(0, 1, 0) == part.transform.position);
        Do("type pt_obj_scay x");
        Assert.Equal(0f, part.transform.localScale.y);
    }

    [Fact]
    public void BodyPartOptions_MapToBonesByName_AndAMissingBoneLeavesThePartAsItWas()
    {
        var options = Get<Dropdown>("pt_sel_bodyparts").options;
        var bones = Get<Evt_partsPanel>("PartsPanel").HumanBodyBoneList;
        for (int i = 1; i < options.Count; i++) Assert.Equal(options[i].text, bones[i].ToString());
        Assert.Equal(HumanBodyBones.UpperChest, bones[54]);

        OpenVrm();
        var part = OpenPart();
        Do("select pt_sel_bodyparts 6");   // LeftFoot: the avatar has none
        Assert.Equal("Area_Obj", part.transform.parent.name);
        Assert.Equal(HumanBodyBones.LastBone, Handle(part).bone);
        Do("select pt_sel_bodyparts 18", "select pt_sel_bodyparts 6");   // LeftHand, then LeftFoot again
        Assert.Equal("LeftHand", part.transform.parent.name);
        Assert.Equal(HumanBodyBones.LeftHand, Handle(part).bone);
    }

    [Fact]
    public void Project_JsonMissingFieldsKeepDefaults_BoneNumbersAndColourTextRoundTrip()
    {
        string vrm = Models.Vrm(Dir);
        string obj = Models.ObjPart(Dir);
        string png = Path.Combine(Dir, "hat.png");
        string project = Path.Combine(Dir, "hand.voeproj");
        File.WriteAllText(project, $@"{{""Meta"":{{""Title"":""Hand""}},""VrmPath"":""{vrm}"",""Objects"":[{{""Path"":""{obj}"",""Name"":""hat.obj"",
            ""TargetHumanBodyBone"":55,""Shaders"":[{{""ObjectName"":""Hat"",""ShaderName"":""Standard"",""TexturePath"":""{png}"",
            ""MainTextureColor"":""#00FF0080"",""EmissionColor"":""red""}}]}}]}}");

        Assert.Equal("True", Do($"call MainBase OpenProject {project}"));
        PlayerLoop.Tick();
        Assert.Equal("Hand", Do("print model_inp_title"));
        var part = Obj("hat.obj");
        Assert.Equal("Area_Obj", part.transform.parent.name);
        Assert.True(Vector3.one == part.transform.localScale);
        var hat = Handle(part).objectInfo.materials[0].material;
        Assert.Equal(new Color(0, 1, 0, 128 / 255f), hat.color);
        Assert.Equal(Color.red, hat.GetColor("_EmissionColor"));

        Do("click lstitem_hat.obj", "click pt_btn_shader", "click lstitem_Hat", "click optmain_btn_ok", $"call MainBase SaveProject {project}");
        string json = File.ReadAllText(project);
        Assert.Contains("\"TargetHumanBodyBone\":55", json);
        Assert.Contains("\"MainTextureColor\":\"#00FF0080\"", json);
        Assert.Contains("\"EmissionColor\":\"#FF0000FF\"", json);
        Assert.Contains("\"CommercialUssage\":0", json);
    }

    [Fact]
    public void Errors_MissingVrmOrEmptyProjectPath_AreReportedAndTheAppGoesOn()
    {
        Do($"call MainBase OpenVRM {Path.Combine(Dir, "none.vrm")}");
        Assert.Contains("none.vrm", Out.ToString());
        Assert.True(Vmm.LoadedVRM == null);
        Assert.False(Vmm.OpenProject(""));
        OpenVrm();
        Assert.Equal("Tiny", Do("print model_inp_title"));
    }
}
