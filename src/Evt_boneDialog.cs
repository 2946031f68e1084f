/*
 * Drives a Unity dialog for viewing and editing VRM spring bone settings of an object picked from
 * a list. AddListViewItem fills the list, ChangeSelectedState4Object highlights one item, and
 * GetSelectedEffectiveObject turns that item back into its related scene object, which most other
 * methods read. The EnableSpringBone and AddToSpringBone toggles pick the path SetupInputComponent
 * takes: show the object's own VRMSpringBone values, or select the spring bone that lists the
 * object as a root bone. SpringBoneList and HasColliderGroups are kept in step with the options of
 * two dropdowns, with index 0 a "---" placeholder paired with null, so a dropdown value indexes
 * the list directly. While controls are filled in, the IsFire flags on the Evt_ helper components
 * are set false beforehand and true afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalleLin;
using VRM;
using DG.Tweening;
using DG.Tweening.Core;
using System.Linq;

public class Evt_boneDialog : MonoBehaviour
{
    public Evt_partsPanel parentPanel;
    public VModelManager VMMan;
    public GameObject ObjectListView;
    public GameObject SelectedListItem;
    public Toggle EnableSpringBone;
    /// <summary>
    /// LINE1 to LINE6 are rows whose direct child controls are enabled together with
    /// EnableSpringBone, while LINE1R follows AddToSpringBone (see EnableDefaultInteractable).
    /// </summary>
    public GameObject LINE1;
    public GameObject LINE2;
    public GameObject LINE3;
    public GameObject LINE4;
    public GameObject LINE5;
    public GameObject LINE6;
    public Toggle AddToSpringBone;
    public GameObject LINE1R;

    [HideInInspector]
    public GameObject Target3DObject;
    [HideInInspector]
    public OtherObjectInformation ObjectInformation;
    [HideInInspector]
    public List<Transform> ColliderGroupBones;  // VRM SpringBone 設定可能なボーンリスト
    [HideInInspector]
    public List<Transform> HasColliderGroups;   // VRM SpringBone VRMSpringBoneColliderGroup 保有ボーンリスト
    [HideInInspector]
    public List<VRMSpringBone> SpringBoneList;  // VRM SpringBone 設定対象ボーンリスト

    [HideInInspector]
    public HumanBodyBones SelectedBone;              // 選択したボーン
    [HideInInspector]
    public Transform SelectedBoneTransform;             // 選択したボーンのTransform
    [HideInInspector]
    public Transform SelectedHasBoneTransform;          // VRM SpringBone VRMSpringBoneColliderGroup 保有ボーン
    /// <summary>
    /// Set by EnableToggleDefaultInteractable, CheckExistSpringBoneComponent and AddAsRootBone;
    /// SetupInputComponent and RemoveFromRootBone dereference it, so it must be assigned before
    /// they run with AddToSpringBone on.
    /// </summary>
    public VRMSpringBone TargetedRootBone;                // 選択対象 VRM SpringBone オブジェクト

    /// <summary>
    /// SaveProjectData writes into this record and does nothing while it is null, so a caller must
    /// assign it after Awake clears it.
    /// </summary>
    public VModelSpringBone TargetSaveData; // プロジェクトファイル保存用データ

    // spring bone用 collider
    [HideInInspector]
    public VRMSpringBoneColliderGroup.SphereCollider SelectedCollider;
    /// <summary>
    /// Visual marker for the sphere collider being edited; SetupSamleCollider reparents, moves and
    /// scales it.
    /// </summary>
    public GameObject SelectedSample;

    /// <summary>
    /// Starts the dialog with no target, bone, collider or save record until callers assign them.
    /// </summary>
    private void Awake()
    {
        Target3DObject = null;
        ObjectInformation = null;
        SelectedBoneTransform = null;
        SelectedCollider = null;
        TargetSaveData = null;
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
    /// Returns the RelatedObject of the highlighted item's Info_ListView, or null when nothing is
    /// selected or the item lacks that component.
    /// </summary>
    public GameObject GetSelectedEffectiveObject()
    {
        if (SelectedListItem != null && SelectedListItem.GetComponent<Info_ListView>() != null)
        {
            return SelectedListItem.GetComponent<Info_ListView>().RelatedObject;
        }
        return null;
    }

    /// <summary>
    /// Slides the dialog to anchored position (150, -2) over 0.2 seconds using a DOTween tween; no
    /// data is saved or reset here.
    /// </summary>
    public void OK_onclick()
    {
        this.gameObject.GetComponent<RectTransform>().DOAnchorPos(new Vector2(150.0f, -2.0f), 0.2f);
    }

    // プロジェクトデータに保存
    public void SaveProjectData()
    {
        if (TargetSaveData == null)
        {
            return;
        }

        var thisBoneObj = GetSelectedEffectiveObject();
        if (thisBoneObj != null)
        {
            VRMSpringBone v_t = null;
            // Only an object carrying its own VRMSpringBone is saved; an object merely listed as a
            // root bone of another spring bone writes nothing.
            if (thisBoneObj.TryGetComponent(out v_t))
            {
                TargetSaveData.RendererName = thisBoneObj.name;
                TargetSaveData.Stiffness = v_t.m_stiffnessForce;
                TargetSaveData.Gravity = v_t.m_gravityPower;
                TargetSaveData.GravityDir = new Vector3(v_t.m_gravityDir.x, v_t.m_gravityDir.y, v_t.m_gravityDir.z);
                TargetSaveData.DragForce = v_t.m_dragForce;
                // RootBones and Colliders are replaced rather than merged, and are stored only by
                // GameObject name; when the source list is null, the previously stored names are
                // kept.
                if (v_t.RootBones != null)
                {
                    TargetSaveData.RootBones.Clear();
                    v_t.RootBones.ForEach(action => {
                        TargetSaveData.RootBones.Add(action.gameObject.name);
                    });
                }
                if (v_t.ColliderGroups != null)
                {
                    TargetSaveData.Colliders.Clear();
                    v_t.ColliderGroups.ToList().ForEach(action => {
                        TargetSaveData.Colliders.Add(action.gameObject.name);
                    });
                }
                TargetSaveData.Comment = v_t.m_comment;
            }
        }

    }

    // リスト選択状態管理関数
    public void ChangeSelectedState4Object(GameObject nextTarget)
    {
        // Reselecting the current item is a no-op, so its highlight and HasColliderGroups stay as
        // they are.
        if(SelectedListItem == nextTarget)
        {
            return;
        }

        // The old item is unhighlighted, and HasColliderGroups is cleared because it described the
        // previous object's spring bone.
        if (SelectedListItem != null)
        {
            SelectedListItem.GetComponent<Image>().enabled = false;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.white;
            HasColliderGroups.Clear();
        }
        SelectedListItem = null;
        // Passing null only deselects; the toggles' interactable state is left unchanged in that
        // case.
        if(nextTarget != null)
        {
            SelectedListItem = nextTarget;
            SelectedListItem.GetComponent<Image>().enabled = true;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.black;
            EnableSpringBone.interactable = true;
            AddToSpringBone.interactable = true;
        }
    }

    // リスト追加関数
    public void AddListViewItem(string item, GameObject data)
    {
        // Each item is instantiated from the "ListView Item" prefab in Resources under the "List"
        // child and named "lstitem_" plus the label; its Info_ListView receives the label, the
        // related object and this dialog.
        GameObject listContent = ObjectListView.transform.Find("List").gameObject;
        var model = (GameObject)Resources.Load("ListView Item");
        GameObject instItem = Instantiate(model, model.transform.position, Quaternion.identity, listContent.transform);
        instItem.name = "lstitem_" + item;
        instItem.transform.Find("Text").GetComponent<Text>().text = item;
        Info_ListView listvw = instItem.GetComponent<Info_ListView>();
        listvw.ItemName = item;
        listvw.RelatedObject = data;
        listvw.parentPanel = gameObject;
    }
    // リストアイテムクリア関数
    public void ClearListViewItem()
    {
        GameObject listContent = ObjectListView.transform.Find("List").gameObject;
        // Walks the children backwards and destroys only those tagged UIListViewItem, so other
        // children of "List" stay; Unity's Destroy completes at the end of the frame.
        for(int ii = listContent.transform.childCount - 1; ii >= 0; ii--)
        {
            if(listContent.transform.GetChild(ii).gameObject.tag == "UIListViewItem")
            {
                Destroy(listContent.transform.GetChild(ii).gameObject);
            }
        }
    }

    // 追加先候補オブジェクト 更新関数
    public void GenerateDesitinationVRMSpringBoneList()
    {
        // Rebuilds the dropdown and SpringBoneList together, with entry i in one matching entry i
        // in the other. Example: hierarchy A (no spring bone), B, C gives options "---", "B", "C"
        // and a list of null plus the spring bones of B and C. The labels here use the target name
        // only.
        var spboneddown = GameObject.Find("bdopt_sel_springbonelist").GetComponent<Dropdown>();
        spboneddown.options.Clear();
        SpringBoneList.Clear();

        Dropdown.OptionData ddw = new Dropdown.OptionData();
        ddw.text = "---";
        spboneddown.options.Add(ddw);
        SpringBoneList.Add(null);
        for (int ii = 0; ii < ObjectInformation.hierarchy.Count; ii++)
        {
            Hierarchy3DObject hier = ObjectInformation.hierarchy[ii];

            VRMSpringBone v_sp = null;
            if (hier.target.TryGetComponent(out v_sp))
            {
                Dropdown.OptionData dpw = new Dropdown.OptionData();
                dpw.text = hier.target.name;
                spboneddown.options.Add(dpw);
                SpringBoneList.Add(v_sp);
            }
        }

    }

    /// <summary>
    /// Touches only direct children and sets interactable on every Dropdown, InputField, Slider and
    /// Button found on each one; grandchildren are not visited.
    /// </summary>
    void EnableChildObject(GameObject parent, bool state)
    {
        int chidx = parent.transform.childCount;

        for (int ii = 0; ii < chidx; ii++)
        {
            if(parent.transform.GetChild(ii).gameObject.TryGetComponent(out Dropdown ddw))
            {
                ddw.interactable = state;
            }
            if (parent.transform.GetChild(ii).gameObject.TryGetComponent(out InputField inp))
            {
                inp.interactable = state;
            }
            if (parent.transform.GetChild(ii).gameObject.TryGetComponent(out Slider sli))
            {
                sli.interactable = state;
            }
            if (parent.transform.GetChild(ii).gameObject.TryGetComponent(out Button btn))
            {
                btn.interactable = state;
            }
        }
    }

    // デフォルト状態 チェック状態
    public void EnableToggleDefaultInteractable()
    {
        // Three cases. With no selection, both toggles are off and usable. If the object has its
        // own VRMSpringBone, EnableSpringBone mirrors the component's enabled flag and
        // AddToSpringBone is forced off and locked. Otherwise the spring bone dropdown is rebuilt,
        // using parent/target labels.
        var thisBoneObj = GetSelectedEffectiveObject();
        if (thisBoneObj != null)
        {
            VRMSpringBone v_sp = null;
            if (thisBoneObj.TryGetComponent(out v_sp))
            {
                EnableSpringBone.interactable = true;

                if (v_sp.enabled == true)
                {
                    EnableSpringBone.isOn = true;
                }
                else
                {
                    EnableSpringBone.isOn = false;
                }
                AddToSpringBone.isOn = false;
                AddToSpringBone.interactable = false;
            }
            else
            {
                var spboneddown = GameObject.Find("bdopt_sel_springbonelist").GetComponent<Dropdown>();
                spboneddown.options.Clear();
                SpringBoneList.Clear();

                Dropdown.OptionData ddw = new Dropdown.OptionData();
                ddw.text = "---";
                spboneddown.options.Add(ddw);
                SpringBoneList.Add(null);
                for (int ii = 0; ii < ObjectInformation.hierarchy.Count; ii++)
                {
                    Hierarchy3DObject hier = ObjectInformation.hierarchy[ii];

                    VRMSpringBone v_sp2 = null;
                    if (hier.target.TryGetComponent(out v_sp2))
                    {
                        Dropdown.OptionData dpw = new Dropdown.OptionData();
                        // Matching against RootBones is by GameObject name, so a different object
                        // with the same name also counts as registered.
                        dpw.text = hier.parent.name + "/" + hier.target.name;
                        spboneddown.options.Add(dpw);
                        SpringBoneList.Add(v_sp2);

                        // スプリングボーンに登録されているかどうか
                        if (v_sp2.RootBones.Find(bone =>
                        {
                            if (thisBoneObj.name == bone.gameObject.name)
                            {
                                return true;
                            }
                            return false;
                        }) != null)
                        {
                            // On the first spring bone that lists the object, AddToSpringBone is
                            // turned on and EnableSpringBone is locked off. The method then
                            // returns at once, so spring bones later in the hierarchy are not
                            // added to the dropdown or SpringBoneList in this pass. With no match,
                            // both toggles and TargetedRootBone keep their earlier values.
                            TargetedRootBone = v_sp2;
                            AddToSpringBone.isOn = true;
                            AddToSpringBone.interactable = true;
                            EnableSpringBone.isOn = false;
                            EnableSpringBone.interactable = false;
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            AddToSpringBone.isOn = false;
            AddToSpringBone.interactable = true;
            EnableSpringBone.isOn = false;
            EnableSpringBone.interactable = true;
        }
    }
    // デフォルト状態 アクセス可能、変更不可のコントロール
    public void EnableDefaultInteractable()
    {
        // Reads the current toggle states, so it should run after they have been set.
        EnableChildObject(LINE1, EnableSpringBone.isOn);
        EnableChildObject(LINE2, EnableSpringBone.isOn);
        EnableChildObject(LINE3, EnableSpringBone.isOn);
        EnableChildObject(LINE4, EnableSpringBone.isOn);
        EnableChildObject(LINE5, EnableSpringBone.isOn);
        EnableChildObject(LINE6, EnableSpringBone.isOn);
        EnableChildObject(LINE1R, AddToSpringBone.isOn);
    }

    // Spring Boneに新規登録可能かどうかのチェック関数
    public void CheckExclusiveEnableToggle()
    {
        // Makes the two toggles lock each other. Example: EnableSpringBone on and AddToSpringBone
        // off leaves AddToSpringBone not interactable and EnableSpringBone usable; with both off,
        // both stay usable.
        AddToSpringBone.interactable = !EnableSpringBone.isOn;
        EnableSpringBone.interactable = !AddToSpringBone.isOn;
    }

    // 対象オブジェクトに VRMSpringBone コンポーネントが存在しているかどうか
    public void CheckExistSpringBoneComponent(GameObject targetObject)
    {
        // EnableSpringBone is set to whether the target has a VRMSpringBone, with its Evt_Toggle
        // IsFire set false around the change.
        EnableSpringBone.interactable = true;
        EnableSpringBone.gameObject.GetComponent<Evt_Toggle>().IsFire = false;
        if (targetObject.TryGetComponent(out VRMSpringBone v_sp))
        {
            EnableSpringBone.isOn = true;
        }
        else
        {
            EnableSpringBone.isOn = false;
        }
        EnableSpringBone.gameObject.GetComponent<Evt_Toggle>().IsFire = true;

        var spboneddown = GameObject.Find("bdopt_sel_springbonelist").GetComponent<Dropdown>();
        GameObject.Find("bdopt_sel_springbonelist").GetComponent<Evt_Dropdown>().IsFire = false;
        // スプリングボーンに登録されているかどうか
        AddToSpringBone.gameObject.GetComponent<Evt_Toggle>().IsFire = false;
        // The dropdown is reset to the placeholder before searching, so it shows "---" when no
        // spring bone lists the target.
        AddToSpringBone.interactable = true;
        AddToSpringBone.isOn = false;
        TargetedRootBone = null;
        spboneddown.value = 0;
        // Starts at 1 to skip the null placeholder, and relies on SpringBoneList matching the
        // dropdown's options. Only the inner loop breaks, so if several spring bones list the
        // target by name, the last one sets TargetedRootBone and the dropdown value.
        for (int iSpb = 1; iSpb < SpringBoneList.Count; iSpb++)
        {
            VRMSpringBone element = SpringBoneList[iSpb];
            bool isFound = false;
            for (int iRb = 0; iRb < element.RootBones.Count; iRb++)
            {
                Transform bone = element.RootBones[iRb];
                if (targetObject.name == bone.gameObject.name)
                {
                    TargetedRootBone = element;
                    spboneddown.value = iSpb;
                    isFound = true;
                    break;
                }
            }
            if (isFound)
            {
                AddToSpringBone.isOn = true;
            }
        }
        AddToSpringBone.gameObject.GetComponent<Evt_Toggle>().IsFire = true;
        GameObject.Find("bdopt_sel_springbonelist").GetComponent<Evt_Dropdown>().IsFire = true;
    }

    // データを画面に反映させる 新規追加・更新共用
    public void SetupInputComponent()
    {
        // The EnableSpringBone branch uses the selected object's VRMSpringBone, so a selected
        // object carrying that component is required there.
        var thisBoneObj = GetSelectedEffectiveObject();

        var spboneEvt = GameObject.Find("bdopt_sel_springbonelist").GetComponent<Evt_Dropdown>();
        // Reset to -1 on every call; the AddToSpringBone branch then stores the chosen index.
        spboneEvt.oldvalue = -1;

        if (EnableSpringBone.isOn)
        {
            VRMSpringBone v_sp = thisBoneObj.GetComponent<VRMSpringBone>();

            // The same name arrays are used to switch IsFire off before filling the controls and
            // back on afterwards.
            var sliderw = new string[] { "bdopt_slid_stiffness", "bdopt_slid_gravity", "bdopt_slid_dragforce", "bdopt_slid_hitradius" };
            foreach (var w in sliderw)
            {
                GameObject.Find(w).GetComponent<Evt_Slider>().IsFire = false;
            }
            var inputw = new string[] { "bdopt_inp_stiffness", "bdopt_inp_gravity", "bdopt_gdir_x", "bdopt_gdir_y", "bdopt_gdir_z", "bdopt_inp_dragforce", "bdopt_inp_hitradius" };
            foreach (var w in inputw)
            {
                GameObject.Find(w).GetComponent<Evt_InputField>().IsFire = false;
            }

            // Each value goes to both a slider and its text field. float.ToString uses the current
            // culture, so the decimal separator follows system settings.
            GameObject.Find("bdopt_slid_stiffness").GetComponent<Slider>().value = v_sp.m_stiffnessForce;
            GameObject.Find("bdopt_inp_stiffness").GetComponent<InputField>().text = v_sp.m_stiffnessForce.ToString();
            GameObject.Find("bdopt_slid_gravity").GetComponent<Slider>().value = v_sp.m_gravityPower;
            GameObject.Find("bdopt_inp_gravity").GetComponent<InputField>().text = v_sp.m_gravityPower.ToString();
            GameObject.Find("bdopt_gdir_x").GetComponent<InputField>().text = v_sp.m_gravityDir.x.ToString();
            GameObject.Find("bdopt_gdir_y").GetComponent<InputField>().text = v_sp.m_gravityDir.y.ToString();
            GameObject.Find("bdopt_gdir_z").GetComponent<InputField>().text = v_sp.m_gravityDir.z.ToString();
            GameObject.Find("bdopt_slid_dragforce").GetComponent<Slider>().value = v_sp.m_dragForce;
            GameObject.Find("bdopt_inp_dragforce").GetComponent<InputField>().text = v_sp.m_dragForce.ToString();

            // ドロップダウンリスト
            GameObject.Find("bdopt_sel_colliselect").GetComponent<Evt_Dropdown>().IsFire = false;
            var existBonelist = GameObject.Find("bdopt_sel_colliselect").GetComponent<Dropdown>();
            GameObject.Find("bdopt_inp_comment").GetComponent<InputField>().text = v_sp.m_comment;
            HasColliderGroups.Clear();
            existBonelist.options.Clear();
            // Collider dropdown and HasColliderGroups are rebuilt together: index 0 is "---"/null
            // and index i+1 is ColliderGroups[i]. Example: groups G1 and G2 give options "---",
            // "G1", "G2". ColliderDel_OnClick relies on this one-step offset.
            if (v_sp.ColliderGroups != null)
            {
                HasColliderGroups.Add(null);
                Dropdown.OptionData ddw = new Dropdown.OptionData();
                ddw.text = "---";
                existBonelist.options.Add(ddw);
                for (int iii = 0; iii < v_sp.ColliderGroups.Length; iii++)
                {
                    Dropdown.OptionData dpw = new Dropdown.OptionData();

                    dpw.text = v_sp.ColliderGroups[iii].gameObject.name;
                    existBonelist.options.Add(dpw);
                    HasColliderGroups.Add(v_sp.ColliderGroups[iii].transform);
                }
            }
            else
            {
                HasColliderGroups.Add(null);
                Dropdown.OptionData ddw = new Dropdown.OptionData();
                ddw.text = "---";
                existBonelist.options.Add(ddw);
            }

            GameObject.Find("bdopt_slid_hitradius").GetComponent<Slider>().value = v_sp.m_hitRadius;
            GameObject.Find("bdopt_inp_hitradius").GetComponent<InputField>().text = v_sp.m_hitRadius.ToString();

            foreach (var w in sliderw)
            {
                GameObject.Find(w).GetComponent<Evt_Slider>().IsFire = true;
            }
            foreach (var w in inputw)
            {
                GameObject.Find(w).GetComponent<Evt_InputField>().IsFire = true;
            }

            GameObject.Find("bdopt_sel_colliselect").GetComponent<Evt_Dropdown>().IsFire = true;
            return;
        }

        // Only reached when EnableSpringBone is off.
        if (AddToSpringBone.isOn)
        {
            spboneEvt.IsFire = false;

            // index取得
            int dstInc = SpringBoneList.FindIndex(match =>
            {
                if (match != null && match.gameObject.name == TargetedRootBone.gameObject.name)
                {
                    return true;
                }
                return false;
            });

            // VRMデータ選択状態更新
            GameObject.Find("bdopt_sel_springbonelist").GetComponent<Dropdown>().SetValueWithoutNotify(dstInc);
            spboneEvt.oldvalue = dstInc;

            spboneEvt.IsFire = true;
        }
    }

    // 球体コライダー 入力データ反映関数
    public void SetupColliderComponent()
    {
        // Uses the WithoutNotify setters instead of IsFire flags; SelectedCollider and
        // SelectedBoneTransform must already be assigned.
        GameObject.Find("bdopt_slid_coliradius").GetComponent<Slider>().SetValueWithoutNotify(SelectedCollider.Radius);
        GameObject.Find("bdopt_inp_coliradius").GetComponent<InputField>().SetTextWithoutNotify(SelectedCollider.Radius.ToString());
        GameObject.Find("bdopt_inp_colioffset_x").GetComponent<InputField>().SetTextWithoutNotify(SelectedCollider.Offset.x.ToString());
        GameObject.Find("bdopt_inp_colioffset_y").GetComponent<InputField>().SetTextWithoutNotify(SelectedCollider.Offset.y.ToString());
        GameObject.Find("bdopt_inp_colioffset_z").GetComponent<InputField>().SetTextWithoutNotify(SelectedCollider.Offset.z.ToString());

        SetupSamleCollider(SelectedBoneTransform, SelectedCollider.Offset, SelectedCollider.Radius);

    }

    public void SetupSamleCollider(Transform parentobj, Vector3 posoffset, float sizeradius = -1.0f)
    {
        // サンプルコライダー
        SelectedSample.transform.SetParent(parentobj);
        // Places the marker at the parent's world position plus the offset, with x and z negated
        // and y kept, along world axes rather than the parent's rotated axes. Example: parent at
        // (1, 2, 3) and offset (0.1, 0.2, 0.3) give (0.9, 2.2, 2.7).
        SelectedSample.transform.position = new Vector3(parentobj.position.x + (posoffset.x * -1.0f), parentobj.position.y + posoffset.y, parentobj.position.z + (posoffset.z * -1.0f));
        // The default of -1 skips scaling; any larger radius, zero included, rescales the marker.
        if (sizeradius > -1.0f)
        {
            // Local scale is the radius divided by 0.5, so a radius of 0.25 gives a scale of 0.5;
            // the new parent's scale also applies.
            float nscale = sizeradius / 0.5f;
            SelectedSample.transform.localScale = new Vector3(nscale, nscale, nscale);
        }
    }

    // 球体コライダー 追加関数
    public void ColliderAdd_OnClick()
    {
        var thisBoneObj = GetSelectedEffectiveObject();
        // Acts only when a bone transform is selected and the selected list object has a
        // VRMSpringBone; the collider group is read from SelectedBoneTransform.
        if (SelectedBoneTransform != null && thisBoneObj.TryGetComponent(out VRMSpringBone v_sp))
        {
            VRMSpringBoneColliderGroup v_coli = SelectedBoneTransform.GetComponent<VRMSpringBoneColliderGroup>();

            var colisel = GameObject.Find("bdopt_sel_colliselect").GetComponent<Dropdown>();
            // A dropdown option and a HasColliderGroups entry are added only when no existing
            // group has the same name. This keeps both aligned one past ColliderGroups.
            if (v_sp.ColliderGroups == null || !v_sp.ColliderGroups.Any(cg => cg.gameObject.name == v_coli.gameObject.name))
            {
                Dropdown.OptionData ddw = new Dropdown.OptionData();
                ddw.text = SelectedBoneTransform.gameObject.name;
                colisel.options.Add(ddw);
                HasColliderGroups.Add(SelectedBoneTransform);
            }

            if (v_sp.ColliderGroups == null)
            {
                v_sp.ColliderGroups = new VRMSpringBoneColliderGroup[1];
                v_sp.ColliderGroups[0] = v_coli;
            }
            else
            {
                // Repeats the name check so the array gets no duplicate; a new group is appended
                // by copying to a list and back to a new array.
                bool isHit = false;
                for (int ii = 0; ii < v_sp.ColliderGroups.Length; ii++)
                {
                    if (v_sp.ColliderGroups[ii].gameObject.name == v_coli.gameObject.name)
                    {
                        isHit = true;
                    }
                }

                if (isHit == false)
                {
                    var tlist = v_sp.ColliderGroups.ToList<VRMSpringBoneColliderGroup>();
                    tlist.Add(v_coli);
                    v_sp.ColliderGroups = tlist.ToArray();
                }
            }

            return;

        }

    }
    // 球体コライダー 削除関数
    public void ColliderDel_OnClick()
    {
        var pnlcontrol = GameObject.Find("DialogCanvas").GetComponent<Evt_DialogCanvas>();

        Dropdown ddcollider = GameObject.Find("bdopt_sel_colliselect").GetComponent<Dropdown>();
        // Value 0 is the "---" placeholder, so there is nothing to delete.
        if (ddcollider.value == 0)
        {
            return;
        }

        Dropdown.OptionData ddw = ddcollider.options[ddcollider.value];
        // The action runs only after confirmation and reads ddcollider.value at that time. It also
        // needs SelectedHasBoneTransform, which it clears afterwards.
        System.Action ac = () =>
        {
            var thisBoneObj = GetSelectedEffectiveObject();
            VRMSpringBone v_sp = null;
            if (SelectedHasBoneTransform != null && thisBoneObj.TryGetComponent(out v_sp))
            {
                var templist = v_sp.ColliderGroups.ToList<VRMSpringBoneColliderGroup>();
                // The placeholder offset makes ColliderGroups one shorter than the dropdown.
                // Example: value 2 removes ColliderGroups[1], HasColliderGroups[2] and option 2;
                // the dropdown then returns to the placeholder.
                templist.RemoveAt(ddcollider.value - 1);
                v_sp.ColliderGroups = templist.ToArray();

                SelectedHasBoneTransform = null;

                HasColliderGroups.RemoveAt(ddcollider.value);
                ddcollider.options.RemoveAt(ddcollider.value);
                ddcollider.value = 0;
            }
        };
        pnlcontrol.ConfirmMessage("[" + ddw.text + "] をVRM Spring Boneから本当に削除しますか？", ac);
    }


    /// <summary>
    /// The index refers to SpringBoneList, where 0 is the null placeholder, so a real spring bone
    /// starts at 1. The selected object's transform is appended to that spring bone's RootBones,
    /// and it becomes TargetedRootBone.
    /// </summary>
    public void AddAsRootBone(int destinationIndex)
    {
        // 3Dオブジェクト側へ追加
        SpringBoneList[destinationIndex].RootBones.Add(GetSelectedEffectiveObject().transform);
        TargetedRootBone = SpringBoneList[destinationIndex];

    }
    /// <summary>
    /// Works on TargetedRootBone rather than the index argument and removes the first root bone
    /// whose GameObject name matches the selected object.
    /// </summary>
    public void RemoveFromRootBone(int targetIndex)
    {
        var thisBoneObj = GetSelectedEffectiveObject();

        // 3Dオブジェクト側 削除
        Transform tflist = TargetedRootBone.RootBones.Find(match =>
        {
            if (match.gameObject.name == thisBoneObj.name)
            {
                return true;
            }
            return false;
        });

        // Unity's object-to-bool conversion is false for null or destroyed objects, so nothing is
        // removed when no name matched.
        if (tflist)
        {
            TargetedRootBone.RootBones.Remove(tflist);
        }

    }

}
