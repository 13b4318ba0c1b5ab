// Stands in for Unibill's Unibiller (store billing): no store is reachable, so every purchase fails unpaid.
using System;
using Unibill;

public static class Unibiller
{
    // The packs the payment window's cards ask for: each card takes the item whose LocalId ends with its tier.
    // No store answers, so the prices are display-only placeholders, not prices anyone is charged.
    static readonly PurchasableItem[] inventory =
    {
        new PurchasableItem("powercores.tier1", 0.99m, "USD"),
        new PurchasableItem("powercores.tier2", 4.99m, "USD"),
        new PurchasableItem("powercores.tier3", 9.99m, "USD"),
    };

    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseFailed;
#pragma warning disable 67 // no user can cancel a store dialog here; the game still subscribes
    public static event Action<PurchasableItem> onPurchaseCancelled;
#pragma warning restore 67

    public static bool Initialised { get; private set; }

    public static PurchasableItem[] AllPurchasableItems { get { return inventory; } }

    public static void Initialise()
    {
        Initialised = true;
        if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
    }

    // Nothing can be paid: the store reports the purchase as failed.
    public static void initiatePurchase(string localId)
    {
        if (onPurchaseFailed != null) onPurchaseFailed(Find(localId));
    }

    // Test-only: reports a completed purchase of the item as the store would after payment.
    public static void SimulatePurchaseComplete(string localId, string receipt)
    {
        if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(Find(localId), receipt));
    }

    static PurchasableItem Find(string localId)
    {
        return Array.Find(inventory, i => i.LocalId == localId);
    }
}
