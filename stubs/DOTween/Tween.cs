// Stand-in for the tween library's Tween (DG.Tweening): a tween jumps to its end value at once, runs its callbacks and completes.
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // Only endless (infinitely looping) tweens stay alive, so only they can be found again by target.
        private static readonly List<Tween> ActiveTweens = new List<Tween>();

        private TweenCallback _onComplete;
        private TweenCallback _onKill;

        protected Tween(object target)
        {
            Target = target;
        }

        internal object Target { get; set; }

        internal bool IsComplete { get; private set; }

        internal bool IsKilled { get; private set; }

        /// <summary>Applies the end state, then completes and kills the tween.</summary>
        protected void Finish()
        {
            ApplyEnd();
            IsComplete = true;
            IsKilled = true;
        }

        protected virtual void ApplyEnd()
        {
        }

        protected virtual void ApplyStart()
        {
        }

        /// <summary>True only for endless tweens that have not been killed.</summary>
        public bool IsPlaying() => !IsKilled && !IsComplete;

        /// <summary>Stops the tween; with complete it first jumps to the end and runs OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (IsKilled)
            {
                return;
            }

            if (complete && !IsComplete)
            {
                ApplyEnd();
                IsComplete = true;
                _onComplete?.Invoke();
            }

            IsKilled = true;
            ActiveTweens.Remove(this);
            _onKill?.Invoke();
        }

        internal void AddOnComplete(TweenCallback action)
        {
            if (IsComplete)
            {
                action?.Invoke();
            }
            else
            {
                _onComplete += action;
            }
        }

        internal void AddOnKill(TweenCallback action)
        {
            if (IsKilled)
            {
                action?.Invoke();
            }
            else
            {
                _onKill += action;
            }
        }

        /// <summary>
        /// Endless loops (-1) keep the tween alive at its end value until it is killed; a finite
        /// yoyo with an even loop count ends back at the start value.
        /// </summary>
        internal void ApplyLoops(int loops, LoopType loopType)
        {
            if (IsKilled && !IsComplete)
            {
                return;
            }

            if (loops < 0)
            {
                IsComplete = false;
                IsKilled = false;
                if (!ActiveTweens.Contains(this))
                {
                    ActiveTweens.Add(this);
                }
            }
            else if (loopType == LoopType.Yoyo && loops % 2 == 0 && loops > 0)
            {
                ApplyStart();
            }
        }

        internal static int KillByTarget(object target, bool complete)
        {
            List<Tween> matches = ActiveTweens.FindAll(t => ReferenceEquals(t.Target, target));
            foreach (Tween tween in matches)
            {
                tween.Kill(complete);
            }

            return matches.Count;
        }
    }
}
