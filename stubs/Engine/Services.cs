// Stand-in for the store's billing (UnityEngine.Purchasing) and the Facebook SDK (Facebook.Unity).
using System;

namespace UnityEngine.Purchasing
{
    public interface IStore
    {
        void Purchase(string productId, Action<bool, string> onResult);
    }

    /// <summary>
    /// Purchases go to Store, by default a store that always answers unpaid (false, null order id) and
    /// logs "[billing] productId not paid". Only test code puts another store there.
    /// </summary>
    public static class StoreBilling
    {
        public static IStore Store { get; set; } = new UnpaidStore();

        public static void Purchase(string productId, Action<bool, string> onResult)
        {
            Store.Purchase(productId, onResult);
        }

        internal static void ResetStandIn()
        {
            Store = new UnpaidStore();
        }

        private sealed class UnpaidStore : IStore
        {
            public void Purchase(string productId, Action<bool, string> onResult)
            {
                Console.Out.WriteLine("[billing] " + productId + " not paid");
                onResult(false, null);
            }
        }
    }
}

namespace Facebook.Unity
{
    public static class FB
    {
        public static void Init()
        {
        }
    }
}
