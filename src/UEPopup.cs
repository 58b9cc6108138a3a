using UnityEngine;

/// <summary>
/// Base of every popup: made from its prefab under Resources, shown and hidden with UETool's tweens on
/// its CanvasGroup (and scale), destroyed once hidden. A background click closes it when
/// canBackgroundClose is set.
/// </summary>
public class UEPopup : MonoBehaviour
{
    public const float DEFAULT_TWEEN_DURATION = 0.2f;

    protected bool canBackgroundClose;

    private bool completeHide;
    public bool CompleteHide { get { return completeHide; } }

    private Coroutine showScale;
    private Coroutine showAlpha;

    public static T GetInstantiateComponent<T>(string path) where T : UEPopup
    {
        return Instantiate(Resources.Load<GameObject>(path)).GetComponent<T>();
    }

    public void Show(float duration, bool scale = true)
    {
        gameObject.SetActive(true);

        if (scale)
        {
            showScale = StartCoroutine(UETool.ScaleTo(transform, Vector3.zero, Vector3.one, duration));
        }
        showAlpha = StartCoroutine(UETool.AlphaTo(GetComponent<CanvasGroup>(), 0f, 1f, duration, OnCompleteShow));
    }

    public void Hide(float duration, bool scale = true)
    {
        if (showScale != null)
        {
            StopCoroutine(showScale);
        }
        if (showAlpha != null)
        {
            StopCoroutine(showAlpha);
        }

        if (scale)
        {
            StartCoroutine(UETool.ScaleTo(transform, transform.localScale, Vector3.zero, duration));
        }
        var canvasGroup = GetComponent<CanvasGroup>();
        StartCoroutine(UETool.AlphaTo(canvasGroup, canvasGroup.alpha, 0f, duration, () =>
        {
            completeHide = true;
            Destroy(gameObject);
        }));
    }

    public void OnClickBackground()
    {
        if (canBackgroundClose)
        {
            Hide(DEFAULT_TWEEN_DURATION);
        }
    }

    protected virtual void OnCompleteShow()
    {
    }
}
