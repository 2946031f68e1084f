/*
 * A handle object that copies its own position and rotation onto a linked object whenever it
 * moves, and echoes the new values into six property input fields. Start snapshots the current
 * pose as the default, turns both copy flags on, clears the bone and equip state, and finds the
 * fields by their GameObject names. Update compares the pose with the last one pushed and acts
 * only on a change. SaveDefaultTransform and LoadDefaultTransform store and restore that snapshot,
 * each for position, rotation or both.
 */
using UnityEngine;
using UnityEngine.UI;
using VRM;

using RalleLin;

public class DummyIK : MonoBehaviour
{
    // IK可否判定
    protected bool IKUsePosition = false;
    /// <summary>
    /// Both flags stay false until Start turns them on; Update checks them to decide whether
    /// position, rotation or both go to relatedAvatar.
    /// </summary>
    protected bool IKUseRotation = false;

    /// <summary>
    /// リンク先のパーツ
    /// </summary>
    public GameObject relatedAvatar;

    /// <summary>
    /// リンク先のアバター
    /// </summary>
    public GameObject equippedAvatar;

    /// <summary>
    /// 装着状態を表すフラグ
    /// </summary>
    public bool isEquipping;

    /// <summary>
    /// ボーン
    /// </summary>
    public HumanBodyBones bone = HumanBodyBones.LastBone;


    /// <summary>
    /// アバターパーツ情報
    /// </summary>
    public OtherObjectInformation objectInfo;

    /// <summary>
    /// 直前に反映したIK参照位置
    /// </summary>
    Vector3 oldikposition;

    /// <summary>
    /// 直前に反映したIK参照角度
    /// </summary>
    Quaternion oldikrotation;

    public string relatedAvatarPath = "";
    public string relatedAvatarVersion = "";

    /// <summary>
    /// 初期位置 
    /// </summary>
    protected Vector3 defaultPosition;

    /// <summary>
    /// 初期回転
    /// </summary>
    protected Quaternion defaultRotation;

    // フィールド情報
    public InputField posx;
    public InputField posy;
    public InputField posz;
    public InputField rotx;
    public InputField roty;
    public InputField rotz;

    private void Awake()
    {
        // Awake runs before any Start, so other components can read objectInfo in their own Start
        // without finding it null.
        objectInfo = new OtherObjectInformation();
    }

    void Start()
    {

        // デフォルトの姿勢をセーブ
        SaveDefaultTransform(true, true);
        isEquipping = false;
        bone = HumanBodyBones.LastBone;

        IKUsePosition = true;
        IKUseRotation = true;

        // フィールドのインスタンス確保
        posx = GameObject.Find("pt_obj_posx").GetComponent<InputField>();
        posy = GameObject.Find("pt_obj_posy").GetComponent<InputField>();
        posz = GameObject.Find("pt_obj_posz").GetComponent<InputField>();
        rotx = GameObject.Find("pt_obj_rotx").GetComponent<InputField>();
        roty = GameObject.Find("pt_obj_roty").GetComponent<InputField>();
        rotz = GameObject.Find("pt_obj_rotz").GetComponent<InputField>();

        // このころはまだパーツがアタッチされていないのでok
    }

    void Update()
    {
        // Until relatedAvatar is assigned, moving the handle changes nothing and the fields are
        // not written.
        if (relatedAvatar != null)
        {
            // 位置または角度が変わった場合、リンク先のアバターパーツに反映する
            if (transform.position != oldikposition || transform.rotation != oldikrotation)
            {
                if (IKUsePosition)
                {
                    relatedAvatar.transform.position = transform.position;
                }
                if (IKUseRotation)
                {
                    relatedAvatar.transform.rotation = transform.rotation;
                }

                // プロパティ欄に値を反映
                posx.text = transform.position.x.ToString();
                posy.text = transform.position.y.ToString();
                posz.text = transform.position.z.ToString();
                // eulerAngles reports degrees in the 0–360 range, so a tilt of -10 degrees shows
                // as 350.
                rotx.text = transform.rotation.eulerAngles.x.ToString();
                roty.text = transform.rotation.eulerAngles.y.ToString();
                rotz.text = transform.rotation.eulerAngles.z.ToString();

                // The cache is taken from the handle, so moving relatedAvatar directly is never
                // noticed or echoed here.
                oldikposition = transform.position;
                oldikrotation = transform.rotation;
            }
        }


        return;
    }

    /// <summary>
    /// 現在の位置を初期位置としてセーブする
    /// </summary>
    /// <param name="ispos">位置の初期化フラグ</param>
    /// <param name="isrotate">角度の初期化フラグ</param>
    public void SaveDefaultTransform(bool ispos, bool isrotate)
    {
        if (ispos)
        {
            defaultPosition = transform.position;
        }
        if (isrotate)
        {
            defaultRotation = transform.rotation;
        }
    }

    /// <summary>
    /// 初期位置を読み込んで初期化する
    /// </summary>
    /// <param name="ispos">位置の初期化フラグ</param>
    /// <param name="isrotate">角度の初期化フラグ</param>
    public void LoadDefaultTransform(bool ispos, bool isrotate)
    {
        if (ispos)
        {
            transform.position = defaultPosition;
        }
        if (isrotate)
        {
            transform.rotation = defaultRotation;
        }
    }
}
