/*
 * Stand-in for DOTween (DG.Tweening): DOAnchorPosX moves a RectTransform's anchoredPosition.x
 * linearly over game time, then runs its OnComplete callback; Kill stops it where it is.
 */
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback onComplete;
        System.Action ticker;

        internal Tween(RectTransform target, float to, float duration)
        {
            float from = target.anchoredPosition.x, elapsed = 0;
            ticker = () =>
            {
                elapsed += Time.deltaTime;
                // The stub interpolates linearly; real DOTween applies its default ease, OutQuad,
                // unless another is set, so the positions in between differ.
                float k = duration <= 0 ? 1 : Mathf.Clamp(elapsed / duration, 0, 1);
                target.anchoredPosition = new Vector2(from + (to - from) * k, target.anchoredPosition.y);
                if (k >= 1)
                {
                    Kill();
                    if (onComplete != null)
                        onComplete();
                }
            };
            Engine.tickers.Add(ticker);
        }

        public void Kill()
        {
            Engine.tickers.Remove(ticker);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return new Tween(target, endValue, duration);
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
