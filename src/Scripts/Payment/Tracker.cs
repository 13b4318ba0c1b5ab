using UnityEngine;
using Unibill;

/// <summary>
/// The analytics wrapper: sessions and payments. No analytics service is attached, so the
/// events are written to the log instead of being sent.
/// </summary>
public static class Tracker
{
    private static bool initialized;

    private static int sessionCount;

    public static void Initialize()
    {
        initialized = true;
        sessionCount = 0;
        Send("initialize", Application.version);
    }

    public static void BeginSession()
    {
        sessionCount++;
        Send("session", "session " + sessionCount);
    }

    public static void TrackPayment(PurchaseEvent purchaseEvent)
    {
        PurchasableItem item = purchaseEvent.PurchasedItem;
        Send("payment", item.LocalId + ", " + item.priceInLocalCurrency + " " + item.isoCurrencySymbol);
    }

    private static void Send(string eventName, string data)
    {
        if (!initialized)
        {
            Debug.LogWarning("Tracker: not initialized, dropping " + eventName);
            return;
        }
        Debug.Log("Tracker: " + eventName + ": " + data);
    }
}
