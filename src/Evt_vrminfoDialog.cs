/*
 * Shows and edits the VRM meta information of a loaded model in a popup dialog. SetVRM stores the
 * given model object and copies its VRMMeta component's Meta into the input fields, dropdowns and
 * toggles. ShowDialog tweens the background and dialog panels in or out over 0.2 seconds. OK hides
 * the dialog and runs ReturnMeta, which writes the edited values back into that same Meta and then
 * copies them into VMMan's loaded project meta. ReturnMeta needs SetVRM to have run first, because
 * it reads the stored object.
 */
using UnityEngine;
using UnityEngine.UI;
using RalleLin;
using VRM;
using DG.Tweening;

public class Evt_vrminfoDialog : MonoBehaviour
{
    public Evt_modelPanel parentPanel;
    public VModelManager VMMan;
    public GameObject PanelBackground;
    public GameObject PanelDialog;
    
    public Image VrmThumbnail;

    public InputField VrmTitle;
    public InputField VrmVersion;
    public InputField VrmAuthor;
    public InputField VrmOutputApp;
    public InputField VrmContact;
    public InputField VrmReference;
    public Dropdown VrmLicense;
    public Dropdown VrmAllowdUser;
    public InputField VrmOtherLicense;
    public Toggle VrmUssageViolent;
    public Toggle VrmUssageSexual;
    public Toggle VrmUssageCommercial;
    public InputField VrmOtherPermission;
    
    GameObject targetVRM;

    void Awake()
    {
        // The dialog starts hidden by scaling both panels to zero, not by deactivating them, so
        // their objects stay active.
        this.ShowDialog(false);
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
    /// Because isShow defaults to true, a call with no argument opens the dialog.
    /// </summary>
    public void ShowDialog(bool isShow = true)
    {
        RectTransform componentOfPanelBack = PanelBackground.GetComponent<RectTransform>();
        
        if (isShow)
        {
            componentOfPanelBack.transform.DOScale(Vector3.one, 0.2f);
            PanelDialog.GetComponent<RectTransform>().transform.DOScale(Vector3.one, 0.2f);
        }
        else
        {
            componentOfPanelBack.transform.DOScale(Vector3.zero, 0.2f);
            PanelDialog.GetComponent<RectTransform>().transform.DOScale(Vector3.zero, 0.2f);
        }           
    }

    public void BtnOk_OnClick()
    {
        // Hiding only starts a tween, so ReturnMeta runs before the panels have visibly shrunk.
        this.ShowDialog(false);
        this.ReturnMeta();
    }

    public void BtnCancel_OnClick()
    {
        // Edits are not written anywhere; the fields keep the typed text until the next SetVRM
        // overwrites them.
        this.ShowDialog(false);
    }

    public void SetVRM(GameObject vrm)
    {
        this.targetVRM = vrm;

        VRMMetaObject meta = this.targetVRM.gameObject.GetComponent<VRMMeta>().Meta;
        
        // The thumbnail is not read from the meta; it reuses the sprite already shown by the scene
        // object with this name.
        this.VrmThumbnail.sprite = GameObject.Find("model_img_thumbnail").GetComponent<Image>().sprite;
        this.VrmTitle.text = meta.Title;
        this.VrmVersion.text = meta.Version;
        this.VrmAuthor.text = meta.Author;
        this.VrmOutputApp.text = meta.ExporterVersion;
        this.VrmContact.text = meta.ContactInformation;
        this.VrmReference.text = meta.Reference;

        // The enum's integer value is used as the option index, so the dropdown options must be
        // listed in the enum's declaration order.
        this.VrmLicense.value = (int)meta.LicenseType;
        this.VrmAllowdUser.value = (int)meta.AllowedUser;
        this.VrmOtherPermission.text = meta.OtherPermissionUrl;
        this.VrmOtherLicense.text = meta.OtherLicenseUrl;

        // Any value other than Allow shows as off.
        this.VrmUssageViolent.isOn = (meta.ViolentUssage == UssageLicense.Allow ? true : false);
        this.VrmUssageSexual.isOn = (meta.SexualUssage == UssageLicense.Allow ? true : false);
        this.VrmUssageCommercial.isOn = (meta.CommercialUssage == UssageLicense.Allow ? true : false);
    }

    public void ReturnMeta()
    {
        // This is the same Meta object that SetVRM read, so the edits apply directly to the
        // model's component.
        VRMMetaObject meta = targetVRM.gameObject.GetComponent<VRMMeta>().Meta;
        meta.Title = this.VrmTitle.text;
        // Updates the title field elsewhere in the scene, found by its name, so that it shows the
        // new title.
        GameObject.Find("model_inp_title").GetComponent<InputField>().text = this.VrmTitle.text;
        meta.Author = this.VrmAuthor.text;
        meta.Version = this.VrmVersion.text;
        GameObject.Find("model_inp_version").GetComponent<InputField>().text = this.VrmVersion.text;
        // The exporter version is not taken from the dialog; this fixed string replaces whatever
        // is in VrmOutputApp.
        meta.ExporterVersion = "UniVRM-0.102.0";
        meta.ContactInformation = this.VrmContact.text;
        meta.Reference = this.VrmReference.text;

        meta.LicenseType = (LicenseType)this.VrmLicense.value;
        meta.AllowedUser = (AllowedUser)this.VrmAllowdUser.value;
        meta.OtherPermissionUrl = this.VrmOtherPermission.text;
        meta.OtherLicenseUrl = this.VrmOtherLicense.text;
        
        // A toggle that is off writes Disallow, so any value that SetVRM showed as off becomes
        // Disallow after OK.
        meta.ViolentUssage = (this.VrmUssageViolent.isOn == true ? UssageLicense.Allow : UssageLicense.Disallow);
        meta.SexualUssage = (this.VrmUssageSexual.isOn == true ? UssageLicense.Allow : UssageLicense.Disallow);
        meta.CommercialUssage = (this.VrmUssageCommercial.isOn == true ? UssageLicense.Allow : UssageLicense.Disallow);

        // Copies the values one field at a time into the project's meta; the thumbnail is not
        // copied.
        VMMan.LoadedProject.Meta.Title = meta.Title;
        VMMan.LoadedProject.Meta.Author = meta.Author;
        VMMan.LoadedProject.Meta.Version = meta.Version;
        VMMan.LoadedProject.Meta.ExporterVersion = meta.ExporterVersion;
        VMMan.LoadedProject.Meta.ContactInformation = meta.ContactInformation;
        VMMan.LoadedProject.Meta.Reference = meta.Reference;

        VMMan.LoadedProject.Meta.LicenseType = meta.LicenseType;
        VMMan.LoadedProject.Meta.AllowedUser = meta.AllowedUser;
        VMMan.LoadedProject.Meta.OtherPermissionUrl = meta.OtherPermissionUrl;
        VMMan.LoadedProject.Meta.OtherLicenseUrl = meta.OtherLicenseUrl;

        VMMan.LoadedProject.Meta.ViolentUssage = meta.ViolentUssage;
        VMMan.LoadedProject.Meta.SexualUssage = meta.SexualUssage;
        VMMan.LoadedProject.Meta.CommercialUssage = meta.CommercialUssage;
    }
}
