// Stand-in for DOTween (not the real library): a tween ends at once at its end value (no time passes in the host).
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins.Options { public struct VectorOptions { } }

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> { }
}

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            target.localScale = endValue;
            return new TweenerCore<Vector3, Vector3, VectorOptions>();
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            if (snapping) endValue = new Vector2(Mathf.Round(endValue.x), Mathf.Round(endValue.y));
            target.anchoredPosition = endValue;
            return new TweenerCore<Vector2, Vector2, VectorOptions>();
        }
    }
}
