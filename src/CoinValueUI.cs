/*
 * Keeps a text label showing the user's coin count in step with DataManager, subscribing only
 * while enabled. Each change animates from the last shown value to the new one over two seconds.
 * lastValue is shared between OnEnable and the tween, so an interrupted tween restarts from the
 * number already on screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoinValueUI : MonoBehaviour {
    [SerializeField]
    private Text valueText;

    private double lastValue;

    #region Public Functions
    public void OnClickAdd() {
    }
    #endregion // Public Functions

    #region Unity Functions
    protected void OnEnable() {
        if (DataManager.Instance != null) {
            DataManager.Instance.AddOnCoinValueChange(OnValueChanged);
            this.valueText.text = Dorteria.Utils.FormatNumber(DataManager.Instance.UserCoin);
            this.lastValue = DataManager.Instance.UserCoin;
        }
    }

    protected void OnDisable() {
        if (DataManager.Instance != null) {
            DataManager.Instance.DeleteOnCoinValueChange(OnValueChanged);
        }
    }
    #endregion // Unity Functions

    #region Methods
    private void OnValueChanged(double value) {
        // Stopping the running tween first makes the new one start from the intermediate
        // lastValue.
        this.StopAllCoroutines();
        this.StartCoroutine(UpdateValueAsync(value));
    }

    /// <summary>
    /// Interpolates linearly in double. From 100 to 300, after 1 second acc/duration is 0.5 and the
    /// label shows 200. The loop runs one more frame with t at 1, then the final lines write the
    /// exact target.
    /// </summary>
    private IEnumerator UpdateValueAsync(double value) {
        float duration = 2f;
        float acc = 0f;

        float t = 0;
        double startValue = this.lastValue;

        while (t < 1f) {
            t = Mathf.Min(1f, acc / duration);
            double v = startValue + (value - startValue) * t;
            this.valueText.text = Dorteria.Utils.FormatNumber(v);
            this.lastValue = v;
            acc += Time.smoothDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        this.valueText.text = Dorteria.Utils.FormatNumber(value);
        this.lastValue = value;
    }
    #endregion // Methods
}
