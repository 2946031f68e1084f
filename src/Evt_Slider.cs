/*
 * Handles slider moves in the shader dialog, the bone dialog and the blend-shape panel. Each move
 * writes the value into the selected material, spring bone or face blend shape, then writes its
 * text into the matching input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class Evt_Slider : MonoBehaviour
{
  /// <summary>
  /// Its name is compared exactly, case included, unlike the lower-cased comparison in
  /// Evt_InputField.
  /// </summary>
  public GameObject parentPanel;
  /// <summary>
  /// Awake sets this to true; while it is false, slider changes are ignored.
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
  /// Reads the slider's value directly, so no parsing or zero fallback is involved, and the value
  /// is already within the slider's range.
  /// </summary>
  public void Slider_OnChange()
  {
    if (!IsFire)
    {
      return;
    }

    //親パネルを事前に判定する
    if (parentPanel != null)
    {
      Slider sld_main = this.gameObject.GetComponent<Slider>();
      if (parentPanel.name == "ShaderDialog")
      {
        RalleLin.OtherObjectMaterialInfo mat_info = parentPanel.GetComponent<Evt_shaderDialog>().GetSelectedEffectiveObject();

        if (this.gameObject.name == "optmain_slid_metallic")
        {
          float metal_value = sld_main.value;
          mat_info.material.SetFloat("_Metallic", metal_value);
          // ToString uses the current culture, and this text is what Evt_InputField parses back
          // with float.TryParse.
          GameObject.Find("optmain_inp_metallic").GetComponent<InputField>().text = metal_value.ToString();

          return;
        }
        else if (this.gameObject.name == "optmain_slid_glossiness")
        {
          float glossy_value = sld_main.value;
          mat_info.material.SetFloat("_Glossiness", glossy_value);
          GameObject.Find("optmain_inp_glossiness").GetComponent<InputField>().text = glossy_value.ToString();
        }
        else if (this.gameObject.name == "optmain_slid_shadingtoony")
        {
          float toony = sld_main.value;
          mat_info.material.SetFloat("_ShadeToony", toony);
          GameObject.Find("optmain_inp_shadingtoony").GetComponent<InputField>().text = toony.ToString();
          return;
        }
        else if (this.gameObject.name == "optmain_slid_rimfresnelpower")
        {
          float rim_val = sld_main.value;
          mat_info.material.SetFloat("_RimFresnelPower", rim_val);
          GameObject.Find("optmain_inp_rimfresnelpower").GetComponent<InputField>().text = rim_val.ToString();
          return;
        }
      }
      else if (parentPanel.name == "BoneDialog")
      {
        Evt_boneDialog bdp = parentPanel.GetComponent<Evt_boneDialog>();
        // The spring bone is fetched from whatever the bone dialog currently reports as selected.
        VRM.VRMSpringBone spring_bone = bdp.GetSelectedEffectiveObject().GetComponent<VRM.VRMSpringBone>();

        if (this.gameObject.name == "bdopt_slid_stiffness")
        {
          float stiffness_val = sld_main.value;
          spring_bone.m_stiffnessForce = stiffness_val;
          GameObject.Find("bdopt_inp_stiffness").GetComponent<InputField>().text = stiffness_val.ToString();

          return;
        }
        else if (this.gameObject.name == "bdopt_slid_gravity")
        {
          float gravity_val = sld_main.value;
          spring_bone.m_gravityPower = gravity_val;
          GameObject.Find("bdopt_inp_gravity").GetComponent<InputField>().text = gravity_val.ToString();

          return;
        }
        else if (this.gameObject.name == "bdopt_slid_dragforce")
        {
          float drag_force = sld_main.value;
          spring_bone.m_dragForce = drag_force;
          GameObject.Find("bdopt_inp_dragforce").GetComponent<InputField>().text = drag_force.ToString();

          return;
        }
        else if (this.gameObject.name == "bdopt_slid_hitradius")
        {
          float hit_radius = sld_main.value;
          spring_bone.m_hitRadius = hit_radius;
          GameObject.Find("bdopt_inp_hitradius").GetComponent<InputField>().text = hit_radius.ToString();

          return;
        }
        else if (this.gameObject.name == "bdopt_slid_coliradius")
        {
          float col_radius = sld_main.value;

          // The new radius is stored on the selected collider before the sample scale below is
          // derived from it.
          bdp.SelectedCollider.Radius = col_radius;

          GameObject.Find("bdopt_inp_coliradius").GetComponent<InputField>().text = col_radius.ToString();

          // Same scaling as the input field: a radius of 0.75 gives a sample scale of 1.5.
          float sample_scale = bdp.SelectedCollider.Radius / 0.5f;

          if (bdp.SelectedSample != null)
          {
            bdp.SelectedSample.transform.localScale = new Vector3(sample_scale, sample_scale, sample_scale);
          }
        }
      }


      else if (parentPanel.name == "BlendShapePanel")
      {
        Evt_blendShapePanel bsp = parentPanel.GetComponent<Evt_blendShapePanel>();
        var changed = bsp.GetSelectedEffectiveObject();

        if (this.gameObject.name == "bsp_slider" && changed != null)
        {
          // The blend shape is looked up by the selected item's name on the face's shared mesh,
          // and the slider value becomes its weight. The label next to it shows the same number.
          bsp.BSFace.SetBlendShapeWeight(bsp.BSFace.sharedMesh.GetBlendShapeIndex(changed.ItemName), sld_main.value);
          GameObject.Find("bsp_opt_val").GetComponent<Text>().text = sld_main.value.ToString();
        }
      }
    }
  }
}
