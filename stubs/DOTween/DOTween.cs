// Stand-in for the DOTween plug-in (DG.Tweening): the scripts' tweens, run on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these seven eases exist in this stub; DOTween's Ease enum has many more, such as InQuad
    /// or OutBounce.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutSine, InOutCubic, OutElastic, InOutElastic, OutFlash }

    public static class DOTween
    {
        /// <summary>
        /// Nothing in this stub reads this flag; in DOTween it makes tweens whose target is
        /// destroyed end quietly instead of raising errors.
        /// </summary>
        public static bool useSafeMode = true;
        internal static readonly List<Tween> Active = new();
    }

    public class Tween
    {
        internal readonly Component target;
        internal float duration, delay;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        readonly Func<Action<float>> _begin; // captures the start values, gives the setter for eased time
        Action<float> _apply;
        float _elapsed;
        bool _done;
        readonly int _frame = Time.frameCount;

        internal Tween(Component target, float duration, Func<Action<float>> begin)
        {
            this.target = target; this.duration = duration; _begin = begin;
            DOTween.Active.Add(this);
            StandIns.FrameLoop.Add(false, Step);
        }

        // Counts from the frame after the tween was made; starts after its delay.
        bool Step()
        {
            if (_done) return false;
            if (target == null) { Finish(false); return false; } // the target was destroyed
            if (Time.frameCount == _frame) return true;
            _elapsed += Time.deltaTime;
            if (_elapsed < delay) return true;
            float t = duration <= 0 ? 1 : Mathf.Clamp01((_elapsed - delay) / duration);
            (_apply ??= _begin())(Eval(ease, t));
            if (t >= 1) Finish(true);
            return !_done;
        }

        internal void Kill(bool complete)
        {
            if (_done) return;
            if (complete && target != null) (_apply ??= _begin())(1f);
            Finish(complete && target != null);
        }

        void Finish(bool complete)
        {
            _done = true;
            DOTween.Active.Remove(this);
            if (complete) onComplete?.Invoke();
        }

        static float Eval(Ease e, float t)
        {
            const float Pi = Mathf.PI;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return Mathf.Sin(t * Pi / 2);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.OutElastic: return t <= 0 || t >= 1 ? t : Mathf.Pow(2, -10 * t) * Mathf.Sin((t - 0.075f) * 2 * Pi / 0.3f) + 1;
                case Ease.InOutElastic:
                    if (t <= 0 || t >= 1) return t;
                    float u = 2 * t - 1, w = Mathf.Sin((u - 0.1125f) * 2 * Pi / 0.45f);
                    return u < 0 ? -0.5f * Mathf.Pow(2, 10 * u) * w : 0.5f * Mathf.Pow(2, -10 * u) * w + 1;
                case Ease.OutFlash: // flashes to the end value and back, settling on it
                    return t >= 1 ? 1 : Mathf.Abs(Mathf.Sin(t * 2.5f * Pi)) * (1 - t) + t;
                default: return -t * (t - 2); // OutQuad, DOTween's default
            }
        }
    }

    public sealed class Tweener : Tween
    {
        internal Tweener(Component target, float duration, Func<Action<float>> begin) : base(target, duration, begin) { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
    }

    public static class ShortcutExtensions
    {
        static Tweener To(Component target, float duration, Func<Action<float>> begin) => new Tweener(target, duration, begin);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => { var a = target.localScale; return t => target.localScale = Vector3.LerpUnclamped(a, endValue, t); });

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            To(target, duration, () => { var a = target.localScale.x; return t => { var s = target.localScale; s.x = Mathf.LerpUnclamped(a, endValue, t); target.localScale = s; }; });

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            To(target, duration, () => { var a = target.position.y; return t => { var p = target.position; p.y = Snap(Mathf.LerpUnclamped(a, endValue, t), snapping); target.position = p; }; });

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            To(target, duration, () => { var a = target.localPosition.x; return t => { var p = target.localPosition; p.x = Snap(Mathf.LerpUnclamped(a, endValue, t), snapping); target.localPosition = p; }; });

        // Swings towards start + punch and back, decaying, ending where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            To(target, duration, () =>
            {
                var a = target.localScale;
                return t => { float s = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI); target.localScale = a + punch * (s * (s < 0 ? elasticity : 1) * (1 - t)); };
            }).SetEase(Ease.Linear);

        // Random offsets of fading strength around the start, ending where it started.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10) =>
            To(target, duration, () =>
            {
                var a = target.localPosition; var rnd = new System.Random(); int step = -1; Vector3 off = Vector3.zero;
                return t =>
                {
                    int k = (int)(t * Mathf.Max(1, vibrato * duration));
                    if (k != step) { step = k; off = new Vector3((float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1); }
                    target.localPosition = t >= 1 ? a : a + off * (strength * (1 - t));
                };
            }).SetEase(Ease.Linear);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            To(target, duration, () => { var a = target.color.a; return t => { var c = target.color; c.a = Mathf.LerpUnclamped(a, endValue, t); target.color = c; }; });

        // Kills the tweens on this target, completing them when asked; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            var list = DOTween.Active.FindAll(tw => ReferenceEquals(tw.target, target));
            foreach (var tw in list) tw.Kill(complete);
            return list.Count;
        }

        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
    }
}
