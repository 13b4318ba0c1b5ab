// Stands in for Unibill's PurchasableItem (one store product).
public class PurchasableItem
{
    public PurchasableItem(string localId, decimal price, string currency)
    {
        LocalId = localId;
        priceInLocalCurrency = price;
        isoCurrencySymbol = currency;
    }

    public string LocalId { get; private set; }
    public decimal priceInLocalCurrency { get; private set; }
    public string isoCurrencySymbol { get; private set; }
}
