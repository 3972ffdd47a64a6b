// Stand-in for the DOTween tween library (DG.Tweening), with the members the game's scripts call.
// Own code, written from the callers. Tweens advance from the engine stand-in's frame loop, in
// scaled time, or unscaled when made while DOTween.defaultTimeScaleIndependent was true or asked
// so; each reads its start value when it starts (after its delay) and ends exactly on its end value.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease { Linear, OutSine, OutQuad, OutQuint, OutExpo, InOutCirc, OutBack, OutElastic }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LogBehaviour { Verbose }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal bool independent = DOTween.defaultTimeScaleIndependent;
        internal TweenCallback onStart, onComplete;
        internal bool killed, started, completed;
        internal float elapsed;
        internal int loop;

        /// <summary>Reads the start values.</summary>
        internal abstract void Begin();
        /// <summary>Shows the tween at time t of one loop, 0 to duration.</summary>
        internal abstract void Goto(float t);
        /// <summary>Gets ready to play the next loop from the start.</summary>
        internal virtual void Rewind() { }

        internal bool TargetGone { get { return target is UnityEngine.Object o && !o; } }

        internal void Start()
        {
            started = true;
            Begin();
            if (onStart != null) onStart();
        }

        internal void Complete()
        {
            completed = true;
            if (onComplete != null) onComplete();
        }

        /// <summary>Moves a top-level tween on by dt; true once it is over.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            if (TargetGone) { killed = true; return true; }
            elapsed += dt;
            if (elapsed < delay) return false;
            if (!started) Start();
            float t = elapsed - delay;
            if (duration <= 0 || (loops >= 0 && t >= duration * loops))
            {
                Goto(duration);
                if (!killed) Complete();
                return true;
            }
            int now = (int)(t / duration);
            if (now > loop)
            {
                Goto(duration);
                Rewind();
                loop = now;
            }
            Goto(t - now * duration);
            return killed;
        }
    }

    /// <summary>A tween of one value: begin reads the start, apply shows an eased progress from 0 to 1.</summary>
    public class Tweener : Tween
    {
        readonly Action begin;
        readonly Action<float> apply;

        internal Tweener(object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            this.apply = apply;
            TweenManager.Add(this);
        }

        internal override void Begin() { if (begin != null) begin(); }

        internal override void Goto(float t)
        {
            if (TargetGone) return;
            float p = duration <= 0 || t >= duration ? 1 : Mathf.Clamp01(t / duration);
            apply(p >= 1 ? 1 : Easing.Evaluate(ease, p));
        }
    }

    /// <summary>Places its parts as Append, Join, Insert and the intervals say, and plays them.</summary>
    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> parts = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        float lastStart, shown = -1;

        internal Sequence() { TweenManager.Add(this); }

        static float Length(Tween t) { return t.delay + t.duration * Math.Max(1, t.loops); }

        public Sequence Insert(float at, Tween t)
        {
            TweenManager.Remove(t);
            parts.Add(new KeyValuePair<float, Tween>(at, t));
            lastStart = at;
            duration = Math.Max(duration, at + Length(t));
            return this;
        }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Join(Tween t) { float at = lastStart; Insert(at, t); lastStart = at; return this; }

        public Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        public Sequence PrependInterval(float interval)
        {
            for (int i = 0; i < parts.Count; i++) parts[i] = new KeyValuePair<float, Tween>(parts[i].Key + interval, parts[i].Value);
            for (int i = 0; i < callbacks.Count; i++) callbacks[i] = new KeyValuePair<float, TweenCallback>(callbacks[i].Key + interval, callbacks[i].Value);
            lastStart += interval;
            duration += interval;
            return this;
        }

        internal override void Begin() { }

        internal override void Goto(float t)
        {
            foreach (KeyValuePair<float, Tween> part in parts.ToArray())
            {
                Tween child = part.Value;
                float local = t - part.Key - child.delay;
                if (local < 0 || child.completed || child.killed || killed) continue;
                if (!child.started) child.Start();
                child.Goto(Math.Min(local, child.duration));
                if (local >= child.duration) child.Complete();
            }
            foreach (KeyValuePair<float, TweenCallback> c in callbacks.ToArray())
                if (c.Key > shown && c.Key <= t && !killed) c.Value();
            shown = t;
        }

        internal override void Rewind()
        {
            shown = -1;
            foreach (KeyValuePair<float, Tween> part in parts) { part.Value.completed = false; part.Value.Rewind(); }
        }
    }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        /// <summary>Tweens made while this is true run in unscaled time.</summary>
        public static bool defaultTimeScaleIndependent;

        class Settings : IDOTweenInit
        {
            /// <summary>
            /// The capacities are ignored in this stub, where DOTween sizes its pools of tweens and
            /// sequences by them.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
        }

        /// <summary>
        /// All three options are ignored in this stub and nothing is set up, while DOTween applies
        /// them to recycling, safe mode and its log level.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            return new Settings();
        }

        public static Sequence Sequence() { return new Sequence(); }

        /// <summary>Stops the tweens of that target without completing them.</summary>
        public static int Kill(object target) { return TweenManager.Kill(t => Equals(t.target, target)); }
        public static int KillAll() { return TweenManager.Kill(t => true); }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(null, delay, null, p => { }) { independent = ignoreTimeScale, ease = Ease.Linear };
            t.onComplete = callback;
            return t;
        }

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new Tweener(null, duration, null, p => onVirtualUpdate(from + (to - from) * p));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween without completing it.</summary>
        public static void Kill(this Tween t)
        {
            if (t == null) return;
            t.killed = true;
            TweenManager.Remove(t);
        }
    }

    static class Easing
    {
        public static float Evaluate(Ease ease, float p)
        {
            const float c1 = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.OutSine: return (float)Math.Sin(p * Math.PI / 2);
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - p, 5);
                case Ease.OutExpo: return 1 - (float)Math.Pow(2, -10 * p);
                case Ease.InOutCirc:
                    return p < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * p * p)) / 2 : ((float)Math.Sqrt(1 - Math.Pow(-2 * p + 2, 2)) + 1) / 2;
                case Ease.OutBack: return 1 + (c1 + 1) * (float)Math.Pow(p - 1, 3) + c1 * (float)Math.Pow(p - 1, 2);
                case Ease.OutElastic: return (float)(Math.Pow(2, -10 * p) * Math.Sin((p * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default: return 1 - (1 - p) * (1 - p);
            }
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Keeps the running top-level tweens; the engine stand-in moves them on once a frame, after Update.</summary>
    public static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();

        internal static void Add(Tween t) { active.Add(t); }
        internal static void Remove(Tween t) { active.Remove(t); }

        internal static int Kill(Predicate<Tween> which)
        {
            int count = 0;
            foreach (Tween t in active.ToArray())
                if (which(t)) { t.killed = true; active.Remove(t); count++; }
            return count;
        }

        public static void Update(float scaledDelta, float unscaledDelta)
        {
            foreach (Tween t in active.ToArray())
                if (!t.killed && t.Advance(t.independent ? unscaledDelta : scaledDelta)) active.Remove(t);
        }

        public static void Reset()
        {
            active.Clear();
            DOTween.defaultTimeScaleIndependent = false;
        }
    }
}
