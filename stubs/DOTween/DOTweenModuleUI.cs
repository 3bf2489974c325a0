// Stand-in for the tween library's UI module (DG.Tweening): tweens on UI graphics and rect transforms, which take their end value at once.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = target.color.a;
            return new Tweener(target, () => SetAlpha(target, start), () => SetAlpha(target, endValue));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = target.anchoredPosition;
            return new Tweener(target, () => target.anchoredPosition = start, () => target.anchoredPosition = endValue);
        }

        private static void SetAlpha(Graphic target, float alpha)
        {
            Color color = target.color;
            color.a = alpha;
            target.color = color;
        }
    }
}
