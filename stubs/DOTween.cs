// Stand-in for the DOTween package (DG.Tweening): the shortcut tweens the game calls, advanced by
// the player loop in Engine.cs with scaled time, or unscaled after SetUpdate(true). A finished tween
// lands exactly on its end value; a tween whose target is destroyed is dropped.
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only five eases exist in this stub, where DOTween has many more; OutQuad is the default in
    /// both.
    /// </summary>
    public enum Ease { Linear, OutQuad, InCubic, OutCubic, InOutBack }
    public enum LoopType { Restart, Yoyo }

    public class Tweener
    {
        readonly Object target;
        readonly float duration;
        // Reads the start value when the tween begins (after its delay) and returns the setter.
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float elapsed, delay;
        int loops = 1;
        bool unscaled;
        Ease ease = Ease.OutQuad;
        LoopType loopType;
        TweenCallback onComplete;

        internal Tweener(Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            Engine.tweens.Add(this);
        }

        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener SetUpdate(bool isIndependentUpdate) { unscaled = isIndependentUpdate; return this; }
        public Tweener SetLoops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
        public Tweener SetDelay(float delay) { this.delay = delay; return this; }
        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

        /// <summary>False once the tween has finished or its target is gone.</summary>
        internal bool Advance(float scaledSeconds, float realSeconds)
        {
            if (!target)
                return false;
            elapsed += unscaled ? realSeconds : scaledSeconds;
            if (elapsed < delay)
                return true;
            apply = apply ?? begin();
            float run = (elapsed - delay) / Math.Max(duration, 1e-6f);
            if (loops >= 0 && run >= loops)
            {
                apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1);
                onComplete?.Invoke();
                return false;
            }
            float k = run % 1;
            apply(Evaluate(loopType == LoopType.Yoyo && (int)run % 2 == 1 ? 1 - k : k));
            return true;
        }

        float Evaluate(float k)
        {
            const float s = 1.70158f * 1.525f;
            switch (ease)
            {
                case Ease.Linear: return k;
                case Ease.InCubic: return k * k * k;
                case Ease.OutCubic: return 1 - (1 - k) * (1 - k) * (1 - k);
                case Ease.InOutBack:
                    return k < 0.5f ? (2 * k) * (2 * k) * ((s + 1) * 2 * k - s) / 2
                                    : ((2 * k - 2) * (2 * k - 2) * ((s + 1) * (2 * k - 2) + s) + 2) / 2;
                default: return 1 - (1 - k) * (1 - k);
            }
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float from, float to, float k) => from + (to - from) * k;
        static Vector3 Lerp(Vector3 from, Vector3 to, float k) => from + (to - from) * k;

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, duration, () => { Vector3 from = t.position; return k => t.position = Lerp(from, endValue, k); });

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            new Tweener(t, duration, () => { float from = t.position.y; return k => t.position = new Vector3(t.position.x, Lerp(from, endValue, k), t.position.z); });

        /// <summary>
        /// This stub lerps each Euler angle straight to its end value, so 350 to 10 turns back
        /// through 340 degrees, while DOTween's default RotateMode.Fast takes the shorter way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, duration, () => { Vector3 from = t.eulerAngles; return k => t.eulerAngles = Lerp(from, endValue, k); });

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration) =>
            new Tweener(t, duration, () => { float from = t.anchoredPosition.x; return k => t.anchoredPosition = new Vector2(Lerp(from, endValue, k), t.anchoredPosition.y); });

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
            new Tweener(t, duration, () => { float from = t.anchoredPosition.y; return k => t.anchoredPosition = new Vector2(t.anchoredPosition.x, Lerp(from, endValue, k)); });

        /// <summary>Covers Text, Image and TextMeshPro, which are all graphics.</summary>
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            new Tweener(g, duration, () => { float from = g.color.a; return k => g.color = new Color(g.color.r, g.color.g, g.color.b, Lerp(from, endValue, k)); });

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            new Tweener(r, duration, () => { float from = r.color.a; return k => r.color = new Color(r.color.r, r.color.g, r.color.b, Lerp(from, endValue, k)); });
    }
}
