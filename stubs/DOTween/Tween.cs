// Stand-in for DOTween (Demigiant, namespace DG.Tweening): DOTween.Sequence, Tween, Tweener, Sequence, Ease, LoopType,
// run over time from UnityEngine.Engine.Tick.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only three eases exist here; DOTween's Ease has many more, such as InSine or OutBounce.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        OutElastic
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        // Kills every tween (for the host's reset); answers how many were alive.
        public static int KillAll()
        {
            int count = 0;
            foreach (Tween t in tweens) {
                if (t.active) {
                    count++;
                }
                t.active = false;
            }
            tweens.Clear();
            return count;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked) {
                hooked = true;
                Engine.Tick += Update;
            }
            tweens.Add(t);
            return t;
        }

        private static void Update(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray()) {
                if (!t.active || t.isSequenced || !t.isPlaying) {
                    continue;
                }
                t.Goto(t.elapsed + deltaTime);
                if (t.complete) {
                    // auto kill after complete
                    t.active = false;
                }
            }
            tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        internal static void Call(TweenCallback callback)
        {
            // like DOTween's safe mode: an error inside a callback is reported, not thrown into the frame loop
            try {
                callback();
            } catch (Exception e) {
                Console.Error.WriteLine("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }
    }

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isSequenced;
        internal bool started;
        internal bool complete;
        internal float elapsed;
        internal int completedLoops;

        internal bool TargetGone {
            get { return (object)target != null && target == null; }
        }

        // Moves to 'to' seconds after the start (all loops together).
        internal void Goto(float to)
        {
            if (TargetGone) {
                // the target was destroyed: killed silently instead of touching it
                active = false;
                return;
            }
            if (!started) {
                started = true;
                Startup();
            }
            elapsed = to;
            while (active && !complete) {
                float loopStart = completedLoops * duration;
                if (to < loopStart + duration) {
                    Render(to - loopStart);
                    return;
                }
                Render(duration);
                if (!active) {
                    return;
                }
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) {
                    complete = true;
                    return;
                }
                NewLoop();
                if (duration <= 0) {
                    // an endless loop of nothing: one loop a frame
                    return;
                }
            }
        }

        internal virtual void Startup()
        {
        }

        // Shows the state at 'position' seconds into the current loop.
        internal abstract void Render(float position);

        internal virtual void NewLoop()
        {
        }

        // Back to the start, without callbacks.
        internal virtual void Rewind()
        {
            elapsed = 0;
            completedLoops = 0;
            complete = false;
        }
    }

    public class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        private readonly Func<Action<float>> startup;
        private Action<float> apply;

        // startup reads the start value when the tween starts and returns what sets the value at eased time 0..1
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal override void Startup()
        {
            apply = startup();
        }

        internal override void Render(float position)
        {
            float p = duration > 0 ? Math.Min(1f, position / duration) : 1f;
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1) {
                p = 1f - p;
            }
            apply(Evaluate(ease, p));
        }

        internal override void Rewind()
        {
            base.Rewind();
            if (started && !TargetGone) {
                apply(0f);
            }
        }

        private static float Evaluate(Ease ease, float p)
        {
            switch (ease) {
                case Ease.Linear:
                    return p;
                case Ease.OutElastic:
                    if (p <= 0f || p >= 1f) {
                        return p <= 0f ? 0f : 1f;
                    }
                    return (float)(Math.Pow(2, -10 * p) * Math.Sin((p * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default:
                    return -p * (p - 2f);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();

        internal Sequence()
        {
        }

        public Sequence Append(Tween t)
        {
            t.isSequenced = true;
            if (t.loops < 0) {
                t.loops = 1;
            }
            items.Add(new Item { at = duration, tween = t });
            duration += t.duration * t.loops;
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

        internal override void Render(float position)
        {
            // items are in time order: callbacks at their time, nested tweens moved to their own time
            for (int i = 0; i < items.Count && active; i++) {
                Item item = items[i];
                if (position < item.at) {
                    return;
                }
                if (item.callback != null) {
                    if (!item.fired) {
                        item.fired = true;
                        DOTween.Call(item.callback);
                    }
                } else if (!item.tween.complete) {
                    item.tween.Goto(position - item.at);
                    if (!item.tween.active) {
                        // a nested tween lost its target: the whole sequence is killed
                        active = false;
                    }
                }
            }
        }

        internal override void NewLoop()
        {
            RewindItems();
        }

        internal override void Rewind()
        {
            base.Rewind();
            RewindItems();
        }

        private void RewindItems()
        {
            for (int i = items.Count - 1; i >= 0; i--) {
                items[i].fired = false;
                if (items[i].tween != null) {
                    items[i].tween.Rewind();
                }
            }
        }
    }

    public static class TweenExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tweener
        {
            t.ease = ease;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.isPlaying = false;
            return t;
        }

        public static void Kill(this Tween t)
        {
            t.active = false;
        }

        public static void Restart(this Tween t)
        {
            if (!t.active) {
                return;
            }
            t.Rewind();
            t.isPlaying = true;
        }
    }
}
