/*
 * Handles a click on one row of a list that sits in one of four panels or dialogs. The owner is
 * chosen by the lowercased name of parentPanel. The row passes itself to that owner's component,
 * which marks it selected, enables the default controls and sets up the input controls. The bone
 * dialog first checks the row's related object for a spring bone component. The public fields hold
 * the name, owner, object, material and blend shape key for the row.
 */
using UnityEngine;
using VRM;
using RalleLin;

public class Info_ListView : MonoBehaviour
{
    public string ItemName;
    public GameObject parentPanel;
    public GameObject RelatedObject;
    public OtherObjectMaterialInfo RelatedMaterial;
    public BlendShapeKey vrmBlendShapeKey;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// A parent name that matches none of the four branches makes the click do nothing.
    /// </summary>
    public void Item_OnClick()
    {
        // parentpanelのオブジェクト名称によって分ける
        if (this.parentPanel.name.ToLower() == "partspanel")
        {
            // This throws if the panel object has no Evt_partsPanel component.
            Evt_partsPanel tmpPartsPanel = this.parentPanel.GetComponent<Evt_partsPanel>();

            tmpPartsPanel.ChangeSelectedState4Object(this.gameObject);
            tmpPartsPanel.EnableDefaultInteractable(true);
            
            tmpPartsPanel.SetupInputComponent();
        }
        else if (this.parentPanel.name.ToLower() == "shaderdialog")
        {
            Evt_shaderDialog tmpShaderDialog = this.parentPanel.GetComponent<Evt_shaderDialog>();

            tmpShaderDialog.ChangeSelectedState4Object(this.gameObject);
            tmpShaderDialog.EnableDefaultInteractable(true);
            
            tmpShaderDialog.SetupInputComponent();
        }
        else if (this.parentPanel.name.ToLower() == "bonedialog")
        {
            Evt_boneDialog tmpBoneDlg = this.parentPanel.GetComponent<Evt_boneDialog>();
            tmpBoneDlg.ChangeSelectedState4Object(this.gameObject);
            // Unlike the other branches, the bone dialog checks spring bones and the exclusive
            // toggle before it enables the controls, and it calls EnableDefaultInteractable with
            // no argument.
            tmpBoneDlg.CheckExistSpringBoneComponent(this.RelatedObject);
            tmpBoneDlg.CheckExclusiveEnableToggle();
            tmpBoneDlg.EnableDefaultInteractable();
            
            tmpBoneDlg.SetupInputComponent();
        }
        else if (this.parentPanel.name.ToLower() == "blendshapepanel")
        {
            Evt_blendShapePanel tmpBSPanel = this.parentPanel.GetComponent<Evt_blendShapePanel>();

            tmpBSPanel.ChangeSelectedState4Object(this.gameObject);
            tmpBSPanel.EnableDefaultInteractable(true);
            
            tmpBSPanel.SetupInputComponent();
        }
    }
}
