using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Lib.TweenAnimation
{
    /// <summary>
    /// Tweens the CanvasGroup alpha on this object over duration seconds of unscaled time, then calls
    /// the completion set by SetOnComplete.
    /// </summary>
    public class STweenAlpha : MonoBehaviour
    {
        [SerializeField] private float duration = 0.3f;

        private UnityAction onComplete;
        private Coroutine tween;

        public void Begin(float from, float to, SimpleTweenerEx.EasingType easing = SimpleTweenerEx.EasingType.LinearEasing)
        {
            if (tween != null)
            {
                StopCoroutine(tween);
            }

            tween = StartCoroutine(Tween(GetComponent<CanvasGroup>(), from, to, easing));
        }

        public void SetOnComplete(UnityAction onComplete)
        {
            this.onComplete = onComplete;
        }

        private IEnumerator Tween(CanvasGroup canvasGroup, float from, float to, SimpleTweenerEx.EasingType easing)
        {
            float t = 0f;
            while (t < duration)
            {
                canvasGroup.alpha = Mathf.Lerp(from, to, SimpleTweenerEx.Ease(easing, t / duration));
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            canvasGroup.alpha = to;
            tween = null;
            onComplete?.Invoke();
        }
    }
}
