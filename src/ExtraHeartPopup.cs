/*
 * Sells a fixed heart pack. The Go button looks up cash-shop entry 80003, buys its product through
 * the store, and reports the order to the server. On server success it shows the heart count,
 * refreshes the lobby heart display and closes.
 */
using UnityEngine;

public class ExtraHeartPopup : UEPopup
{
    private bool clicked;

    public static ExtraHeartPopup ShowPopup()
    {
        ExtraHeartPopup popup = GetInstantiateComponent<ExtraHeartPopup>("Prefabs/Popups/ExtraHeartPopup");
        popup.Show();

        return popup;
    }

    public void Show()
    {
        Show(DEFAULT_TWEEN_DURATION);
    }
    
    public void Hide()
    {
        Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickGo()
    {
        if (clicked)
        {
            return;
        }

        // This is set before any other check and is not cleared in this class, so only the first
        // tap on this popup does anything; later taps return at once.
        clicked = true;

        SoundManager.Instance.PlayButtonClick();

        CashShopMeta shopData = MetaDataManager.Instance.CashShops.Find(shop => { return shop.id == 80003;});
        
        if (shopData != null)
        {
            PurchaseManager.Instance.BuyItem(shopData.product_id, (result, orderId) =>
            {
                if (result)
                {
                    // The store's order id goes to the server together with the product id.
                    NetworkManager.Instance.PaymentCash(shopData.product_id, orderId, (state, payment) =>
                    {
                        if (state == NetworkState.SUCCESS)
                        {
                            MessagePopup.ShowPopup("You've got " + shopData.reward_cnt + " hearts!", "OK");
                            
                            LobbyChapterUI.Instance.UpdateHeart();

                            Hide();
                        }
                    });
                }
            });
        }
    }
}
