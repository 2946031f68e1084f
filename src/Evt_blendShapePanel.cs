/*
 * Drives a pop-up panel that lists the blend shapes of a VRM model and lets the user select one
 * list entry. GenerateBlendShapeList stores the first skinned mesh found under the model that has
 * blend shapes in BSFace. It then creates one list item per shape name from a Resources prefab.
 * ClearBlendShapeList walks the same names to remove those items, so it relies on BSFace still
 * holding that mesh. Selecting an item highlights it and copies the shape's current weight into a
 * scene label and slider.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using VRM;

public class Evt_blendShapePanel : MonoBehaviour
{
    public RalleLin.VModelManager VMMan;
    public GameObject ObjectListView;

    VRM.BlendShapeKey selectedBlendShapeKey;
    /// <summary>
    /// The highlighted list item, or null when nothing is selected.
    /// </summary>
    public GameObject SelectedListItem = null;
    /// <summary>
    /// The mesh whose blend shapes fill the list; selection reads weights from it.
    /// </summary>
    public SkinnedMeshRenderer BSFace = null;

    void Awake()
    {
        // The panel starts hidden by shrinking to zero scale rather than being deactivated.
        this.ShowDialog(false);
    }

    void Start()
    {
        // Clears any mesh assigned in the inspector, so only GenerateBlendShapeList sets it.
        BSFace = null;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Shows or hides by tweening scale over 0.2 s; the object stays active either way.
    /// </summary>
    public void ShowDialog(bool isShow = true)
    {
        RectTransform rTrfm = gameObject.GetComponent<RectTransform>();

        if (isShow == true)
        {
            rTrfm.transform.DOScale(Vector3.one, 0.2f);
        }
        else
        {
            rTrfm.transform.DOScale(Vector3.zero, 0.2f);
        }
    }


    public void CloseBtn_OnClick()
    {
        this.ShowDialog(false);
    }

    /// <summary>
    /// Returns null unless the selected item has an Info_ListView with a RelatedObject.
    /// </summary>
    public Info_ListView GetSelectedEffectiveObject()
    {
        Info_ListView objInfo = null;
        if (SelectedListItem != null)
        {
            var effInfoIns = SelectedListItem.GetComponent<Info_ListView>();
            if (effInfoIns != null && effInfoIns.RelatedObject != null)
            {
                objInfo = SelectedListItem.GetComponent<Info_ListView>();
            }
        }

        return objInfo;
    }

    public void GenerateBlendShapeList(GameObject vrm)
    {
        //full list 
        BSFace = null;
        var comSKs = vrm.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var sk in comSKs)
        {
            // Renderers without blend shapes are skipped. For example, a hair mesh with 0 shapes
            // that comes before a face mesh with 50 is passed over and the face is used.
            if (sk.sharedMesh.blendShapeCount > 0)
            {
                BSFace = sk; 
                break; 
            }

        }
        // With no matching renderer, no items are added and BSFace stays null.
        if (BSFace == null) return;

        for (int i = 0; i < BSFace.sharedMesh.blendShapeCount; i++)
        {
            this.AddListViewItem(BSFace.sharedMesh.GetBlendShapeName(i), vrm);
        }
    }

    public void ClearBlendShapeList(GameObject vrm)
    {
        if (BSFace == null)
        {
            return;
        }
        // Removes one item per shape name of the current BSFace mesh.
        for (int i = 0; i < BSFace.sharedMesh.blendShapeCount; i++)
        {
            this.RemoveListViewItem(BSFace.sharedMesh.GetBlendShapeName(i));
        }
    }



    /// <summary>
    /// This overload stores the key so that the key-based RemoveListViewItem can match the item
    /// later.
    /// </summary>
    public void AddListViewItem(VRM.BlendShapeKey item, GameObject data)
    {
        GameObject objLeftList = ObjectListView.transform.Find("List").gameObject;

        GameObject prefab = (GameObject)Resources.Load(@"ListView Item");
        // The new item is parented under the "List" child and takes the prefab's own position.
        GameObject ins = Instantiate(prefab, prefab.transform.position, Quaternion.identity, objLeftList.transform);

        ins.name = "lstitem_" + item.ToString();
        ins.transform.Find("Text").GetComponent<Text>().text = item.Name;

        Info_ListView iLst = ins.GetComponent<Info_ListView>();

        iLst.ItemName = item.Name;
        iLst.RelatedObject = data;
        iLst.vrmBlendShapeKey = item;
        iLst.parentPanel = this.gameObject;
    }

    /// <summary>
    /// This overload leaves vrmBlendShapeKey unset, so its items can only be matched by ItemName.
    /// </summary>
    public void AddListViewItem(string item, GameObject data)
    {
        GameObject objLeftList = ObjectListView.transform.Find("List").gameObject;

        GameObject prefab = (GameObject)Resources.Load(@"ListView Item");
        GameObject ins = Instantiate(prefab, prefab.transform.position, Quaternion.identity, objLeftList.transform);

        ins.name = "lstitem_" + item;
        ins.transform.Find("Text").GetComponent<Text>().text = item;

        Info_ListView iLst = ins.GetComponent<Info_ListView>();

        iLst.ItemName = item;
        iLst.RelatedObject = data;
        iLst.parentPanel = this.gameObject;
    }

    public int RemoveListViewItem(VRM.BlendShapeKey relatedObject)
    {
        int iRet = -1;
        GameObject objLeftList = ObjectListView.transform.Find("List").gameObject;

        int iCount = objLeftList.transform.childCount;
        int iFound = -1;
        
        // Searches from the last child backwards, so the most recently added match is removed.
        // Only one item is removed per call, and the return value is its child index or -1.
        for (int i = iCount - 1; i >= 0; i--)
        {
            var lInfo = objLeftList.transform.GetChild(i).gameObject.GetComponent<Info_ListView>();
            // Keys are compared by their string form, not by reference.
            if (lInfo != null && lInfo.RelatedObject != null && lInfo.vrmBlendShapeKey.ToString() == relatedObject.ToString())
            {
                iFound = i;
                break;
            }
        }

        if (iFound != -1)
        {
            Destroy(objLeftList.transform.GetChild(iFound).gameObject);
            iRet = iFound;
        }

        return iRet;
    }

    public int RemoveListViewItem(string relatedObject)
    {
        int iRet = -1;
        GameObject objLeftList = ObjectListView.transform.Find("List").gameObject;

        int iCount = objLeftList.transform.childCount;
        int iFound = -1;

        for (int i = iCount - 1; i >= 0; i--)
        {
            var lInfo = objLeftList.transform.GetChild(i).gameObject.GetComponent<Info_ListView>();
            // Items whose RelatedObject is null are never matched.
            if (lInfo != null && lInfo.RelatedObject != null && lInfo.ItemName == relatedObject)
            {
                iFound = i;
                break;
            }
        }

        if (iFound != -1)
        {
            Destroy(objLeftList.transform.GetChild(iFound).gameObject);
            iRet = iFound;
        }

        return iRet;
    }

    public void ChangeSelectedState4Object(GameObject nextTarget)
    {
        // Reselecting the current item does nothing, and passing null only clears the highlight.
        if (SelectedListItem == nextTarget)
        {
            return;
        }

        if (SelectedListItem != null)
        {
            SelectedListItem.GetComponent<Image>().enabled = false;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.white;
        }

        SelectedListItem = null;

        if (nextTarget != null)
        {
            SelectedListItem = nextTarget;
            SelectedListItem.GetComponent<Image>().enabled = true;
            SelectedListItem.transform.Find("Text").GetComponent<Text>().color = Color.black;

            Info_ListView info4obj = nextTarget.GetComponent<Info_ListView>();

            float fRate = 0f; 
            // A name missing from the mesh gives -1, so the weight shown stays 0. BSFace must be
            // set before anything is selected.
            int iPhidx = BSFace.sharedMesh.GetBlendShapeIndex(info4obj.ItemName); 
            if (iPhidx >-1)
            {
                fRate = BSFace.GetBlendShapeWeight(iPhidx);
            }

            //update ui 

            var objOptText = GameObject.Find("bsp_opt_val");
            objOptText.GetComponent<Text>().text = fRate.ToString();

            var objSlider = GameObject.Find("bsp_slider");
            objSlider.GetComponent<Slider>().value = fRate; 

        }

    }

    public void EnableDefaultInteractable(bool defflag)
    {
    }


    public void SetupInputComponent()
    {
    }

}
