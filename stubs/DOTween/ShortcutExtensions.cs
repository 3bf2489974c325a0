// Stand-in for the tween library's ShortcutExtensions (DG.Tweening): tweens on engine objects, which take their end value at once.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = target.alpha;
            // The duration is ignored here, unlike DOTween, which moves the value from start to
            // end over that many seconds; the captured start is put back only by a finite yoyo
            // SetLoops with an even count.
            return new Tweener(target, () => target.alpha = start, () => target.alpha = endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return new Tweener(target, () => target.localScale = start, () => target.localScale = endValue);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float start = target.localScale.y;
            return new Tweener(target, () => SetScaleY(target, start), () => SetScaleY(target, endValue));
        }

        /// <summary>
        /// The snapping flag is ignored here, unlike DOTween, where true rounds the tweened values
        /// to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = target.position;
            return new Tweener(target, () => target.position = start, () => target.position = endValue);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = target.localPosition;
            return new Tweener(target, () => target.localPosition = start, () => target.localPosition = endValue);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = target.localPosition.x;
            return new Tweener(target, () => SetLocalX(target, start), () => SetLocalX(target, endValue));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = target.localPosition.y;
            return new Tweener(target, () => SetLocalY(target, start), () => SetLocalY(target, endValue));
        }

        /// <summary>A punch springs back to where it started, so the scale ends unchanged.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new Tweener(target, null, null);
        }

        /// <summary>Kills the endless tweens on the target (the others have already finished).</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return Tween.KillByTarget(target, complete);
        }

        private static void SetScaleY(Transform target, float y)
        {
            Vector3 scale = target.localScale;
            scale.y = y;
            target.localScale = scale;
        }

        private static void SetLocalX(Transform target, float x)
        {
            Vector3 position = target.localPosition;
            position.x = x;
            target.localPosition = position;
        }

        private static void SetLocalY(Transform target, float y)
        {
            Vector3 position = target.localPosition;
            position.y = y;
            target.localPosition = position;
        }
    }
}
