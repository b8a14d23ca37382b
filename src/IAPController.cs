/*
 * Routes the remove-ads purchase through VoodooSauce. Awake stores the singleton and registers a
 * delegate, and PurchaseRemoveAds and Restore start store actions. The delegate's completion
 * callback enables premium when the product id matches RemoveAdsID.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPController : MonoBehaviour
{
    public static IAPController Instance;

    private IAPDelegate iapDelegate;
    public string RemoveAdsID = "com.miterix.tc4.noads";

    void Awake()
    {
        Instance = this;
        iapDelegate = new IAPDelegate();
        // The delegate reaches back through Instance, so Instance has to be set before the
        // delegate is registered.
        VoodooSauce.RegisterPurchaseDelegate(iapDelegate);
    }

    public void PurchaseRemoveAds()
    {
        VoodooSauce.Purchase(RemoveAdsID);
    }

    public void Restore()
    {
        VoodooSauce.RestorePurchases();
    }

    public void OnPurchaseRemoveAds()
    {
        VoodooSauce.EnablePremium();
    }

    class IAPDelegate : IPurchaseDelegate
    {
        public void OnInitializeFailure(InitializationFailureReason reason)
        {
            Debug.Log(string.Format("Purchase initialization failed! (Reason given: {0})", reason.ToString()));
        }

        public void OnPurchaseComplete(string productId)
        {
            Debug.Log(string.Format("Purchase Completed! (product id: {0}) should match {1}, matches: {2}", productId, IAPController.Instance.RemoveAdsID, productId == IAPController.Instance.RemoveAdsID));
            // Only the remove-ads product triggers EnablePremium; other completed ids are only
            // logged.
            if (productId == IAPController.Instance.RemoveAdsID)
            {
                IAPController.Instance.OnPurchaseRemoveAds();
            }
        }

        public void OnPurchaseFailure(string productId, PurchaseFailureReason reason)
        {
            Debug.Log(string.Format("Purchase of product {0} failed! (Reason given: {1})", productId, reason.ToString()));
        }
    }
}
