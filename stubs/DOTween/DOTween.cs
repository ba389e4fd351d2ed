// Stand-in for DOTween (Demigiant): not DOTween. Only the calls the scripts make (DOScale, DOLocalMove,
// DOLocalMoveX/Y, DOMove, DOTween.Sequence/IsTweening, Append/AppendInterval/AppendCallback,
// SetEase/SetDelay/OnStart/OnComplete) and the eases they name. Tweens run over the player loop from a
// hidden [DOTween] object, as DOTween's own does; as in DOTween's safe mode, a tween whose target was
// destroyed is dropped without its callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases exist here, and their numbers match DOTween's only for Unset and Linear:
    /// DOTween's enum lists the sine eases and InQuad between Linear and OutQuad, so an ease kept
    /// as an int names a different curve in this stub.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
        InOutCubic,
        OutBack,
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onComplete;
        internal bool sequenced, started, completed, killed;
        float waited;

        internal bool TargetGone()
        {
            return target is UnityEngine.Object o && o == null;
        }

        /// <summary>A top-level tween's frame: waits out its delay, then plays.</summary>
        internal void Update(float dt)
        {
            waited += dt;
            if (waited >= delay) Goto(waited - delay);
            else if (TargetGone()) killed = true;
        }

        /// <summary>Moves to position p (seconds after the delay), completing at the end.</summary>
        internal void Goto(float p)
        {
            if (completed || killed) return;
            if (TargetGone())
            {
                killed = true;
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            Render(Mathf.Min(p, duration));
            if (p < duration) return;
            completed = true;
            onComplete?.Invoke();
        }

        internal virtual void Startup() { }
        internal abstract void Render(float p);

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutCubic:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t;
                    t -= 2f;
                    return 0.5f * (t * t * t + 2f);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    /// <summary>Tweens one Vector3 read and written through a getter and a setter, from the value it has when it starts.</summary>
    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 to;
        readonly bool snapping;
        Vector3 from;

        internal Tweener(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 to, float duration, bool snapping)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.to = to;
            this.duration = duration;
            this.snapping = snapping;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            from = getter();
        }

        internal override void Render(float p)
        {
            float k = duration <= 0f ? 1f : Evaluate(ease, p / duration);
            var v = Vector3.LerpUnclamped(from, to, k);
            if (snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
            setter(v);
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks, played in the order appended.</summary>
    public class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Add(this);
        }

        /// <summary>Plays the tween after what is already in the sequence; its delay becomes a gap before it.</summary>
        public Sequence Append(Tween t)
        {
            t.sequenced = true;
            float at = duration + t.delay;
            t.delay = 0f;
            items.Add(new Item { at = at, tween = t });
            duration = at + t.duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        /// <summary>
        /// A sequence's own ease is never applied here, because the timeline position p is used as
        /// it stands; so SetEase on a Sequence has no effect in this stub, unlike DOTween, which
        /// eases the whole timeline of a sequence.
        /// </summary>
        internal override void Render(float p)
        {
            foreach (var item in items)
            {
                if (p < item.at) break;
                if (item.tween != null)
                {
                    item.tween.Goto(p - item.at);
                }
                else if (item.callback != null)
                {
                    var callback = item.callback;
                    item.callback = null;
                    callback();
                }
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>True while a tween of that target is waiting or playing.</summary>
        public static bool IsTweening(object targetOrId)
        {
            return tweens.Exists(t => !t.completed && !t.killed && Equals(t.target, targetOrId));
        }

        internal static void Add(Tween t)
        {
            // A new player loop (a fresh scene run) has dropped the runner, and with it the old tweens.
            if (runner == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Tick(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.sequenced) t.Update(dt);
            }
            tweens.RemoveAll(t => t.completed || t.killed);
        }
    }

    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z),
                new Vector3(endValue, 0f, 0f), duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = new Vector3(target.localPosition.x, v.y, target.localPosition.z),
                new Vector3(0f, endValue, 0f), duration, snapping);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
