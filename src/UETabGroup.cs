/*
 * Provides colour rich-text wrapping for UI strings and two coroutines that animate a transform's
 * scale or a CanvasGroup's alpha. The coroutines run on unscaled time and invoke an optional
 * callback when they finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class UETabEvent : UnityEvent<int> { }

public class UETool
{
  public static string ConvertToColorRichText(Color color, string str)
  {
    // Each channel is scaled to 0..255 and truncated, so Color(1, 0.5, 0) becomes "#FF7F00".
    string colors = string.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.r * 255f), (int)(color.g * 255f), (int)(color.b * 255f));
    return ConvertToColorRichText(colors, str);
  }

  public static string ConvertToColorRichText(string color, string str)
  {
    return string.Format("<color={0}>{1}</color>", color, str);
  }

  public static System.Collections.IEnumerator ScaleTo(Transform transform, Vector3 from, Vector3 to, float duration, UnityAction action = null)
  {
    // Elapsed time uses unscaledDeltaTime, so the animation still runs while Time.timeScale is 0.
    // A duration of zero or less skips the loop and jumps straight to the target.
    float t = 0f;
    while (t < duration)
    {
      Debug.Log("ScaleTo d " + duration + " t " + t);
      transform.localScale = Vector3.Lerp(from, to, t / duration);
      yield return new WaitForEndOfFrame();
      t += Time.unscaledDeltaTime;
    }

    // Sets the exact end value, because the last loop step can stop short of t/duration reaching
    // 1.
    transform.localScale = to;
    Debug.Log("transform.localScale " + transform.localScale);
    action?.Invoke();
  }

  public static System.Collections.IEnumerator AlphaTo(CanvasGroup canvasGroup, float from, float to, float duration, UnityAction action = null)
  {
    float t = 0f;
    while (t < duration)
    {
      Debug.Log("AlphaTo d " + duration + " t " + t);
      // Forces pending canvas layout to update before each alpha step.
      Canvas.ForceUpdateCanvases();
      canvasGroup.alpha = Mathf.Lerp(from, to, t / duration);
      yield return new WaitForEndOfFrame();
      t += Time.unscaledDeltaTime;
    }
    canvasGroup.alpha = to;
    Debug.Log("canvasGroup.alpha " + canvasGroup.alpha);
    action?.Invoke();
  }

}
