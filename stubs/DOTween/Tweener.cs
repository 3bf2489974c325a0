// Stand-in for the tween library's Tweener (DG.Tweening): a tween of one value, set to its end value when created.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        private readonly Action _applyStart;
        private readonly Action _applyEnd;

        internal Tweener(object target, Action applyStart, Action applyEnd) : base(target)
        {
            _applyStart = applyStart;
            _applyEnd = applyEnd;
            Finish();
        }

        protected override void ApplyEnd()
        {
            _applyEnd?.Invoke();
        }

        protected override void ApplyStart()
        {
            _applyStart?.Invoke();
        }
    }
}
