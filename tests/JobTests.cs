// One test a job, driven through the host as a user does it.
using System;
using System.IO;
using System.Linq;
using RalleLin;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;

/// <summary>
/// Each test starts from a fresh App with its own temporary folder. It builds its state through
/// host commands and the Models files, then reads it back from components and printed fields.
/// </summary>
public class JobTests : App
{
    /// <summary>
    /// Despite its name, this checks with Vector3's own == operator and shows both vectors when it
    /// fails.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"{expected} != {actual}");
    static Transform Bone(GameObject vrm, HumanBodyBones b) => vrm.GetComponent<Animator>().GetBoneTransform(b);

    [Fact]
    public void Start_FillsBodyPartListAndVersions()
    {
        var parts = Get<Dropdown>("pt_sel_bodyparts");
        // The list holds None plus each HumanBodyBones value except Jaw and LastBone: bones 0 to
        // 54 less Jaw is 54, plus None makes 55. So option i is bone i−1; for example, option 11
        // is Head, bone 10.
        Assert.Equal(55, parts.options.Count);
        Assert.Equal("None", parts.options[0].text);
        Assert.DoesNotContain(parts.options, o => o.text is "Jaw" or "LastBone");
        // The None entry maps to LastBone, the value a handle holds while its part is attached to
        // no bone.
        Assert.Equal(HumanBodyBones.LastBone, Get<Evt_partsPanel>("PartsPanel").HumanBodyBoneList[0]);
        Assert.Equal("1.0.15", Do("print appdlg_lab_version"));
        Assert.Equal("0.102.0", Do("print appdlg_lab_univrmversion"));
    }

    [Fact]
    public void OpenVrm_ShowsModelMetaAndBlendShapes()
    {
        string path = OpenVrm();
        var vrm = Vmm.LoadedVRM;
        Assert.Equal("Area_VRM", vrm.transform.parent.name);
        // Loading turns the avatar half round about y. The export test checks that this turn stays
        // in the scene and is not written to the file.
        Assert.Equal(180f, vrm.transform.rotation.eulerAngles.y, 3);
        Assert.Equal("Tiny", Do("print model_inp_title"));
        Assert.Equal("1.0", Do("print model_inp_version"));
        // The height comes from the Face mesh, whose top vertex sits at y 1.6, shown as 160 cm.
        Assert.Equal("160 cm", Do("print model_lab_height"));
        Assert.Equal(2, Get<Image>("model_img_thumbnail").sprite.texture.width);
        Assert.NotNull(Obj("lstitem_A"));
        Assert.NotNull(Obj("lstitem_Blink"));
        Assert.Equal("Tester", Vmm.LoadedProject.Meta.Author);
        Assert.Equal(LicenseType.CC_BY, Vmm.LoadedProject.Meta.LicenseType);
        Assert.Equal(path, Vmm.LoadedProject.VrmPath);
    }

    [Fact]
    public void OpenPart_FromObjAndZip_AddsPartHandleListItemAndRecord()
    {
        var part = OpenPart();
        Assert.Equal("Area_Obj", part.transform.parent.name);
        var handle = Handle(part);
        Assert.Equal("Area_IK", handle.transform.parent.name);
        // Materials and hierarchy keep the OBJ order, Hat then Brim, which later tests rely on
        // when they index materials[0] and [1].
        Assert.Equal(new[] { "HatMat", "BrimMat" }, handle.objectInfo.materials.Select(m => m.material.name));
        Assert.Equal(new[] { "Hat", "Brim" }, handle.objectInfo.hierarchy.Select(h => h.target.name));
        Assert.Equal(Path.Combine(Dir, "hat.obj"), Vmm.LoadedProject.Objects[0].Path);

        string zip = Models.ZipPart(Dir);
        Do($"call MainBase OpenObjectFromStream {zip}");
        var zipped = Obj("hat.zip");
        Assert.Equal("Area_Obj", zipped.transform.parent.name);
        Assert.NotNull(Obj("lstitem_hat.zip"));
        Assert.Equal(zip, Vmm.LoadedProject.Objects[1].Path);

        // A path that does not exist loads nothing: the count stays at the two handles, for
        // hat.obj and hat.zip.
        Do($"call MainBase OpenObjectFromStream {Path.Combine(Dir, "none.obj")}");
        Assert.Equal(2, Vmm.LoadedModels.Count);
    }

    [Fact]
    public void MovePart_FromFieldsAndHandle()
    {
        var part = OpenPart();
        var handle = Handle(part);
        // A fresh part sits at (0,1,0) with unit scale, and the fields show this as text.
        Assert.Equal("1", Do("print pt_obj_posy"));
        Assert.Equal("1", Do("print pt_obj_scax"));

        // Each typed field sets one axis only: x becomes 2 while y keeps 1, and the handle moves
        // with the part.
        Do("type pt_obj_posx 2", "type pt_obj_roty 90", "type pt_obj_scaz 3");
        Near(new Vector3(2, 1, 0), part.transform.position);
        Near(new Vector3(2, 1, 0), handle.transform.position);
        Assert.Equal(90f, part.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(3f, part.transform.localScale.z);

        handle.transform.position = new Vector3(0, 2, 0);
        // Moving the handle directly changes nothing until a frame runs. After one Tick, the part
        // and the posy field have followed it to y 2.
        PlayerLoop.Tick();
        Assert.Equal("2", Do("print pt_obj_posy"));
        Near(new Vector3(0, 2, 0), part.transform.position);

        // Resetting the handle to its default pose returns both handle and part to (0,1,0) after a
        // frame.
        handle.LoadDefaultTransform(true, true);
        PlayerLoop.Tick();
        Near(new Vector3(0, 1, 0), handle.transform.position);
        Near(new Vector3(0, 1, 0), part.transform.position);
    }

    [Fact]
    public void AttachPartToBone_AndDetach()
    {
        OpenVrm();
        var part = OpenPart();
        var head = Bone(Vmm.LoadedVRM, HumanBodyBones.Head);
        // Option 11 is Head. The part becomes a child of the head bone, is moved onto it, and its
        // handle records the bone.
        Do("select pt_sel_bodyparts 11");
        Assert.Same(head, part.transform.parent);
        Near(head.position, part.transform.position);
        Assert.True(Handle(part).isEquipping);
        Assert.Equal(HumanBodyBones.Head, Handle(part).bone);

        // Option 0, None, puts the part back under Area_Obj and sets the handle's bone to LastBone
        // again.
        Do("select pt_sel_bodyparts 0");
        Assert.Equal("Area_Obj", part.transform.parent.name);
        Assert.False(Handle(part).isEquipping);
        Assert.Equal(HumanBodyBones.LastBone, Handle(part).bone);
    }

    [Fact]
    public void ShaderDialog_EditsStandardAndMToonProperties()
    {
        var part = OpenPart();
        // Pressing OK with no material picked saves no shader record.
        Do("click pt_btn_shader", "click optmain_btn_ok");
        Assert.Equal(150f, Obj("ShaderDialog").GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Empty(Vmm.LoadedProject.Objects[0].Shaders);
        Do("click pt_btn_shader", "click lstitem_Hat");
        var mat = Handle(part).objectInfo.materials[0].material;
        // The colour fields run from 0 to 255. HatMat's red is 1 in the mtl, so it prints 255.
        Assert.Equal("255", Do("print optmain_inp_maintex_col_r"));

        // Edits go straight to the material: green 51 is 51/255 = 0.2, and render option 1 sets
        // _Mode to 1. Each slider and its number field mirror one another.
        Do("type optmain_inp_maintex_col_g 51", "select optmain_sel_render_standard 1", "slide optmain_slid_metallic 0.5",
           "type optmain_inp_glossiness 0.25", "toggle optmain_chk_emission on");
        Assert.Equal(0.2f, mat.GetColor("_Color").g, 3);
        Assert.Equal(1f, mat.GetFloat("_Mode"));
        Assert.Equal(0.5f, mat.GetFloat("_Metallic"));
        Assert.Equal("0.5", Do("print optmain_inp_metallic"));
        Assert.Equal(0.25f, mat.GetFloat("_Glossiness"));
        Assert.Equal("0.25", Do("print optmain_slid_glossiness"));
        // Turning emission on enables the _EMISSION keyword and fills _EmissionMap with a texture
        // named TriLibBump.
        Assert.Equal("TriLibBump", mat.GetTexture("_EmissionMap").name);
        Assert.True(mat.IsKeywordEnabled("_EMISSION"));

        // Shader option 1 switches the same material to VRM/MToon and hides the Standard-only
        // metallic slider. The MToon controls then write _BlendMode, _CullMode, _ShadeToony and
        // _RimFresnelPower.
        Do("select optmain_sel_shader 1", "select optmain_sel_render_mtoon 2", "select optmain_sel_cullmode 2",
           "slide optmain_slid_shadingtoony 0.7", "type optmain_inp_rimfresnelpower 5", "type optmain_inp_rim_col_r 255");
        Assert.Equal("VRM/MToon", mat.shader.name);
        Assert.False(Obj("optmain_slid_metallic").activeInHierarchy);
        Assert.Equal(2f, mat.GetFloat("_BlendMode"));
        Assert.Equal(2f, mat.GetFloat("_CullMode"));
        Assert.Equal(0.7f, mat.GetFloat("_ShadeToony"), 3);
        Assert.Equal(5f, mat.GetFloat("_RimFresnelPower"));
        // Red 255 alone gives a rim colour of (1,0,0,0), with alpha left at 0.
        Assert.Equal(new Color(1, 0, 0, 0), mat.GetColor("_RimColor"));

        Do("click optmain_btn_ok");
        // OK stores one record for the picked object, Hat, with its shader name and cull mode.
        var saved = Assert.Single(Vmm.LoadedProject.Objects[0].Shaders);
        Assert.Equal("Hat", saved.ObjectName);
        Assert.Equal("VRM/MToon", saved.ShaderName);
        Assert.Equal(2f, saved.CullMode);
        Assert.Equal(150f, Obj("ShaderDialog").GetComponent<RectTransform>().anchoredPosition.x);
    }

    [Fact]
    public void ShaderDialog_TextureFromFileAndFromLoadedTextures()
    {
        var part = OpenPart();
        string png = Path.Combine(Dir, "skin.png");
        // This PNG is 2 pixels wide, so the check below can tell it apart from hat.png, which is 4
        // pixels wide.
        File.WriteAllBytes(png, Models.Texture(2).EncodeToPNG());
        var mats = Handle(part).objectInfo.materials;
        Do("click pt_btn_shader", "click lstitem_Brim");

        var stdin = Console.In;
        // The texture button reads a file path as one line of standard input. The reader is
        // swapped in for this click only and restored in finally, so later code keeps the real
        // input.
        Console.SetIn(new StringReader(png + "\n"));
        try { Do("click optmain_btn_textureref"); }
        finally { Console.SetIn(stdin); }
        Assert.Equal(2, mats[1].material.mainTexture.width);
        // The label shows only the file name, not the full path.
        Assert.Equal("skin.png", Do("print optmain_lab_texturefilepath"));

        // Option 1 of the loaded-texture list gives Brim the very texture object the Hat uses, and
        // option 0 clears Brim's main texture.
        Do("select optmain_sel_loadedtex 1");
        Assert.Same(mats[0].material.mainTexture, mats[1].material.mainTexture);
        Do("select optmain_sel_loadedtex 0");
        Assert.Null(mats[1].material.mainTexture);
    }

    [Fact]
    public void BoneDialog_SpringBoneRootBoneAndColliders()
    {
        OpenVrm();
        // The extra lines add a third group, Band. Its face uses vertices 7 to 9 because OBJ
        // indices carry on from the six vertices of Hat and Brim.
        OpenPart("o Band\nv 0 0 2\nv 1 0 2\nv 0 1 2\nf 7 8 9\n");
        // Enabling the bone for the picked Hat node puts a VRMSpringBone on that node.
        Do("click pt_btn_bone", "click lstitem_Hat", "toggle bdopt_chk_enablebone on");
        var hat = Obj("Hat");
        var spring = hat.GetComponent<VRMSpringBone>();
        Assert.NotNull(spring);
        // The stiffness slid to 2 shows in its number field, and the typed gravity and comment
        // land on the same component.
        Do("slide bdopt_slid_stiffness 2", "type bdopt_inp_gravity 0.5", "type bdopt_inp_comment hair");
        Assert.Equal(2f, spring.m_stiffnessForce);
        Assert.Equal("2", Do("print bdopt_inp_stiffness"));
        Assert.Equal(0.5f, spring.m_gravityPower);
        Assert.Equal("hair", spring.m_comment);

        var brim = Obj("Brim").transform;
        // Brim is first marked as a root bone. Then option 1 of the spring bone list adds it to
        // Hat's RootBones, and option 0 takes it out again.
        Do("click lstitem_Brim", "toggle bdopt_chk_addrootbone on", "select bdopt_sel_springbonelist 1");
        Assert.Equal(new[] { brim }, spring.RootBones);
        Do("select bdopt_sel_springbonelist 0");
        Assert.Empty(spring.RootBones);
        // Reopened, a root bone leaves its spring bone for the one picked next.
        Do("click lstitem_Band", "toggle bdopt_chk_enablebone on", "click lstitem_Brim", "toggle bdopt_chk_addrootbone on",
           "select bdopt_sel_springbonelist 1", "click lstitem_Hat", "click lstitem_Brim", "select bdopt_sel_springbonelist 2");
        // Option 2 is Band's spring bone, so Brim ends up only in Band's RootBones.
        Assert.Empty(spring.RootBones);
        Assert.Equal(new[] { brim }, Obj("Band").GetComponent<VRMSpringBone>().RootBones);

        var head = Bone(Vmm.LoadedVRM, HumanBodyBones.Head);
        // Collider option 11 is Head, as in the body part list, so the collider group is put on
        // the avatar's head bone, not on the part.
        Do("click lstitem_Hat", "select bdopt_sel_collidest 11", "click bdopt_btn_collideradd", "click bdopt_btn_collideradd",
           "slide bdopt_slid_coliradius 0.3", "type bdopt_inp_colioffset_x 0.1");
        var group = head.GetComponent<VRMSpringBoneColliderGroup>();
        // Two adds still leave Hat with one group holding one collider, while the collider list
        // shows two options.
        Assert.Equal(new[] { group }, spring.ColliderGroups);
        Assert.Equal(2, Get<Dropdown>("bdopt_sel_colliselect").options.Count);
        var collider = Assert.Single(group.Colliders);
        Assert.Equal(0.3f, collider.Radius);
        Assert.Equal(0.1f, collider.Offset.x);
        // The slid radius and the typed x offset both land on that collider, and the radius also
        // shows in its field.
        Assert.Equal("0.3", Do("print bdopt_inp_coliradius"));

        // Reopen the spring bone with no collider bone picked, then delete its collider group.
        Do("select bdopt_sel_collidest 0", "click lstitem_Brim", "click lstitem_Hat", "select bdopt_sel_colliselect 1", "click bdopt_btn_colliderdel");
        // Delete first asks in the message dialog, naming the bone as [Head]. Cancel keeps the
        // group, and a second delete confirmed with OK removes it and hides the dialog.
        Assert.True(Obj("dlg_main").activeSelf);
        Assert.Contains("[Head]", Do("print dlg_lab_message"));
        Do("click CancelBtn");
        Assert.Single(spring.ColliderGroups);
        Do("click bdopt_btn_colliderdel", "click OKBtn");
        Assert.Empty(spring.ColliderGroups);
        Assert.False(Obj("dlg_main").activeSelf);
    }

    [Fact]
    public void BlendShapes_PickShapeAndSlideWeight()
    {
        OpenVrm();
        var face = Obj("Face").GetComponent<SkinnedMeshRenderer>();
        Do("click lstitem_A", "slide bsp_slider 30", "click lstitem_Blink", "slide bsp_slider 50");
        // Each shape keeps its own weight: A got 30, and Blink, shape index 1, got 50.
        Assert.Equal(50f, face.GetBlendShapeWeight(1));
        Assert.Equal("50", Do("print bsp_opt_val"));
        Do("click lstitem_A");
        // Picking A again loads its 30 back into the slider instead of keeping Blink's 50.
        Assert.Equal("30", Do("print bsp_slider"));
        Assert.Equal(30f, face.GetBlendShapeWeight(0));
    }

    [Fact]
    public void VrmInfoDialog_OkWritesMetaCancelDoesNot()
    {
        OpenVrm();
        var meta = Vmm.LoadedVRM.GetComponent<VRMMeta>().Meta;
        Do("click model_btn_vrminfo");
        Assert.Equal("Tiny", Do("print vrminfo_inp_title"));
        Assert.Equal("2: CC_BY", Do("print vrminfo_sel_license"));
        // This dialog is shown and hidden by its scale, one or zero, not by its active state.
        Assert.Equal(Vector3.one, Obj("vrminfo_main").transform.localScale);

        Do("type vrminfo_inp_title Other", "click vrminfo_btn_cancel");
        // Cancel drops the typed title.
        Assert.Equal("Tiny", meta.Title);
        Assert.Equal(Vector3.zero, Obj("vrminfo_main").transform.localScale);

        // OK writes the title and commercial use to the avatar's VRMMeta, the model panel field
        // and the project's meta.
        Do("click model_btn_vrminfo", "type vrminfo_inp_title Other", "toggle vrminfo_tgl_commercial on", "click vrminfo_btn_ok");
        Assert.Equal("Other", meta.Title);
        Assert.Equal("Other", Do("print model_inp_title"));
        Assert.Equal(UssageLicense.Allow, meta.CommercialUssage);
        Assert.Equal("Other", Vmm.LoadedProject.Meta.Title);
        Assert.Equal(UssageLicense.Allow, Vmm.LoadedProject.Meta.CommercialUssage);
    }

    [Fact]
    public void ModelPanel_TitlePoseAndThumbnailColour()
    {
        OpenVrm();
        // The title and version go straight into the avatar's meta. The pose fields move and turn
        // the avatar itself, so y 90 replaces the half turn made on load.
        Do("type model_inp_title New", "type model_inp_version 2.0", "type pt_vrm_posx 1", "type pt_vrm_roty 90");
        var meta = Vmm.LoadedVRM.GetComponent<VRMMeta>().Meta;
        Assert.Equal("New", meta.Title);
        Assert.Equal("2.0", meta.Version);
        Near(new Vector3(1, 0, 0), Vmm.LoadedVRM.transform.position);
        Assert.Equal(90f, Vmm.LoadedVRM.transform.rotation.eulerAngles.y, 3);

        var cam = Get<Camera>("ThumbnailCamera");
        // Thumbnail option 1 uses a solid background taken from the colour fields, with red 255
        // becoming 1. Option 0 goes back to the skybox and disables those fields.
        Do("select model_sel_thumbcolor 1", "type model_col_thumb_col_r 255");
        Assert.Equal(CameraClearFlags.SolidColor, cam.clearFlags);
        Assert.Equal(new Color(1, 0, 0), cam.backgroundColor);
        Do("select model_sel_thumbcolor 0");
        Assert.Equal(CameraClearFlags.Skybox, cam.clearFlags);
        Assert.False(Get<InputField>("model_col_thumb_col_r").interactable);
    }

    [Fact]
    public void Options_ShowAndHideIKCamera()
    {
        Do("toggle optp_tgl_showIK off");
        Assert.False(Get<Camera>("IKCamera").enabled);
        Do("toggle optp_tgl_showIK on");
        Assert.True(Get<Camera>("IKCamera").enabled);
    }

    [Fact]
    public void SaveProject_ThenOpenProject_RestoresTheWork()
    {
        OpenVrm();
        OpenPart();
        string png = Path.Combine(Dir, "hat.png");
        Do("select pt_sel_bodyparts 11", "click pt_btn_shader", "click lstitem_Hat", "select optmain_sel_shader 1",
           "select optmain_sel_cullmode 2", "type optmain_inp_maintex_col_g 255");
        var stdin = Console.In;
        Console.SetIn(new StringReader(png + "\n"));
        try { Do("click optmain_btn_textureref"); }
        finally { Console.SetIn(stdin); }
        // The BoneDialog prefix picks that dialog's item, since the shader dialog opened earlier
        // in this test also holds an item named lstitem_Hat.
        Do("click optmain_btn_ok", "click pt_btn_bone", "click BoneDialog/lstitem_Hat", "toggle bdopt_chk_enablebone on", "slide bdopt_slid_stiffness 2",
           "click BoneDialog/lstitem_Brim", "toggle bdopt_chk_addrootbone on", "select bdopt_sel_springbonelist 1", "click bdopt_btn_ok",
           "click model_btn_vrminfo", "toggle vrminfo_tgl_commercial on", "click vrminfo_btn_ok");
        // Taken after the part is on the head bone, so the reload must restore the attached
        // position.
        var pose = Obj("hat.obj").transform.position;

        Do($"call MainBase SaveProject {Path.Combine(Dir, "work")}");
        string project = Path.Combine(Dir, "work.voeproj");
        // The project is written as work.voeproj, and it stores the bone number, 10 for Head, not
        // the list option 11.
        Assert.Contains("\"TargetHumanBodyBone\":10", File.ReadAllText(project));
        Assert.Equal("True", Do($"call MainBase OpenProject {project}"));
        PlayerLoop.Tick();   // the loader's coroutine places the part one frame later

        var part = Obj("hat.obj");
        var head = Bone(Vmm.LoadedVRM, HumanBodyBones.Head);
        Assert.Same(head, part.transform.parent);
        Near(pose, part.transform.position);
        Assert.Equal(HumanBodyBones.Head, Handle(part).bone);
        var hatMat = Handle(part).objectInfo.materials[0].material;
        Assert.Equal("VRM/MToon", hatMat.shader.name);
        Assert.Equal(2f, hatMat.GetFloat("_CullMode"));
        // Red 1 from the mtl plus green typed as 255 gives (1,1,0,1), and the picked file,
        // hat.png, is 4 pixels wide.
        Assert.Equal(new Color(1, 1, 0, 1), hatMat.color);
        Assert.Equal(4, hatMat.mainTexture.width);
        var spring = part.transform.Find("Hat").GetComponent<VRMSpringBone>();
        Assert.Equal(2f, spring.m_stiffnessForce);
        Assert.Equal("Brim", Assert.Single(spring.RootBones).name);
        Assert.Equal(UssageLicense.Allow, Vmm.LoadedVRM.GetComponent<VRMMeta>().Meta.CommercialUssage);
        // Opening the project replaces the open part, so there is still only one handle.
        Assert.Single(Vmm.LoadedModels);
    }

    [Fact]
    public void ExportVrm_WritesAttachedPartsSpringBonesAndResizedTextures()
    {
        string path = OpenVrm(texSize: 520);
        OpenPart();
        Do("select pt_sel_bodyparts 11", "click pt_btn_bone", "click lstitem_Hat", "toggle bdopt_chk_enablebone on",
           "type bdopt_inp_comment hat", "toggle optp_tgl_resizetex on", "select optp_sel_texsize 0");
        string file = Path.Combine(Dir, "out.vrm");
        Do($"call MainBase SaveVRM {file}");

        // Loads a VRM file synchronously by waiting on the task's Result, and returns its root
        // object.
        GameObject Load(string vrm) => VrmUtility.LoadAsync(vrm, new VRMShaders.ImmediateCaller(), _ => null, _ => { }, false).Result.gameObject;
        var root = Load(file);
        // The attached part is written under the head bone, and its spring bone comment is kept.
        Assert.NotNull(Bone(root, HumanBodyBones.Head).Find("hat.obj"));
        Assert.Contains(root.GetComponentsInChildren<VRMSpringBone>(), s => s.m_comment == "hat");
        // The exported Hips keep the source file's rotation, so the half turn made on load is not
        // written.
        Assert.True(Bone(Load(path), HumanBodyBones.Hips).rotation == Bone(root, HumanBodyBones.Hips).rotation);
        foreach (var mesh in new[] { "Face", "Body" })
            Assert.Equal(260, root.transform.Find(mesh).GetComponent<SkinnedMeshRenderer>().sharedMaterials[0].mainTexture.width);
        Assert.Equal(180f, Vmm.LoadedVRM.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void CloseProject_NewProject_ClosePart()
    {
        OpenVrm();
        OpenPart();
        Do("call MainBase CloseProject");
        // Compared with ==, so UnityEngine.Object's own equality, under which a destroyed object
        // equals null, applies; Assert.Null would check only the reference.
        Assert.True(Vmm.LoadedVRM == null);
        Assert.Null(Obj("hat.obj"));
        Assert.Null(Obj("lstitem_hat.obj"));
        Do("call MainBase NewProject");
        Assert.Empty(Vmm.LoadedProject.Objects);
        Assert.NotNull(Vmm.LoadedProject.Meta);

        var part = OpenPart();
        // Closing by name destroys the part and drops both its handle and its project record.
        Do("call MainBase CloseObject hat.obj");
        Assert.True(part == null);
        Assert.Empty(Vmm.LoadedModels);
        Assert.Empty(Vmm.LoadedProject.Objects);
    }

    [Fact]
    public void MessageDialog_ShowsTheTextAndOkClosesIt()
    {
        Do("call DialogCanvas ShowMessge hello");
        Assert.True(Obj("dlg_main").activeSelf);
        Assert.Equal("hello", Do("print dlg_lab_message"));
        // A plain message shows OK alone, with the Cancel button hidden.
        Assert.False(Obj("CancelBtn").activeSelf);
        Do("click OKBtn");
        Assert.False(Obj("dlg_main").activeSelf);
    }

    [Fact]
    public void MeshLookups_ByNameElseByBlendShapesOrHairsGroup()
    {
        OpenVrm();
        var vrm = Vmm.LoadedVRM;
        // With the names as loaded, the body is found by name, there is no hair mesh, and two
        // skinned meshes are counted: Face and Body.
        Assert.Equal("Body", Vmm.GetBodyMesh(vrm).name);
        Assert.Null(Vmm.GetHairMesh(vrm));
        Assert.Equal(2, Vmm.CheckSkinnedMeshAvailable(vrm.transform).Count);

        Obj("Face").name = "F";
        Obj("Body").name = "B";
        var hairs = new GameObject("Hairs");
        hairs.transform.SetParent(vrm.transform);
        var strand = new GameObject("Strand");
        strand.transform.SetParent(hairs.transform);
        strand.AddComponent<SkinnedMeshRenderer>();
        // After the renames, the face is still found as F, the mesh with blend shapes, and the
        // body as B. The hair is found as the skinned mesh under a Hairs object.
        Assert.Equal("F", Vmm.GetFaceMesh(vrm).name);
        Assert.Equal("B", Vmm.GetBodyMesh(vrm).name);
        Assert.Same(strand, Vmm.GetHairMesh(vrm));
    }
}
