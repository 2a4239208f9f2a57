// Replaces DOTween: tweens, sequences and their runner. Tweens play at once: a hidden
// DontDestroyOnLoad object steps them every frame by Time.deltaTime. A tweener takes its start
// value when it first plays (From() sets it at once instead) and stops when its target is destroyed;
// a sequence plays its children in order (Join: together with the previous one) and its callbacks
// at their time.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, OutBack }

    public static class DOTween
    {
        static readonly List<Tween> _playing = new();
        static Runner _runner;

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            if (_runner == null)
            {
                _playing.Clear();   // the engine was reset: tweens of the old world are gone
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }
            _playing.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => _playing.Remove(tween);

        sealed class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in _playing.ToArray())
                    if (t.Step(Time.deltaTime)) _playing.Remove(t);
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2f);
                default:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
            }
        }
    }

    public abstract class Tween
    {
        internal float duration, position;

        /// <summary>Advances by dt; true when finished.</summary>
        internal bool Step(float dt) => Goto(Math.Min(position + dt, duration));

        /// <summary>Moves to a time on the tween's own timeline; true when finished.</summary>
        internal abstract bool Goto(float time);
    }

    public abstract class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal abstract void From();
    }

    internal sealed class Tweener<T> : Tweener
    {
        readonly Object _target;
        readonly Func<T> _get;
        readonly Action<T> _set;
        readonly Func<T, T, float, T> _lerp;
        T _start, _end;
        bool _started;

        internal Tweener(Object target, Func<T> get, Action<T> set, Func<T, T, float, T> lerp, T end, float duration)
        {
            _target = target; _get = get; _set = set; _lerp = lerp; _end = end; this.duration = duration;
        }

        internal override void From()
        {
            (_start, _end) = (_end, _get());
            _started = true;
            _set(_start);
        }

        internal override bool Goto(float time)
        {
            if (_target == null) return true;
            if (!_started) { _start = _get(); _started = true; }
            position = time;
            _set(_lerp(_start, _end, duration <= 0f ? 1f : DOTween.Evaluate(ease, position / duration)));
            return position >= duration;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _children = new();
        readonly List<(float at, TweenCallback callback)> _callbacks = new();
        readonly HashSet<object> _done = new();
        float _lastStart;

        internal Sequence() { }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(_lastStart, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { _callbacks.Add((duration, callback)); return this; }

        Sequence Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            _children.Add((at, t));
            _lastStart = at;
            duration = Math.Max(duration, at + t.duration);
            return this;
        }

        internal override bool Goto(float time)
        {
            position = time;
            foreach (var (at, t) in _children)
                if (at <= time && !_done.Contains(t) && t.Goto(time >= at + t.duration ? t.duration : time - at)) _done.Add(t);
            foreach (var (at, cb) in _callbacks)
                if (at <= time && _done.Add(cb)) cb();
            return time >= duration;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tweener { t.ease = ease; return t; }
        /// <summary>Plays from the given value to the current one; the target takes the given value at once.</summary>
        public static T From<T>(this T t) where T : Tweener { t.From(); return t; }
    }
}
