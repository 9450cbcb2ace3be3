// Stand-in for HOTween (Holoville.HOTween): Tweener and Sequence, with eases, delay, loops and callbacks.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public abstract class ABSTweenComponent
    {
        public int loops = 1;
        public LoopType loopType;
        public bool autoKillOnComplete = true;
        public bool isComplete { get; private set; }
        internal float duration, delay, elapsed;
        internal bool paused, killed;
        internal UpdateType updateType;
        internal readonly Action[] callbacks = new Action[2];

        public void Play() => paused = false;
        public void Pause() => paused = true;
        public void Kill() { killed = true; HOTween.Remove(this); }

        // Jumps to the end (one pass for endless loops) and fires the complete callback.
        public void Complete()
        {
            if (killed || isComplete) return;
            if (Dead) Kill(); else Goto(float.MaxValue, true);
        }

        internal abstract void Apply(float time);
        internal virtual bool Dead => false;

        internal void Step(float dt)
        {
            if (paused || isComplete) return;
            if (Dead) { Kill(); return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            Goto(elapsed + dt, false);
        }

        // Loops below 1 play once, -1 loops forever.
        internal void Goto(float time, bool end)
        {
            int n = loops < 0 && !end ? int.MaxValue : Math.Max(loops, 1);
            float full = n == int.MaxValue ? float.PositiveInfinity : duration * n;
            bool done = time >= full;
            elapsed = time = Math.Min(time, full);
            int k = done ? n - 1 : (int)(time / duration);
            float local = done ? duration : time - k * duration;
            Apply(loopType == LoopType.Yoyo && k % 2 == 1 ? duration - local : local);
            callbacks[(int)CallbackType.OnUpdate]?.Invoke();
            if (!done) return;
            isComplete = true;
            if (autoKillOnComplete) Kill();
            callbacks[(int)CallbackType.OnComplete]?.Invoke();
        }
    }

    public class Tweener : ABSTweenComponent
    {
        readonly object target;
        readonly List<TweenProp> props = new List<TweenProp>();
        internal EaseType ease;
        internal bool started;

        internal Tweener(object target, float duration, TweenParms p)
        {
            this.target = target;
            this.duration = duration;
            delay = p.delay;
            ease = p.ease;
            updateType = p.updateType;
            if (p.onUpdate != null) ApplyCallback(CallbackType.OnUpdate, p.onUpdate);
            if (p.onComplete != null) ApplyCallback(CallbackType.OnComplete, p.onComplete);
            foreach (var q in p.props)
            {
                var c = q.Copy();
                if (c.get != null || Bind(target, c)) props.Add(c);
                else Debug.LogWarning("HOTween: " + target + " has no property or field " + c.name);
            }
        }

        public void ApplyCallback(CallbackType callbackType, TweenDelegate.TweenCallback callback) => callbacks[(int)callbackType] = () => callback();
        public void ApplyCallback(CallbackType callbackType, TweenDelegate.TweenCallbackWParms callback, params object[] callbackParms) => callbacks[(int)callbackType] = () => callback(new TweenEvent());

        internal override bool Dead => target is UnityEngine.Object o && o == null;

        // Start values are read when the tween first moves, after its delay.
        internal override void Apply(float time)
        {
            if (!started)
            {
                started = true;
                foreach (var p in props) { p.start = p.get(); if (p.rel) p.end = Add(p.start, p.end); }
            }
            float t = duration > 0 ? Math.Clamp(time / duration, 0, 1) : 1;
            float f = ease switch
            {
                EaseType.Linear => t,
                EaseType.EaseInCirc => 1 - MathF.Sqrt(1 - t * t),
                EaseType.EaseOutCubic => 1 - (1 - t) * (1 - t) * (1 - t),
                EaseType.EaseInOutCubic => t < .5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t),
                EaseType.EaseInOutSine => (1 - MathF.Cos(MathF.PI * t)) / 2,
                _ => 1 - (1 - t) * (1 - t)
            };
            foreach (var p in props) p.set(Lerp(p.start, p.end, f));
        }

        static object Lerp(object a, object b, float f) => a switch
        {
            float x => x + ((float)b - x) * f,
            int x => (int)Math.Round(x + ((int)b - x) * (double)f),
            Vector3 x => x + ((Vector3)b - x) * f,
            Color x => Color.Lerp(x, (Color)b, f),
            _ => f < 1 ? a : b
        };

        static object Add(object a, object b) => a switch
        {
            float x => x + (float)b,
            int x => x + (int)b,
            Vector3 x => x + (Vector3)b,
            _ => b
        };

        // Finds the named property or field (a Vector3 end value on a Quaternion tweens its euler angles).
        static bool Bind(object target, TweenProp p)
        {
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                Type type;
                var pi = t.GetProperty(p.name, F);
                var fi = t.GetField(p.name, F);
                if (pi != null) { type = pi.PropertyType; p.get = () => pi.GetValue(target); p.set = v => pi.SetValue(target, v); }
                else if (fi != null) { type = fi.FieldType; p.get = () => fi.GetValue(target); p.set = v => fi.SetValue(target, v); }
                else continue;
                if (type == typeof(Quaternion) && p.end is Vector3)
                {
                    var get = p.get; var set = p.set;
                    p.get = () => ((Quaternion)get()).eulerAngles;
                    p.set = v => set(Quaternion.Euler((Vector3)v));
                }
                else if (type.IsPrimitive) p.end = Convert.ChangeType(p.end, type);
                return true;
            }
            return false;
        }
    }

    public class Sequence : ABSTweenComponent
    {
        readonly List<(float at, Tweener tween)> items = new List<(float, Tweener)>();

        public Sequence(SequenceParms p)
        {
            loops = p.loops;
            loopType = p.loopType;
            paused = true;
            HOTween.Add(this);
        }

        // The tween leaves the global list and runs at its place in the sequence, its delay included.
        public void Append(Tweener tween)
        {
            HOTween.Remove(tween);
            items.Add((duration, tween));
            duration += tween.delay + tween.duration;
        }

        public void GoToAndPlay(float time)
        {
            if (killed || isComplete) return;
            Goto(time, false);
            Play();
        }

        internal override bool Dead => items.Exists(i => i.tween.Dead);

        // Tweens not reached yet go back to their start (last first), then the reached ones apply in order.
        internal override void Apply(float time)
        {
            for (int i = items.Count - 1; i >= 0; i--)
                if (items[i].at > time && items[i].tween.started) items[i].tween.Apply(0);
            foreach (var (at, tween) in items)
                if (at <= time) tween.Apply(time - at - tween.delay);
        }
    }
}
