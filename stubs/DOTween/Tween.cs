// Stand-in for DOTween's core (DG.Tweening: Tween, Tweener, DOTween, enums, delegates; a library; not the real DOTween code).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    // Imported by the game, nothing of it used.
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This holds only some of DOTween's eases and in another order, so the integer values differ
    /// from DOTween's, where Unset is 0 and Linear is 1.
    /// </summary>
    public enum Ease { Linear, InCubic, OutCubic, InOutCubic, OutQuad, OutQuart, OutQuint, OutSine, InOutSine, InCirc, OutCirc, InOutCirc, OutBack, InOutBack, OutElastic, OutBounce }
    /// <summary>
    /// DOTween's LoopType also has Restart, its first value and the default for SetLoops; this stub
    /// has no Restart.
    /// </summary>
    public enum LoopType { Yoyo, Incremental }
    public enum RotateMode { Fast, LocalAxisAdd }
    public enum PathType { CatmullRom }
    public enum PathMode { Ignore }
    public enum LogBehaviour { Default }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    // A tween: waits its delay, reads its start values, then moves its value over duration x loops on the game clock.
    public class Tween
    {
        static readonly List<Tween> running = new List<Tween>();

        UnityEngine.Object target;   // the tween dies silently once this is destroyed
        bool hasTarget, started;
        Func<Action<float>> begin;   // reads the start values, returns the setter for progress x (1 = end value)
        Action<float> apply;
        double elapsed;
        internal bool active = true;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete, onUpdate, onKill;

        internal static Tweener Make(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            var t = new Tweener { target = target, hasTarget = !ReferenceEquals(target, null), duration = duration, begin = begin };
            running.Add(t);
            EngineLoop.AfterUpdate -= Tick;   // once only, and again after a loop reset
            EngineLoop.AfterUpdate += Tick;
            return t;
        }

        static void Tick()
        {
            foreach (var t in running.ToArray())
            {
                try { t.Advance(Time.deltaTime); }
                catch (Exception e) { Debug.LogError(e); t.Die(); }   // DOTween's safe mode
            }
        }

        void Advance(float dt)
        {
            if (!active) return;
            if (hasTarget && target == null) { Die(); return; }
            elapsed += dt;
            if (elapsed < delay) return;
            Start();
            float time = (float)(elapsed - delay);
            if (loops >= 0 && elapsed - delay >= duration * loops - 1e-5) { Finish(); return; }
            int loop = duration > 0 ? (int)(time / duration) : 0;
            Set(loop, duration > 0 ? time / duration - loop : 1f);
            onUpdate?.Invoke();
        }

        void Start()
        {
            if (started) return;
            started = true;
            apply = begin();
        }

        void Set(int loop, float f)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            float x = Evaluate(ease, f);
            apply(loopType == LoopType.Incremental ? loop + x : x);
        }

        // Jumps to the end value, then OnUpdate, OnComplete, and the kill (tweens are auto-killed when complete).
        internal void Finish()
        {
            if (!active || loops < 0) return;
            Start();
            Set(loops - 1, 1f);
            onUpdate?.Invoke();
            onComplete?.Invoke();
            End();
        }

        internal void End()
        {
            if (!active) return;
            Die();
            onKill?.Invoke();
        }

        void Die()
        {
            active = false;
            running.Remove(this);
        }

        internal static int KillTarget(UnityEngine.Object target, bool complete)
        {
            int n = 0;
            foreach (var t in running.ToArray())
            {
                if (!ReferenceEquals(t.target, target)) continue;
                if (complete) t.Finish();
                t.End();
                n++;
            }
            return n;
        }

        static float Evaluate(Ease e, float f)
        {
            const float s = 1.70158f, s2 = s * 1.525f;
            switch (e)
            {
                case Ease.InCubic: return f * f * f;
                case Ease.OutCubic: return Out(f, 3);
                case Ease.InOutCubic: return InOut(f, 3);
                case Ease.OutQuad: return Out(f, 2);
                case Ease.OutQuart: return Out(f, 4);
                case Ease.OutQuint: return Out(f, 5);
                case Ease.OutSine: return (float)Math.Sin(f * Math.PI / 2);
                case Ease.InOutSine: return (float)(1 - Math.Cos(f * Math.PI)) / 2;
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - f * f);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (f - 1) * (f - 1));
                case Ease.InOutCirc: return f < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * f * f)) / 2 : (1 + (float)Math.Sqrt(1 - (2 * f - 2) * (2 * f - 2))) / 2;
                case Ease.OutBack: return 1 + (s + 1) * (f - 1) * (f - 1) * (f - 1) + s * (f - 1) * (f - 1);
                case Ease.InOutBack: return f < 0.5f ? 2 * f * 2 * f * ((s2 + 1) * 2 * f - s2) / 2 : ((2 * f - 2) * (2 * f - 2) * ((s2 + 1) * (2 * f - 2) + s2) + 2) / 2;
                case Ease.OutElastic: return f <= 0 || f >= 1 ? f : (float)(Math.Pow(2, -10 * f) * Math.Sin((10 * f - 0.75) * 2 * Math.PI / 3) + 1);
                case Ease.OutBounce:
                    if (f < 1 / 2.75f) return 7.5625f * f * f;
                    if (f < 2 / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
                    if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
                    f -= 2.625f / 2.75f; return 7.5625f * f * f + 0.984375f;
                default: return f;
            }
        }

        static float Out(float f, int p) => 1 - (float)Math.Pow(1 - f, p);
        static float InOut(float f, int p) => f < 0.5f ? (float)Math.Pow(2 * f, p) / 2 : 1 - (float)Math.Pow(2 - 2 * f, p) / 2;
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        sealed class Settings : IDOTweenInit
        {
            /// <summary>
            /// Both capacities are ignored here and the same object is returned, while DOTween's
            /// SetCapacity resizes its tween pools.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this;
        }

        /// <summary>
        /// All three arguments are ignored and nothing is configured, while DOTween's Init applies
        /// the recycling, safe-mode and logging settings it is given.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) => new Settings();

        // A virtual tween: calls the setter with values from startValue to endValue (the setter's owner counts as its target).
        public static Tweener To(Core.DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Tween.Make(setter.Target as UnityEngine.Object, duration, () => x => setter(startValue + (endValue - startValue) * x));
    }
}
