/*
 * Asks for an app rating; OK stores a preference flag, opens the store page and closes the popup.
 */
using UnityEngine;

public class RatePopup : UEPopup
{
	public static RatePopup ShowPopup()
	{
		var popup = GetInstantiateComponent<RatePopup>("Prefabs/Popups/RatePopup");
		popup.Show();

		return popup;
	}

	public void Show()
	{
		base.Show(DEFAULT_TWEEN_DURATION);
	}

	public void Hide()
	{
		base.Hide(DEFAULT_TWEEN_DURATION);
	}
    
    public void OnClickButtonOK()
    {
        SoundManager.Instance.PlayButtonClick();

        // The flag is stored before the store opens.
        PreferenceManager.SetBoolPreferce(Pref.SHOW_RATE_POP, true);

        Application.OpenURL("market://details?id=com.example.bouncecandyblast");

        Hide();
    }
}
