// Replacement for DOTween's shortcut extensions (ShortcutExtensions, DOTweenModuleAudio, DOTweenModuleUI) the game calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is not read here; DOTween with snapping set to true rounds the
            // moved values to whole numbers.
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, DOTween.Lerp);
        }

        // FastBeyond360 runs the euler angles straight to the end value (6000 turns many times).
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            // The mode argument is not read, so every mode runs the euler angles straight from
            // start to end, while DOTween's Fast mode takes the shortest way round and never goes
            // beyond 360 degrees.
            return DOTween.Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Make(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, DOTween.Lerp);
        }

        public static void DOKill(this Component target)
        {
            DOTween.Kill(target);
        }

        public static void DOKill(this Material target)
        {
            DOTween.Kill(target);
        }
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.volume, v => target.volume = v, endValue, duration, DOTween.Lerp);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOColor(this Text target, Color endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.anchoredPosition.y,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration, DOTween.Lerp);
        }

        static Color WithAlpha(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }
    }
}
