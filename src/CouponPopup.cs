/*
 * Lets the player redeem a coupon code. The popup opens pre-filled from the clipboard when the
 * clipboard text starts with "WH", and the confirm button sends the typed code to the server
 * behind a loading popup. A successful reply hands its reward list to a coroutine hosted on
 * GameManager. That coroutine claims each "CODE" reward one request at a time, collects a message
 * per claim, and then shows those messages one after another. A failed coupon request shows an
 * error and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouponPopup : UEPopup
{
    [SerializeField]
    private InputField inputField;

    public static CouponPopup ShowPopup()
    {
        CouponPopup popup = GetInstantiateComponent<CouponPopup>("Prefabs/Popups/CouponPopup");
        popup.Show();
        return popup;
    }

    public void Show()
    {
        Show(DEFAULT_TWEEN_DURATION);

        string clipboardText = GUIUtility.systemCopyBuffer;

        if (  clipboardText.StartsWith("WH") == true )
        {
            inputField.text = clipboardText;
        }
    }

    public void Hide()
    {
        Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickCoupon()
    {
        SoundManager.Instance.PlayButtonClick();

        StartCoroutine(ProgressCoupon(inputField.text));
        // The coroutine already holds the typed code as its argument, so clearing the field here
        // does not change what is sent.
        inputField.text = string.Empty;
    }

    #region 

    IEnumerator ProgressCoupon(string coupon)
    {
        LoadingPop.ShowPopup();

        // The loading popup stays up for a fixed second before the request is sent.
        yield return new WaitForSeconds(1f);

        NetworkManager.Instance.RequestCouponToServer(coupon, (state, result) =>
        {
            LoadingPop.HidePopup();

            if (state == NetworkState.SUCCESS)
            {
                GetRewards(result.rewards);
            }
            else
            {
                MessagePopup.ShowPopup("Cannot use Coupon.", "OK");
                Hide();
            }
        });
    }

    #endregion

    #region 
    string GetMessage(string code)
    {
        switch (code)
        {
            case "coupon/coupon_already_used":
                return "Coupon is already used.";
            case "coupon/coupon_pub_already_used":
                return "Exceeded coupon limit.";
            case "coupon/coupon_expired":
                return "Coupon is expired.";
            default:
                return "Coupon is not exist.";
        }
    }
    
    void GetRewards(CouponReward[] rewards)
    {
        // The reward coroutine runs on GameManager instead of this popup, so the claim sequence
        // does not depend on this popup staying active once Hide is called on the next line.
        GameManager.Instance.StartCoroutine(GetRewardsCoroutine(rewards));
        Hide();
    }

    IEnumerator GetRewardsCoroutine(CouponReward[] rewards)
    {
        List<string> rewardMessages = new List<string>();

        LoadingPop.ShowPopup();

        foreach ( CouponReward reward in rewards)
        {
            // Rewards of any other type are skipped: they are neither claimed nor reported.
            if (reward.type.Equals("CODE") == true)
            {
                // Waiting on each claim keeps requests one at a time and keeps the messages in the
                // same order as the rewards.
                yield return GameManager.Instance.StartCoroutine(GetReward(rewardMessages, reward.value));
            }
        }

        LoadingPop.HidePopup();

        foreach (string msg in rewardMessages)
        {
            // Each message waits until the previous popup has finished hiding, so the messages
            // appear one at a time.
            yield return GameManager.Instance.StartCoroutine(ShowMessage(msg));
        }
    }

    IEnumerator GetReward(List<string> rewardMessages, int rewardId)
    {
        bool done = false;

        // The done flag lets the coroutine wait on this callback. Both branches set it, so the
        // wait ends once the callback runs, whether the claim worked or not.
        NetworkManager.Instance.GetReward(rewardId, (state, result) =>
        {
            if (state == NetworkState.SUCCESS)
            {
                RewardMeta rewardMeta = MetaDataManager.Instance.GetRewardMeta(rewardId);
                CurrencyMeta currencyMeta = MetaDataManager.Instance.GetCurrencyMeta(rewardMeta.currency_id);

                rewardMessages.Add("You've got " + rewardMeta.currency_reward + " " + currencyMeta.name);

                if (LobbyChapterUI.Instance != null)
                {
                    LobbyChapterUI.Instance.UpdateHeart();
                }

                done = true;
            }
            else
            {
                rewardMessages.Add("Something went wrong. please try again.");
                done = true;
            }
        });

        yield return new WaitUntil(() => { return done; });
    }

    IEnumerator ShowMessage(string msg)
    {
        MessagePopup pop = MessagePopup.ShowPopup(msg, "OK");
        yield return new WaitUntil(() => { return pop.CompleteHide; });
    }

    #endregion

}
