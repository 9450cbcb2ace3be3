// Stand-in for DOTween (DG.Tweening): the calls src/ makes, run on the HOTween stand-in's tween loop.
using System;
using UnityEngine;
using Holoville.HOTween;

namespace DG.Tweening
{
    public enum Ease { OutCubic }
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tweener
    {
        readonly Holoville.HOTween.Tweener tween;

        internal Tweener(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var p = new TweenParms();
            p.props.Add(new TweenProp { get = () => getter(), set = v => setter((float)v), end = endValue });
            tween = HOTween.To(target, duration, p);
        }

        public Tweener SetEase(Ease ease) { tween.ease = Enum.Parse<EaseType>("Ease" + ease); return this; }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) => new Tweener(null, getter, setter, endValue, duration);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => new Tweener(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);
    }
}
