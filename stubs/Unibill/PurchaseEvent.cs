// Stands in for Unibill's PurchaseEvent (a completed purchase and its store receipt).
namespace Unibill
{
    public class PurchaseEvent
    {
        public PurchaseEvent(PurchasableItem item, string receipt)
        {
            PurchasedItem = item;
            Receipt = receipt;
        }

        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }
    }
}
