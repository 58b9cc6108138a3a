/*
 * Counts taps on the credits screen and grants a one-time hidden reward from the server on the
 * 100th tap and another on the 500th. Each reward is guarded by a stored preference flag that is
 * set only after the server reports success.
 */
using UnityEngine;

public class CreditPopup : UEPopup
{
    int screenTouchCount;

    public static CreditPopup ShowPopup()
    {
        CreditPopup popup = GetInstantiateComponent<CreditPopup>("Prefabs/Popups/CreditPopup");
        popup.Show(DEFAULT_TWEEN_DURATION);

        return popup;
    }

    public void OnClickScreen()
    {
        SoundManager.Instance.PlayButtonClick();

        // The count is kept only in this instance's field and starts at zero.
        screenTouchCount++;

        // The equality test fires on exactly one tap per instance. If the request fails, the flag
        // stays unset, so the reward can still be earned by reaching 100 taps again in a new
        // instance.
        if (screenTouchCount == 100 && PreferenceManager.GetBoolPreferce(Pref.GET_EASTEGG_REWARD1) == false)
        {
            NetworkManager.Instance.GetReward(6, (state, result) =>
            {
                if (state == NetworkState.SUCCESS)
                {
                    RewardMeta rewardMeta = MetaDataManager.Instance.GetRewardMeta(6);
                    CurrencyMeta currencyMeta = MetaDataManager.Instance.GetCurrencyMeta(rewardMeta.currency_id);

                    MessagePopup.ShowPopup("You've got " + rewardMeta.currency_reward + " " + currencyMeta.name, "OK");

                    PreferenceManager.SetBoolPreferce(Pref.GET_EASTEGG_REWARD1, true);
                }
            });
        }

        if (screenTouchCount == 500 && PreferenceManager.GetBoolPreferce(Pref.GET_EASTEGG_REWARD2) == false)
        {
            NetworkManager.Instance.GetReward(7, (state, result) =>
            {
                if (state == NetworkState.SUCCESS)
                {
                    RewardMeta rewardMeta = MetaDataManager.Instance.GetRewardMeta(7);
                    CurrencyMeta currencyMeta = MetaDataManager.Instance.GetCurrencyMeta(rewardMeta.currency_id);

                    MessagePopup.ShowPopup("You've got " + rewardMeta.currency_reward + " " + currencyMeta.name, "OK");

                    PreferenceManager.SetBoolPreferce(Pref.GET_EASTEGG_REWARD2, true);
                }
            });
        }
    }
}
