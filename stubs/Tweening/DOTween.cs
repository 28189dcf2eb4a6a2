// Stand-in for the DOTween tweening library (namespace DG.Tweening), which no registry serves: tweens and
// sequences that advance on Engine.Updating and really change their targets.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, OutCubic, OutQuart, OutSine, InBack, OutBack }

    public enum LoopType { Restart, Yoyo }

    public enum ShakeRandomnessMode { Full }

    public abstract class Tween
    {
        internal object target;
        internal float duration;              // one loop
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;               // -1: forever
        internal LoopType loopType;
        internal bool isRelative, unscaled, active = true, started, playedOnce, complete;
        internal Sequence parent;
        internal TweenCallback onStart, onComplete;
        internal float position;              // elapsed time over all loops
        internal double elapsed;              // root tweens sum frame times in double, as the engine's clock does
        int lastLoop;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal virtual bool Gone => target is Object o && o == null;
        internal abstract void Startup();
        // p: linear progress in the loop (0..1, already reversed on a yoyo's way back).
        internal abstract void Render(float p, bool backwards, bool newLoop, bool callbacks);

        internal void EnsureStarted() { if (!started) { started = true; Startup(); } }

        // Moves to pos (time over all loops); true when this call completed the tween.
        internal bool Goto(float pos, bool callbacks)
        {
            EnsureStarted();
            float full = FullDuration;
            if (pos >= full) pos = full;
            position = pos;
            bool end = pos >= full;
            int loop = duration > 0 && !end ? (int)(pos / duration) : Math.Max(loops, 1) - 1;
            float t = duration > 0 && !end ? Mathf.Clamp(pos - loop * duration, 0f, duration) : duration;
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            float p = duration > 0 ? t / duration : 1f;
            if (loop > lastLoop && duration > 0)
            {
                // Finish the loop left behind first, so its last callbacks fire.
                bool prevBack = loopType == LoopType.Yoyo && lastLoop % 2 == 1;
                Render(prevBack ? 0f : 1f, prevBack, false, callbacks);
                if (!active) return false;
            }
            bool newLoop = loop != lastLoop;
            lastLoop = loop;
            Render(back ? 1f - p : p, back, newLoop, callbacks);
            if (!active) return false;
            bool was = complete;
            complete = end;
            return end && !was;
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (parent != null) { Debug.LogWarning("DOTween: a tween nested in a Sequence can't be killed by itself"); return; }
            if (complete && !this.complete && Goto(FullDuration, false)) DOTween.Call(onComplete);
            Deactivate();
        }

        internal virtual void Deactivate() => active = false;
    }

    public sealed class Tweener : Tween
    {
        readonly Func<Tweener, Action<float>> setup;  // reads the start values, returns the setter of a progress
        readonly bool easePerSegment;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> setup, bool easePerSegment)
        {
            this.target = target; this.duration = duration; this.setup = setup; this.easePerSegment = easePerSegment;
        }

        internal override void Startup() => apply = setup(this);
        internal override void Render(float p, bool backwards, bool newLoop, bool callbacks) =>
            apply(easePerSegment ? p : DOTween.Eval(ease, p));
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();
        float lastInsert;

        internal Sequence() { ease = Ease.Linear; }

        internal override bool Gone => items.Exists(i => i.tween != null && i.tween.Gone);
        internal override void Startup() { }

        internal override void Deactivate()
        {
            active = false;
            foreach (var i in items) if (i.tween != null) i.tween.Deactivate();
        }

        bool Locked()
        {
            if (started || !active) Debug.LogWarning("DOTween: a Sequence can't be changed once it has started or was killed; ignored");
            return started || !active;
        }

        Sequence Insert(float at, Tween t, TweenCallback callback)
        {
            if (Locked()) return this;
            if (t != null && (!t.active || t.parent != null || t.started))
            {
                Debug.LogWarning("DOTween: the tween added to a Sequence is killed, already nested or already started; ignored");
                return this;
            }
            lastInsert = at;
            items.Add(new Item { at = at, tween = t, callback = callback });
            if (t != null) t.parent = this;
            duration = Math.Max(duration, at + (t != null ? t.FullDuration : 0f));
            return this;
        }

        public Sequence Append(Tween t) => Insert(duration, t, null);
        public Sequence Join(Tween t) => Insert(lastInsert, t, null);
        public Sequence AppendCallback(TweenCallback callback) => Insert(duration, null, callback);

        public Sequence AppendInterval(float interval)
        {
            if (Locked()) return this;
            lastInsert = duration;
            duration += interval;
            return this;
        }

        internal override void Render(float p, bool backwards, bool newLoop, bool callbacks)
        {
            float time = DOTween.Eval(ease, p) * duration;
            int n = items.Count;
            if (newLoop && !backwards)
            {
                for (int k = n - 1; k >= 0; k--)
                {
                    items[k].fired = false;
                    var t = items[k].tween;
                    if (loopType == LoopType.Restart && t != null && t.started) t.Goto(0f, false);
                }
            }
            for (int k = 0; k < n; k++)
            {
                var it = items[backwards ? n - 1 - k : k];
                if (it.tween == null)
                {
                    if (backwards || it.fired || time < it.at) continue;
                    it.fired = true;
                    if (callbacks) DOTween.Call(it.callback);
                }
                else
                {
                    var t = it.tween;
                    if (!t.started && time < it.at) continue;
                    float local = Mathf.Clamp(time - it.at, 0f, t.FullDuration);
                    if (t.started && local == t.position) continue;   // untouched outside its span
                    t.EnsureStarted();
                    if (!t.playedOnce) { t.playedOnce = true; if (callbacks) DOTween.Call(t.onStart); }
                    if (t.Goto(local, callbacks) && callbacks) DOTween.Call(t.onComplete);
                }
                if (!active) return;   // a callback killed this sequence
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.Updating += Update;
            Engine.Resetting += () => { foreach (var t in tweens) t.active = false; tweens.Clear(); };
        }

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }

        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && t.parent == null && Equals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                if (t.Gone) { t.Deactivate(); continue; }   // its target was destroyed: killed silently
                try
                {
                    t.EnsureStarted();
                    if (!t.playedOnce) { t.playedOnce = true; Call(t.onStart); }
                    if (!t.active) continue;
                    t.elapsed += t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                    if (t.Goto((float)t.elapsed, true)) Call(t.onComplete);
                    if (t.complete) t.Deactivate();
                }
                catch (Exception e) { Debug.LogException(e); t.Deactivate(); }
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static float Eval(Ease ease, float t)
        {
            const float s = 1.70158f;
            float u = 1f - t;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - u * u;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.OutQuart: return 1f - u * u * u * u;
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: return 1f + (t - 1f) * (t - 1f) * ((s + 1f) * (t - 1f) + s);
                default: return t;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!t.started && t.parent == null) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween => t;   // tweens play on creation; nothing here pauses them
        public static bool IsActive(this Tween t) => t != null && t.active;
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object target, float d, Func<Tweener, Action<float>> setup, bool easePerSegment = false) =>
            DOTween.Add(new Tweener(target, d, setup, easePerSegment));

        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float d) =>
            To(target, d, tw => { float a = get(), b = tw.isRelative ? a + end : end; return p => set(a + (b - a) * p); });

        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d) =>
            To(target, d, tw => { Vector3 a = get(), b = tw.isRelative ? a + end : end; return p => set(a + (b - a) * p); });

        static Tweener Colour(object target, Func<Color> get, Action<Color> set, Color b, float d) =>
            To(target, d, tw =>
            {
                Color a = get();
                return p => set(new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p));
            });

        static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float end, float d) =>
            Float(target, () => get().a, a => { Color c = get(); c.a = a; set(c); }, end, d);

        // Goes through offsets[0..n] (first and last are zero) from the start value, easing each segment.
        static Tweener Path(object target, Func<Vector3> get, Action<Vector3> set, Func<Vector3[]> offsets, float d) =>
            To(target, d, tw =>
            {
                Vector3 a = get();
                Vector3[] o = offsets();
                return p =>
                {
                    float f = Mathf.Clamp01(p) * (o.Length - 1);
                    int i = Math.Min((int)f, o.Length - 2);
                    set(a + o[i] + (o[i + 1] - o[i]) * DOTween.Eval(tw.ease, f - i));
                };
            }, true);

        static int Segments(int vibrato, float duration) => Math.Max(2, (int)(vibrato * duration));

        static Func<Vector3[]> Punch(Vector3 punch, float duration, int vibrato, float elasticity) => () =>
        {
            int n = Segments(vibrato, duration);
            var o = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
                o[i] = punch * ((1f - (i - 1f) / (n - 1f)) * (i % 2 == 1 ? 1f : -elasticity));
            return o;
        };

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, () => t.position.y, y => { Vector3 v = t.position; v.y = y; t.position = v; }, endValue, duration);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            Vector(t, () => t.localScale, v => t.localScale = v, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localScale.y, y => { Vector3 v = t.localScale; v.y = y; t.localScale = v; }, endValue, duration);

        // DOTween builds a Sequence for this; one tweener with the same arc does the same for its callers.
        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            To(t, duration, tw =>
            {
                Vector3 a = t.position, b = tw.isRelative ? a + endValue : endValue;
                int jumps = Math.Max(1, numJumps);
                return p =>
                {
                    Vector3 v = a + (b - a) * p;
                    float s = p * jumps - MathF.Floor(p * jumps);
                    v.y += jumpPower * 4f * s * (1f - s);
                    t.position = v;
                };
            });

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            Path(t, () => t.localPosition, v => t.localPosition = v, () =>
            {
                int n = Segments(vibrato, duration);
                var o = new Vector3[n + 1];
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    if (i > 1) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                    float s = fadeOut ? strength * (n - i + 1f) / n : strength;
                    float r = angle * MathF.PI / 180f;
                    o[i] = new Vector3(MathF.Cos(r) * s, MathF.Sin(r) * s, 0f);
                }
                return o;
            }, duration);

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Path(t, () => t.localScale, v => t.localScale = v, Punch(punch, duration, vibrato, elasticity), duration);

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Path(t, () => t.localPosition, v => t.localPosition = v, Punch(punch, duration, vibrato, elasticity), duration);

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            To(t, duration, tw =>
            {
                Vector2 a = t.anchoredPosition, b = tw.isRelative ? a + endValue : endValue;
                return p => t.anchoredPosition = a + (b - a) * p;
            });

        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
            Float(c, () => c.orthographicSize, v => c.orthographicSize = v, endValue, duration);

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) =>
            Float(g, () => g.alpha, v => g.alpha = v, endValue, duration);

        // Images and TextMeshPro texts (a TMP_Text is a Graphic).
        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            Colour(g, () => g.color, c => g.color = c, endValue, duration);

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            Alpha(g, () => g.color, c => g.color = c, endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
