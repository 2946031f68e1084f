/*
 * Drives the model panel: thumbnail settings and the VRM info button. The thumbnail colour type
 * and RGB values switch the thumbnail camera between skybox and a solid colour. The info button
 * fills the info dialog from the manager's loaded model and opens it.
 */
using UnityEngine;
using UnityEngine.UI;
using RalleLin;

public class Evt_modelPanel : MonoBehaviour
{
    public VModelManager VMMan;
    public Evt_vrminfoDialog VrmInfoDialog;
    public Camera ThumbnailCamera;  // サムネイル撮影カメラ

    // サムネイル背景色の入力可否
    public void ChangeStateThumbnailColorInput(bool state)
    {
        // GameObject.Find sees only active objects, so a missing or inactive field makes this
        // throw NullReferenceException.
        GameObject.Find("model_col_thumb_col_r").GetComponent<InputField>().interactable = state;
        GameObject.Find("model_col_thumb_col_g").GetComponent<InputField>().interactable = state;
        GameObject.Find("model_col_thumb_col_b").GetComponent<InputField>().interactable = state;
    }

    // 0: Skybox, 1: 単色
    public void SetThumbnailSkyType(int type)
    {
        ThumbnailCamera.clearFlags = (type == 1 ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox);
    }

    public void SetThumbnailColor(Color col)
    {
        ThumbnailCamera.backgroundColor = col;
    }

    // VRM情報ダイアログを開く
    public void BtnVrmInfo_OnClick()
    {
        // With no model loaded, the click does nothing.
        if (VMMan.LoadedVRM == null)
        {
            return;
        }
        VrmInfoDialog.SetVRM(VMMan.LoadedVRM);
        VrmInfoDialog.ShowDialog(true);
    }
}
