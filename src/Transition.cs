using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene change behind a full-screen fade: fades to the colour over half the time, loads the scene,
/// then fades back over the other half. Runs on unscaled time so it also works while paused.
/// </summary>
public class Transition : MonoBehaviour
{
    private Image fadeImage;

    public static void LoadLevel(string sceneName, float duration, Color color)
    {
        var obj = new GameObject("Transition");
        DontDestroyOnLoad(obj);

        var transition = obj.AddComponent<Transition>();
        transition.fadeImage = obj.AddComponent<Image>();
        transition.StartCoroutine(transition.Fade(sceneName, duration / 2f, color));
    }

    private IEnumerator Fade(string sceneName, float halfDuration, Color color)
    {
        yield return StartCoroutine(FadeTo(color, 0f, 1f, halfDuration));

        SceneManager.LoadScene(sceneName);
        yield return null;

        yield return StartCoroutine(FadeTo(color, 1f, 0f, halfDuration));

        Destroy(gameObject);
    }

    private IEnumerator FadeTo(Color color, float from, float to, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            color.a = Mathf.Lerp(from, to, t / duration);
            fadeImage.color = color;
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        color.a = to;
        fadeImage.color = color;
    }
}
