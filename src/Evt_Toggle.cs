/*
 * Handles toggle changes in the option panel, the shader dialog and the bone dialog. A toggle can
 * switch the IK camera, swap the selected material's emission map, or add or remove a
 * VRMSpringBone on the selected bone and then refresh the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class Evt_Toggle : MonoBehaviour
{
  /// <summary>
  /// Matched in lower case against the panel names below; when it is null, toggles have no effect.
  /// </summary>
  public GameObject parentPanel;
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
  /// When IsFire is false the handler returns at once. Otherwise it acts on the toggle's current
  /// isOn state.
  /// </summary>
  public void Toggle_OnChange()
  {
    if (!IsFire)
    {
      return;
    }

    //親パネルを事前に判定する
    if (parentPanel != null)
    {
      Toggle tgl_main = this.gameObject.GetComponent<Toggle>();
      if (parentPanel.name.ToLower() == "optionpanel")
      {
        Evt_optionPanel opp = parentPanel.GetComponent<Evt_optionPanel>();
        if (this.gameObject.name == "optp_tgl_showIK")
        {
          opp.EnableIKCamera(tgl_main.isOn);
          return;
        }
      }
      else if (parentPanel.name.ToLower() == "shaderdialog")
      {
        RalleLin.OtherObjectMaterialInfo mat_info = parentPanel.GetComponent<Evt_shaderDialog>().GetSelectedEffectiveObject();
        if (this.gameObject.name == "optmain_chk_emission")
        {
          // The emission map is taken from the main texture of one of two RawImage objects found
          // by name. Turning the toggle on picks the one named TriLibBump, and turning it off
          // picks TriLibBlack.
          GameObject black_mat = GameObject.Find("TriLibBlack");
          GameObject bump_mat = GameObject.Find("TriLibBump");
          mat_info.material.EnableKeyword("_EMISSION");
          if (tgl_main.isOn)
          {
            mat_info.material.SetTexture("_EmissionMap", bump_mat.GetComponent<RawImage>().mainTexture);
          }
          else
          {
            mat_info.material.SetTexture("_EmissionMap", black_mat.GetComponent<RawImage>().mainTexture);
          }
          return;
        }
      }
      else if (parentPanel.name.ToLower() == "bonedialog")
      {
        Evt_boneDialog bdp = parentPanel.GetComponent<Evt_boneDialog>();
        GameObject changed = bdp.GetSelectedEffectiveObject();
        if (changed == null)
        {
          return;
        }

        if (this.gameObject.name == "bdopt_chk_enablebone")
        {
          VRM.VRMSpringBone spring_bone;
          // The toggle flips whether a spring bone is present: an existing one is removed, and a
          // missing one is added.
          if (changed.TryGetComponent(out spring_bone))
          {
            // Object.Destroy completes at the end of the frame, so the component still exists
            // while the calls below run.
            Object.Destroy(changed.GetComponent<VRM.VRMSpringBone>());
          }
          else
          {
            // A new bone is added, the dialog's list is regenerated, and only then is the bone
            // enabled to match the toggle.
            spring_bone = changed.AddComponent<VRM.VRMSpringBone>();

            bdp.GenerateDesitinationVRMSpringBoneList();
            spring_bone.enabled = tgl_main.isOn;
          }

          // Both paths end by resetting the dialog's interactable state and its input components,
          // so the controls reflect the change.
          bdp.EnableDefaultInteractable();
          bdp.SetupInputComponent();

          return;
        }
        else if (this.gameObject.name == "bdopt_chk_addrootbone")
        {
          bdp.EnableDefaultInteractable();
        }
      }
    }
  }
}
