/*
 * Applies a UI input field's edited text to the scene when editing ends. The parent panel's name,
 * compared in lower case, picks the target: the loaded VRM model's meta and transform, a selected
 * part's transform, the selected material's shader properties, or the selected spring bone and
 * collider. This object's own name then picks the property. Grouped fields (XYZ or RGBA) are each
 * re-read from the scene by name, so editing any one field rebuilds the whole vector or colour.
 * Single-value fields also push the parsed number into their paired slider.
 */
using RalleLin;
using UnityEngine;
using UnityEngine.UI;

public class Evt_InputField : MonoBehaviour
{
  /// <summary>
  /// Panel whose name selects the branch in InputField_OnEditEnd. When it is null, or its name
  /// matches no branch, ending an edit changes nothing.
  /// </summary>
  public GameObject parentPanel;

  /// <summary>
  /// Gate for InputField_OnEditEnd; Awake sets it to true, and while it is false, finished edits
  /// are ignored.
  /// </summary>
  public bool IsFire;
  void Awake()
  {
    IsFire = true;
  }
  // Start is called before the first frame update
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {

  }
  /// <summary>
  /// Handler for the end of an edit. Each branch parses with float.TryParse under the current
  /// culture and uses 0 for anything unparsable, so an empty field or "abc" writes 0 rather than
  /// keeping the old value.
  /// </summary>
  public void InputField_OnEditEnd()
  {
    if (!IsFire)
    {
      return;
    }

    // Only the single-value branches read this field's own text; the grouped branches look up all
    // their sibling fields by name instead.
    InputField inp_main = this.gameObject.GetComponent<InputField>();

    //親パネルを事前に判定する
    if (parentPanel != null)
    {

      //全ての入力に対する処理を行う必要があるので、全てここに羅列する
      //モデルパネル
      if (parentPanel.name.ToLower() == "modelpanel")
      {
        Evt_modelPanel mod_pnl = parentPanel.GetComponent<Evt_modelPanel>();
        // The model is reached through the scene object named "MainBase", and every model-panel
        // edit goes to its LoadedVRM.
        VModelManager vmod = GameObject.Find("MainBase").GetComponent<VModelManager>();
        var meta = vmod.LoadedVRM.GetComponent<VRM.VRMMeta>();

        // Title and version are plain strings copied straight into the VRM meta, with no parsing.
        if (this.gameObject.name == "model_inp_title")
        {
          meta.Meta.Title = this.gameObject.GetComponent<InputField>().text;
          return;
        }
        else if (this.gameObject.name == "model_inp_version")
        {
          meta.Meta.Version = this.gameObject.GetComponent<InputField>().text;
          return;
        }
        else if (this.gameObject.name == "pt_vrm_posx" || this.gameObject.name == "pt_vrm_posy" || this.gameObject.name == "pt_vrm_posz")
        {
          // The three position fields are re-read together, so a bad value in one axis zeroes only
          // that axis. For example, x "1.5", y "", z "2" moves the model to (1.5, 0, 2).
          float pos_x = (float.TryParse(GameObject.Find("pt_vrm_posx").GetComponent<InputField>().text, out pos_x)) ? pos_x : 0;
          float pos_y = (float.TryParse(GameObject.Find("pt_vrm_posy").GetComponent<InputField>().text, out pos_y)) ? pos_y : 0;
          float pos_z = (float.TryParse(GameObject.Find("pt_vrm_posz").GetComponent<InputField>().text, out pos_z)) ? pos_z : 0;

          vmod.LoadedVRM.transform.position = new Vector3(pos_x, pos_y, pos_z);

          return;
        }
        else if (this.gameObject.name == "pt_vrm_rotx" || this.gameObject.name == "pt_vrm_roty" || this.gameObject.name == "pt_vrm_rotz")
        {
          float rot_x = (float.TryParse(GameObject.Find("pt_vrm_rotx").GetComponent<InputField>().text, out rot_x)) ? rot_x : 0;
          float rot_y = (float.TryParse(GameObject.Find("pt_vrm_roty").GetComponent<InputField>().text, out rot_y)) ? rot_y : 0;
          float rot_z = (float.TryParse(GameObject.Find("pt_vrm_rotz").GetComponent<InputField>().text, out rot_z)) ? rot_z : 0;

          // The field values are Euler angles in degrees, applied as a world-space rotation.
          vmod.LoadedVRM.transform.rotation = Quaternion.Euler(rot_x, rot_y, rot_z);

          return;
        }
        else if (this.gameObject.name == "model_col_thumb_col_r" || this.gameObject.name == "model_col_thumb_col_g" || this.gameObject.name == "model_col_thumb_col_b")
        {
          float col_r = (float.TryParse(GameObject.Find("model_col_thumb_col_r").GetComponent<InputField>().text, out col_r)) ? col_r : 0;
          float col_g = (float.TryParse(GameObject.Find("model_col_thumb_col_g").GetComponent<InputField>().text, out col_g)) ? col_g : 0;
          float col_b = (float.TryParse(GameObject.Find("model_col_thumb_col_b").GetComponent<InputField>().text, out col_b)) ? col_b : 0;

          // The fields hold 0–255 values that are scaled to Unity's 0–1 range, so 128 becomes
          // about 0.502. Nothing here clamps the inputs, so 510 would give a component of 2.
          Color changed = new Color(col_r / 255f, col_g / 255f, col_b / 255f);

          mod_pnl.SetThumbnailColor(changed);

          return;
        }
      }
      else if (parentPanel.name.ToLower() == "partspanel")
      {
        Evt_partsPanel prt_pnl = parentPanel.GetComponent<Evt_partsPanel>();
        // The target is found through the selected list item, then its Info_ListView's
        // RelatedObject, then that object's DummyIK, and finally the avatar that DummyIK refers
        // to.
        Info_ListView source_view = prt_pnl.SelectedListItem.GetComponent<Info_ListView>();
        DummyIK dmy = source_view.RelatedObject.GetComponent<DummyIK>();
        GameObject referred_object = dmy.relatedAvatar;

        //パーツトランスフォーム系
        if (this.gameObject.name == "pt_obj_posx" || this.gameObject.name == "pt_obj_posy" || this.gameObject.name == "pt_obj_posz")
        {
          float pos_x = (float.TryParse(GameObject.Find("pt_obj_posx").GetComponent<InputField>().text, out pos_x)) ? pos_x : 0;
          float pos_y = (float.TryParse(GameObject.Find("pt_obj_posy").GetComponent<InputField>().text, out pos_y)) ? pos_y : 0;
          float pos_z = (float.TryParse(GameObject.Find("pt_obj_posz").GetComponent<InputField>().text, out pos_z)) ? pos_z : 0;

          // Position and rotation go to both the dummy and the avatar it refers to, so the two
          // stay together.
          dmy.transform.position = new Vector3(pos_x, pos_y, pos_z);
          referred_object.transform.position = new Vector3(pos_x, pos_y, pos_z);
          return;
        }
        else if (this.gameObject.name == "pt_obj_rotx" || this.gameObject.name == "pt_obj_roty" || this.gameObject.name == "pt_obj_rotz")
        {
          float rot_x = (float.TryParse(GameObject.Find("pt_obj_rotx").GetComponent<InputField>().text, out rot_x)) ? rot_x : 0;
          float rot_y = (float.TryParse(GameObject.Find("pt_obj_roty").GetComponent<InputField>().text, out rot_y)) ? rot_y : 0;
          float rot_z = (float.TryParse(GameObject.Find("pt_obj_rotz").GetComponent<InputField>().text, out rot_z)) ? rot_z : 0;

          dmy.transform.rotation = Quaternion.Euler(rot_x, rot_y, rot_z);
          referred_object.transform.rotation = Quaternion.Euler(rot_x, rot_y, rot_z);
          return;
        }
        else if (this.gameObject.name == "pt_obj_scax" || this.gameObject.name == "pt_obj_scay" || this.gameObject.name == "pt_obj_scaz")
        {
          float sca_x = (float.TryParse(GameObject.Find("pt_obj_scax").GetComponent<InputField>().text, out sca_x)) ? sca_x : 0;
          float sca_y = (float.TryParse(GameObject.Find("pt_obj_scay").GetComponent<InputField>().text, out sca_y)) ? sca_y : 0;
          float sca_z = (float.TryParse(GameObject.Find("pt_obj_scaz").GetComponent<InputField>().text, out sca_z)) ? sca_z : 0;

          // Scale goes only to the avatar's local scale; the dummy keeps its own size. An empty
          // field gives a scale of 0 on that axis.
          referred_object.transform.localScale = new Vector3(sca_x, sca_y, sca_z);
          return;
        }
      }
      else if (parentPanel.name.ToLower() == "shaderdialog")
      {
        // Every shader-dialog edit writes into the material of the object that Evt_shaderDialog
        // reports as selected.
        OtherObjectMaterialInfo mat_info = parentPanel.GetComponent<Evt_shaderDialog>().GetSelectedEffectiveObject();

        if (this.gameObject.name == "optmain_inp_emission_col_r" || this.gameObject.name == "optmain_inp_emission_col_g" || this.gameObject.name == "optmain_inp_emission_col_b" || this.gameObject.name == "optmain_inp_emission_col_a")
        {
          float col_r = (float.TryParse(GameObject.Find("optmain_inp_emission_col_r").GetComponent<InputField>().text, out col_r)) ? col_r : 0;
          float col_g = (float.TryParse(GameObject.Find("optmain_inp_emission_col_g").GetComponent<InputField>().text, out col_g)) ? col_g : 0;
          float col_b = (float.TryParse(GameObject.Find("optmain_inp_emission_col_b").GetComponent<InputField>().text, out col_b)) ? col_b : 0;
          float col_a = (float.TryParse(GameObject.Find("optmain_inp_emission_col_a").GetComponent<InputField>().text, out col_a)) ? col_a : 0;

          Image col_emi = GameObject.Find("optmain_col_emission").GetComponent<Image>();

          // Alpha is included here and scaled like the other channels, so an alpha field of 255
          // gives full opacity.
          Color changed = new Color(col_r / 255f, col_g / 255f, col_b / 255f, col_a / 255f);

          mat_info.material.SetColor("_EmissionColor", changed);
          // The _EMISSION keyword is switched on each time the emission colour is set, so the
          // colour change is not limited to materials that already had emission on.
          mat_info.material.EnableKeyword("_EMISSION");

          // The swatch image is tinted with the same colour, so the preview matches the material.
          col_emi.color = changed;

          return;
        }
        else if (this.gameObject.name == "optmain_inp_metallic")
        {
          float metal_value = (float.TryParse(inp_main.text, out metal_value)) ? metal_value : 0;
          mat_info.material.SetFloat("_Metallic", metal_value);
          // Assigning Slider.value clamps it to the slider's range and raises onValueChanged when
          // the value differs. The material still keeps the unclamped parsed number.
          GameObject.Find("optmain_slid_metallic").GetComponent<Slider>().value = metal_value;

          return;
        }
        else if (this.gameObject.name == "optmain_inp_glossiness")
        {
          float glossy_value = (float.TryParse(inp_main.text, out glossy_value)) ? glossy_value : 0;
          mat_info.material.SetFloat("_Glossiness", glossy_value);
          GameObject.Find("optmain_slid_glossiness").GetComponent<Slider>().value = glossy_value;

          return;
        }
        else if (this.gameObject.name == "optmain_inp_shadingtoony")
        {
          float toony = (float.TryParse(inp_main.text, out toony)) ? toony : 0;
          // Same pattern as metallic: parse the text, write the shader float, then mirror the
          // value to the slider.
          mat_info.material.SetFloat("_ShadeToony", toony);
          GameObject.Find("optmain_slid_shadingtoony").GetComponent<Slider>().value = toony;
          return;
        }
        else if (this.gameObject.name == "optmain_inp_rim_col_r" || this.gameObject.name == "optmain_inp_rim_col_g" || this.gameObject.name == "optmain_inp_rim_col_b" || this.gameObject.name == "optmain_inp_rim_col_a")
        {
          float col_r = (float.TryParse(GameObject.Find("optmain_inp_rim_col_r").GetComponent<InputField>().text, out col_r)) ? col_r : 0;
          float col_g = (float.TryParse(GameObject.Find("optmain_inp_rim_col_g").GetComponent<InputField>().text, out col_g)) ? col_g : 0;
          float col_b = (float.TryParse(GameObject.Find("optmain_inp_rim_col_b").GetComponent<InputField>().text, out col_b)) ? col_b : 0;
          float col_a = (float.TryParse(GameObject.Find("optmain_inp_rim_col_a").GetComponent<InputField>().text, out col_a)) ? col_a : 0;

          Color changed = new Color(col_r / 255f, col_g / 255f, col_b / 255f, col_a / 255f);
          // The rim colour follows the same 0–255 to 0–1 scaling and swatch update as the other
          // colour groups.
          mat_info.material.SetColor("_RimColor", changed);
          GameObject.Find("optmain_col_rim").GetComponent<Image>().color = changed;

          return;
        }
        else if (this.gameObject.name == "optmain_inp_rimfresnelpower")
        {
          float rim_val = (float.TryParse(inp_main.text, out rim_val)) ? rim_val : 0;
          mat_info.material.SetFloat("_RimFresnelPower", rim_val);
          GameObject.Find("optmain_slid_rimfresnelpower").GetComponent<Slider>().value = rim_val;
          return;
        }
        else if (this.gameObject.name == "optmain_inp_maintex_col_r" || this.gameObject.name == "optmain_inp_maintex_col_g" || this.gameObject.name == "optmain_inp_maintex_col_b" || this.gameObject.name == "optmain_inp_maintex_col_a")
        {
          float col_r = (float.TryParse(GameObject.Find("optmain_inp_maintex_col_r").GetComponent<InputField>().text, out col_r)) ? col_r : 0;
          float col_g = (float.TryParse(GameObject.Find("optmain_inp_maintex_col_g").GetComponent<InputField>().text, out col_g)) ? col_g : 0;
          float col_b = (float.TryParse(GameObject.Find("optmain_inp_maintex_col_b").GetComponent<InputField>().text, out col_b)) ? col_b : 0;
          float col_a = (float.TryParse(GameObject.Find("optmain_inp_maintex_col_a").GetComponent<InputField>().text, out col_a)) ? col_a : 0;

          Color changed = new Color(col_r / 255f, col_g / 255f, col_b / 255f, col_a / 255f);

          mat_info.material.SetColor("_Color", changed);
          GameObject.Find("optmain_col_maintex").GetComponent<Image>().color = changed;

          return;
        }
        else if (this.gameObject.name == "optmain_inp_shadetex_col_r" || this.gameObject.name == "optmain_inp_shadetex_col_g" || this.gameObject.name == "optmain_inp_shadetex_col_b" || this.gameObject.name == "optmain_inp_shadetex_col_a")
        {
          float col_r = (float.TryParse(GameObject.Find("optmain_inp_shadetex_col_r").GetComponent<InputField>().text, out col_r)) ? col_r : 0;
          float col_g = (float.TryParse(GameObject.Find("optmain_inp_shadetex_col_g").GetComponent<InputField>().text, out col_g)) ? col_g : 0;
          float col_b = (float.TryParse(GameObject.Find("optmain_inp_shadetex_col_b").GetComponent<InputField>().text, out col_b)) ? col_b : 0;
          float col_a = (float.TryParse(GameObject.Find("optmain_inp_shadetex_col_a").GetComponent<InputField>().text, out col_a)) ? col_a : 0;

          Color changed = new Color(col_r / 255f, col_g / 255f, col_b / 255f, col_a / 255f);
          mat_info.material.SetColor("_ShadeColor", changed);
          GameObject.Find("optmain_col_shadetex").GetComponent<Image>().color = changed;

          return;
        }
      }
      else if (parentPanel.name.ToLower() == "bonedialog")
      {
        Evt_boneDialog bdp = parentPanel.GetComponent<Evt_boneDialog>();
        // Every bone-dialog edit targets the VRMSpringBone found on the object that Evt_boneDialog
        // reports as selected.
        VRM.VRMSpringBone spring_bone = bdp.GetSelectedEffectiveObject().GetComponent<VRM.VRMSpringBone>();
        if (this.gameObject.name == "bdopt_inp_stiffness")
        {
          float stiffness_val = (float.TryParse(inp_main.text, out stiffness_val)) ? stiffness_val : 0;
          spring_bone.m_stiffnessForce = stiffness_val;
          GameObject.Find("bdopt_slid_stiffness").GetComponent<UnityEngine.UI.Slider>().value = stiffness_val;

          return;
        }
        else if (this.gameObject.name == "bdopt_inp_gravity")
        {
          float gravity_val = (float.TryParse(inp_main.text, out gravity_val)) ? gravity_val : 0;
          spring_bone.m_gravityPower = gravity_val;
          GameObject.Find("bdopt_slid_gravity").GetComponent<UnityEngine.UI.Slider>().value = gravity_val;

          return;
        }
        else if (this.gameObject.name == "bdopt_gdir_x" || this.gameObject.name == "bdopt_gdir_y" || this.gameObject.name == "bdopt_gdir_z")
        {
          // The gravity direction is rebuilt from all three fields and stored as given, without
          // normalising. For example, (0, -2, 0) is stored as (0, -2, 0).
          float gdir_x = (float.TryParse(GameObject.Find("bdopt_gdir_x").GetComponent<InputField>().text, out gdir_x)) ? gdir_x : 0;
          float gdir_y = (float.TryParse(GameObject.Find("bdopt_gdir_y").GetComponent<InputField>().text, out gdir_y)) ? gdir_y : 0;
          float gdir_z = (float.TryParse(GameObject.Find("bdopt_gdir_z").GetComponent<InputField>().text, out gdir_z)) ? gdir_z : 0;
          spring_bone.m_gravityDir = new Vector3(gdir_x, gdir_y, gdir_z);
        }
        else if (this.gameObject.name == "bdopt_inp_dragforce")
        {
          float drag_force = (float.TryParse(inp_main.text, out drag_force)) ? drag_force : 0;
          spring_bone.m_dragForce = drag_force;
          GameObject.Find("bdopt_slid_dragforce").GetComponent<UnityEngine.UI.Slider>().value = drag_force;

          return;
        }
        else if (this.gameObject.name == "bdopt_inp_colioffset_x" || this.gameObject.name == "bdopt_inp_colioffset_y" || this.gameObject.name == "bdopt_inp_colioffset_z")
        {
          float col_ofs_x = (float.TryParse(GameObject.Find("bdopt_inp_colioffset_x").GetComponent<InputField>().text, out col_ofs_x)) ? col_ofs_x : 0;
          float col_ofs_y = (float.TryParse(GameObject.Find("bdopt_inp_colioffset_y").GetComponent<InputField>().text, out col_ofs_y)) ? col_ofs_y : 0;
          float col_ofs_z = (float.TryParse(GameObject.Find("bdopt_inp_colioffset_z").GetComponent<InputField>().text, out col_ofs_z)) ? col_ofs_z : 0;

          // Offsets are written only when a collider is selected, but the preview sample is moved
          // below in either case.
          if (bdp.SelectedCollider != null)
          {
            bdp.SelectedCollider.Offset.x = col_ofs_x;
            bdp.SelectedCollider.Offset.y = col_ofs_y;
            bdp.SelectedCollider.Offset.z = col_ofs_z;
          }

          // The sample sits at the bone's position plus the offset, with X and Z negated. For
          // example, a bone at (1, 2, 3) with offsets (0.1, 0.2, 0.3) puts the sample at (0.9,
          // 2.2, 2.7).
          bdp.SelectedSample.transform.position = new Vector3(bdp.SelectedBoneTransform.transform.position.x + (col_ofs_x * -1f), bdp.SelectedBoneTransform.transform.position.y + col_ofs_y, bdp.SelectedBoneTransform.transform.position.z + (col_ofs_z * -1f));

          return;
        }
        else if (this.gameObject.name == "bdopt_inp_hitradius")
        {
          float hit_radius = (float.TryParse(inp_main.text, out hit_radius)) ? hit_radius : 0;
          spring_bone.m_hitRadius = hit_radius;
          GameObject.Find("bdopt_slid_hitradius").GetComponent<UnityEngine.UI.Slider>().value = hit_radius;

          return;
        }
        else if (this.gameObject.name == "bdopt_inp_coliradius")
        {
          float col_radius = (float.TryParse(inp_main.text, out col_radius)) ? col_radius : 0;

          if (bdp.SelectedCollider != null)
          {
            bdp.SelectedCollider.Radius = col_radius;
          }

          // SetValueWithoutNotify updates the slider without raising its onValueChanged event.
          GameObject.Find("bdopt_slid_coliradius").GetComponent<UnityEngine.UI.Slider>().SetValueWithoutNotify(col_radius);

          // The sample's scale is the radius divided by 0.5, so a radius of 0.25 gives scale 0.5
          // and a radius of 0.5 gives scale 1.
          float sample_scale = col_radius / 0.5f;

          if (bdp.SelectedSample != null)
          {
            bdp.SelectedSample.transform.localScale = new Vector3(sample_scale, sample_scale, sample_scale);
          }
        }
        else if (this.gameObject.name == "bdopt_inp_comment")
        {
          // The comment is copied as raw text, including an empty string.
          spring_bone.m_comment = inp_main.text;
        }
      }
    }
  }
}
