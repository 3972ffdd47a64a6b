// Stand-in for the DOTween tween library: the shortcuts on transforms, sprites, lights and cameras
// that the game's scripts call. Own code, written from the callers. A punch or a shake ends where
// it began.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float p) { return a + (b - a) * p; }
        static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }
        /// <summary>
        /// With a fixed seed, every run shakes the same way, where DOTween draws fresh random
        /// values each time.
        /// </summary>
        static readonly System.Random shaking = new System.Random(7);

        /// <summary>A tween of one number of the target, read when it starts and written as it goes.</summary>
        static Tweener To(object target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = get(), p => set(Lerp(from, endValue, p)));
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), endValue);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(t, duration, () => from = t.localScale, p => t.localScale = Lerp(from, endValue, p));
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(t, endValue, duration, mode, () => t.rotation, q => t.rotation = q);
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(t, endValue, duration, mode, () => t.localRotation, q => t.localRotation = q);
        }

        /// <summary>
        /// Fast turns each angle the short way to the end; FastBeyond360 turns through the numbers
        /// as given; the AxisAdd modes turn by the value, about the world or the local axes.
        /// </summary>
        static Tweener Rotate(Transform t, Vector3 value, float duration, RotateMode mode, Func<Quaternion> get, Action<Quaternion> set)
        {
            Quaternion start = Quaternion.identity;
            Vector3 from = Vector3.zero, to = value;
            return new Tweener(t, duration, () =>
            {
                start = get();
                from = start.eulerAngles;
                if (mode == RotateMode.Fast)
                    to = new Vector3(from.x + Delta(from.x, value.x), from.y + Delta(from.y, value.y), from.z + Delta(from.z, value.z));
            }, p =>
            {
                switch (mode)
                {
                    case RotateMode.WorldAxisAdd: set(Quaternion.Euler(value * p) * start); break;
                    case RotateMode.LocalAxisAdd: set(start * Quaternion.Euler(value * p)); break;
                    default: set(p >= 1 ? Quaternion.Euler(value) : Quaternion.Euler(Lerp(from, to, p))); break;
                }
            });
        }

        static float Delta(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180) d -= 360;
            if (d < -180) d += 360;
            return d;
        }

        /// <summary>
        /// Elasticity is ignored in this stub, unlike DOTween, where it sets how far each swing
        /// goes back past the starting rotation.
        /// </summary>
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Quaternion start = Quaternion.identity;
            Tweener tween = new Tweener(t, duration, () => start = t.localRotation,
                p => t.localRotation = p >= 1 ? start : start * Quaternion.Euler(punch * (Mathf.Sin(p * vibrato * Mathf.PI) * (1 - p))));
            tween.ease = Ease.Linear;
            return tween;
        }

        /// <summary>
        /// Vibrato and randomness are ignored, and x and y get the same random offset each frame,
        /// unlike DOTween, which shakes that many times in directions spread by randomness.
        /// </summary>
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90)
        {
            Vector3 start = Vector3.one;
            Tweener tween = new Tweener(t, duration, () => start = t.localScale, p =>
            {
                float s = strength * (1 - p) * (float)(shaking.NextDouble() * 2 - 1);
                t.localScale = p >= 1 ? start : start + new Vector3(s, s, 0);
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return To(r, duration, () => r.color.a, a => r.color = new Color(r.color.r, r.color.g, r.color.b, a), endValue);
        }

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
        {
            Color from = Color.white;
            return new Tweener(r, duration, () => from = r.color, p => r.color = Mix(from, endValue, p));
        }

        public static Tweener DOColor(this Camera c, Color endValue, float duration)
        {
            Color from = Color.white;
            return new Tweener(c, duration, () => from = c.backgroundColor, p => c.backgroundColor = Mix(from, endValue, p));
        }

        public static Tweener DOIntensity(this Light l, float endValue, float duration)
        {
            return To(l, duration, () => l.intensity, i => l.intensity = i, endValue);
        }

        static Color Mix(Color a, Color b, float p)
        {
            return new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p));
        }

        /// <summary>Stops the tweens of this component without completing them.</summary>
        public static int DOKill(this Component target) { return DOTween.Kill(target); }
    }
}
