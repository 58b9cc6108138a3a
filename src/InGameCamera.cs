using System.Collections;
using UnityEngine;

/// <summary>
/// The in-game camera. Shake moves it about its resting place for a moment, further and longer for a
/// harder power.
/// </summary>
public class InGameCamera : GameObjectSingleton<InGameCamera>
{
    public enum ShakePower
    {
        SMALL,
        NORMAL,
        HARD,
    }

    private Vector3 restPosition;
    private Coroutine shaking;

    public void Shake(ShakePower power)
    {
        if (shaking != null)
        {
            StopCoroutine(shaking);
            transform.localPosition = restPosition;
        }

        switch (power)
        {
            case ShakePower.SMALL:
                shaking = StartCoroutine(ShakeFor(0.1f, 0.05f));
                break;
            case ShakePower.NORMAL:
                shaking = StartCoroutine(ShakeFor(0.2f, 0.1f));
                break;
            case ShakePower.HARD:
                shaking = StartCoroutine(ShakeFor(0.3f, 0.2f));
                break;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        restPosition = transform.localPosition;
    }

    private IEnumerator ShakeFor(float duration, float amount)
    {
        float t = 0f;
        while (t < duration)
        {
            transform.localPosition = restPosition + Random.insideUnitSphere * amount;
            yield return null;
            t += Time.deltaTime;
        }

        transform.localPosition = restPosition;
        shaking = null;
    }
}
