/*
 * A pooled floating label showing "+" and a formatted coin amount; it rises 2 units per second for
 * one second, fades out over the second half, then returns to the pool.
 */
using TMPro;
using UnityEngine;

public class CoinText : ObjectPool.PoolObject
{
    /// <summary>
    ///     Up 거리
    /// </summary>
    private readonly float UP_DISTANCE = 2f;

    [SerializeField]
    private TextMeshPro coinText;

    private float duration = 1f;
    private float accTime;

    public void SetData(double value)
    {
        coinText.text = "+" + Dorteria.Utils.FormatNumber(value);

        accTime = 0;
    }

    protected void Update()
    {
        // Only SetData resets accTime, so each reuse needs SetData. Alpha stays at 1 until 0.5
        // seconds and then drops linearly: 0.5 at 0.75 seconds and 0 at 1 second.
        if (accTime <= duration)
        {
            transform.Translate(Vector3.up * UP_DISTANCE * Time.smoothDeltaTime, Space.World);
            accTime += Time.smoothDeltaTime;

            // Keep alpha at 1 for the first half
            if (accTime < duration / 2)
            {
                coinText.alpha = 1;
            }
            else
            {
            // Fade alpha to 0
                coinText.alpha = 1 - (accTime - duration / 2) * 2 / duration;
            }
        }
        else
        {
            if (!isPooled)
            {
                ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
            }
        }
    }
}
