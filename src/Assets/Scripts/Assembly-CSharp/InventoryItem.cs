public struct InventoryItem
{
    /// <summary>
    /// A positive crystal ID or instance ID.
    /// </summary>
    public int ID;

    /// <summary>
    /// A positive slot index.
    /// </summary>
    public int SlotIndex;

    /// <summary>
    /// A positive number of slots.
    /// </summary>
    public int Width;

    /// <summary>
    /// A positive number of slots.
    /// </summary>
    public int Height;



    /// <summary>
    /// Sets all attributes of this instance to invalid values.
    /// </summary>
    public static void Invalidate(ref InventoryItem item)
    {
        item.ID = -1;
        item.SlotIndex = -1;
        item.Width = -1;
        item.Height = -1;
    }
}
