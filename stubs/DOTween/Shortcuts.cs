// Replaces DOTween: the shortcut tweens the scripts call (CanvasGroup.DOFade, Transform.DOScale).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Play(new Tweener<float>(target, () => target.alpha, v => target.alpha = v, Mathf.LerpUnclamped, endValue, duration));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOTween.Play(new Tweener<Vector3>(target, () => target.localScale, v => target.localScale = v, Vector3.LerpUnclamped, new Vector3(endValue, endValue, endValue), duration));
    }
}
