using UnityEngine;
using Unibill;

/// <summary>
/// The analytics wrapper: sessions and payments. No analytics service is attached, so the
/// events are written to the log instead of being sent.
/// </summary>
public static class Tracker
{
    public static void Initialize()
    {
        Send("initialize", Application.version);
    }

    public static void BeginSession()
    {
        Send("session", GameState.Player.DAO._id);
    }

    public static void TrackPayment(PurchaseEvent purchaseEvent)
    {
        PurchasableItem item = purchaseEvent.PurchasedItem;
        Send("payment", item.LocalId + ", " + item.priceInLocalCurrency + " " + item.isoCurrencySymbol);
    }

    private static void Send(string eventName, string data)
    {
        Debug.Log("Tracker: " + eventName + ": " + data);
    }
}
