// Stand-in for DOTween (DG.Tweening): tweens that run over frames, driven by Host.OnFrame with Time.deltaTime; only the members the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// The enum holds only four eases, and their numbers differ from DOTween's, whose Ease enum
    /// begins with Unset, so Linear is 1 there and 0 here.
    /// </summary>
    public enum Ease { Linear, OutQuad, InBack, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delayLeft, elapsed;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal bool autoKill = true, playing = true, backwards, started;

        // DOTween's ease formulas on a 0..1 fraction (back overshoot 1.70158).
        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return -t * (t - 2);
            }
        }

        internal abstract void Apply(float easedFraction);
        internal abstract void Startup();

        internal void PlayForward() { backwards = false; playing = elapsed < duration || !started; }
        internal void PlayBackwards() { backwards = true; playing = started && elapsed > 0; }

        // One frame; false when the tween is finished with (killed).
        internal bool Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) return false; // safe mode: target destroyed
            if (!playing) return true;
            if (!backwards && delayLeft > 0)
            {
                delayLeft -= dt;
                if (delayLeft > 0) return true;
                dt = -delayLeft; delayLeft = 0;
            }
            if (!started) { started = true; Startup(); }
            elapsed = Mathf.Clamp(elapsed + (backwards ? -dt : dt), 0, duration);
            Apply(Evaluate(ease, duration <= 0 ? (backwards ? 0 : 1) : elapsed / duration));
            if (backwards ? elapsed <= 0 : elapsed >= duration)
            {
                playing = false;
                if (!backwards && autoKill) return false;
            }
            return true;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<Action<float>> setup; // reads the start value, returns the setter for an eased fraction
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target; this.duration = duration; this.setup = setup;
            TweenManager.Add(this);
        }

        internal override void Startup() => apply = setup();
        internal override void Apply(float f) => apply(f);

        internal static float Lerp(float a, float b, float f) => a + (b - a) * f;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float f) => new Vector3(Lerp(a.x, b.x, f), Lerp(a.y, b.y, f), Lerp(a.z, b.z, f));
    }

    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked) { Host.OnFrame += Update; Host.OnReset += tweens.Clear; hooked = true; }
            tweens.Add(t);
        }

        internal static void ForTarget(object target, Action<Tween> action)
        {
            foreach (var t in tweens.ToArray()) if (Equals(t.target, target)) action(t);
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
                if (!t.Step(dt)) tweens.Remove(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delayLeft = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.localPosition.x;
                return f => { var p = target.localPosition; p.x = Tweener.Lerp(from, endValue, f); target.localPosition = p; };
            });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.localPosition.y;
                return f => { var p = target.localPosition; p.y = Tweener.Lerp(from, endValue, f); target.localPosition = p; };
            });

        // DOTween's UI module: fades the Image's colour alpha.
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return f => { var c = target.color; c.a = Tweener.Lerp(from, endValue, f); target.color = c; };
            });
    }
}
