using UnityEngine.Purchasing;

/// <summary>
/// Receives the store's answers to VoodooSauce's purchases and restores.
/// </summary>
public interface IPurchaseDelegate
{
    void OnInitializeFailure(InitializationFailureReason reason);

    /// <summary>
    /// A product paid or restored.
    /// </summary>
    void OnPurchaseComplete(string productId);

    void OnPurchaseFailure(string productId, PurchaseFailureReason reason);
}
