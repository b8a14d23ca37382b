// Stand-in for Unity IAP (UnityEngine.Purchasing, the store's billing): a plain stand-in written
// from its callers in src/. The enums the game names, and BillingStore, a store that answers
// unpaid: a purchase fails unless the product was marked paid, and a restore gives back only the
// products marked paid. Only a test's own call marks a product paid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public static class BillingStore
    {
        private static readonly List<string> paidProducts = new List<string>();

        /// <summary>
        /// Buys a product: true when the store has it paid; otherwise false with the failure
        /// reason, as an unpaid store answers.
        /// </summary>
        public static bool Purchase(string _productId, out PurchaseFailureReason _failureReason)
        {
            _failureReason = PurchaseFailureReason.PaymentDeclined;
            bool _paid = paidProducts.Contains(_productId);
            Debug.Log("BillingStore: purchase of " + _productId + (_paid ? " paid" : " declined"));
            return _paid;
        }

        /// <summary>
        /// The products that a restore gives back: those marked paid.
        /// </summary>
        public static List<string> RestorePurchases()
        {
            Debug.Log("BillingStore: restoring " + paidProducts.Count + " purchase(s)");
            return new List<string>(paidProducts);
        }

        /// <summary>
        /// For tests only: the store takes the product as paid from now on. The game never calls
        /// this.
        /// </summary>
        public static void MarkPaid(string _productId)
        {
            if (!paidProducts.Contains(_productId))
                paidProducts.Add(_productId);
        }

        /// <summary>
        /// For tests only: forgets every product marked paid, so the store answers unpaid again.
        /// </summary>
        public static void ClearPaid()
        {
            paidProducts.Clear();
        }
    }
}
