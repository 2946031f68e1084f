/*
 * Exposes the option panel's settings: whether textures are resized, the maximum texture size
 * parsed from the selected option text, and whether the IK camera is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Evt_optionPanel : MonoBehaviour
{
    public Toggle ResizeTexture;    // テクスチャ縮小の有無
    public Dropdown TextureSize;    // テクスチャ最大サイズ
    public Camera IKCamera;         // IKハンドル表示カメラ

    public bool IsResizeTexture()
    {
        return ResizeTexture.isOn;
    }

    public int GetTextureSize()
    {
        return int.Parse(TextureSize.options[TextureSize.value].text);
    }

    public void EnableIKCamera(bool state)
    {
        IKCamera.enabled = state;
    }
}
