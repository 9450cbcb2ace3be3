// Stand-in for HOTween (Holoville.HOTween): HOTween, TweenParms and the enums, tweens run by a hidden driver object on the engine's frames.
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public enum EaseType { Linear, EaseOutQuad, EaseInCirc, EaseOutCubic, EaseInOutCubic, EaseInOutSine }
    public enum LoopType { Restart, Yoyo }
    public enum UpdateType { Update, TimeScaleIndependentUpdate }
    public enum CallbackType { OnUpdate, OnComplete }

    public class TweenEvent { internal TweenEvent() { } }

    public static class HOTween
    {
        static readonly List<ABSTweenComponent> tweens = new List<ABSTweenComponent>();
        static Driver driver;

        public static Tweener To(object target, float duration, string propName, object endVal, bool isRelative = false, EaseType easeType = EaseType.EaseOutQuad, float delay = 0)
            => To(target, duration, new TweenParms().Prop(propName, endVal, isRelative).Ease(easeType).Delay(delay));

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            var t = new Tweener(target, duration, parms);
            Add(t);
            return t;
        }

        public static void Complete()
        {
            Check();
            foreach (var t in tweens.ToArray()) t.Complete();
        }

        // The engine's Reset destroys the driver too: its tweens are dropped and a new driver is made on next use.
        static void Check()
        {
            if (driver != null) return;
            foreach (var t in tweens) t.killed = true;
            tweens.Clear();
        }

        internal static void Add(ABSTweenComponent t)
        {
            Check();
            if (driver == null)
            {
                var go = new GameObject("HOTween");
                Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<Driver>();
            }
            tweens.Add(t);
        }

        internal static void Remove(ABSTweenComponent t) => tweens.Remove(t);

        class Driver : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray())
                    if (!t.killed) t.Step(t.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    class TweenProp
    {
        internal string name;
        internal object start, end;
        internal bool rel;
        internal System.Func<object> get;
        internal System.Action<object> set;
        internal TweenProp Copy() => (TweenProp)MemberwiseClone();
    }

    public class TweenParms
    {
        internal readonly List<TweenProp> props = new List<TweenProp>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal float delay;
        internal UpdateType updateType;
        internal TweenDelegate.TweenCallback onUpdate, onComplete;

        public TweenParms Prop(string propName, object endVal, bool isRelative = false)
        {
            props.Add(new TweenProp { name = propName, end = endVal, rel = isRelative });
            return this;
        }
        public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
        public TweenParms Delay(float delay) { this.delay = delay; return this; }
        public TweenParms UpdateType(UpdateType updateType) { this.updateType = updateType; return this; }
        public TweenParms OnUpdate(TweenDelegate.TweenCallback function) { onUpdate = function; return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallback function) { onComplete = function; return this; }
    }

    public class SequenceParms
    {
        internal int loops = 1;
        internal LoopType loopType;
        public SequenceParms Loops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
    }
}

namespace Holoville.HOTween.Core
{
    public static class TweenDelegate
    {
        public delegate void TweenCallback();
        public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
    }
}
