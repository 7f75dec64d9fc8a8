// Stand-in for DOTween (Demigiant, namespace DG.Tweening): the shortcut tweens the game calls on Transform and Graphic (Text, Image).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => {
                Vector3 from = target.position;
                return k => target.position = Lerp(from, endValue, k);
            });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => {
                float from = target.position.y;
                return k => {
                    Vector3 p = target.position;
                    p.y = from + (endValue - from) * k;
                    target.position = p;
                };
            });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => {
                Vector3 from = target.localPosition;
                return k => target.localPosition = Lerp(from, endValue, k);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => {
                Vector3 from = target.localScale;
                return k => target.localScale = Lerp(from, endValue, k);
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => {
                Quaternion from = target.rotation;
                Quaternion to = Quaternion.Euler(endValue);
                return k => target.rotation = Nlerp(from, to, k);
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return To(target, duration, () => {
                float from = target.color.a;
                return k => {
                    Color c = target.color;
                    c.a = from + (endValue - from) * k;
                    target.color = c;
                };
            });
        }

        private static Tweener To(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            return DOTween.Add(new Tweener(target, duration, startup));
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float k)
        {
            return a + (b - a) * k;
        }

        // the shorter way between two rotations
        private static Quaternion Nlerp(Quaternion a, Quaternion b, float k)
        {
            float s = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1f : 1f;
            float x = a.x + (s * b.x - a.x) * k, y = a.y + (s * b.y - a.y) * k;
            float z = a.z + (s * b.z - a.z) * k, w = a.w + (s * b.w - a.w) * k;
            float n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return n > 0 ? new Quaternion(x / n, y / n, z / n, w / n) : b;
        }
    }
}
