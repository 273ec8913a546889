// Stand-in for DOTween (DG.Tweening tween library): tweens and sequences that move their targets over the simulated time
// of the Unity stand-in's frame loop (EngineHost.FrameTick) and fire their callbacks; only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InCubic, InBack, OutBack }

    /// <summary>Keeps the running tweens and advances them on every frame of the engine stand-in.</summary>
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween() { EngineHost.FrameTick += Update; }

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills every tween without calling its callbacks.</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored in this stub; in DOTween, true also destroys
            // DOTween's own game object and resets its settings.
            foreach (Tween t in _tweens) t._killed = true;
            _tweens.Clear();
        }

        /// <summary>Whether a tween on the target is alive (not yet completed or killed).</summary>
        public static bool IsTweening(object targetOrId) => _tweens.Exists(t => ReferenceEquals(t._target, targetOrId) && !t._killed);

        internal static T Add<T>(T tween) where T : Tween { _tweens.Add(tween); return tween; }

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in _tweens.ToArray())
                if (ReferenceEquals(t._target, target) && !t._killed) { t.Kill(complete); n++; }
            return n;
        }

        static void Update(float deltaTime)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (t._killed) continue;
                if (t.TargetDestroyed) { t._killed = true; _tweens.Remove(t); continue; }
                try { if (t._playing && t.Step(deltaTime)) t.Finish(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>A tween or sequence: duration, loops, ease and callbacks.</summary>
    public abstract class Tween
    {
        internal object _target;
        internal float _duration, _elapsed;
        internal int _loops = 1, _completedLoops;
        internal Ease _ease = Ease.OutQuad;
        internal bool _playing = true, _started, _killed, _completed;
        internal TweenCallback _onStart, _onComplete, _onKill;

        internal float FullDuration => _duration * Math.Max(_loops, 1);

        internal bool TargetDestroyed => _target is UnityEngine.Object o && o == null;

        internal virtual void Begin() { }
        internal abstract void Apply(float time);
        internal virtual void Rewind() => Apply(0);

        /// <summary>Advances by dt; true once the tween has played to its end.</summary>
        internal bool Step(float dt)
        {
            if (_completed) return true;
            _elapsed += dt;
            if (!_started) { _started = true; Begin(); _onStart?.Invoke(); }
            float t = _elapsed;
            while (t >= _duration)
            {
                Apply(_duration);
                _completedLoops++;
                if (_loops >= 0 && _completedLoops >= _loops) { _completed = true; _onComplete?.Invoke(); return true; }
                if (_duration <= 0) return false;
                t -= _duration;
                _elapsed = t;
                Rewind();
            }
            Apply(t);
            return false;
        }

        /// <summary>Ends a finished top-level tween: OnKill, then it leaves the running list.</summary>
        internal void Finish()
        {
            _killed = true;
            DOTween.Remove(this);
            _onKill?.Invoke();
        }

        public void Kill(bool complete = false)
        {
            if (_killed) return;
            if (complete && !_completed)
            {
                if (!_started) { _started = true; Begin(); }
                Apply(_duration);
                _completed = true;
                _onComplete?.Invoke();
            }
            Finish();
        }

        internal float Eased(float t)
        {
            const float s = 1.70158f;
            switch (_ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    /// <summary>A tween of one value of one target: reads the start value when it starts, then sets the eased value each step.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> _setup;
        Action<float> _set;

        internal Tweener(object target, float duration, Func<Action<float>> setup) { _target = target; _duration = duration; _setup = setup; }

        internal override void Begin() { if (!TargetDestroyed) _set = _setup(); }

        internal override void Apply(float time)
        {
            if (_set != null && !TargetDestroyed) _set(_duration > 0 ? Eased(Math.Min(time / _duration, 1f)) : 1f);
        }
    }

    /// <summary>Tweens and callbacks placed on one timeline; it completes after the last of them.</summary>
    public class Sequence : Tween
    {
        sealed class Item { public float Start; public Tween Tween; public TweenCallback Callback; public bool Done; }

        readonly List<Item> _items = new List<Item>();
        List<Item> _ordered;
        float _position;

        internal Sequence() { _duration = 0; _ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(_duration, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            _items.Add(new Item { Start = atPosition, Tween = t });
            _duration = Math.Max(_duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(_duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { Start = atPosition, Callback = callback });
            _duration = Math.Max(_duration, atPosition);
            return this;
        }

        internal override void Begin() => _ordered = _items.OrderBy(i => i.Start).ToList();

        /// <summary>
        /// A Sequence's own ease is never applied in this stub, so SetEase on a Sequence changes
        /// nothing, whereas DOTween eases the whole sequence timeline.
        /// </summary>
        internal override void Apply(float time)
        {
            float from = _position;
            _position = time;
            foreach (Item item in _ordered)
            {
                if (item.Done || time < item.Start) continue;
                if (item.Callback != null) { item.Done = true; item.Callback(); continue; }
                float full = item.Tween.FullDuration;
                float dt = Math.Clamp(time - item.Start, 0, full) - Math.Clamp(from - item.Start, 0, full);
                if (item.Tween._killed || item.Tween.Step(dt)) item.Done = true;
            }
        }

        /// <summary>
        /// Looping a Sequence replays nothing in this stub, because finished items stay Done and
        /// callbacks do not fire again; DOTween runs the whole sequence again on each loop.
        /// </summary>
        internal override void Rewind() { }
    }

    /// <summary>Chained settings (each returns the tween it was called on).</summary>
    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t._onStart = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t._onKill = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t._ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t._loops = loops; return t; }
        /// <summary>Time is simulated, so being independent of timeScale changes nothing.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;
        public static T Pause<T>(this T t) where T : Tween { t._playing = false; return t; }
    }

    /// <summary>The DO... shortcuts on engine objects.</summary>
    public static class ShortcutExtensions
    {
        static Tweener Vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 a = get(), b = end(a);
                return p => set(a + (b - a) * p);
            }));

        /// <summary>
        /// snapping is ignored here, as it is in DOLocalMove, DOLocalMoveX and DOLocalMoveY;
        /// DOTween rounds the tweened values to whole numbers when snapping is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(t, duration, () => t.position, v => t.position = v, a => endValue);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(t, duration, () => t.localPosition, v => t.localPosition = v, a => endValue);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vector(t, duration, () => t.localPosition, v => t.localPosition = v, a => new Vector3(endValue, a.y, a.z));

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vector(t, duration, () => t.localPosition, v => t.localPosition = v, a => new Vector3(a.x, endValue, a.z));

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, duration, () => t.localScale, v => t.localScale = v, a => endValue);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>Shakes the local position around where it starts (fading out if asked) and ends back there.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90,
            bool snapping = false, bool fadeOut = true) =>
            DOTween.Add(new Tweener(t, duration, () =>
            {
                // randomness and snapping are ignored: this stub swings back and forth along
                // strength as a sine wave, while DOTween shakes in random directions.
                Vector3 a = t.localPosition;
                return p => t.localPosition = a + strength * ((float)Math.Sin(p * vibrato * Math.PI) * (fadeOut ? 1 - p : 1));
            }).SetEase(Ease.Linear));

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.Add(new Tweener(g, duration, () =>
            {
                float a = g.color.a;
                return p => { Color c = g.color; g.color = new Color(c.r, c.g, c.b, a + (endValue - a) * p); };
            }));

        /// <summary>Kills the running tweens of this target (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);
    }
}
