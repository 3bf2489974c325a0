// Stand-in for the tween library's DOTween (DG.Tweening): creates generic tweens and sequences.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = getter();
            return new Tweener(null, () => setter(start), () => setter(endValue));
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }
}
