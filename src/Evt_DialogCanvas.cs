using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal dialog. Mode 0 hides Cancel. Mode 1 shows it, and OK runs the stored callback.
/// </summary>
public class Evt_DialogCanvas : MonoBehaviour
{
    public GameObject PanelBG;
    public GameObject PanelDialogMain;
    public Text MessageBox;
    private Action CallbackEvt;

    /// <summary>
    /// OK button
    /// </summary>
    public GameObject OKBtn;
    /// <summary>
    /// Cancel button
    /// </summary>
    public GameObject CancelBtn;

    /// <summary>
    /// 1: confirm Ok/Cancel with callback
    /// </summary>
    int msgtype;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// button OnClick event
    /// </summary>
    public void okbtn_OnClick()
    {
        if (msgtype == 1)
        {
            // Set together with msgtype 1 in ConfirmMessage. It runs before the panels hide, so if
            // it throws, the dialog stays open.
            CallbackEvt();
        }
        PanelBG.SetActive(false);
        PanelDialogMain.SetActive(false);
    }

    /// <summary>
    /// button OnClick event
    /// </summary>
    public void canbtn_OnClick()
    {
        // Leaves CallbackEvt in place. The next ConfirmMessage replaces it.
        PanelBG.SetActive(false);
        PanelDialogMain.SetActive(false);
    }

    /// <summary>
    /// change dialog mode to ok/cancel
    /// </summary>
    /// <param name="type">0: normal message only, 1: ok/cancel alerm</param>
    private void ChangeDialogMode(int type)
    {
        if (type == 0)
        {
            CancelBtn.SetActive(false);
        }
        else if (type == 1)
        {
            CancelBtn.SetActive(true);
        }
        else if (type == 2)
        {
            CancelBtn.SetActive(true);
        }

        PanelBG.SetActive(true);
        PanelDialogMain.SetActive(true);
    }

    /// <summary>
    /// Show Modal
    /// </summary>
    public void ShowModal()
    {
        // Keeps whatever text MessageBox already holds.
        msgtype = 0;
        ChangeDialogMode(msgtype);
    }

    /// <summary>
    /// Show Message
    /// </summary>
    /// <param name="msg">message</param>
    public void ShowMessge(string msg)
    {
        msgtype = 0;
        MessageBox.text = msg;
        ChangeDialogMode(msgtype);
    }

    /// <summary>
    /// for ok/cancel alerm
    /// </summary>
    /// <param name="msg">message</param>
    /// <param name="act">call back Event with ok</param>
    public void ConfirmMessage(string msg, Action act)
    {
        msgtype = 1;
        MessageBox.text = msg;
        CallbackEvt = act;
        ChangeDialogMode(msgtype);
    }
}
