using UnityEngine.Events;
using UnityEngine.Purchasing;

/// <summary>
/// Buys products through the store's billing service and reports whether the purchase was paid, with
/// the store's order id.
/// </summary>
public class PurchaseManager : GameObjectSingleton<PurchaseManager>
{
    public void BuyItem(string productId, UnityAction<bool, string> onResult)
    {
        StoreBilling.Purchase(productId, (paid, orderId) => onResult(paid, orderId));
    }
}
