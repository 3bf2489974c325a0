// Stand-in for the tween library's TweenSettingsExtensions (DG.Tweening): chained settings and callbacks of a tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>No effect: the tween has already reached its end value.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        /// <summary>No effect: the tween has already reached its end value.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            return t;
        }

        /// <summary>Sets the object by which the tween is found and killed.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.Target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.ApplyLoops(loops, LoopType.Restart);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.ApplyLoops(loops, loopType);
            return t;
        }

        /// <summary>Runs at once when the tween has already completed.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.AddOnComplete(action);
            return t;
        }

        /// <summary>Runs at once when the tween has already been killed.</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.AddOnKill(action);
            return t;
        }

        /// <summary>Runs at once: every tween starts when it is created.</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            action?.Invoke();
            return t;
        }

        /// <summary>Runs once at once, for the single update that set the end value.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            action?.Invoke();
            return t;
        }
    }
}
