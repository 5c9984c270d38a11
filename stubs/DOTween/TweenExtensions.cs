// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening; a library; not the real DOTween code).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        // loops: -1 is infinite (such a tween never completes).
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        // Kill() stops where it is without OnComplete; Kill(true) first jumps to the end and fires OnComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null) return;
            if (complete) t.Finish();
            t.End();
        }

        public static void Complete(this Tween t) => t?.Finish();
    }
}
