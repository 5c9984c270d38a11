// Stand-in for DOTween's shortcut extensions (DG.Tweening: Transform/RectTransform, plus the Sprite, UI and DOTween Pro TextMesh Pro modules; a library; not the real DOTween code).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    // Each shortcut reads its start value when the tween starts (after its delay). Snapping is ignored.
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () => { var s = t.position; return x => t.position = Vector3.LerpUnclamped(s, endValue, x); });

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () => { var s = t.position.x; return x => { var p = t.position; t.position = new Vector3(s + (endValue - s) * x, p.y, p.z); }; });

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () => { var s = t.localPosition; return x => t.localPosition = Vector3.LerpUnclamped(s, endValue, x); });

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () => { var s = t.localPosition.x; return x => { var p = t.localPosition; t.localPosition = new Vector3(s + (endValue - s) * x, p.y, p.z); }; });

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () => { var s = t.localPosition.y; return x => { var p = t.localPosition; t.localPosition = new Vector3(p.x, s + (endValue - s) * x, p.z); }; });

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Tween.Make(t, duration, () => { var s = t.localScale; return x => t.localScale = Vector3.LerpUnclamped(s, endValue, x); });

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            Tween.Make(t, duration, () => { var s = t.localScale.x; return x => { var v = t.localScale; t.localScale = new Vector3(s + (endValue - s) * x, v.y, v.z); }; });

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            Tween.Make(t, duration, () => { var s = t.localScale.y; return x => { var v = t.localScale; t.localScale = new Vector3(v.x, s + (endValue - s) * x, v.z); }; });

        // Fast: world rotation to the given Euler angles the short way round; LocalAxisAdd: adds the angles to the local rotation.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Tween.Make(t, duration, () =>
            {
                // Every mode other than LocalAxisAdd, FastBeyond360 among them, takes the short
                // way here; DOTween lets FastBeyond360 turn past 360 degrees and WorldAxisAdd add
                // on world axes.
                if (mode == RotateMode.LocalAxisAdd)
                {
                    var l = t.localRotation.eulerAngles;
                    return x => t.localRotation = Quaternion.Euler(l + endValue * x);
                }
                var s = t.rotation.eulerAngles;
                var e = s + ShortWay(s, endValue);
                return x => t.rotation = Quaternion.Euler(Vector3.LerpUnclamped(s, e, x));
            });

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration) =>
            Tween.Make(t, duration, () =>
            {
                var s = t.localRotation.eulerAngles;
                var e = s + ShortWay(s, endValue.eulerAngles);
                return x => t.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(s, e, x));
            });

        // A fading wobble around the start position, back at the start when done.
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut) =>
            Tween.Make(t, duration, () =>
            {
                var s = t.position;
                return x =>
                {
                    // randomness is ignored, so the wobble is a fixed sine pattern, the same on
                    // every run, unlike DOTween, which shakes in random directions.
                    float k = fadeOut ? 1 - x : 1, a = (float)Math.PI * vibrato * x;
                    t.position = s + new Vector3(strength.x * (float)Math.Sin(a), strength.y * (float)Math.Sin(2 * a), strength.z * (float)Math.Sin(a)) * k;
                };
            }).SetEase(Ease.Linear);

        // Moves from the start position through the points in straight lines, an equal share of the time each.
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution) =>
            Tween.Make(t, duration, () =>
            {
                var s = t.position;
                return x =>
                {
                    // pathType, pathMode and resolution are ignored here, so even a CatmullRom
                    // path runs in straight lines, unlike DOTween, which curves it through the
                    // points.
                    if (path.Length == 0) return;
                    float u = Math.Max(0f, Math.Min(1f, x)) * path.Length;
                    int i = Math.Min((int)u, path.Length - 1);
                    t.position = Vector3.LerpUnclamped(i == 0 ? s : path[i - 1], path[i], u - i);
                };
            });

        public static int DOKill(this Component target, bool complete) => Tween.KillTarget(target, complete);

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            Tween.Make(t, duration, () =>
            {
                var s = t.sizeDelta;
                return x => t.sizeDelta = new Vector2(s.x + (endValue.x - s.x) * x, s.y + (endValue.y - s.y) * x);
            });

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            Fade(r, () => r.color, c => r.color = c, endValue, duration);

        public static Tweener DOFade(this Image image, float endValue, float duration) =>
            Fade(image, () => image.color, c => image.color = c, endValue, duration);

        public static Tweener DOFade(this TMP_Text text, float endValue, float duration) =>
            Fade(text, () => text.color, c => text.color = c, endValue, duration);

        static Tweener Fade(UnityEngine.Object target, Func<Color> get, Action<Color> set, float endValue, float duration) =>
            Tween.Make(target, duration, () =>
            {
                float s = get().a;
                return x => { var c = get(); c.a = s + (endValue - s) * x; set(c); };
            });

        static Vector3 ShortWay(Vector3 from, Vector3 to) =>
            new Vector3(Wrap(to.x - from.x), Wrap(to.y - from.y), Wrap(to.z - from.z));

        static float Wrap(float angle) => ((angle % 360f) + 540f) % 360f - 180f;
    }
}
