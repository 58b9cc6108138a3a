/*
 * Shows the user's jewel count as a truncated integer and tweens each change over two seconds
 * while enabled, subscribing on enable and unsubscribing on disable. Its add button opens the shop
 * tab unless the lobby has events locked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class JewelValueUI : MonoBehaviour {
    [SerializeField]
    private Text valueText;

    private double lastValue;

    #region Public Functions
    public void OnClickAdd() {
        // Checked before the click sound, so a locked lobby ignores the press silently.
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();

        // The shop is only opened when a LobbyTabUI exists in the scene.
        if (LobbyTabUI.Instance != null) {
            LobbyTabUI.Instance.MoveToShop();
        }
    }
    #endregion // Public Functions

    #region Unity Functions
    protected void OnEnable() {
        if (DataManager.Instance != null) {
            DataManager.Instance.AddOnJewelValueChange(OnValueChanged);
            // The cast to int drops the fractional part, so 24.9 shows as 24.
            this.valueText.text = ((int)DataManager.Instance.UserJewel).ToString();
            this.lastValue = DataManager.Instance.UserJewel;
        }
    }

    protected void OnDisable() {
        if (DataManager.Instance != null) {
            DataManager.Instance.DeleteOnJewelValueChange(OnValueChanged);
        }
    }
    #endregion // Unity Functions

    #region Method
    private void OnValueChanged(double value) {
        this.StopAllCoroutines();
        this.StartCoroutine(UpdateValueAsync(value));
    }

    private IEnumerator UpdateValueAsync(double value) {
        float duration = 2f;
        float acc = 0f;

        float t = 0;
        // The tween runs in float through Mathf.Lerp, so very large counts lose precision during
        // the animation. The final lines write the exact double. For example, from 10 to 40 at t
        // 0.5 the label shows 25.
        float startValue = (float)this.lastValue;

        while (t < 1f) {
            t = Mathf.Min(1f, acc / duration);
            double v = Mathf.Lerp(startValue, (float)value, t);
            this.valueText.text = ((int)v).ToString();
            this.lastValue = v;
            acc += Time.smoothDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        this.valueText.text = ((int)value).ToString();
        this.lastValue = value;
    }
    #endregion // Method
}
