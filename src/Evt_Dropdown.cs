/*
 * A single handler shared by many Dropdowns, which picks its action from the lowercased name of
 * the parent panel and then from this GameObject's name. On the model panel it sets the thumbnail
 * background type and colour. On the parts panel it attaches a part to a humanoid bone of the
 * loaded avatar or detaches it. On the shader dialog it switches shaders and material float
 * properties. On the bone dialog it manages collider groups and spring bone roots. IsFire lets
 * other code change values without handling, and oldvalue keeps the last handled selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VRM;

using RalleLin;

public class Evt_Dropdown : MonoBehaviour
{
    /// <summary>
    /// 親パネル　
    /// </summary>
    public GameObject parentPanel;
    /// <summary>
    /// モデルの拠点
    /// </summary>
    public GameObject mainbase;
    /// <summary>
    /// モデル管理クラスとのリンク
    /// </summary>
    public VModelManager vmm;

    /// <summary>
    /// パーツドロップダウンの発火判定
    /// Optional Modelダイアログドロップダウンでの初期値化対策。
    /// </summary>
    public bool IsFire;

    /// <summary>
    /// 直前のドロップ判定(主に装着部位の括弧内の変化のイベント判定用)
    /// </summary>
    public int oldvalue;

    private void Awake()
    {
        IsFire = true;
        // A value of -1 means no earlier selection; it fails the oldvalue > 0 test, so the first
        // spring bone choice removes nothing.
        oldvalue = -1;
    }

    void Start()
    {

    }

    void Update()
    {

    }


    /// <summary>
    /// ドロップダウンの値を取得する
    /// </summary>
    public void Dropdown_OnSelectionChange()
    {
        // This early return also skips the oldvalue update, so the next handled change still
        // compares against the older value.
        if (!IsFire)
            return;

        if (parentPanel != null)
        {
            var dropdown = this.gameObject.GetComponent<Dropdown>();

            // Modelパネル
            if (parentPanel.name.ToLower() == "modelpanel")
            {
                Evt_modelPanel emp = parentPanel.GetComponent<Evt_modelPanel>();

                if (this.gameObject.name == "model_sel_thumbcolor")
                {
                    // Value 1 enables the RGB inputs; the raw value is also passed on as the sky
                    // type.
                    emp.ChangeStateThumbnailColorInput(dropdown.value == 1 ? true : false);
                    emp.SetThumbnailSkyType(dropdown.value);
                    if (dropdown.value == 1)
                    {
                        // Unparsable text becomes 0, and each channel is read as 0–255 and scaled
                        // to 0–1, so 128 gives about 0.502.
                        float r = Single.TryParse(GameObject.Find("model_col_thumb_col_r").GetComponent<InputField>().text, out r) ? r : 0;
                        float g = Single.TryParse(GameObject.Find("model_col_thumb_col_g").GetComponent<InputField>().text, out g) ? g : 0;
                        float b = Single.TryParse(GameObject.Find("model_col_thumb_col_b").GetComponent<InputField>().text, out b) ? b : 0;
                        Color col = new Color(r / 255f, g / 255f, b / 255f);
                        emp.SetThumbnailColor(col);
                    }
                }
            }
            // Partsパネル
            else if (parentPanel.name.ToLower() == "partspanel")
            {
                Evt_partsPanel epp = parentPanel.GetComponent<Evt_partsPanel>();

                if (this.gameObject.name == "pt_sel_bodyparts")
                {
                    // ユーザが選択したオブジェクト取得
                    DummyIK dummyik = epp.GetSelectedEffectiveObject();
                    // Attaching and detaching act on the linked part, not on the handle itself.
                    GameObject currentobject = dummyik.relatedAvatar;

                    if (dropdown.value == 0)
                    {
                        // 取り外し
                        currentobject.transform.SetParent(mainbase.transform);
                        dummyik.bone = HumanBodyBones.LastBone;
                        dummyik.isEquipping = false;
                        dummyik.equippedAvatar = null;
                    }
                    else
                    {
                        // プルダウンからボーンのインデックスを逆引き
                        var bone = epp.HumanBodyBoneList[dropdown.value];
                        // ボーン情報の取得
                        var tree = vmm.LoadedVRM.GetComponent<Animator>().GetBoneTransform(bone);

                        // GetBoneTransform returns null for a bone the avatar lacks; nothing is
                        // attached then, but EnableDefaultInteractable still runs.
                        if (tree != null)
                        {
                            dummyik.bone = bone;
                            // 位置調整
                            currentobject.transform.position = new Vector3(tree.position.x, tree.position.y, tree.position.z);
                            // Moving the handle to the same point makes its next Update see a
                            // changed pose and refresh the position fields.
                            dummyik.transform.position = currentobject.transform.position;
                            // 親オブジェクトのセット
                            currentobject.transform.SetParent(tree);
                            dummyik.isEquipping = true;
                            dummyik.equippedAvatar = vmm.LoadedVRM;
                        }
                    }

                    epp.EnableDefaultInteractable(true);
                }
            }
            // シェーダーダイアログ： DummyIKと密接な関係にあるために、このような実装の仕方となっている。
            else if (parentPanel.name.ToLower() == "shaderdialog")
            {
                Evt_shaderDialog esd = parentPanel.GetComponent<Evt_shaderDialog>();
                OtherObjectMaterialInfo oomi = esd.GetSelectedEffectiveObject();


                if (this.gameObject.name == "optmain_sel_shader")
                {
                    esd.ChangeVisibility4Object(dropdown.value);
                    // コンポーネント名からのシェーダー設定
                    Shader newsh = Shader.Find(dropdown.options[dropdown.value].text);
                    if (newsh != null)
                        oomi.material.shader = newsh;
                }
                else if (this.gameObject.name == "optmain_sel_loadedtex")
                {
                    esd.SelectLoadedTexture(dropdown.value);
                }
                else if (this.gameObject.name == "optmain_sel_render_standard")
                {
                    oomi.material.SetFloat("_Mode", dropdown.value);
                }
                else if(this.gameObject.name == "optmain_sel_render_mtoon")
                {
                    oomi.material.SetFloat("_BlendMode", dropdown.value);
                    // Changing the MToon blend mode also writes the current cull dropdown value,
                    // so both properties stay in step.
                    var cul = GameObject.Find("optmain_sel_cullmode").GetComponent<Dropdown>();
                    oomi.material.SetFloat("_CullMode", cul.value);
                }
                else if (this.gameObject.name == "optmain_sel_cullmode")
                {
                    oomi.material.SetFloat("_CullMode", dropdown.value);
                }
            }
            // ボーンダイアログ： DummyIKと密接な関係にあるために、このような実装の仕方となっている。
            else if (parentPanel.name.ToLower() == "bonedialog")
            {
                Evt_boneDialog ebd = parentPanel.GetComponent<Evt_boneDialog>();
                VRMSpringBone vsb = ebd.GetSelectedEffectiveObject().GetComponent<VRMSpringBone>();

                if (this.gameObject.name == "bdopt_sel_collidest")
                {
                    // 0: Select None
                    if (dropdown.value == 0)
                    {
                        ebd.SelectedBone = HumanBodyBones.LastBone;
                        ebd.SelectedBoneTransform = null;
                    }
                    else
                    {
                        if (vmm.LoadedVRM != null)
                        {
                            // Index 0 means none, so the enum is shifted by one, and index 1 gives
                            // HumanBodyBones.Hips, which is 0; ColliderGroupBones is indexed with
                            // the unshifted value.
                            HumanBodyBones sb = (HumanBodyBones)(dropdown.value - 1);
                            ebd.SelectedBone = sb;
                            ebd.SelectedBoneTransform = ebd.ColliderGroupBones[dropdown.value];
                            if (ebd.SelectedBoneTransform != null)
                            {
                                // 選択ボーンのコライダーグループ(無ければ作成)
                                if (!ebd.SelectedBoneTransform.gameObject.TryGetComponent(out VRMSpringBoneColliderGroup vcg))
                                    vcg = ebd.SelectedBoneTransform.gameObject.AddComponent<VRMSpringBoneColliderGroup>();
                                // The first collider of the group, found or newly added, becomes
                                // the one being edited.
                                ebd.SelectedCollider = vcg.Colliders[0];
                                ebd.SetupColliderComponent();
                            }
                        }
                    }
                }
                else if (this.gameObject.name == "bdopt_sel_colliselect")
                {
                    ebd.SelectedHasBoneTransform = ebd.HasColliderGroups[dropdown.value];
                }
                else if (this.gameObject.name == "bdopt_sel_springbonelist")
                {
                    // 0: Select None
                    if (dropdown.value == 0)
                    {
                        // 0: Select None
                        ebd.RemoveFromRootBone(dropdown.value);
                    }
                    else
                    {
                        // 選択前の状態を参照して解除
                        if(oldvalue > 0)
                        {
                            // The root chosen before is removed first, so switching moves the root
                            // instead of adding more.
                            ebd.RemoveFromRootBone(oldvalue);
                        }
                        ebd.AddAsRootBone(dropdown.value);
                    }
                }
            }

            // Recorded after each handled change on any panel, but only the spring bone list reads
            // it.
            oldvalue = dropdown.value;
        }
    }
}
