/*
 * Shows the coins earned while offline and claims them either plainly or, after a rewarded ad,
 * with the ad type. Both paths send the claim through GetAdReward, which holds a loading overlay
 * until the server answers, then closes the popup and refreshes the lobby time reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfflineRewardPopup : UEPopup
{
    [SerializeField]    private Text                valueText;

    public static OfflineRewardPopup ShowPopup()
    {
        var popup = GetInstantiateComponent<OfflineRewardPopup>("Prefabs/Popups/OfflineRewardPopup");
        popup.Show();

        return popup;
    }

    public void Show()
    {
        base.Show(DEFAULT_TWEEN_DURATION);

        valueText.text = Dorteria.Utils.FormatNumber(DataManager.Instance.UserInfo.offlineRewardCoin);
    }

    public void Hide()
    {
        base.Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickGet()
    {
        SoundManager.Instance.PlayButtonClick();

        // GetAdReward calls ShowPopup too; LoadingPop ignores the second call while one is shown.
        LoadingPop.ShowPopup();
        GetAdReward("null");
    }

    public void OnClickGetDouble()
    {
        SoundManager.Instance.PlayButtonClick();

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    GetAdReward("ad");
                }
            });
        }
        else
        {
            // With no video the popup stays open so the plain claim is still possible.
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK", null, null, null);
        }
    }

    private void GetAdReward(string type)
    {
        LoadingPop.ShowPopup();
        NetworkManager.Instance.GetOfflineReward(type, (state, result) =>
        {
            // The popup closes and the lobby refreshes whatever state the server returns.
            LoadingPop.HidePopup();
            Hide();
            LobbyChapterUI.Instance.UpdateTimeReward();
        });
    }
}
