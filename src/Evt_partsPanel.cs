/*
 * Manages the parts panel's list of attached parts. Each item, copied from the ListView Item
 * prefab under the List child, holds a handle object whose DummyIK links to the part. Selecting an
 * item highlights it and looks up its saved project entry. The edit fields and dialogs then read
 * that selection: the fields show its transform, and the shader and bone buttons fill their
 * dialogs from its objectInfo and move them in. Controls are found by name with GameObject.Find,
 * so they must be active.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RalleLin;

public class Evt_partsPanel : MonoBehaviour
{
    public VModelManager VMMan;
    public GameObject ObjectListView;
    /// <summary>
    /// The list item now highlighted, or null.
    /// </summary>
    public GameObject SelectedListItem;
    public Evt_shaderDialog ShaderDialog;
    public Evt_boneDialog BoneDialog;

    [HideInInspector]
    public List<HumanBodyBones> HumanBodyBoneList;  // 装着部位ドロップダウンの並び
    [HideInInspector]
    public VModelEquipment TargetSaveData;          // プロジェクトファイル保存用データ

    public DummyIK GetSelectedEffectiveObject()
    {
        // Gives null when nothing is selected or the item has no Info_ListView. A selected item
        // whose RelatedObject is null throws here.
        if (SelectedListItem != null && SelectedListItem.GetComponent<Info_ListView>() != null)
        {
            return SelectedListItem.GetComponent<Info_ListView>().RelatedObject.GetComponent<DummyIK>();
        }
        return null;
    }

    // リスト選択状態管理関数
    public void ChangeSelectedState4Object(GameObject nextTarget)
    {
        // Choosing the same item again changes nothing, so TargetSaveData is kept.
        if (SelectedListItem == nextTarget)
        {
            return;
        }

        if (SelectedListItem != null)
        {
            // The old item's highlight goes off and its text turns white; the new item gets the
            // highlight and black text. Both need a child named Text.
            SelectedListItem.GetComponent<Image>().enabled = false;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.white;
        }
        SelectedListItem = null;
        TargetSaveData = null;
        if (nextTarget != null)
        {
            SelectedListItem = nextTarget;
            SelectedListItem.GetComponent<Image>().enabled = true;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.black;

            DummyIK dik = GetSelectedEffectiveObject();
            // The lookup uses the file name of the path plus the version: a path ending in
            // /hat.obj gives hat.obj. It needs the selected item's handle to have a DummyIK.
            TargetSaveData = VMMan.LoadedProject.FindObject(Path.GetFileName(dik.relatedAvatarPath), dik.relatedAvatarVersion);
        }
    }

    // リスト追加関数
    public void AddListViewItem(string item, GameObject data)
    {
        GameObject listContent = ObjectListView.transform.Find("List").gameObject;
        var model = (GameObject)Resources.Load("ListView Item");
        // With a parent given, the prefab's position is taken as a world position. Items with the
        // same text get the same object name.
        GameObject instItem = Instantiate(model, model.transform.position, Quaternion.identity, listContent.transform);
        instItem.name = "lstitem_" + item;
        instItem.transform.Find("Text").GetComponent<Text>().text = item;
        Info_ListView listvw = instItem.GetComponent<Info_ListView>();
        listvw.ItemName = item;
        listvw.RelatedObject = data;
        listvw.parentPanel = gameObject;
    }

    // リスト削除関数 (パーツ本体から逆引き)
    public int RemoveListViewItem(GameObject relatedAvatar)
    {
        GameObject listContent = ObjectListView.transform.Find("List").gameObject;
        // The loop runs from the end, so with several matches the one with the highest index is
        // removed and only that one. That index is returned, or -1 when there is no match. Unity's
        // Destroy takes effect at the end of the frame, so the child is still counted until then.
        for (int i = listContent.transform.childCount - 1; i >= 0; i--)
        {
            var lInfo = listContent.transform.GetChild(i).gameObject.GetComponent<Info_ListView>();
            if (lInfo != null && lInfo.RelatedObject != null && lInfo.RelatedObject.GetComponent<DummyIK>().relatedAvatar == relatedAvatar)
            {
                Destroy(listContent.transform.GetChild(i).gameObject);
                return i;
            }
        }
        return -1;
    }

    // デフォルト状態 アクセス可能なコントロール
    public void EnableDefaultInteractable(bool defflag)
    {
        // These nine fields and the body-part dropdown are switched together.
        var inputw = new string[] { "pt_obj_posx", "pt_obj_posy", "pt_obj_posz", "pt_obj_rotx", "pt_obj_roty", "pt_obj_rotz", "pt_obj_scax", "pt_obj_scay", "pt_obj_scaz" };
        foreach (var w in inputw)
        {
            GameObject.Find(w).GetComponent<InputField>().interactable = defflag;
        }
        GameObject.Find("pt_sel_bodyparts").GetComponent<Dropdown>().interactable = defflag;
    }

    // データを画面に反映させる
    public void SetupInputComponent()
    {
        // Position and rotation are world values but scale is local. ToString uses the current
        // culture, which Scene makes invariant, giving 1.5. Euler angles lie in 0 to 360, so a
        // rotation of -90 shows as 270. The body-part dropdown is set without notify; a bone
        // missing from HumanBodyBoneList gives index -1.
        DummyIK dik = GetSelectedEffectiveObject();
        Transform part = dik.relatedAvatar.transform;

        GameObject.Find("pt_obj_posx").GetComponent<InputField>().text = part.position.x.ToString();
        GameObject.Find("pt_obj_posy").GetComponent<InputField>().text = part.position.y.ToString();
        GameObject.Find("pt_obj_posz").GetComponent<InputField>().text = part.position.z.ToString();
        GameObject.Find("pt_obj_rotx").GetComponent<InputField>().text = part.rotation.eulerAngles.x.ToString();
        GameObject.Find("pt_obj_roty").GetComponent<InputField>().text = part.rotation.eulerAngles.y.ToString();
        GameObject.Find("pt_obj_rotz").GetComponent<InputField>().text = part.rotation.eulerAngles.z.ToString();
        GameObject.Find("pt_obj_scax").GetComponent<InputField>().text = part.localScale.x.ToString();
        GameObject.Find("pt_obj_scay").GetComponent<InputField>().text = part.localScale.y.ToString();
        GameObject.Find("pt_obj_scaz").GetComponent<InputField>().text = part.localScale.z.ToString();

        // 装着部位 (LastBone は "None")
        GameObject.Find("pt_sel_bodyparts").GetComponent<Dropdown>().SetValueWithoutNotify(HumanBodyBoneList.IndexOf(dik.bone));
    }

    // シェーダーダイアログを開く
    public void BtnShader_OnClick()
    {
        // With nothing selected, the button does nothing.
        DummyIK dik = GetSelectedEffectiveObject();
        if (dik == null)
        {
            return;
        }
        ShaderDialog.ObjectInformation = dik.objectInfo;
        ShaderDialog.Target3DObject = dik.relatedAvatar;
        // The list is rebuilt with one item per material, in the order of objectInfo.materials.
        ShaderDialog.ClearListViewItem();
        dik.objectInfo.materials.ForEach(mat => ShaderDialog.AddListViewItem(mat.name, mat));
        ShaderDialog.SetupLoadedMaterialList(dik.objectInfo);
        // The dialog moves from its parked x of 150 to -150 over 0.2 seconds.
        ShaderDialog.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-150.0f, -2.0f), 0.2f);
    }

    // ボーンダイアログを開く
    public void BtnBone_OnClick()
    {
        DummyIK dik = GetSelectedEffectiveObject();
        if (dik == null)
        {
            return;
        }
        BoneDialog.ObjectInformation = dik.objectInfo;
        BoneDialog.Target3DObject = dik.relatedAvatar;
        BoneDialog.ClearListViewItem();
        dik.objectInfo.hierarchy.ForEach(hie => BoneDialog.AddListViewItem(hie.target.name, hie.target));

        // コライダー設定先: 0 = なし, n = (HumanBodyBones)(n-1)
        Animator anim = VMMan.LoadedVRM != null ? VMMan.LoadedVRM.GetComponent<Animator>() : null;
        // Options and ColliderGroupBones are rebuilt side by side, so index n means the same in
        // both: option 1, Hips, maps to ColliderGroupBones[1].
        Dropdown ddcollider = GameObject.Find("bdopt_sel_collidest").GetComponent<Dropdown>();
        ddcollider.options.Clear();
        BoneDialog.ColliderGroupBones.Clear();
        Dropdown.OptionData ddw = new Dropdown.OptionData();
        ddw.text = "---";
        ddcollider.options.Add(ddw);
        BoneDialog.ColliderGroupBones.Add(null);
        for (HumanBodyBones hb = HumanBodyBones.Hips; hb < HumanBodyBones.LastBone; hb++)
        {
            Dropdown.OptionData dpw = new Dropdown.OptionData();
            dpw.text = hb.ToString();
            ddcollider.options.Add(dpw);
            // With no model loaded, no Animator, or an unmapped bone, the entry is null.
            BoneDialog.ColliderGroupBones.Add(anim != null ? anim.GetBoneTransform(hb) : null);
        }
        // The dropdown goes back to '---' without running its handler.
        ddcollider.SetValueWithoutNotify(0);

        BoneDialog.GenerateDesitinationVRMSpringBoneList();
        // The bone dialog moves in just as the shader dialog does.
        BoneDialog.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-150.0f, -2.0f), 0.2f);
    }
}
