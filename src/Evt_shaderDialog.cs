/*
 * Drives a material-editing dialog that lists materials, mirrors the selected material's shader
 * properties into named UI controls, and records them into a VModelShader entry under
 * parentPanel.TargetSaveData.Shaders. Selecting an item through ChangeSelectedState4Object first
 * saves the outgoing item, then finds or creates the entry for the incoming one in TargetSaveData.
 * SetupInputComponent reads the material into the controls, and SaveProjectData reads it back into
 * TargetSaveData. Textures come either from a file chosen in a file browser or from another
 * material. LoadedMaterialList is kept index-aligned with the options of the
 * "optmain_sel_loadedtex" dropdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;
using RalleLin;

/// <summary>
/// Controls are located at call time with GameObject.Find by their scene names, so renaming a UI
/// object breaks the matching lookup here.
/// </summary>
public class Evt_shaderDialog : MonoBehaviour
{
    public Evt_partsPanel    parentPanel;
    public VModelManager VMMan;

    public GameObject ObjectListView;
    public GameObject SelectedListItem;

    /// <summary>
    /// RenderingStandard and Line5/Line6 are shown only for the Standard shader, and the MToon
    /// group only for MToon, as switched by ChangeVisibility4Object.
    /// </summary>
    public GameObject RenderingStandard;
    public GameObject Line5;
    public GameObject Line6;
    public GameObject RenderingMToon;
    public GameObject Line2a_ShadeTex;
    public GameObject Line4M;
    public GameObject Line5M;
    public GameObject Line8M;

    [HideInInspector]
    public GameObject Target3DObject;
    [HideInInspector]
    public OtherObjectInformation ObjectInformation;

    /// <summary>
    /// Index 0 holds a null placeholder after SetupLoadedMaterialList, and each later index matches
    /// the dropdown option at the same position.
    /// </summary>
    public List<OtherObjectMaterialInfo> LoadedMaterialList;

    /// <summary>
    /// Holds the save entry for the selected item: either one already in
    /// parentPanel.TargetSaveData.Shaders or a new one that is added on the next save; it is null
    /// when nothing is selected or the panel has no save data.
    /// </summary>
    public VModelShader TargetSaveData;
    
    void Start()
    {
        // Created here, so the texture-list methods need Start to have run before they are called.
        LoadedMaterialList = new List<OtherObjectMaterialInfo>();
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Returns null both when nothing is selected and when the selected object has no Info_ListView
    /// component.
    /// </summary>
    public OtherObjectMaterialInfo GetSelectedEffectiveObject()
    {
        if(SelectedListItem != null && SelectedListItem.GetComponent<Info_ListView>() != null){
            return SelectedListItem.GetComponent<Info_ListView>().RelatedMaterial;
        }else{
            return null;
        }
    }

    public void OK_onclick()
    {
        // Saving needs both project data on the parent panel and a selected material; otherwise
        // only the slide animation below runs.
        if(parentPanel.TargetSaveData != null && GetSelectedEffectiveObject() != null){
            SaveProjectData();
            Info_ListView tmpilv = SelectedListItem.GetComponent<Info_ListView>();
            // The entry is matched by material name, which equals the ObjectName that
            // SaveProjectData just wrote, so an entry found earlier is updated in place and is not
            // added twice.
            if(parentPanel.TargetSaveData.Shaders.Find(match => {
                if(tmpilv.RelatedMaterial.name == match.ObjectName) return true;
                else return false;
            }) == null){
                parentPanel.TargetSaveData.Shaders.Add(TargetSaveData);
            }
        }
        
        // Runs in every case and moves the dialog to anchored position (150, -2) over 0.2 seconds.
        this.gameObject.GetComponent<RectTransform>().DOAnchorPos(new Vector2(150.0f, -2.0f), 0.2f);
    }

    /// <summary>
    /// Precondition: a selected material and a non-null TargetSaveData; both are dereferenced
    /// without checks.
    /// </summary>
    public void SaveProjectData()
    {
        OtherObjectMaterialInfo omatinfo = GetSelectedEffectiveObject();
        TargetSaveData.ObjectName = omatinfo.name;
        TargetSaveData.ShaderName = omatinfo.material.shader.name;
        // ToHtmlStringRGBA gives eight hex digits, so opaque red (1, 0, 0, 1) is stored as
        // "#FF0000FF".
        TargetSaveData.MainTextureColor = $"#{UnityEngine.ColorUtility.ToHtmlStringRGBA(omatinfo.material.GetColor("_Color"))}";

        // The comparison ignores case, so "Standard" matches; shaders other than the two named
        // here save only the name, main color and emission color.
        if(TargetSaveData.ShaderName.ToLower() == "standard"){
            TargetSaveData.RenderingType = omatinfo.material.GetFloat("_Mode");
            TargetSaveData.Metallic = omatinfo.material.GetFloat("_Metallic");
            TargetSaveData.Glossiness = omatinfo.material.GetFloat("_Glossiness");
        }else if(TargetSaveData.ShaderName.ToLower() == "vrm/mtoon"){
            TargetSaveData.ShadeTextureColor = $"#{UnityEngine.ColorUtility.ToHtmlStringRGBA(omatinfo.material.GetColor("_ShadeColor"))}";;
            TargetSaveData.RenderingType = omatinfo.material.GetFloat("_BlendMode");
            TargetSaveData.CullMode = omatinfo.material.GetFloat("_CullMode");
            TargetSaveData.ShadeToony = omatinfo.material.GetFloat("_ShadeToony");
            TargetSaveData.RimColor = $"#{UnityEngine.ColorUtility.ToHtmlStringRGBA(omatinfo.material.GetColor("_RimColor"))}";;
            TargetSaveData.RimFresnelPower = omatinfo.material.GetFloat("_RimFresnelPower");
        }

        // The emission color is read for every shader, including ones without Standard or MToon
        // branches.
        TargetSaveData.EmissionColor = $"#{UnityEngine.ColorUtility.ToHtmlStringRGBA(omatinfo.material.GetColor("_EmissionColor"))}";;        
    }

    /// <summary>
    /// Re-selecting the current item does nothing and saves nothing; passing null only deselects,
    /// after saving the outgoing item.
    /// </summary>
    public void ChangeSelectedState4Object(GameObject nextTarget)
    {
        if(SelectedListItem == nextTarget) return;

        if(SelectedListItem != null){

            // The outgoing item is saved before TargetSaveData is cleared below, because clearing
            // it would lose the edits.
            if(parentPanel.TargetSaveData != null){
                SaveProjectData();
                Info_ListView tmpilv = SelectedListItem.GetComponent<Info_ListView>();
                if(parentPanel.TargetSaveData.Shaders.Find(match => {
                    if(tmpilv.RelatedMaterial.name == match.ObjectName) return true;
                    else return false;
                }) == null){
                    parentPanel.TargetSaveData.Shaders.Add(TargetSaveData);
                }
            }

            // Removes the highlight and restores white label text on the item being left.
            SelectedListItem.GetComponent<Image>().enabled = false;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.white;
        }

        // Clearing both fields first means that a null nextTarget, or a missing parent save data,
        // leaves the dialog with no selection state.
        SelectedListItem = null;
        TargetSaveData = null;

        if(nextTarget != null){
            SelectedListItem = nextTarget;
            SelectedListItem.GetComponent<Image>().enabled = true;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.black;
            Info_ListView
                ilv  = nextTarget.GetComponent<Info_ListView>();

            // Reuses the stored entry for this material name if there is one; otherwise the new
            // VModelShader stays outside Shaders until a save adds it.
            if(parentPanel.TargetSaveData != null){
                TargetSaveData = parentPanel.TargetSaveData.Shaders.Find(match => {
                    if(ilv.RelatedMaterial.name == match.ObjectName) return true;
                    else return false;
                });

                if(TargetSaveData == null){
                    TargetSaveData = new VModelShader();
                }
            }
        }
    }

    /// <summary>
    /// 0 shows the Standard rows and 1 the MToon rows; any other value leaves visibility unchanged.
    /// </summary>
    public void ChangeVisibility4Object(int shader)
    {
        if(shader == 0){
            RenderingStandard.SetActive(true);
            Line5.SetActive(true);
            Line6.SetActive(true);

            RenderingMToon.SetActive(false);
            Line2a_ShadeTex.SetActive(false);
            Line4M.SetActive(false);
            Line5M.SetActive(false);
            Line8M.SetActive(false);
        }else if(shader == 1){
            RenderingStandard.SetActive(false);
            Line5.SetActive(false);
            Line6.SetActive(false);

            RenderingMToon.SetActive(true);
            Line2a_ShadeTex.SetActive(true);
            Line4M.SetActive(true);
            Line5M.SetActive(true);
            Line8M.SetActive(true);
        }
    }

    public void EnableDefaultInteractable(bool defflag)
    {
        // GameObject.Find returns only active objects, so the null checks below skip controls in
        // rows hidden by ChangeVisibility4Object; this first dropdown is used without a check.
        GameObject.Find("optmain_sel_shader").GetComponent<Dropdown>().interactable = defflag;

        // Standard
        if(GameObject.Find("optmain_sel_render_standard") != null){
            GameObject.Find("optmain_sel_render_standard").GetComponent<Dropdown>().interactable = defflag;
        }

        // MToon
        if(GameObject.Find("optmain_sel_render_mtoon") != null){
            GameObject.Find("optmain_sel_render_mtoon").GetComponent<Dropdown>().interactable = defflag;
        }

        // Loaded texture
        if(GameObject.Find("optmain_sel_loadedtex") != null){
            GameObject.Find("optmain_sel_loadedtex").GetComponent<Dropdown>().interactable = defflag;
        }

        // Texture Link
        if(GameObject.Find("optmain_btn_textureref") != null){
            GameObject.Find("optmain_btn_textureref").GetComponent<Button>().interactable = defflag;
        }

        // Cull Mode
        if(GameObject.Find("optmain_sel_cullmode") != null){
            GameObject.Find("optmain_sel_cullmode").GetComponent<Dropdown>().interactable = defflag;
        }

        // Metallic
        if(GameObject.Find("optmain_slid_metallic") != null){
            GameObject.Find("optmain_slid_metallic").GetComponent<Slider>().interactable = defflag;
        }
        if(GameObject.Find("optmain_inp_metallic") != null){
            GameObject.Find("optmain_inp_metallic").GetComponent<InputField>().interactable = defflag;
        }

        // ShadingToony
        if(GameObject.Find("optmain_slid_shadingtoony") != null){
            GameObject.Find("optmain_slid_shadingtoony").GetComponent<Slider>().interactable = defflag;
        }
        if(GameObject.Find("optmain_inp_shadingtoony") != null){
            GameObject.Find("optmain_inp_shadingtoony").GetComponent<InputField>().interactable = defflag;
        }

        // Glossimess
        if(GameObject.Find("optmain_slid_glossiness") != null){
            GameObject.Find("optmain_slid_glossiness").GetComponent<Slider>().interactable = defflag;
        }
        if(GameObject.Find("optmain_inp_glossiness") != null){
            GameObject.Find("optmain_inp_glossiness").GetComponent<InputField>().interactable = defflag;
        }

        // Emission
        if(GameObject.Find("optmain_inp_emission_col_r") != null){
            // Only the red field is checked; the g, b and a fields and the emission toggle are
            // expected to exist whenever it is found.
            GameObject.Find("optmain_inp_emission_col_r").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_emission_col_g").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_emission_col_b").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_emission_col_a").GetComponent<InputField>().interactable = defflag;

            // Emission Toggle
            GameObject.Find("optmain_chk_emission").GetComponent<Toggle>().interactable = defflag;

        }

        // RimColor
        if(GameObject.Find("optmain_inp_rim_col_r") != null){
            GameObject.Find("optmain_inp_rim_col_r").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_rim_col_g").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_rim_col_b").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_rim_col_a").GetComponent<InputField>().interactable = defflag;
        }

        // Main Texture
        if(GameObject.Find("optmain_inp_maintex_col_r") != null){
            GameObject.Find("optmain_inp_maintex_col_r").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_maintex_col_g").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_maintex_col_b").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_maintex_col_a").GetComponent<InputField>().interactable = defflag;
        }
        
        // Shade Texture
        if(GameObject.Find("optmain_inp_shadetex_col_r") != null){
            GameObject.Find("optmain_inp_shadetex_col_r").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_shadetex_col_g").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_shadetex_col_b").GetComponent<InputField>().interactable = defflag;
            GameObject.Find("optmain_inp_shadetex_col_a").GetComponent<InputField>().interactable = defflag;
        }

        // RimFresnelPower
        if(GameObject.Find("optmain_slid_rimfresnelpower") != null){
            GameObject.Find("optmain_slid_rimfresnelpower").GetComponent<Slider>().interactable = defflag;
        }
        
        if(GameObject.Find("optmain_inp_rimfresnelpower") != null){
            GameObject.Find("optmain_inp_rimfresnelpower").GetComponent<InputField>().interactable = defflag;
        }
    }

    /// <summary>
    /// Builds one row from the "ListView Item" resource under the "List" child and links it back to
    /// this dialog and its material.
    /// </summary>
    public void AddListViewItem(string item, OtherObjectMaterialInfo data)
    {
        GameObject listView = ObjectListView.transform.Find("List").gameObject;
        GameObject objectItem = (GameObject)Resources.Load("ListView Item");

        // The row is parented under the list at creation, with the prefab's own position and no
        // rotation.
        GameObject addItem = Instantiate(objectItem, objectItem.transform.position, Quaternion.identity, listView.transform);
        addItem.name = "lstitem_" + item;
        addItem.transform.Find("Text").GetComponent<Text>().text = item;

        Info_ListView
            ilv = addItem.GetComponent<Info_ListView>();
        ilv.ItemName = item;
        ilv.RelatedMaterial = data;
        // This back-reference lets the row reach the dialog that created it.
        ilv.parentPanel = this.gameObject;
    }

    /// <summary>
    /// Only children tagged "UIListViewItem" are destroyed, so other children of the list stay in
    /// place.
    /// </summary>
    public void ClearListViewItem()
    {
        GameObject listView = ObjectListView.transform.Find("List").gameObject;

        // Walking from the last child down keeps each GetChild index valid for the rest of the
        // loop.
        for(int i = listView.transform.childCount - 1; i >= 0; i--){
            if(listView.transform.GetChild(i).gameObject.tag == "UIListViewItem")
                GameObject.Destroy(listView.transform.GetChild(i).gameObject);
        }
        
    }

    /// <summary>
    /// Does nothing when no material is selected; otherwise copies the material's values into
    /// whichever controls the shader uses.
    /// </summary>
    public void SetupInputComponent()
    {
        OtherObjectMaterialInfo matinfo = GetSelectedEffectiveObject();
        if(matinfo != null){
            // Texture Link filepath
            GameObject.Find("optmain_lab_texturefilepath").GetComponent<Text>().text = matinfo.textureName;;

            // Main Texture
            Color col = matinfo.material.GetColor("_Color");
            // Channels are shown as 0 to 255 integers; for example 0.2 becomes 51.
            GameObject.Find("optmain_inp_maintex_col_r").GetComponent<InputField>().text = Mathf.Round(col.r * 255.0f).ToString();
            GameObject.Find("optmain_inp_maintex_col_g").GetComponent<InputField>().text = Mathf.Round(col.g * 255.0f).ToString();
            GameObject.Find("optmain_inp_maintex_col_b").GetComponent<InputField>().text = Mathf.Round(col.b * 255.0f).ToString();
            GameObject.Find("optmain_inp_maintex_col_a").GetComponent<InputField>().text = Mathf.Round(col.a * 255.0f).ToString();
            GameObject.Find("optmain_col_maintex").GetComponent<Image>().color = col;


            // The shader name is matched against the dropdown option text ignoring case, and the
            // option's index is also used as the shader id for ChangeVisibility4Object, so option
            // 0 must be Standard and option 1 MToon.
            Dropdown ddShader = GameObject.Find("optmain_sel_shader").GetComponent<Dropdown>();
            // Shader
            int ddindex = ddShader.options.FindIndex(item => {
                if(item.text.ToLower() == matinfo.material.shader.name.ToLower()) return true;
                else return false;
            });

            // A shader with no matching option leaves the shader dropdown and the visible rows as
            // they were.
            if(ddindex > -1){
                // SetValueWithoutNotify avoids firing the shader dropdown's change listeners while
                // it is being filled in from the material.
                ddShader.SetValueWithoutNotify(ddindex);
                ChangeVisibility4Object(ddindex);

                // Assigning .value in these branches does fire onValueChanged listeners, unlike
                // the shader dropdown above.
                if(ddindex == 0){ // Standard
                    // Rendering Type
                    RenderingStandard.GetComponent<Dropdown>().value = (int)matinfo.material.GetFloat("_Mode"); 

                    // metallic
                    GameObject.Find("optmain_slid_metallic").GetComponent<Slider>().value = matinfo.material.GetFloat("_Metallic");
                    // The float is cast to int for the dropdown, so a _Mode of 2.0 selects the
                    // third option.
                    GameObject.Find("optmain_inp_metallic").GetComponent<InputField>().text = matinfo.material.GetFloat("_Metallic").ToString();

                    // smoothness
                    GameObject.Find("optmain_slid_glossiness").GetComponent<Slider>().value = matinfo.material.GetFloat("_Glossiness");
                    GameObject.Find("optmain_inp_glossiness").GetComponent<InputField>().text = matinfo.material.GetFloat("_Glossiness").ToString();

                    // Emission
                    Color colEmission = matinfo.material.GetColor("_EmissionColor");
                    GameObject.Find("optmain_inp_emission_col_r").GetComponent<InputField>().text = Mathf.Round(colEmission.r * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_g").GetComponent<InputField>().text = Mathf.Round(colEmission.g * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_b").GetComponent<InputField>().text = Mathf.Round(colEmission.b * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_a").GetComponent<InputField>().text = Mathf.Round(colEmission.a * 255.0f).ToString();

                    GameObject.Find("optmain_col_emission").GetComponent<Image>().color = colEmission;

                }else if(ddindex == 1){ // MToon
                    // Rendering Type
                    RenderingMToon.GetComponent<Dropdown>().value = (int)matinfo.material.GetFloat("_BlendMode");
                    // Cull mode is shown only for MToon; the Standard branch leaves that dropdown
                    // untouched.
                    GameObject.Find("optmain_sel_cullmode").GetComponent<Dropdown>().value = (int)matinfo.material.GetFloat("_CullMode");

                    // ShadingToony
                    GameObject.Find("optmain_slid_shadingtoony").GetComponent<Slider>().value = matinfo.material.GetFloat("_ShadeToony");
                    GameObject.Find("optmain_inp_shadingtoony").GetComponent<InputField>().text = matinfo.material.GetFloat("_ShadeToony").ToString();

                    // Emission
                    Color colEmission = matinfo.material.GetColor("_EmissionColor");
                    GameObject.Find("optmain_inp_emission_col_r").GetComponent<InputField>().text = Mathf.Round(colEmission.r * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_g").GetComponent<InputField>().text = Mathf.Round(colEmission.g * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_b").GetComponent<InputField>().text = Mathf.Round(colEmission.b * 255.0f).ToString();
                    GameObject.Find("optmain_inp_emission_col_a").GetComponent<InputField>().text = Mathf.Round(colEmission.a * 255.0f).ToString();

                    GameObject.Find("optmain_col_emission").GetComponent<Image>().color = colEmission;

                    // RimColor
                    Color colRim = matinfo.material.GetColor("_RimColor");
                    GameObject.Find("optmain_inp_rim_col_r").GetComponent<InputField>().text = Mathf.Round(colRim.r * 255.0f).ToString();
                    GameObject.Find("optmain_inp_rim_col_g").GetComponent<InputField>().text = Mathf.Round(colRim.g * 255.0f).ToString();
                    GameObject.Find("optmain_inp_rim_col_b").GetComponent<InputField>().text = Mathf.Round(colRim.b * 255.0f).ToString();
                    GameObject.Find("optmain_inp_rim_col_a").GetComponent<InputField>().text = Mathf.Round(colRim.a * 255.0f).ToString();
                    GameObject.Find("optmain_col_rim").GetComponent<Image>().color = colRim;

                    // RimFresnelPower
                    GameObject.Find("optmain_slid_rimfresnelpower").GetComponent<Slider>().value = matinfo.material.GetFloat("_RimFresnelPower");
                    GameObject.Find("optmain_inp_rimfresnelpower").GetComponent<InputField>().text = matinfo.material.GetFloat("_RimFresnelPower").ToString();

                    // Shade Color
                    Color colShade = matinfo.material.GetColor("_ShadeColor");
                    GameObject.Find("optmain_inp_shadetex_col_r").GetComponent<InputField>().text = Mathf.Round(colShade.r * 255.0f).ToString();
                    GameObject.Find("optmain_inp_shadetex_col_g").GetComponent<InputField>().text = Mathf.Round(colShade.g * 255.0f).ToString();
                    GameObject.Find("optmain_inp_shadetex_col_b").GetComponent<InputField>().text = Mathf.Round(colShade.b * 255.0f).ToString();
                    GameObject.Find("optmain_inp_shadetex_col_a").GetComponent<InputField>().text = Mathf.Round(colShade.a * 255.0f).ToString();
                    GameObject.Find("optmain_col_shadetex").GetComponent<Image>().color = colShade;
                }
            }

            // Resets the loaded-texture dropdown to its first option, which
            // SetupLoadedMaterialList fills with the "---" placeholder.
            GameObject.Find("optmain_sel_loadedtex").GetComponent<Dropdown>().value = 0;

        }
    }

    /// <summary>
    /// Lets the user pick an image file, applies it to the selected material and records its name
    /// and path in TargetSaveData.
    /// </summary>
    public void BtnTextureRef_OnClick()
    {
        var extensions = new[]
        {
            new ExtensionFilter("Image File", "jpg", "png" ),
            new ExtensionFilter("JPEG File", "jpg"),
            new ExtensionFilter("PNG File", "png")
        };

        // Multi-select is off; the loop below handles each returned entry.
        var path = StandaloneFileBrowser.OpenFilePanel("Open texture file", "", extensions, false);

        // TargetSaveData and a selected material are dereferenced for each entry, so both must be
        // set before this runs.
        for (var i = 0; i < path.Count; ++i)
        {
            OtherObjectMaterialInfo matinfo = GetSelectedEffectiveObject();
            LoadTexture(ref matinfo, path[i].Name);

            // Only the file name is stored here and the full path on the next line; for example
            // "/tex/skin.png" gives "skin.png".
            this.TargetSaveData.TextureName = Path.GetFileName(path[i].Name);
            this.TargetSaveData.TexturePath =  path[i].Name;

            // Texture Link filepath
            GameObject.Find("optmain_lab_texturefilepath").GetComponent<Text>().text = Path.GetFileName(path[i].Name);
        }
    }

    /// <summary>
    /// Reads the file, puts the image on the material and appends the material to both the loaded
    /// list and the dropdown so that their indices stay aligned.
    /// </summary>
    private void LoadTexture(ref OtherObjectMaterialInfo matinfo, string path)
    {
        byte[] fileData = File.ReadAllBytes(path);
        // LoadImage replaces the 1x1 starting size with the decoded image's dimensions.
        Texture2D tex = new Texture2D(1, 1);
        tex.LoadImage(fileData);

        // The same texture goes into both the main and shade slots, so Standard and MToon
        // materials each pick it up.
        matinfo.material.SetTexture("_MainTex", tex);
        matinfo.material.SetTexture("_ShadeTexture", tex);

        matinfo.texturePath = path;
        matinfo.textureName = Path.GetFileName(path);

        // The edited material itself becomes a texture source that other materials can select
        // later.
        LoadedMaterialList.Add(matinfo);

        Dropdown dd = GameObject.Find("optmain_sel_loadedtex").GetComponent<Dropdown>();

        // The option is labeled with the material's name, not the file name.
        Dropdown.OptionData option = new Dropdown.OptionData();
        option.text = matinfo.name;
        dd.options.Add(option);
    }

    //SetupLoadedMaterialList
    public void SetupLoadedMaterialList(OtherObjectInformation objectInfo)
    {
        // Rebuilds the dropdown and LoadedMaterialList together from the object's materials.
        Dropdown dd = GameObject.Find("optmain_sel_loadedtex").GetComponent<Dropdown>();

        // Both lists are cleared together, because SelectLoadedTexture indexes one by the other's
        // position.
        LoadedMaterialList.Clear();
        dd.options.Clear();

        // The null entry pairs with the "---" option so that index 0 means no texture.
        LoadedMaterialList.Add(null);

        Dropdown.OptionData option = new Dropdown.OptionData();
        option.text = "---";
        dd.options.Add(option);

        // Only materials that already have a _MainTex are listed; for example, materials A
        // (textured), B (untextured) and C (textured) give options "---", A and C, and choosing
        // index 2 yields C.
        objectInfo.materials.ForEach(action => {
            if(action.material.GetTexture("_MainTex") != null){
                Dropdown.OptionData option_in = new Dropdown.OptionData();
                option_in.text = action.name;
                dd.options.Add(option_in);

                LoadedMaterialList.Add(action);
            }
            return;
        });
    }

    /// <summary>
    /// Applies the texture of the chosen loaded material to the selected material, or clears it at
    /// index 0.
    /// </summary>
    public void SelectLoadedTexture(int index)
    {
        // Negative indices are ignored; indices above the last entry are not checked.
        if(index < 0) return;

        OtherObjectMaterialInfo matinfo = GetSelectedEffectiveObject();

        // Index 0 is the "---" placeholder, so both texture slots and the saved name and path are
        // cleared.
        if(index == 0){ // This is deselect
            matinfo.material.SetTexture("_MainTex", null);
            matinfo.material.SetTexture("_ShadeTexture", null);

            TargetSaveData.TextureName = "";
            TargetSaveData.TexturePath = "";

            // Texture Link filepath
           GameObject.Find("optmain_lab_texturefilepath").GetComponent<Text>().text = "";

            return;
        }

        // The source's _MainTex is copied into both slots, matching what LoadTexture does for
        // files.
        Texture tmpTex = LoadedMaterialList[index].material.GetTexture("_MainTex");
        matinfo.material.SetTexture("_MainTex", tmpTex);
        matinfo.material.SetTexture("_ShadeTexture", tmpTex);

        matinfo.texturePath = LoadedMaterialList[index].texturePath;
        matinfo.textureName = LoadedMaterialList[index].textureName;

        TargetSaveData.TextureName = matinfo.textureName;
        TargetSaveData.TexturePath = matinfo.texturePath;

        // Texture Link filepath
        GameObject.Find("optmain_lab_texturefilepath").GetComponent<Text>().text = matinfo.textureName;
    }
}
