// The host's part of what Unity's player does: the scene and its prefabs, built in code as the scene file would hold them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RalleLin;
using VRM;

public static class Scene
{
    // Top-level scene objects; everything the scripts create lives under one of them.
    public static readonly List<GameObject> Roots = new();
    /// <summary>
    /// These are kept as statics because Dd reads them when it wires each dropdown handler. Both
    /// are set before the first Dd call that has a panel.
    /// </summary>
    static VModelManager vmm;
    static GameObject objArea;

    public static void Build()
    {
        // Build can run again: the loop is reset and the old roots are dropped from Roots, but
        // their objects are not destroyed here.
        PlayerLoop.Reset();
        Roots.Clear();
        // Scripts call float.ToString() and int.Parse without a culture. Fixing the invariant
        // culture makes them write and read 1.5, not 1,5.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

        // Roots start inactive so every inspector field is set before Awake, as when Unity loads a scene.
        var main = N("MainBase", null, false);
        vmm = main.AddComponent<VModelManager>();
        N("Area_VRM", null, false);
        objArea = N("Area_Obj", null, false);
        N("Area_IK", null, false);
        var ikCam = N("IKCamera", null, false).AddComponent<Camera>();
        var thumbCam = N("ThumbnailCamera", null, false).AddComponent<Camera>();
        var sample = N("SampleCollider", null, false);

        var op = N("OptionPanel");
        var eop = op.AddComponent<Evt_optionPanel>();
        eop.IKCamera = ikCam;
        // There is no panel, so no Evt_Toggle is attached; the option panel reads isOn through its
        // field instead. The toggle starts off.
        eop.ResizeTexture = Tg(op, "optp_tgl_resizetex", null, false);
        eop.TextureSize = Dd(op, "optp_sel_texsize", null, "512", "1024", "2048", "4096");
        // Index 2 of 512, 1024, 2048, 4096 selects 2048, which GetTextureSize returns until the
        // user picks another size.
        eop.TextureSize.SetValueWithoutNotify(2);
        // With op as the panel, an Evt_Toggle handler whose parentPanel is the option panel is
        // attached. This toggle starts on.
        Tg(op, "optp_tgl_showIK", op, true);
        vmm.AppDialogVersion = Txt(op, "appdlg_lab_version");
        vmm.AppDialogUniVRMVersion = Txt(op, "appdlg_lab_univrmversion");

        var mp = N("ModelPanel");
        var emp = mp.AddComponent<Evt_modelPanel>();
        emp.VMMan = vmm;
        emp.ThumbnailCamera = thumbCam;
        vmm.vrmimage = C<Image>(mp, "model_img_thumbnail");
        vmm.vrmtitle = Inp(mp, "model_inp_title", mp);
        vmm.vrmversion = Inp(mp, "model_inp_version", mp);
        vmm.vrmheight = Txt(mp, "model_lab_height");
        // This builds the six fields pt_vrm_posx to pt_vrm_rotz, each with an Evt_InputField
        // handler on the model panel.
        foreach (var a in new[] { "pos", "rot" })
            foreach (var x in "xyz") Inp(mp, $"pt_vrm_{a}{x}", mp);
        // Option 0 is Skybox and option 1 is Color, the same numbering SetThumbnailSkyType uses.
        Dd(mp, "model_sel_thumbcolor", mp, "Skybox", "Color");
        // The r, g and b fields start locked, so 'type' refuses them until
        // ChangeStateThumbnailColorInput(true) unlocks them. They still get handlers.
        foreach (var c in "rgb") Inp(mp, "model_col_thumb_col_" + c, mp).interactable = false;
        Btn(mp, "model_btn_vrminfo", emp, "BtnVrmInfo_OnClick");

        var pp = N("PartsPanel");
        var epp = pp.AddComponent<Evt_partsPanel>();
        epp.VMMan = vmm;
        // The panel itself serves as the list view: AddListViewItem looks up its child named List,
        // made on the next line.
        epp.ObjectListView = pp;
        N("List", pp);
        // This dropdown is created with no options.
        Dd(pp, "pt_sel_bodyparts", pp);
        foreach (var a in new[] { "pos", "rot", "sca" })
            foreach (var x in "xyz") Inp(pp, $"pt_obj_{a}{x}", pp);
        Btn(pp, "pt_btn_shader", epp, "BtnShader_OnClick");
        Btn(pp, "pt_btn_bone", epp, "BtnBone_OnClick");

        var bs = N("BlendShapePanel");
        var ebs = bs.AddComponent<Evt_blendShapePanel>();
        ebs.VMMan = vmm;
        ebs.ObjectListView = bs;
        N("List", bs);
        Sl(bs, "bsp_slider", bs, 0, 100);
        Txt(bs, "bsp_opt_val");
        Btn(bs, "bsp_btn_close", ebs, "CloseBtn_OnClick");
        // The button sits on the model panel but calls the blend shape panel's ShowDialog, with
        // true as its argument.
        Btn(mp, "model_btn_blendshape", ebs, "ShowDialog", true);

        // Shader dialog: hidden off to the side (OK_onclick's position) until the parts panel slides it in.
        var sd = N("ShaderDialog");
        // At x 150 the dialog is out of place. BtnShader_OnClick moves it to x -150.
        sd.GetComponent<RectTransform>().anchoredPosition = new Vector2(150, -2);
        // One assignment sets both the parts panel's ShaderDialog field and the local.
        var esd = epp.ShaderDialog = sd.AddComponent<Evt_shaderDialog>();
        esd.parentPanel = epp;
        esd.VMMan = vmm;
        esd.ObjectListView = sd;
        N("List", sd);
        Dd(sd, "optmain_sel_shader", sd, "Standard", "VRM/MToon");
        Color4(sd, "maintex", sd);
        Btn(sd, "optmain_btn_textureref", esd, "BtnTextureRef_OnClick");
        Txt(sd, "optmain_lab_texturefilepath");
        Dd(sd, "optmain_sel_loadedtex", sd, "---");
        // The assignment inside the argument stores the row in the handler field and also makes it
        // the parent of the colour inputs.
        Color4(esd.Line2a_ShadeTex = N("Line2a_ShadeTex", sd), "shadetex", sd);
        // Only the dropdown's GameObject is kept, as a row that can be shown or hidden.
        esd.RenderingStandard = Dd(sd, "optmain_sel_render_standard", sd, "Opaque", "Cutout", "Fade", "Transparent").gameObject;
        esd.RenderingMToon = Dd(sd, "optmain_sel_render_mtoon", sd, "Opaque", "Cutout", "Transparent", "TransparentWithZWrite").gameObject;
        Dd(esd.Line4M = N("Line4M", sd), "optmain_sel_cullmode", sd, "Off", "Front", "Back");
        Pair(esd.Line5 = N("Line5", sd), "optmain", "metallic", sd, 0, 1);
        Pair(esd.Line5M = N("Line5M", sd), "optmain", "shadingtoony", sd, 0, 1);
        Pair(esd.Line6 = N("Line6", sd), "optmain", "glossiness", sd, 0, 1);
        Tg(sd, "optmain_chk_emission", sd, false);
        Color4(sd, "emission", sd);
        Color4(esd.Line8M = N("Line8M", sd), "rim", sd);
        Pair(esd.Line8M, "optmain", "rimfresnelpower", sd, 0, 100);
        C<RawImage>(sd, "TriLibBlack").texture = Tex("TriLibBlack", 0, 0, 0);
        C<RawImage>(sd, "TriLibBump").texture = Tex("TriLibBump", 128, 128, 255);
        Btn(sd, "optmain_btn_ok", esd, "OK_onclick");
        // The MToon-only rows start hidden while the shader dropdown is at index 0, Standard.
        foreach (var g in new[] { esd.RenderingMToon, esd.Line2a_ShadeTex, esd.Line4M, esd.Line5M, esd.Line8M }) g.SetActive(false);

        var bd = N("BoneDialog");
        // This dialog is parked at the same position as the shader dialog; BtnBone_OnClick moves
        // it in.
        bd.GetComponent<RectTransform>().anchoredPosition = new Vector2(150, -2);
        var ebd = epp.BoneDialog = bd.AddComponent<Evt_boneDialog>();
        ebd.parentPanel = epp;
        ebd.VMMan = vmm;
        ebd.ObjectListView = bd;
        // The SampleCollider root is handed to the bone dialog.
        ebd.SelectedSample = sample;
        N("List", bd);
        ebd.EnableSpringBone = Tg(bd, "bdopt_chk_enablebone", bd, false);
        ebd.AddToSpringBone = Tg(bd, "bdopt_chk_addrootbone", bd, false);
        Pair(ebd.LINE1 = N("LINE1", bd), "bdopt", "stiffness", bd, 0, 4);
        Pair(ebd.LINE2 = N("LINE2", bd), "bdopt", "gravity", bd, 0, 2);
        ebd.LINE3 = N("LINE3", bd);
        foreach (var x in "xyz") Inp(ebd.LINE3, "bdopt_gdir_" + x, bd);
        Pair(ebd.LINE4 = N("LINE4", bd), "bdopt", "dragforce", bd, 0, 1);
        Pair(ebd.LINE5 = N("LINE5", bd), "bdopt", "hitradius", bd, 0, 0.5f);
        Inp(ebd.LINE5, "bdopt_inp_comment", bd);
        var l6 = ebd.LINE6 = N("LINE6", bd);
        // Both collider dropdowns start with only '---'. BtnBone_OnClick rebuilds
        // bdopt_sel_collidest each time the dialog opens.
        Dd(l6, "bdopt_sel_colliselect", bd, "---");
        Btn(l6, "bdopt_btn_colliderdel", ebd, "ColliderDel_OnClick");
        Dd(l6, "bdopt_sel_collidest", bd, "---");
        foreach (var x in "xyz") Inp(l6, "bdopt_inp_colioffset_" + x, bd);
        Pair(l6, "bdopt", "coliradius", bd, 0, 1);
        Btn(l6, "bdopt_btn_collideradd", ebd, "ColliderAdd_OnClick");
        Dd(ebd.LINE1R = N("LINE1R", bd), "bdopt_sel_springbonelist", bd, "---");
        Btn(bd, "bdopt_btn_ok", ebd, "OK_onclick");

        var vd = N("VrmInfoDialog");
        var evd = vd.AddComponent<Evt_vrminfoDialog>();
        // The info dialog points back to the model panel, which in turn holds the dialog.
        evd.parentPanel = emp;
        evd.VMMan = vmm;
        emp.VrmInfoDialog = evd;
        evd.PanelBackground = N("vrminfo_bg", vd);
        var vm = evd.PanelDialog = N("vrminfo_main", vd);
        evd.VrmThumbnail = C<Image>(vm, "vrminfo_img_thumbnail");
        evd.VrmTitle = Inp(vm, "vrminfo_inp_title");
        evd.VrmVersion = Inp(vm, "vrminfo_inp_version");
        evd.VrmAuthor = Inp(vm, "vrminfo_inp_author");
        evd.VrmOutputApp = Inp(vm, "vrminfo_inp_outputapp");
        evd.VrmContact = Inp(vm, "vrminfo_inp_contact");
        evd.VrmReference = Inp(vm, "vrminfo_inp_reference");
        // There is one option per LicenseType name, in Enum.GetNames order, so an option's index
        // is its name's place in that order.
        evd.VrmLicense = Dd(vm, "vrminfo_sel_license", null, Enum.GetNames(typeof(LicenseType)));
        evd.VrmOtherLicense = Inp(vm, "vrminfo_inp_otherlicense");
        evd.VrmAllowdUser = Dd(vm, "vrminfo_sel_alloweduser", null, Enum.GetNames(typeof(AllowedUser)));
        evd.VrmUssageViolent = Tg(vm, "vrminfo_tgl_violent", null, false);
        evd.VrmUssageSexual = Tg(vm, "vrminfo_tgl_sexual", null, false);
        evd.VrmUssageCommercial = Tg(vm, "vrminfo_tgl_commercial", null, false);
        evd.VrmOtherPermission = Inp(vm, "vrminfo_inp_otherpermission");
        Btn(vm, "vrminfo_btn_ok", evd, "BtnOk_OnClick");
        Btn(vm, "vrminfo_btn_cancel", evd, "BtnCancel_OnClick");

        var dc = N("DialogCanvas");
        var edc = dc.AddComponent<Evt_DialogCanvas>();
        // The background and the main panel are hidden below. As children, they stay inactive when
        // their root is activated at the end.
        edc.PanelBG = N("dlg_bg", dc);
        var dm = edc.PanelDialogMain = N("dlg_main", dc);
        edc.MessageBox = Txt(dm, "dlg_lab_message");
        edc.OKBtn = Btn(dm, "OKBtn", edc, "okbtn_OnClick").gameObject;
        edc.CancelBtn = Btn(dm, "CancelBtn", edc, "canbtn_OnClick").gameObject;
        edc.PanelBG.SetActive(false);
        dm.SetActive(false);

        // Prefabs are assets, not scene objects: they sit under an inactive holder that is no root,
        // so Find never sees them and no frame ticks them; an Instantiate'd copy is active.
        var assets = new GameObject("Prefabs");
        // The holder is made with new GameObject and not with N, so it is not in Roots and the
        // final activation skips it.
        assets.SetActive(false);
        var item = N("ListView Item", assets);
        item.tag = "UIListViewItem";
        // The highlight Image starts disabled; ChangeSelectedState4Object turns it on for the
        // selected item.
        item.AddComponent<Image>().enabled = false;
        var lv = item.AddComponent<Info_ListView>();
        // A click on an item calls Item_OnClick on that item's own Info_ListView.
        item.AddComponent<Button>().onClick.AddPersistentListener(lv, "Item_OnClick");
        Txt(item, "Text");
        // It is registered under this name, which AddListViewItem passes to Resources.Load.
        Resources.Register("ListView Item", item);
        // This is a plain non-UI object with a DummyIK, registered like the list item.
        var ik = N("IKHandleCube", assets, false);
        ik.AddComponent<DummyIK>();
        Resources.Register("IKHandleCube", ik);
        var opts = ScriptableObject.CreateInstance<TriLibCore.AssetLoaderOptions>();
        opts.name = "New Asset Loader Options";
        Resources.Register(opts.name, opts);

        // Only the roots are activated. Everything built under them becomes active in the
        // hierarchy here, except the children hidden above.
        foreach (var r in Roots) r.SetActive(true);
    }

    // Finds NAME (or a path "A/B/C", each part searched anywhere below the previous one):
    // an active object first, then, unless activeOnly, any object in the scene.
    public static GameObject Find(string name, bool activeOnly = false)
    {
        // A single name first tries GameObject.Find, which sees only active objects. A path, or a
        // name that Find misses, goes to the search below.
        var parts = name.Split('/');
        GameObject g = null;
        if (parts.Length == 1) g = GameObject.Find(name);
        if (g is null)
        {
            IEnumerable<GameObject> scope = Roots;
            foreach (var p in parts)
            {
                // Each part is matched among all objects under the scope, inactive ones included:
                // an active match first, otherwise the first in root order.
                // GetComponentsInChildren includes the scope itself, so the previous match is
                // excluded. BoneDialog/List finds the List under BoneDialog; List alone takes the
                // first active one of four.
                g = scope.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => t.name == p && (g is null || t.gameObject != g))
                    .Select(t => t.gameObject).OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();
                if (g is null) return null;
                scope = new[] { g };
            }
        }
        // Unity's bool test treats a destroyed object as missing. With activeOnly, an inactive
        // match gives null rather than falling back to another object of the same name.
        return g && (!activeOnly || g.activeInHierarchy) ? g : null;
    }

    static GameObject N(string name, GameObject parent = null, bool ui = true)
    {
        var g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // SetParent with worldPositionStays false leaves the local position, rotation and scale at
        // their defaults.
        if (parent) g.transform.SetParent(parent.transform, false);
        else { g.SetActive(false); Roots.Add(g); }
        return g;
    }

    static T C<T>(GameObject parent, string name) where T : Component => N(name, parent).AddComponent<T>();

    static Text Txt(GameObject parent, string name) => C<Text>(parent, name);

    /// <summary>
    /// No panel means no handler. T must have a public field named parentPanel that takes a
    /// GameObject; otherwise GetField gives null and SetValue throws.
    /// </summary>
    static T Handler<T>(Component control, GameObject panel) where T : MonoBehaviour
    {
        if (!panel) return null;
        var h = control.gameObject.AddComponent<T>();
        typeof(T).GetField("parentPanel").SetValue(h, panel);
        return h;
    }

    static InputField Inp(GameObject parent, string name, GameObject panel = null)
    {
        var f = C<InputField>(parent, name);
        // The handler's InputField_OnEditEnd runs on onEndEdit, which the host's 'type' command
        // raises.
        if (Handler<Evt_InputField>(f, panel) is { } h) f.onEndEdit.AddPersistentListener(h, "InputField_OnEditEnd");
        return f;
    }

    static Dropdown Dd(GameObject parent, string name, GameObject panel, params string[] options)
    {
        var d = C<Dropdown>(parent, name);
        // Options keep the given order, so an option's index is its position in the options array.
        // The value stays 0.
        d.AddOptions(options.ToList());
        if (Handler<Evt_Dropdown>(d, panel) is { } h)
        {
            // Dropdown handlers also get the model manager and the Area_Obj root from the statics.
            h.vmm = vmm;
            h.mainbase = objArea;
            d.onValueChanged.AddPersistentListener(h, "Dropdown_OnSelectionChange");
        }
        return d;
    }

    static Slider Sl(GameObject parent, string name, GameObject panel, float min, float max)
    {
        var s = C<Slider>(parent, name);
        s.minValue = min;
        s.maxValue = max;
        if (Handler<Evt_Slider>(s, panel) is { } h) s.onValueChanged.AddPersistentListener(h, "Slider_OnChange");
        return s;
    }

    static Toggle Tg(GameObject parent, string name, GameObject panel, bool on)
    {
        var t = C<Toggle>(parent, name);
        // The state is set before any listener is attached, so nothing runs for it.
        t.SetIsOnWithoutNotify(on);
        if (Handler<Evt_Toggle>(t, panel) is { } h) t.onValueChanged.AddPersistentListener(h, "Toggle_OnChange");
        return t;
    }

    static Button Btn(GameObject parent, string name, Component target, string method, object arg = null)
    {
        var b = C<Button>(parent, name);
        // arg, when given, goes along with the listener, as true for the blend shape button.
        b.onClick.AddPersistentListener(target, method, arg);
        return b;
    }

    // A slider and its input field: PREFIX_slid_WHAT and PREFIX_inp_WHAT.
    static void Pair(GameObject parent, string prefix, string what, GameObject panel, float min, float max)
    {
        // Pair(line, "bdopt", "stiffness", bd, 0, 4) makes bdopt_slid_stiffness, ranging 0 to 4,
        // and bdopt_inp_stiffness, both handled on bd.
        Sl(parent, $"{prefix}_slid_{what}", panel, min, max);
        Inp(parent, $"{prefix}_inp_{what}", panel);
    }

    // Colour row of the shader dialog: optmain_inp_WHAT_col_r/g/b/a and the swatch optmain_col_WHAT.
    static void Color4(GameObject parent, string what, GameObject panel)
    {
        // With rim as what, this makes optmain_inp_rim_col_r, _g, _b and _a, plus the swatch Image
        // optmain_col_rim, which has no handler.
        foreach (var c in "rgba") Inp(parent, $"optmain_inp_{what}_col_{c}", panel);
        C<Image>(parent, "optmain_col_" + what);
    }

    static Texture2D Tex(string name, byte r, byte g, byte b)
    {
        // A 4 by 4 texture has 16 pixels. Each becomes r, g, b and an alpha of 255, 64 bytes in
        // all.
        var t = new Texture2D(4, 4) { name = name };
        t.LoadRawTextureData(Enumerable.Range(0, 16).SelectMany(_ => new[] { r, g, b, (byte)255 }).ToArray());
        return t;
    }
}
