// Stand-in for DOTween: a tween engine driven by the engine stand-in's frames. Tweens capture their
// start value when they start (after any delay), run on scaled time unless SetUpdate(true), ease,
// loop (count or -1, restart or yoyo) and die with their target.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutBack, OutExpo }
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// DOTween also has other rotate modes, such as FastBeyond360 and the axis-add modes; only Fast
    /// exists here, and DOLocalRotate never reads its mode argument.
    /// </summary>
    public enum RotateMode { Fast }

    public abstract class Tween
    {
        internal Func<Action<float>> Setup;
        internal Action<float> Apply;
        internal UnityEngine.Object Target;
        internal bool HasTarget;
        internal float Delay, Duration, Elapsed;
        internal Ease EaseType = Ease.OutQuad;
        internal int Loops = 1, DoneLoops;
        internal LoopType LoopKind;
        internal bool Unscaled, Started, Killed;
        internal TweenCallback StartCallback, CompleteCallback;

        public bool IsActive() { return !Killed; }

        internal void Update(float dt, float unscaledDt)
        {
            if (Killed) return;
            if (HasTarget && Target == null) { Killed = true; return; }
            float d = Unscaled ? unscaledDt : dt;
            if (Delay > 0f)
            {
                Delay -= d;
                if (Delay > 0f) return;
                d = -Delay;
                Delay = 0f;
            }
            if (!Started)
            {
                Started = true;
                Apply = Setup();
                StartCallback?.Invoke();
            }
            Elapsed += d;
            while (Elapsed >= Duration)
            {
                DoneLoops++;
                if (Loops >= 0 && DoneLoops >= Loops) { Complete(); return; }
                Elapsed = Duration > 0f ? Elapsed - Duration : 0f;
                if (Duration <= 0f) break;
            }
            Apply(Eased(Duration > 0f ? Elapsed / Duration : 1f, DoneLoops));
        }

        float Eased(float t, int loop)
        {
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            return Evaluate(EaseType, t);
        }

        internal void Complete()
        {
            if (Killed) return;
            if (!Started) { Started = true; Apply = Setup(); StartCallback?.Invoke(); }
            Apply(Eased(1f, Math.Max(0, DoneLoops - 1)));
            Killed = true;
            CompleteCallback?.Invoke();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2 * t + 2, 2) / 2f;
                case Ease.OutBack:
                    const float c1 = 1.70158f, c3 = c1 + 1f;
                    return 1f + c3 * (float)Math.Pow(t - 1, 3) + c1 * (float)Math.Pow(t - 1, 2);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.Updating += (dt, udt) =>
            {
                foreach (var t in _tweens.ToList())
                {
                    try { t.Update(dt, udt); }
                    catch (Exception e) { t.Killed = true; EngineLoop.Errors.Add(e); Debug.LogException(e); }
                }
                _tweens.RemoveAll(t => t.Killed);
            };
            EngineLoop.Resetting += () => _tweens.Clear();
        }

        internal static Tweener Add(UnityEngine.Object target, float duration, Func<Action<float>> setup)
        {
            var t = new Tweener { Target = target, HasTarget = !ReferenceEquals(target, null), Duration = duration, Setup = setup };
            _tweens.Add(t);
            return t;
        }


        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(null, duration, () => { float s = getter(); return e => setter(s + (endValue - s) * e); });
        }
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add(null, duration, () => { int s = getter(); return e => setter((int)Math.Round(s + (endValue - s) * (double)e)); });
        }
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(null, duration, () => { var s = getter(); return e => setter(Vector3.LerpUnclamped(s, endValue, e)); });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.Delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.EaseType = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.Loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.Loops = loops; t.LoopKind = loopType; return t; }
        /// <summary>True runs the tween on unscaled time, so it plays while timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.Unscaled = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.StartCallback = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.CompleteCallback = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to its end and runs OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.Killed) return;
            if (complete) t.Complete();
            t.Killed = true;
        }
        /// <summary>
        /// DOTween's Complete has no effect on a tween with infinite loops; here Complete also ends
        /// a SetLoops(-1) tween, applying the end of its last finished loop, killing it and running
        /// OnComplete.
        /// </summary>
        public static void Complete(this Tween t) { t?.Complete(); }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end, bool snapping = false)
        {
            return DOTween.Add(target, duration, () =>
            {
                var s = get(); var e = end(s);
                return t => { var v = Vector3.LerpUnclamped(s, e, t); set(snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v); };
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) { return Vector(target, duration, () => target.localScale, v => target.localScale = v, s => endValue); }
        public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration) { return Vector(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(endValue, s.y, s.z)); }
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return Vector(target, duration, () => target.position, v => target.position = v, s => endValue, snapping); }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => endValue, snapping); }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => new Vector3(endValue, s.y, s.z), snapping); }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => new Vector3(s.x, endValue, s.z), snapping); }

        /// <summary>Turns each axis the short way round to the end angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Add(target, duration, () =>
            {
                var s = target.localEulerAngles;
                var d = new Vector3(Delta(s.x, endValue.x), Delta(s.y, endValue.y), Delta(s.z, endValue.z));
                return t => target.localEulerAngles = s + d * t;
            });
        }
        static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d <= -180f) d += 360f;
            return d;
        }
    }
}
